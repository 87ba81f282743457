/*
 * Creates a new logger on each call, all sharing one GlobalLogger: per type through
 * AgentLogger<T>, or per context through ContextualAgentLogger, which rejects a null context.
 */
using MivoRia.Agent.Foundation.Logging.Interfaces;

namespace MivoRia.Agent.Foundation.Logging.Internal;

internal sealed class AgentLoggerFactory : IAgentLoggerFactory {
    private readonly GlobalLogger _globalLogger;

    public AgentLoggerFactory(GlobalLogger globalLogger) {
        ArgumentNullException.ThrowIfNull(globalLogger);
        _globalLogger = globalLogger;
    }

    public IAgentLogger CreateLogger<T>() => new AgentLogger<T>(_globalLogger);

    public IAgentLogger CreateLogger(ILoggerContext context) => new ContextualAgentLogger(_globalLogger, context);
}
