namespace MivoRia.Agent.Foundation.Logging.Interfaces;

/// <summary>
/// Defines the contract for the application-wide logger policy. This logger policy is used to manage
/// all aspects of asynchronous logger sink output.
/// </summary>
public interface ILoggerPolicy
{
	/// <summary>
	/// The minimum severity (log per event level) in order for the associated <see cref="IAgentLogger"/> member method logging
	/// to be output.
	/// <para>
	/// NOTE: Requires the <see cref="ContainedInstanceAttribute" /> with the target instance's initial override setting assigned to <see cref="ServiceLifetime.Singleton" />.
	/// </para>
	/// </summary>
	LoggerPolicyLevel MinimumLogLevel { get; }
}

/// <summary>
/// Enumerates the severity levels of the agent log output.
/// </summary>
public enum LoggerPolicyLevel
{
	/// <summary>
	/// The member order is load-bearing: GlobalLogger uses the numeric value as an index into its
	/// level table, so new members or reordering must keep that table aligned.
	/// </summary>
	Verbose,
	Debug,
	Info,
	Warn,
	Error,
	Fatal
}
