using Castle.DynamicProxy;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using Serilog;
using System.Diagnostics;
using System.Reflection;

namespace MivoRia.Agent.Foundation.Logging.Internal.Interceptors;

/// <summary>
/// Logging interceptor base class designed to be called by all Castle.Core built-in automatic logging level interceptors.
/// </summary>
[DebuggerStepThrough]
internal abstract class LoggingInterceptor : IInterceptor
{
	// Serilog global logger
	protected ILogger GlobalLogger { get; private set; }

	/// <summary>
	/// Dynamic proxy interception callback. Implementing classes of this base class support all automatic
	/// logging levels supported by this framework.
	/// </summary>
	/// <param name="invocation">See Castle.DynamicProxy.IInvocation.</param>
	public abstract void Intercept(IInvocation invocation);

	/// <summary>
	/// Given a method info reflection instance, collects the invocation's argument name/value pairs and returns an array
	/// of dictionary key/value pairs.
	/// </summary>
	protected KeyValuePair<string, object>[] CollectArguments(MethodInfo methodInfo, object[] arguments)
	{
		// The array is sized by the declared parameters while the loop runs over the actual
		// arguments, so both counts are expected to match.
		var parameterInfos = methodInfo.GetParameters();
		var argumentsKVArray = new KeyValuePair<string, object>[parameterInfos.Length];

		for (var index = 0; index < arguments.Length; ++index)
		{
			// Parameter names are paired by position, for example (string host, int port) called
			// with ("a", 5) gives host=a, port=5.
			argumentsKVArray[index] = KeyValuePair.Create(parameterInfos[index].Name!, arguments[index]);
		}

		return argumentsKVArray;
	}

	/// <summary>
	/// Retrieves the Serilog interface for the specified target type.
	/// </summary>
	protected ILogger GetOrAddLoggerForType(Type targetType)
	{
		// The logger is rebuilt on every call; ClassName carries the short type name used by the
		// output templates.
		var logger = GlobalLogger.ForContext(targetType).ForContext(LogPropertyNames.ClassName, targetType.Name);
		return logger;
	}

	/// <summary>
	/// Implementing constructor
	/// </summary>
	protected LoggingInterceptor(GlobalLogger globalLogger)
	{
		ArgumentNullException.ThrowIfNull(globalLogger);

		// The Serilog logger is captured once, so a later FlushLogger that clears
		// GlobalLogger.Logger does not reach this reference.
		GlobalLogger = globalLogger.Logger!;
	}
}
