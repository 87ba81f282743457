/*
 * Copies files to and from another machine, lists its directories, and reads or streams its files
 * by turning local drive paths into administrative-share UNC paths and using ordinary System.IO
 * streams on them. Each operation takes its settings from inherited properties such as
 * MachineName, FilePositionStart, MaxChunkSize, UseTempExtension and SuppressLog. It catches
 * exceptions raised in its body into the response object instead of throwing them. Most paths end
 * in ValidateResponse, which stamps the NetBios connection state and flags the machine when a
 * SecurityException was recorded. The two copy methods advance the shared FilePositionStart by the
 * bytes they wrote, so a later call on the same instance resumes where a failed attempt stopped.
 */
namespace MivoRia.Common.FileSystem {
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Log;
    using MivoRia.Common.Interfaces.Core;
    using System;
    using System.Globalization;
    using System.IO;

    public class NetBiosFileSystem : BaseFileSystem {
        public const string
            ClassName = "NetBiosFileSystem";

        //=====================================================================================================

        public override bool UseCompression {
            // Reports false whatever was assigned, so compression is never used for these
            // transfers.
            get {
                return false;
            }

            set {
                // Assigning true pushes false into the base property instead; assigning false
                // changes nothing.
                if (value) {
                    base.UseCompression = false;
                }
            }
        }

        //=====================================================================================================

        public NetBiosFileSystem(MachineInfo machine)
            : this(machine, null) {
        }

        public NetBiosFileSystem(MachineInfo machine, FileCopyParameters parameters)
            : base(machine, parameters) {
            // Marks the passed-in MachineInfo itself as using NetBIOS, so every holder of that
            // object sees the change; the one-argument constructor reaches this too, but the copy
            // constructor does not.
            machine.ConnectionState = FileSystemConnectionState.NetBios;
        }

        /// <summary>
        /// Used by Clone; the state is copied by the base copy constructor and the machine's
        /// connection state is left as it is.
        /// </summary>
        public NetBiosFileSystem(NetBiosFileSystem copyFrom)
            : base(copyFrom) {
        }

        //=====================================================================================================

        public static string GetNetBiosFullPathName(string machineName, string filePath) {
            // A null or empty value for either argument raises ArgumentNullException.
            if (string.IsNullOrEmpty(machineName)) {
                throw new ArgumentNullException("machineName");
            }
            if (string.IsNullOrEmpty(filePath)) {
                throw new ArgumentNullException("filePath");
            }

            // convert 'c:\what\ever.txt' to '\\localhost\c$\what\ever.txt'

            if (1 < filePath.Length && filePath[1].Equals(':')) {
                // A second character of ':' marks a drive path: the drive letter becomes an
                // administrative share and the rest is appended, e.g. machine "srv" with
                // "d:\logs\a.txt" gives "\\srv\d$\logs\a.txt", and a bare "d:" gives "\\srv\d$".
                return (
                    string.Format(CultureInfo.InvariantCulture,
                    @"\\{0}\{1}${2}", machineName, filePath[0], (2 < filePath.Length ? filePath.Substring(2) : String.Empty))
                );
            } else {
                // Any other path is simply prefixed with the machine, e.g. "share\x.txt" on "srv"
                // gives "\\srv\share\x.txt".
                return (
                    string.Format(CultureInfo.InvariantCulture,
                    @"\\{0}\{1}", machineName, filePath)
                );
            }
        }

        //=====================================================================================================

        public override object Clone() {
            // Produces a new instance through the copy constructor.
            return (new NetBiosFileSystem(this));
        }

        //=====================================================================================================

