/*
 * Defines the WCF data and message contracts for chunked file reads and streamed uploads, plus a
 * per-file cache entry that holds one open FileStream. WcfFileCacheData.Read fills a
 * ReadFileChunkResponse with a chunk whose length is capped at the end of the file, optionally
 * compressed and checksummed, with a last-chunk flag. WcfFileCacheData.Write applies
 * WriteFileChunkRequest chunks at their offsets and, on the last chunk, closes the stream, copies
 * a .tmp file to the target and sets its timestamps. ReadFileChunkResponse renders a chunk as an
 * HTML monitor page with prev/next links and optional regex line filtering. Open must run before
 * Read or Write, and every stream operation in the cache entry runs under one lock.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.FileSystem
{
    [DataContract(Namespace = "mivoria.com")]
    public class ReadFileChunkResponse : BaseResponse, IMonitorContent
    {
        #region Constants

        /// <summary>
        /// Ends each matched line in the regex output, so it breaks in the browser and in the raw
        /// page text.
        /// </summary>
        private static readonly string LineSeparator = HtmlLineBreak + Environment.NewLine;
        /// <summary>
        /// Used when splitting text for regex filtering: a newline for plain files and the HTML
        /// break for .htm/.html files that are rendered as markup.
        /// </summary>
        private static readonly string[] SplitSeparatorDefault = new string[] { "\n" };
        private static readonly string[] SplitSeparatorDisplayHtml = new string[] { HtmlLineBreak };

        #endregion

        #region Constructors

        public ReadFileChunkResponse() { }

        public ReadFileChunkResponse(FileSystemConnectionState state) : base(state)
        {
        }

        public ReadFileChunkResponse(byte[] bytes, FileSystemConnectionState state) : base(state)
        {
            _bytes = bytes;
        }

        /// <summary>
        /// Stores the array reference as given; the total size lets the page show the chunk against
        /// the whole file.
        /// </summary>
        public ReadFileChunkResponse(long totalFileSize, byte[] bytes, FileSystemConnectionState state) : base(state)
        {
            _totalFileSize = totalFileSize;
            _bytes = bytes;
        }

        public ReadFileChunkResponse(Exception ex, FileSystemConnectionState state) : base(ex, state)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Renders with no regex filtering and the default choice of line separator.
        /// </summary>
        public string GetMonitorContent(MonitorFormat format)
        {
            return GetMonitorContent(format, null, null);
        }

        /// <summary>
        /// Builds the monitor page. When the response is OK, a key/value table holds the file
        /// metadata, navigation links and the optionally filtered chunk text; otherwise the
        /// exception is shown. Depends on Request having been assigned.
        /// </summary>
        public string GetMonitorContent(MonitorFormat format, string regexPattern, string lineSeparatorOverride = null)
        {
            const string Anchor = "filesystem";

            string anchor = HtmlUtility.Anchor(WcfFileSystemService.GetQueryHelpUrl(), Anchor);
            HtmlWriter html = new HtmlWriter();

            html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, "queryfile", false, anchor, false));

            StringBuilder sb = null;
            byte[] bytes = null;
            // Override forces .htm/.html content to be escaped and shown as text instead of
            // rendered.
            bool overrideHtml = _request.OverrideHtml;
            if (IsOk)
            {
                string fileExt = Path.GetExtension(_request.FullName);
                // string.Equals here is ordinal and case-sensitive, so only the exact lowercase
                // extensions select HTML display.
                bool displayHtml = (fileExt.Equals(".htm") || fileExt.Equals(".html")) && !overrideHtml;
                sb = new StringBuilder();

                html.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(format));

                html.TableKeyValueRecord("File", FileSystemUtility.GetPathWithHtmlAnchors(_request.FullName));
                html.TableKeyValueRecord("File-Read-Length", $"{_request.ReadLength:n0}");
                html.TableKeyValueRecord("File-Position", $"{_request.FilePosition:n0}");
                html.TableKeyValueRecord("File-Size", $"{_totalFileSize:n0}");
                html.TableKeyValueRecord("Last-Write-Time (UTC)", DateTimeUtility.GetString(_lastWriteTimeUtc, DateTimeUtility.Format.Utc_USA_DateTime2));
                html.TableKeyValueRecord("Creation-Time (UTC)", DateTimeUtility.GetString(_creationTimeUtc, DateTimeUtility.Format.Utc_USA_DateTime2));
                html.TableKeyValueRecord("Is-Chunk-Compressed?", IsCompressed);
                html.TableKeyValueRecord("Override-Html?", overrideHtml);

                if (_checkSum.HasValue)
                    html.TableKeyValueRecord("Check-Sum", _checkSum.Value);

                // Now build a string to store formatted prev|<is_last_chunk_bool>|next.
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", IsLastChunk ? "Y" : "N");

                // A prev link appears only past the start of the file, and its target is clamped
                // at 0. For example, position 500 with read length 1,024 links to 0.
                if (0 < _request.FilePosition)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, " ({0}",
                                    HtmlUtility.Anchor(WcfFileSystemService.GetQueryFileUrl(_request.FullName, _request.ReadLength,
                                                                                            Math.Max(0, _request.FilePosition - _request.ReadLength), overrideHtml, regexPattern),
                                                       HtmlUtility.Bold("prev")));
                }

                // The next target is position plus read length, e.g. 2,048 + 1,024 = 3,072. At
                // this point sb holds only "Y" or "N" (length 1) unless prev was added, so the
                // separator is either " (" or ", ", giving text such as "N (prev, next)".
                if (!IsLastChunk)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}", (1 == sb.Length) ? " (" : ", ",
                                    HtmlUtility.Anchor(WcfFileSystemService.GetQueryFileUrl(_request.FullName, _request.ReadLength,
                                                                                            _request.FilePosition + _request.ReadLength, overrideHtml, regexPattern),
                                                       HtmlUtility.Bold("next")));
                }

                // The closing parenthesis is added only if a link was appended after the single
                // Y/N character.
                if (1 < sb.Length)
                    sb.Append(")");

                html.TableKeyValueRecord("Is-Last-Chunk?", sb.ToString());

                // An invalid pattern adds an error row and leaves regex null, so the chunk is then
                // shown unfiltered.
                Regex regex = null;
                if (!string.IsNullOrEmpty(regexPattern))
                {
                    try
                    {
                        regex = new Regex(regexPattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
                        html.TableKeyValueRecord("Regex", EncodeHtmlBrackets(regexPattern));
                    }
                    catch (Exception ex)
                    {
                        html.TableKeyValueRecord("Regex (INVALID)",
                            EncodeHtmlBrackets(regexPattern + " - " + Logger.GetExceptionMessage(ex)));
                    }
                }

                // Decompresses before decoding as UTF-8. Byte-Count reports BytesRead, which is
                // the stored length, so it is the compressed size when IsCompressed is set.
                bytes = GetBytesDecompressed();
                html.TableKeyValueRecord("Byte-Count", $"{BytesRead:n0}");
                // A null chunk shows as a non-breaking space, so the Bytes row still has content.
                string s = (null != bytes) ? Encoding.UTF8.GetString(bytes) : "&nbsp;";
                if (null != bytes && null != regex)
                {
                    bool hasLineSeparatorOverride = !string.IsNullOrEmpty(lineSeparatorOverride);
                    if (hasLineSeparatorOverride)
                        html.TableKeyValueRecord("Line-Separator-Override", EncodeHtmlBrackets(lineSeparatorOverride));

                    // Precedence: the explicit override, then a newline for non-HTML display, then
                    // the HTML break.
                    string[] splitSeparator = hasLineSeparatorOverride
                                                    ? new[] { lineSeparatorOverride }
                                                    : !displayHtml
                                                        ? SplitSeparatorDefault
                                                        : SplitSeparatorDisplayHtml;
                    // RemoveEmptyEntries drops blank pieces, so the numbers below count non-empty
                    // pieces only. For example, in "a\n\nb" the line "b" is numbered 2, not 3.
                    string[] lines = s.Split(splitSeparator, StringSplitOptions.RemoveEmptyEntries);
                    int countAll = lines.Length;
                    int countMatches = 0;

                    StringBuilder sbLines = new StringBuilder(s.Length);
                    for (int i = 0; i < countAll; i++)
                    {
                        string line = lines[i];

                        if (regex.Match(line).Success)
                        {
                            // Newlines inside a matched line become HTML breaks only when a custom
                            // separator was used.
                            line = EncodeHtmlBrackets(line, hasLineSeparatorOverride);

                            // Each match is prefixed with its piece number and a running match
                            // count.
                            sbLines.Append($"{i + 1} <b>[{++countMatches}</i>]</b> ").Append(line).Append(LineSeparator);
                        }
                    }

                    s = sbLines.ToString();
                    html.TableKeyValueRecord("Regex-Matches", $"{countMatches:n0}");
                }
                else if (!displayHtml)
                {
                    s = EncodeHtmlBrackets(s, true); // This is done at the end for performance reasons.
                }

                // Compressed chunks add a decompressed byte count, and their text goes under a
                // separate key.
                if (!IsCompressed)
                {
                    html.TableKeyValueRecord("Bytes", s);
                }
                else
                {
                    html.TableKeyValueRecord("Byte-Count-Decompressed", $"{bytes?.Length ?? 0:n0}");
                    html.TableKeyValueRecord("Bytes-Decompressed", s);
                }

                html.TableEnd();
            }
            else
            {
                html.Append(MonitorQuerySingleton.GetMonitorException(format, ExceptionObject));
            }

            html.BodyEndHtmlEnd();

            return html.ToString();
        }

        /// <summary>
        /// Escapes only angle brackets. Ampersands and other entities are left untouched.
        /// </summary>
        private static string EncodeHtmlBrackets(string line, bool handleLineBreaks = false)
        {
            line = line.Replace("<", "&lt;").Replace(">", "&gt;");
            if (handleLineBreaks)
                line = line.Replace("\n", HtmlLineBreak);
            return line;
        }

        /// <summary>
        /// True when any of the given bits is set, not only when all of them are.
        /// </summary>
        public bool GetChunkFlags(ChunkFlags flags)
        {
            return ChunkFlags.None != (_flags & flags);
        }

        /// <summary>
        /// Decompresses again on every call. When the chunk is not compressed, the stored array
        /// itself is returned.
        /// </summary>
        public byte[] GetBytesDecompressed()
        {
            return IsCompressed ? CompressionUtility.Decompress(_bytes) : _bytes;
        }

        /// <summary>
        /// The checksum covers _bytes as transmitted, which is the compressed form when compressed.
        /// This matches Read, which computes it on response.Bytes after compression. The check is
        /// skipped when the response failed or carries no checksum.
        /// </summary>
        public void ValidateCheckSum()
        {
            if (IsOk)
            {
                if (_checkSum.HasValue)
                {
                    // Our calculated checksum tells us the state of embedded bytes after transmission.
                    uint calcedCheckSum = WcfFileSystemService.CalculateCheckSum(_bytes);

                    // Verify the same checksums.
                    if (!_checkSum.Value.Equals(calcedCheckSum))
                        throw new InvalidDataException($"Received checksum ({_checkSum.Value}) != calculated checksum ({calcedCheckSum})!");
                }
            }
        }

        /// <summary>
        /// Clearing removes only the requested bits. For example, 3 with IsLastChunk cleared
        /// becomes 3 &amp; ~1 = 2.
        /// </summary>
        public void SetChunkFlags(ChunkFlags flags, bool add)
        {
            if (add)
                _flags |= flags;
            else
                _flags &= ~(_flags & flags);
        }

        #endregion

        #region Nested classes / data structures

        /// <summary>
        /// The bits combine into one value, which crosses the wire through FlagsByte.
        /// </summary>
        [Flags]
        public enum ChunkFlags : int
        {
            None = 0,
            IsLastChunk = 1,
            IsCompressed = 2
        }

        #endregion

        #region Properties

        [DataMember]
        public byte[] Bytes { get => _bytes; set => _bytes = value; }

        /// <summary>
        /// Length of the stored, possibly compressed, bytes; 0 when there are none.
        /// </summary>
        public int BytesRead => _bytes?.Length ?? 0;

        [DataMember]
        public uint? CheckSum { get => _checkSum; set => _checkSum = value; }

        [DataMember]
        public DateTime CreationTimeUtc { get => _creationTimeUtc; set => _creationTimeUtc = value; }

        /// <summary>
        /// Has no DataMember attribute. FlagsByte carries the value instead and keeps only the low
        /// 8 bits, which hold both defined flags.
        /// </summary>
        public ChunkFlags Flags
        {
            get => _flags;

            set => _flags = value;
        }

        [DataMember]
        public byte FlagsByte { get => (byte)_flags; set => _flags = (ChunkFlags)value; }

        public bool IsCompressed
        {
            get => GetChunkFlags(ChunkFlags.IsCompressed);

            set => SetChunkFlags(ChunkFlags.IsCompressed, value);
        }

        public bool IsLastChunk
        {
            get => GetChunkFlags(ChunkFlags.IsLastChunk);

            set => SetChunkFlags(ChunkFlags.IsLastChunk, value);
        }

        [DataMember]
        public DateTime LastWriteTimeUtc { get => _lastWriteTimeUtc; set => _lastWriteTimeUtc = value; }

        /// <summary>
        /// Not serialized. GetMonitorContent reads FullName, ReadLength, FilePosition and
        /// OverrideHtml from it.
        /// </summary>
        internal ReadFileChunkRequest Request { get => _request; set => _request = value; }

        [DataMember]
        public long TotalFileSize { get => _totalFileSize; set => _totalFileSize = value; }

        #endregion

        #region Private

        /// <summary>
        /// Serves both as the line separator in output and as the replacement for escaped newlines.
        /// </summary>
        private const string HtmlLineBreak = "<br/>";

        #endregion

        #region Fields

        /// <summary>
        /// Null means no checksum was requested, so ValidateCheckSum does nothing.
        /// </summary>
        private uint? _checkSum;
        private byte[] _bytes;
        private DateTime _creationTimeUtc;
        private DateTime _lastWriteTimeUtc;
        private ChunkFlags _flags;
        private long _totalFileSize;

        private ReadFileChunkRequest _request;

        #endregion
    }

    /// <summary>
    /// File metadata travels in SOAP headers and the content travels as the single streamed body
    /// member.
    /// </summary>
    [MessageContract]
    public class UploadFileRequest
    {
        #region Constructors

        public UploadFileRequest()
        {
        }

        #endregion

        #region Properties

        [MessageHeader(MustUnderstand = true)]
        public DateTime CreationTimeUtc { get; set; }

        /// <summary>
        /// FilePosition is the only header here without MustUnderstand.
        /// </summary>
        [MessageHeader]
        public long FilePosition { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string FullName { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DateTime LastWriteTimeUtc { get; set; }

        [MessageBodyMember(Order = 1)]
        public Stream Stream { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public long TotalFileSize { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public bool UseTempExtension
        {
            get => _useTempExtension;
            set => _useTempExtension = value;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Uploads go through a temporary file unless the caller turns this off.
        /// </summary>
        private bool _useTempExtension = true;

        #endregion
    }

    [MessageContract]
    public class UploadFileResponse : BaseResponse
    {
        #region Constructors

        public UploadFileResponse()
        {
        }

        public UploadFileResponse(Exception ex)
        {
            SetException(ex);
        }

        /// <summary>
        /// Copies base state through the base constructor, plus the skip flag.
        /// </summary>
        public UploadFileResponse(UploadFileResponse copyFrom) : base(copyFrom)
        {
            _skipped = copyFrom._skipped;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Must be overridden in derived classes to reset object state to be the same as a new instance.
        /// </summary>
        public override void Clear()
        {
            // Resets the only field this class adds.
            _skipped = false;
        }

        #endregion

        #region Properties

        [MessageHeader]
        public bool Skipped { get => _skipped; set => _skipped = value; }

        #endregion

        #region Fields

        private bool _skipped;

        #endregion
    }

    /// <summary>
    /// Cache entry for one file, open either for reading or for writing through a single
    /// FileStream. Read, Write, Open, Close and IsClosed all take _lockObject, so one entry can
    /// serve concurrent calls.
    /// </summary>
    public class WcfFileCacheData
    {
        #region Constructors

        /// <summary>
        /// The mode follows the request's runtime type. A WriteFileChunkRequest opens for writing
        /// and records the creation time and total size that Equals compares; any other request
        /// opens read-only with no temp extension. The constructor opens the file at once, so it
        /// throws when Open does.
        /// </summary>
        public WcfFileCacheData(DateTime utcNow, FileChunkRequest request)
        {
            WriteFileChunkRequest writeRequest = request as WriteFileChunkRequest;
            bool isWriting = null != writeRequest;

            bool useTempExtension = false;
            if (isWriting)
            {
                _creationTimeUtc = writeRequest.CreationTimeUtc;
                _totalFileSize = writeRequest.TotalFileSize;

                useTempExtension = writeRequest.UseTempExtension;
            }

            Open(utcNow, request.FullName, useTempExtension, request.FilePosition, isWriting);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Tells whether a write request matches the upload this entry was opened for, by creation
        /// time and total size only.
        /// </summary>
        public bool Equals(WriteFileChunkRequest request)
        {
            return request.CreationTimeUtc.Equals(_creationTimeUtc)
                   && request.TotalFileSize.Equals(_totalFileSize);
        }

        public void Open(DateTime utcNow, string fileName, bool useTempExtension, long filePosition, bool isWriting)
        {
            lock (_lockObject)
            {
                // Closes any previous stream first, so reopening an entry releases the old handle.
                CloseSafe();

                _isWriting = isWriting;
                _lastCacheAccessUtc = utcNow;

                // The FileName setter resets _fileNameToUse, so ".tmp" is appended to the fresh
                // name and never accumulates across reopens.
                FileName = fileName;

                if (useTempExtension)
                    _fileNameToUse += ".tmp";

                _fileInfoObject = new FileInfo(_fileNameToUse);
                _fileLength = 0;

                // Read defaults: the file must exist, and other handles may still read and write
                // it.
                FileMode fileMode = FileMode.Open;
                FileAccess fileAccess = FileAccess.Read;
                FileShare fileShare = FileShare.ReadWrite;

                if (_isWriting)
                {
                    fileAccess = FileAccess.Write;
                    // Writing a .tmp file excludes all other access. Writing the target directly
                    // still lets readers open it.
                    fileShare = useTempExtension ? FileShare.None : FileShare.Read;

                    // Only a chunk at position 0 may create the file and its directory. Any other
                    // position keeps FileMode.Open, so a write at offset 4,096 to a missing file
                    // throws here.
                    if (0 == filePosition)
                    {
                        fileMode = FileMode.OpenOrCreate;

                        if (!Directory.Exists(_fileInfoObject.DirectoryName))
                            Directory.CreateDirectory(_fileInfoObject.DirectoryName);
                    }

                    // The current length lets Write decide whether SetLength is needed.
                    if (_fileInfoObject.Exists)
                        _fileLength = _fileInfoObject.Length;
                }
                else
                {
                    // A missing file fails a read at once. The exception reports the requested
                    // name, not the .tmp name.
                    if (_fileInfoObject.Exists)
                        _fileLength = _fileInfoObject.Length;
                    else
                        throw new FileNotFoundException("File not found.", _fileName);
                }

                // Open with a default buffer size.  OS will cache anyway.
                _fileStreamObject = new FileStream(_fileNameToUse, fileMode, fileAccess, fileShare, FileUtility.DefaultBufferSize);
            }
        }

        /// <summary>
        /// Errors are swallowed. If the file no longer exists, the previous _fileLength is kept.
        /// </summary>
        public void RefreshFileInfo()
        {
            lock (_lockObject)
            {
                try
                {
                    _fileInfoObject = new FileInfo(_fileNameToUse);
                    if (_fileInfoObject.Exists)
                        _fileLength = _fileInfoObject.Length;
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Read file chunk data from file stream to response structure.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void Read(ReadFileChunkRequest request, ReadFileChunkResponse response)
        {
            // Compression and checksum are applied after the lock is released, on the bytes read
            // under it.
            bool compress = request.UseCompression;

            byte[] bytesRaw;
            byte[] bytes = null;

            int read;
            int readLength = request.ReadLength;
            long bytesAvailableToRead;

            long filePosition = request.FilePosition;
            lock (_lockObject)
            {
                // Does nothing when the entry is open for writing or closed. The response then
                // ends with null Bytes and the last-chunk flag unchanged.
                if (!_isWriting && null != _fileStreamObject)
                {
                    response.CreationTimeUtc = _fileInfoObject.CreationTimeUtc;
                    response.LastWriteTimeUtc = _fileInfoObject.LastWriteTimeUtc;
                    response.TotalFileSize = _fileLength;

                    // The read is capped at the end of the file. For example, with length 10,000,
                    // position 9,000 and requested 4,096, it reads 1,000. At position 10,000 or
                    // beyond, it reads nothing and marks the last chunk.
                    bytesAvailableToRead = _fileLength - filePosition;
                    if (0 < bytesAvailableToRead)
                    {
                        if (bytesAvailableToRead < readLength)
                            readLength = (int)bytesAvailableToRead;
                    }
                    else
                    {
                        readLength = 0;
                        response.IsLastChunk = true;
                    }

                    if (0 < readLength)
                    {
                        bytesRaw = new byte[readLength];

                        // Seeks only when the stream is not already at the requested offset, so
                        // sequential reads skip the seek.
                        if (_fileStreamObject.Position != filePosition)
                            _fileStreamObject.Seek(filePosition, SeekOrigin.Begin);

                        // Read may return fewer bytes than asked. A short read is copied into an
                        // exact-size array, and a zero-byte read leaves bytes null.
                        read = _fileStreamObject.Read(bytesRaw, 0, readLength);
                        if (0 < read)
                        {
                            if (read == bytesRaw.Length)
                            {
                                bytes = bytesRaw;
                            }
                            else
                            {
                                bytes = new byte[read];
                                Array.Copy(bytesRaw, bytes, read);
                                bytesRaw = null;
                            }
                        }

                        // Reaching the known length may not be the real end if the file is still
                        // growing.
                        if (_fileStreamObject.Position >= _fileLength)
                        {
                            // If the last write falls within
                            // MinAgeSecOfLastWriteTimeToAssumeEndOfFile seconds before this
                            // entry's last access time, the length is refreshed and compared
                            // again. Otherwise the file is treated as finished. RefreshFileInfo
                            // takes the same lock, which C# allows because Monitor locks are
                            // reentrant.
                            if (response.LastWriteTimeUtc > _lastCacheAccessUtc.AddSeconds(-WcfFileSystemService.MinAgeSecOfLastWriteTimeToAssumeEndOfFile))
                            {
                                // Refresh our expected file length only if the file is being written to or
                                // we do not yet expect to be at the end of the file.
                                RefreshFileInfo();

                                // Is this the last chunk?
                                response.IsLastChunk = _fileStreamObject.Position >= _fileLength;
                            }
                            else // File write done more than N seconds ago.
                            {
                                // At the very end, at start of last read.
                                response.IsLastChunk = true;
                            }
                        }
                    }
                }
            }

            if (null != bytes)
            {
                // The response holds the compressed copy when compression is on, and the checksum
                // below covers those stored bytes.
                response.Bytes = compress ? CompressionUtility.Compress(bytes) : bytes;
                response.IsCompressed = compress;

                if (request.UseCheckSum)
                    response.CheckSum = WcfFileSystemService.CalculateCheckSum(response.Bytes);
            }
            else
            {
                response.Bytes = null;
            }
        }

        /// <summary>
        /// Write file chunk from request to file stream.
        /// Update file creation time and last write time as necessary.
        /// Copy *.tmp file to the target file on last chunk and update file creation time and last write time as necessary.
        /// </summary>
        /// <param name="request"></param>
        public void Write(WriteFileChunkRequest request)
        {
            lock (_lockObject)
            {
                // Does nothing when the entry is open for reading or already closed, for example
                // after a last chunk.
                if (_isWriting && null != _fileStreamObject)
                {
                    long filePosition = request.FilePosition;
                    byte[] bytes = request.GetBytesDecompressed();
                    int length = (null != bytes) ? bytes.Length : 0;
                    long totalFileSize = request.TotalFileSize;

                    // Handle caching updates
                    if (_fileLength != totalFileSize)
                    {
                        _fileStreamObject.SetLength(totalFileSize);
                        _fileLength = totalFileSize;
                    }

                    // Perform the writing
                    if (0 < length)
                    {
                        // Chunks may arrive at any offset; a seek happens only when the position
                        // differs.
                        if (_fileStreamObject.Position != filePosition)
                            _fileStreamObject.Seek(filePosition, SeekOrigin.Begin);

                        _fileStreamObject.Write(bytes, 0, length);
                    }

                    if (request.IsLastChunk)
                    {
                        bool useTempExtension = request.UseTempExtension;

                        // Flush, close, rename, etc., on last chunk
                        _fileStreamObject.Flush();
                        // Closes before copying and setting timestamps, so this entry no longer
                        // holds the file. Later Write calls then do nothing.
                        CloseSafe();

                        if (useTempExtension)
                        {
                            // Need to copy and fix file info date time.
                            _fileInfoObject.Refresh();

                            // Copy file info timestamps on tmp file first.
                            // Then copy from tmp to actual file.
                            BaseFileSystem.UpdateFileInfoTimestamps(_fileInfoObject, request.CreationTimeUtc, request.LastWriteTimeUtc);
                            // The target is overwritten when it already exists.
                            FileUtility.Copy(_fileNameToUse, _fileName, overwrite:true, copyFileInfoBeforeCopy:true);
                        }

                        // Timestamps go on the target file. A failure here is logged and not
                        // thrown, so the finished write still counts as done.
                        try
                        {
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

        /// <summary>
        /// Force close of file.
        /// </summary>
        public void Close()
        {
            lock (_lockObject)
            {
                CloseSafe();
            }
        }

        /// <summary>
        /// Callers hold _lockObject; this method takes no lock itself.
        /// </summary>
        private void CloseSafe()
        {
            if (null != _fileStreamObject)
            {
                // We do an explicit close here for instances such as Logger class which are not disposed explicitely.
                try
                {
                    _fileStreamObject.Close();
                }
                catch
                {
                    // ignored
                }
                finally
                {
                    // Cleared in finally, so IsClosed reports true even when Close threw.
                    _fileStreamObject = null;
                }
            }
        }

        #endregion

        #region Properties

        public FileInfo FileInfoObject { get => _fileInfoObject; set => _fileInfoObject = value; }

        public string FileName
        {
            get => _fileName;

            set
            {
                _fileName = value;
                _fileNameToUse = _fileName;
            }
        }

        public string FileNameToUse { get => _fileNameToUse; set => _fileNameToUse = value; }

        public FileStream FileStreamObject { get => _fileStreamObject; set => _fileStreamObject = value; }

        /// <summary>
        /// Reads the stream field under the lock, in step with Open and CloseSafe.
        /// </summary>
        public bool IsClosed
        {
            get
            {
                lock (_lockObject)
                {
                    return null == _fileStreamObject;
                }
            }
        }

        public DateTime LastCacheAccessUtc { get => _lastCacheAccessUtc; set => _lastCacheAccessUtc = value; }

        public bool UseTempExtension { get => _useTempExtension; set => _useTempExtension = value; }

        #endregion

        #region Fields

        /// <summary>
        /// One lock guards the stream, length and file info across Open, Read, Write, Close and
        /// RefreshFileInfo.
        /// </summary>
        private object _lockObject = new object();

        private bool _isWriting;
        private bool _useTempExtension;

        private DateTime _creationTimeUtc;

        private DateTime _lastCacheAccessUtc;

        private FileInfo _fileInfoObject;
        private FileStream _fileStreamObject;
        private long _fileLength;
        private long _totalFileSize;
        private string _fileName;
        private string _fileNameToUse;

        #endregion
    }
}
