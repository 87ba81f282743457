/*
 * Implements the file-system operations of BaseFileSystem by calling a remote file-system service
 * through two lazily opened WCF client proxies. One is a request/response proxy for searches,
 * commands and chunked reads and writes; the other is a streaming proxy for whole-file uploads and
 * downloads. Operations open the proxy they need through OpenConnection, which reuses an existing
 * channel and can retry the non-streaming one without security. Copies are resumable: they start
 * at FilePositionStart and advance it by the bytes moved, so a retried call continues where the
 * last attempt stopped. Failures come back inside response objects, and ValidateResponse closes
 * both channels after connection-type errors so the next call reconnects.
 */
using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Globalization;
using System.IO;




using System.ServiceModel;

namespace MivoRia.Common.FileSystem
{
    /// <summary>
    /// File-system access over Indigo WCF remoting.
    /// </summary>
    public class WcfFileSystem : BaseFileSystem
    {
        /// <summary>
        /// Used as the prefix of this class's log messages.
        /// </summary>
        public const string ClassName = nameof(WcfFileSystem);

        /// <summary>
        /// Guards the four proxy and channel fields so that opening and closing can't interleave;
        /// within this class only OpenConnection and CloseConnection take it.
        /// </summary>
        private readonly object _lockObject = new object();
        /// <summary>
        /// The request/response proxy; _channel holds the same object seen as IContextChannel.
        /// SetupProxyChannel sets the two together, and AbortChannel or CloseConnection clears them
        /// together.
        /// </summary>
        private IFileSystemService _proxy;
        /// <summary>
        /// The streaming proxy, paired with _channelStream in the same way.
        /// </summary>
        private IFileSystemServiceStream _proxyStream;
        private IContextChannel _channel;
        private IContextChannel _channelStream;

        /// <summary>
        /// Passes null as the copy parameters to the base class.
        /// </summary>
        public WcfFileSystem(MachineInfo machine) : this(machine, null)
        {
        }

        public WcfFileSystem(MachineInfo machine, FileCopyParameters parameters) : base(machine, parameters)
        {
            // Marks the shared machine object as reached over WCF as soon as this instance is
            // built, before any connection is attempted.
            machine.ConnectionState = FileSystemConnectionState.Wcf;
        }

        #region Methods: Private (Static)

        /// <summary>
        /// Decides whether a chunked download can be skipped. The local file must exist with
        /// exactly the remote size and the same UTC last-write time. For example, a 1000-byte local
        /// file with the same timestamp as a 1000-byte remote file is skipped, but a one-tick
        /// timestamp difference forces the copy. The test uses the final local path, not the temp
        /// path.
        /// </summary>
        private static bool IsFileSkipable(ReadFileChunkResponse response, string filePathLocal)
        {
            var fi = new FileInfo(filePathLocal);

            return fi.Exists && fi.Length == response.TotalFileSize && fi.LastWriteTimeUtc == response.LastWriteTimeUtc;
        }

        /// <summary>
        /// Same test for a streamed download, using the size and timestamp carried in the download
        /// response.
        /// </summary>
        private static bool IsFileSkipable(DownloadFileResponse response, string filePathLocal)
        {
            var fi = new FileInfo(filePathLocal);

            return fi.Exists && fi.Length == response.TotalFileSize && fi.LastWriteTimeUtc == response.LastWriteTimeUtc;
        }

        /// <summary>
        /// Ends a channel. Close performs an orderly shutdown, but WCF's Close throws on a faulted
        /// channel, so a faulted one is aborted instead. A null channel is ignored.
        /// </summary>
        private static void CloseContextChannel(IContextChannel channel)
        {
            if (channel != null)
            {
                if (channel.State != CommunicationState.Faulted)
                {
                    channel.Close();
                }
                else
                {
                    channel.Abort();
                }
            }
        }

        #endregion

