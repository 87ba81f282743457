/*
 * Logs each public, non-accessor call on a proxied target at Information level. The named
 * arguments are logged before the call proceeds, and the return value is logged afterwards when
 * the method is not void.
 */
using Castle.DynamicProxy;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using Serilog.Events;
using System.Diagnostics;

namespace MivoRia.Agent.Foundation.Logging.Internal.Interceptors;

/// <summary>
/// Logging interception concrete implementation for the LoggerPolicyLevel = 2 logger policy value - Info.
/// </summary>
internal class InfoLevelInterceptor : LoggingInterceptor
{
	/// <summary>
	/// See <see cref="LoggingInterceptor.Intercept(IInvocation)"/>
	/// </summary>
	[DebuggerStepThrough]
	public override void Intercept(IInvocation invocation)
	{
		try
		{
			var methodInfo = invocation.Method;
			var methodName = methodInfo.Name;
			var logger = GetOrAddLoggerForType(invocation.TargetType);
			// Only public methods qualify, so non-public helpers called through the proxy produce
			// no entries at this level.
			var isLoggable = logger.IsEnabled(LogEventLevel.Information)
							 && !methodInfo.IsSpecialName
							 && methodInfo.IsPublic;

			if (isLoggable)
			{
				// A null or empty argument array is logged as "(void)", while CollectArguments
				// pairs each argument with its parameter name by position.
				if ((invocation.Arguments?.Length ?? 0) > 0)
					logger.Information("Calling {Method}({Arguments})", methodName, CollectArguments(methodInfo, invocation.Arguments!));
				else
					logger.Information("Calling {Method}(void)", methodName);
			}

			invocation.Proceed();

			if (isLoggable && methodInfo.ReturnType != typeof(void))
			{
				logger.Information("{Method} returns {ReturnValue}", methodName, invocation.ReturnValue);
			}
		}
		finally { }
	}

	/// <summary>
	/// See <see cref="LoggingInterceptor(GlobalLogger)"/>
	/// </summary>
	public InfoLevelInterceptor(GlobalLogger globalLogger) :
		base(globalLogger)
	{ }
}
