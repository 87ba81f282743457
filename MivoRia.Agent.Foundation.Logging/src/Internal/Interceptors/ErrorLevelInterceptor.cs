using Castle.DynamicProxy;
using System.Diagnostics;

namespace MivoRia.Agent.Foundation.Logging.Internal.Interceptors;

/// <summary>
/// Logging interception concrete implementation for the LoggerPolicyLevel = 4 logger policy value - Error.
/// </summary>
internal class ErrorLevelInterceptor : LoggingInterceptor
{
	/// <summary>
	/// See <see cref="LoggingInterceptor.Intercept(IInvocation)"/>
	/// </summary>
	[DebuggerStepThrough]
	public override void Intercept(IInvocation invocation)
	{
		// Yeah, kind of redundant, but keeps all same-level interceptors uniform
		invocation.Proceed();
	}

	/// <summary>
	/// See <see cref="LoggingInterceptor(GlobalLogger)"/>
	/// </summary>
	public ErrorLevelInterceptor(GlobalLogger globalLogger) :
		base(globalLogger)
	{ }
}
