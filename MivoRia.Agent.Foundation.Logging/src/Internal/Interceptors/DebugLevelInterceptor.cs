/*
 * Logs calls to non-public methods of a proxied target at Debug level. Each call gets one event
 * before it runs, carrying its named arguments, and one after it returns, carrying the return
 * value when the method is not void. The base class supplies a per-type logger that adds the
 * ClassName property.
 */
using Castle.DynamicProxy;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using Serilog.Events;
using System.Diagnostics;

namespace MivoRia.Agent.Foundation.Logging.Internal.Interceptors;

/// <summary>
/// Logging interception concrete implementation for the LoggerPolicyLevel = 1 logger policy value - Debug.
/// </summary>
internal class DebugLevelInterceptor : LoggingInterceptor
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
			// Public methods are skipped, and IsSpecialName also skips compiler-named members such
			// as property accessors and operators.
			var isLoggable = logger.IsEnabled(LogEventLevel.Debug)
							 && !methodInfo.IsSpecialName
							 && !methodInfo.IsPublic;

			if (isLoggable)
			{
				if ((invocation.Arguments?.Length ?? 0) > 0)
					logger.Debug("Calling {Method}({Arguments})", methodName, CollectArguments(methodInfo, invocation.Arguments!));
				else
					logger.Debug("Calling {Method}(void)", methodName);
			}

			invocation.Proceed();

			// This reuses the flag set before the call, so a return line only follows a logged
			// entry line; if Proceed throws, nothing more is logged here.
			if (isLoggable && methodInfo.ReturnType != typeof(void))
			{
				logger.Debug("{Method} returns {ReturnValue}", methodName, invocation.ReturnValue);
			}
		}
		finally { }
	}

	/// <summary>
	/// See <see cref="LoggingInterceptor(GlobalLogger)"/>
	/// </summary>
	public DebugLevelInterceptor(GlobalLogger globalLogger) :
		base(globalLogger)
	{ }
}