        public override FileSearchResponse GetFiles(FileSearchRequest request) {
            FileSearchResponse response = null;
            string fileName = null;

            try {
                if (request == null) {
                    throw new ArgumentNullException("request");
                }

                // The request carries a machine-local path such as "c:\dir", which is resolved
                // against MachineName before the search.
                fileName = GetNetBiosFullPathName(MachineName, request.Path);

                response = FileSystemUtility.SearchDirectory(fileName, request);
            } catch (Exception ex) {
                // A null request or any search failure becomes a failed response carrying the
                // exception rather than a thrown exception.
                response = new FileSearchResponse(ex, FileSystemConnectionState.NetBios);
            }

            // Runs for both outcomes; on failure it may mark the machine's NetBIOS connection as
            // failed.
            ValidateResponse(response);

            return (response);
        }

        //=====================================================================================================

        public override FileResponse CopyToRemote(string filePathLocal, string filePathRemote) {
            // Failures are recorded on this reply by the catch block, and the reply is returned
            // instead of an exception being thrown.
            FileResponse reply = new FileResponse(FileSystemConnectionState.NetBios);
            bool needsCopy = true;
            bool useTempExtension = UseTempExtension;
            byte[] buffer = null;
            // With a temp extension the .tmp file is written exclusively; otherwise other
            // processes may still read the target while it grows.
            FileShare shareMode = (
                useTempExtension ? FileShare.None : FileShare.Read
            );
            FileInfo fileInfoLocal = null;
            FileInfo fileInfoRemote = null;
            FileStream streamLocal = null;
            FileStream streamRemote = null;
            int bytesCredit = 0;
            // Used here only in the log text.
            int attemptLimit = (AttemptCount + 1); // (includes first attempt)
            int maxChunkSize = MaxChunkSize;
            int bufferSize = maxChunkSize;
            // Byte offset to resume from; zero means a fresh copy.
            long filePosition = FilePositionStart;
            long bytesTotal = 0;
            string machineName = MachineName, fileName, fileNameTemp, fileNameCopy;
            // A null logger turns logging off; the finally block checks it before touching the
            // timer.
            ILogger logger = (SuppressLog ? null : Log);
            LoggerTimer logTimer = null;
            long byteCountCopied = 0;

            try {
                if (filePathLocal == null) {
                    throw new ArgumentNullException("filePathLocal");
                }

                fileInfoLocal = new FileInfo(filePathLocal);
                if (!fileInfoLocal.Exists) {
                    throw new FileNotFoundException("Local file-path not found.", filePathLocal);
                }

                // if the remote-file-path is not specified, use the local-file-path
                if (filePathRemote == null) {
                    // A null remote path reuses the local one, so the file lands at the same drive
                    // path on the remote machine.
                    filePathRemote = filePathLocal;
                }

                // if the local and remote file-paths are the same, just return success
                if (LocalCopyCheck(filePathLocal, filePathRemote, ref needsCopy)) {
                    // When LocalCopyCheck returns true no streams are opened: needsCopy left true
                    // reports the length of the file at filePathRemote, while false marks the
                    // reply as skipped.
                    if (needsCopy) {
                        fileInfoRemote = new FileInfo(filePathRemote);
                        reply.ByteCount = fileInfoRemote.Length;
                    } else {
                        reply.Skipped = true;
                    }

                    // Returning inside the try still runs the finally block but skips
                    // ValidateResponse below.
                    return (reply);
                }

                // Created only after the early exits, so the finally block logs only real copy
                // attempts.
                logTimer = new LoggerTimer(logger, string.Format(CultureInfo.InvariantCulture,
                    "(machine={0}, from=\"{1}\", to=\"{2}\", file-pos-start={3}, max-chunk-size={4}, attempt={5})",
                    machineName, filePathLocal,
                    (filePathLocal.Equals(filePathRemote) ? "(same)" : filePathRemote), filePosition, bufferSize, attemptLimit
                ));

                // Bytes still to send, e.g. a 10,000-byte file resumed at position 4,000 leaves
                // 6,000.
                bytesTotal = (fileInfoLocal.Length - filePosition);
                fileName = GetNetBiosFullPathName(machineName, filePathRemote);
                // The temp name is the remote UNC name plus ".tmp"; fileNameCopy is the file
                // actually written.
                fileNameTemp = (fileName + ".tmp");
                fileNameCopy = (useTempExtension ? fileNameTemp : fileName);
                fileInfoRemote = new FileInfo(fileNameCopy);

                // see if the local-file has already been copied
                if (bytesTotal.Equals(0) && fileInfoRemote.Exists && !useTempExtension) {
                    // Nothing is left to send and the target exists, so the reply returns with no
                    // byte count; with a temp extension this shortcut is not taken.
                    return (reply);
                }

                // make sure that we didn't get an unobvious start-position error
                if (0 > bytesTotal) {
                    // A start position beyond the local length, e.g. 12,000 on a 10,000-byte file,
                    // makes bytesTotal negative.
                    throw (new BaseFileSystemException(string.Format(CultureInfo.InvariantCulture,
                        "The file-position {0} on local-file '{1}' is too big.", filePosition, filePathLocal)));
                }

                // make sure that the remote-file exists if we aren't starting at the beginning
                if (0 < filePosition && !fileInfoRemote.Exists) {
                    // A resume continues the partly written file, which must therefore exist under
                    // the name being written.
                    throw new FileNotFoundException("The remote-file was not found.", fileNameCopy);
                }

                // if we are starting at the beginning, check if we can skip the copy
                if (0 == filePosition) {
                    // Checked against the final name even when writing through .tmp; equal length
                    // and equal UTC last-write time count as already copied.
                    FileInfo tempInfo = new FileInfo(fileName);

                    if (tempInfo.Exists
                    && fileInfoLocal.Length == tempInfo.Length
                    && fileInfoLocal.LastWriteTimeUtc == tempInfo.LastWriteTimeUtc) {
                        // ok, the file already exists, no need to copy
                        reply.Skipped = true;
                        return (reply);
                    }
                }

                // if the number of remaining bytes is less than the buffer-size, shrink the size
                if (bytesTotal < bufferSize) {
                    // With 6,000 bytes remaining and a 65,536-byte chunk limit the buffer shrinks
                    // to 6,000; zero remaining makes it zero, which skips the loop and leaves an
                    // empty target.
                    bufferSize = maxChunkSize = (int)bytesTotal;
                }

                // The source is opened with ReadWrite sharing so a file another process is still
                // writing can be read.
                streamLocal = new FileStream(
                    filePathLocal,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.ReadWrite, // (try to access when another process is updating)
                    FileUtility.DefaultBufferSize
                );
                // Only a fresh copy creates the target directory; a resume has already proved the
                // target file exists.
                if (0 < filePosition) {
                    streamLocal.Seek(filePosition, SeekOrigin.Begin);
                } else if (!Directory.Exists(fileInfoRemote.DirectoryName)) {
                    // make sure that the directory exists before creating the file-stream
                    Directory.CreateDirectory(fileInfoRemote.DirectoryName);
                }

                // Create truncates any old target for a fresh copy, while Open keeps the bytes
                // already written so the resumed data continues them.
                streamRemote = new FileStream(
                    fileNameCopy,
                    ((0 == filePosition) ? FileMode.Create : FileMode.Open),
                    FileAccess.Write,
                    shareMode,
                    FileUtility.DefaultBufferSize
                );
                if (fileInfoRemote.Length < fileInfoLocal.Length) {
                    streamRemote.Seek(fileInfoLocal.Length, SeekOrigin.Begin);
                }
                // Writing starts at the same offset the source was seeked to, keeping both streams
                // aligned.
                streamRemote.Seek(filePosition, SeekOrigin.Begin);

                if (0 < bufferSize) {
                    buffer = new byte[bufferSize];

                    while (true) {
                        // Read may return fewer bytes than asked; only the count returned is
                        // written and counted.
                        bytesCredit = streamLocal.Read(buffer, 0, bufferSize);
                        if (0 >= bytesCredit) {
                            // not sure why, but we reached the end-of-file
                            break;
                        }
                        streamRemote.Write(buffer, 0, bytesCredit);
                        byteCountCopied += bytesCredit;
                        bytesTotal -= bytesCredit;
                        // bytesTotal stops the copy at the length measured before opening, so
                        // bytes appended to the source meanwhile are not copied.
                        if (0 >= bytesTotal) {
                            // we finished the file
                            break;
                        }
                        // The last request is trimmed to the exact remainder, e.g. 2,500 left with
                        // a 4,096-byte buffer asks for 2,500.
                        if (bytesTotal < bufferSize) {
                            bufferSize = (int)bytesTotal;
                        }
                    }
                }

                // Both streams are closed before the temp copy so the .tmp file is complete and
                // its handle released.
                streamLocal.Close();
                streamLocal = null;

                streamRemote.Close();
                streamRemote = null;

                // The final name receives the data only once every byte is in the .tmp file.
                if (useTempExtension) {
                    // now copy the temp file to the real file
                    FileUtility.Copy(fileNameTemp, fileName, true, true, null);
                }

                // update the timestamps on the copied file
                fileInfoRemote = new FileInfo(fileName);
                // Timestamps go onto the final name, not the .tmp file, with the local file as
                // their source.
                UpdateFileInfoTimestamps(fileInfoRemote, fileInfoLocal);

                // delete the original file if needed
                if (DeleteSourceAfterCopyToRemote) {
                    // Reached only after a complete copy; an earlier exception leaves the source
                    // in place.
                    FileUtility.DeleteSafe(filePathLocal, logger, LoggerLevel.Fine);
                }
            } catch (Exception ex) {
                // Any failure, including argument errors, ends up on the reply; bytes written
                // before it are still counted in the finally block.
                reply.SetException(ex);
            } finally {
                // clean up by closing the streams and files (and copying info to reply object)
                if (null != streamLocal) {
                    // Close failures are swallowed so they cannot replace the exception already
                    // recorded on the reply.
                    try { streamLocal.Close(); } catch { /* ignore */ }
                }
                if (null != streamRemote) {
                    try { streamRemote.Close(); } catch { /* ignore */ }
                }

                // Advancing FilePositionStart lets a retry on this instance resume, e.g. a failure
                // after 3,000 bytes from position 0 makes the next attempt start at 3,000 and open
                // the existing target with FileMode.Open; after a complete copy it points at the
                // end of the source.
                if (0 < byteCountCopied) {
                    reply.ByteCount = byteCountCopied;
                    FilePositionStart += byteCountCopied; // update the start-position in case of retry-attempt
                }

                if (null != logTimer && null != logger) {
                    // The counter is set before the timer is stopped so the log reflects the bytes
                    // actually moved.
                    logTimer.Counter = byteCountCopied;
                    HandleResponseLoggerTimerSuffix(reply, logTimer);
                    logTimer.Stop();
                }
            }

            // Only reached when the try block did not return early.
            ValidateResponse(reply);

            return (reply);
        }

