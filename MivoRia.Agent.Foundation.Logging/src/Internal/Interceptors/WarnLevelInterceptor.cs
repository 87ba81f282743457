using Castle.DynamicProxy;
using System.Diagnostics;

namespace MivoRia.Agent.Foundation.Logging.Internal.Interceptors;

/// <summary>
/// Logging interception concrete implementation for the LoggerPolicyLevel = 3 logger policy value - Warn.
/// </summary>
internal class WarnLevelInterceptor : LoggingInterceptor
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
	public WarnLevelInterceptor(GlobalLogger globalLogger) :
		base(globalLogger)
	{ }
}
