namespace MivoRia.Agent.Foundation.Logging.Interfaces;

/// <summary>
/// Defines the contract for the application-wide logger policy. This global logger policy is used to manage
/// all aspects of logger sink output and severity operation of <see cref="IAgentLogger"/> instances.
/// </summary>
public interface IGlobalLoggerPolicy : ILoggerPolicy
{
	// Base API - see GlobalLoggerPolicy for parameter documentation
	
	/// <summary>
	/// The output template to use for the Serilog console output sink.
	/// </summary>
	string ConsoleLogTemplate { get; }

	/// <summary>
	/// The base filename to use for trace file output.
	/// </summary>
	string TraceFileLogBaseFilename { get; }

	/// <summary>
	/// The base filename to use for application file output.
	/// </summary>
	string ApplicationFileLogBaseFilename { get; }
	
	/// <summary>
	/// Whether (true) or not (false) to enable file logging, via the Serilog file output sink.
	/// </summary>
	bool FileLogEnable { get; }

	/// <summary>
	/// Whether (true) or not (false) to enable syslog logging, via the Serilog syslog output sink.
	/// </summary>
	bool SyslogEnable { get; }
		
	/// <summary>
	/// (Linux) The directory to where the log files are written.
	/// This directory must already exist and the agent must have write permission to this directory.
	/// </summary>
	string FileLogDirectoryLinux { get; }

	/// <summary>
	/// The maximum size in bytes a single log file may be before creating a rolled-over file.
	/// </summary>
	int FileLogMaxByteSize { get; }

	/// <summary>
	/// The total number of log files that are maintained as log files are created as there are rolled-over. The
	/// total number of log files is capped at this value and the oldest log files are culled.
	/// </summary>
	int FileLogMaxFileCount { get; }

	/// <summary>
	/// The output template to use for the Serilog file output sink.
	/// </summary>
	string FileLogTemplate { get; }

	/// <summary>
	/// Whether (true) or not (false) to enable developer (Trace) file logging, via the Serilog file output sink.
	/// </summary>
	bool TraceLogEnable { get; }
}