        //=====================================================================================================

        public override FileResponse CopyFromRemote(string filePathLocal, string filePathRemote) {
            // Mirrors CopyToRemote with the roles swapped: the remote UNC file is the source and
            // filePathLocal, or its .tmp sibling, is the target.
            FileResponse reply = new FileResponse(FileSystemConnectionState.NetBios);
            bool needsCopy = true;
            bool useTempExtension = UseTempExtension;
            byte[] buffer = null;
            FileInfo fileInfoLocal = null, fileInfoRemote = null;
            FileShare shareMode = (
                useTempExtension ? FileShare.None : FileShare.Read
            );
            FileStream streamLocal = null;
            FileStream streamRemote = null;
            int attemptLimit = (AttemptCount + 1); // (includes first attempt)
            int maxChunkSize = MaxChunkSize;
            int bufferSize = maxChunkSize;
            int bytesCredit = 0;
            ILogger logger = (SuppressLog ? null : Log);
            LoggerTimer logTimer = null;
            long bytesCounter = 0, bytesCopied = 0;
            long filePosition = FilePositionStart;
            string machineName = MachineName, fileNameRemote, fileNameTemp, fileNameCopy;

            try {
                if (filePathRemote == null) {
                    throw new ArgumentNullException("filePathRemote");
                }

                // if the local-file-path is not specified, use the remote-file-path
                if (filePathLocal == null) {
                    // A null local path reuses the remote path, so the file lands at the same
                    // drive path on this machine.
                    filePathLocal = filePathRemote;
                }

                // if the local and remote file-paths are the same, just return success
                if (LocalCopyCheck(filePathRemote, filePathLocal, ref needsCopy)) {
                    // Same shortcut as in CopyToRemote, but the reported length comes from
                    // filePathLocal.
                    if (needsCopy) {
                        fileInfoLocal = new FileInfo(filePathLocal);
                        reply.ByteCount = fileInfoLocal.Length;
                    } else {
                        reply.Skipped = true;
                    }

                    return (reply);
                }

                logTimer = new LoggerTimer(logger, string.Format(CultureInfo.InvariantCulture,
                    "(machine={0}, from=\"{1}\", to=\"{2}\", file-pos-start={3}, max-chunk-size={4}, attempt={5})",
                    machineName, filePathRemote,
                    (filePathLocal.Equals(filePathRemote) ? "(same)" : filePathLocal),
                    filePosition, bufferSize, attemptLimit
                ));

                // Only the remote side becomes a UNC path; the local target and its .tmp name stay
                // plain paths.
                fileNameRemote = GetNetBiosFullPathName(machineName, filePathRemote);
                fileInfoRemote = new FileInfo(fileNameRemote);
                if (!fileInfoRemote.Exists) {
                    throw new FileNotFoundException("Remote file-path not found.", fileNameRemote);
                }

                if (NeedsCheckIfFilePresentWithTimestampWithinRange) {
                    // When enabled, the inherited timestamp-range check runs before any bytes are
                    // read.
                    CheckIfFilePresentWithTimestampWithinRange(logger);
                }

                // Bytes still to fetch, measured once before reading.
                bytesCounter = (fileInfoRemote.Length - filePosition);
                fileNameTemp = (filePathLocal + ".tmp");
                fileNameCopy = (useTempExtension ? fileNameTemp : filePathLocal);
                fileInfoLocal = new FileInfo(fileNameCopy);

                // see if the remote-file has already been copied
                if (bytesCounter.Equals(0) && fileInfoLocal.Exists && !useTempExtension) {
                    // Nothing is left and the target already exists, so the reply returns with no
                    // byte count.
                    return (reply);
                }

                // make sure that we didn't get an unobvious start-position error
                if (0 > bytesCounter) {
                    throw (new BaseFileSystemException(string.Format(CultureInfo.InvariantCulture,
                        "The file-position {0} on the remote-file '{1}' is too big.", filePosition, fileNameRemote)));
                }

                // make sure that the local-file exists if we aren't starting at the beginning
                if (0 < filePosition && !fileInfoLocal.Exists) {
                    // A resume writes into the existing partial target, so it must be present.
                    throw new FileNotFoundException("The local-file was not found.", fileNameCopy);
                }

                // if we are starting at the beginning, check if we can skip the copy
                if (0 == filePosition) {
                    // Skip test against the final local name, as in CopyToRemote.
                    FileInfo tempInfo = new FileInfo(filePathLocal);

                    if (tempInfo.Exists
                    && fileInfoRemote.Length == tempInfo.Length
                    && fileInfoRemote.LastWriteTimeUtc == tempInfo.LastWriteTimeUtc) {
                        // ok, the file already exists, no need to copy
                        reply.Skipped = true;
                        return (reply);
                    }
                }

                // if the number of remaining bytes is less than the buffer-size, shrink the size
                if (bytesCounter < bufferSize) {
                    // The trimmed size also caps the first read.
                    bufferSize = maxChunkSize = (int)bytesCounter;
                }

                // Opened with ReadWrite sharing so a remote file that is still being written can
                // be read.
                streamRemote = new FileStream(
                    fileNameRemote,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.ReadWrite, // (try to access when another process is updating)
                    FileUtility.DefaultBufferSize
                );
                if (0 < filePosition) {
                    streamRemote.Seek(filePosition, SeekOrigin.Begin);
                } else if (!Directory.Exists(fileInfoLocal.DirectoryName)) {
                    // make sure that the directory exists before creating the file-stream
                    Directory.CreateDirectory(fileInfoLocal.DirectoryName);
                }

                // Create for a fresh copy, Open to continue a partial one.
                streamLocal = new FileStream(
                    fileNameCopy,
                    ((0 == filePosition) ? FileMode.Create : FileMode.Open),
                    FileAccess.Write,
                    shareMode,
                    FileUtility.DefaultBufferSize
                );
                if (fileInfoLocal.Length < fileInfoRemote.Length) {
                    streamLocal.Seek(fileInfoRemote.Length, SeekOrigin.Begin);
                }
                // Aligns the write position with the remote read position.
                streamLocal.Seek(filePosition, SeekOrigin.Begin);

                if (0 < bufferSize) {
                    buffer = new byte[bufferSize];

                    while (true) {
                        bytesCredit = streamRemote.Read(buffer, 0, bufferSize);
                        if (0 >= bytesCredit) {
                            // not sure why, but we reached the end-of-file
                            break;
                        }
                        streamLocal.Write(buffer, 0, bytesCredit);
                        bytesCopied += bytesCredit;
                        bytesCounter -= bytesCredit;
                        // Stops at the length measured earlier even if the remote file has grown
                        // since.
                        if (0 >= bytesCounter) {
                            // we finished the file
                            break;
                        }
                        if (bytesCounter < bufferSize) {
                            bufferSize = (int)bytesCounter;
                        }
                    }
                }

                streamRemote.Close();
                streamRemote = null;

                streamLocal.Close();
                streamLocal = null;

                // The final local name receives the data only after the .tmp file is complete.
                if (useTempExtension) {
                    // now copy the temp file to the actual file
                    FileUtility.Copy(fileNameTemp, filePathLocal, true, true, null);
                }

                // update the timestamps on the copied file
                fileInfoLocal = new FileInfo(filePathLocal);
                // The remote file supplies the timestamps here; no source is deleted in this
                // direction.
                UpdateFileInfoTimestamps(fileInfoLocal, fileInfoRemote);
            } catch (Exception ex) {
                reply.SetException(ex);
            } finally {
                // clean up by closing the streams and files (and copying info to reply object)
                if (null != streamRemote) {
                    try { streamRemote.Close(); } catch { /* ignore */ }
                }
                if (null != streamLocal) {
                    try { streamLocal.Close(); } catch { /* ignore */ }
                }

                // As in CopyToRemote, advancing FilePositionStart lets a retry resume after the
                // last byte written.
                if (0 < bytesCopied) {
                    reply.ByteCount = bytesCopied;
                    FilePositionStart += bytesCopied; // update the start-position in case of retry-attempt
                }

                if (null != logTimer && null != logger) {
                    logTimer.Counter = bytesCopied;
                    HandleResponseLoggerTimerSuffix(reply, logTimer);
                    logTimer.Stop();
                }
            }

            ValidateResponse(reply);

            return (reply);
        }

