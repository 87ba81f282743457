using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Install;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Net;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MivoRia.Common.Core.Log
	{
	/// <summary>
	/// This class provides a way to log messages to the event-log and/or a file.
	/// The event log provides options into determining if an entry is logged when
	/// debugging, or error, or informational, or a warning. Since <see cref="Debug(string, object[])"/> messages are only
	/// logged when in debug mode, this class also allows you to bypass this
	/// requirement, and log the message every time by using one of the Log
	/// methods that allows you to specify the log choice. This works the same
	/// for <see cref="Error(string, object[])"/>, <see cref="Info(string, object[])"/>,
	/// and <see cref="Warn(string, object[])"/>.
	/// </summary>
	public class Logger : IDisposable, ILogger
		{
		#region Private declarations

		/// <summary>
		/// A Win32Exception whose message starts with this text is treated as fatal by
		/// IsFatalException.
		/// </summary>
		public const string InternalErrorExceptionPrefix = "MIVORIA INTERNAL ERROR";
		const string LogNameApplication = "Application";
		/// <summary>
		/// Every prefix is eight characters wide, so message text lines up in the file.
		/// </summary>
		const string PrefixDebug = "DEBUG:  ";
		const string PrefixError = "ERROR:  ";
		const string PrefixFatal = "FATAL:  ";
		const string PrefixInfo = "INFO:   ";
		const string PrefixWarn = "WARN:   ";

		/// <summary>
		/// By default every level writes to the file with a timestamp and a level prefix.
		/// </summary>
		const LoggerOptions DefaultOptions = LoggerOptions.TimestampPrefix | LoggerOptions.File | LoggerOptions.Prefix;

		/// <summary>
		/// These statics are shared by every Logger in the process.
		/// </summary>
		private static bool _hasIssuedRestartFromFatalException;
		private static int _countFatalExceptions;
		private static long _spanLock;

		/// <summary>
		/// Separators that split a message into e-mail subject text and id text; see Log.
		/// </summary>
		private static readonly char[] EmailSplitSubject = { '\n', '(', '-' };

		/// <summary>
		/// Resolved once, when the type is first used. If neither id is found the lookup throws,
		/// and the Logger type fails to initialize.
		/// </summary>
		private static TimeZoneInfo EstTimeZoneInfo = FindEasternTimeZone();

		private static TimeZoneInfo FindEasternTimeZone()
			{
			try
				{
				return TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
				}
			catch(TimeZoneNotFoundException)
				{
				return TimeZoneInfo.FindSystemTimeZoneById("America/New_York");
				}
			}
		private const string EasternTZ = "EST";
		private static string DaylightEstAcronym = EstTimeZoneInfo.DaylightName.Acronymize();
		private static string StandardEstAcronym = EstTimeZoneInfo.StandardName.Acronymize();

		private bool _allowDebug;
		private object _lockEmail = new object();
		private object _lockFatalException = new object();
		private object _lockLog = new object();
		private bool _isDisposed;
		private LoggerOptions _optionsDebug = DefaultOptions;
		/// <summary>
		/// Error and Fatal also send e-mail by default.
		/// </summary>
		private LoggerOptions _optionsError = DefaultOptions | LoggerOptions.Email;
		private LoggerOptions _optionsFatal = DefaultOptions | LoggerOptions.Email;
		private LoggerOptions _optionsInfo = DefaultOptions;
		private LoggerOptions _optionsWarn = DefaultOptions;
		private byte _inLogCount;
		private int _countEventLogEntryWrittenHandler;
		private StringBuilder _logMsg = new StringBuilder(4096);
		private LoggerLevel _maxLoggingLevel = LoggerLevel.Debug;
		private DateTimeUtility.Format _timestampFormat = DateTimeUtility.Format.MMDDYYYYHHMISSTZ;

		private EmailUtility _emailUtil;
		private EventLog _eventLog;
		private LogFile<BaseFileHeader, LoggerData> _logFile;

		private BackgroundDispatcher _dispatcher;
		private string _name;

		#endregion Private declarations

		#region Public properties

		/// <summary>
		/// Count of fatal exceptions.
		/// </summary>
		public static int FatalExceptionsCounter { get => Interlocked.Add(ref _countFatalExceptions, 0); }

		/// <summary>
		/// Event is raised when <see cref="Logger"/> has completed logging a message. Settings can be
		/// changed when accessing this event.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix", Justification = "This is part of the API.")]
		public event EventHandler<LoggerEventArgs> OnLogging;

		/// <summary>
		/// String version of lock timing.
		/// </summary>
		public static string LockTimerSpanString
			{
			get
				{
				// The value is the summed lock wait of all loggers, in ticks, formatted with
				// TimeSpanUtility.Format.HHMISSMSC.
				long n = 0;
				Interlocked.Exchange(ref n, _spanLock);
				return new TimeSpan(n).GetString(TimeSpanUtility.Format.HHMISSMSC);
				}
			}

		/// <summary>
		/// Settable property describing whether debug messages should be entered in log.
		/// </summary>
		public bool AllowDebug { get => _allowDebug; set => _allowDebug = value; }

		/// <summary>
		/// A thread-safe <see cref="EmailUtility"/> instance, that can be used to
		/// change email settings.
		/// </summary>
		public EmailUtility Email { get { lock(_lockEmail) { return _emailUtil; } } }

		/// <summary>
		/// The log file interval. Note that this can be changed at any
		/// time after the log has been initialized. Also, if the interval is None
		/// then file logging is disabled, but previously initialized log files are
		/// left open.
		/// </summary>
		public LogFile.LogInterval LogFileInterval { get => _logFile.Interval; set => _logFile.Interval = value; }

		/// <summary>
		/// The log file class instance. Settings can be changed when
		/// accessing this property.
		/// </summary>
		public LogFile LogFileObject { get => _logFile; }

		/// <summary>
		/// Timestamp format to use when building log messages.
		/// </summary>
		public DateTimeUtility.Format LogTimestampFormat { get => _timestampFormat; set => _timestampFormat = value; }

		/// <summary>
		/// Name provided to Logger upon instantiation.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings", Justification = "This returns the name exactly as provided by caller.")]
		public string Name { get => _name; }

		/// <summary>
		/// Debug messages options controlling where messages get logged to.
		/// </summary>
		public LoggerOptions OptionsDebug
			{
			get => _optionsDebug;

			set
				{
				_optionsDebug = value;
				InitializeEventLog();
				}
			}

		/// <summary>
		/// Error messages options controlling where messages get logged to.
		/// </summary>
		public LoggerOptions OptionsError
			{
			get => _optionsError;

			set
				{
				_optionsError = value;
				InitializeEventLog();
				}
			}

		/// <summary>
		/// Fatal messages options controlling where messages get logged to.
		/// </summary>
		public LoggerOptions OptionsFatal
			{
			get => _optionsFatal;

			set
				{
				_optionsFatal = value;
				InitializeEventLog();
				}
			}

		/// <summary>
		/// Information messages options controlling where messages get logged to.
		/// </summary>
		public LoggerOptions OptionsInfo
			{
			get => _optionsInfo;

			set
				{
				_optionsInfo = value;
				InitializeEventLog();
				}
			}

		/// <summary>
		/// Warning messages options controlling where messages get logged to.
		/// </summary>
		public LoggerOptions OptionsWarn
			{
			get => _optionsWarn;

			set
				{
				_optionsWarn = value;
				InitializeEventLog();
				}
			}
		#endregion

		#region Constructors

		/// <summary>
		/// Logger class constructor that will use the <see cref="Environment.CommandLine"/> as a basis for
		/// the Event Log "SourceName," in addition to the <see cref="LogFile"/> name, used when logging.
		/// </summary>
		public Logger() : this(null, false, 0, 0, FileUtility.DirectoryLog) { }

		/// <summary>
		/// Logger class constructor that uses the specified source. This source will also be used for the <see cref="LogFile"/> name.
		/// </summary>
		/// <param name="name"></param>
		public Logger(string name) : this(name, false, 0, 0, FileUtility.DirectoryLog) { }

		/// <summary>
		/// Logger class constructor that uses the specified source. This source will also be used for the <see cref="LogFile"/> name.
		/// </summary>
		/// <param name="name">Name of <see cref="Logger"/> instance.</param>
		/// <param name="useApplicationLog">Flag indicating if the generic "Application" EventLog should be used.</param>
		public Logger(string name, bool useApplicationLog) : this(name, useApplicationLog, 0, 0, FileUtility.DirectoryLog) { }

		/// <summary>
		/// Logger class constructor that uses the specified source. This source will also be used for the <see cref="LogFile"/> name.
		/// </summary>
		/// <param name="name">Name of <see cref="Logger"/> instance.</param>
		/// <param name="removeAll">Flags that determine which log(s) are disabled.</param>
		/// <param name="applyAll">Flags that determine which log(s) are enabled.</param>
		public Logger(string name, LoggerOptions removeAll, LoggerOptions applyAll) : this(name, false, removeAll, applyAll, FileUtility.DirectoryLog) { }

		/// <summary>
		/// Logger class constructor that uses the default source as a basis for logging to the Event Log,
		/// in addition to the <see cref="LogFile"/> name. The source is determined by the default constructor logic.
		/// </summary>
		/// <remarks>See the default constructor logic for more information.</remarks>
		/// <param name="removeAll">Flags that determine which log(s) are disabled.</param>
		/// <param name="applyAll">Flags that determine which log(s) are enabled.</param>
		public Logger(LoggerOptions removeAll, LoggerOptions applyAll) : this(null, false, removeAll, applyAll, FileUtility.DirectoryLog) { }

		/// <summary>
		/// Logger class constructor that uses the specified source as a basis for logging to the Event Log,
		/// in addition to the <see cref="LogFile"/> name.
		/// </summary>
		/// <param name="name">Name of <see cref="Logger"/> instance.</param>
		/// <param name="useApplicationLog">Flag indicating if the generic "Application" EventLog should be used.</param>
		/// <param name="removeAll">Flags that determine which log(s) are disabled.</param>
		/// <param name="applyAll">Flags that determine which log(s) are enabled.</param>
		public Logger(string name, bool useApplicationLog, LoggerOptions removeAll, LoggerOptions applyAll) : this(name, useApplicationLog, removeAll, applyAll, FileUtility.DirectoryLog) { }

		/// <summary>
		/// Logger class constructor that uses the specified source. This source will also be used for the <see cref="LogFile"/> name.
		/// </summary>
		/// <param name="name">Name of <see cref="Logger"/> instance.</param>
		/// <param name="logFileDirectory">Directory to place log files in use *outside* the <see cref="MivoRia.Common.Core.IO.FileUtility.DirectoryBase"/>.</param>
		/// <param name="removeAll">Flags that determine which log(s) are disabled.</param>
		/// <param name="applyAll">Flags that determine which log(s) are enabled.</param>
		public Logger(string name, string logFileDirectory, LoggerOptions removeAll, LoggerOptions applyAll) : this(name, false, removeAll, applyAll, logFileDirectory) { }

		/// <summary>
		/// Logger class constructor that uses the specified parameters.
		/// </summary>
		/// <param name="name">Name of <see cref="Logger"/> instance.</param>
		/// <param name="logFileDirectory">Directory to place log files in use *outside* the <see cref="MivoRia.Common.Core.IO.FileUtility.DirectoryBase"/>.</param>
		/// <param name="removeAll">Flags that determine which log(s) are disabled.</param>
		/// <param name="applyAll">Flags that determine which log(s) are enabled.</param>
		/// <param name="useApplicationLog">Flag indicating if the generic "Application" EventLog should be used.</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Used for backwards compatibility where possible.")]
		public Logger(string name, bool useApplicationLog, LoggerOptions removeAll, LoggerOptions applyAll, string logFileDirectory)
			{
			LoggerParameters p = new LoggerParameters(name, useApplicationLog, removeAll, applyAll, logFileDirectory);
			Init(p);
			}

		/// <summary>
		/// Logger class constructor that uses the specified parameters.
		/// </summary>
		/// <param name="parameters">Instance of <see cref="LoggerParameters"/> class to configure logging.</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Used for backwards compatibility where possible.")]
		public Logger(LoggerParameters parameters)
			{
			// Unlike the other constructors, this one rejects null parameters up front.
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));
			Init(parameters);
			}

		/// <summary>
		/// Destructor that forces dispose.
		/// </summary>
		~Logger()
			{
			Dispose(false);
			}

		#endregion Constructors

		#region Static methods

		/// <summary>
		/// Return a string of the UTC time, plus local time and zone.
		/// </summary>
		/// <param name="utcTime"></param>
		/// <returns></returns>
		public static string GetUtcPlusLocalTimestampString(DateTime utcTime)
			{
			// Expects a UTC time; Log passes DateTime.UtcNow.
			DateTime estTime = TimeZoneInfo.ConvertTime(utcTime, TimeZoneInfo.Utc, EstTimeZoneInfo);
			// Daylight or standard is judged on the converted Eastern time, so the acronym matches
			// the local time shown.
			string s = EstTimeZoneInfo.IsDaylightSavingTime(estTime) ? DaylightEstAcronym : StandardEstAcronym;
			// The result is the UTC time followed by the Eastern time and acronym in parentheses.
			string localizedTzString = $"{utcTime.GetString(DateTimeUtility.Format.MMDDYYYYHHMISSTZ)} ({estTime.GetString(DateTimeUtility.Format.MMDDYYYYHHMISS)} {s})";
			return localizedTzString;
			}

		public static void IncrementFatalExceptionsCounter() => Interlocked.Increment(ref _countFatalExceptions);

		/// <summary>
		/// Determine if exception is fatal using the specified parameter.
		/// </summary>
		/// <param name="ex">Exception to analyze.</param>
		/// <returns></returns>
		public static bool IsFatalException(Exception ex, int recursionCounter = 0)
			{
			bool check = false;
			string exMsg = ex.Message;

			// The fatal cases are out of memory, SEH and access-violation faults, and access
			// denied outside web apps. They also include disk-full or mapped-section I/O errors
			// and resource exhaustion, both matched by message text, and any Win32Exception whose
			// message starts with InternalErrorExceptionPrefix. The text checks match exact
			// wording. A TypeInitializationException counts only through its inner exception. The
			// recursion counter allows up to three nested wrappers (counter 0, 1 and 2) to be
			// unwrapped. A null ex throws.
			if (ex is OutOfMemoryException ||
				ex is System.Runtime.InteropServices.SEHException ||
				ex is AccessViolationException ||
				(ex is UnauthorizedAccessException && AutoInstall.AppType != AutoInstall.ApplicationType.Web) ||
				(ex is IOException && (exMsg.IndexOf("There is not enough space on the disk", 0, StringComparison.InvariantCulture) >= 0 || exMsg.IndexOf("Not enough storage is available to process this command", 0, StringComparison.InvariantCulture) >= 0 || exMsg.IndexOf("The requested operation cannot be performed on a file with a user-mapped section open", 0, StringComparison.InvariantCulture) >= 0)) ||
				(ex is Win32Exception && (exMsg.IndexOf("Insufficient system resources exist to complete the requested service", 0, StringComparison.InvariantCulture) >= 0 || exMsg.StartsWith(Logger.InternalErrorExceptionPrefix, StringComparison.InvariantCulture))) ||
				(ex is TypeInitializationException && recursionCounter <= 2 && ex.InnerException != null && IsFatalException(ex.InnerException, recursionCounter + 1)))
				{
				check = true;
				}
			return check;
			}

		public static bool CheckForFatalException(Exception ex)
			{
			var result = IsFatalException(ex);
			if (result)
				IncrementFatalExceptionsCounter();
			return result;
			}

		/// <summary>
		/// Determines if passed exception is a Warn level error. This level pertains to IIS Windows Services that live/die by IIS fork time.
		/// </summary>
		/// <param name="ex">Exception to process.</param>
		/// <returns><see langword="true"/> if exception is of Warn level; <see langword="false"/> otherwise.</returns>
		public static bool IsExceptionWarnLevel(Exception ex)
			{
			bool result = false;

			// Demotion applies only to web apps: a file in use by another process, or a message
			// ending in ".Initialize()".
			if (AutoInstall.AppType == AutoInstall.ApplicationType.Web)
				{
				string message = ex?.Message ?? string.Empty;

				if (IsIOExceptionUsedByAnotherProcess(ex) ||
					message.EndsWith(".Initialize()"))
					{
					result = true;
					}
				}
			return result;
			}

		/// <summary>
		/// Determines if passed exception is an an I/O exception relating to being used by another process.
		/// </summary>
		/// <param name="ex"><see cref="Exception"/> to process.</param>
		/// <returns><see langword="true"/> if exception matches; <see langword="false"/> otherwise.</returns>
		public static bool IsIOExceptionUsedByAnotherProcess(Exception ex) => (ex as IOException)?.Message?.Contains("used by another process") == true;

		public static string GetExceptionMessage(Exception ex, string additionalInfo = null, bool showInnerException = true, bool showStackTrace = true)
			{
			StringBuilder sb = new StringBuilder();
			// Example: InvalidOperationException "Bad state" with additionalInfo "
			// (class='Worker')" gives "InvalidOperationException - Bad state (class='Worker')".
			sb.AppendFormat(CultureInfo.InvariantCulture, "{0} - {1}{2}", ex.GetType().Name, ex.Message, additionalInfo);

			if (showInnerException)
				{
				AggregateException ae = ex as AggregateException;

				if (ae != null)
					{
					// Flatten unwraps nested AggregateExceptions so every leaf exception is
					// listed, each with its own stack trace when showStackTrace is set.
					AggregateException aeFlat = ae.Flatten();
					foreach (Exception innerEx in aeFlat.InnerExceptions)
						{
						sb.AppendFormat(CultureInfo.InvariantCulture, " (inner={0} - {1})", innerEx.GetType().Name, innerEx.Message);

						if (showStackTrace)
							sb.AppendFormat("\r\n>> inner-stack-trace:{0}\r\n", innerEx.StackTrace);
						}
					}
				else
					{
					// For other exceptions only the immediate inner exception is shown, without
					// its stack trace.
					Exception innerEx = ex.InnerException;
					if (innerEx != null)
						{
						sb.AppendFormat(CultureInfo.InvariantCulture, " (inner={0} - {1})", innerEx.GetType().Name, innerEx.Message);
						}
					}
				}

			if (showStackTrace)
				sb.AppendFormat("\r\n{0}\r\n", ex.StackTrace);
			return sb.ToString();
			}

		/// <summary>
		/// Uses the runtime type of the object passed, so pass the instance. Passing a Type gives
		/// the name of the Type object's own class.
		/// </summary>
		public static string GetExceptionMessageWithAdditionalInfoClassName(Exception ex, object objectType, bool showInnerException = true, bool showStackTrace = true) => GetExceptionMessage(ex, objectType != null ? " (class='" + objectType.GetType().Name + "')" : null, showInnerException, showStackTrace);

		#endregion Static methods

		#region Public methods

		/// <summary>
		/// Clean up managed and resources upon dismissal of class.
		/// </summary>
		public void Dispose()
			{
			Dispose(true);
			GC.SuppressFinalize(this);
			}

		/// <summary>
		/// Get state of all logging options.
		/// </summary>
		/// <param name="options">Options to analyze.</param>
		/// <returns></returns>
		public bool GetOptionsAll(LoggerOptions options) => (OptionsDebug & options) > 0
					&& (OptionsError & options) > 0 && (OptionsFatal & options) > 0
					&& (OptionsInfo & options) > 0 && (OptionsWarn & options) > 0;

		/// <summary>
		/// Get state of any logging option.
		/// </summary>
		/// <param name="options">Options to analyze.</param>
		/// <returns></returns>
		public bool GetOptionsAny(LoggerOptions options) => (OptionsDebug & options) > 0
					|| (OptionsError & options) > 0 || (OptionsFatal & options) > 0
					|| (OptionsInfo & options) > 0 || (OptionsWarn & options) > 0;


		public void InitializeLogFile(LoggerParameters parameters)
			{
			// Does nothing if a log file already exists or no level has File. Adding File later
			// through the option setters or ApplyOptions does not create one.
			if(_logFile != null || !GetOptionsAny(LoggerOptions.File))
				return;

			lock(_lockLog)
				{
				_logFile = new LogFile<BaseFileHeader, LoggerData>(parameters.LogFileDirectory, parameters.LogFileNamePrefix + _name, parameters.LogFileInterval, false, null, null);
				_logFile.UseTempExtensionWhenWriting = parameters.LogFileUseTempExtensionWhenWriting;
				_logFile.LogInfoUponClose = parameters.LogFileLogInfoUponClose;
				_logFile.MinDaysOldToDeleteOldLogFilesOverride = parameters.MinDaysOldToDeleteOldLogFiles;

				// When the file has no logger yet, it reports through this one.
				if(_logFile.Log == null)
					{
					_logFile.Log = this;
					}
				}
			}

		public void InitializeEventLog()
			{
			// Created at most once. When no level has EventLog this returns; the option setters
			// and ApplyOptions call it again, so the log appears once the flag is first added.
			if(_eventLog != null || !GetOptionsAny(LoggerOptions.EventLog))
				return;

			lock(_lockLog)
				{
				try
					{
					// An existing source keeps the log it was registered under. A new source is
					// registered under the Application log on the local machine ("."). Failures
					// are logged through this logger while _eventLog is still null, so that
					// logging skips the event log.
					string logName = LogNameApplication;
					if(EventLog.SourceExists(_name, "."))
						logName = EventLog.LogNameFromSourceName(_name, ".");
					else
						EventLog.CreateEventSource(_name, logName);
					_eventLog = new EventLog(logName, ".", _name);
					}
				catch(Exception ex)
					{
					Exception(ex);
					}
				}
			}

		public void InitializeEmail()
			{
			// Only the thread that created the utility starts it, and Start runs after the lock is
			// released.
			bool initialized = false;
			lock(_lockEmail)
				{
				if(_emailUtil == null && GetOptionsAny(LoggerOptions.Email))
					{
					_emailUtil = new EmailUtility(this);

					initialized = true;
					}
				}

			if(initialized)
				_emailUtil.Start();
			}

		/// <summary>
		/// Adds flags to one level; a value outside the listed levels is treated as Info. Only the
		/// event log is created on demand here.
		/// </summary>
		public void ApplyOptions(LoggerOptions options, LoggerLevel level)
			{
			if(options == LoggerOptions.None)
				return;

			switch(level)
				{
				case LoggerLevel.Debug:
					_optionsDebug |= options;
					break;

				case LoggerLevel.Error:
					_optionsError |= options;
					break;

				case LoggerLevel.Fatal:
					_optionsFatal |= options;
					break;

				default:
				case LoggerLevel.Info:
					_optionsInfo |= options;
					break;

				case LoggerLevel.Warn:
					_optionsWarn |= options;
					break;
				}

			InitializeEventLog();
			}

		public void ApplyOptionsAll(LoggerOptions options)
			{
			if(options == LoggerOptions.None)
				return;

			_optionsDebug |= options;
			_optionsError |= options;
			_optionsFatal |= options;
			_optionsInfo |= options;
			_optionsWarn |= options;
			InitializeEventLog();
			}

		/// <summary>
		/// A value outside the listed levels is treated as Info. Removing EventLog or File does not
		/// close an event log or log file that already exists.
		/// </summary>
		public void RemoveOptions(LoggerOptions options, LoggerLevel level)
			{
			switch(level)
				{
				case LoggerLevel.Debug:
					_optionsDebug &= ~options;
					break;

				case LoggerLevel.Error:
					_optionsError &= ~options;
					break;

				case LoggerLevel.Fatal:
					_optionsFatal &= ~options;
					break;

				default:
				case LoggerLevel.Info:
					_optionsInfo &= ~options;
					break;

				case LoggerLevel.Warn:
					_optionsWarn &= ~options;
					break;
				}
			}

		public void RemoveOptionsAll(LoggerOptions options)
			{
			_optionsDebug &= ~options;
			_optionsError &= ~options;
			_optionsFatal &= ~options;
			_optionsInfo &= ~options;
			_optionsWarn &= ~options;
			}

		public void AddEventLogEntryWrittenHandler(EntryWrittenEventHandler handler)
			{
			// Handlers added while no event log exists are dropped and not counted.
			if(_eventLog != null)
				{
				_eventLog.EntryWritten += handler;

				// Only want to enable events if there is at least one event handler.
				_eventLog.EnableRaisingEvents = 0 < Interlocked.Increment(ref _countEventLogEntryWrittenHandler);
				}
			}

		public void RemoveEventLogEntryWrittenHandler(EntryWrittenEventHandler handler)
			{
			if(_eventLog != null)
				{
				_eventLog.EntryWritten -= handler;

				// Only want to enable events if there is at least one event handler.
				_eventLog.EnableRaisingEvents = 0 < Interlocked.Decrement(ref _countEventLogEntryWrittenHandler);
				}
			}

		public string GetEmailSubject(string prefix, string subject)
			{
			ConfigParameterContainer config = ConfigParameterContainerSingleton.Parameters;
			// The "(config type)" part is left out when there is no config or ConfigType is null.
			string emailSubject = string.Format(CultureInfo.InvariantCulture
				, "{0}{1}{2}: {3} - {4}"
				, prefix
				, Environment.MachineName
				, config?.ConfigType != null ? string.Format(CultureInfo.InvariantCulture, "({0})", config.ConfigType) : string.Empty
				, _name, subject
				);
			return emailSubject;
			}

		public void Start() => Start(ProcessUtility.ApplicationNameVersion);

		public void Start(string processNameVersion) => Info("Starting \"{0}\" ({1})", processNameVersion, Is64BitMode() ? "64-bit" : "32-bit");

		/// <summary>
		/// An 8-byte pointer means the process runs as 64-bit.
		/// </summary>
		private static bool Is64BitMode() => Marshal.SizeOf(typeof(IntPtr)) == 8;

		public void Pause() => Pause(ProcessUtility.ApplicationNameVersion);

		public void Pause(string processNameVersion) => Info("Pausing \"{0}\"", processNameVersion);

		public void Resume() => Resume(ProcessUtility.ApplicationNameVersion);

		public void Resume(string processNameVersion) => Info("Resuming \"{0}\"", processNameVersion);

		public void Stop() => Stop(ProcessUtility.ApplicationNameVersion);

		public void Stop(string processNameVersion) => Info("Stopping \"{0}", processNameVersion);

		public void Shutdown() => Shutdown(ProcessUtility.ApplicationNameVersion);

		public void Shutdown(string processNameVersion) => Info("Shutting-down \"{0}\"", processNameVersion);

		/// <summary>
		/// Log a Debug level event with the specified message text.
		/// </summary>
		/// <param name="msg">The message to log.</param>
		public void Debug(string msg) => Log(LoggerLevel.Debug, msg, LoggerOptions.None);

		/// <summary>
		/// Log a Debug level event with the specified message text. Additional parameters can be passed
		/// in using the following format {0}, {1}, etc..
		/// </summary>
		/// <param name="msg">The message to log.</param>
		/// <param name="args">Comma delimited string arguments.</param>
		public void Debug(string msg, params object[] args) => Log(LoggerLevel.Debug, (args?.Length ?? 0) > 0 ? string.Format(CultureInfo.InvariantCulture, msg, args) : msg, LoggerOptions.None);


		/// <summary>
		/// Log a Debug level event with the specified message text.
		/// </summary>
		/// <param name="msg">The message to log.</param>
		/// <param name="options">Options to use when current instance's option does not match usage.</param>
		public void Debug(string msg, LoggerOptions options) => Log(LoggerLevel.Debug, msg, options);

		/// <summary>
		/// Log a Debug level event with the specified message text. Additional parameters can be passed
		/// in using the following format {0}, {1}, etc..
		/// </summary>
		/// <param name="msg">The message to log.</param>
		/// <param name="options">Options to use when current instance's option does not match usage.</param>
		/// <param name="args">Comma delimited string arguments.</param>
		public void Debug(string msg, LoggerOptions options, params object[] args) => Log(LoggerLevel.Debug, (args?.Length ?? 0) > 0 ? string.Format(CultureInfo.InvariantCulture, msg, args) : msg, options);

		/// <summary>
		/// Log a Debug level event with the specified message text.
		/// </summary>
		/// <param name="condition">Condition required to log event.</param>
		/// <param name="msg">The message to log.</param>
		public void DebugIf(bool condition, string msg)
			{
			if(condition)
				Log(LoggerLevel.Debug, msg, LoggerOptions.None);
			}

		/// <summary>
		/// Log a Debug level event with the specified message text. Additional parameters can be passed
		/// in using the following format {0}, {1}, etc..
		/// </summary>
		/// <param name="condition">Condition required to log event.</param>
		/// <param name="msg">The message to log.</param>
		/// <param name="args">Comma delimited string arguments.</param>
		public void DebugIf(bool condition, string msg, params object[] args)
			{
			// With no args the message is logged verbatim, so braces in it need no escaping.
			if(condition)
				Log(LoggerLevel.Debug, (args?.Length ?? 0) > 0 ? string.Format(CultureInfo.InvariantCulture, msg, args) : msg, LoggerOptions.None);
			}

		/// <summary>
		/// Log a Debug level event with the specified message text.
		/// </summary>
		/// <param name="condition">Condition required to log event.</param>
		/// <param name="msg">The message to log.</param>
		/// <param name="options">Options to use when current instance's option does not match usage.</param>
		public void DebugIf(bool condition, string msg, LoggerOptions options)
			{
			if(condition)
				Log(LoggerLevel.Debug, msg, options);
			}

		/// <summary>
		/// Log a Debug level event with the specified message text. Additional parameters can be passed
		/// in using the following format {0}, {1}, etc..
		/// </summary>
		/// <param name="condition">Condition required to log event.</param>
		/// <param name="msg">The message to log.</param>
		/// <param name="options">Options to use when current instance's option does not match usage.</param>
		/// <param name="args">Comma delimited string arguments.</param>
		public void DebugIf(bool condition, string msg, LoggerOptions options, params object[] args)
			{
			if(condition)
				Log(LoggerLevel.Debug, (args?.Length ?? 0) > 0 ? string.Format(CultureInfo.InvariantCulture, msg, args) : msg, options);
			}

		/// <summary>
		/// Log an Error level event with the specified message text.
		/// </summary>
		/// <param name="msg">The message to log.</param>
		public void Error(string msg) => Log(LoggerLevel.Error, msg, LoggerOptions.None);

		/// <summary>
		/// Log an Error level event with the specified message text. Additional parameters can be passed
		/// in using the following format {0}, {1}, etc..
		/// </summary>
		/// <param name="msg">The message to log.</param>
		/// <param name="args">Comma delimited string arguments.</param>
		public void Error(string msg, params object[] args) => Log(LoggerLevel.Error, (args?.Length ?? 0) > 0 ? string.Format(CultureInfo.InvariantCulture, msg, args) : msg, LoggerOptions.None);

		/// <summary>
		/// Log an Error level event with the specified message text.
		/// </summary>
		/// <param name="msg">The message to log.</param>
		/// <param name="options">Options to use when current instance's option does not match usage.</param>
		public void Error(string msg, LoggerOptions options) => Log(LoggerLevel.Error, msg, options);

		/// <summary>
		/// Log an Error level event with the specified message text. Additional parameters can be passed
		/// in using the following format {0}, {1}, etc..
		/// </summary>
		/// <param name="msg">The message to log.</param>
		/// <param name="options">Options to use when current instance's option does not match usage.</param>
		/// <param name="args">Comma delimited string arguments.</param>
		public void Error(string msg, LoggerOptions options, params object[] args) => Log(LoggerLevel.Error, (args?.Length ?? 0) > 0 ? string.Format(CultureInfo.InvariantCulture, msg, args) : msg, options);

		/// <summary>
		/// Log an Error level event with the specified message text.
		/// </summary>
		/// <param name="condition">Condition required to log event.</param>
		/// <param name="msg">The message to log.</param>
		public void ErrorIf(bool condition, string msg)
			{
			if(condition)
				Log(LoggerLevel.Error, msg, LoggerOptions.None);
			}

		/// <summary>
		/// Log an Error level event with the specified message text. Additional parameters can be passed
		/// in using the following format {0}, {1}, etc..
		/// </summary>
		/// <param name="condition">Condition required to log event.</param>
		/// <param name="msg">The message to log.</param>
		/// <param name="args">Comma delimited string arguments.</param>
		public void ErrorIf(bool condition, string msg, params object[] args)
			{
			if(condition)
				Log(LoggerLevel.Error, (args?.Length ?? 0) > 0 ? string.Format(CultureInfo.InvariantCulture, msg, args) : msg, LoggerOptions.None);
			}

		/// <summary>
		/// Log an Error level event with the specified message text.
		/// </summary>
		/// <param name="condition">Condition required to log event.</param>
		/// <param name="msg">The message to log.</param>
		/// <param name="options">Options to use when current instance's option does not match usage.</param>
		public void ErrorIf(bool condition, string msg, LoggerOptions options)
			{
			if(condition)
				Log(LoggerLevel.Error, msg, options);
			}

		/// <summary>
		/// Log an exception at the <see cref="LoggerLevel.Error"/> level.
		/// </summary>
		/// <param name="ex">Exception to log.</param>
		/// <param name="msg">Formattable string for additional information.</param>
		/// <param name="args">Formatting arguments for additional information.</param>
		public void Exception(Exception ex, string msg = null, params object[] args)
			{
			Exception(ex, LoggerOptions.None, LoggerLevel.Error, msg, args);
			}

		/// <summary>
		/// Log an exception at the <see cref="LoggerLevel.Error"/> level.
		/// </summary>
		/// <param name="ex">Exception to log.</param>
		/// <param name="options">Options to use when current instance's option does not match usage.</param>
		/// <param name="msg">Formattable string for additional information.</param>
		/// <param name="args">Formatting arguments for additional information.</param>
		public void Exception(Exception ex, LoggerOptions options, string msg = null, params object[] args)
			{
			Exception(ex, options, LoggerLevel.Error, msg, args);
			}

		/// <summary>
		/// Log an exception at the specified <see cref="LoggerLevel"/> level.
		/// </summary>
		/// <param name="ex">Exception to log.</param>
		/// <param name="options">Options to use when current instance's option does not match usage.</param>
		/// <param name="level">Level at which to log exception.</param>
		/// <param name="msg">Formattable string for additional information.</param>
		/// <param name="args">Formatting arguments for additional information.</param>
		public void Exception(Exception ex, LoggerOptions options, LoggerLevel level, string msg = null, params object[] args)
			{
			(level, msg, options) = BuildExceptionMessage(ex, options, level, msg, args);
			Log(level, msg, options);
			}

		private (LoggerLevel level, string msg, LoggerOptions options) BuildExceptionMessage(Exception ex, LoggerOptions options, LoggerLevel level, string msg = null, params object[] args)
			{
			// A null exception throws here before anything is counted or logged.
			if(ex == null)
				throw new ArgumentNullException(nameof(ex));

			// Every call counts the exception in the process-wide fatal counter, so logging the
			// same exception twice counts it twice.
			if(CheckForFatalException(ex))
				{
				level = LoggerLevel.Fatal;
				if(AutoInstall.Instance != null && AutoInstall.HasTooManyFatalExceptions)
					{
					bool resume;

					lock(_lockFatalException)
						{
						// The test and the set happen together under the lock, so only one fatal
						// exception triggers AutoInstall.Instance.Resume.
						// _hasIssuedRestartFromFatalException is static, so this happens once per
						// process across all loggers. Later fatal exceptions are still logged at
						// Fatal level, but with Email removed from their options.
						resume = !_hasIssuedRestartFromFatalException;
						if(resume)
							{
							_hasIssuedRestartFromFatalException = true;
							}
						else
							{
							if(options == LoggerOptions.None)
								options = _optionsFatal;

							if((options & LoggerOptions.Email) > 0)
								options &= ~LoggerOptions.Email;
							}
						}

					if(resume)
						AutoInstall.Instance.Resume();
					}
				}
			else if(level == LoggerLevel.Error && IsExceptionWarnLevel(ex))
				{
				level = LoggerLevel.Warn;
				}

			// Example: msg "Copy {0}" with arg "a.txt" becomes "Copy a.txt", a newline, then the
			// exception text. A null or empty msg leaves only the exception text.
			if ((msg?.Length ?? 0) > 0)
				{
				if ((args?.Length ?? 0) > 0)
					msg = string.Format(CultureInfo.InvariantCulture, msg, args);
				msg += Environment.NewLine;
				}
			else
				msg = "";

			msg += GetExceptionMessage(ex);

			return (level, msg, options);
			}


		/// <summary>
		/// Log an Error level event with the specified message text.
		/// </summary>
		/// <param name="condition">Condition required to log event.</param>
		/// <param name="msg">The message to log.</param>
		/// <param name="options">Options to use when current instance's option does not match usage.</param>
		public void ErrorIf(bool condition, string msg, LoggerOptions options, params object[] args)
			{
			if(condition)
				Log(LoggerLevel.Error, (args?.Length ?? 0) > 0 ? string.Format(CultureInfo.InvariantCulture, msg, args) : msg, options);
			}

		/// <summary>
		/// Log a Fatal level event with the specified message text.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", MessageId = "1#", Justification = "Use by-reference for exception handling reasons only.")]
		public void Fatal(string msg) => Log(LoggerLevel.Fatal, msg, LoggerOptions.None);

		/// <summary>
		/// Log a Fatal level event with the specified message text. Additional parameters can be passed
		/// in using the following format {0}, {1}, etc..
		/// </summary>
		/// <param name="msg">The message to log.</param>
		/// <param name="args">Comma delimited string arguments.</param>
		public void Fatal(string msg, params object[] args) => Log(LoggerLevel.Fatal, (args?.Length ?? 0) > 0 ? string.Format(CultureInfo.InvariantCulture, msg, args) : msg, LoggerOptions.None);

		/// <summary>
		/// Log a Fatal level event with the specified message text.
		/// </summary>
		/// <param name="msg">The message to log.</param>
		public void Fatal(string msg, LoggerOptions options) => Log(LoggerLevel.Fatal, msg, options);

		/// <summary>
		/// Log a Fatal level event with the specified message text. Additional parameters can be passed
		/// in using the following format {0}, {1}, etc..
		/// </summary>
		/// <param name="msg">The message to log.</param>
		/// <param name="options">Options to use when current instance's option does not match usage.</param>
		/// <param name="args">Comma delimited string arguments.</param>
		public void Fatal(string msg, LoggerOptions options, params object[] args) => Log(LoggerLevel.Fatal, (args?.Length ?? 0) > 0 ? string.Format(CultureInfo.InvariantCulture, msg, args) : msg, options);

		/// <summary>
		/// Log a Fatal level event with the specified message text.
		/// </summary>
		/// <param name="condition">Condition required to log event.</param>
		/// <param name="msg">The message to log.</param>
		public void FatalIf(bool condition, string msg)
			{
			if(condition)
				Log(LoggerLevel.Fatal, msg, LoggerOptions.None);
			}

		/// <summary>
		/// Log a Fatal level event with the specified message text. Additional parameters can be passed
		/// in using the following format {0}, {1}, etc..
		/// </summary>
		/// <param name="condition">Condition required to log event.</param>
		/// <param name="msg">The message to log.</param>
		/// <param name="args">Comma delimited string arguments.</param>
		public void FatalIf(bool condition, string msg, params object[] args)
			{
			if(condition)
				Log(LoggerLevel.Fatal, (args?.Length ?? 0) > 0 ? string.Format(CultureInfo.InvariantCulture, msg, args) : msg, LoggerOptions.None);
			}

		/// <summary>
		/// Log a Fatal level event with the specified message text.
		/// </summary>
		/// <param name="condition">Condition required to log event.</param>
		/// <param name="msg">The message to log.</param>
		/// <param name="options">Options to use when current instance's option does not match usage.</param>
		public void FatalIf(bool condition, string msg, LoggerOptions options)
			{
			if (condition)
				Log(LoggerLevel.Fatal, msg, options);
			}

		/// <summary>
		/// Log a Fatal level event with the specified message text. Additional parameters can be passed
		/// in using the following format {0}, {1}, etc..
		/// </summary>
		/// <param name="condition">Condition required to log event.</param>
		/// <param name="msg">The message to log.</param>
		/// <param name="options">Options to use when current instance's option does not match usage.</param>
		/// <param name="args">Comma delimited string arguments.</param>
		public void FatalIf(bool condition, string msg, LoggerOptions options, params object[] args)
			{
			if(condition)
				Log(LoggerLevel.Fatal, (args?.Length ?? 0) > 0 ? string.Format(CultureInfo.InvariantCulture, msg, args) : msg, options);
			}

		/// <summary>
		/// Flush the log file to the OS.
		/// </summary>
		public void Flush()
			{
			lock(_lockLog)
				{
				_logFile?.Flush();
				}
			}

		/// <summary>
		/// Log an Info level event with the specified message text.
		/// </summary>
		/// <param name="msg">The message to log.</param>
		public void Info(string msg) => Log(LoggerLevel.Info, msg, LoggerOptions.None);

		/// <summary>
		/// Log an Info level event with the specified message text. Additional parameters can be passed
		/// in using the following format {0}, {1}, etc..
		/// </summary>
		/// <param name="msg">The message to log.</param>
		/// <param name="args">Comma delimited string arguments.</param>
		public void Info(string msg, params object[] args) => Log(LoggerLevel.Info, (args?.Length ?? 0) > 0 ? string.Format(CultureInfo.InvariantCulture, msg, args) : msg, LoggerOptions.None);

		/// <summary>
		/// Log an Info level event with the specified message text.
		/// </summary>
		/// <param name="msg">The message to log.</param>
		/// <param name="options">Options to use when current instance's option does not match usage.</param>
		public void Info(string msg, LoggerOptions options) => Log(LoggerLevel.Info, msg, options);

		/// <summary>
		/// Log an Info level event with the specified message text. Additional parameters can be passed
		/// in using the following format {0}, {1}, etc..
		/// </summary>
		/// <param name="msg">The message to log.</param>
		/// <param name="options">Options to use when current instance's option does not match usage.</param>
		/// <param name="args">Comma delimited string arguments.</param>
		public void Info(string msg, LoggerOptions options, params object[] args) => Log(LoggerLevel.Info, (args?.Length ?? 0) > 0 ? string.Format(CultureInfo.InvariantCulture, msg, args) : msg, options);

		/// <summary>
		/// Log an Info level event with the specified message text.
		/// </summary>
		/// <param name="condition">Condition required to log event.</param>
		/// <param name="msg">The message to log.</param>
		public void InfoIf(bool condition, string msg)
			{
			if(condition)
				Log(LoggerLevel.Info, msg, LoggerOptions.None);
			}

		/// <summary>
		/// Log an Info level event with the specified message text. Additional parameters can be passed
		/// in using the following format {0}, {1}, etc..
		/// </summary>
		/// <param name="condition">Condition required to log event.</param>
		/// <param name="msg">The message to log.</param>
		/// <param name="args">Comma delimited string arguments.</param>
		public void InfoIf(bool condition, string msg, params object[] args)
			{
			if(condition)
				Log(LoggerLevel.Info, (args?.Length ?? 0) > 0 ? string.Format(CultureInfo.InvariantCulture, msg, args) : msg, LoggerOptions.None);
			}


		/// <summary>
		/// Log an Info level event with the specified message text.
		/// </summary>
		/// <param name="condition">Condition required to log event.</param>
		/// <param name="msg">The message to log.</param>
		/// <param name="options">Options to use when current instance's option does not match usage.</param>
		public void InfoIf(bool condition, string msg, LoggerOptions options)
			{
			if(condition)
				Log(LoggerLevel.Info, msg, options);
			}

		/// <summary>
		/// Log an Info level event with the specified message text. Additional parameters can be passed
		/// in using the following format {0}, {1}, etc..
		/// </summary>
		/// <param name="condition">Condition required to log event.</param>
		/// <param name="msg">The message to log.</param>
		/// <param name="options">Options to use when current instance's option does not match usage.</param>
		/// <param name="args">Comma delimited string arguments.</param>
		public void InfoIf(bool condition, string msg, LoggerOptions options, params object[] args)
			{
			if(condition)
				Log(LoggerLevel.Info, (args?.Length ?? 0) > 0 ? string.Format(CultureInfo.InvariantCulture, msg, args) : msg, options);
			}

		/// <summary>
		/// Log a Warn level event with the specified message text.
		/// </summary>
		/// <param name="msg">The message to log.</param>
		public void Warn(string msg) => Log(LoggerLevel.Warn, msg, LoggerOptions.None);

		/// <summary>
		/// Log a Warn level event with the specified message text. Additional parameters can be passed
		/// in using the following format {0}, {1}, etc..
		/// </summary>
		/// <param name="msg">The message to log.</param>
		/// <param name="args">Comma delimited string arguments.</param>
		public void Warn(string msg, params object[] args) => Log(LoggerLevel.Warn, (args?.Length ?? 0) > 0 ? string.Format(CultureInfo.InvariantCulture, msg, args) : msg, LoggerOptions.None);

		/// <summary>
		/// Log a Warn level event with the specified message text.
		/// </summary>
		/// <param name="msg">The message to log.</param>
		/// <param name="options">Options to use when current instance's option does not match usage.</param>
		public void Warn(string msg, LoggerOptions options) => Log(LoggerLevel.Warn, msg, options);

		/// <summary>
		/// Log a Warn level event with the specified message text. Additional parameters can be passed
		/// in using the following format {0}, {1}, etc..
		/// </summary>
		/// <param name="msg">The message to log.</param>
		/// <param name="options">Options to use when current instance's option does not match usage.</param>
		/// <param name="args">Comma delimited string arguments.</param>
		public void Warn(string msg, LoggerOptions options, params object[] args) => Log(LoggerLevel.Warn, (args?.Length ?? 0) > 0 ? string.Format(CultureInfo.InvariantCulture, msg, args) : msg, options);

		/// <summary>
		/// Log a Warn (Info) level event with the exception and an optional message text.
		/// </summary>
		public void Warn(Exception ex, string msg = null, params object[] args) => Exception(ex, OptionsWarn, LoggerLevel.Warn, msg, args);

		public void Info(Exception ex, string msg = null, params object[] args) => Exception(ex, OptionsInfo, LoggerLevel.Info, msg, args);

		/// <summary>
		/// Log a Warn level event with the specified message text.
		/// </summary>
		/// <param name="condition">Condition required to log event.</param>
		/// <param name="msg">The message to log.</param>
		public void WarnIf(bool condition, string msg)
			{
			if(condition)
				Log(LoggerLevel.Warn, msg, LoggerOptions.None);
			}

		/// <summary>
		/// Log a Warn level event with the specified message text. Additional parameters can be passed
		/// in using the following format {0}, {1}, etc..
		/// </summary>
		/// <param name="condition">Condition required to log event.</param>
		/// <param name="msg">The message to log.</param>
		/// <param name="args">Comma delimited string arguments.</param>
		public void WarnIf(bool condition, string msg, params object[] args)
			{
			if(condition)
				Log(LoggerLevel.Warn, (args?.Length ?? 0) > 0 ? string.Format(CultureInfo.InvariantCulture, msg, args) : msg, LoggerOptions.None);
			}


		/// <summary>
		/// Log a Warn level event with the specified message text.
		/// </summary>
		/// <param name="condition">Condition required to log event.</param>
		/// <param name="msg">The message to log.</param>
		/// <param name="options">Options to use when current instance's option does not match usage.</param>
		public void WarnIf(bool condition, string msg, LoggerOptions options)
			{
			if(condition)
				Log(LoggerLevel.Warn, msg, options);
			}

		/// <summary>
		/// Log a Warn level event with the specified message text. Additional parameters can be passed
		/// in using the following format {0}, {1}, etc..
		/// </summary>
		/// <param name="condition">Condition required to log event.</param>
		/// <param name="msg">The message to log.</param>
		/// <param name="options">Options to use when current instance's option does not match usage.</param>
		/// <param name="args">Comma delimited string arguments.</param>
		public void WarnIf(bool condition, string msg, LoggerOptions options, params object[] args)
			{
			if(condition)
				Log(LoggerLevel.Warn, (args?.Length ?? 0) > 0 ? string.Format(CultureInfo.InvariantCulture, msg, args) : msg, options);
			}

		#endregion Public methods

		#region Protected/private methods

		/// <summary>
		/// Dispose implementation.
		/// </summary>
		/// <param name="disposing">Indicates if called manually or by GC runtime.</param>
		private void Dispose(bool disposing)
			{
			// The flag makes repeated Dispose calls no-ops. Members are disposed only on an
			// explicit Dispose; the finalizer path just sets the flag.
			if(!_isDisposed)
				{
				if(disposing)
					{
					// Failures while disposing one member propagate and leave the rest undisposed
					// and the flag unset.
					_eventLog?.Dispose();
					_emailUtil?.Dispose();
					_logFile?.Dispose();
					_dispatcher?.Dispose();
					}

				_isDisposed = true;
				}
			}

		/// <summary>
		/// Called by the constructors to initialize fields and state.
		/// </summary>
		protected void Init(LoggerParameters parameters)
			{
			_name = parameters.Name;
			_maxLoggingLevel = parameters.MaxLoggingLevel;
			_timestampFormat = parameters.LogTimestampFormat;

			// Options are settled before the log file and the event log are created, because both
			// initializers do nothing when no level has their flag.
			if(parameters.RemoveAll != LoggerOptions.None)
				RemoveOptionsAll(parameters.RemoveAll);
			ApplyOptionsAll(parameters.ApplyAll);

			InitializeLogFile(parameters);     // Needed to initialize early in event that lower methods call Logger in exception.
			InitializeEventLog();
			// The dispatcher is created last; InBackground depends on it.
			_dispatcher = new BackgroundDispatcher(this);
			}

		/// <summary>
		/// The caller attributes are filled in at the call site, so callers normally pass no
		/// arguments.
		/// </summary>
		public ILoggerWithCallerInfo From([CallerFilePath] string callerFile = "", [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = 0) =>
			new LoggerWithCallerInfo(this, callerFile, callerName, callerLine);


		/// <summary>
		/// The caller information is captured now, on the calling thread, and the writing happens
		/// later on the dispatcher.
		/// </summary>
		public ILoggerWithCallerInfo InBackground([CallerFilePath] string callerFile = "", [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = 0) =>
			new BackgroundLoggerWithCallerInfo(_dispatcher, From(callerFile, callerName, callerLine));

		/// <summary>
		/// Returns null when the level is above the maximum, so callers must use ?. on the result.
		/// AllowDebug is not considered here.
		/// </summary>
		public ILoggerWithCallerInfo Allow(LoggerLevel level = LoggerLevel.Debug, [CallerFilePath] string callerFile = "", [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = 0) =>
			level > _maxLoggingLevel ?
			null :
			new LoggerWithCallerInfo(this, callerFile, callerName, callerLine);


		/// <summary>
		/// Main logging interface, used by all public methods to log event messages.
		/// </summary>
		/// <param name="level"><see cref="LoggerLevel"/> of message being logged.</param>
		/// <param name="msg">The message to log.</param>
		/// <param name="options">Options to use when current instance's option does not match usage.</param>
		protected void Log(LoggerLevel level, string msg, LoggerOptions options)
			{
			// Debug messages also need AllowDebug. The level test relies on LoggerLevel's numeric
			// order: anything greater than _maxLoggingLevel is dropped before any options are
			// resolved.
			if((level == LoggerLevel.Debug && !_allowDebug) || level > _maxLoggingLevel)
				return;

			EmailUtility emailUtil = null;
			string prefix = null;
			EventLogEntryType eventType = EventLogEntryType.Information;
			bool flush = false;

			// Options passed by the caller replace the level's own options outright; they are not
			// merged. LoggerOptions.None means "use the level's options". Warn, Error and Fatal
			// also flush the log file after writing.
			switch(level)
				{
				default:
				case LoggerLevel.Info:
					if(options == LoggerOptions.None)
						options = _optionsInfo;
					prefix = PrefixInfo;
					break;

				case LoggerLevel.Debug:
					if(options == LoggerOptions.None)
						options = _optionsDebug;
					prefix = PrefixDebug;
					break;

				case LoggerLevel.Warn:
					if(options == LoggerOptions.None)
						options = _optionsWarn;
					prefix = PrefixWarn;
					eventType = EventLogEntryType.Warning;
					flush = true;
					break;

				case LoggerLevel.Error:
					if(options == LoggerOptions.None)
						options = _optionsError;
					prefix = PrefixError;
					eventType = EventLogEntryType.Error;
					flush = true;
					break;

				case LoggerLevel.Fatal:
					if(options == LoggerOptions.None)
						options = _optionsFatal;
					prefix = PrefixFatal;
					eventType = EventLogEntryType.Error;
					flush = true;
					break;
				}

			// Log current message via email.
			if((options & LoggerOptions.Email) > 0)
				{
				// The e-mail utility is read under its own lock, and that lock is released before
				// _lockLog is taken, so this method never holds both at once. Until
				// InitializeEmail has run, emailUtil stays null and the Email option sends
				// nothing.
				lock(_lockEmail)
					{
					emailUtil = _emailUtil;
					}
				}

			// t0 is taken before waiting for _lockLog and t right after getting it, so t - t0 is
			// the time spent waiting for the lock. t is also the timestamp written into the
			// message, so it shows when the lock was acquired rather than when Log was called.
			DateTime t0 = DateTime.UtcNow;
			DateTime t = DateTime.MinValue;

			lock(_lockLog)
				{
				// _logMsg is one buffer reused by every call, so it is only built and read while
				// _lockLog is held.
				_logMsg.Length = 0;

				t = DateTime.UtcNow;
				try
					{
					// _inLogCount counts nested entries on this thread. The lock is reentrant, so
					// the catch below, an e-mail send or an OnLogging handler can call Log again.
					// The outer call sees 0 and a nested call sees 1, so both are written. A third
					// level sees 2 and writes nothing, which stops a failing sink from recursing
					// without end. The finally decrements the count even for skipped calls. The
					// event log gets the trimmed message with no timestamp or prefix.
					if(_inLogCount++ <= 1)
						{
						// Log current message to system event log using the created log reference.
						if((options & LoggerOptions.EventLog) > 0 && _eventLog != null)
							_eventLog.WriteEntry(msg.Trim(), eventType);

						if((options & LoggerOptions.TimestampPrefix) > 0)
							{
#pragma warning disable CA1305 // Specify IFormatProvider
							_logMsg.Append(t.GetString(_timestampFormat) + "> ");
#pragma warning restore CA1305 // Specify IFormatProvider
							}

						if((options & LoggerOptions.Prefix) > 0)
							_logMsg.Append(prefix);

						if((options & LoggerOptions.ThreadId) > 0)
#pragma warning disable CA1305 // Specify IFormatProvider
							_logMsg.AppendFormat(CultureInfo.InvariantCulture, "(tid={0}) ", Thread.CurrentThread.ManagedThreadId);
#pragma warning restore CA1305 // Specify IFormatProvider

						_logMsg.Append(msg);

						// Log current message via email.
						if(emailUtil != null)
							{
							// The message is cut at the first newline, '(' or '-' into at most two
							// parts. For example, "Disk full - drive C" gives "Disk full" for the
							// subject and "drive C" for the e-mail id. With no separator, the
							// whole trimmed message is used for both.
							string[] emailSubjects = msg.Split(EmailSplitSubject, 2, StringSplitOptions.RemoveEmptyEntries);
							string emailBody = emailSubjects[0].Trim();

							string emailId = string.Format(CultureInfo.InvariantCulture
								, "{0} > {1}"
								, GetUtcPlusLocalTimestampString(t)
								, emailSubjects.Length > 1 ? emailSubjects[1].Trim() : emailBody
								);

							// emailBody now holds the full subject line. For example, prefix
							// "ERROR:  ", machine HOST1, config type Prod and name Svc give
							// "ERROR:  HOST1(Prod): Svc - Disk full".
							emailBody = GetEmailSubject(prefix, emailBody);

							emailUtil.Send(emailBody, emailId);
							}

						string logMessage = _logMsg.ToString();

						if((options & LoggerOptions.Console) > 0)
							{
#pragma warning disable CA1305 // Specify IFormatProvider
							// With neither Raw flag the message is written as a normal line.
							// RawPrefix writes a carriage return and no newline, so the next
							// console write overwrites this line. RawNewline alone writes a
							// carriage return, then the message and a newline.
							if((options & (LoggerOptions.RawNewline | LoggerOptions.RawPrefix)) == 0)
								Console.WriteLine(logMessage);
#pragma warning restore CA1305 // Specify IFormatProvider
							else if((options & LoggerOptions.RawPrefix) > 0)
								Console.Write("\r" + logMessage);
							else
								Console.WriteLine("\r" + logMessage);
							}

						// Log current message to log file, if not already set.
						if((options & LoggerOptions.File) > 0 && _logFile != null)
							{
							// Warn and above also flush, so those lines reach the file before the
							// call returns.
							_logFile.WriteData(new LoggerData(logMessage));

							if(flush)
								_logFile.Flush();
							}

						// Log current message to event manager, if not already set.
						if((options & LoggerOptions.EventManager) > 0)
							Trace.WriteLine(logMessage);

						// Handlers run while _lockLog is held. If a handler logs, that call is
						// nested and counts toward the depth limit above; an exception it throws
						// is caught and logged.
						if(OnLogging != null)
							OnLogging(this, new LoggerEventArgs(t, level, logMessage));
						}
					}
				catch(Exception ex)
					{
					Exception(ex);
					}
				finally
					{
					_inLogCount--;
					}
				}
			// Only positive waits are added. The total goes into the static _spanLock, which is
			// shared by every Logger instance and read by LockTimerSpanString.
			var tspan = t.Subtract(t0).Ticks;
			if (tspan > 0)
				Interlocked.Add(ref _spanLock, tspan);
			}

		#endregion Protected/private methods

		private class LoggerData : IBinaryReaderWriter
			{
			private string _message;

			public string Message
				{
				get => _message;
				// Every stored message ends with "\r\n"; null becomes just the line break.
				set => _message = (value ?? string.Empty) + "\r\n";
				}

			public LoggerData()
				{
				}

			public LoggerData(string message)
				{
				Message = message;
				}

			public void Write(BinaryWriter writer)
				{
				if(writer == null)
					return;
				// BinaryWriter.Write(byte[]) writes the bytes with no length prefix, so the file
				// holds plain UTF-8 text lines.
				writer.Write(Encoding.UTF8.GetBytes(_message));
				}

			public void Read(BinaryReader reader)
				{
				// Entries are write-only; reading them back through this type throws.
				throw new NotImplementedException("The LoggerData should never be used for reading, only for writing.");
				}
			}

		public class LoggerWithCallerInfo : ILoggerWithCallerInfo
			{
			private Logger _log;
			private string _callerInfo;
			private LoggerOptions _withLoggerOptions;
			private LoggerOptions _withoutLoggerOptions;

			internal LoggerWithCallerInfo(Logger log, string callerFile, string callerName, int callerLine)
				{
				_log = log;
				_callerInfo = Path.GetFileNameWithoutExtension(callerFile) + "." + callerName + "#" + callerLine + ": ";
				}

			#region Debug methods
			public void Debug(string msg, params object[] args)
				{
				// AllowDebug is checked here to skip building the message; Log checks it again.
				if (_log.AllowDebug)
					_log.Debug(_callerInfo + msg, MergeLoggerOptions(_log.OptionsDebug), args);
				}

			/// <summary>
			/// func runs before the AllowDebug check in the overload it calls.
			/// </summary>
			public void Debug(Func<string> func) => Debug(func(), Array.Empty<object>());

			public void Debug(Exception ex, string msg = null, params object[] args)
				{
				if (_log.AllowDebug)
					Exception(ex, MergeLoggerOptions(_log.OptionsDebug), LoggerLevel.Debug, msg, args);
				}

			public void Debug(Exception ex, Func<string> func) => Debug(ex, func(), Array.Empty<object>());
			#endregion

			#region Error methods
			public void Error(string msg, params object[] args) => _log.Error(_callerInfo + msg, MergeLoggerOptions(_log.OptionsError), args);

			public void Error(Func<string> func) => Error(func(), Array.Empty<object>());

			public void Error(Exception ex, string msg = null, params object[] args) => Exception(ex, MergeLoggerOptions(_log.OptionsError), LoggerLevel.Error, msg, args);

			public void Error(Exception ex, Func<string> func) => Error(ex, func(), Array.Empty<object>());
			#endregion

			#region Fatal methods
			public void Fatal(string msg, params object[] args) => _log.Fatal(_callerInfo + msg, MergeLoggerOptions(_log.OptionsFatal), args);

			public void Fatal(Func<string> func) => Fatal(func(), Array.Empty<object>());

			public void Fatal(Exception ex, string msg = null, params object[] args) => Exception(ex, MergeLoggerOptions(_log.OptionsFatal), LoggerLevel.Fatal, msg, args);

			public void Fatal(Exception ex, Func<string> func) => Fatal(ex, func(), Array.Empty<object>());
			#endregion

			#region Info methods
			public void Info(string msg, params object[] args) => _log.Info(_callerInfo + msg, MergeLoggerOptions(_log.OptionsInfo), args);

			public void Info(Func<string> func) => Info(func(), Array.Empty<object>());

			public void Info(Exception ex, string msg = null, params object[] args) => Exception(ex, MergeLoggerOptions(_log.OptionsInfo), LoggerLevel.Info, msg, args);

			public void Info(Exception ex, Func<string> func) => Info(ex, func(), Array.Empty<object>());
			#endregion

			#region Warn methods
			public void Warn(string msg, params object[] args) => _log.Warn(_callerInfo + msg, MergeLoggerOptions(_log.OptionsWarn), args);

			public void Warn(Func<string> func) => Warn(func(), Array.Empty<object>());

			public void Warn(Exception ex, string msg = null, params object[] args) => Exception(ex, MergeLoggerOptions(_log.OptionsWarn), LoggerLevel.Warn, msg, args);

			public void Warn(Exception ex, Func<string> func) => Warn(ex, func(), Array.Empty<object>());
			#endregion

			#region Assembly methods
			public ILoggerWithCallerInfo WithEmail() => WithOptions(LoggerOptions.Email);
			public ILoggerWithCallerInfo WithoutEmail() => WithoutOptions(LoggerOptions.Email);
			public ILoggerWithCallerInfo WithOptions(LoggerOptions opts)
				{
				// Adding a flag also clears it from the removal set, and WithoutOptions does the
				// reverse, so the latest call for a flag wins. The settings stay on this instance
				// for every later call.
				_withLoggerOptions |= opts;
				_withoutLoggerOptions &= ~opts;
				return this;
				}

			public ILoggerWithCallerInfo WithoutOptions(LoggerOptions opts)
				{
				_withoutLoggerOptions |= opts;
				_withLoggerOptions &= ~opts;
				return this;
				}

			/// <summary>
			/// Example: base TimestampPrefix|File|Prefix, after WithEmail() and
			/// WithoutOptions(File), gives TimestampPrefix|Prefix|Email. If every flag is removed
			/// the result is None, and Log then falls back to the level's own options.
			/// </summary>
			private LoggerOptions MergeLoggerOptions(LoggerOptions opts) => (opts | _withLoggerOptions) & ~_withoutLoggerOptions;
			#endregion

			/// <summary>
			/// With no exception, the message is logged with a "(No exception)" marker. If msg and
			/// args don't match, the unformatted text is logged instead of throwing.
			/// </summary>
			private void Exception(Exception ex, LoggerOptions opts, LoggerLevel level, string msg, params object[] args)
				{
				if (ex != null) 
					_log.Exception(ex, opts, level, _callerInfo + msg, args);
				else
					{
					string trailingMsg = _callerInfo + " (No exception) " + msg;

					try
						{
						_log.Log(level, args?.Length > 0 ? string.Format(CultureInfo.InvariantCulture, trailingMsg, args) : trailingMsg, opts);
						}
					catch (FormatException)
						{
						_log.Log(level, trailingMsg, opts);
						}
					}
				}
			}

		private class BackgroundLoggerWithCallerInfo : ILoggerWithCallerInfo
			{
			private BackgroundDispatcher _backgroundProcessor;
			private ILoggerWithCallerInfo _log;

			public BackgroundLoggerWithCallerInfo(BackgroundDispatcher backgroundProcessor, ILoggerWithCallerInfo log)
				{
				_backgroundProcessor = backgroundProcessor;
				_log = log;
				}

			/// <summary>
			/// Each call only queues a closure. msg, args and func are used when the dispatcher
			/// runs it, so objects changed in the meantime are logged in their later state, and
			/// func runs on the dispatcher's thread.
			/// </summary>
			public void Debug(string msg, params object[] args) => _backgroundProcessor.Add(() => _log.Debug(msg, args));
			public void Debug(Func<string> func) => _backgroundProcessor.Add(() => _log.Debug(func));
			public void Debug(Exception ex, string msg = null, params object[] args) => _backgroundProcessor.Add(() => _log.Debug(ex, msg, args));
			public void Debug(Exception ex, Func<string> func) => _backgroundProcessor.Add(() => _log.Debug(ex, func));

			public void Error(string msg, params object[] args) => _backgroundProcessor.Add(() => _log.Error(msg, args));
			public void Error(Func<string> func) => _backgroundProcessor.Add(() => _log.Error(func));
			public void Error(Exception ex, string msg = null, params object[] args) => _backgroundProcessor.Add(() => _log.Error(ex, msg, args));
			public void Error(Exception ex, Func<string> func) => _backgroundProcessor.Add(() => _log.Error(ex, func));

			public void Fatal(string msg, params object[] args) => _backgroundProcessor.Add(() => _log.Fatal(msg, args));
			public void Fatal(Func<string> func) => _backgroundProcessor.Add(() => _log.Fatal(func));
			public void Fatal(Exception ex, string msg = null, params object[] args) => _backgroundProcessor.Add(() => _log.Fatal(ex, msg, args));
			public void Fatal(Exception ex, Func<string> func) => _backgroundProcessor.Add(() => _log.Fatal(ex, func));

			public void Info(string msg, params object[] args) => _backgroundProcessor.Add(() => _log.Info(msg, args));
			public void Info(Func<string> func) => _backgroundProcessor.Add(() => _log.Info(func));
			public void Info(Exception ex, string msg = null, params object[] args) => _backgroundProcessor.Add(() => _log.Info(ex, msg, args));
			public void Info(Exception ex, Func<string> func) => _backgroundProcessor.Add(() => _log.Info(ex, func));

			public void Warn(string msg, params object[] args) => _backgroundProcessor.Add(() => _log.Warn(msg, args));
			public void Warn(Func<string> func) => _backgroundProcessor.Add(() => _log.Warn(func));
			public void Warn(Exception ex, string msg = null, params object[] args) => _backgroundProcessor.Add(() => _log.Warn(ex, msg, args));
			public void Warn(Exception ex, Func<string> func) => _backgroundProcessor.Add(() => _log.Warn(ex, func));

			/// <summary>
			/// These return the wrapped caller-info logger, not this wrapper, so calls chained
			/// after them run on the calling thread.
			/// </summary>
			public ILoggerWithCallerInfo WithEmail() => _log.WithEmail();
			public ILoggerWithCallerInfo WithOptions(LoggerOptions opts) => _log.WithOptions(opts);
			public ILoggerWithCallerInfo WithoutEmail() => _log.WithoutEmail();
			public ILoggerWithCallerInfo WithoutOptions(LoggerOptions opts) => _log.WithoutOptions(opts);
			}

		private class BackgroundDispatcher : ConcurrentProcessor<Action>
			{
			/// <summary>
			/// Exceptions thrown by queued items are logged through the owning logger.
			/// </summary>
			public BackgroundDispatcher(Logger log) : base(1, 1000, ex => log.Exception(ex)) { }

			protected override Task ProcessItemAsync(Action item, CancellationToken cancellationToken)
				{
				item();

				return Task.CompletedTask;
				}
			}
		}
	}
