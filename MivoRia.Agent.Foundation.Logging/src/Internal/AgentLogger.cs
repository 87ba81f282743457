/*
 * Builds the logger for type T from the explicit logger, adding Serilog's SourceContext for T and
 * Category set to T's short name, for example Foo or List`1.
 */
namespace MivoRia.Agent.Foundation.Logging.Internal;

internal sealed class AgentLogger<T> : AbstractAgentLogger {
    public AgentLogger(GlobalLogger globalLogger) : base(CreateLogger(globalLogger)) {
    }

    private static Serilog.ILogger CreateLogger(GlobalLogger globalLogger) {
        return CreateExplicitLogger(globalLogger)
            .ForContext<T>()
            .ForContext(LogPropertyNames.Category, typeof(T).Name, destructureObjects: false);
    }
}
