/*
 * Describes a command to run on a named machine, records its outcome, and can chain a follow-up
 * request through NextCommand. The commands are an msiexec install, finishing a pending install,
 * stopping, starting or restarting a service, and pruning old log files. Execute turns the command
 * type and parameters into a list of ExecData entries. Each entry's lines are written to a
 * temporary batch file under the root's commands directory, run with a time limit, then deleted,
 * and the exit code is folded into IsSuccess. Write and Read persist the resulting timing,
 * exit-code and exception fields, the monitor methods render them, and Equals compares most of
 * them. Randomize builds test instances that follow the same success/failure split that Write and
 * Read depend on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.FileSystem
{
    /// <summary>
    /// Only CommandType, NextCommand and Parameters carry DataMember, so data-contract
    /// serialization transfers just those three. Timing, outcome and machine name travel only
    /// through the binary Write/Read pair.
    /// </summary>
    [DataContract(Namespace = "mivoria.com")]
    public class ExecCommandRequest : BaseRequest, IBinaryReaderWriter, ICloneable, IEquatable<ExecCommandRequest>, IRandomize
    {
        #region //-- FIELDS

        public const byte CurrentVersionValue = 1;

        public const string ClassName = "ExecCommandRequest";

        /// <summary>
        /// Each key is the class name plus a member name, for example "ExecCommandRequest.Version",
        /// and Randomize looks up these keys in its parameters dictionary. The expired-time key is
        /// spelled ".ExpireTimeUtc" as written.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        public const string RandomizeCommandTypeKey = ClassName + ".CommandType";
        private static readonly RandomizeParameter RandomizeCommandType = new RandomizeParameter(RandomizeCommandTypeKey, 1, 6);

        public const string RandomizeCountParametersKey = ClassName + ".CountParameters";
        private static readonly RandomizeParameter RandomizeCountParameters = new RandomizeParameter(RandomizeCountParametersKey, 1, 5);

        public const string RandomizeCreateTimeUtcKey = ClassName + ".CreateTimeUtc";
        private static readonly RandomizeParameter RandomizeCreateTimeUtc = new RandomizeParameter(RandomizeCreateTimeUtcKey, 100, 200);

        public const string RandomizeEndTimeUtcKey = ClassName + ".EndTimeUtc";
        private static readonly RandomizeParameter RandomizeEndTimeUtc = new RandomizeParameter(RandomizeEndTimeUtcKey, 1, 50);

        public const string RandomizeExceptionMessageKey = ClassName + ".ExceptionMessage";
        private static readonly RandomizeParameter RandomizeExceptionMessage = new EnglishStringRandomizeParameter(RandomizeExceptionMessageKey, RandomizeStringCase.Lower, 8, 16);

        public const string RandomizeExceptionTypeNameKey = ClassName + ".ExceptionTypeName";
        private static readonly RandomizeParameter RandomizeExceptionTypeName = new RandomizeParameter(RandomizeExceptionTypeNameKey, "Argument", "ArgumentNull", "InvalidOperation", "StackOverflow", "OutOfMemory");

        public const string RandomizeExitCodeKey = ClassName + ".ExitCode";
        private static readonly RandomizeParameter RandomizeExitCode = new RandomizeParameter(RandomizeExitCodeKey, 100, 999);

        public const string RandomizeExpiredTimeUtcKey = ClassName + ".ExpireTimeUtc";
        private static readonly RandomizeParameter RandomizeExpiredTimeUtc = new RandomizeParameter(RandomizeExpiredTimeUtcKey, 1, 50);

        public const string RandomizeHasNextCommandKey = ClassName + ".HasNextCommand";
        /// <summary>
        /// The same four-value pattern appears in the IsExpired and IsException flags, while
        /// IsSuccess uses the reverse pattern 1, 1, 1, 0.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasNextCommand = new RandomizeParameter(RandomizeHasNextCommandKey, 0, 0, 0, 1);

        public const string RandomizeIsExceptionKey = ClassName + ".IsException";
        private static readonly RandomizeParameter RandomizeIsException = new RandomizeParameter(RandomizeIsExceptionKey, 0, 0, 0, 1);

        public const string RandomizeIsExpiredKey = ClassName + ".IsExpired";
        private static readonly RandomizeParameter RandomizeIsExpired = new RandomizeParameter(RandomizeIsExpiredKey, 0, 0, 0, 1);

        public const string RandomizeIsSuccessKey = ClassName + ".IsSuccess";
        private static readonly RandomizeParameter RandomizeIsSuccess = new RandomizeParameter(RandomizeIsSuccessKey, 1, 1, 1, 0);

        public const string RandomizeMachineNameKey = ClassName + ".MachineName";
        private static readonly RandomizeParameter RandomizeMachineName = new EnglishStringRandomizeParameter(RandomizeMachineNameKey, RandomizeStringCase.Lower, 8, 16);

        public const string RandomizeParametersKey = ClassName + ".Parameters";
        private static readonly RandomizeParameter RandomizeParameters = new EnglishStringRandomizeParameter(RandomizeParametersKey, RandomizeStringCase.Lower, 4, 12);

        public const string RandomizeStartTimeUtcKey = ClassName + ".StartTimeUtc";
        private static readonly RandomizeParameter RandomizeStartTimeUtc = new RandomizeParameter(RandomizeStartTimeUtcKey, 51, 100);

        /// <summary>
        /// Execute stores UnknownExitCode when any exception escapes a command. RunCommandBatchFile
        /// stores TimeoutExitCode when a batch file outlives its time limit and its return code
        /// counts.
        /// </summary>
        public const int UnknownExitCode = -1;
        public const int TimeoutExitCode = -2;

        private const string SubDirectoryCommands = "commands";
        private const string FileNamePrefix = "command_";
        private const string FileNameSuffix = ".bat";
        /// <summary>
        /// Produces names such as "command_3_&lt;start time&gt;.bat", where 3 is the integer value
        /// of the command type. FileNamePattern matches these names when old files are cleaned up.
        /// </summary>
        private const string FileNameFormat = FileNamePrefix + "{0}_{1}.bat";
        private const string FileNamePattern = FileNamePrefix + "*_*.bat";
        private const string AllowedPrefixCommand = "call";
        /// <summary>
        /// Maps an allowed command prefix to a pair of flags: whether the first such line earns a
        /// post-run sleep, and whether its return code counts toward success. Keys use the default
        /// case-sensitive comparer, so "MsiExec" is not recognized. A two-word key such as "net
        /// stop" can only match through the second lookup in Execute.
        /// </summary>
        private static readonly Dictionary<string, (bool, bool)> DictionaryAllowedCommands = new Dictionary<string, (bool, bool)>()
        {
            { "msiexec", (true, true) },
            { "net stop", (false, true) },
            { "timeout", (false, true) },
            { "taskkill", (false, false) }
        };
        /// <summary>
        /// Rejects characters that could close the quoted service name or chain, redirect or expand
        /// parts of a batch line.
        /// </summary>
        private static readonly char[] UnsafeCommandChars = { '"', '&', '|', '<', '>', '^', '%', '\r', '\n' };
        /// <summary>
        /// Same set as the service-name check but without the double quote, so msiexec arguments
        /// may still contain quoted values.
        /// </summary>
        private static readonly char[] UnsafeArgumentChars = { '&', '|', '<', '>', '^', '%', '\r', '\n' };

        private bool _isSuccess;
        private DateTime _createTimeUtc;
        private DateTime _endTimeUtc;
        private DateTime _expiredTimeUtc;
        private DateTime _startTimeUtc;
        private FileSystemCommandType _commandType;
        private int _exitCode;
        private string _exceptionMessage;
        private string _exceptionTypeName;
        private string _machineName;
        private string[] _parameters;
        private ExecCommandRequest _nextCommand;

        #endregion

        #region //-- PROPERTIES

        [DataMember]
        public FileSystemCommandType CommandType { get => _commandType; set => _commandType = value; }
        /// <summary>
        /// The count is cast to a byte because Write stores it in a single byte. A null array gives
        /// 0, and 256 entries would give 0 as well.
        /// </summary>
        public byte CountParameters => (byte) (_parameters?.Length ?? 0);
        public DateTime CreateTimeUtc { get => _createTimeUtc; set => _createTimeUtc = value; }
        public DateTime EndTimeUtc { get => _endTimeUtc; set => _endTimeUtc = value; }
        public string ExceptionMessage => _exceptionMessage;
        public string ExceptionTypeName => _exceptionTypeName;
        public int ExitCode { get => _exitCode; set => _exitCode = value; }
        public DateTime ExpiredTimeUtc { get => _expiredTimeUtc; set => _expiredTimeUtc = value; }
        /// <summary>
        /// True only when the first parameter equals "FileSystemService", ignoring case. Null or
        /// empty parameters give false. Execute uses this to decide whether the request is handed
        /// to the job before running.
        /// </summary>
        public bool IsFirstParameterFileSystemService => string.Equals(0 < (_parameters?.Length ?? 0) ? _parameters[0] : null, "FileSystemService", StringComparison.OrdinalIgnoreCase);
        public bool IsSuccess => _isSuccess;
        /// <summary>
        /// The value passes through ConfigParameter.SetMember with a limit of 128, options for
        /// letters, digits, underscore or dash and lowercase, and the randomize key for context.
        /// </summary>
        public string MachineName { get => _machineName; set => ConfigParameter.SetMember(ref _machineName, value, 128, ExecCommandRequest.RandomizeMachineNameKey, ConfigParameter.SetMemberOptions.OnlyLettersDigitsUnderscoreOrDash | ConfigParameter.SetMemberOptions.Lowercase); }
        [DataMember]
        public ExecCommandRequest NextCommand { get => _nextCommand; set => _nextCommand = value; }
        [DataMember]
        public string[] Parameters { get => _parameters; set => _parameters = value; }
        /// <summary>
        /// The span is zero when either time is unset or the end is not after the start. For
        /// example, start 10:00:00 and end 10:00:05 give 5 seconds, while an end of 09:59:59 gives
        /// zero.
        /// </summary>
        public TimeSpan Span => _endTimeUtc.Equals(DateTime.MinValue) || _startTimeUtc.Equals(DateTime.MinValue) || _endTimeUtc <= _startTimeUtc ? TimeSpan.Zero : _endTimeUtc - _startTimeUtc;
        public DateTime StartTimeUtc { get => _startTimeUtc; set => _startTimeUtc = value; }
        public override byte CurrentVersion => CurrentVersionValue;

        #endregion

        #region //-- CLASS

        /// <summary>
        /// Holds one batch file's worth of work: the lines to write, an optional time limit that
        /// replaces the job default, an optional sleep after a successful run, and whether its exit
        /// code affects IsSuccess.
        /// </summary>
        public class ExecData
        {
            public string[] Commands { get; set; }
            public int? MaxCommandTimeSecOverride { get; set; }
            public int? PostCommandSleepSec { get; set; }
            public bool UseReturnCode { get; set; }

            /// <summary>
            /// The single-line form wraps the command in a one-element array.
            /// </summary>
            public ExecData(string command, bool useReturnCode, int? maxCommandTimeSecOverride = null, int? postCommandSleepSec = null)
                : this(new string[]{ command }, useReturnCode, maxCommandTimeSecOverride, postCommandSleepSec)
            {
            }

            public ExecData(string[] commands, bool useReturnCode, int? maxCommandTimeSecOverride = null, int? postCommandSleepSec = null)
            {
                this.Commands = commands;
                this.PostCommandSleepSec = postCommandSleepSec;
                this.UseReturnCode = useReturnCode;
                this.MaxCommandTimeSecOverride = maxCommandTimeSecOverride;
            }
        }

        #endregion

        #region //-- CONSTRUCTORS

        public ExecCommandRequest()
            : base()
        {
        }

        /// <summary>
        /// Only the create time is stamped here. Start and end times stay at DateTime.MinValue
        /// until Execute runs, which is why Span and the monitor cells treat MinValue as unset.
        /// </summary>
        public ExecCommandRequest(string machineName, FileSystemCommandType commandType, params string[] parameters)
            : base()
        {
            this.MachineName = machineName;
            this._commandType = commandType;
            this._parameters = parameters;
            this._createTimeUtc = DateTime.UtcNow;
        }

        /// <summary>
        /// The follow-up chain is copied recursively, so every linked request is a new instance.
        /// The parameter array is copied into a fresh array, while the strings themselves are
        /// shared.
        /// </summary>
        public ExecCommandRequest(ExecCommandRequest copyFrom)
            : base(copyFrom)
        {
            this._commandType = copyFrom._commandType;
            this._createTimeUtc = copyFrom._createTimeUtc;
            this._endTimeUtc = copyFrom._endTimeUtc;
            this._exceptionMessage = copyFrom._exceptionMessage;
            this._exceptionTypeName = copyFrom._exceptionTypeName;
            this._expiredTimeUtc = copyFrom._expiredTimeUtc;
            this._exitCode = copyFrom._exitCode;
            this._isSuccess = copyFrom._isSuccess;
            this._machineName = copyFrom._machineName;
            if (copyFrom._nextCommand != null)
                this._nextCommand = new ExecCommandRequest(copyFrom._nextCommand);
            if (copyFrom._parameters != null)
            {
                this._parameters = new string[copyFrom._parameters.Length];
                Array.Copy(copyFrom._parameters, this._parameters, copyFrom._parameters.Length);
            }
            this._startTimeUtc = copyFrom._startTimeUtc;
        }

        #endregion

        #region //-- RANDOMIZE

        /// <summary>
        /// Delegates to RandomizeUtility, passing this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        #region //-- PUBLIC

        /// <summary>
        /// Deletes every batch file matching FileNamePattern in the root's commands directory and
        /// returns at once if that directory does not exist. The number of files DeleteSafe reports
        /// as removed is counted on the logger timer, and errors are logged rather than thrown.
        /// </summary>
        public static void CleanupOldCommandBatchFiles()
        {
            string dirCommands = FileUtility.ConcatenateDirectoryAndFile(FileUtility.RootDirectory, SubDirectoryCommands);
            if (!Directory.Exists(dirCommands)) return;

            var log = LoggerSingleton.Log;
            var loggerTimer = new LoggerTimer(log);
            try
            {
                var files = Directory.GetFiles(dirCommands, FileNamePattern);
                int countFiles = files?.Length ?? 0;
                if (0 < countFiles) for (int i = 0; i < countFiles; i++)
                    if (FileUtility.DeleteSafe(files[i]))
                        loggerTimer.Counter++;
            }
            catch (Exception ex)
            { log?.Exception(ex); }
            loggerTimer.Stop();
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // Produces text such as machine=pc1,cmd=StopService,params="Svc|x". A linked request
            // is appended after " > next_cmd=" through its own ToString, so the whole chain prints
            // on one line.
            sb.AppendFormat(CultureInfo.InvariantCulture, "machine={0},cmd={1},params=\"{2}\"", this._machineName, this._commandType, this._parameters != null ? string.Join("|", this._parameters) : string.Empty);
            if (this._nextCommand != null)
                sb.AppendFormat(CultureInfo.InvariantCulture, " > next_cmd={0}", this._nextCommand);
            return sb.ToString();
        }

        #endregion

        #region //-- ICLONABLE INTERFACE

        /// <summary>
        /// Performs a deep copy of the instance object.
        /// </summary>
        /// <returns>
        /// A copy of the current object.
        /// </returns>
        public object Clone()
        {
            return new ExecCommandRequest(this);
        }

        #endregion

        #region //-- IBINARYREADERWRITER INTERFACE

        /// <summary>
        /// The record layout is the base fields, machine name, success flag, command type byte,
        /// parameter count byte, each parameter, then create, start and end times. The exit code,
        /// expired time, exception type and message follow only when the request failed. The next
        /// command and an end-of-record marker close the record, and Read must consume the fields
        /// in exactly this order.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            BinaryFileUtility.WriteVarString1(writer, this._machineName);
            writer.Write(this._isSuccess);
            writer.Write((byte) this._commandType);
            var countParameters = this.CountParameters;
            writer.Write(countParameters);
            for (byte i = 0; i < countParameters; i++)
                BinaryFileUtility.WriteVarString2(writer, this._parameters[i]);

            BinaryFileUtility.WriteDateTime(writer, this._createTimeUtc);
            BinaryFileUtility.WriteDateTime(writer, this._startTimeUtc);
            BinaryFileUtility.WriteDateTime(writer, this._endTimeUtc);

            // A successful request stores none of the failure fields, which keeps the record
            // short. Read restores their defaults instead of reading them.
            if (!this._isSuccess)
            {
                writer.Write(this._exitCode);
                BinaryFileUtility.WriteDateTime(writer, this._expiredTimeUtc);
                BinaryFileUtility.WriteVarString1(writer, this._exceptionTypeName);
                BinaryFileUtility.WriteVarString2(writer, this._exceptionMessage);
            }

            BinaryFileUtility.WriteObject(writer, this._nextCommand);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }
        
        /// <summary>
        /// The parameter count, the success flag and the nested next command drive the reading,
        /// mirroring Write. A stored count of 0 reads back as a null array, so an empty array does
        /// not survive a round trip as empty.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            BinaryFileUtility.ReadVarString1(reader, ref this._machineName);
            this._isSuccess = reader.ReadBoolean();
            this._commandType = (FileSystemCommandType) reader.ReadByte();
            byte countParameters = reader.ReadByte();
            if (0 < countParameters)
            {
                this._parameters = new string[countParameters];
                string parameter = null;
                for (byte i = 0; i < countParameters; i++)
                {
                    BinaryFileUtility.ReadVarString2(reader, ref parameter);
                    this._parameters[i] = parameter;
                }
            }
            else this._parameters = null;

            BinaryFileUtility.ReadDateTime(reader, ref this._createTimeUtc);
            BinaryFileUtility.ReadDateTime(reader, ref this._startTimeUtc);
            BinaryFileUtility.ReadDateTime(reader, ref this._endTimeUtc);

            if (!this._isSuccess)
            {
                this._exitCode = reader.ReadInt32();
                BinaryFileUtility.ReadDateTime(reader, ref this._expiredTimeUtc);
                BinaryFileUtility.ReadVarString1(reader, ref this._exceptionTypeName);
                BinaryFileUtility.ReadVarString2(reader, ref this._exceptionMessage);
            }
            else
            {
                // These reset values match what Randomize and Execute leave on a successful
                // request, so a written and re-read request still compares equal.
                this._exitCode = 0;
                this._expiredTimeUtc = DateTime.MinValue;
                this._exceptionTypeName = null;
                this._exceptionMessage = null;
            }

            BinaryFileUtility.ReadObject(reader, ref this._nextCommand, false);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion

        #region //-- IMONITOR INTERFACE

        /// <summary>
        /// Produces the table opening and the header row whose columns GetMonitorContent fills in
        /// the same order.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var html = new HtmlWriter();
            html.Table()
                .Tr()
                .Th("Create-Time (UTC)")
                .Th("Start-Time (UTC)")
                .Th("Span")
                .Th("Success?")
                .Th("Exit-Code")
                .Th("Exception-Info")
                .Th("Expired-Time (UTC)")
                .Th("Command")
                .Th("Parameters")
                .Th("Next-Command")
                .TrEnd();
            return html.ToString();
        }

        /// <summary>
        /// Unset times, zero exit codes and missing exception data render as &amp;nbsp;. The
        /// success cell stays blank until an end time exists, because a request without one has not
        /// finished. A next command is rendered as a nested table through MonitorQuerySingleton.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var html = new HtmlWriter();
            var span = this.Span;
            html.Tr()
                .Td(this._createTimeUtc.GetString().Nobr())
                .Td(this._startTimeUtc.Equals(DateTime.MinValue) ? "&nbsp;" : this._startTimeUtc.GetString().Nobr())
                .Td(span.Equals(TimeSpan.Zero) ? "&nbsp;" : span.GetString().Nobr())
                .Td(this._endTimeUtc.Equals(DateTime.MinValue) ? "&nbsp;" : this._isSuccess ? "Y" : "N", "center")
                .Td(this._exitCode != 0 ? this._exitCode.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
                .Td(!string.IsNullOrEmpty(this._exceptionTypeName) ? string.Format(CultureInfo.InvariantCulture, "{0} - {1}", this._exceptionTypeName, this._exceptionMessage).Nobr() : "&nbsp;")
                .Td(this._expiredTimeUtc.Equals(DateTime.MinValue) ? "&nbsp;" : this._expiredTimeUtc.GetString().Nobr())
                .Td(this._commandType);

            byte countParameters = this.CountParameters;
            if (0 < countParameters)
            {
                html.Td();
                for (byte i = 0; i < countParameters; i++)
                {
                    if (0 < i) html.Br();
                    // Parameters are numbered from 1 and quoted, one per line, for example 1:
                    // "Svc".
                    html.AppendFormat("<nobr>{0}: \"{1}\"</nobr>", i + 1, this._parameters[i]);
                }
                html.TdEnd();
            }
            else html.Td("&nbsp;");
            html.Td(this._nextCommand != null ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, this._nextCommand) : "&nbsp;")
                .TrEnd();
            return html.ToString();
        }

        #endregion

        #region //-- IEQUATABLE<ARGS> INTERFACE

        /// <summary>
        /// Compares the base fields, flags, exit code, machine name, all four times, parameter
        /// count and the next-command chain. Only then are the parameters compared one by one with
        /// case-sensitive string equality. The exception message and type name are not part of the
        /// comparison.
        /// </summary>
        public bool Equals(ExecCommandRequest other)
        {
            bool result = base.Equals(other)
                && this._isSuccess.Equals(other._isSuccess)
                && this._commandType.Equals(other._commandType)
                && this._exitCode.Equals(other._exitCode)
                && string.Equals(this._machineName, other._machineName)
                && this._createTimeUtc.Equals(other._createTimeUtc)
                && this._startTimeUtc.Equals(other._startTimeUtc)
                && this._endTimeUtc.Equals(other._endTimeUtc)
                && this._expiredTimeUtc.Equals(other._expiredTimeUtc)
                && this.CountParameters.Equals(other.CountParameters)
                && ObjectUtility.Equals(this._nextCommand, other._nextCommand);
            byte countParameters = this.CountParameters;
            if (result && 0 < countParameters)
                for (byte i = 0; i < countParameters; i++)
                {
                    result = this._parameters[i].Equals(other._parameters[i]);
                    if (!result) break;
                }
            return result;
        }

        #endregion

        #region //-- IRANDOMIZE INTERFACE

        /// <summary>
        /// Clears every outcome field and rebuilds the request from the parameters dictionary. A
        /// next command is randomized recursively only when the HasNextCommand draw is true. A
        /// failed request receives exactly one kind of failure detail: an expired time, an
        /// exception, or a nonzero exit code, checked in that order.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            this.Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            this._isSuccess = RandomizeUtility.RandomBoolean(parameters, RandomizeIsSuccess);
            this._commandType = (FileSystemCommandType) RandomizeUtility.RandomByte(parameters, RandomizeCommandType);
            this.MachineName = RandomizeUtility.RandomString(parameters, RandomizeMachineName);
            this._createTimeUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeCreateTimeUtc);
            this._startTimeUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeStartTimeUtc);
            this._endTimeUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeEndTimeUtc);
            this._exceptionMessage = null;
            this._exceptionTypeName = null;
            this._exitCode = 0;
            this._expiredTimeUtc = DateTime.MinValue;
            this._nextCommand = null;
            this._parameters = null;

            byte countParameters = RandomizeUtility.RandomByte(parameters, RandomizeCountParameters);
            if (0 < countParameters)
            {
                this._parameters = new string[countParameters];
                for (byte i = 0; i < countParameters; i++)
                    this._parameters[i] = RandomizeUtility.RandomString(parameters, RandomizeParameters);
            }

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasNextCommand))
                this._nextCommand = RandomizeUtility.RandomizeObject<ExecCommandRequest>(parameters);

            if (!this._isSuccess)
            {
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeIsExpired))
                {
                    this._expiredTimeUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeExpiredTimeUtc);
                    return;
                }

                if (RandomizeUtility.RandomBoolean(parameters, RandomizeIsException))
                {
                    this._exceptionMessage = RandomizeUtility.RandomString(parameters, RandomizeExceptionMessage);
                    // The type name gains an "Exception" suffix, so "ArgumentNull" becomes
                    // "ArgumentNullException".
                    this._exceptionTypeName = RandomizeUtility.RandomString(parameters, RandomizeExceptionTypeName) + "Exception";
                    return;
                }

                this._exitCode = RandomizeUtility.RandomInt(parameters, RandomizeExitCode);
            }
        }

        #endregion

        #region //-- METHODS

        /// <summary>
        /// Returns true only for the six listed command types, and only when at least one parameter
        /// is present. Every other command type is invalid whatever its parameters.
        /// </summary>
        public bool IsValid()
        {
            var countParameters = this.CountParameters;
            switch (this._commandType)
            {
                case FileSystemCommandType.MsiExec:
                case FileSystemCommandType.FinishPendingMsi:
                case FileSystemCommandType.StopService:
                case FileSystemCommandType.StartService:
                case FileSystemCommandType.RestartService:
                case FileSystemCommandType.CleanupOldLogFiles:
                    return 0 < countParameters;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The comparison is inclusive. A request created at 12:00 with a one-hour limit is too old
        /// at 13:00 exactly. A request with no create time is never too old.
        /// </summary>
        public bool IsTooOld(DateTime utcNow, TimeSpan spanTooOld)
        {
            return !this._createTimeUtc.Equals(DateTime.MinValue) && (this._createTimeUtc + spanTooOld <= utcNow);
        }

        /// <summary>
        /// Resets the outcome, builds the ExecData list for the command type, optionally registers
        /// the request with the job, then runs each entry in order. Any exception marks the request
        /// failed with UnknownExitCode and its message and type name. The end time is stamped
        /// whether or not an exception occurred.
        /// </summary>
        public void Execute(ExecCommandJob commandJob = null)
        {
            bool pendingAdd = false;
            bool isFirstParameterFileSystemService = this.IsFirstParameterFileSystemService;
            var listExecData = new List<ExecData>();

            this._startTimeUtc = DateTime.UtcNow;
            this._isSuccess = true;
            this._exceptionMessage = null;
            this._exceptionTypeName = null;
            this._exitCode = 0;
            try
            {
                string fullDirectoryName;

                switch (this._commandType)
                {
                    case FileSystemCommandType.MsiExec:
                    // Unrecognized command types fall through to the msiexec branch, so they run
                    // msiexec with the parameters as arguments.
                    default:
                        pendingAdd = isFirstParameterFileSystemService;
                        // For example, parameters ["/i", "a.msi"] produce "msiexec /i a.msi
                        // /quiet".
                        listExecData.Add(new ExecData($"msiexec {this.GetMsiExecArguments()} /quiet", true));
                        break;
                    case FileSystemCommandType.FinishPendingMsi:
                        // The first parameter is normalized to an install\versions directory. A
                        // path already ending in install\versions is used as is, one ending in
                        // install gains \versions, and any other path gains \install\versions.
                        fullDirectoryName = FileUtility.RemoveTrailingSlashes(this._parameters[0]);
                        if (Directory.Exists(fullDirectoryName))
                        {
                            if (!fullDirectoryName.EndsWith(@"install\versions", StringComparison.OrdinalIgnoreCase))
                            {
                                if (!fullDirectoryName.EndsWith("install", StringComparison.OrdinalIgnoreCase))
                                    fullDirectoryName += @"\install\versions";
                                else fullDirectoryName += @"\versions";
                            }

                            if (Directory.Exists(fullDirectoryName))
                            {
                                // Only the pending_install_*.bat file with the latest last-write
                                // time is used. Files with equal times keep the first one found.
                                var infoFiles = new DirectoryInfo(fullDirectoryName).GetFiles("pending_install_*.bat");
                                DateTime maxLastWriteTimeUtc = DateTime.MinValue;
                                FileInfo fileInfoCommand = null;
                                foreach(var fileInfo in infoFiles)
                                    if (fileInfo.LastWriteTimeUtc > maxLastWriteTimeUtc)
                                    {
                                        maxLastWriteTimeUtc = fileInfo.LastWriteTimeUtc;
                                        fileInfoCommand = fileInfo;
                                    }

                                if (fileInfoCommand != null)
                                {
                                    string[] msiCommands = File.ReadAllLines(fileInfoCommand.FullName);
                                    bool afterFirstPrefixN = false;
                                    for (int i = 0; i < msiCommands.Length; i++)
                                    {
                                        string msiCommand = msiCommands[i].Trim();
                                        // Each trimmed line is split on single spaces, and lines
                                        // with one word are skipped. A leading "call" is stepped
                                        // over, so "call msiexec /i a.msi" looks up "msiexec", and
                                        // "call msiexec" alone is skipped. When the first word is
                                        // not a key, the first two words are tried, so "net stop
                                        // Svc" matches "net stop" while "echo hi" is skipped.
                                        string[] parts = msiCommand.Split(' ');
                                        if (1 < parts.Length)
                                        {
                                            int iParts = 0;
                                            string commandPrefix = parts[iParts++];
                                            if (commandPrefix.Equals(AllowedPrefixCommand))
                                            {
                                                commandPrefix = parts[iParts++];
                                                if (parts.Length <= iParts)
                                                    continue;
                                            }
                                            if (!DictionaryAllowedCommands.TryGetValue(commandPrefix, out (bool firstPrefixNslookup, bool doReturnCode) returnTuple))
                                            {
                                                bool found = false;
                                                if (1 < parts.Length)
                                                    found = DictionaryAllowedCommands.TryGetValue(commandPrefix + " " + parts[iParts++], out returnTuple);

                                                if (!found)
                                                    continue;
                                            }

                                            // Only the first msiexec line receives the
                                            // intra-install sleep, and not even that line when it
                                            // is the file's last line. Later msiexec lines run
                                            // without a pause.
                                            if (returnTuple.firstPrefixNslookup)
                                                if (!afterFirstPrefixN)
                                                {
                                                    afterFirstPrefixN = true;

                                                    // no intra sleep after the last line
                                                    if (i >= msiCommands.Length - 1) returnTuple.firstPrefixNslookup = false;
                                                }
                                                else returnTuple.firstPrefixNslookup = false;

                                            // The whole trimmed line, including any "call",
                                            // becomes its own batch file.
                                            listExecData.Add(new ExecData(msiCommand, returnTuple.doReturnCode, null, returnTuple.firstPrefixNslookup ? ExecCommandJob.IntraPendingInstallMsiSleepSec : (int?) null));
                                        }
                                    }
                                    // A pending file with no allowed lines fails the request
                                    // rather than succeeding with nothing run.
                                    if (listExecData.Count <= 0)
                                        throw new ArgumentException("No allowed commands were found in the pending-install file.");
                                }
                                else throw new ArgumentException("No pending-install files were detected.");
                            }
                            else throw new ArgumentException("The directory doesn't exist.");
                        }
                        else throw new ArgumentException("The directory doesn't exist.");
                        break;
                    case FileSystemCommandType.CleanupOldLogFiles:
                        fullDirectoryName = FileUtility.RemoveTrailingSlashes(this._parameters[0]);
                        if (Directory.Exists(fullDirectoryName))
                        {
                            // The keep period defaults to 10 days. A second parameter replaces it
                            // only when it parses as an integer greater than 1, so "1", "0" or
                            // "abc" keep the default.
                            int maxKeepDays = 10;
                            if (1 < this._parameters.Length && int.TryParse(this._parameters[1], out int paramMaxKeepDays) && 1 < paramMaxKeepDays)
                                maxKeepDays = paramMaxKeepDays;
                            var fileInfos = new DirectoryInfo(fullDirectoryName).GetFiles("*.log");
                            // The cutoff is measured from midnight of the start date. For example,
                            // a start of 15 March with 10 days deletes .log files created before 5
                            // March, going by creation time rather than write time.
                            var startDate = _startTimeUtc.Date.AddDays(-maxKeepDays);
                            foreach(var fileInfo in fileInfos)
                                if (fileInfo.CreationTimeUtc < startDate)
                                    FileUtility.DeleteSafe(fileInfo.FullName);
                        }
                        else throw new ArgumentException("The directory doesn't exist.");
                        break;
                    case FileSystemCommandType.RestartService:
                        // When the service is FileSystemService, the stop batch also contains the
                        // start command and its return code counts. No separate start batch is
                        // added in that case.
                        pendingAdd = isFirstParameterFileSystemService;
                        this.AddCommandsToStopService(listExecData, pendingAdd);
                        if (!pendingAdd)
                            this.AddCommandsToStartService(listExecData);
                        break;
                    case FileSystemCommandType.StartService:
                        // A plain start sleeps for the minimum command time after success. A start
                        // added by RestartService gets no sleep.
                        this.AddCommandsToStartService(listExecData, ExecCommandJob.ParameterMaxCommandTimeSecLimits.MinInt);
                        break;
                    case FileSystemCommandType.StopService:
                        pendingAdd = isFirstParameterFileSystemService;
                        this.AddCommandsToStopService(listExecData);
                        break;
                }

                // Registration with the job happens before any batch file runs, and only when a
                // job was passed in.
                if (pendingAdd && commandJob != null)
                    commandJob.Add(this, true);
                
                // Entries run one after another. Only those with UseReturnCode can clear
                // IsSuccess. Because each run resets the exit code, the final ExitCode comes from
                // the last entry.
                for (int i = 0; i < listExecData.Count; i++)
                {
                    var execData = listExecData[i];
                    bool success = this.RunCommandBatchFile(execData);
                    
                    if (execData.UseReturnCode)
                        this._isSuccess &= success;
                }
            }
            catch (Exception ex)
            {
                this._isSuccess = false;
                this._exitCode = UnknownExitCode;
                this._exceptionMessage = ex.Message;
                this._exceptionTypeName = ex.GetType().Name;
            }
            this._endTimeUtc = DateTime.UtcNow;
        }

        #endregion

        #region //-- PRIVATE

        /// <summary>
        /// When no root directory is configured, the system drive root plus "test" is used. The
        /// file name depends only on the command type and start time, so every batch of one Execute
        /// call gets the same name. FileMode.Create overwrites any earlier copy, which
        /// RunCommandBatchFile has already deleted by then.
        /// </summary>
        private string CreateCommandsBatchFile(string[] commands)
        {
            string dirCommands = FileUtility.ConcatenateDirectoryAndFile(FileUtility.RootDirectory ?? Path.GetPathRoot(Environment.SystemDirectory) + "test", SubDirectoryCommands);
            if (!Directory.Exists(dirCommands)) Directory.CreateDirectory(dirCommands);

            string fullFileName = FileUtility.ConcatenateDirectoryAndFile(dirCommands, string.Format(CultureInfo.InvariantCulture, FileNameFormat, (int) this._commandType, this._startTimeUtc.GetString(DateTimeUtility.Format.UltraReeeza)));
            using (var fileStream = new FileStream(fullFileName, FileMode.Create))
            using (var sw = new StreamWriter(fileStream))
            {
                foreach (var command in commands)
                    sw.WriteLine(command);
            }
            return fullFileName;

        }
        
        /// <summary>
        /// Runs one ExecData as a batch file and waits for it, up to the override time or the job
        /// default, given in seconds and converted to milliseconds. Standard output is read
        /// asynchronously, and with no handler attached it is discarded. On timeout the process is
        /// killed. The exit code, or TimeoutExitCode, is recorded only when UseReturnCode is set,
        /// so entries that ignore it always report success.
        /// </summary>
        private bool RunCommandBatchFile(ExecData execData)
        {
            int maxCommandTimeSec = execData.MaxCommandTimeSecOverride ?? ExecCommandJob.MaxCommandTimeSec;
            int postCommandSleepSec = execData.PostCommandSleepSec ?? 0;

            string fullBatchFileName = CreateCommandsBatchFile(execData.Commands);
            var startInfo = new ProcessStartInfo(fullBatchFileName)
            {
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                UseShellExecute = false                
            };
            
            _exitCode = 0;
            using (var process = new Process())
            {
                process.StartInfo = startInfo;
                process.Start();
                process.BeginOutputReadLine();
                if (process.WaitForExit(maxCommandTimeSec * 1000))
                {
                    if (execData.UseReturnCode)
                        this._exitCode = process.ExitCode;
                }
                else
                {
                    process.ForceKill();
                    if (execData.UseReturnCode)
                        this._exitCode = TimeoutExitCode;
                }
            }
            // The batch file is deleted after the process ends, before any post-command sleep.
            FileUtility.DeleteSafe(fullBatchFileName);

            bool success = this._exitCode == 0;
            // The sleep runs only after success. For example, a sleep of 5 seconds blocks this
            // thread for 5000 ms.
            if (success && 0 < postCommandSleepSec)
                Thread.Sleep(postCommandSleepSec * 1000);

            return success;
        }

        /// <summary>
        /// Only the first parameter is checked and returned. A bad character fails the whole
        /// request through Execute's catch block.
        /// </summary>
        private string GetServiceName()
        {
            string serviceName = this._parameters[0];
            if (serviceName != null && serviceName.IndexOfAny(UnsafeCommandChars) >= 0)
                throw new ArgumentException("The service name contains invalid characters.");
            return serviceName;
        }

        /// <summary>
        /// Every non-null parameter is checked before the parameters are joined with single spaces.
        /// </summary>
        private string GetMsiExecArguments()
        {
            if (this._parameters != null)
                foreach (var parameter in this._parameters)
                    if (parameter != null && parameter.IndexOfAny(UnsafeArgumentChars) >= 0)
                        throw new ArgumentException("The msiexec parameters contain invalid characters.");
            return string.Join(" ", this._parameters);
        }

        private void AddCommandsToStartService(List<ExecData> listExecData, int? postCommandSleepSec = null)
        {
            // The service name is wrapped in double quotes, for example sc start "Svc".
            listExecData.Add(new ExecData("sc start \"" + this.GetServiceName() + "\"", true, null, postCommandSleepSec));
        }

        /// <summary>
        /// One batch file issues sc stop, waits RestartServiceSleepSec seconds, force-kills any
        /// process still hosting the service, and, when treated as a restart, starts the service
        /// again. The batch time limit is the wait plus the minimum command time. The exit code
        /// counts only in the restart form, where the batch's result comes from its final command.
        /// </summary>
        private void AddCommandsToStopService(List<ExecData> listExecData, bool treatAsRestart = false)
        {
            string serviceName = this.GetServiceName();
            var commands = new List<string>(4);
            commands.Add($"sc stop \"{serviceName}\"");
            commands.Add($"timeout /t {ExecCommandJob.RestartServiceSleepSec} /nobreak");
            commands.Add($"taskkill /F /FI \"SERVICES eq {serviceName}\"");
            if (treatAsRestart)
                commands.Add($"sc start \"{serviceName}\"");
            listExecData.Add(new ExecData(commands.ToArray(), treatAsRestart, ExecCommandJob.RestartServiceSleepSec + ExecCommandJob.ParameterMaxCommandTimeSecLimits.MinInt));
        }
        #endregion
    }
}
