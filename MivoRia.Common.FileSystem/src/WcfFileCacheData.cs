/*
 * Holds one open FileStream for a file that is served or received in chunks, with a lock guarding
 * the stream, the cached length and the FileInfo. The constructor opens the file in write mode
 * when the request is a WriteFileChunkRequest and in read mode otherwise. Read fills a
 * ReadFileChunkResponse from the requested position. Write applies one chunk and, on the last
 * chunk, closes the stream and, if requested, copies the ".tmp" file to its final name. Read does
 * nothing on a write-mode instance and Write does nothing on a read-mode one. Equals lets a caller
 * check whether an existing write entry fits a new write request.
 */
using System;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;

namespace MivoRia.Common.FileSystem
{
    public class WcfFileCacheData
    {
        private object _lockObject = new object();
        private bool _isWriting = false;
        private bool _useTempExtension = false;
        private DateTime _creationTimeUtc = DateTime.MinValue;
        private DateTime _lastCacheAccessUtc = DateTime.MinValue;
        private FileInfo _fileInfoObject;
        private FileStream _fileStreamObject;
        private long _fileLength;
        private long _totalFileSize;
        private string _fileName;
        private string _fileNameToUse;

        /// <summary>
        /// Creation time and total size are captured only for writes. A read of a missing file
        /// makes Open throw FileNotFoundException from here.
        /// </summary>
        public WcfFileCacheData(DateTime utcNow, FileChunkRequest request)
        {
            var writeRequest = request as WriteFileChunkRequest;
            bool writing = writeRequest != null;
            bool useTempExtension = false;
            string fileName = request.FullName;
            if (writing)
            {
                _creationTimeUtc = writeRequest.CreationTimeUtc;
                _totalFileSize = writeRequest.TotalFileSize;
                useTempExtension = writeRequest.UseTempExtension;
            }
            Open(utcNow, request.FullName, useTempExtension, request.FilePosition, writing);
        }

        /// <summary>
        /// Matches on creation time and total size only, not on the file name. A write request
        /// whose source file changed size or timestamp therefore does not match.
        /// </summary>
        public bool Equals(WriteFileChunkRequest request)
        {
            if (request.CreationTimeUtc.Equals(_creationTimeUtc))
            {
                return request.TotalFileSize.Equals(_totalFileSize);
            }
            return false;
        }

        public FileInfo FileInfoObject { get { return _fileInfoObject; } set { _fileInfoObject = value; } }
        /// <summary>
        /// Setting FileName resets FileNameToUse, so Open can append ".tmp" to a fresh copy of the
        /// name.
        /// </summary>
        public string FileName { get { return _fileName; } set { _fileName = value; _fileNameToUse = _fileName; } }
        public string FileNameToUse { get { return _fileNameToUse; } set { _fileNameToUse = value; } }
        public FileStream FileStreamObject { get { return _fileStreamObject; } set { _fileStreamObject = value; } }

        public bool IsClosed
        {
            get
            {
                lock (_lockObject)
                {
                    return (_fileStreamObject == null);
                }
            }
        }

        public DateTime LastCacheAccessUtc { get { return _lastCacheAccessUtc; } set { _lastCacheAccessUtc = value; } }
        public bool UseTempExtension { get { return _useTempExtension; } set { _useTempExtension = value; } }

