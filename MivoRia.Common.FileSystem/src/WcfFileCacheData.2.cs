/*
 * Keeps one file open for a run of chunked reads or writes so that successive chunk requests reuse
 * the same FileStream instead of reopening the file each time. The constructor takes the first
 * request and calls Open, which picks the file mode, access and sharing for reading or writing and
 * caches the file length. Read and Write then serve later chunks, each seeking to the request's
 * position under a private lock that also guards Open, Close and RefreshFileInfo. A write entry
 * closes its own stream when the last chunk arrives, so IsClosed tells the caller the upload is
 * finished.
 */
using System;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.FileSystem
{
    public class WcfFileCacheData
    {
        #region Private Data Members

        private bool _isWriting;
        /// <summary>
        /// Guards the stream, the FileInfo and the cached length; every public method that touches
        /// them takes this lock.
        /// </summary>
        private object _lockObject = new object();
        private bool _useTempExtension;
        private DateTime _creationTimeUtc;
        private DateTime _lastCacheAccessUtc;
        private FileInfo _fileInfoObject;
        private FileStream _fileStreamObject;
        /// <summary>
        /// Cached file length: the on-disk length when opened or refreshed, and for a write the
        /// declared total size once the first chunk has been written.
        /// </summary>
        private long _fileLength;
        /// <summary>
        /// Set only from a write request; together with _creationTimeUtc it identifies which upload
        /// an entry belongs to (see Equals).
        /// </summary>
        private long _totalFileSize;
        private string _fileName;
        private string _fileNameToUse;

        #endregion

        #region Properties

        public FileInfo FileInfoObject
        {
            get { return _fileInfoObject; }
            set { _fileInfoObject = value; }
        }

        public string FileName
        {
            get { return _fileName; }
            // Resetting _fileNameToUse here means Open must assign FileName before appending
            // ".tmp", or the suffix would be lost.
            set
            {
                _fileName = value;
                _fileNameToUse = _fileName;
            }
        }

        public string FileNameToUse
        {
            get { return _fileNameToUse; }
            set { _fileNameToUse = value; }
        }

        public FileStream FileStreamObject
        {
            get { return _fileStreamObject; }
            set { _fileStreamObject = value; }
        }

        public bool IsClosed
        {
            get
            {
                lock (_lockObject)
                {
                    // A null stream means Close ran, or a write finished its last chunk.
                    return null == _fileStreamObject;
                }
            }
        }

        public DateTime LastCacheAccessUtc
        {
            get { return _lastCacheAccessUtc; }
            set { _lastCacheAccessUtc = value; }
        }

        public bool UseTempExtension
        {
            get { return _useTempExtension; }
            set { _useTempExtension = value; }
        }

        #endregion

        #region Ctor

        /// <summary>
        /// Only write requests carry a creation time, total size and temp-extension flag; for a
        /// read these stay at their defaults and the file is opened read-only.
        /// </summary>
        public WcfFileCacheData(DateTime utcNow, FileChunkRequest request)
        {
            var requestWrite= request as WriteFileChunkRequest;
            bool isWriting= (null != requestWrite);
            bool useTempExtension= false;

            if (isWriting)
            {
            	_creationTimeUtc= requestWrite.CreationTimeUtc;
	            _totalFileSize= requestWrite.TotalFileSize;
	            useTempExtension= requestWrite.UseTempExtension;
            }

            Open(utcNow, request.FullName, useTempExtension, request.FilePosition, isWriting); 
        }

        #endregion

        #region Equals

        /// <summary>
        /// True when the request belongs to the same upload as this entry, judged by matching
        /// creation time and total size; the cache job uses it to reject a second, different upload
        /// to the same path.
        /// </summary>
        public bool Equals(WriteFileChunkRequest request)
        {
            return request.CreationTimeUtc.Equals(_creationTimeUtc) &&
                   request.TotalFileSize.Equals(_totalFileSize);
        }

        #endregion

        #region Open/Refresh-FileInfo/Close

        /// <summary>
        /// Reopens this entry from scratch: any stream already open is closed first, so calling
        /// Open again on a live entry is allowed. With useTempExtension the stream goes to
        /// "name.tmp" while FileName keeps the final name.
        /// </summary>
        public void Open(DateTime utcNow, string fileName, bool useTempExtension, long filePosition, bool isWriting)
        {
            lock (_lockObject)
            {
                CloseSafe();

                _isWriting= isWriting;
                _lastCacheAccessUtc= utcNow;
                FileName= fileName;
                if (useTempExtension)
                {
                    _fileNameToUse += ".tmp";
                }
                _fileInfoObject= new FileInfo(_fileNameToUse);
                _fileLength = 0L;
                // Defaults describe a reader: the file must exist, and others may still read and
                // write it, so a file being written elsewhere can be read while it grows.
                FileMode fileMode= FileMode.Open;
                FileAccess fileAccess= FileAccess.Read;
                FileShare fileShare= FileShare.ReadWrite;
                if (_isWriting)
                {
                    fileAccess= FileAccess.Write;
                    // A temp file is locked exclusively; a file written in place can still be read
                    // by others.
                    fileShare = useTempExtension ? FileShare.None : FileShare.Read;
                    // Only the first chunk (position 0) may create the file and its directory; any
                    // later chunk uses FileMode.Open, so the file must already exist or the
                    // FileStream constructor throws.
                    if (0 == filePosition)
                    {
                        fileMode= FileMode.OpenOrCreate;
                        if(!Directory.Exists(_fileInfoObject.DirectoryName))
                        {
                            Directory.CreateDirectory(_fileInfoObject.DirectoryName);
                        }
                    }
                    if (_fileInfoObject.Exists)
                    {
                        _fileLength= _fileInfoObject.Length;
                    }
                }
                else
                {
                    if (_fileInfoObject.Exists)
                    {
                        _fileLength= _fileInfoObject.Length;
                    }
                    else
                    {
                        throw new FileNotFoundException("File not found.", _fileName);
                    }
                }
                _fileStreamObject = new FileStream(_fileNameToUse, fileMode, fileAccess, fileShare, FileUtility.DefaultBufferSize);
            }
        }

        /// <summary>
        /// Re-reads the length of the file on disk so a reader can see data appended since the
        /// entry was opened. Errors are swallowed and the old length is kept.
        /// </summary>
        public void RefreshFileInfo()
        {
            lock (_lockObject)
            {
                try
                {
                    _fileInfoObject = new FileInfo(_fileNameToUse);
                    if (_fileInfoObject.Exists)
                    {
                        _fileLength = _fileInfoObject.Length;
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        public void Close()
        {
            lock (_lockObject)
            {
                CloseSafe();
            }
        }

        /// <summary>
        /// Closes without taking the lock, so callers must already hold _lockObject. The field is
        /// nulled in finally, so IsClosed turns true even if Close throws.
        /// </summary>
        private void CloseSafe()
        {
            if (null != _fileStreamObject)
            {
                try
                {
                    _fileStreamObject.Close();
                }
                catch (Exception)
                {
                    // ignored
                }
                finally
                {
                    _fileStreamObject = null;
                }
            }
        }

        #endregion

        #region Read/Write

        /// <summary>
        /// Serves one chunk: file metadata is always copied into the response, the read length is
        /// clamped to what remains, and compression and checksum are applied after the lock is
        /// released so they do not block other users of this entry. Nothing is read when the entry
        /// is closed or was opened for writing, and Bytes then ends up null.
        /// </summary>
        public void Read(ReadFileChunkRequest request, ReadFileChunkResponse response)
        {
            var useCompression= request.UseCompression;
            byte[] buf= null;
            byte[] bufToUse= null;
            int nBytesRead;
            int nBytesToRead= request.ReadLength;
            long bytesLeftToRead;
            long filePosition= request.FilePosition;

            lock (_lockObject)
            {
                if (!_isWriting && null != _fileStreamObject)
                {
                    response.CreationTimeUtc = _fileInfoObject.CreationTimeUtc;
                    response.LastWriteTimeUtc = _fileInfoObject.LastWriteTimeUtc;
                    response.TotalFileSize = _fileLength;

                    // Example: length 1000, position 900, ReadLength 256 gives 100 bytes left, so
                    // only 100 are read; position 1000 gives 0 left, no read and IsLastChunk set.
                    bytesLeftToRead = _fileLength - filePosition;
                    if (0L < bytesLeftToRead)
                    {
                        if (bytesLeftToRead < nBytesToRead)
                        {
                            nBytesToRead = (int)bytesLeftToRead;
                        }
                    }
                    else
                    {
                        nBytesToRead = 0;
                        response.IsLastChunk = true;
                    }

                    if (0 < nBytesToRead)
                    {
                        buf= new byte[nBytesToRead];

                        // seek to position
                        if (_fileStreamObject.Position != filePosition)
                        {
                            _fileStreamObject.Seek(filePosition, SeekOrigin.Begin);
                        }

                        // read into buf
                        nBytesRead = _fileStreamObject.Read(buf, 0, nBytesToRead);

                        // copy to correct size
                        if (0 < nBytesRead)
                        {
                            // Stream.Read may return fewer bytes than asked, so a short read is
                            // copied into an exactly sized array.
                            if (nBytesRead == buf.Length)
                            {
                                bufToUse= buf;
                            }
                            else
                            {
                                bufToUse= new byte[nBytesRead];
                                Array.Copy(buf, bufToUse, nBytesRead);
                                buf= null;
                            }
                        }

                        // refresh file length? assume end of file
                        if (_fileStreamObject.Position >= _fileLength)
                        {
                            // A file written to within the last
                            // MinAgeSecOfLastWriteTimeToAssumeEndOfFile seconds before the entry's
                            // last access may still be growing, so the length is refreshed and the
                            // chunk counts as last only if the position still reaches it.
                            // RefreshFileInfo takes the same lock again, which Monitor allows on
                            // one thread.
                            if (response.LastWriteTimeUtc > _lastCacheAccessUtc.AddSeconds(-WcfFileSystemService.MinAgeSecOfLastWriteTimeToAssumeEndOfFile))
                            {
                                RefreshFileInfo();
                                response.IsLastChunk = (_fileStreamObject.Position >= _fileLength);
                            }
                            else
                            {
                                response.IsLastChunk = true;
                            }
                        }
                    }
                }
            }

            if (null != bufToUse)
            {
                response.Bytes = !useCompression ? bufToUse : CompressionUtility.Compress(bufToUse);
                response.IsCompressed = useCompression;
                if (request.UseCheckSum)
                {
                    // The checksum is taken over response.Bytes, so it covers the compressed form
                    // when compression is on.
                    response.CheckSum= WcfFileSystemService.CalculateCheckSum(response.Bytes);
                }
            }
            else
            {
                response.Bytes = null;
            }
        }

        /// <summary>
        /// Writes one chunk at its position. The stream is first sized to the request's total size,
        /// so chunks may arrive in any order. Does nothing unless the entry was opened for writing
        /// and is still open.
        /// </summary>
        public void Write(WriteFileChunkRequest request)
        {
            lock (_lockObject)
            {
                if (_isWriting && null != _fileStreamObject)
                {
                    long filePosition= request.FilePosition;
                    byte[] buf= request.GetBytesDecompressed();
                    int nBytesToWrite= (null == buf ? 0 : buf.Length);

                    if (_fileLength != request.TotalFileSize)
                    {
                        _fileStreamObject.SetLength(request.TotalFileSize);
                        _fileLength= request.TotalFileSize;
                    }
                    if (0 < nBytesToWrite)
                    {
                        // seek to position
                        if (_fileStreamObject.Position != filePosition)
                        {
                            _fileStreamObject.Seek(filePosition, SeekOrigin.Begin);
                        }

                        // write buf
                        _fileStreamObject.Write(buf, 0, nBytesToWrite);
                    }

                    // On the last chunk the stream is flushed and closed, which is what makes
                    // IsClosed true for the cache job.
                    if (request.IsLastChunk)
                    {
                        // close the filestream to release the nodes
                        _fileStreamObject.Flush();
                        CloseSafe();

                        if (request.UseTempExtension)
                        {
                            // first, update the .tmp file info
                            _fileInfoObject.Refresh();
                            // Timestamps go on the temp file before the copy so that the copied
                            // file carries them over.
                            BaseFileSystem.UpdateFileInfoTimestamps(_fileInfoObject, request.CreationTimeUtc, request.LastWriteTimeUtc);

                            // copy over original file, with time stamps
                            FileUtility.Copy(_fileNameToUse, _fileName, true, true, null);
                        }

                        // update with timestamps
                        try
                        {
                            // Runs for both temp and in-place uploads; a failure here is logged
                            // and not rethrown, so the written data stays in place.
                            _fileInfoObject = new FileInfo(_fileName);
                            BaseFileSystem.UpdateFileInfoTimestamps(_fileInfoObject, request.CreationTimeUtc, request.LastWriteTimeUtc);
                        }
                        catch (Exception exception)
                        {
                            LoggerSingleton.Log?.Exception(exception);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
