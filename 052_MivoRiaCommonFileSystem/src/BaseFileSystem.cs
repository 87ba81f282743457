/*
 * Provides the abstract base for copying single files and whole directories between this machine
 * and a machine described by a MachineInfo, along with its exception and per-file event-argument
 * types. Settings live in either a FileCopyParameters or a DirectoryCopyParameters object. Most
 * properties forward to whichever one is set, file parameters first, and use fixed defaults when
 * neither is. Copy chooses CopyToRemote or CopyFromRemote from the file parameters. CopyDirectory
 * searches the sending side, builds a DirectoryCopyResponse and, if the search succeeded, walks
 * the results through CopyDirectoryToFromRemote, which raises before and after events per file and
 * counts cancels, skips and failures. Derived classes supply the transport through the abstract
 * copy, search, read and download members.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;

namespace MivoRia.Common.FileSystem {
    /// <summary>
    /// Thrown by the file system classes, for example when a copied file's last-write time falls
    /// outside the requested range. The constructors only forward to the base, and the protected
    /// one supports serialization.
    /// </summary>
    [Serializable]
    public class BaseFileSystemException : BaseFileException {

        public BaseFileSystemException() {
        }

        public BaseFileSystemException(string msg)
            : base(msg) {
        }

        public BaseFileSystemException(string msg, Exception innerEx)
            : base(msg, innerEx) {
        }

        protected BaseFileSystemException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }
    }

    /// <summary>
    /// Carries the local and remote path of one file to the before and after copy events. Setting
    /// Cancel in a before handler makes CopyDirectoryToFromRemote leave that file out.
    /// </summary>
    public class FileCopyEventArgs : System.ComponentModel.CancelEventArgs {

        public string FilePathLocal { get; set; }

        public string FilePathRemote { get; set; }

        /// <summary>
        /// The constructors are internal, so only this assembly creates instances.
        /// CopyDirectoryToFromRemote builds one empty instance and refills it for each file through
        /// SetMembers.
        /// </summary>
        internal FileCopyEventArgs() {
        }

        internal FileCopyEventArgs(string filePathLocal, string filePathRemote) {
            SetMembers(filePathLocal: filePathLocal, filePathRemote: filePathRemote);
        }

        /// <summary>
        /// Overwrites both paths so one instance can be reused across files. It does not touch
        /// Cancel, which the caller resets separately.
        /// </summary>
        public void SetMembers(string filePathLocal, string filePathRemote) {
            this.FilePathLocal = filePathLocal;
            this.FilePathRemote = filePathRemote;
        }
    }

    public abstract class BaseFileSystem : ICloneable {

        /// <summary>
        /// Host name that IsLocalRequest treats as this machine, compared case-insensitively.
        /// </summary>
        public const string LocalHost = "localhost";

        /// <summary>
        /// Recomputed whenever Parameters is set: true when either last-write bound is present.
        /// Derived classes read it through NeedsCheckIfFilePresentWithTimestampWithinRange.
        /// </summary>
        private bool _needsCheckIfFilePresentWithTimestampWithinRange;

        /// <summary>
        /// Starts true, so logging stays off until a parameters object turns it on. While it is
        /// true, LocalCopyCheck passes a null logger to the local copy.
        /// </summary>
        private bool _suppressLog = true;

        /// <summary>
        /// Directory-copy settings, used by the shared properties only when _parameters is null.
        /// </summary>
        private DirectoryCopyParameters _parametersDirectory;

        /// <summary>
        /// Single-file settings. When set, they win over _parametersDirectory in every shared
        /// property.
        /// </summary>
        private FileCopyParameters _parameters;

        private ILogger _log;

        private MachineInfo _machine;

        public event EventHandler<FileCopyEventArgs> OnAfterCopyFromRemote;

        public event EventHandler<FileCopyEventArgs> OnBeforeCopyFromRemote;

        public event EventHandler<FileCopyEventArgs> OnAfterCopyToRemote;

        public event EventHandler<FileCopyEventArgs> OnBeforeCopyToRemote;

        /// <summary>
        /// Free slot for callers. Nothing in this class reads it, and the copy constructor does not
        /// carry it over.
        /// </summary>
        public object StateObject { get; set; }

        /// <summary>
        /// Forwards to the file parameters, else to the directory parameters. With neither set, it
        /// reads 0 and writes are dropped. MaxChunkSize, UseCheckSum, UseCompression and UseStream
        /// follow the same pattern.
        /// </summary>
        public int AttemptCount {

            get => _parameters?.AttemptCount ?? _parametersDirectory?.AttemptCount ?? 0;

            set {
                if (null != _parameters) {
                    _parameters.AttemptCount = value;
                } else if (null != _parametersDirectory) {
                    _parametersDirectory.AttemptCount = value;
                }
            }
        }

        /// <summary>
        /// Exists only on the file parameters: with only directory parameters set, it reads false
        /// and ignores writes. LocalCopyCheck passes it to the local copy.
        /// </summary>
        public bool DeleteSourceAfterCopyToRemote {

            get => _parameters?.DeleteSourceAfterCopyToRemote ?? false;
            set {
                if (null != _parameters) {
                    _parameters.DeleteSourceAfterCopyToRemote = value;
                }
            }
        }

        /// <summary>
        /// Directory-only: reads null until ParametersDirectory is set, and writes made before then
        /// are lost. DirectoryPathRemote behaves the same way.
        /// </summary>
        public string DirectoryPathLocal {
            get => _parametersDirectory?.DirectoryPathLocal;
            set {
                if (null != _parametersDirectory) {
                    _parametersDirectory.DirectoryPathLocal = value;
                }
            }
        }

        public string DirectoryPathRemote {
            get => _parametersDirectory?.DirectoryPathRemote;
            set {
                if (null != _parametersDirectory) {
                    _parametersDirectory.DirectoryPathRemote = value;
                }
            }
        }

        /// <summary>
        /// File-only: reads null and ignores writes until Parameters is set. FilePathRemote behaves
        /// the same way.
        /// </summary>
        public string FilePathLocal {
            get => _parameters?.FilePathLocal;
            set {
                if (null != _parameters) {
                    _parameters.FilePathLocal = value;
                }
            }
        }

        public string FilePathRemote {
            get => _parameters?.FilePathRemote;
            set {
                if (null != _parameters) {
                    _parameters.FilePathRemote = value;
                }
            }
        }

        /// <summary>
        /// Reads 0, meaning the start of the file, when no file parameters are set.
        /// </summary>
        public long FilePositionStart {

            get => null != _parameters ? _parameters.FilePositionStart : 0;
            set {
                if (null != _parameters) {
                    _parameters.FilePositionStart = value;
                }
            }
        }

        /// <summary>
        /// True when the target name equals this service's machine name or "localhost", ignoring
        /// case. LocalCopyCheck uses it to copy directly on disk instead of through the transport.
        /// </summary>
        public bool IsLocalRequest {
            get {
                var machineName = this.MachineName;
                return machineName.Equals(WcfFileSystemService.MachineName, StringComparison.OrdinalIgnoreCase) || machineName.Equals(BaseFileSystem.LocalHost, StringComparison.OrdinalIgnoreCase);
            }
        }

        public ILogger Log {
            get => _log;
            set => _log = value;
        }

        /// <summary>
        /// Lower-cased name of the configured machine. With no machine set, it returns the
        /// service's own machine name, so IsLocalRequest is then true.
        /// </summary>
        public string MachineName => this._machine != null ? this._machine.Name.ToLowerInvariant() : WcfFileSystemService.MachineName;

        public MachineInfo Machine {
            get => _machine;
            set => _machine = value;
        }

        public int MaxChunkSize {

            get => _parameters?.MaxChunkSize ?? _parametersDirectory?.MaxChunkSize ?? 0;

            set {
                if (null != _parameters) {
                    _parameters.MaxChunkSize = value;
                } else if (null != _parametersDirectory) {
                    _parametersDirectory.MaxChunkSize = value;
                }
            }
        }

        /// <summary>
        /// Setting this also copies SuppressLog from the object and recomputes the range-check
        /// flag. Assigning null clears the flag but leaves _suppressLog as it was.
        /// </summary>
        public FileCopyParameters Parameters {

            get => _parameters;
            set {
                _parameters = value;
                if (null != _parameters) {
                    _suppressLog = _parameters.SuppressLog;
                    _needsCheckIfFilePresentWithTimestampWithinRange = _parameters.SearchSinceLastWriteTimeUtc.HasValue || _parameters.SearchUntilLastWriteTimeUtc.HasValue;
                } else {
                    _needsCheckIfFilePresentWithTimestampWithinRange = false;
                }
            }
        }

        /// <summary>
        /// Copies SuppressLog when non-null. Unlike Parameters, it leaves the range-check flag
        /// untouched.
        /// </summary>
        public DirectoryCopyParameters ParametersDirectory {

            get => _parametersDirectory;
            set {
                _parametersDirectory = value;
                if (null != _parametersDirectory) {
                    _suppressLog = _parametersDirectory.SuppressLog;
                }
            }
        }

        /// <summary>
        /// Read-only, and it falls back from file parameters to directory parameters to false.
        /// </summary>
        public bool PreventBytesInFirstChunk => _parameters?.PreventBytesInFirstChunk ?? _parametersDirectory?.PreventBytesInFirstChunk ?? false;

        public bool SuppressLog {
            get => _suppressLog;
            set => _suppressLog = value;
        }

        public virtual bool UseCheckSum {

            get => _parameters?.UseCheckSum ?? _parametersDirectory?.UseCheckSum ?? false;
            set {
                if (null != _parameters) {
                    _parameters.UseCheckSum = value;
                } else if (null != _parametersDirectory) {
                    _parametersDirectory.UseCheckSum = value;
                }
            }
        }

        public virtual bool UseCompression {

            get => _parameters?.UseCompression ?? _parametersDirectory?.UseCompression ?? false;
            set {
                if (null != _parameters) {
                    _parameters.UseCompression = value;
                } else if (null != _parametersDirectory) {
                    _parametersDirectory.UseCompression = value;
                }
            }
        }

        /// <summary>
        /// Directory-only: reads false and ignores writes without directory parameters.
        /// </summary>
        public bool UseRecursion {

            get => _parametersDirectory?.UseRecursion ?? false;
            set {
                if (null != _parametersDirectory) {
                    _parametersDirectory.UseRecursion = value;
                }
            }
        }

        public virtual bool UseStream {

            get => _parameters?.UseStream ?? _parametersDirectory?.UseStream ?? false;
            set {
                if (null != _parameters) {
                    _parameters.UseStream = value;
                } else if (null != _parametersDirectory) {
                    _parametersDirectory.UseStream = value;
                }
            }
        }

        /// <summary>
        /// Unlike the other flags, this defaults to true when no parameters are set.
        /// </summary>
        public bool UseTempExtension {

            get => _parameters?.UseTempExtension ?? _parametersDirectory?.UseTempExtension ?? true;
            set {
                if (null != _parameters) {
                    _parameters.UseTempExtension = value;
                } else if (null != _parametersDirectory) {
                    _parametersDirectory.UseTempExtension = value;
                }
            }
        }

        /// <summary>
        /// Lets derived copy code test cheaply whether CheckIfFilePresentWithTimestampWithinRange
        /// has any bound to check.
        /// </summary>
        protected bool NeedsCheckIfFilePresentWithTimestampWithinRange => _needsCheckIfFilePresentWithTimestampWithinRange;

        protected BaseFileSystem(MachineInfo machine) {
            _machine = machine;
        }

        /// <summary>
        /// Goes through the Parameters setter so _suppressLog and the range flag are derived from
        /// the object. The directory constructor below assigns the field directly and leaves
        /// _suppressLog at its initial true.
        /// </summary>
        protected BaseFileSystem(MachineInfo machine, FileCopyParameters parameters) {
            _machine = machine;
            this.Parameters = parameters;
        }

        protected BaseFileSystem(MachineInfo machine, DirectoryCopyParameters parametersDirectory) {
            _machine = machine;
            _parametersDirectory = parametersDirectory;
        }

        /// <summary>
        /// Makes new copies of the machine and of whichever parameter objects exist. The event
        /// delegates are shared, so handlers attached to the source also fire on the copy. Log and
        /// StateObject are not carried over.
        /// </summary>
        protected BaseFileSystem(BaseFileSystem copyFrom) {
            _machine = new MachineInfo(copyFrom._machine);
            _needsCheckIfFilePresentWithTimestampWithinRange = copyFrom._needsCheckIfFilePresentWithTimestampWithinRange;
            _suppressLog = copyFrom._suppressLog;
            if (null != copyFrom._parameters) {
                _parameters = new FileCopyParameters(copyFrom._parameters);
            }

            if (null != copyFrom._parametersDirectory) {
                _parametersDirectory = new DirectoryCopyParameters(copyFrom._parametersDirectory);
            }

            this.OnAfterCopyFromRemote = copyFrom.OnAfterCopyFromRemote;
            this.OnAfterCopyToRemote = copyFrom.OnAfterCopyToRemote;
            this.OnBeforeCopyFromRemote = copyFrom.OnBeforeCopyFromRemote;
            this.OnBeforeCopyToRemote = copyFrom.OnBeforeCopyToRemote;
        }

        public abstract object Clone();

        /// <summary>
        /// Copies the creation and last-write times of the source entry onto the new one.
        /// </summary>
        public static void UpdateFileInfoTimestamps(FileSystemInfo fileInfoNew, FileSystemInfo fileInfoCopiedFrom) {
            BaseFileSystem.UpdateFileInfoTimestamps(fileInfoNew, fileInfoCopiedFrom.CreationTimeUtc, fileInfoCopiedFrom.LastWriteTimeUtc);
        }

        /// <summary>
        /// Last-access is set to the creation time, not to the current time. Exists reflects the
        /// FileSystemInfo's cached state, so an object made before the file was written can report
        /// false until refreshed. In that case a FileNotFoundException carrying the full path is
        /// thrown.
        /// </summary>
        public static void UpdateFileInfoTimestamps(FileSystemInfo fileInfoNew, DateTime creationTimeUtc, DateTime lastWriteTimeUtc) {
            if (fileInfoNew.Exists) {
                fileInfoNew.CreationTimeUtc = creationTimeUtc;
                fileInfoNew.LastAccessTimeUtc = creationTimeUtc;
                fileInfoNew.LastWriteTimeUtc = lastWriteTimeUtc;
            } else {
                throw new FileNotFoundException("The newly created file does not exist.", fileInfoNew.FullName);
            }
        }

        /// <summary>
        /// Exact, case-sensitive match against the service's machine name. Unlike IsLocalRequest,
        /// it does not accept "localhost".
        /// </summary>
        public static bool IsLocalMachine(string machineName) {
            return machineName.Equals(WcfFileSystemService.MachineName);
        }

        /// <summary>
        /// Does nothing by default; transports that hold a connection can override it.
        /// </summary>
        public virtual void CloseConnection() {
        }

        /// <summary>
        /// Unsupported unless a derived class overrides it.
        /// </summary>
        public virtual ExecCommandResponse ExecCommand(ExecCommandRequest request) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Transport-specific operations. CopyDirectoryToFromRemote calls the two copy methods once
        /// per file, and CopyDirectory calls GetFiles to search the remote side.
        /// </summary>
        public abstract FileResponse CopyFromRemote(string filePathLocal, string filePathRemote);

        public abstract FileResponse CopyToRemote(string filePathLocal, string filePathRemote);

        public abstract FileSearchResponse GetFiles(FileSearchRequest request);

        public abstract ReadFileChunkResponse ReadFromRemote();

        public abstract DownloadFileResponse DownloadFromRemote();

        /// <summary>
        /// SendToRemote sets the direction: true pushes FilePathLocal to FilePathRemote, false
        /// pulls FilePathRemote into FilePathLocal. Both paths are read from the parameters at call
        /// time.
        /// </summary>
        public FileResponse Copy() {
            if (null == _parameters) throw new InvalidOperationException("The 'Parameters' object must be set prior to calling the 'Copy' method.");
            var filePathLocal = _parameters.FilePathLocal;
            var filePathRemote = _parameters.FilePathRemote;
            return _parameters.SendToRemote ? this.CopyToRemote(filePathLocal, filePathRemote) : this.CopyFromRemote(filePathLocal, filePathRemote);
        }

        /// <summary>
        /// Uses the two directory paths stored in ParametersDirectory.
        /// </summary>
        public DirectoryCopyResponse CopyDirectory() {
            return this.CopyDirectory(_parametersDirectory.DirectoryPathLocal, _parametersDirectory.DirectoryPathRemote);
        }

        /// <summary>
        /// When sending, the local directory is searched on disk, and the result is tagged Wcf or
        /// NetBios by the concrete type. When receiving, the derived GetFiles searches the remote
        /// path. Both searches use the pattern, last-write range and recursion settings of
        /// ParametersDirectory.
        /// </summary>
        public DirectoryCopyResponse CopyDirectory(string localPath, string remotePath) {
            if (null == _parametersDirectory) throw new InvalidOperationException("The 'ParametersDirectory' object must be set prior to calling the 'CopyDirectory' method.");
            FileSearchResponse searchResponse = null;
            var pathSearch = _parametersDirectory.SendToRemote ? localPath : remotePath;
            var fileSearchRequest = new FileSearchRequest(pathSearch, _parametersDirectory.FileSearchPatterns, _parametersDirectory.SearchSinceLastWriteTimeUtc, _parametersDirectory.UseRecursion) {
                SearchUntilLastWriteTimeUtc = _parametersDirectory.SearchUntilLastWriteTimeUtc
            };
            if (_parametersDirectory.SendToRemote) {
                // The local path is replaced by the validated form of the search path, so the
                // response and the later relative-path rebasing use that same form.
                localPath = WcfFileSystemService.ValidatePath(fileSearchRequest.Path);
                searchResponse = FileSystemUtility.SearchDirectory(pathSearch, fileSearchRequest);
                searchResponse.ConnectionState = this is WcfFileSystem ? FileSystemConnectionState.Wcf : FileSystemConnectionState.NetBios;
            } else {
                searchResponse = this.GetFiles(fileSearchRequest);
            }
            // Files are copied only if the search succeeded. Otherwise the response carries the
            // search outcome and no copy is attempted.
            var directoryResponse = new DirectoryCopyResponse(localPath, remotePath, searchResponse);

            if (directoryResponse.IsOk) {
                this.CopyDirectoryToFromRemote(searchResponse, directoryResponse);
            }
            return directoryResponse;
        }

        /// <summary>
        /// After a copy, confirms that the file at FilePathRemote has a last-write time inside the
        /// configured bounds. It searches that file's directory on MachineName for its exact name,
        /// and with no bounds it checks nothing. If only a since-bound is set, the exception
        /// message shows the until side as "unbounded".
        /// </summary>
        protected void CheckIfFilePresentWithTimestampWithinRange(ILogger log) {
            if (null != _parameters) {
                var searchSinceLastWriteTimeUtc = _parameters.SearchSinceLastWriteTimeUtc;
                var searchUntilLastWriteTimeUtc = _parameters.SearchUntilLastWriteTimeUtc;
                if (searchSinceLastWriteTimeUtc.HasValue || searchUntilLastWriteTimeUtc.HasValue) {
                    var fileInfoDestinationNew = new FileInfo(_parameters.FilePathRemote);
                    var request = new FileSearchRequest(fileInfoDestinationNew.DirectoryName, fileInfoDestinationNew.Name);
                    if (searchSinceLastWriteTimeUtc.HasValue) {
                        request.SearchSinceLastWriteTimeUtc = searchSinceLastWriteTimeUtc.Value;
                    }
                    if (searchUntilLastWriteTimeUtc.HasValue) {
                        request.SearchUntilLastWriteTimeUtc = searchUntilLastWriteTimeUtc.Value;
                    }
                    var files = FileSystemUtility.GetFiles(this.MachineName, request, log);
                    if (0 == files.Count) {
                        throw new BaseFileSystemException(String.Format(CultureInfo.InvariantCulture, "Target file last-write timestamp does not fall between '{0}' and '{1}'!", (searchSinceLastWriteTimeUtc.HasValue ? searchSinceLastWriteTimeUtc.Value.ToString() : "unbounded"), (searchUntilLastWriteTimeUtc.HasValue ? searchUntilLastWriteTimeUtc.Value.ToString() : "unbounded")));
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the target is this machine and the file was handled by a direct file
        /// copy, so the caller can skip the transport. wasCopyNotSkipped is written only in that
        /// case. The path comparison is ordinal and case-sensitive, so paths differing only in case
        /// count as different, while an identical pair throws ArgumentException.
        /// </summary>
        protected bool LocalCopyCheck(string filePathSource, string filePathDestination, ref bool wasCopyNotSkipped) {
            var localCopy = false;
            if (this.IsLocalRequest) {
                if (!filePathSource.Equals(filePathDestination)) {
                    wasCopyNotSkipped = MivoRia.Common.Core.IO.FileUtility.Copy(filePathSource, filePathDestination, this.DeleteSourceAfterCopyToRemote, _suppressLog ? null : _log);
                    localCopy = true;
                } else {
                    throw new ArgumentException("The source file cannot be the same as the destination file when copying to the same machine.");
                }
            }
            return localCopy;
        }

        /// <summary>
        /// Copies each non-directory entry of the search result one at a time. It returns false
        /// only when failures reach MaxFailures, and in that case it also sets HasTooManyFailures.
        /// </summary>
        public bool CopyDirectoryToFromRemote(FileSearchResponse searchResponse, DirectoryCopyResponse directoryResponse) {
            var isOk = true;
            var localPath = directoryResponse.LocalPath;
            var remotePath = directoryResponse.RemotePath;
            var sendToRemote = _parametersDirectory.SendToRemote;

            // Times the whole directory copy, with Counter holding the number of files attempted.
            // The label swaps "from" and "to" according to the direction.
            var loggerTimer = new LoggerTimer(Log, string.Format(CultureInfo.InvariantCulture, "(machine={0}, {1}_local=\"{2}\", {3}_remote=\"{4}\")", MachineName, sendToRemote ? "from" : "to", localPath, sendToRemote ? "to" : "from", remotePath));

            var parameters = this.ParametersDirectory;
            var files = searchResponse.Files;
            var countTotal = null != files ? files.Length : 0;
            var cancelCount = 0;
            var failCount = 0;
            var skipCount = 0;

            // The search ran on the sending side, so each found path begins with that side's root
            // and is rebased onto the other root.
            var pathToCheck = sendToRemote ? localPath : remotePath;
            // A single args object is allocated only when a handler for the current direction
            // exists, and it is then reused for every file.
            var eventArgs = (sendToRemote ? (OnBeforeCopyToRemote != null || OnAfterCopyToRemote != null) : (OnBeforeCopyFromRemote != null || OnAfterCopyFromRemote != null)) ? new FileCopyEventArgs() : null;

            for (var i = 0; i < countTotal; i++) {
                var fileInfo = files[i];
                if (!fileInfo.IsDirectory) {
                    loggerTimer.Counter++;
                    string relativeFilePath, absoluteFilePath, absoluteFilePathDestination;
                    // Example: root "C:\data" and file "C:\data\sub\a.txt" leave "\sub\a.txt",
                    // which goes through RemoveLeadingSlashes before being joined to the other
                    // root. If the root does not occur in the name, only the bare file name is
                    // used.
                    var pos = fileInfo.FullName.IndexOf(pathToCheck, StringComparison.OrdinalIgnoreCase);
                    if (0 <= pos) {
                        relativeFilePath = MivoRia.Common.Core.IO.FileUtility.RemoveLeadingSlashes(fileInfo.FullName.Substring(pos + pathToCheck.Length));
                    } else {
                        relativeFilePath = fileInfo.Name;
                    }
                    FileResponse fileResponse;
                    if (sendToRemote) {
                        absoluteFilePathDestination = MivoRia.Common.Core.IO.FileUtility.ConcatenateDirectoryAndFile(remotePath, relativeFilePath);
                        if (null != eventArgs) {
                            eventArgs.SetMembers(fileInfo.FullName, absoluteFilePathDestination);
                            // Reset for each file because the args object is shared across the
                            // loop.
                            eventArgs.Cancel = false;
                            if (null != this.OnBeforeCopyToRemote) {
                                this.OnBeforeCopyToRemote(this, eventArgs);
                                // A cancelled file is counted but not copied, not recorded in the
                                // response and not passed to the after handler.
                                if (eventArgs.Cancel) {
                                    cancelCount++;
                                    continue;
                                }
                            }
                        }
                        fileResponse = this.CopyToRemote(fileInfo.FullName, absoluteFilePathDestination);
                        if (null != this.OnAfterCopyToRemote) {
                            // The after handler receives the same args object. It is non-null here
                            // because it is created whenever any handler for this direction
                            // exists.
                            this.OnAfterCopyToRemote(this, eventArgs);
                        }
                        // A source file that vanished between search and copy, reported with
                        // exactly this type name and message, is dropped quietly. It is taken off
                        // the timer count and left out of both the response and the failure count.
                        if (!fileResponse.IsOk && string.Equals("FileNotFoundException", fileResponse.ExceptionTypeName, StringComparison.OrdinalIgnoreCase) && string.Equals("Local file-path not found.", fileResponse.ExceptionMessage, StringComparison.OrdinalIgnoreCase)) {
                            loggerTimer.Counter--;
                            continue;
                        }
                    } else {
                        absoluteFilePath = MivoRia.Common.Core.IO.FileUtility.ConcatenateDirectoryAndFile(localPath, relativeFilePath);
                        if (null != eventArgs) {
                            eventArgs.SetMembers(absoluteFilePath, fileInfo.FullName);
                            eventArgs.Cancel = false;
                            if (null != this.OnBeforeCopyFromRemote) {
                                this.OnBeforeCopyFromRemote(this, eventArgs);
                                if (eventArgs.Cancel) {
                                    cancelCount++;
                                    continue;
                                }
                            }
                        }
                        fileResponse = this.CopyFromRemote(absoluteFilePath, fileInfo.FullName);
                        if (null != OnAfterCopyFromRemote) {
                            OnAfterCopyFromRemote(this, eventArgs);
                        }
                    }

                    // Each attempted file is recorded under its relative path, whether or not it
                    // succeeded.
                    directoryResponse.Add(new FileNameResponse(relativeFilePath, fileResponse));
                    if (!fileResponse.IsOk) {
                        // The failure count is pre-incremented. With MaxFailures 3, the first two
                        // failures continue and the third stops the loop. With MaxFailures 0 or 1,
                        // the first failure stops it.
                        if (++failCount < parameters.MaxFailures) {
                            continue;
                        } else {
                            directoryResponse.HasTooManyFailures = true;
                            isOk = false;
                            break;
                        }
                    } else if (fileResponse.Skipped) {
                        skipCount++;
                    }
                }
            }
            // Counts are added to the log line only when something other than a plain success
            // happened.
            if (0 < failCount || 0 < skipCount || 0 < cancelCount) {
                loggerTimer.Suffix = $"fails={failCount}, skips={skipCount}, cancels={cancelCount}";
            }
            loggerTimer.Stop();

            return isOk;
        }

        protected abstract void ValidateResponse(BaseResponse response);

        /// <summary>
        /// On success, the timer suffix becomes "success", with " (skipped)" added for a skipped
        /// FileResponse. On failure, the level is raised to Exception and the suffix lists the type
        /// and message, followed by up to three inner exceptions. A null timer is ignored.
        /// </summary>
        protected static void HandleResponseLoggerTimerSuffix(BaseResponse response, LoggerTimer loggerTimer) {
            if (null != loggerTimer) {
                if (response.IsOk) {
                    loggerTimer.Suffix = "success";
                    if (((response as FileResponse)?.Skipped ?? false)) {
                        loggerTimer.Suffix += " (skipped)";
                    }
                } else {
                    loggerTimer.Level = LoggerLevel.Exception;
                    var sb = new System.Text.StringBuilder();
                    sb.AppendFormat(CultureInfo.InvariantCulture, "failure, {0} - \"{1}\"", response.ExceptionTypeName, response.ExceptionMessage);
                    // ExceptionObject is not a data member, so only a response that holds a live
                    // exception can list inner exceptions here.
                    var innerEx = response.ExceptionObject?.InnerException;
                    var x = 0;
                    // x is post-incremented in the test, so the body sees 1, 2 and 3 and stops
                    // before a fourth inner exception. The labels come out as "inner_ex",
                    // "inner_ex2" and "inner_ex3".
                    while (null != innerEx && 3 > x++) {
                        sb.AppendFormat(CultureInfo.InvariantCulture, ", inner_ex{0}={1} - \"{2}\"", 1 == x ? string.Empty : x.ToString(CultureInfo.InvariantCulture), innerEx.GetType().Name, innerEx.Message);
                        innerEx = innerEx.InnerException;
                    }
                    loggerTimer.Suffix = sb.ToString();
                }
            }
        }
    }

}