        /// <summary>
        /// Closes any previous stream first, so one instance can be reopened at a new position or
        /// mode. All state changes happen under the lock.
        /// </summary>
        public void Open(DateTime utcNow, string fileName, bool useTempExtension, long filePosition, bool isWriting)
        {
            lock (_lockObject)
            {
                CloseSafe();
                _isWriting = isWriting;
                _lastCacheAccessUtc = utcNow;
                this.FileName = fileName;
                if (useTempExtension)
                {
                    _fileNameToUse += ".tmp";
                }
                _fileInfoObject = new FileInfo(_fileNameToUse);
                _fileLength = 0;
                FileMode mode = FileMode.Open;
                FileAccess access = FileAccess.Read;
                // Readers share ReadWrite so a concurrent writer can keep appending to the file
                // while it is being served.
                FileShare share = FileShare.ReadWrite;
                if (_isWriting)
                {
                    access = FileAccess.Write;
                    // A temp file is locked exclusively. A file written under its final name can
                    // still be read while it is being written.
                    share = useTempExtension ? FileShare.None : FileShare.Read;
                    // Only a write starting at position 0 may create the file and its directory. A
                    // later chunk uses FileMode.Open, so that file must already exist.
                    if (0 == filePosition)
                    {
                        mode = FileMode.OpenOrCreate;
                        if (!Directory.Exists(_fileInfoObject.DirectoryName))
                        {
                            Directory.CreateDirectory(_fileInfoObject.DirectoryName);
                        }
                    }
                    if (_fileInfoObject.Exists)
                    {
                        _fileLength = _fileInfoObject.Length;
                    }
                }
                else
                {
                    if (_fileInfoObject.Exists)
                    {
                        _fileLength = _fileInfoObject.Length;
                    }
                    else
                    {
                        throw new FileNotFoundException("File not found.", _fileName);
                    }
                }
                // Opens the stream with the mode, access and share chosen above and
                // FileUtility.DefaultBufferSize.
                _fileStreamObject = new FileStream(_fileNameToUse, mode, access, share, FileUtility.DefaultBufferSize);
            }
        }

