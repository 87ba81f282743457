using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Foundation.Platform;
using Serilog;
using Serilog.Events;

namespace MivoRia.Agent.Foundation.Logging.Internal;

/// <summary>
/// This class serves as the single-instance global logger. An instance of <see cref="GlobalLogger"/>
/// is registered with the IOC dependency manager singleton and must be injected in the class constructor as a dependency.
/// </summary>
internal class GlobalLogger
{
	/// <summary>
	/// Events whose "LogSource" property equals this value, compared ordinally, go to the
	/// application file and syslog; every other event goes to the trace file.
	/// </summary>
	private const string ExplicitLogSource = "Explicit";

	/// <summary>
	/// The Serilog ILogger instance.
	/// </summary>
	public ILogger? Logger { get; private set; }

	/// <summary>
	/// A list of delegates indexed by the value of the <see cref="LoggerPolicyLevel"/> enum that, when
	/// invoked, configures the specified logging level value in the <see cref="LoggerConfiguration"/> instance.
	/// </summary>
	private static readonly Func<LoggerConfiguration, LoggerConfiguration>[] LogLevelTable =
	[
		(verboseConfig_) => verboseConfig_.MinimumLevel.Verbose(),
		(debugConfig_) => debugConfig_.MinimumLevel.Debug(),
		(infoConfig_) => infoConfig_.MinimumLevel.Information(),
		(warnConfig_) => warnConfig_.MinimumLevel.Warning(),
		(errorConfig_) => errorConfig_.MinimumLevel.Error(),
		(fatalConfig_) => fatalConfig_.MinimumLevel.Fatal()
	];

	/// <summary>
	/// Constructs a new instance of <see cref="GlobalLogger"/> given the policy manager to configure the logger.
	/// </summary>
	/// <param name="policy">The GlobalLoggerPolicy instance previously registered with the IOC dependency manager.</param>
	/// <param name="osInfo">The IOperatingSystemInfo instance previously registered with the IOC dependency manager.</param>
	public GlobalLogger(IGlobalLoggerPolicy policy, IOperatingSystemInfo osInfo)
	{
		// Both dependencies are checked before any sink is built, so a missing policy fails here
		// and not inside the configuration wrapper.
		ArgumentNullException.ThrowIfNull(policy);
		ArgumentNullException.ThrowIfNull(osInfo);

		// Logger is assigned before the exit handler is registered, so the handler never sees an
		// unset logger from this constructor.
		Logger = CreateLogger(policy, osInfo);
		RegisterProcessExitHandler();
	}

	/// <summary>
	/// Called on normal application exit and flushes the logger to ensure buffered logging events are output.
	/// </summary>
	private void CurrentDomain_ProcessExit(object? sender, EventArgs e)
	{
		// Disposing the logger is what drains the async file wrappers; without it, events still
		// queued at exit can be lost.
		FlushLogger();
	}

	/// <summary>
	/// Given the GlobalLoggerPolicy values, create a new Serilog instance.
	/// </summary>
	/// <param name="osInfo">The IOperatingSystemInfo instance previously registered with the IOC dependency manager.</param>
	private ILogger CreateLogger(IGlobalLoggerPolicy policy, IOperatingSystemInfo osInfo)
	{
		ILogger? logger = null;

		try
		{
			// Begin configuring the logger. Start with the console as an output
			var config = new LoggerConfiguration();
			// The console sink takes every event regardless of LogSource, so it sees both explicit
			// and trace output.
			config.WriteTo.Console(outputTemplate: policy.ConsoleLogTemplate).Enrich.FromLogContext();
			// The enum value indexes LogLevelTable directly, so the table order must match
			// LoggerPolicyLevel (Verbose = 0 ... Fatal = 5); a value outside 0..5 throws
			// IndexOutOfRangeException, which the catch below wraps.
			LogLevelTable[(int)policy.MinimumLogLevel](config);

			// Add any optional Serilog sinks
			ConfigureTraceLogging(config, policy);
			// Each optional sink is a filtered sub-logger, so its filter applies to that branch
			// only and the console is unaffected.
			ConfigureLogging(config, policy);
			ConfigureSyslog(config, policy);

			// Build the logger
			logger = config.CreateLogger();
		}
		catch (Exception e)
		{
			// Any failure while building, including a bad template or level index, is surfaced as
			// one InvalidOperationException with the cause kept as the inner exception.
			throw new InvalidOperationException("One or more of the logger configuration settings is incorrect or an internal integrity check has failed. See the inner exception for details.", e);
		}

		return logger;
	}

	/// <summary>
	/// Empty and dispose of the logger.
	/// </summary>
	private void FlushLogger()
	{
		(Logger as IDisposable)?.Dispose();
		// Clearing the reference after disposal makes later null-conditional use of Logger skip
		// logging instead of writing to a disposed logger.
		Logger = null;
	}

	/// <summary>
	/// Register the <see cref="CurrentDomain_ProcessExit(object?, EventArgs)"/> event handler to flush/empty
	/// the logger.
	/// </summary>
	private void RegisterProcessExitHandler()
	{
		// The handler holds this instance alive for the process lifetime; registering twice would
		// dispose the logger twice at exit.
		AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;
	}