        //=====================================================================================================

        public override ReadFileChunkResponse ReadFromRemote() {
            // Reads one chunk of FilePathRemote from FilePositionStart into memory and reports
            // whether it is the last; FilePositionStart is not advanced, so the next call reads
            // the same chunk unless it is changed.
            var reply = new ReadFileChunkResponse(FileSystemConnectionState.NetBios);
            int attemptLimit = (AttemptCount + 1); // (includes first attempt)
            int maxChunkSize = MaxChunkSize;
            int bufferSize = maxChunkSize;
            int bytesCounter = 0;
            ILogger logger = (SuppressLog ? null : Log);
            long filePosition = FilePositionStart;
            string fileNameRemote = FilePathRemote;
            string fileFullNameRemote = null;
            string machineName = MachineName;
            LoggerTimer logTimer = null;
            FileInfo fileInfoRemote = null;
            FileStream streamRemote = null;
            byte[] buffer = null;
            long bytesRemote = 0;

            try {
                if (fileNameRemote == null) {
                    // The path comes from the inherited FilePathRemote property, not from a
                    // parameter.
                    throw new ArgumentException("No 'FilePathRemote' was specified.");
                }

                logTimer = new LoggerTimer(logger, string.Format(CultureInfo.InvariantCulture,
                    "(machine={0}, from=\"{1}\", file-pos-start={2}, chunk-size={3}, attempt={4})",
                    machineName, fileNameRemote, filePosition, bufferSize, attemptLimit
                ), LoggerLevel.Medium);

                fileFullNameRemote = GetNetBiosFullPathName(machineName, fileNameRemote);
                fileInfoRemote = new FileInfo(fileFullNameRemote);
                if (!fileInfoRemote.Exists) {
                    throw new FileNotFoundException("Remote file-path not found.", fileFullNameRemote);
                }

                if (NeedsCheckIfFilePresentWithTimestampWithinRange) {
                    CheckIfFilePresentWithTimestampWithinRange(logger);
                }

                bytesRemote = (fileInfoRemote.Length - filePosition);
                // A position exactly at the end returns no bytes but sets IsLastChunk.
                if (0L == bytesRemote) {
                    // the caller need to realize that the file is complete
                    reply.IsLastChunk = true;
                    return (reply);
                } else if (0 > bytesRemote) {
                    throw (new BaseFileSystemException(string.Format(CultureInfo.InvariantCulture,
                        "The file-position {0} on the remote-file '{1}' is too big.", filePosition, fileFullNameRemote)));
                }

                // Fewer remaining bytes than the chunk size mean this chunk finishes the file,
                // e.g. a 100,000-byte file with 65,536-byte chunks: position 0 is not last,
                // position 65,536 has 34,464 left and is; a remainder exactly equal to the chunk
                // size is not flagged, so one more call at the end position returns the flag.
                if (bytesRemote < bufferSize) {
                    reply.IsLastChunk = true; // the caller need this to determine if it should try again
                    bufferSize = (int)bytesRemote;
                }

                streamRemote = new FileStream(
                    fileFullNameRemote,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.ReadWrite, // (try to access when another process is updating)
                    FileUtility.DefaultBufferSize
                );
                if (0 < filePosition) {
                    streamRemote.Seek(filePosition, SeekOrigin.Begin);
                }

                buffer = new byte[bufferSize];
                // bytesCounter holds the count actually read and feeds only the log counter; Bytes
                // is set to the whole buffer.
                bytesCounter = streamRemote.Read(buffer, 0, bufferSize);
                reply.Bytes = buffer;

                // done with stream at this point
                streamRemote.Close();
                streamRemote = null;
            } catch (Exception ex) {
                reply.SetException(ex);
            } finally {
                // clean up by closing the stream
                if (null != streamRemote) {
                    // Only an exception can leave the stream open at this point.
                    try { streamRemote.Close(); } catch { /* ignore */ }
                }

                if (null != logTimer && null != logger) {
                    logTimer.Counter = bytesCounter;
                    HandleResponseLoggerTimerSuffix(reply, logTimer);
                    logTimer.Stop();
                }
            }

            ValidateResponse(reply);

            return (reply);
        }