        /// <summary>
        /// Re-reads the on-disk length for a file that may still be growing. Exceptions are
        /// swallowed, so the previous length stays. It is called from inside Read's lock, which is
        /// fine because C# lock is reentrant.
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
                catch { }
            }
        }

        /// <summary>
        /// Clamps the request to the cached length, reads under the lock, and then compresses and
        /// checksums outside it. Example: with length 10000, position 8000 and read length 4096,
        /// readCounts is 2000, so 2000 bytes are read.
        /// </summary>
        public void Read(ReadFileChunkRequest request, ReadFileChunkResponse response)
        {
            bool useCompression = request.UseCompression;
            byte[] bytes = null;
            byte[] bytesTemp = null;

            int bytesToRead = request.ReadLength;
            int bytesRead;
            long readCounts;
            long filePosition = request.FilePosition;

            lock (_lockObject)
            {
                if (!_isWriting && (_fileStreamObject != null))
                {
                    response.CreationTimeUtc = _fileInfoObject.CreationTimeUtc;
                    response.LastWriteTimeUtc = _fileInfoObject.LastWriteTimeUtc;
                    response.TotalFileSize = _fileLength;
                    readCounts = _fileLength - filePosition;

                    // adjust ranges
                    if (0 < readCounts)
                    {
                        if (readCounts < bytesToRead)
                        {
                            bytesToRead = (int)readCounts;
                        }
                    }
                    else
                    {
                        // A position at or past the end yields no bytes, IsLastChunk is set and
                        // Bytes is left null.
                        bytesToRead = 0;
                        response.IsLastChunk = true;
                    }

                    // read stuff
                    if (0 < bytesToRead)
                    {
                        bytesTemp = new byte[bytesToRead];
                        // Skipping the seek when already in place lets sequential chunk reads
                        // continue without repositioning.
                        if (_fileStreamObject.Position != filePosition)
                        {
                            _fileStreamObject.Seek(filePosition, SeekOrigin.Begin);
                        }
                        bytesRead = _fileStreamObject.Read(bytesTemp, 0, bytesToRead);
                        // A short read is copied into an exact-size array, so Bytes.Length always
                        // equals the bytes actually read.
                        if (0 < bytesRead)
                        {
                            if (bytesRead == bytesTemp.Length)
                            {
                                bytes = bytesTemp;
                            }
                            else
                            {
                                bytes = new byte[bytesRead];
                                Array.Copy(bytesTemp, bytes, bytesRead);
                                bytesTemp = null;
                            }
                        }

                        // determine if we are done reading file or need to keep it open
                        if (_fileLength <= _fileStreamObject.Position)
                        {
                            // handle long time gap between attempts to read IFF received data are a partial write
                            //  and on the last attempt see EOF, check timestamp on file if our read attempt was within the
                            //  MinAgeSecOfLastWriteTimeToAssumeEndOfFile seconds since the timestamp, we will
                            //  assume the reader is out of sync with the writer and we need to refresh the file length
                            //  -- edge condition on the new assumption having actually having read all the file
                            if (response.LastWriteTimeUtc > _lastCacheAccessUtc.AddSeconds(-WcfFileSystemService.MinAgeSecOfLastWriteTimeToAssumeEndOfFile))
                            {
                                // The file was written within
                                // MinAgeSecOfLastWriteTimeToAssumeEndOfFile seconds before the
                                // last Open, so it may still be growing. The length is refreshed,
                                // and the chunk is last only if the stream is still at the end.
                                // With a 5 s threshold and a write 3 s before that Open, T-3 >
                                // T-5, so the length is refreshed.
                                RefreshFileInfo();
                                response.IsLastChunk = (_fileLength <= _fileStreamObject.Position);
                            }
                            else
                            {
                                response.IsLastChunk = true;
                            }
                        }
                    }
                }
            }

            // set the response bytes from the read
            if (null != bytes)
            {
                // The checksum is computed over the bytes as sent, compressed or not, which is
                // what the receiver's ValidateCheckSum hashes.
                response.Bytes = useCompression ? CompressionUtility.Compress(bytes) : bytes;
                response.IsCompressed = useCompression;
                if (request.UseCheckSum)
                {
                    response.CheckSum = WcfFileSystemService.CalculateCheckSum(response.Bytes);
                }
            }
            else
            {
                response.Bytes = null;
            }
        }

        /// <summary>
        /// Bytes are decompressed before writing. The stream length is set to the sender's
        /// TotalFileSize whenever it differs, so the file reaches its final size before every chunk
        /// has arrived.
        /// </summary>
        public void Write(WriteFileChunkRequest request)
        {
            lock (_lockObject)
            {
                if (_isWriting && (_fileStreamObject != null))
                {
                    long filePosition = request.FilePosition;
                    byte[] bytes = request.GetBytesDecompressed();
                    int bytesToWrite = (bytes != null) ? bytes.Length : 0;

                    // adjust file length to received file length
                    if (_fileLength != request.TotalFileSize)
                    {
                        _fileStreamObject.SetLength(request.TotalFileSize);
                        _fileLength = request.TotalFileSize;
                    }

                    // write bytes
                    if (0 < bytesToWrite)
                    {
                        // Chunks may arrive at any position, and a seek happens only when the
                        // stream is elsewhere.
                        if (_fileStreamObject.Position != filePosition)
                        {
                            _fileStreamObject.Seek(filePosition, SeekOrigin.Begin);
                        }
                        _fileStreamObject.Write(bytes, 0, bytesToWrite);
                    }

                    // handle last chunk
                    if (request.IsLastChunk)
                    {
                        // manage temp file stuffs
                        _fileStreamObject.Flush();
                        // The stream is flushed and closed before the copy because a temp file is
                        // held with FileShare.None.
                        CloseSafe();
                        if (request.UseTempExtension)
                        {
                            // Timestamps are stamped on the temp file before it is copied over the
                            // final name, replacing any existing file.
                            _fileInfoObject.Refresh();
                            BaseFileSystem.UpdateFileInfoTimestamps(_fileInfoObject, request.CreationTimeUtc, request.LastWriteTimeUtc);
                            FileUtility.Copy(_fileNameToUse, _fileName, true, true);
                        }

                        // refresh FileInfo
                        try
                        {
                            // The final file is stamped again by name. A failure here is logged
                            // instead of thrown, because the data is already written.
                            _fileInfoObject = new FileInfo(_fileName);
                            BaseFileSystem.UpdateFileInfoTimestamps(_fileInfoObject, request.CreationTimeUtc, request.LastWriteTimeUtc);
                        }
                        catch (Exception ex)
                        {
                            LoggerSingleton.Log?.Exception(ex);
                        }
                    }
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
        /// Callers hold the lock. Close errors are ignored, and the field is nulled in finally, so
        /// IsClosed reports true even if Close threw.
        /// </summary>
        private void CloseSafe()
        {
            if (_fileStreamObject != null)
            {
                try
                {
                    _fileStreamObject.Close();
                }
                catch { }
                finally
                {
                    _fileStreamObject = null;
                }
            }
        }
    }
}