	/// <summary>
	/// Configure Serilog for logging output.
	/// </summary>
	/// <param name="loggerConfig">The logger's configuration instance.</param>
	/// <param name="policy">The GlobalLoggerPolicy instance previously registered with the IOC dependency manager.</param>
	private static void ConfigureLogging(LoggerConfiguration loggerConfig, IGlobalLoggerPolicy policy)
	{
		if (policy.FileLogEnable)
		{
			loggerConfig.WriteTo.Logger(applicationLogConfig =>
			{
				// Only explicit events reach the application file; trace events are kept out of
				// it.
				applicationLogConfig.Filter.ByIncludingOnly(IsExplicitLogEvent);
				var logFilePath = Path.Combine(policy.FileLogDirectoryLinux, policy.ApplicationFileLogBaseFilename);
				// A policy value of 0 becomes null, which Serilog reads as no size limit; the
				// default 5 * 1024 * 1024 = 5242880 bytes rolls to a new file at that size.
				int? fileSizeLimitBytes = policy.FileLogMaxByteSize != 0 ? policy.FileLogMaxByteSize : null;
				// A policy value of 0 becomes null, so every rolled file is retained; otherwise
				// the oldest files beyond the count are deleted.
				int? retainedFileCountLimit = policy.FileLogMaxFileCount != 0 ? policy.FileLogMaxFileCount : null;

				// Make access to the file sink asynchronous
				applicationLogConfig.WriteTo.Async(fileSinkConfig =>
				{
					var formatter = new AgentLogFormatter(includeLogSource: true);
					fileSinkConfig.File( // No shared access - no need to buffer 
						formatter, logFilePath, LogEventLevel.Verbose, fileSizeLimitBytes,
						shared: false, buffered: false, rollingInterval: RollingInterval.Hour, rollOnFileSizeLimit: true,
						retainedFileCountLimit: retainedFileCountLimit);
				});
			});
		}
	}

	/// <summary>
	/// Configure Serilog for Trace output.
	/// </summary>
	private static void ConfigureTraceLogging(LoggerConfiguration loggerConfig, IGlobalLoggerPolicy policy)
	{
		if (policy.TraceLogEnable)
		{
			loggerConfig.WriteTo.Logger(traceLogConfig =>
			{
				// This is the exact complement of the application filter, so each event lands in
				// one of the two files and never both.
				traceLogConfig.Filter.ByExcluding(IsExplicitLogEvent);
				// Both file sinks share FileLogDirectoryLinux, so the two base filenames must
				// differ or the sinks would contend for the same files.
				var traceLogFilePath = Path.Combine(policy.FileLogDirectoryLinux, policy.TraceFileLogBaseFilename);
				ConfigureTraceFileSink(traceLogConfig, traceLogFilePath, policy);
			});
		}
	}

	/// <summary>
	/// Configure Serilog for syslog output.
	/// </summary>
	private static void ConfigureSyslog(LoggerConfiguration loggerConfig, IGlobalLoggerPolicy policy)
	{
		// Syslog receives only explicit events, formatted without the log source field.
		if (policy.SyslogEnable)
		{
			loggerConfig.WriteTo.Logger(syslogConfig =>
			{
				syslogConfig.Filter.ByIncludingOnly(IsExplicitLogEvent);
				syslogConfig.WriteTo.LocalSyslog("MivoRia", formatter: new AgentLogFormatter(includeLogSource: false));
			});
		}
	}

	/// <summary>
	/// Returns whether a log event represents explicitly logged application output rather than
	/// automatically captured Trace .NET runtime output.
	/// </summary>
	/// <param name="logEvent">The Serilog log event.</param>
	/// <returns>True if <paramref name="logEvent"/> represents an explicit application log; otherwise, false.</returns>
	private static bool IsExplicitLogEvent(LogEvent logEvent)
	{
		ArgumentNullException.ThrowIfNull(logEvent);

		// The match requires a scalar string value; a missing property, a non-string value or a
		// different case all count as trace output.
		return logEvent.Properties.TryGetValue("LogSource", out var logSourceValue) &&
			logSourceValue is ScalarValue { Value: string logSource } &&
			string.Equals(logSource, ExplicitLogSource, StringComparison.Ordinal);
	}

	/// <summary>
	/// Configures a trace-only file sink inside an existing filtered Serilog logger configuration.
	/// </summary>
	/// <param name="loggerConfig">The Serilog configuration for the filtered trace-log branch.</param>
	/// <param name="logFilePath">The normalized trace-log file path.</param>
	/// <param name="policy">The loaded logger policy.</param>
	private static void ConfigureTraceFileSink(LoggerConfiguration loggerConfig, string logFilePath, IGlobalLoggerPolicy policy)
	{
		// Get the configured log event byte size or null if not defined
		int? fileSizeLimitBytes = policy.FileLogMaxByteSize != 0 ? policy.FileLogMaxByteSize : null;

		// Get the configured retained log file limit or null if not defined
		int? retainedFileCountLimit = policy.FileLogMaxFileCount != 0 ? policy.FileLogMaxFileCount : null;

		// Make access to the file sink asynchronous
		loggerConfig.WriteTo.Async(fileSinkConfig =>
		{
			// Unlike the application file, the trace file uses the plain text template from the
			// policy rather than the agent formatter.
			var outputTemplate = policy.FileLogTemplate;
			fileSinkConfig.File( // No shared access - no need to buffer 
				logFilePath, LogEventLevel.Verbose, outputTemplate,
				fileSizeLimitBytes: fileSizeLimitBytes, shared: false, buffered: false,
				rollingInterval: RollingInterval.Hour, rollOnFileSizeLimit: true, retainedFileCountLimit: retainedFileCountLimit);
		});
	}
}
