using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Foundation.Logging.Internal;

/// <summary>
/// See <see cref="Policy.Policy"/>
/// </summary>
internal class GlobalLoggerPolicy : Policy.Policy, IGlobalLoggerPolicy
{
	// Confidant class containing the per-instance logger policy setting default values
	private static class Default
	{
		/// <summary>
		/// The ClassName placeholder is filled by the property that the interceptors attach; events
		/// without it render an empty value.
		/// </summary>
		public const string ConsoleLogTemplate = "[{Timestamp:HH:mm:ss.fff} {Level:u3}] <{ClassName}> {Message:lj}{NewLine}{Exception}";
		public const string TraceFileLogBaseFilename = "output.log";
		public const string ApplicationFileLogBaseFilename = "app.log";
		public const bool FileLogEnable = false;
		public const bool SyslogEnable = false;
		public const string FileLogDirectoryLinux = ".";
		public const string FileLogDirectoryWindows = ".";
		/// <summary>
		/// 5 * 1024 * 1024 = 5242880 bytes per file before a size rollover.
		/// </summary>
		public const int FileLogMaxByteSize = 5 * 1024 * 1024;
		/// <summary>
		/// With hourly rolling plus size rolls, 100 files covers at most 100 hours when no size
		/// roll happens.
		/// </summary>
		public const int FileLogMaxFileCount = 100;
		public const string FileLogTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] <{ClassName}> {Message:lj}{NewLine}{Exception}";
		/// <summary>
		/// Debug enables both the Debug and Info interceptors but not Verbose property tracing.
		/// </summary>
		public const LoggerPolicyLevel MinimumLogLevel = LoggerPolicyLevel.Debug;
		public const bool TraceLogEnable = false;
	}

	/// <summary>
	/// The console output sink's formatter output template. This policy setting is the template that is used by the console output sink
	/// to format each log event output. This policy setting supports numerous format items and field symbols that are documented
	/// here: https://github.com/serilog/serilog/wiki/Formatting-Output
	/// </summary>
	[PolicyDescription("The output logging template to use for console output in Serilog mark-up format.")]
	public string ConsoleLogTemplate { get; private set; } = Default.ConsoleLogTemplate; // NOT [Required] because some systems like AIX do not have a console

	/// <summary>
	/// The base filename to use for trace-file output. Serilog will target this file if/when
	/// rolls over until the number of actual log files complies with the policy setting <see cref="FileLogMaxFileCount"/>.
	/// </summary>
	[PolicyDescription("The base filename to use for trace file-based logging output.")]
	public string TraceFileLogBaseFilename { get; private set; } = Default.TraceFileLogBaseFilename;

	/// <summary>
	/// The base filename to use for application file output. Serilog will target this file if/when
	/// rolls over until the number of actual log files complies with the policy setting <see cref="FileLogMaxFileCount"/>.
	/// </summary>
	[PolicyDescription("The base filename to use for application file-based logging output.")]
	public string ApplicationFileLogBaseFilename { get; private set; } = Default.ApplicationFileLogBaseFilename;

	/// <summary>
	/// If true, enables file logging, otherwise disables file logging.
	/// </summary>
	[PolicyDescription("If set, enables logging output to the directory and file specified by the FileLogDirectory and ApplicationFileLogBaseFilename settings.")]
	public bool FileLogEnable { get; private set; } = Default.FileLogEnable;

	/// <summary>
	/// If true, enables syslog logging, otherwise disables syslog logging.
	/// </summary>
	[PolicyDescription("If set, enables logging output to the syslog service.")]
	public bool SyslogEnable { get; private set; } = Default.SyslogEnable;

	/// <summary>
	/// (Linux) The directory to where the log files are written. Serilog will write to the base filename
	/// defined by the file output sink and append file rollover sequence numbers as required. If this
	/// directory does not exist, it is automatically created. Only one process can write to a file
	/// sink's files, so be careful logger configuration.
	/// </summary>
	[PolicyDescription("(Linux) The directory to where log files are stored.")]
	public string FileLogDirectoryLinux { get; private set; } = Default.FileLogDirectoryLinux;

	/// <summary>
	/// The maximum size in bytes a single log file may be before creating a rolled-over file.
	/// </summary>
	[PolicyDescription("The maximum size in bytes a single log file may grow to until it rolls over to a new log file with a \"_NNN\" suffix. Set to 0 to disable maximum log file size.")]
	public int FileLogMaxByteSize { get; private set; } = Default.FileLogMaxByteSize;

	/// <summary>
	/// The total number of log files that are maintained as log files are created as there are rolled-over. The
	/// total mumber of log files is capped at this value and the oldest log files are culled.
	/// </summary>
	[PolicyDescription("The maximum number of logs files that are preserved. Set to 0 to retain all log files.")]
	public int FileLogMaxFileCount { get; private set; } = Default.FileLogMaxFileCount;

	/// <summary>
	/// The file output sink's formatter output template. This policy setting is the template that is used by the file output sink
	/// to format each log event output. This policy setting supports numerous format items and field symbols that are documented
	/// here: https://github.com/serilog/serilog/wiki/Formatting-Output
	/// </summary>
	[PolicyDescription("The output logging template to use for file output in Serilog mark-up format.")]
	public string FileLogTemplate { get; private set; } = Default.FileLogTemplate;

	/// <summary>
	/// The minimum log event level to be logged. Any log events at the specified log event level or higher will be
	/// output. This setting affects all output sinks.
	/// </summary>
	[PolicyDescription("The minimum logging level to be output to the enabled output sinks.")]
	public LoggerPolicyLevel MinimumLogLevel { get; private set; } = Default.MinimumLogLevel;

	/// <summary>
	/// If true, enables Trace logging to the file specified by the TraceFileLogBaseFilename otherwise disables Trace logging.
	/// </summary>
	[PolicyDescription("(Diagnostic) If set, enables the developer logging output.")]
	public bool TraceLogEnable { get; private set; } = Default.TraceLogEnable;

	/// <summary>
	/// Constructs a new instance of <see cref="GlobalLoggerPolicy"/> given the other operating system policy instances it utilizes.
	/// </summary>
	/// <param name="systemPolicy">The SystemPolicy instance previously registered with the IOC dependency manager.</param>
	/// <param name="policyDictionary">The deserialized JSON policy file dictionary.</param>
	public GlobalLoggerPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary) :
		base(systemPolicy, policyDictionary)
	{ }
}