        /// <summary>
        /// Makes sure the WCF client proxy is open and ready.
        /// </summary>
        public void OpenConnection(bool useStream)
        {
            // The whole check-and-open runs under the lock, so two callers can't both see a null
            // channel and open two proxies. An existing channel is reused whatever its state; a
            // faulted one is replaced only after ValidateResponse or CloseConnection clears the
            // fields.
            lock (_lockObject)
            {
                if ((!useStream && _channel != null) || (useStream && _channelStream != null))
                {
                    return;
                }
                // Open uses the open/close timeout. OperationTimeout is the limit for each later
                // call on the proxy, and it comes from the streaming or the non-streaming channel
                // setting.
                var timeout     = new TimeSpan(0, 0, WcfFileSystemService.TimeoutSecOpenClose);
                var timeoutChan = new TimeSpan(0, 0, useStream ? WcfFileSystemService.TimeoutSecChannelStreaming : WcfFileSystemService.TimeoutSecChannel);
                var machineName = MachineName;
                // SetupProxyChannel stores the new proxy in the fields before Open is called. Any
                // failure below must therefore clear them through AbortChannel, or later calls
                // would reuse a channel that never opened.
                var channel     = SetupProxyChannel(useStream, machineName, false);

                try
                {
					channel.OperationTimeout = timeoutChan;
                    channel.Open(timeout);
                }
                catch (Exception exc)
                {
                    // Secure failover applies only to the request/response proxy and only when
                    // both settings allow it. A second proxy is built with forceNonSecure true and
                    // opened with the same timeouts. If that also fails, its fields are cleared
                    // and the second exception is thrown.
                    if (!useStream && WcfFileSystemService.AllowSecure && WcfFileSystemService.UseSecureFailover)
                    {
                        Log?.Warn($"{ClassName}.{nameof(OpenConnection)} - Retry using non-secure connection to \"{machineName}\" ({exc.GetType().Name} - {exc.Message.Trim()})");
                        try
                        {
                            channel = SetupProxyChannel(false, machineName, true);
							channel.OperationTimeout = timeoutChan;
                            channel.Open(timeout);
                        }
                        catch
                        {
                            AbortChannel(channel, false);
                            throw;
                        }
                    }
                    else
                    {
                        // Without failover, the half-built channel is aborted, its fields are
                        // reset, and the original exception reaches the caller.
                        AbortChannel(channel, useStream);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new proxy of the requested kind and stores it with its channel view, but
        /// doesn't open it. The streaming proxy factory takes no forceNonSecure argument, so that
        /// flag only affects the request/response proxy. Whatever proxy was in the same fields is
        /// overwritten without being closed.
        /// </summary>
        private IContextChannel SetupProxyChannel(bool useStream, string machineName, bool forceNonSecure)
        {
            if (!useStream)
            {
                _proxy = WcfFileSystemService.CreateServiceProxy(machineName, forceNonSecure);
                _channel = _proxy as IContextChannel;
                return _channel;
            }
            else
            {
                _proxyStream = WcfFileSystemService.CreateServiceProxyStream(machineName);
                _channelStream = _proxyStream as IContextChannel;
                return _channelStream;
            }            
        }

        /// <summary>
        /// Aborts rather than closes because the channel failed to open, then clears the field pair
        /// chosen by useStream.
        /// </summary>
        private void AbortChannel(IContextChannel channel, bool useStream)
        {
            channel?.Abort();
            if (useStream)
            {
                _channelStream = null;
                _proxyStream = null;
            }
            else
            {
                _channel = null;
                _proxy = null;
            }
        }

        /// <summary>
        /// Closes both proxies independently: a failure while closing one is logged as a warning
        /// and doesn't stop the other. The fields are cleared in finally blocks whatever happens,
        /// so the next OpenConnection builds fresh proxies.
        /// </summary>
        public override void CloseConnection()
        {
            lock (_lockObject)
            {
                // Presence is tested on the proxy field, but the channel field is what gets
                // closed; the two are always set and cleared together in this class.
                if (_proxy != null)
                {
                    try
                    {
                        CloseContextChannel(_channel);
                    }
                    catch (Exception exc)
                    {
                        // The doubled braces leave literal {0} and {1} placeholders in the
                        // interpolated text, passed with the exception type name and message as
                        // format arguments.
                        Log?.Warn($"{ClassName}.{nameof(CloseConnection)} - {{0}} - stream=n, msg=\"{{1}}\"", exc.GetType().Name, exc.Message);
                    }
                    finally
                    {
                        _channel = null;
                        _proxy = null;
                    }
                }
                if (_proxyStream != null)
                {
                    try
                    {
                        CloseContextChannel(_channelStream);
                    }
                    catch (Exception exc)
                    {
                        Log?.Warn($"{ClassName}.{nameof(CloseConnection)} - {{0}} - stream=y, msg=\"{{1}}\"", exc.GetType().Name, exc.Message);
                    }
                    finally
                    {
                        _channelStream = null;
                        _proxyStream = null;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the request/response proxy if needed and forwards the search. An exception from
        /// opening or calling becomes a failed response, which ValidateResponse then inspects for
        /// connection errors.
        /// </summary>
        public override FileSearchResponse GetFiles(FileSearchRequest request)
        {
            FileSearchResponse response;

            try
            {
                OpenConnection(false);
                response = _proxy.GetFiles(request);
            }
            catch (Exception exc)
            {
                response = new FileSearchResponse(exc, FileSystemConnectionState.Wcf);
            }
            ValidateResponse(response);

            return response;
        }

        /// <summary>
        /// Same pattern as GetFiles, except that the response is returned without going through
        /// ValidateResponse.
        /// </summary>
        public override ExecCommandResponse ExecCommand(ExecCommandRequest request)
        {
            ExecCommandResponse response;

            try
            {
                OpenConnection(false);
                response = _proxy.ExecCommand(request);
            }
            catch (Exception exc)
            {
                response = new ExecCommandResponse(exc, FileSystemConnectionState.Wcf);
            }

            return response;
        }

        /// <summary>
        /// Uploads a local file to the remote path, resuming at FilePositionStart. UseStream
        /// chooses between a loop of chunked Write calls on the request/response proxy and one
        /// Upload call on the streaming proxy. Failures, including argument errors, end up in the
        /// returned response.
        /// </summary>
        public override FileResponse CopyToRemote(string filePathLocal, string filePathRemote)
        {
            var response         = new FileResponse(FileSystemConnectionState.Wcf);
            var useStream        = UseStream;
            var chkLocal         = true;
            FileInfo fi          = null;
            FileStream fs        = null;
            LoggerTimer logger   = null;
            long byteCount       = 0L;
            // With SuppressLog set, loggerSource is null, and the timer at the end is neither fed
            // nor stopped.
            var loggerSource     = SuppressLog ? null : Log;

            try
            {
                if (filePathLocal == null)
                {
                    throw new ArgumentNullException(nameof(filePathLocal));
                }
                fi = new FileInfo(filePathLocal);
                if (!fi.Exists)
                {
                    throw new FileNotFoundException("Local file-path not found.", filePathLocal);
                }
                // A null remote path means the file keeps the same path on the remote machine.
                if (filePathRemote == null)
                {
                    filePathRemote = filePathLocal;
                }
                // When LocalCopyCheck reports the copy as handled, no WCF call is made. With
                // chkLocal still true, the byte count is taken from the file now at the remote
                // path; otherwise the response is marked skipped. This early return skips
                // ValidateResponse; the finally block still runs, with byteCount zero.
                if (LocalCopyCheck(filePathLocal, filePathRemote, ref chkLocal))
                {
                    if (chkLocal)
                    {
                        fi = new FileInfo(filePathRemote);
                        response.ByteCount = fi.Length;
                    }
                    else
                    {
                        response.Skipped = true;
                    }
                    return response;
                }

                // Settings are copied into locals once and used for the rest of the transfer.
                var preventBytesIn1stChunk = PreventBytesInFirstChunk;
                var useCheckSum            = UseCheckSum;
                var useCompression         = UseCompression;
                var useTempExtension       = UseTempExtension;
                var chunk                  = (byte[])null;

                // Read/write with the (resumable) chunked implementation.
                var bytes         = (byte[])null;
                // attemptNumber is AttemptCount plus one and appears only in the log text.
                var attemptNumber = AttemptCount + 1;
                var bytesRead     = 0;
                var readLen       = MaxChunkSize;
                var len           = readLen;
                var filePosition  = FilePositionStart;
                var fileSize      = fi.Length;
                // fileLeft is what remains after the resume point. For a 10-byte file with
                // FilePositionStart 8, fileLeft is 2, and the first chunk shrinks to 2 bytes
                // below.
                var fileLeft      = fileSize - filePosition;
                var machineName   = MachineName;
                var request       = new WriteFileChunkRequest(filePathRemote, fileSize, filePosition);
                var response2     = (WriteFileChunkResponse)null;

                logger = new LoggerTimer(loggerSource, string.Format(CultureInfo.InvariantCulture, "(machine={0}, from=\"{1}\", to=\"{2}\", file-pos-start={3}, max-chunk-size={4}, attempt={5}, gz={6}, tmp={7}, stream={8})", machineName, filePathLocal, string.Equals(filePathLocal, filePathRemote, StringComparison.Ordinal) ? "(same)" : filePathRemote, filePosition, len, attemptNumber, useCompression ? 'y' : 'n', useTempExtension ? 'y' : 'n', useStream ? 'y' : 'n'));
                // Already complete?
                if (fileLeft == 0 && 0 < filePosition)
                {
                    // An earlier attempt already sent every byte, so nothing is sent again. A
                    // zero-length file at position 0 doesn't take this path; it goes on to send
                    // one empty last chunk.
                    return response;
                }
                // A resume position beyond the local file's length is reported as an error rather
                // than treated as done.
                if (0 > fileLeft)
                {
                    throw new BaseFileSystemException(string.Format(CultureInfo.InvariantCulture, "The file-position {0} on the local-file '{1}' is too big.", filePosition, filePathLocal));
                }
                // len and readLen never exceed what remains, so a zero-length remainder gives len
                // 0 and no read buffer.
                if (fileLeft < len)
                {
                    len = (int)fileLeft;
                    readLen = len;
                }
                OpenConnection(useStream);
                request.IsCompressed   = useCompression;
                request.UseCheckSum    = useCheckSum;
                request.UseTempExtension = useTempExtension;
                request.CreationTimeUtc = fi.CreationTimeUtc;
                request.LastWriteTimeUtc = fi.LastWriteTimeUtc;

                // The source is opened with FileShare.ReadWrite, so other handles that read or
                // write the file don't block the upload.
                fs = new FileStream(filePathLocal, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, Common.Core.IO.FileUtility.DefaultBufferSize);
                if (0 < filePosition)
                {
                    fs.Seek(filePosition, SeekOrigin.Begin);
                }
                // bytes is the reused read buffer. It stays null for an empty remainder, which is
                // why the checksum step tests it.
                bytes = 0 < len ? new byte[len] : null;
                if (!useStream)
                {
                    // Worked example: a 10-byte file, MaxChunkSize 4, start 0. Writes of 4, 4 and
                    // 2 bytes go out, the last flagged IsLastChunk; FilePosition goes 0, 4, 8, and
                    // byteCount ends at 10. With PreventBytesInFirstChunk, an extra byte-less
                    // Write comes first.
                    while (true)
                    {
                        if (0 < fileLeft)
                        {
                            // Read from file.
                            if (!preventBytesIn1stChunk)
                            {
                                // With PreventBytesInFirstChunk set, the first pass reads nothing
                                // and sends a null chunk, so a Skipped reply can end the upload
                                // before any data is sent; reading starts on the next pass.
                                bytesRead = fs.Read(bytes, 0, len);
                                // A full read sends the shared buffer itself. A short read copies
                                // just the bytes read into a right-sized array, so stale buffer
                                // contents aren't sent.
                                if (bytesRead == bytes.Length)
                                {
                                    chunk = bytes;
                                }
                                else
                                {
                                    chunk = new byte[bytesRead];
                                    Array.Copy(bytes, chunk, bytesRead);
                                }
                                if (useCompression)
                                {
                                    // Compression runs after trimming, so the sent chunk can
                                    // differ in length from len; the file position still advances
                                    // by len.
                                    chunk = Common.Core.Utility.CompressionUtility.Compress(chunk);
                                }
                            }
                        }
                        else if (chunk != null)
                        {
                            chunk = null;
                        }

                        // Last chunk?
                        if (!preventBytesIn1stChunk && fileLeft <= len)
                        {
                            // fileLeft <= len means this read covers the rest of the file. The
                            // flag isn't set on the byte-less first pass.
                            request.IsLastChunk = true;
                        }

                        // Write to remote file.
                        request.Bytes = chunk;
                        // The checksum is computed over the bytes actually sent, that is after
                        // compression. It is skipped when bytes is null, as for an empty file.
                        if (useCheckSum && bytes != null)
                        {
                            request.CheckSum = WcfFileSystemService.CalculateCheckSum(request.Bytes);
                        }
                        // A Skipped reply ends the upload at once, with the response marked
                        // skipped and no further reads.
                        response2 = _proxy.Write(request);
                        if (response2.IsOk)
                        {
                            if (response2.Skipped)
                            {
                                response.Skipped = true;
                                break;
                            }
                            // Only a pass that carried data advances the counters. The byte-less
                            // first pass just clears the flag so that the next pass reads.
                            if (chunk != null)
                            {
                                byteCount += len;
                                fileLeft -= len;
                                request.FilePosition += len;
                            }
                            else if (preventBytesIn1stChunk)
                            {
                                preventBytesIn1stChunk = false;
                            }
                        }
                        else
                        {
                            // A failed Write copies the remote error into the response and stops.
                            // byteCount keeps what earlier chunks sent, so FilePositionStart will
                            // resume after them.
                            response.SetException(response2);
                            break;
                        }

                        // Reset bytes buffer-read max.
                        if (0 >= fileLeft)
                            break;

                        // The last chunk shrinks to the remainder, for example 2 bytes with a
                        // chunk size of 4. len is then used both for the read and for advancing
                        // the position.
                        if (fileLeft < len)
                        {
                            len = (int)fileLeft;
                        }
                    }
                }
                // Streaming
                else
                {
                    // Streaming sends the whole remainder in one call. The FileStream, already
                    // positioned at filePosition, is handed to the service as the request stream
                    // together with the file's size, timestamps and target path.
                    var request3 = new UploadFileRequest();
                    request3.CreationTimeUtc = fi.CreationTimeUtc;
                    request3.FilePosition    = filePosition;
                    request3.FullName        = filePathRemote;
                    request3.LastWriteTimeUtc = fi.LastWriteTimeUtc;
                    request3.UseTempExtension = useTempExtension;
                    request3.TotalFileSize   = fi.Length;
                    request3.Stream          = fs;
                    var response3 = _proxyStream.Upload(request3);

                    if (response3.IsOk)
                    {
                        if (!response3.Skipped)
                        {
                            // On success, the whole remainder counts as sent, so FilePositionStart
                            // ends at the file size.
                            byteCount = fileLeft;
                        }
                        else
                        {
                            response.Skipped = true;
                        }
                    }
                    else
                    {
                        // Only the error text and type name are copied, which is enough for
                        // ValidateResponse to classify the failure by type name.
                        response.ExceptionMessage = response3.ExceptionMessage;
                        response.ExceptionTypeName = response3.ExceptionTypeName;
                    }
                }

                // The handle is closed before the optional deletion below, so this call doesn't
                // hold the source file open.
                fs.Close();
                fs = null;

                // Delete source on success?
                if (response.IsOk && DeleteSourceAfterCopyToRemote)
                {
                    // The source is removed only when the response is still OK after the transfer.
                    Common.Core.IO.FileUtility.DeleteSafe(filePathLocal, loggerSource, LoggerLevel.Warn);
                }
            }
            catch (Exception exc)
            {
                // Argument, file and WCF exceptions alike become the response's error. The finally
                // block still records any bytes sent before the failure.
                response.SetException(exc);
            }
            finally
            {
                // Ensure closed.
                if (fs != null)
                {
                    try
                    {
                        fs.Close();
                    }
                    catch (Exception)
                    {
                    }
                }

                // Update metrics.
                if (0L < byteCount)
                {
                    // Advancing FilePositionStart by what was sent is what lets a retry resume. If
                    // 8 of 10 bytes are sent before a failure, it moves from 0 to 8, and the next
                    // call seeks there with 2 bytes left.
                    response.ByteCount = byteCount;
                    FilePositionStart += byteCount;
                }

                if (logger != null && loggerSource != null)
                {
                    // The timer is fed and stopped only when a log target exists.
                    logger.Counter = byteCount;
                    HandleResponseLoggerTimerSuffix(response, logger);
                    logger.Stop();
                }
            }
            ValidateResponse(response);

            return response;
        }

        /// <summary>
        /// Downloads a remote file to the local path, resuming at FilePositionStart, either as
        /// repeated Read calls or as one streamed Download. With UseTempExtension, data is written
        /// to the local path plus ".tmp" and copied over the final file only on success.
        /// </summary>
        public override FileResponse CopyFromRemote(string filePathLocal, string filePathRemote)
        {
            var response          = new FileResponse(FileSystemConnectionState.Wcf);
            var useCheckSum       = UseCheckSum;
            var useStream         = UseStream;
            var chkRemote         = true;
            FileInfo fi           = null;
            FileStream fs         = null;
            LoggerTimer logger    = null;
            long byteCount        = 0L;
            var loggerSource      = SuppressLog ? null : Log;
            Stream stream         = null;
            string filePath       = null;

            try
            {
                if (filePathRemote == null)
                {
                    throw new ArgumentNullException(nameof(filePathRemote));
                }
                if (filePathLocal == null)
                {
                    // A null local path means the file lands at the same path locally.
                    filePathLocal = filePathRemote;
                }
                // Mirror of the upload check: a copy handled by LocalCopyCheck reports the local
                // file's length, or a skip, without any WCF call.
                if (LocalCopyCheck(filePathRemote, filePathLocal, ref chkRemote))
                {
                    if (chkRemote)
                    {
                        fi = new FileInfo(filePathLocal);
                        response.ByteCount = fi.Length;
                    }
                    else
                    {
                        response.Skipped = true;
                    }
                    return response;
                }

                // Local options.
                var preventBytesIn1stChunk = PreventBytesInFirstChunk;
                var useCompression         = UseCompression;
                var useTempExtension       = UseTempExtension;
                var checkFileSize          = true;
                var bytes                  = (byte[])null;
                // The temp file is opened exclusively, while the final file stays readable by
                // others during the download.
                var fileShare              = useTempExtension ? FileShare.None : FileShare.Read;

                // Read/write with the (resumable) chunked implementation.
                var attemptNumber  = AttemptCount + 1;
                var bytesWritten   = 0;
                var len            = MaxChunkSize;
                var filePosition   = FilePositionStart;
                var request        = (ReadFileChunkRequest)null;
                var response2      = (ReadFileChunkResponse)null;
                var request3       = (DownloadFileRequest)null;
                var response3      = (DownloadFileResponse)null;
                var machineName    = MachineName;
                // filePathRemote2 holds the local temp path, which is the local path with ".tmp"
                // appended.
                var filePathRemote2 = filePathLocal + ".tmp";

                filePath = useTempExtension ? filePathRemote2 : filePathLocal;
                fi       = new FileInfo(filePath);
                logger   = new LoggerTimer(loggerSource, string.Format(CultureInfo.InvariantCulture, "(machine={0}, from=\"{1}\", to=\"{2}\", file-pos-start={3}, max-chunk-size={4}, attempt={5}, gz={6}, tmp={7}, stream={8})", machineName, filePathRemote, string.Equals(filePathRemote, filePathLocal, StringComparison.Ordinal) ? "(same)" : filePathLocal, filePosition, len, attemptNumber, useCompression ? 'y' : 'n', useTempExtension ? 'y' : 'n', useStream ? 'y' : 'n'));
                // Resuming needs the partial file from the earlier attempt; without it, the saved
                // position has nothing to continue, so the call fails.
                if (0 < filePosition && !fi.Exists)
                {
                    throw new FileNotFoundException("The local-file was not found.", filePath);
                }
                if (NeedsCheckIfFilePresentWithTimestampWithinRange)
                {
                    CheckIfFilePresentWithTimestampWithinRange(loggerSource);
                }
                OpenConnection(useStream);

                // Chunked downloads need the FileStream opened before loop.
                if (filePosition == 0)
                {
                    // A fresh download creates the target directory first. Only the temp file is
                    // created here; the final file is created after the first reply shows the copy
                    // isn't skipped, so a skipped download leaves an existing local file
                    // untouched.
                    if (!Directory.Exists(fi.DirectoryName))
                    {
                        Directory.CreateDirectory(fi.DirectoryName);
                    }
                    if (useTempExtension)
                    {
                        fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, fileShare, Common.Core.IO.FileUtility.DefaultBufferSize);
                    }
                }
                else
                {
                    // Resuming transfer, so re-open the file for Write & Seek.
                    fs = new FileStream(filePath, FileMode.Open, FileAccess.Write, fileShare, Common.Core.IO.FileUtility.DefaultBufferSize);
                    // Resuming opens the existing partial file without truncating it and continues
                    // writing at the saved position.
                    fs.Seek(filePosition, SeekOrigin.Begin);
                }
                if (!useStream)
                {
                    // Chunks of MaxChunkSize are requested from filePosition with the compression
                    // and checksum settings. PreventBytesInFirstChunk turns the first request into
                    // a zero-length read whose reply is used for its size and timestamps.
                    request = new ReadFileChunkRequest(filePathRemote, filePosition, len, useCompression, true, useCheckSum);
                    if (preventBytesIn1stChunk)
                    {
                        request.ReadLength = 0;
                    }
                    do
                    {
                        // Each pass reads one chunk; a failed reply stops the loop with its error
                        // copied into the response.
                        response2 = _proxy.Read(request);
                        if (!response2.IsOk)
                        {
                            response.SetException(response2);
                            break;
                        }
                        if (useCheckSum)
                        {
                            // The checksum check runs before any bytes from the reply are written.
                            response2.ValidateCheckSum();
                        }
                        // The first reply is used once for the skip test and for preparing the
                        // output file; checkFileSize then stays false for later chunks.
                        if (checkFileSize)
                        {
                            if (IsFileSkipable(response2, filePathLocal))
                            {
                                response.Skipped = true;
                                break;
                            }
                            if (!useTempExtension && fs == null)
                            {
                                fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, fileShare, Common.Core.IO.FileUtility.DefaultBufferSize);
                            }
                            // The stream is moved to the remote total size and back to its saved
                            // position, so the write position ends unchanged. The move is skipped
                            // for a temp file that is already at least that long.
                            if (!useTempExtension || fi.Length < response2.TotalFileSize)
                            {
                                var tmpFilePos = fs.Position;
                                fs.Seek(response2.TotalFileSize, SeekOrigin.Begin);
                                fs.Seek(tmpFilePos, SeekOrigin.Begin);
                            }
                            checkFileSize = false;
                        }
                        // Data is decompressed if needed and appended at the stream position, and
                        // the next request starts right after it. continue in a do-while still
                        // evaluates IsLastChunk, so the loop ends after the chunk flagged last.
                        if (0 < response2.BytesRead)
                        {
                            bytes = response2.GetBytesDecompressed();
                            bytesWritten = bytes.Length;
                            fs.Write(bytes, 0, bytesWritten);
                            byteCount += bytesWritten;
                            request.FilePosition += bytesWritten;
                            continue;
                        }
                        else if (preventBytesIn1stChunk)
                        {
                            // A byte-less first reply just restores the normal read length; the
                            // same position is then requested again, this time with data.
                            preventBytesIn1stChunk = false;
                            request.ReadLength = len;
                        }
                    }
                    while (!response2.IsLastChunk);
                }
                else
                {
                    // Streaming
                    request3 = new DownloadFileRequest();
                    // Streaming asks for the file from filePosition in one call. The reply stream
                    // is read in buffers of MaxChunkSize until Read returns 0.
                    request3.FilePositionStart = filePosition;
                    request3.FullName = filePathRemote;
                    response3 = _proxyStream.Download(request3);
                    if (response3.IsOk)
                    {
                        // Same skip test and output preparation as on the chunked path, using the
                        // streamed reply's size and timestamp.
                        if (!IsFileSkipable(response3, filePathLocal))
                        {
                            if (!useTempExtension && fs == null)
                            {
                                fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, fileShare, Common.Core.IO.FileUtility.DefaultBufferSize);
                            }
                            if (!useTempExtension || fi.Length < response3.TotalFileSize)
                            {
                                var tmpFilePos = fs.Position;
                                fs.Seek(response3.TotalFileSize, SeekOrigin.Begin);
                                fs.Seek(tmpFilePos, SeekOrigin.Begin);
                            }
                            stream = response3.Stream;
                            bytes = new byte[len];

                            // Each buffer is written as soon as it is read, and byteCount counts
                            // the raw bytes taken from the stream.
                            while (0 < (bytesWritten = stream.Read(bytes, 0, len)))
                            {
                                fs.Write(bytes, 0, bytesWritten);
                                byteCount += bytesWritten;
                            }

                            // Close stream.
                            stream.Close();
                            stream = null;
                        }
                        else
                        {
                            // A skipped download still keeps the reply stream so that the finally
                            // block closes it.
                            stream = response3.Stream;
                            response.Skipped = true;
                        }
                    }
                    else
                    {
                        // A failed reply sets the error and leaves fs open, so the finally block
                        // discards the output.
                        response.SetException(response3);
                    }
                }

                // Success ?
                if (response.IsOk)
                {
                    // Ensure closed.
                    if (fs != null)
                    {
                        // Closing here and setting fs to null tells the finally block that the
                        // output is complete and must not be deleted.
                        fs.Close();
                        fs = null;
                    }

                    // If skipped, then delete temp file.
                    if (!response.Skipped)
                    {
                        // Use temp-path?
                        if (useTempExtension)
                        {
                            // The finished temp file is copied over the final path; its timestamps
                            // are then set from the remote file's values.
                            Common.Core.IO.FileUtility.Copy(filePathRemote2, filePathLocal, overwrite: true, recreateFile: true);
                        }
                        // Update timestamp.
                        fi = new FileInfo(filePathLocal);
                        if (fi.Exists)
                        {
                            // Update timestamp.
                            if (response2 != null)
                            {
                                // response2 is non-null only on the chunked path and response3
                                // only on the streaming path, so exactly one of these branches
                                // applies.
                                UpdateFileInfoTimestamps(fi, response2.CreationTimeUtc, response2.LastWriteTimeUtc);
                            }
                            else if (response3 != null)
                            {
                                UpdateFileInfoTimestamps(fi, response3.CreationTimeUtc, response3.LastWriteTimeUtc);
                            }
                        }
                    }
                    else if (useTempExtension)
                    {
                        // Delete temp local file.
                        Common.Core.IO.FileUtility.DeleteSafe(filePath);
                    }
                }
            }
            catch (Exception exc)
            {
                // An exception leaves fs open, which the finally block treats as an unfinished
                // download.
                response.SetException(exc);
            }
            finally
            {
                // Ensure closed.
                if (stream != null)
                {
                    try
                    {
                        stream.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
                // An fs still open here means the download didn't finish successfully. The file is
                // closed and deleted, whether temp or final, and FilePositionStart returns to 0 so
                // a retry starts from scratch. Zeroing byteCount keeps the metrics step from
                // moving the position again.
                if (fs != null)
                {
                    try
                    {
                        fs.Close();
                    }
                    catch (Exception)
                    {
                    }
                    // Temp local file?
                    if (filePath != null)
                    {
                        Common.Core.IO.FileUtility.DeleteSafe(filePath);
                        // The local file is gone, so a retry starts from the beginning.
                        byteCount = 0L;
                        FilePositionStart = 0L;
                    }
                }

                // Update metrics.
                if (0L < byteCount)
                {
                    // On success, FilePositionStart advances by the bytes written, for example
                    // from 0 to the file length on a fresh download.
                    response.ByteCount = byteCount;
                    FilePositionStart += byteCount;
                }

                if (logger != null && loggerSource != null)
                {
                    logger.Counter = byteCount;
                    HandleResponseLoggerTimerSuffix(response, logger);
                    logger.Stop();
                }
            }
            ValidateResponse(response);

            return response;
        }

        /// <summary>
        /// Reads one chunk of MaxChunkSize at FilePositionStart of FilePathRemote over the
        /// request/response proxy. It doesn't advance FilePositionStart, so moving through a file
        /// is left to the caller.
        /// </summary>
        public override ReadFileChunkResponse ReadFromRemote()
        {
            var response        = new ReadFileChunkResponse(FileSystemConnectionState.Wcf);
            var useCompression  = UseCompression;
            var attemptNumber   = AttemptCount + 1;
            var len             = MaxChunkSize;
            var loggerSource    = SuppressLog ? null : Log;
            var filePosition    = FilePositionStart;
            var filePathRemote  = FilePathRemote;
            var machineName     = MachineName;
            // The request is built before the null check below but is sent only after that check
            // passes.
            var request         = new ReadFileChunkRequest(filePathRemote, filePosition, len, useCompression, true, false);
            LoggerTimer logger  = null;

            try
            {
                if (filePathRemote == null)
                {
                    throw new ArgumentException("No 'FilePathRemote' was specified.");
                }

                // Local request?
                if (IsLocalRequest)
                {
                    // A request on the local machine is served by a NetBiosFileSystem built from
                    // the same machine and parameters, bypassing WCF and this method's logging and
                    // validation.
                    var fsNb = new NetBiosFileSystem(Machine, Parameters);
                    return fsNb.ReadFromRemote();
                }

                logger = new LoggerTimer(loggerSource, string.Format(CultureInfo.InvariantCulture, "(machine={0}, from=\"{1}\", file-pos-start={2}, max-chunk-size={3}, attempt={4}, gz={5})", machineName, filePathRemote, filePosition, len, attemptNumber, useCompression ? 'y' : 'n'), LoggerLevel.Debug);
                // Verify our local copy.
                if (NeedsCheckIfFilePresentWithTimestampWithinRange)
                {
                    CheckIfFilePresentWithTimestampWithinRange(loggerSource);
                }
                OpenConnection(false);

                // Read file.
                response = _proxy.Read(request);
                if (request.UseCheckSum)
                {
                    response.ValidateCheckSum();
                }
            }
            catch (Exception exc)
            {
                response.SetException(exc);
            }
            finally
            {
                if (logger != null && loggerSource != null)
                {
                    // The timer counter records the bytes read for this chunk.
                    logger.Counter = response.BytesRead;
                    HandleResponseLoggerTimerSuffix(response, logger);
                    logger.Stop();
                }
            }
            ValidateResponse(response);

            return response;
        }

        /// <summary>
        /// Starts a streamed download at FilePositionStart and returns the response with its open
        /// stream; reading and closing that stream is left to the caller.
        /// </summary>
        public override DownloadFileResponse DownloadFromRemote()
        {
            DownloadFileResponse response  = new DownloadFileResponse(FileSystemConnectionState.Wcf);
            var attemptNumber              = AttemptCount + 1;
            var loggerSource               = SuppressLog ? null : Log;
            var filePosition               = FilePositionStart;
            var filePathRemote             = FilePathRemote;
            var machineName                = MachineName;
            LoggerTimer logger             = null;
            var request                    = new DownloadFileRequest(filePathRemote, filePosition);

            try
            {
                if (filePathRemote == null)
                {
                    throw new ArgumentException("No 'FilePathRemote' was specified.");
                }

                // Local request?
                if (IsLocalRequest)
                {
                    var fsNb = new NetBiosFileSystem(Machine, Parameters);
                    return fsNb.DownloadFromRemote();
                }

                logger = new LoggerTimer(loggerSource, string.Format(CultureInfo.InvariantCulture, "(machine={0}, from=\"{1}\", file-pos-start={2}, attempt={3})", machineName, filePathRemote, filePosition, attemptNumber), LoggerLevel.Debug);
                // Verify our local copy.
                if (NeedsCheckIfFilePresentWithTimestampWithinRange)
                {
                    CheckIfFilePresentWithTimestampWithinRange(loggerSource);
                }
                // Only the streaming proxy is opened for this call.
                OpenConnection(true);

                // Read file.
                response = _proxyStream.Download(request);
            }
            catch (Exception exc)
            {
                response.SetException(exc);
            }
            finally
            {
                if (logger != null && loggerSource != null)
                {
                    HandleResponseLoggerTimerSuffix(response, logger);
                    logger.Stop();
                }
            }
            ValidateResponse(response);

            return response;
        }

        /// <summary>
        /// Stamps every checked response as WCF. For a failure whose exception type name is one of
        /// four connection-related names, it closes both proxies and records a WCF connection
        /// failure on the machine, so the next call reconnects. Matching uses the exact simple type
        /// name, so a derived type such as FaultException doesn't match CommunicationException.
        /// </summary>
        protected override void ValidateResponse(BaseResponse response)
        {
            response.ConnectionState = FileSystemConnectionState.Wcf;
            if (response.IsOk)
                return;

            // Invalidate connection on connection errors.
            switch (response.ExceptionTypeName)
            {
                case nameof(CommunicationException):
                case nameof(EndpointNotFoundException):
                case nameof(InvalidDataException):
                case nameof(TimeoutException):
                {
                    CloseConnection();

                    Machine.UpdateConnectionFailureWcf();
                    break;
                }
            }
        }
    }
}
