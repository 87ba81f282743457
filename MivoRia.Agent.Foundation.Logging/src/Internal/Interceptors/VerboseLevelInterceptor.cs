/*
 * Logs property accessor traffic at Verbose level. A setter call is logged with its first argument
 * before the call proceeds, and a getter call is logged with its returned value afterwards. Any
 * exception from the intercepted call is logged and then rethrown.
 */
using Castle.DynamicProxy;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using Serilog.Events;
using System.Diagnostics;

namespace MivoRia.Agent.Foundation.Logging.Internal.Interceptors;

/// <summary>
/// Logging interception concrete implementation for the LoggerPolicyLevel = 0 logger policy value - Verbose.
/// </summary>
internal class VerboseLevelInterceptor : LoggingInterceptor
{
	// Local constants
	private const string PropertyGetterPrefix = "get_";
	/// <summary>
	/// Accessor method names carry these prefixes, so slicing off the prefix length turns set_Name
	/// into Name.
	/// </summary>
	private const string PropertySetterPrefix = "set_";

	/// <summary>
	/// See <see cref="LoggingInterceptor.Intercept(IInvocation)"/>
	/// </summary>
	[DebuggerStepThrough]
	public override void Intercept(IInvocation invocation)
	{
		var logger = GetOrAddLoggerForType(invocation.TargetType);
		var methodInfo = invocation.Method;
		var methodName = methodInfo.Name;
		var isLoggable = logger.IsEnabled(LogEventLevel.Verbose);

		try
		{
			// Setters are logged before Proceed and getters after it, because ReturnValue holds
			// the getter's result only once the call has run.
			if (isLoggable && methodInfo.IsSpecialName && methodName.StartsWith(PropertySetterPrefix))
			{
				logger.Verbose("Setting property {PropertyName} with {Argument}", methodName[PropertySetterPrefix.Length..], invocation.Arguments[0]);
			}

			invocation.Proceed();

			if (isLoggable && methodInfo.IsSpecialName && methodName.StartsWith(PropertyGetterPrefix))
			{
				logger.Verbose("Getting property {PropertyName}: {ReturnValue}", methodName[PropertyGetterPrefix.Length..], invocation.ReturnValue);
			}
		}
		catch (Exception exception)
		{
			// isLoggable is computed outside the try so it is available here, and throw; rethrows
			// the original exception with its stack trace intact.
			if (isLoggable) logger.Verbose(exception, "Exception thrown by {Method}", methodName);
			throw;
		}
	}

	/// <summary>
	/// See <see cref="LoggingInterceptor(GlobalLogger)"/>
	/// </summary>
	public VerboseLevelInterceptor(GlobalLogger globalLogger) :
		base(globalLogger)
	{ }
}
