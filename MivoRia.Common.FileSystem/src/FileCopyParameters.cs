/*
 * Holds the settings for one file copy between this machine and a remote one, and can point to a
 * further copy to run after it. The object is written and read as binary, cloned, compared, shown
 * as HTML monitor rows and filled with random values. Write, Read and Randomize share one field
 * order: the fields every version has come first, and each newer field sits inside a nested
 * version check, so data written under an older Version still lines up. The path getters fall back
 * on each other, while serialization, equality, ToString and the monitor output use the raw
 * fields. IsReady and IsTooOld use the attempt count and the previous-attempt and creation times
 * to say whether the copy may be tried now and whether it has aged past a limit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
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
    /// A way to transfer the parameters associated with one or two file copies.
    /// </summary>
    public class FileCopyParameters : BaseRequest, IBinaryReaderWriter, ICloneable, IEquatable<FileCopyParameters>, IMonitorHeaderContentFooterPivoted, IRandomize {
        /// <summary>
        /// Current version of this object = 6.
        /// </summary>
        public const byte CurrentVersionValue = 6;
        /// <summary>
        /// Class name.
        /// </summary>
        public new const string ClassName = "FileCopyParameters";

        /// <summary>
        /// Each Randomize...Key below joins ClassName and a member name. It names an entry in the
        /// parameters dictionary that Randomize reads, and the path and machine-name keys are also
        /// passed to ConfigParameter.SetMember.
        /// </summary>
        public const string RandomizeAttemptCountKey = ClassName + ".AttemptCount";

        public const string RandomizeConnectionStateKey = ClassName + ".ConnectionState";

        public const string RandomizeCreateTimeUtcKey = ClassName + ".CreateTimeUtc";

        public const string RandomizeDeleteSourceAfterCopyToRemoteKey = ClassName + ".DeleteSourceAfterCopyToRemote";

        public const string RandomizeFilePathLocalKey = ClassName + ".FilePathLocal";

        public const string RandomizeFilePathRemoteKey = ClassName + ".FilePathRemote";

        public const string RandomizeFilePositionStartKey = ClassName + ".FilePositionStart";

        /// <summary>
        /// Has no backing field; Randomize only uses it to decide whether to build a random
        /// NextCopy.
        /// </summary>
        public const string RandomizeHasNextCopyKey = ClassName + ".HasNextCopy";

        public const string RandomizeMachineNameKey = ClassName + ".MachineName";

        public const string RandomizeMaxChunkSizeKey = ClassName + ".MaxChunkSize";

        public const string RandomizePreventBytesInFirstChunkKey = ClassName + ".PreventBytesInFirstChunk";

        public const string RandomizePreviousAttemptTimeKey = ClassName + ".PreviousAttemptTime";

        public const string RandomizeSendToRemoteKey = ClassName + ".SendToRemote";

        public const string RandomizeUseCheckSumKey = ClassName + ".UseCheckSum";

        public const string RandomizeUseCompressionKey = ClassName + ".UseCompression";

        public const string RandomizeUseStreamKey = ClassName + ".UseStream";

        public const string RandomizeUseTempExtensionKey = ClassName + ".UseTempExtension";

        /// <summary>
        /// Used by GetVersionParameters and RandomizeVersion to find the version entry in a
        /// parameters dictionary.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";

        /// <summary>
        /// Indicates data should flow from the remote machine.
        /// </summary>
        private const string RemoteDirectionFrom = "from";

        /// <summary>
        /// Indicates data should flow to the remote machine.
        /// </summary>
        private const string RemoteDirectionTo = "to";

        /// <summary>
        /// Whether to use a checksum.
        /// </summary>
        private bool _useCheckSum;

        /// <summary>
        /// Whether to use compression.
        /// </summary>
        private bool _useCompression;

        /// <summary>
        /// Whether to use a stream by default.
        /// </summary>
        private bool _useStream;

        /// <summary>
        /// Whether to use a temporary remote filename extension (ends in ~), and move to which to avoid locking and thus better support sequential batches.
        /// </summary>
        private bool _useTempExtension = true;

        /// <summary>
        /// Whether to transfer data to the remote machine (from or to indicator).
        /// </summary>
        private bool _sendToRemote = true;

        /// <summary>
        /// Whether to delete the source file after copying to the remote location.
        /// </summary>
        private bool _deleteSourceAfterCopyToRemote;

        /// <summary>
        /// Whether to have the first chunk of data be only meta data (skip a loopback for a ReadBytes, and also prevent a ReadBytes from reading first chunk of data).
        /// </summary>
        private bool _preventBytesInFirstChunk;

        /// <summary>
        /// Incremented on each attempt to copy (if there is more than one attempt).
        /// </summary>
        private int _attemptCount;

        /// <summary>
        /// File creation time, or MinValue if unknown, in UTC. Used to help prevent some duplicate copies.
        /// </summary>
        private DateTime _createTimeUtc;

        /// <summary>
        /// The previous attempt datetime in UTC.
        /// </summary>
        private DateTime _previousAttemptTime;

        /// <summary>
        /// Optional last write time, or null if ignored, as the filter while searching for more files.
        /// </summary>
        private DateTime? _searchSinceLastWriteTimeUtc;

        /// <summary>
        /// Optional last write time, or null if ignored, as the filter smaller-than while searching for more files.
        /// </summary>
        private DateTime? _searchUntilLastWriteTimeUtc;

        /// <summary>
        /// The connection state of the remote copy.
        /// </summary>
        private FileSystemConnectionState _connectionState;

        /// <summary>
        /// Maximum chunk size of the file data.
        /// </summary>
        private int _maxChunkSize = WcfFileSystemService.MaxChunkSize;

        /// <summary>
        /// Byte index position to start reading and writing.
        /// </summary>
        private long _filePositionStart;

        /// <summary>
        /// The file path on the local machine.
        /// </summary>
        private string _filePathLocal;

        /// <summary>
        /// The file path on the remote machine.
        /// </summary>
        private string _filePathRemote;

        /// <summary>
        /// The "local" name of the machine as viewed from here (usually the current machine).
        /// </summary>
        private string _machineName;

        /// <summary>
        /// If not nil, a file copy to perform after this one is finished.
        /// </summary>
        private FileCopyParameters _nextCopy;

        /// <summary>
        /// Zero means no attempt yet. IsReady then returns true whatever the time, and both monitor
        /// outputs show attempt details only when the count is positive.
        /// </summary>
        public int AttemptCount
        {
            get { return _attemptCount; }
            set { _attemptCount = value; }
        }

        public FileSystemConnectionState ConnectionState
        {
            get { return _connectionState; }
            set { _connectionState = value; }
        }

        /// <summary>
        /// Read-only here. The constructors stamp it with the current time and Read loads it from
        /// the stream. Write fills it in when it is still DateTime.MinValue.
        /// </summary>
        public DateTime CreateTimeUtc
        {
            get { return _createTimeUtc; }
        }

        public bool DeleteSourceAfterCopyToRemote
        {
            get { return _deleteSourceAfterCopyToRemote; }
            set { _deleteSourceAfterCopyToRemote = value; }
        }

        /// <summary>
        /// Falls back to the remote path, so it returns null only when both paths are null. The
        /// fallback value is never stored and is not written by Write.
        /// </summary>
        public string FilePathLocal
        {
            get { return _filePathLocal ?? _filePathRemote; }
            set {
                if (value == null) {
                    _filePathLocal = null;
                } else {
                    // Non-null values go through SetMember with a 1024 length limit, whitespace
                    // trimming and empty detection. Null skips SetMember so the field can be
                    // cleared, and the getter's fallback then applies.
                    ConfigParameter.SetMember(ref _filePathLocal, value, 1024, RandomizeFilePathLocalKey, ConfigParameter.SetMemberOptions.DetectEmpty | ConfigParameter.SetMemberOptions.TrimWhitespace);
                }
            }
        }

        /// <summary>
        /// Mirrors FilePathLocal: it falls back to the local path, a null value clears the field,
        /// and other values get the same 1024 limit and trimming.
        /// </summary>
        public string FilePathRemote
        {
            get { return _filePathRemote ?? _filePathLocal; }
            set {
                if (value == null) {
                    _filePathRemote = null;
                } else {
                    ConfigParameter.SetMember(ref _filePathRemote, value, 1024, RandomizeFilePathRemoteKey, ConfigParameter.SetMemberOptions.DetectEmpty | ConfigParameter.SetMemberOptions.TrimWhitespace);
                }
            }
        }

        public long FilePositionStart
        {
            get { return _filePositionStart; }
            set { _filePositionStart = value; }
        }

        public string MachineName
        {
            // Falls back to the current machine's name in lower case. The setter forces lower case
            // too, so both routes give lower-case names.
            get { return _machineName ?? Environment.MachineName.ToLowerInvariant(); }
            set {
                ConfigParameter.SetMember(ref _machineName, value, 128, RandomizeMachineNameKey, ConfigParameter.SetMemberOptions.DetectEmpty | ConfigParameter.SetMemberOptions.ForceLowerCase | ConfigParameter.SetMemberOptions.TrimWhitespace);
            }
        }

        public int MaxChunkSize
        {
            get { return _maxChunkSize; }
            // Only this setter applies the chunk-size limits. The field initializer, Read and
            // Randomize all assign _maxChunkSize directly.
            set { _maxChunkSize = WcfFileSystemService.ParameterMaxChunkSizeLimits.Validate(value); }
        }

        /// <summary>
        /// Chains a further copy. The copy constructor copies the whole chain, Equals compares it,
        /// and Write and Read carry it from version 4 onward.
        /// </summary>
        public FileCopyParameters NextCopy
        {
            get { return _nextCopy; }
            set { _nextCopy = value; }
        }

        public bool PreventBytesInFirstChunk
        {
            get { return _preventBytesInFirstChunk; }
            set { _preventBytesInFirstChunk = value; }
        }

        public DateTime PreviousAttemptTime
        {
            get { return _previousAttemptTime; }
            set { _previousAttemptTime = value; }
        }

        /// <summary>
        /// Neither search filter is used by Write, Read, the copy constructor or Equals. A clone or
        /// a binary round trip leaves them null.
        /// </summary>
        public DateTime? SearchSinceLastWriteTimeUtc
        {
            get { return _searchSinceLastWriteTimeUtc; }
            set { _searchSinceLastWriteTimeUtc = value; }
        }

        public DateTime? SearchUntilLastWriteTimeUtc
        {
            get { return _searchUntilLastWriteTimeUtc; }
            set { _searchUntilLastWriteTimeUtc = value; }
        }

        /// <summary>
        /// Defaults to true. It picks the "to" or "from" label in the monitor output and the y/n in
        /// ToString.
        /// </summary>
        public bool SendToRemote
        {
            get { return _sendToRemote; }
            set { _sendToRemote = value; }
        }

        public bool UseCheckSum
        {
            get { return _useCheckSum; }
            set { _useCheckSum = value; }
        }

        public bool UseCompression
        {
            get { return _useCompression; }
            set { _useCompression = value; }
        }

        public bool UseStream
        {
            get { return _useStream; }
            set { _useStream = value; }
        }

        public bool UseTempExtension
        {
            get { return _useTempExtension; }
            set { _useTempExtension = value; }
        }

        /// <summary>
        /// The version checks in Write, Read and Randomize go up to 5 &lt; Version, so 6 is the
        /// newest field layout they handle.
        /// </summary>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        /// <summary>
        /// The attempt count is drawn between the queue job pool's retry limits.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAttemptCount = new RandomizeParameter(RandomizeAttemptCountKey, FileCopyQueueJobPool.ParameterMaxRetryLimits.Min, FileCopyQueueJobPool.ParameterMaxRetryLimits.MaxInt);
        private static readonly RandomizeParameter RandomizeConnectionState = new RandomizeParameter(RandomizeConnectionStateKey, 1L, 2L, 0L);
        private static readonly RandomizeParameter RandomizeCreateTimeUtc = new RandomizeParameter(RandomizeCreateTimeUtcKey, 1L, 100L);
        private static readonly RandomizeParameter RandomizeDeleteSourceAfterCopyToRemote = new BooleanRandomizeParameter(RandomizeDeleteSourceAfterCopyToRemoteKey);
        private static readonly RandomizeParameter RandomizeFilePathLocal = new EnglishStringRandomizeParameter(RandomizeFilePathLocalKey, RandomizeStringCase.None, 8, 24);
        private static readonly RandomizeParameter RandomizeFilePathRemote = new EnglishStringRandomizeParameter(RandomizeFilePathRemoteKey, RandomizeStringCase.None, 8, 24);
        private static readonly RandomizeParameter RandomizeFilePositionStart = new RandomizeParameter(RandomizeFilePositionStartKey, 0L, 0L, 0L, 10000L, 100000L);
        private static readonly RandomizeParameter RandomizeHasNextCopy = new RandomizeParameter(RandomizeHasNextCopyKey, 0L, 0L, 0L, 1L);
        private static readonly RandomizeParameter RandomizeMachineName = new EnglishStringRandomizeParameter(RandomizeMachineNameKey, RandomizeStringCase.None, 8, 16);
        /// <summary>
        /// Draws from the same limits MaxChunkSize validates against. Randomize still assigns the
        /// field without calling Validate.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMaxChunkSize = new RandomizeParameter(RandomizeMaxChunkSizeKey, WcfFileSystemService.ParameterMaxChunkSizeLimits.Min, WcfFileSystemService.ParameterMaxChunkSizeLimits.MaxInt);
        private static readonly RandomizeParameter RandomizePreventBytesInFirstChunk = new BooleanRandomizeParameter(RandomizePreventBytesInFirstChunkKey);
        private static readonly RandomizeParameter RandomizePreviousAttemptTime = new RandomizeParameter(RandomizePreviousAttemptTimeKey, 1L, 100L);
        private static readonly RandomizeParameter RandomizeSendToRemote = new BooleanRandomizeParameter(RandomizeSendToRemoteKey);
        private static readonly RandomizeParameter RandomizeUseCheckSum = new BooleanRandomizeParameter(RandomizeUseCheckSumKey);
        private static readonly RandomizeParameter RandomizeUseCompression = new BooleanRandomizeParameter(RandomizeUseCompressionKey);
        private static readonly RandomizeParameter RandomizeUseStream = new BooleanRandomizeParameter(RandomizeUseStreamKey);
        private static readonly RandomizeParameter RandomizeUseTempExtension = new BooleanRandomizeParameter(RandomizeUseTempExtensionKey);
        /// <summary>
        /// Lists only version 6. Dictionaries for older versions come from GetVersionParameters.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { 6L });

        /// <summary>
        /// Leaves the field defaults in place: temp extension and send-to-remote are on, the chunk
        /// size is the service maximum, and the creation time is DateTime.MinValue. IsTooOld treats
        /// that creation time as never too old, and Write replaces it before writing.
        /// </summary>
        public FileCopyParameters() { }

        /// <summary>
        /// Chains to the full constructor with a null remote path, so FilePathRemote reads back the
        /// local path. It also passes the service's maximum chunk size, temp extension on,
        /// compression off, no connection state and a start position of 0.
        /// </summary>
        public FileCopyParameters(string machineName, string filePathLocal, bool sendToRemote)
            : this(machineName, filePathLocal, null, sendToRemote, WcfFileSystemService.MaxChunkSize, true, false, FileSystemConnectionState.None, 0) {
        }

        /// <summary>
        /// The full constructor has no delete flag, so it is set here after chaining.
        /// </summary>
        public FileCopyParameters(string machineName, string filePathLocal, bool sendToRemote, bool deleteSourceAfterCopyingToRemote)
            : this(machineName, filePathLocal, null, sendToRemote, WcfFileSystemService.MaxChunkSize, true, false, FileSystemConnectionState.None, 0) {
            _deleteSourceAfterCopyToRemote = deleteSourceAfterCopyingToRemote;
        }

        public FileCopyParameters(string machineName, string filePathLocal, string filePathRemote, bool sendToRemote)
            : this(machineName, filePathLocal, filePathRemote, sendToRemote, WcfFileSystemService.MaxChunkSize, true, false, FileSystemConnectionState.None, 0) {
        }

        public FileCopyParameters(string machineName, string filePathLocal, string filePathRemote, bool sendToRemote, int maxChunkSize)
            : this(machineName, filePathLocal, filePathRemote, sendToRemote, maxChunkSize, true, false, FileSystemConnectionState.None, 0) {
        }

        public FileCopyParameters(string machineName, string filePathLocal, string filePathRemote, bool sendToRemote, int maxChunkSize, bool useTempExtension, bool useCompression, FileSystemConnectionState connectionState)
            : this(machineName, filePathLocal, filePathRemote, sendToRemote, maxChunkSize, useTempExtension, useCompression, connectionState, 0) {
        }

        /// <summary>
        /// Assigns through the properties so the path, machine-name and chunk-size rules all apply.
        /// A chunk size outside the limits is handled by Validate before it is stored.
        /// </summary>
        public FileCopyParameters(string machineName, string filePathLocal, string filePathRemote, bool sendToRemote, int maxChunkSize, bool useTempExtension, bool useCompression, FileSystemConnectionState connectionState, long filePositionStart)
        {
            ConnectionState = connectionState;
            MachineName = machineName;
            MaxChunkSize = maxChunkSize;
            FilePathLocal = filePathLocal;
            // A null remote path leaves _filePathRemote null, which makes FilePathRemote return
            // FilePathLocal.
            FilePathRemote = filePathRemote;
            SendToRemote = sendToRemote;
            UseCompression = useCompression;
            UseTempExtension = useTempExtension;
            FilePositionStart = filePositionStart;

            // Every constructed object starts with the current time, so IsTooOld measures age from
            // construction.
            _createTimeUtc = DateTime.UtcNow;
        }

        /// <summary>
        /// Copies the raw fields rather than the property values, so a null path stays null and
        /// keeps its fallback. The two search filters are not copied.
        /// </summary>
        public FileCopyParameters(FileCopyParameters copyFrom)
            : base(copyFrom)
        {
            _attemptCount = copyFrom._attemptCount;
            _connectionState = copyFrom._connectionState;
            _deleteSourceAfterCopyToRemote = copyFrom._deleteSourceAfterCopyToRemote;
            _filePathLocal = copyFrom._filePathLocal;
            _filePathRemote = copyFrom._filePathRemote;
            _filePositionStart = copyFrom._filePositionStart;
            _machineName = copyFrom._machineName;
            _maxChunkSize = copyFrom._maxChunkSize;
            if(copyFrom._nextCopy != null) {
                // Each link of the chain goes through this constructor, so the whole chain is
                // copied and no link is shared with the source.
                _nextCopy = new FileCopyParameters(copyFrom._nextCopy);
            }
            _preventBytesInFirstChunk = copyFrom._preventBytesInFirstChunk;
            _previousAttemptTime = copyFrom._previousAttemptTime;
            _sendToRemote = copyFrom._sendToRemote;
            _useCheckSum = copyFrom._useCheckSum;
            _useCompression = copyFrom._useCompression;
            _useStream = copyFrom._useStream;
            _useTempExtension = copyFrom._useTempExtension;

            // The creation time is reset rather than copied. Equals compares _createTimeUtc, so a
            // clone is unequal to its source whenever the two times differ.
            _createTimeUtc = DateTime.UtcNow;
        }

        /// <summary>
        /// Extracts data from <paramref name="parameters"/> according to the appropriate criteria for the specified version, and returns a new dictionary with <see cref="BaseRequest.Version"/> randomized to only contain valid keys.
        /// </summary>
        /// <param name="version">What version to set <see cref="BaseRequest.Version"/> to in the returned dictionary, and to use as the expression for which parameters will not be removed.</param>
        /// <param name="parameters">A dictionary key-ed to parameter name of parameter (eg, Randomize.BooleanRandomizeParameter) to use to populate values in this class.  All values will be retrieved from dictionary and validated.</param>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Passes in this class's current version and version key so the shared helper can keep
            // only the entries valid for the requested version.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Uses the raw fields, so a null path prints as empty rather than as its fallback. For
        /// example: "machine=host1, send_to=y, local=a.txt, remote=, w/next_copy".
        /// </summary>
        public override string ToString()
        {
            StringBuilder retValue = new StringBuilder();

            retValue.AppendFormat(CultureInfo.InvariantCulture,
                "machine={0}, send_to={1}, local={2}, remote={3}",
                _machineName,
                _sendToRemote ? "y" : "n",
                _filePathLocal, _filePathRemote
            );
            if(_nextCopy != null) {
                retValue.Append(", w/next_copy");
            }

            return retValue.ToString();
        }

        /// <summary>
        /// Inherits the copy constructor's behavior: a copied chain and a new creation time.
        /// </summary>
        public object Clone()
        {
            return new FileCopyParameters(this);
        }

        /// <summary>
        /// Writes the base record first, then the fields every version has, in an order Read must
        /// follow exactly. The newer fields come after them.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            // Write this object.
            base.Write(writer);

            // Write all member variables.
            writer.Write(_sendToRemote);
            writer.Write(_useCompression);
            writer.Write(_useTempExtension);
            writer.Write(_deleteSourceAfterCopyToRemote);
            // Stored as a single byte, and Read casts that byte back to the enum.
            writer.Write((byte)_connectionState);
            writer.Write(_maxChunkSize);
            writer.Write(_filePositionStart);
            // Read must call ReadVarString1 for the machine name and ReadVarString2 for the paths.
            // Swapping them would misalign every later field.
            BinaryFileUtility.WriteVarString1(writer, _machineName);
            BinaryFileUtility.WriteVarString2(writer, _filePathLocal);
            BinaryFileUtility.WriteVarString2(writer, _filePathRemote);
            writer.Write(_attemptCount);
            BinaryFileUtility.WriteDateTime(writer, _previousAttemptTime);

            // Tests this object's own Version, not CurrentVersion. At version 1 nothing follows
            // the previous-attempt time. At version 4 the creation time, the first-chunk flag and
            // the next copy are written, but the stream and checksum flags are not.
            if(1 < Version) {
                if(_createTimeUtc.Equals(DateTime.MinValue)) {
                    // Writing changes the object. A MinValue creation time becomes the
                    // previous-attempt time, or the current time if that is also MinValue, so the
                    // stored value is never MinValue.
                    _createTimeUtc = _previousAttemptTime.Equals(DateTime.MinValue) ? DateTime.UtcNow : _previousAttemptTime;
                }
                BinaryFileUtility.WriteDateTime(writer, _createTimeUtc);
                if(2 < Version) {
                    writer.Write(_preventBytesInFirstChunk);
                    if(3 < Version) {
                        // The next copy is written as a nested object, with its own base record,
                        // versioned fields and end marker.
                        BinaryFileUtility.WriteObject(writer, _nextCopy);
                        if(4 < Version) {
                            writer.Write(_useStream);
                            if(5 < Version) {
                                writer.Write(_useCheckSum);
                            }
                        }
                    }
                }
            }

            // Mark this object as properly ending.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Reverses Write step for step. Any change to the field order must be made in both
        /// methods.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            // Read the base version.
            base.Read(reader);

            // Read all member variables.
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

            // Resets every versioned field before the version checks so an older stream leaves no
            // values from earlier use. Version 1 data then takes the previous-attempt time as its
            // creation time.
            _createTimeUtc = _previousAttemptTime;
            _preventBytesInFirstChunk = false;
            _nextCopy = null;
            _useCheckSum = false;
            _useStream = false;
            // Tracing version 3: the creation time and first-chunk flag are read, the next copy
            // stays null, and the stream and checksum flags stay false.
            if(1 < Version) {
                BinaryFileUtility.ReadDateTime(reader, ref _createTimeUtc);
                if(2 < Version) {
                    _preventBytesInFirstChunk = reader.ReadBoolean();
                    if(3 < Version) {
                        BinaryFileUtility.ReadObject(reader, ref _nextCopy);
                        if(4 < Version) {
                            _useStream = reader.ReadBoolean();
                            if(5 < Version) {
                                _useCheckSum = reader.ReadBoolean();
                            }
                        }
                    }
                }
            }

            // Mark the end of this object.
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Compares raw fields, not the fallback getters. For example, local "a" with a null remote
        /// is not equal to local "a" with remote "a". The creation time and the whole next-copy
        /// chain take part; the search filters do not.
        /// </summary>
        public bool Equals(FileCopyParameters other)
        {
            bool retValue = base.Equals(other) &&
                _useCheckSum.Equals(other._useCheckSum) && _useCompression.Equals(other._useCompression) && _useStream.Equals(other._useStream) && _deleteSourceAfterCopyToRemote.Equals(other._deleteSourceAfterCopyToRemote) && _useTempExtension.Equals(other._useTempExtension) && _sendToRemote.Equals(other._sendToRemote) &&
                _attemptCount.Equals(other._attemptCount) && _preventBytesInFirstChunk.Equals(other._preventBytesInFirstChunk) && _previousAttemptTime.Equals(other._previousAttemptTime) && _connectionState.Equals(other._connectionState) && _maxChunkSize.Equals(other._maxChunkSize) && _filePositionStart.Equals(other._filePositionStart) &&
                string.Equals(_filePathLocal, other._filePathLocal) && string.Equals(_filePathRemote, other._filePathRemote) && string.Equals(_machineName, other._machineName) && _createTimeUtc.Equals(other._createTimeUtc) && ObjectUtility.Equals(_nextCopy, other._nextCopy)
            ;

            return retValue;
        }

        /// <summary>
        /// Opens a table and writes one header row. Its seven columns line up, in order, with the
        /// cells GetMonitorContentPivoted writes, so a change to one needs the same change in the
        /// other.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            HtmlWriter retValue = new HtmlWriter();

            retValue.Table().Tr();
            // Basic file info.
            retValue.Th("Machine");
            retValue.Th("Create-Timestamp (UTC)");
            retValue.Th("File-Paths");
            retValue.Th("Remote-Direction");
            retValue.Th("Additional-Details");
            // Attempt information.
            retValue.Th("Attempt-Information");
            retValue.Th("Next-Copy");
            retValue.TrEnd();

            return retValue.ToString();
        }

        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            HtmlWriter retValue = new HtmlWriter();

            retValue.Tr();
            // Basic file info.
            retValue.Td(_machineName);
            retValue.Td(DateTimeUtility.GetString(_createTimeUtc));
            // Shows the raw paths, so a null path appears as null rather than as its fallback.
            retValue.Td().Table().TableKeyValueRecord("Local", _filePathLocal).TableKeyValueRecord("Remote", _filePathRemote).TableEnd().TdEnd();
            retValue.Td(_sendToRemote ? RemoteDirectionTo : RemoteDirectionFrom);
            retValue.Td(GetAdditionalDetails());

            // Attempt information.
            if(0 < _attemptCount) {
                // Shows the previous-attempt time even when it is still MinValue, unlike
                // GetMonitorContent.
                retValue.Td().Table().TableKeyValueRecord("Attempts", _attemptCount).TableKeyValueRecord("Previous-Attempt (UTC)", DateTimeUtility.GetString(_previousAttemptTime)).TableEnd().TdEnd();
            } else {
                // The placeholder cell keeps each row at seven columns when there has been no
                // attempt.
                retValue.Td("&nbsp;");
            }

            // Check for a next copy.
            retValue.Td((_nextCopy != null) ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _nextCopy) : "&nbsp;");

            retValue.TrEnd();

            return retValue.ToString();
        }

        /// <summary>
        /// Writes key/value rows rather than one table row. A remote path equal to the local one
        /// shows as "(same)". A null remote path is shown raw, because only the raw fields are
        /// compared.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter retValue = new HtmlWriter();

            retValue.TableKeyValueRecord("Machine", _machineName);
            retValue.TableKeyValueRecord("Create-Timestamp (UTC)", DateTimeUtility.GetString(_createTimeUtc));
            retValue.TableKeyValueRecord("File-Path-Local", _filePathLocal);
            retValue.TableKeyValueRecord("File-Path-Remote", string.Equals(_filePathRemote, _filePathLocal) ? "(same)" : _filePathRemote);
            retValue.TableKeyValueRecord("Remote-Direction", _sendToRemote ? RemoteDirectionTo : RemoteDirectionFrom);
            retValue.TableKeyValueRecord("Additional-Details", GetAdditionalDetails());

            // Attempt information.
            if(0 < _attemptCount) {
                retValue.TableKeyValueRecord("Attempt-Count", _attemptCount);
                // The previous-attempt time is listed only once it has been set.
                if(!_previousAttemptTime.Equals(DateTime.MinValue)) {
                    retValue.TableKeyValueRecord("Previous-Attempt (UTC)", DateTimeUtility.GetString(_previousAttemptTime));
                }
            }

            // Check for a next copy.
            if(_nextCopy != null) {
                // The next copy is rendered by the monitor singleton as its own header, content
                // and footer, so a chain nests one level per link.
                retValue.TableKeyValueRecord("Next-Copy", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _nextCopy));
            }

            return retValue.ToString();
        }

        /// <summary>
        /// Sets Version first because it decides which later fields get random values. Paths and
        /// machine name go through their setters, so the length limits, trimming and lower-casing
        /// apply. The other fields are assigned directly.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            byte version = Version;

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

            // Applies the same version-1 defaults as Read, so a random object holds only what its
            // version can carry.
            _createTimeUtc = _previousAttemptTime;
            _preventBytesInFirstChunk = false;
            _nextCopy = null;
            _useCheckSum = false;
            _useStream = false;

            if(1 < version) {
                _createTimeUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeCreateTimeUtc);
                if(2 < version) {
                    _preventBytesInFirstChunk = RandomizeUtility.RandomBoolean(parameters, RandomizePreventBytesInFirstChunk);
                    if(3 < version) {
                        // Each nested copy is randomized with the same dictionary and draws the
                        // has-next-copy value again, so the chain's length depends on how many
                        // draws in a row come up true.
                        if(RandomizeUtility.RandomBoolean(parameters, RandomizeHasNextCopy)) {
                            _nextCopy = RandomizeUtility.RandomizeObject<FileCopyParameters>(parameters);
                        }
                        if(4 < version) {
                            _useStream = RandomizeUtility.RandomBoolean(parameters, RandomizeUseStream);
                            if(5 < version) {
                                _useCheckSum = RandomizeUtility.RandomBoolean(parameters, RandomizeUseCheckSum);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when there has never been an attempt, or when the previous attempt plus spanSleep
        /// has reached utcNow. With a previous attempt at 10:00:00 and a 30-second sleep, 10:00:29
        /// gives false and 10:00:30 gives true.
        /// </summary>
        public bool IsReady(DateTime utcNow, TimeSpan spanSleep)
        {
            return (0 == _attemptCount) || ((_previousAttemptTime + spanSleep) <= utcNow);
        }

        /// <summary>
        /// A MinValue creation time is never too old. Otherwise the result is true once creation
        /// time plus spanTooOld has been reached: created at 08:00 with a two-hour span, 10:00
        /// gives true. A span that pushes the sum past DateTime.MaxValue makes the addition throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public bool IsTooOld(DateTime utcNow, TimeSpan spanTooOld)
        {
            if(_createTimeUtc.Equals(DateTime.MinValue)) {
                return false;
            }

            // up to ( spanTooOld-Age <= _createTimeUtc ), where Age=(utcNow - _createTimeUtc)
            return _createTimeUtc + spanTooOld <= utcNow;
        }

        /// <summary>
        /// Builds a comma-separated tag list in a fixed order. A start position of 500 with
        /// compression and temp extension gives "pos=500, gzip, tmp". Temp extension is on by
        /// default, so a default object yields at least "tmp".
        /// </summary>
        public string GetAdditionalDetails()
        {
            LinkedList<string> general = new LinkedList<string>();
            if(0 < _filePositionStart) {
                // file position > min
                general.AddLast(string.Format("pos={0}", _filePositionStart));
            }
            if(_useCompression) {
                general.AddLast("gzip");
            }
            if(_useStream) {
                general.AddLast("stream");
            }
            if(_useTempExtension) {
                general.AddLast("tmp");
            }
            if(_preventBytesInFirstChunk) {
                general.AddLast("no_bytes_in_1st_chunk");
            }
            if(_deleteSourceAfterCopyToRemote) {
                general.AddLast("del_src_after_copy");
            }
            if(_useCheckSum) {
                general.AddLast("checksum");
            }

            // Returns null rather than an empty string, so the monitor cell receives null when no
            // option is set.
            if(0 >= general.Count) {
                // Unknown extra info.
                return null;
            }

            return string.Join(", ", general);
        }
    }
}
