using Castle.DynamicProxy;
using System.Diagnostics;

namespace MivoRia.Agent.Foundation.Logging.Internal.Interceptors;

/// <summary>
/// Logging interception concrete implementation for the LoggerPolicyLevel = 5 logger policy value - Fatal.
/// </summary>
internal class FatalLevelInterceptor : LoggingInterceptor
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
	public FatalLevelInterceptor(GlobalLogger globalLogger) :
		base(globalLogger)
	{ }
}
