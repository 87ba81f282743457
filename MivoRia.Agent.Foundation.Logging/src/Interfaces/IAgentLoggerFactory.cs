namespace MivoRia.Agent.Foundation.Logging.Interfaces;

/// <summary>
/// <para>
/// Creates code-facing <see cref="IAgentLogger"/> instances for a generic type or an explicit logger context.
/// </para>
/// <para>
/// Resultant loggers implement <see cref="MivoRia.Agent.Foundation.Logging.Interfaces.IAgentLogger"/>
/// and are intercepted for <see cref="MivoRia.Agent.Foundation.Logging.Interfaces.ILoggerPolicy.MinimumLogLevel"/>
/// logging support. Public interfaces are also intercepted for <see cref="LoggerPolicyLevel.Info"/>, and errors thrown by public interfaces
/// are logged.
/// </para>
/// </summary>
public interface IAgentLoggerFactory
{
	/// <summary>
	/// Constructs a new logger instance for generic class type T.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <returns>Coded generic class instance T instantiation.</returns>
	IAgentLogger CreateLogger<T>();

	/// <summary>
	/// Creates a logger for a previously created immutable logger context.
	/// </summary>
	/// <param name="context">The immutable logger context created by the logger context factory.</param>
	/// <returns>A logger bound to the supplied context.</returns>
	IAgentLogger CreateLogger(ILoggerContext context);
}