        //=====================================================================================================

        public override DownloadFileResponse DownloadFromRemote() {
            // Opens FilePathRemote as a readable stream positioned at FilePositionStart and hands
            // it back in the reply instead of copying bytes.
            var reply = new DownloadFileResponse(FileSystemConnectionState.NetBios);
            int attemptLimit = (AttemptCount + 1); // (includes first attempt)
            int maxChunkSize = MaxChunkSize;
            ILogger logger = (SuppressLog ? null : Log);
            long filePosition = FilePositionStart;
            string fileNameRemote = FilePathRemote;
            string fileFullNameRemote = null;
            string machineName = MachineName;
            LoggerTimer logTimer = null;
            FileInfo fileInfoRemote = null;
            FileStream streamRemote = null;
            long fileLeftCount = 0;

            try {
                if (fileNameRemote == null) {
                    throw new ArgumentException("No 'FilePathRemote' was specified.");
                }

                logTimer = new LoggerTimer(logger, string.Format(CultureInfo.InvariantCulture,
                    "(machine={0}, from=\"{1}\", file-pos-start={2}, attempt={3})",
                    machineName, fileNameRemote, filePosition, attemptLimit
                ), LoggerLevel.Medium);

                fileFullNameRemote = GetNetBiosFullPathName(machineName, fileNameRemote);
                fileInfoRemote = new FileInfo(fileFullNameRemote);
                if (!fileInfoRemote.Exists) {
                    throw new FileNotFoundException("Remote file-path not found.", fileFullNameRemote);
                }

                if (NeedsCheckIfFilePresentWithTimestampWithinRange) {
                    CheckIfFilePresentWithTimestampWithinRange(logger);
                }

                fileLeftCount = (fileInfoRemote.Length - filePosition);
                // A position equal to the length is allowed and yields a stream already at its
                // end.
                if (0 > fileLeftCount) {
                    throw (new BaseFileSystemException(string.Format(CultureInfo.InvariantCulture,
                        "The file-position {0} on the remote-file '{1}' is too big.", filePosition, fileFullNameRemote)));
                }

                streamRemote = new FileStream(
                    fileFullNameRemote,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.ReadWrite, // (try to access when another process is updating)
                    FileUtility.DefaultBufferSize
                );
                if (0 < filePosition) {
                    streamRemote.Seek(filePosition, SeekOrigin.Begin);
                }

                // return the open (at file-position) file-stream
                reply.Stream = streamRemote;
            } catch (Exception ex) {
                reply.SetException(ex);
                // The stream is closed here only on failure; on success this method never closes
                // it.
                if (null != streamRemote) {
                    try { streamRemote.Close(); } catch { /* ignore */ }
                }
            } finally { 
                // No byte counter is set because no bytes are transferred here.
                if (null != logTimer && null != logger) {
                    HandleResponseLoggerTimerSuffix(reply, logTimer);
                    logTimer.Stop();
                }
            }

            ValidateResponse(reply);

            return (reply);
        }

        //=====================================================================================================

        protected override void ValidateResponse(BaseResponse response) {
            // set the connection-state on the response
            response.ConnectionState = FileSystemConnectionState.NetBios;

            // see if some things blew up
            if (response.IsOk) {
                // nope, everything is ok
                return;
            }

            // something blew up; see if we can track this to a machine-failure (only SecurityException relevant to NetBIOS)
            string exceptionTypeName = response.ExceptionTypeName;
            // Only failures whose recorded exception type name equals "SecurityException" mark the
            // machine's NetBIOS connection as failed; other errors such as FileNotFoundException
            // leave the machine state untouched.
            if (exceptionTypeName == "SecurityException") {
                // mark the NetBIOS connection of the machine as failed
                Machine.UpdateConnectionFailureNetBios();
            }
        }
    }
}
