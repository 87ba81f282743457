/*
 * Moves files between this machine and a remote Windows machine through UNC paths of the form
 * \\machine\share\path, which GetNetBiosFullPathName builds from drive-letter paths. Every public
 * operation turns a thrown exception into a response object, so callers never get an exception
 * from it, and then passes the response through ValidateResponse. ValidateResponse stamps the
 * NetBios connection state and reports security failures to the machine. The two copy methods
 * stream in chunks starting at the inherited FilePositionStart, and can write to a ".tmp" file
 * that is copied over the target at the end. They move FilePositionStart forward by the bytes they
 * wrote, even when they fail, so a later call resumes where the last one stopped. ReadFromRemote
 * and DownloadFromRemote read the inherited FilePathRemote from the same position, but neither one
 * moves it.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Globalization;
using System.IO;

namespace MivoRia.Common.FileSystem
{
    /// <summary>File-system implementation that uses Windows networking through the NetBIOS protocol.</summary>
    public class NetBiosFileSystem : BaseFileSystem
    {
        /// <summary>
        ///     The designated class-name <see cref="LoggerLevel.Info">diagnostic output</see> constant
        ///     for this class.
        /// </summary>
        public const string ClassName = "NetBiosFileSystem";

        /// <inheritdoc />
        public override bool UseCompression
        {
            // Compression is never reported as active for this file system, whatever was set
            // before.
            get => false;
            set
            {
                // Setting true writes false to the base property instead, and setting false does
                // nothing, so the base value cannot be turned on through this type.
                if (value) base.UseCompression = false;
            }
        }

        /// <inheritdoc />
        public NetBiosFileSystem(MachineInfo machine) : this(machine, null)
        {
        }

        /// <inheritdoc />
        public NetBiosFileSystem(MachineInfo machine, FileCopyParameters parameters) : base(machine, parameters)
        {
            // Marks the shared machine object as reached over NetBios once the base constructor
            // has stored it.
            machine.ConnectionState = FileSystemConnectionState.NetBios;
        }

        /// <inheritdoc />
        public NetBiosFileSystem(NetBiosFileSystem copyFrom) : base(copyFrom)
        {
        }

        /// <summary>Gets network-access path using NetBIOS... to connect to a remote machine.</summary>
        /// <param name="machineName">The NetBIOS name of the remote machine.</param>
        /// <param name="filePath">The fully qualified file-path and file-name to read from. Drive specifications need to be world-visible (such as C$\).</param>
        /// <returns>Network-access path using NetBIOS to connect to a remote machine.</returns>
        public static string GetNetBiosFullPathName(string machineName, string filePath)
        {
            // Null and empty are treated alike, and both throw ArgumentNullException before any
            // formatting takes place.
            if (string.IsNullOrEmpty(machineName)) throw new ArgumentNullException("machineName");
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException("filePath");

            // A second character of ':' marks a drive-letter path, which becomes the drive's
            // administrative share. For example, machine "srv" with "C:\data\a.txt" gives
            // "\\srv\C$\data\a.txt", and a bare "C:" gives "\\srv\C$". Any other path, such as
            // "share\x", is appended as is and gives "\\srv\share\x".
            if (1 < filePath.Length)
                if (filePath[1].Equals(':'))
                    return string.Format(CultureInfo.InvariantCulture, @"\\{0}\{1}${2}", machineName, filePath[0], 2 < filePath.Length ? filePath.Substring(2) : string.Empty);

            return string.Format(CultureInfo.InvariantCulture, @"\\{0}\{1}", machineName, filePath);
        }

        /// <inheritdoc />
        public override object Clone()
        {
            // Duplicates through the copy constructor, so the clone carries the base state copied
            // from this instance.
            return new NetBiosFileSystem(this);
        }
        /// <inheritdoc />
        public override FileSearchResponse GetFiles(FileSearchRequest request)
        {
            // Stays unset until the search or the catch block assigns it, so every path reaches
            // ValidateResponse with a response object.
            var response = default(FileSearchResponse);

            try
            {
                // A null request is thrown here so that the catch below reports it in a failed
                // response, the same way as search errors.
                if (request == null) throw new ArgumentNullException("request");

                // The request path is turned into its UNC form, and the whole request is still
                // passed along for the other search options.
                response = FileSystemUtility.SearchDirectory(
                    GetNetBiosFullPathName(MachineName, request.Path),
                    request
                    );
            }
            catch (Exception ex)
            {
                // Search errors are not thrown; they are wrapped in a failed response that carries
                // the NetBios state.
                response = new FileSearchResponse(ex, FileSystemConnectionState.NetBios);
            }

            ValidateResponse(response);
            return response;
        }

        /// <inheritdoc />
        public override FileResponse CopyToRemote(
            string filePathLocal,
            string filePathRemote
            )
        {
            var response = new FileResponse(FileSystemConnectionState.NetBios);
            var fileUpdateNecessary = true;
            // Captured once, so the whole copy uses one consistent choice between the temp file
            // and the direct target.
            var isTemp = UseTempExtension;
            var buffer = default(byte[]);
            // A temp file is opened with no sharing, because nothing should read it half written.
            // A direct write to the target allows other readers.
            var remoteFileShare = isTemp ? FileShare.None : FileShare.Read;
            var fileInfoLocal = default(FileInfo);
            var fileInfoRemote = default(FileInfo);
            var fileStreamLocal = default(FileStream);
            var fileStreamRemote = default(FileStream);
            var bytesRead = 0;
            // The number of tries is one more than AttemptCount. It only appears in the log text,
            // and this method itself makes a single pass.
            var attemptCountMax = AttemptCount + 1;
            var maxChunkSize = MaxChunkSize;
            var byteCountRead = maxChunkSize;
            var filePositionStart = FilePositionStart;
            var byteCountTotalMax = 0L;
            var machineName = MachineName;
            var localFileCurrent = default(string);
            var remoteFileCurrentRoot = default(string);
            var remoteFileCurrent = default(string);
            // A null logger turns off the timer logging in the finally block.
            var logger = !SuppressLog ? Log : null;
            var loggerTimer = default(LoggerTimer);
            // Counts the bytes actually written. The finally block reads this count, so it holds
            // partial progress even after an exception.
            var byteCountTotal = 0L;

            try
            {
                if (filePathLocal == null) throw new ArgumentNullException("filePathLocal");

                fileInfoLocal = new FileInfo(filePathLocal);

                if (!fileInfoLocal.Exists) throw new FileNotFoundException(@"Local file-path not found.", filePathLocal);
                // With no remote path given, the local path is reused as the remote path on the
                // other machine.
                if (filePathRemote == null) filePathRemote = filePathLocal;

                // When LocalCopyCheck handles the request, no stream copy runs. The ref flag then
                // decides between reporting the length of filePathRemote and marking the response
                // skipped.
                if (LocalCopyCheck(filePathLocal, filePathRemote, ref fileUpdateNecessary))
                {
                    if (fileUpdateNecessary)
                    {
                        fileInfoRemote = new FileInfo(filePathRemote);
                        response.ByteCount = fileInfoRemote.Length;
                    }
                    else
                        response.Skipped = true;

                    return response;
                }

                // The timer starts only after the LocalCopyCheck shortcut. The log shows "(same)"
                // when both paths are equal, to keep the line short.
                loggerTimer = new LoggerTimer(
                    logger,
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "(machine={0}, from=\"{1}\", to=\"{2}\", file-pos-start={3}, max-chunk-size={4}, attempt={5})",
                        machineName,
                        filePathLocal,
                        string.Equals(filePathLocal, filePathRemote, StringComparison.Ordinal)
                            ? "(same)"
                            : filePathRemote,
                        filePositionStart,
                        byteCountRead,
                        attemptCountMax
                        )
                    );

                // might be bigger (previously uploaded) | smaller (last chunk)
                byteCountTotalMax = fileInfoLocal.Length - filePositionStart;

                // The final target in UNC form. The ".tmp" variant next to it is the file written
                // when temp mode is on.
                remoteFileCurrentRoot = GetNetBiosFullPathName(machineName, filePathRemote);
                remoteFileCurrent = remoteFileCurrentRoot + @".tmp";

                // Despite its name, this is the remote file that actually receives the bytes: the
                // temp path in temp mode, otherwise the final target.
                localFileCurrent = isTemp ? remoteFileCurrent : remoteFileCurrentRoot;

                fileInfoRemote = new FileInfo(localFileCurrent);
                // If the start position equals the local length, there is nothing left to send.
                // This only counts as done when the target file already exists and is not a temp
                // file that still has to be copied to the target.
                if (0 == byteCountTotalMax && fileInfoRemote.Exists && !isTemp) return response;
                // A negative remainder means the start position lies past the end of the local
                // file, so the copy stops with an error.
                if (0 > byteCountTotalMax) throw new BaseFileSystemException(string.Format(CultureInfo.InvariantCulture, "The file-position {0} on local-file '{1}' is too big.", filePositionStart, filePathLocal));

                // Resuming past zero needs the file already written on the remote side, because
                // the remote stream below is then opened with FileMode.Open.
                if (0 < filePositionStart && !fileInfoRemote.Exists) throw new FileNotFoundException(@"The remote-file was not found.", localFileCurrent);

                // The unchanged-file check applies only to a fresh start, and it compares against
                // the final target, never the temp file.
                if (0 == filePositionStart)
                {
                    var fileInfoPresent = new FileInfo(remoteFileCurrentRoot);

                    // The file counts as unchanged when the sizes match and the UTC last-write
                    // times are equal, so it is reported as skipped without copying.
                    if (fileInfoPresent.Exists && fileInfoPresent.Length == fileInfoLocal.Length && fileInfoPresent.LastWriteTimeUtc == fileInfoLocal.LastWriteTimeUtc)
                    {
                        response.Skipped = true;
                        return response;
                    }
                }

                // Shrinks the chunk when less than one chunk remains. For example, MaxChunkSize
                // 65536 with a 1000-byte file at position 0 gives a chunk of 1000, and the cast is
                // within int range because the value is below the old chunk size.
                if (byteCountTotalMax < byteCountRead)
                {
                    byteCountRead = (int)byteCountTotalMax;
                    maxChunkSize = byteCountRead;
                }

                // The source is opened with ReadWrite sharing, so other processes can keep writing
                // to it during the copy.
                fileStreamLocal = new FileStream(
                    filePathLocal,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.ReadWrite,
                    FileUtility.DefaultBufferSize
                    );

                // A resume moves the source to the start position. A fresh start instead creates
                // the target directory, because FileMode.Create below needs the folder to exist.
                if (0 < filePositionStart)
                    fileStreamLocal.Seek(filePositionStart, SeekOrigin.Begin);
                else
                    if (!Directory.Exists(fileInfoRemote.DirectoryName))
                        Directory.CreateDirectory(fileInfoRemote.DirectoryName);

                // A fresh start truncates an existing file; a resume requires it to exist.
                fileStreamRemote = new FileStream(
                    localFileCurrent,
                    0 == filePositionStart ? FileMode.Create : FileMode.Open,
                    FileAccess.Write,
                    remoteFileShare,
                    FileUtility.DefaultBufferSize
                    );

                if (fileInfoRemote.Length < fileInfoLocal.Length)
                    fileStreamRemote.Seek(fileInfoLocal.Length, SeekOrigin.Begin);

                fileStreamRemote.Seek(filePositionStart, SeekOrigin.Begin);

                // A chunk of zero, which happens when nothing remains, skips the loop. The target
                // is still created or opened.
                if (0 < maxChunkSize)
                {
                    buffer = new byte[maxChunkSize];

                    while (true)
                    {
                        // Reads at most the current chunk and writes only what was read, so a
                        // short read never writes stale bytes from the buffer.
                        bytesRead = fileStreamLocal.Read(buffer, 0, maxChunkSize);
                        if (0 >= bytesRead) break;

                        fileStreamRemote.Write(buffer, 0, bytesRead);
                        byteCountTotal += bytesRead;
                        // Counts down from the length measured before the copy began, so bytes
                        // added to the source during the copy are not sent.
                        byteCountTotalMax -= bytesRead;

                        if (0 >= byteCountTotalMax) break;

                        // Trims the last read to what remains. For example, 150000 bytes with
                        // 65536-byte chunks gives reads of 65536, 65536 and then 18928, after
                        // which the remainder is zero.
                        if (byteCountTotalMax < maxChunkSize)
                            maxChunkSize = (int)byteCountTotalMax;
                    }
                }

                // The streams are closed here, before the temp copy, because the temp file is held
                // without sharing. Setting them to null keeps the finally block from closing them
                // a second time.
                fileStreamLocal.Close();
                fileStreamLocal = null;

                fileStreamRemote.Close();
                fileStreamRemote = null;

                // In temp mode the finished ".tmp" file is copied over the final target only after
                // every byte was written.
                if (isTemp)
                    FileUtility.Copy(remoteFileCurrent, remoteFileCurrentRoot, true, true);

                fileInfoRemote = new FileInfo(remoteFileCurrentRoot);
                // The timestamps are applied to the final target and not the temp file, using the
                // local file as the source.
                UpdateFileInfoTimestamps(fileInfoRemote, fileInfoLocal);

                // The source is deleted only when every step before this one succeeded. Any
                // exception jumps to the catch block first.
                if (DeleteSourceAfterCopyToRemote)
                    FileUtility.DeleteSafe(filePathLocal, logger);
            }
            catch (Exception ex)
            {
                // Failures are stored in the response rather than thrown. Bytes already written
                // are still counted by the finally block.
                response.SetException(ex);
            }
            finally
            {
                // These closes cover the exception and early-return paths. Errors from closing are
                // swallowed so they cannot replace the recorded failure.
                if (null != fileStreamLocal)
                {
                    try { fileStreamLocal.Close(); } catch { }
                }

                if (null != fileStreamRemote)
                {
                    try { fileStreamRemote.Close(); } catch { }
                }

                // Any partial progress moves FilePositionStart forward. For example, a failure
                // after 131072 of 150000 bytes from position 0 leaves the next call starting at
                // 131072.
                if (0 < byteCountTotal)
                {
                    response.ByteCount = byteCountTotal;
                    FilePositionStart = FilePositionStart + byteCountTotal;
                }

                // The timer exists only when the stream path was reached and logging is on. Its
                // counter and suffix reflect the response, failed or not.
                if (null != loggerTimer && null != logger)
                {
                    loggerTimer.Counter = byteCountTotal;
                    HandleResponseLoggerTimerSuffix(response, loggerTimer);

                    loggerTimer.Stop();
                }
            }

            ValidateResponse(response);
            return response;
        }
        /// <inheritdoc />
        public override FileResponse CopyFromRemote(
            string filePathLocal,
            string filePathRemote
            )
        {
            var response = new FileResponse(FileSystemConnectionState.NetBios);
            var fileUpdateNecessary = true;
            var isTemp = UseTempExtension;
            var buffer = default(byte[]);
            var fileInfoLocal = default(FileInfo);
            var fileInfoRemote = default(FileInfo);
            // The same sharing rule as the upload applies here, this time to the local file being
            // written.
            var remoteFileShare = isTemp ? FileShare.None : FileShare.Read;
            var fileStreamLocal = default(FileStream);
            var fileStreamRemote = default(FileStream);
            var attemptCountMax = AttemptCount + 1;
            var maxChunkSize = MaxChunkSize;
            var byteCountRead = 0;
            // Holds the chunk size for the log line, and is then clamped together with
            // maxChunkSize when less than one chunk remains.
            var byteCountTotalInitial = maxChunkSize;
            var logger = !SuppressLog ? Log : null;
            var loggerTimer = default(LoggerTimer);
            var byteCountTotal = 0L;
            var byteCountTotalMax = 0L;
            var filePositionStart = FilePositionStart;
            var localFileDir = default(string);
            var localFilePathCurrent = default(string);
            var localFilePath = default(string);
            var remoteFilePath = default(string);
            var machineName = MachineName;

            try
            {
                if (filePathRemote == null) throw new ArgumentNullException("filePathRemote");
                // With no local path given, the remote path is reused as the local destination.
                if (filePathLocal == null) filePathLocal = filePathRemote;

                // The arguments are swapped compared with CopyToRemote, so the remote path is the
                // source for LocalCopyCheck, and a handled request reports the local file's length
                // or marks it skipped.
                if (LocalCopyCheck(filePathRemote, filePathLocal, ref fileUpdateNecessary))
                {
                    if (fileUpdateNecessary)
                    {
                        fileInfoLocal = new FileInfo(filePathLocal);
                        response.ByteCount = fileInfoLocal.Length;
                    }
                    else
                        response.Skipped = true;

                    return response;
                }

                loggerTimer = new LoggerTimer(
                    logger,
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "(machine={0}, from=\"{1}\", to=\"{2}\", file-pos-start={3}, max-chunk-size={4}, attempt={5})",
                        machineName,
                        filePathRemote,
                        string.Equals(filePathLocal, filePathRemote, StringComparison.Ordinal)
                            ? "(same)"
                            : filePathLocal,
                        filePositionStart,
                        byteCountTotalInitial,
                        attemptCountMax
                        )
                    );

                remoteFilePath = GetNetBiosFullPathName(machineName, filePathRemote);
                // Existence is checked on the UNC path, so a missing share or file fails here
                // before any local file is touched.
                fileInfoRemote = new FileInfo(remoteFilePath);

                if (!fileInfoRemote.Exists) throw new FileNotFoundException("Remote file-path not found.", remoteFilePath);
                if (NeedsCheckIfFilePresentWithTimestampWithinRange) CheckIfFilePresentWithTimestampWithinRange(logger);

                // The number of bytes left to fetch. It is negative when the start position lies
                // past the end of the remote file.
                byteCountTotalMax = fileInfoRemote.Length - filePositionStart;

                // The temp path sits beside the local target, and localFilePathCurrent names
                // whichever of the two receives the bytes.
                localFilePath = filePathLocal + @".tmp";
                if (isTemp) localFilePathCurrent = localFilePath;
                else localFilePathCurrent = filePathLocal;

                fileInfoLocal = new FileInfo(localFilePathCurrent);

                // Nothing is left to read and the local target (not a temp file still to be copied)
                // is present, so this returns success with no bytes.
                if ((0 == byteCountTotalMax) && fileInfoLocal.Exists && !isTemp) return response;

                if (0 > byteCountTotalMax) throw new BaseFileSystemException(string.Format(CultureInfo.InvariantCulture, "The file-position {0} on the remote-file '{1}' is too big.", filePositionStart, remoteFilePath));
                // A resume needs the partly written local file, because it is reopened with
                // FileMode.Open.
                if (0 < filePositionStart && !fileInfoLocal.Exists) throw new FileNotFoundException("The local-file was not found.", localFilePathCurrent);

                if (0 == filePositionStart)
                {
                    var fileInfoPresent = new FileInfo(filePathLocal);

                    // Only a fresh download is skipped when the final local file already has the
                    // remote file's size and UTC last-write time.
                    if (fileInfoPresent.Exists && fileInfoRemote.Length == fileInfoPresent.Length && fileInfoRemote.LastWriteTimeUtc == fileInfoPresent.LastWriteTimeUtc)
                    {
                        response.Skipped = true;
                        return response;
                    }
                }

                if (byteCountTotalMax < byteCountTotalInitial)
                {
                    byteCountTotalInitial = (int)byteCountTotalMax;
                    maxChunkSize = byteCountTotalInitial;
                }

                // The remote file is read with ReadWrite sharing, so other processes on that
                // machine can keep using it.
                fileStreamRemote = new FileStream(
                    remoteFilePath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.ReadWrite,
                    FileUtility.DefaultBufferSize
                    );

                // A resume moves the remote stream to the start position. A fresh start instead
                // makes sure the local target directory exists.
                if (0 < filePositionStart)
                    fileStreamRemote.Seek(filePositionStart, SeekOrigin.Begin);
                else
                    if (!Directory.Exists(fileInfoLocal.DirectoryName))
                    Directory.CreateDirectory(fileInfoLocal.DirectoryName);

                fileStreamLocal = new FileStream(
                    localFilePathCurrent,
                    0 == filePositionStart ? FileMode.Create : FileMode.Open,
                    FileAccess.Write,
                    remoteFileShare,
                    FileUtility.DefaultBufferSize
                    );

                if (fileInfoLocal.Length < fileInfoRemote.Length)
                    fileStreamLocal.Seek(fileInfoRemote.Length, SeekOrigin.Begin);

                fileStreamLocal.Seek(filePositionStart, SeekOrigin.Begin);

                if (0 < maxChunkSize)
                {
                    buffer = new byte[maxChunkSize];

                    while (true)
                    {
                        // The same bounded loop as the upload: it stops at end of stream or once
                        // the remainder measured at the start reaches zero.
                        byteCountRead = fileStreamRemote.Read(buffer, 0, maxChunkSize);
                        if (0 >= byteCountRead) break;

                        fileStreamLocal.Write(buffer, 0, byteCountRead);
                        byteCountTotal += byteCountRead;
                        byteCountTotalMax -= byteCountRead;

                        if (0 >= byteCountTotalMax) break;

                        if (byteCountTotalMax < maxChunkSize)
                            maxChunkSize = (int)byteCountTotalMax;
                    }
                }

                // The streams are closed before the temp copy, so the exclusively held ".tmp" file
                // can be read by the copy.
                fileStreamRemote.Close();
                fileStreamRemote = null;

                fileStreamLocal.Close();
                fileStreamLocal = null;

                if (isTemp)
                    FileUtility.Copy(localFilePath, filePathLocal, true, true);

                fileInfoLocal = new FileInfo(filePathLocal);
                // The final local file gets its timestamps from the remote file, which lets the
                // size-and-time check above skip it on a later fresh start.
                UpdateFileInfoTimestamps(fileInfoLocal, fileInfoRemote);
            }
            catch (Exception ex)
            {
                // This direction does not delete the remote source. Failures are only recorded,
                // and partial bytes still advance FilePositionStart below.
                response.SetException(ex);
            }
            finally
            {
                if (null != fileStreamLocal)
                {
                    try { fileStreamLocal.Close(); } catch { }
                }

                if (null != fileStreamRemote)
                {
                    try { fileStreamRemote.Close(); } catch { }
                }

                if (0 < byteCountTotal)
                {
                    response.ByteCount = byteCountTotal;
                    FilePositionStart = FilePositionStart + byteCountTotal;
                }

                if (null != loggerTimer && null != logger)
                {
                    loggerTimer.Counter = byteCountTotal;
                    HandleResponseLoggerTimerSuffix(response, loggerTimer);

                    loggerTimer.Stop();
                }
            }

            ValidateResponse(response);
            return response;
        }
        /// <inheritdoc />
        public override ReadFileChunkResponse ReadFromRemote()
        {
            var response = new ReadFileChunkResponse(FileSystemConnectionState.NetBios);
            var attemptCountMax = AttemptCount + 1;
            var maxChunkSize = MaxChunkSize;
            // The number of bytes this call asks for: a full chunk, unless less than that remains
            // after the start position.
            var byteCountRead = maxChunkSize;
            var bytesRead = 0;
            var logger = !SuppressLog ? Log : null;
            var filePositionStart = FilePositionStart;
            var filePathNameRemote = FilePathRemote;
            var filePathNameRemoteFull = default(string);
            var machineName = MachineName;
            var loggerTimer = default(LoggerTimer);
            var fileStream = default(FileStream);
            var fileInfo = default(FileInfo);
            var bytes = default(byte[]);
            var byteCountTotalMax = 0L;

            try
            {
                // The path comes from the FilePathRemote property rather than a parameter, so it
                // must be set before this call.
                if (null == filePathNameRemote) throw new ArgumentException(@"No 'FilePathRemote' was specified.");

                // Logged at Verbose level, because chunk reads can repeat many times for one file.
                loggerTimer = new LoggerTimer(
                    logger,
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "(machine={0}, from=\"{1}\", file-pos-start={2}, chunk-size={3}, attempt={4})",
                        machineName,
                        filePathNameRemote,
                        filePositionStart,
                        maxChunkSize,
                        attemptCountMax
                        ),
                    LoggerLevel.Verbose
                    );

                filePathNameRemoteFull = GetNetBiosFullPathName(machineName, filePathNameRemote);
                fileInfo = new FileInfo(filePathNameRemoteFull);

                if (!fileInfo.Exists) throw new FileNotFoundException("Remote file-path not found.", filePathNameRemoteFull);
                if (NeedsCheckIfFilePresentWithTimestampWithinRange) CheckIfFilePresentWithTimestampWithinRange(logger);

                // FilePositionStart is only read here, never moved, so the caller must advance it
                // between chunk reads.
                byteCountTotalMax = fileInfo.Length - filePositionStart;

                // A start exactly at the end returns an empty last-chunk response with no bytes.
                // Because this return happens inside the try, it skips ValidateResponse.
                if (0 == byteCountTotalMax)
                {
                    response.IsLastChunk = true;
                    return response;
                }

                if (0 > byteCountTotalMax) throw new BaseFileSystemException(string.Format(CultureInfo.InvariantCulture, "The file-position {0} on the remote-file '{1}' is too big.", filePositionStart, filePathNameRemoteFull));

                // A chunk becomes the last one when less than a full chunk remains. For example, a
                // 100000-byte file with 65536-byte chunks gives a full chunk from 0, then a last
                // chunk of 34464 from 65536.
                if (byteCountTotalMax < maxChunkSize)
                {
                    response.IsLastChunk = true;
                    byteCountRead = (int)byteCountTotalMax;
                }

                fileStream = new FileStream(
                    filePathNameRemoteFull,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.ReadWrite,
                    FileUtility.DefaultBufferSize
                    );

                if (0 < filePositionStart)
                    fileStream.Seek(filePositionStart, SeekOrigin.Begin);

                // The buffer is sized to the requested count, and a single Read fills it.
                // bytesRead only feeds the timer counter below.
                bytes = new byte[byteCountRead];
                bytesRead = fileStream.Read(bytes, 0, byteCountRead);

                response.Bytes = bytes;

                fileStream.Close();
                fileStream = null;
            }
            catch (Exception ex)
            {
                response.SetException(ex);
            }
            finally
            {
                if (null != fileStream)
                {
                    try { fileStream.Close(); } catch { }
                }

                if (null != loggerTimer && null != logger)
                {
                    loggerTimer.Counter = bytesRead;
                    HandleResponseLoggerTimerSuffix(response, loggerTimer);

                    loggerTimer.Stop();
                }
            }

            ValidateResponse(response);
            return response;
        }
        /// <inheritdoc />
        public override DownloadFileResponse DownloadFromRemote()
        {
            // Instead of copying data, this returns an open stream of the remote file to the
            // caller.
            var response = new DownloadFileResponse(FileSystemConnectionState.NetBios);
            var attemptCountMax = AttemptCount + 1;
            var maxChunkSize = MaxChunkSize;
            var logger = !SuppressLog ? Log : null;
            var filePositionStart = FilePositionStart;
            var filePathNameRemote = FilePathRemote;
            var filePathNameRemoteFull = default(string);
            var machineName = MachineName;
            var loggerTimer = default(LoggerTimer);
            var fileStream = default(FileStream);
            var fileInfo = default(FileInfo);
            var byteCountTotalMax = 0L;

            try
            {
                // Like ReadFromRemote, this depends on FilePathRemote and FilePositionStart having
                // been set first.
                if (null == filePathNameRemote) throw new ArgumentException(@"No 'FilePathRemote' was specified.");

                loggerTimer = new LoggerTimer(
                    logger,
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "(machine={0}, from=\"{1}\", file-pos-start={2}, attempt={3})",
                        machineName,
                        filePathNameRemote,
                        filePositionStart,
                        attemptCountMax
                        ),
                    LoggerLevel.Verbose
                    );

                filePathNameRemoteFull = GetNetBiosFullPathName(machineName, filePathNameRemote);
                fileInfo = new FileInfo(filePathNameRemoteFull);

                if (!fileInfo.Exists) throw new FileNotFoundException("Remote file-path not found.", filePathNameRemoteFull);
                if (NeedsCheckIfFilePresentWithTimestampWithinRange) CheckIfFilePresentWithTimestampWithinRange(logger);

                byteCountTotalMax = fileInfo.Length - filePositionStart;

                // A remainder of zero is allowed here, and the returned stream then starts at end
                // of file.
                if (0 > byteCountTotalMax) throw new BaseFileSystemException(string.Format(CultureInfo.InvariantCulture, "The file-position {0} on the remote-file '{1}' is too big.", filePositionStart, filePathNameRemoteFull));

                fileStream = new FileStream(
                    filePathNameRemoteFull,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.ReadWrite,
                    FileUtility.DefaultBufferSize
                    );

                if (0 < filePositionStart)
                    fileStream.Seek(filePositionStart, SeekOrigin.Begin);

                // On success the stream stays open and is owned by the response, so whoever
                // receives it must close it.
                response.Stream = fileStream;
            }
            catch (Exception ex)
            {
                // The stream is closed only on failure, because on success it belongs to the
                // response.
                response.SetException(ex);

                if (null != fileStream)
                {
                    try { fileStream.Close(); } catch { }
                }
            }
            finally
            {
                if (null != loggerTimer && null != logger)
                {
                    HandleResponseLoggerTimerSuffix(response, loggerTimer);

                    loggerTimer.Stop();
                }
            }

            ValidateResponse(response);
            return response;
        }

        /// <inheritdoc />
        protected override void ValidateResponse(BaseResponse response)
        {
            // The NetBios state is stamped on every response that reaches this point, whether it
            // succeeded or failed.
            response.ConnectionState = FileSystemConnectionState.NetBios;

            if (response.IsOk) return;
            // Only a failure whose exception type name is exactly "SecurityException" is reported
            // to the machine as a NetBios connection failure. Other errors leave the machine
            // unchanged.
            if (response.ExceptionTypeName == "SecurityException") Machine.UpdateConnectionFailureNetBios();
        }
    }
}
