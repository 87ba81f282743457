/*
 * Holds one file-transfer request: the machine, local and remote paths, the direction, chunk size
 * and transfer flags, plus retry state (attempt count, previous-attempt and create timestamps).
 * Write and Read serialize it as a fixed block followed by fields nested under Version checks, and
 * Randomize fills the same fields under the same checks. Keep those three methods in step whenever
 * a field is added. NextCopy links further requests into a chain on the same machine; the copy
 * constructor, Equals and the monitor output all follow that chain recursively. IsReady and
 * IsTooOld use the timestamps to decide when a request may be retried or dropped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.FileSystem
    {
    /// <summary>
    /// Request object that can be deep-cloned, compared field by field, shown as monitor HTML
    /// (key/value or pivoted table row) and filled with random values.
    /// </summary>
    public class FileCopyParameters : BaseRequest, ICloneable, IEquatable<FileCopyParameters>, IMonitorHeaderContentFooterPivoted, IRandomize
        {
        #region Constants

        /// <summary>
        /// Highest record layout that Write, Read and Randomize handle. Versions 2 to 6 each add
        /// one field, in this order: create time, prevent-bytes flag, next copy, use-stream flag,
        /// checksum flag.
        /// </summary>
        public const byte CurrentVersionValue = 6;
        public const string ClassName = "FileCopyParameters";

        // This should match the Randomize* constants below
        public const string RandomizeAttemptCountKey = "FileCopyParameters.AttemptCount";
        public const string RandomizeConnectionStateKey = "FileCopyParameters.ConnectionState";
        public const string RandomizeCreateTimeUtcKey = "FileCopyParameters.CreateTimeUtc";
        public const string RandomizeDeleteSourceAfterCopyToRemoteKey = "FileCopyParameters.DeleteSourceAfterCopyToRemote";
        /// <summary>
        /// The path and machine-name keys are also passed to ConfigParameter.SetMember by the
        /// matching property setters.
        /// </summary>
        public const string RandomizeFilePathLocalKey = "FileCopyParameters.FilePathLocal";
        public const string RandomizeFilePathRemoteKey = "FileCopyParameters.FilePathRemote";
        public const string RandomizeFilePositionStartKey = "FileCopyParameters.FilePositionStart";
        public const string RandomizeHasNextCopyKey = "FileCopyParameters.HasNextCopy";
        public const string RandomizeMachineNameKey = "FileCopyParameters.MachineName";
        public const string RandomizeMaxChunkSizeKey = "FileCopyParameters.MaxChunkSize";
        public const string RandomizePreventBytesInFirstChunkKey = "FileCopyParameters.PreventBytesInFirstChunk";
        public const string RandomizePreviousAttemptTimeKey = "FileCopyParameters.PreviousAttemptTime";
        public const string RandomizeSendToRemoteKey = "FileCopyParameters.SendToRemote";
        public const string RandomizeUseCheckSumKey = "FileCopyParameters.UseCheckSum";
        public const string RandomizeUseCompressionKey = "FileCopyParameters.UseCompression";
        public const string RandomizeUseStreamKey = "FileCopyParameters.UseStream";
        public const string RandomizeUseTempExtensionKey = "FileCopyParameters.UseTempExtension";
        public const string RandomizeVersionKey = "FileCopyParameters.Version";

        /// <summary>
        /// Labels shown in monitor output for SendToRemote true ("to") and false ("from").
        /// </summary>
        private const string RemoteDirectionFrom = "from";
        private const string RemoteDirectionTo = "to";

        #endregion

        #region Members

        private bool _useCheckSum;
        private bool _useCompression;
        private bool _useStream;
        private bool _deleteSourceAfterCopyToRemote;
        private bool _preventBytesInFirstChunk;
        private int _attemptCount;
        private DateTime _createTimeUtc;
        private DateTime _previousAttemptTime;
        private DateTime? _searchSinceLastWriteTimeUtc;
        private DateTime? _searchUntilLastWriteTimeUtc;
        private FileSystemConnectionState _connectionState;
        private long _filePositionStart;
        private string _filePathLocal;
        private string _filePathRemote;
        private string _machineName;
        /// <summary>
        /// Head of an optional chain of further requests. The NextCopy setter rejects cycles and
        /// any entry whose MachineName differs.
        /// </summary>
        private FileCopyParameters _nextCopy;
        /// <summary>
        /// These initializers are the defaults a parameterless or deserialized-before-Read instance
        /// starts with: temp extension on, sending to remote, service maximum chunk size.
        /// </summary>
        private bool _useTempExtension = true;
        private bool _sendToRemote = true;
        private int _maxChunkSize = WcfFileSystemService.MaxChunkSize;

        #endregion

        #region Properties

        /// <summary>
        /// This is the number of attempts that were made to transfer
        /// this file.
        /// </summary>
        public int AttemptCount
            {
            get
                {
                return _attemptCount;
                }

            set
                {
                _attemptCount = value;
                }
            }

        public FileSystemConnectionState ConnectionState
            {
            get
                {
                return _connectionState;
                }

            set
                {
                _connectionState = value;
                }
            }

        public DateTime CreateTimeUtc
            {
            get
                {
                return _createTimeUtc;
                }

            set
                {
                _createTimeUtc = value;
                }
            }

        public bool DeleteSourceAfterCopyToRemote
            {
            get
                {
                return _deleteSourceAfterCopyToRemote;
                }

            set
                {
                _deleteSourceAfterCopyToRemote = value;
                }
            }

        /// <summary>
        /// Kept in memory only, and not written, read, copied or compared. Monitor output shows it
        /// only when it is not DateTime.MinValue.
        /// </summary>
        internal DateTime DequeueTimeUtc
            {
            get;
            set;
            }

        /// <summary>
        /// When only one path is set, both FilePathLocal and FilePathRemote report it. ToString,
        /// Write and the monitor methods read the backing fields instead, so they can show null.
        /// </summary>
        public string FilePathLocal
            {
            get
                {
                // Falls back to the remote path. For example, local null and remote "x" returns
                // "x".
                return _filePathLocal ?? _filePathRemote;
                }

            set
                {
                // A null value clears the field directly. Any other value is stored through
                // SetMember with a 1024 limit and the TrimToMinimum and Null options.
                if (null != value)
                    {
                    ConfigParameter.SetMember(ref _filePathLocal, value, 1024, RandomizeFilePathLocalKey, ConfigParameter.SetMemberOptions.TrimToMinimum | ConfigParameter.SetMemberOptions.Null);
                    }
                else
                    {
                    _filePathLocal = null;
                    }
                }
            }

        public string FilePathRemote
            {
            get
                {
                // Mirror of FilePathLocal: falls back to the local path when no remote path is
                // set.
                return _filePathRemote ?? _filePathLocal;
                }

            set
                {
                if (null != value)
                    {
                    ConfigParameter.SetMember(ref _filePathRemote, value, 1024, RandomizeFilePathRemoteKey, ConfigParameter.SetMemberOptions.TrimToMinimum | ConfigParameter.SetMemberOptions.Null);
                    }
                else
                    {
                    _filePathRemote = null;
                    }
                }
            }

        public long FilePositionStart
            {
            get
                {
                return _filePositionStart;
                }

            set
                {
                _filePositionStart = value;
                }
            }

        /// <summary>
        /// Kept in memory only. Zero or negative means unknown and hides the size in monitor
        /// output.
        /// </summary>
        internal long FileSize
            {
            get;
            set;
            }

        /// <summary>
        /// Formats the size with thousands separators and adds a marker for large files. For
        /// example, 1234567 with IsLargeFile set gives "1,234,567 (LARGE)" in an English culture.
        /// </summary>
        private string FileSizeDisplayInfo
            {
            get
                {
                // Zero or negative gives null, so the pivoted row shows an empty size cell.
                if (0 >= FileSize)
                    {
                    return null;
                    }

                return $"{FileSize:n0}{(IsLargeFile ? " (LARGE)" : string.Empty)}";
                }
            }

        internal bool IsExpired
            {
            get;
            set;
            }

        internal bool IsLargeFile
            {
            get;
            set;
            }

        public string MachineName
            {
            get
                {
                // An unset name reads as this machine's name in lower case. NextCopy compares this
                // property, so two requests with unset names count as the same machine.
                return _machineName ?? Environment.MachineName.ToLowerInvariant();
                }

            set
                {
                // Stored through SetMember with a 128 limit and the TrimToMinimum, Null and
                // ToLower options.
                ConfigParameter.SetMember(ref _machineName, value, 128, RandomizeMachineNameKey, ConfigParameter.SetMemberOptions.TrimToMinimum | ConfigParameter.SetMemberOptions.Null | ConfigParameter.SetMemberOptions.ToLower);
                }
            }

        public int MaxChunkSize
            {
            get
                {
                return _maxChunkSize;
                }

            set
                {
                // The setter validates against the service chunk-size limits. Read, the copy
                // constructor and Randomize assign the backing field directly, so their values do
                // not pass through Validate.
                _maxChunkSize = WcfFileSystemService.ParameterMaxChunkSizeLimits.Validate(value);
                }
            }

        public FileCopyParameters NextCopy
            {
            get
                {
                return _nextCopy;
                }
            // An invalid value is dropped without an exception, and the previous next copy stays
            // in place.
            set
                {
                // Verify no circular reference between requests
                if (null == value)
                    {
                    _nextCopy = null;
                    }
                else
                    {
                    // Stays true only if both walks below find no shared reference and the machine
                    // names match.
                    bool valid = true;

                    // First walk: follows this request's chain. It fails if value is already in
                    // it, which includes value being this request itself.
                    for (FileCopyParameters look = this; null != look; look = look._nextCopy)
                        {
                        if (ReferenceEquals(look, value))
                            {
                            valid = false;
                            break;
                            }
                        }

                    if (valid)
                        {
                        // Second walk: follows value's chain and fails if it reaches this request.
                        // For example, with A.NextCopy = B set, B.NextCopy = A finds B in A's
                        // chain and is rejected.
                        for (FileCopyParameters look = value; null != look; look = look.NextCopy)
                            {
                            if (ReferenceEquals(look, this))
                                {
                                valid = false;
                                break;
                                }
                            }

                        if (valid)
                            {
                            // Chained copies must target the same machine. A mismatch leaves
                            // _nextCopy unchanged.
                            if (string.Equals(MachineName, value.MachineName))
                                {
                                _nextCopy = value;
                                }
                            }
                        }
                    }
                }
            }

        public bool PreventBytesInFirstChunk
            {
            get
                {
                return _preventBytesInFirstChunk;
                }

            set
                {
                _preventBytesInFirstChunk = value;
                }
            }

        public DateTime PreviousAttemptTime
            {
            get
                {
                return _previousAttemptTime;
                }

            set
                {
                _previousAttemptTime = value;
                }
            }

        public DateTime? SearchSinceLastWriteTimeUtc
            {
            get
                {
                return _searchSinceLastWriteTimeUtc;
                }
            set
                {
                _searchSinceLastWriteTimeUtc = value;
                }
            }

        public DateTime? SearchUntilLastWriteTimeUtc
            {
            get
                {
                return _searchUntilLastWriteTimeUtc;
                }
            set
                {
                _searchUntilLastWriteTimeUtc = value;
                }
            }

        public bool SendToRemote
            {
            get
                {
                return _sendToRemote;
                }

            set
                {
                _sendToRemote = value;
                }
            }

        public bool UseCheckSum
            {
            get
                {
                return _useCheckSum;
                }

            set
                {
                _useCheckSum = value;
                }
            }

        public bool UseCompression
            {
            get
                {
                return _useCompression;
                }

            set
                {
                _useCompression = value;
                }
            }

        public bool UseStream
            {
            get
                {
                return _useStream;
                }

            set
                {
                _useStream = value;
                }
            }

        public bool UseTempExtension
            {
            get
                {
                return _useTempExtension;
                }

            set
                {
                _useTempExtension = value;
                }
            }

        /// <summary>
        /// Reports the newest layout. The Version property inherited from the base request is what
        /// Write, Read and Randomize branch on.
        /// </summary>
        public override byte CurrentVersion
            {
            get
                {
                return CurrentVersionValue;
                }
            }

        #endregion

        #region RandomParameters

        /// <summary>
        /// The attempt count is drawn within the job pool's retry limits, and the chunk size within
        /// the same limits the MaxChunkSize setter validates against.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAttemptCount = new RandomizeParameter(RandomizeAttemptCountKey, FileCopyQueueJobPool.ParameterMaxRetryLimits.Min, FileCopyQueueJobPool.ParameterMaxRetryLimits.MaxInt);
        private static readonly RandomizeParameter RandomizeConnectionState = new RandomizeParameter(RandomizeConnectionStateKey, (long)FileSystemConnectionState.IfRequired, (long)FileSystemConnectionState.IfSecure, (long)FileSystemConnectionState.None);
        private static readonly RandomizeParameter RandomizeCreateTimeUtc = new RandomizeParameter(RandomizeCreateTimeUtcKey, 1, 100);
        private static readonly RandomizeParameter RandomizeDeleteSourceAfterCopyToRemote = new BooleanRandomizeParameter(RandomizeDeleteSourceAfterCopyToRemoteKey);
        private static readonly RandomizeParameter RandomizeFilePathLocal = new EnglishStringRandomizeParameter(RandomizeFilePathLocalKey, RandomizeStringCase.AsIs, 8, 24);
        private static readonly RandomizeParameter RandomizeFilePathRemote = new EnglishStringRandomizeParameter(RandomizeFilePathRemoteKey, RandomizeStringCase.AsIs, 8, 24);
        private static readonly RandomizeParameter RandomizeFilePositionStart = new RandomizeParameter(RandomizeFilePositionStartKey, 0, 0, 0, 10000, 100000);
        private static readonly RandomizeParameter RandomizeHasNextCopy = new RandomizeParameter(RandomizeHasNextCopyKey, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeMachineName = new EnglishStringRandomizeParameter(RandomizeMachineNameKey, RandomizeStringCase.AsIs, 8, 16);
        private static readonly RandomizeParameter RandomizeMaxChunkSize = new RandomizeParameter(RandomizeMaxChunkSizeKey, WcfFileSystemService.ParameterMaxChunkSizeLimits.Min, WcfFileSystemService.ParameterMaxChunkSizeLimits.MaxInt);
        private static readonly RandomizeParameter RandomizePreventBytesInFirstChunk = new BooleanRandomizeParameter(RandomizePreventBytesInFirstChunkKey);
        private static readonly RandomizeParameter RandomizePreviousAttemptTime = new RandomizeParameter(RandomizePreviousAttemptTimeKey, 1, 100);
        private static readonly RandomizeParameter RandomizeSendToRemote = new BooleanRandomizeParameter(RandomizeSendToRemoteKey);
        private static readonly RandomizeParameter RandomizeUseCheckSum = new BooleanRandomizeParameter(RandomizeUseCheckSumKey);
        private static readonly RandomizeParameter RandomizeUseCompression = new BooleanRandomizeParameter(RandomizeUseCompressionKey);
        private static readonly RandomizeParameter RandomizeUseStream = new BooleanRandomizeParameter(RandomizeUseStreamKey);
        private static readonly RandomizeParameter RandomizeUseTempExtension = new BooleanRandomizeParameter(RandomizeUseTempExtensionKey);
        /// <summary>
        /// The version draw is configured with CurrentVersionValue, and Randomize reads every later
        /// field according to the drawn version.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        #endregion

        #region Construction

        /// <summary>
        /// Leaves CreateTimeUtc at DateTime.MinValue. IsTooOld then never expires it, and Write
        /// stamps a create time before writing a version 2 or later record.
        /// </summary>
        public FileCopyParameters()
            {
            }

        /// <summary>
        /// Local path only, so the remote path falls back to it. Defaults: maximum chunk size, temp
        /// extension on, no compression, no connection state, start at position zero.
        /// </summary>
        public FileCopyParameters(string machineName, string filePathLocal, bool sendToRemote) :
            this(machineName, filePathLocal, null, sendToRemote, WcfFileSystemService.MaxChunkSize, true, false, FileSystemConnectionState.None, 0L)
            {
            }

        /// <summary>
        /// Same as the three-argument form, then sets the delete-source flag, which the chained
        /// constructor does not take.
        /// </summary>
        public FileCopyParameters(string machineName, string filePathLocal, bool sendToRemote, bool deleteSourceAfterCopyingToRemote) :
            this(machineName, filePathLocal, null, sendToRemote, WcfFileSystemService.MaxChunkSize, true, false, FileSystemConnectionState.None, 0L)
            {
            _deleteSourceAfterCopyToRemote = deleteSourceAfterCopyingToRemote;
            }

        public FileCopyParameters(string machineName, string filePathLocal, string filePathRemote, bool sendToRemote) :
            this(machineName, filePathLocal, filePathRemote, sendToRemote, WcfFileSystemService.MaxChunkSize, true, false, FileSystemConnectionState.None, 0L)
            {
            }

        public FileCopyParameters(string machineName, string filePathLocal, string filePathRemote, bool sendToRemote, int maxChunkSize) :
            this(machineName, filePathLocal, filePathRemote, sendToRemote, maxChunkSize, true, false, FileSystemConnectionState.None, 0L)
            {
            }

        public FileCopyParameters(string machineName, string filePathLocal, string filePathRemote, bool sendToRemote, int maxChunkSize, bool useTempExtension, bool useCompression, FileSystemConnectionState connectionState) :
            this(machineName, filePathLocal, filePathRemote, sendToRemote, maxChunkSize, useTempExtension, useCompression, connectionState, 0L)
            {
            }

        /// <summary>
        /// Uses the property setters so the machine name and paths go through SetMember and the
        /// chunk size is validated. Only this constructor and the ones that chain to it stamp the
        /// create time.
        /// </summary>
        public FileCopyParameters(string machineName, string filePathLocal, string filePathRemote, bool sendToRemote, int maxChunkSize, bool useTempExtension, bool useCompression, FileSystemConnectionState connectionState, long filePositionStart)
            {
            ConnectionState = connectionState;
            MachineName = machineName;
            MaxChunkSize = maxChunkSize;
            FilePathLocal = filePathLocal;
            FilePathRemote = filePathRemote;
            SendToRemote = sendToRemote;
            UseCompression = useCompression;
            UseTempExtension = useTempExtension;
            FilePositionStart = filePositionStart;
            _createTimeUtc = DateTime.UtcNow;
            }

        /// <summary>
        /// Copies the serialized state. In-memory values such as FileSize, IsLargeFile, IsExpired
        /// and DequeueTimeUtc are not copied.
        /// </summary>
        public FileCopyParameters(FileCopyParameters copyFrom) : base(copyFrom)
            {
            _attemptCount = copyFrom._attemptCount;
            _connectionState = copyFrom._connectionState;
            _deleteSourceAfterCopyToRemote = copyFrom._deleteSourceAfterCopyToRemote;
            _filePathLocal = copyFrom._filePathLocal;
            _filePathRemote = copyFrom._filePathRemote;
            _filePositionStart = copyFrom._filePositionStart;
            _machineName = copyFrom._machineName;
            _maxChunkSize = copyFrom._maxChunkSize;
            // Builds a new copy for each link, so the whole chain is duplicated and no instance is
            // shared with the source.
            if (null != copyFrom._nextCopy)
                {
                _nextCopy = new FileCopyParameters(copyFrom._nextCopy);
                }
            _preventBytesInFirstChunk = copyFrom._preventBytesInFirstChunk;
            _previousAttemptTime = copyFrom._previousAttemptTime;
            _sendToRemote = copyFrom._sendToRemote;
            _useCheckSum = copyFrom._useCheckSum;
            _useCompression = copyFrom._useCompression;
            _useStream = copyFrom._useStream;
            _useTempExtension = copyFrom._useTempExtension;

            // The create time is reset to now instead of copied, and nested copies get their own
            // new time. Equals compares this field, so a copy usually differs from its source.
            _createTimeUtc = DateTime.UtcNow;
            }

        #endregion

        #region Randomize

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
            {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
            }
        #endregion

        #region Time management

        /// <summary>
        /// A request that has never been attempted is always ready. Otherwise the sleep span must
        /// have passed since the previous attempt. For example, a previous attempt at 10:00 with a
        /// 5-minute sleep is not ready at 10:04 but is ready from 10:05.
        /// </summary>
        public bool IsReady(DateTime utcNow, TimeSpan spanSleep)
            {
            return (0 == _attemptCount || _previousAttemptTime + spanSleep <= utcNow);
            }

        /// <summary>
        /// An unset create time (MinValue) never counts as too old. For example, created at 09:00
        /// with a one-hour limit is too old from 10:00 onward.
        /// </summary>
        public bool IsTooOld(DateTime utcNow, TimeSpan spanTooOld)
            {
            return (!_createTimeUtc.Equals(DateTime.MinValue) && _createTimeUtc + spanTooOld <= utcNow);
            }

        #endregion

        #region Methods

        /// <summary>
        /// Reads backing fields, so an unset machine name or path prints empty rather than the
        /// property fallback.
        /// </summary>
        public override string ToString()
            {
            var ret = new StringBuilder();

            ret.AppendFormat(CultureInfo.InvariantCulture, "machine={0}, send_to={1}, local={2}, remote={3}", _machineName, _sendToRemote ? "y" : "n", _filePathLocal, _filePathRemote);

            if (null != _nextCopy)
                {
                ret.Append(", w/next_copy");
                }

            return ret.ToString();
            }
        #endregion

        /// <summary>
        /// A deep copy through the copy constructor, with the same new create time and chain
        /// duplication.
        /// </summary>
        public object Clone()
            {
            return new FileCopyParameters(this);
            }

        #region IBinaryReaderWriter -- used for passing this object via WCF

        /// <summary>
        /// The field order here must match Read exactly. The fixed block comes first, then one
        /// field per version step nested so that a version N record holds every field up to N.
        /// </summary>
        public override void Write(BinaryWriter writer)
            {
            base.Write(writer);

            writer.Write(_sendToRemote);
            writer.Write(_useCompression);
            writer.Write(_useTempExtension);
            writer.Write(_deleteSourceAfterCopyToRemote);
            writer.Write((byte)_connectionState);
            writer.Write(_maxChunkSize);
            writer.Write(_filePositionStart);
            BinaryFileUtility.WriteVarString1(writer, _machineName);
            BinaryFileUtility.WriteVarString2(writer, _filePathLocal);
            BinaryFileUtility.WriteVarString2(writer, _filePathRemote);
            writer.Write(_attemptCount);
            BinaryFileUtility.WriteDateTime(writer, _previousAttemptTime);

            var version = Version;

            // Versions 1 and lower stop after the fixed block and go straight to the end-of-record
            // marker.
            if (1 < version)
                {
                // Side effect: an unset create time is replaced before writing, using the previous
                // attempt time if set and otherwise now. Serializing therefore changes the object
                // and can change the result of Equals.
                if (_createTimeUtc.Equals(DateTime.MinValue))
                    {
                    _createTimeUtc = _previousAttemptTime.Equals(DateTime.MinValue) ? DateTime.UtcNow : _previousAttemptTime;
                    }
                BinaryFileUtility.WriteDateTime(writer, _createTimeUtc);

                if (2 < version)
                    {
                    writer.Write(_preventBytesInFirstChunk);

                    if (3 < version)
                        {
                        // Writes the next copy as a nested object, so a chain is serialized
                        // recursively.
                        BinaryFileUtility.WriteObject(writer, _nextCopy);

                        if (4 < version)
                            {
                            writer.Write(_useStream);

                            if (5 < version)
                                {
                                writer.Write(_useCheckSum);
                                }
                            }
                        }
                    }
                }

            // Closes the record. Read expects this marker after the same fields.
            BinaryFileUtility.WriteEndOfRecord(writer);
            }

        /// <summary>
        /// Mirrors Write field for field. Fields are assigned directly, so the setter rules
        /// (SetMember limits, chunk-size validation, the NextCopy checks) are not applied to read
        /// values.
        /// </summary>
        public override void Read(BinaryReader reader)
            {
            base.Read(reader);

            _sendToRemote = reader.ReadBoolean();
            _useCompression = reader.ReadBoolean();
            _useTempExtension = reader.ReadBoolean();
            _deleteSourceAfterCopyToRemote = reader.ReadBoolean();
            _connectionState = (FileSystemConnectionState)reader.ReadByte();
            _maxChunkSize = reader.ReadInt32();
            _filePositionStart = reader.ReadInt64();
            BinaryFileUtility.ReadVarString1(reader, ref _machineName);
            BinaryFileUtility.ReadVarString2(reader, ref _filePathLocal);
            BinaryFileUtility.ReadVarString2(reader, ref _filePathRemote);
            _attemptCount = reader.ReadInt32();
            BinaryFileUtility.ReadDateTime(reader, ref _previousAttemptTime);

            // Set the default values only
            _createTimeUtc = _previousAttemptTime;
            // Fields newer than the record's version keep these defaults. For example, a version 3
            // record reads the create time and prevent-bytes flag but leaves the next copy null
            // and both stream and checksum flags false.
            _preventBytesInFirstChunk = false;
            _nextCopy = null;
            _useCheckSum = false;
            _useStream = false;

            // Version as it stands after base.Read. It must match the version the writer used, or
            // the fields would be misaligned.
            var version = Version;

            if (1 < version)
                {
                BinaryFileUtility.ReadDateTime(reader, ref _createTimeUtc);

                if (2 < version)
                    {
                    _preventBytesInFirstChunk = reader.ReadBoolean();

                    if (3 < version)
                        {
                        // Reads the nested next-copy record written by WriteObject in Write.
                        BinaryFileUtility.ReadObject(reader, ref _nextCopy, false);

                        if (4 < version)
                            {
                            _useStream = reader.ReadBoolean();

                            if (5 < version)
                                {
                                _useCheckSum = reader.ReadBoolean();
                                }
                            }
                        }
                    }
                }

            // Consumes the marker Write puts at the end of every record.
            BinaryFileUtility.ReadEndOfRecord(reader);
            }
        #endregion
        #region IEquatable

        /// <summary>
        /// Compares the base request and every serialized field, including the create time, and
        /// follows the next-copy chain through ObjectUtility.Equals. In-memory values such as
        /// FileSize, DequeueTimeUtc, IsExpired and IsLargeFile are ignored.
        /// </summary>
        public bool Equals(FileCopyParameters other)
            {
            return ((base.Equals(other))
                && _useCheckSum.Equals(other._useCheckSum)
                && _useCompression.Equals(other._useCompression)
                && _useStream.Equals(other._useStream)
                && _deleteSourceAfterCopyToRemote.Equals(other._deleteSourceAfterCopyToRemote)
                && _useTempExtension.Equals(other._useTempExtension)
                && _sendToRemote.Equals(other._sendToRemote)
                && _attemptCount.Equals(other._attemptCount)
                && _preventBytesInFirstChunk.Equals(other._preventBytesInFirstChunk)
                && _previousAttemptTime.Equals(other._previousAttemptTime)
                && _connectionState.Equals(other._connectionState)
                && _maxChunkSize.Equals(other._maxChunkSize)
                && _filePositionStart.Equals(other._filePositionStart)
                && string.Equals(_filePathLocal, other._filePathLocal)
                && string.Equals(_filePathRemote, other._filePathRemote)
                && string.Equals(_machineName, other._machineName)
                && _createTimeUtc.Equals(other._createTimeUtc)
                && ObjectUtility.Equals(_nextCopy, other._nextCopy));
            }

        #endregion

        #region Monitor

        /// <summary>
        /// Opens the pivoted table with nine column headings. GetMonitorContentPivoted must emit
        /// exactly one cell per heading in this order.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
            {
            var html = new HtmlWriter();
            html.Table()
            .Tr()
            .Th("Machine")
            .Th("Create-Timestamp (UTC)")
            .Th("Dequeue-Timestamp (UTC)")
            .Th("File-Paths")
            .Th("Remote-Direction")
            .Th("Additional-Details")
            .Th("Attempt-Information")
            .Th("File-Size")
            .Th("Next-Copy")
            .TrEnd();
            return html.ToString();
            }

        /// <summary>
        /// Vertical key/value rendering. Unlike the pivoted row, it leaves out rows that have no
        /// value.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
            {
            var html = new HtmlWriter();

            html.TableKeyValueRecord("Machine", _machineName);
            html.TableKeyValueRecord("Create-Timestamp (UTC)", DateTimeUtility.GetString(_createTimeUtc, DateTimeUtility.Format.SortableDateTime));
            // A dequeue time of MinValue means the request has not been dequeued, so the row is
            // omitted.
            if (!DequeueTimeUtc.Equals(DateTime.MinValue))
                {
                html.TableKeyValueRecord("Dequeue-Timestamp (UTC)", DateTimeUtility.GetString(DequeueTimeUtc, DateTimeUtility.Format.SortableDateTime));
                }
            html.TableKeyValueRecord("File-Path-Local", _filePathLocal);
            // Shows "(same)" when both backing fields are equal, which includes both being null.
            html.TableKeyValueRecord("File-Path-Remote", (string.Equals(_filePathRemote, _filePathLocal) ? "(same)" : _filePathRemote));
            html.TableKeyValueRecord("Remote-Direction", _sendToRemote ? RemoteDirectionTo : RemoteDirectionFrom);
            html.TableKeyValueRecord("Additional-Details", GetAdditionalDetails());

            // The attempt rows appear only after at least one attempt, and the previous-attempt
            // time only if it was recorded.
            if (0 < _attemptCount)
                {
                html.TableKeyValueRecord("Attempt-Count", _attemptCount);
                if (!_previousAttemptTime.Equals(DateTime.MinValue))
                    {
                    html.TableKeyValueRecord("Previous-Attempt (UTC)", DateTimeUtility.GetString(_previousAttemptTime, DateTimeUtility.Format.SortableDateTime));
                    }
                }

            if (0 < FileSize)
                {
                html.TableKeyValueRecord("File-Size", FileSizeDisplayInfo);
                }

            // Renders the next copy with its own header, content and footer, so a chain nests
            // recursively in the HTML.
            if (null != _nextCopy)
                {
                html.TableKeyValueRecord("Next-Copy", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _nextCopy));
                }

            return html.ToString();
            }

        /// <summary>
        /// Emits one table row. Each branch adds exactly one cell per column so the row stays
        /// aligned with GetMonitorHeaderPivoted.
        /// </summary>
        public string GetMonitorContentPivoted(MonitorFormat format)
            {
            var html = new HtmlWriter();
            html.Tr()
            .Td(_machineName)
            .Td(DateTimeUtility.GetString(_createTimeUtc, DateTimeUtility.Format.SortableDateTime))
            .Td(DequeueTimeUtc.Equals(DateTime.MinValue) ? HtmlBuilder.NoEntity : DateTimeUtility.GetString(DequeueTimeUtc, DateTimeUtility.Format.SortableDateTime))
            .Td()
            .Table()
            .TableKeyValueRecord("Local", _filePathLocal)
            .TableKeyValueRecord("Remote", _filePathRemote)
            .TableEnd()
            .TdEnd()
            .Td(_sendToRemote ? RemoteDirectionTo : RemoteDirectionFrom)
            .Td(GetAdditionalDetails());

            // Both attempt fields share one cell as a small nested table. With no attempts, a
            // placeholder cell keeps the column count.
            if (0 < _attemptCount)
                {
                html.Td().Table()
                .TableKeyValueRecord("Attempts", _attemptCount)
                .TableKeyValueRecord("Previous-Attempt (UTC)", DateTimeUtility.GetString(_previousAttemptTime, DateTimeUtility.Format.SortableDateTime))
                .TableEnd()
                .TdEnd();
                }
            else
                {
                html.Td(HtmlBuilder.NoEntity);
                }

            html.Td(FileSizeDisplayInfo);
            // The next copy is rendered recursively inside a single cell, or shown as a
            // placeholder when there is none.
            html.Td(null != _nextCopy ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _nextCopy) : HtmlBuilder.NoEntity);

            html.TrEnd();
            return html.ToString();
            }

        /// <summary>
        /// Collects the set flags into a comma-separated summary. For example, compression plus
        /// temp extension gives "gzip, tmp". A default-constructed request gives "tmp" because the
        /// temp extension is on by default.
        /// </summary>
        public string GetAdditionalDetails()
            {
            var ret = new LinkedList<string>();

            // Store only transient details as human readable flags and information

            if (0 < _filePositionStart)
                {
                // Shown only for a resumed transfer, that is a start position above zero.
                ret.AddLast($"pos={_filePositionStart}");
                }

            if (_useCompression)
                {
                ret.AddLast("gzip");
                }

            if (_useStream)
                {
                ret.AddLast("stream");
                }

            if (_useTempExtension)
                {
                ret.AddLast("tmp");
                }

            if (_preventBytesInFirstChunk)
                {
                ret.AddLast("no_bytes_in_1st_chunk");
                }

            if (_deleteSourceAfterCopyToRemote)
                {
                ret.AddLast("del_src_after_copy");
                }

            if (_useCheckSum)
                {
                ret.AddLast("checksum");
                }

            // Returns null when no flag is set, not an empty string.
            if (0 >= ret.Count)
                {
                return null;
                }

            return string.Join(", ", ret);
            }
        #endregion

        #region Randomize

        /// <summary>
        /// Assigns every field that Write serializes, using the drawn version to decide which newer
        /// fields get random values. The result is therefore shaped like a record that could have
        /// been read at that version.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
            {
            // Build the following in order to ensure all parameters are randomized
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // Version has to be drawn first because the nested checks below depend on it.
            var version = Version;
            _useCompression = RandomizeUtility.RandomBoolean(parameters, RandomizeUseCompression);
            _deleteSourceAfterCopyToRemote = RandomizeUtility.RandomBoolean(parameters, RandomizeDeleteSourceAfterCopyToRemote);
            _useTempExtension = RandomizeUtility.RandomBoolean(parameters, RandomizeUseTempExtension);
            _sendToRemote = RandomizeUtility.RandomBoolean(parameters, RandomizeSendToRemote);
            _attemptCount = RandomizeUtility.RandomInt(parameters, RandomizeAttemptCount);
            _previousAttemptTime = RandomizeUtility.RandomDateTime(parameters, RandomizePreviousAttemptTime);
            _connectionState = (FileSystemConnectionState)RandomizeUtility.RandomInt(parameters, RandomizeConnectionState);
            _maxChunkSize = RandomizeUtility.RandomInt(parameters, RandomizeMaxChunkSize);
            _filePositionStart = RandomizeUtility.RandomLong(parameters, RandomizeFilePositionStart);
            FilePathLocal = RandomizeUtility.RandomString(parameters, RandomizeFilePathLocal);
            FilePathRemote = RandomizeUtility.RandomString(parameters, RandomizeFilePathRemote);
            MachineName = RandomizeUtility.RandomString(parameters, RandomizeMachineName);

            // Set the default values only
            _createTimeUtc = _previousAttemptTime;
            // Same defaults Read uses for older records. Without them, fields left from a previous
            // call would survive into a lower-version object.
            _preventBytesInFirstChunk = false;
            _nextCopy = null;
            _useCheckSum = false;
            _useStream = false;

            // The same version steps as Write and Read: 2 create time, 3 prevent-bytes, 4 next
            // copy, 5 stream, 6 checksum.
            if (1 < version)
                {
                _createTimeUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeCreateTimeUtc);
                if (2 < version)
                    {
                    _preventBytesInFirstChunk = RandomizeUtility.RandomBoolean(parameters, RandomizePreventBytesInFirstChunk);

                    if (3 < version)
                        {
                        // The random next copy is itself randomized and can have its own next
                        // copy. It is assigned to the field directly, so the NextCopy setter's
                        // machine-name and cycle checks do not run.
                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasNextCopy))
                            {
                            _nextCopy = RandomizeUtility.RandomizeObject<FileCopyParameters>(parameters);
                            }

                        if (4 < version)
                            {
                            _useStream = RandomizeUtility.RandomBoolean(parameters, RandomizeUseStream);

                            if (5 < version)
                                {
                                _useCheckSum = RandomizeUtility.RandomBoolean(parameters, RandomizeUseCheckSum);
                                }
                            }
                        }
                    }
                }
            }

        #endregion
        }
    }
