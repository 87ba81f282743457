/*
 * Builds a logger from an ILoggerContext: the explicit logger, then the context's Category, then
 * one fixed property for each context entry. The context's keys also go to the base class as its
 * context property names, and every call's event properties are validated against them.
 */
using MivoRia.Agent.Foundation.Logging.Interfaces;

namespace MivoRia.Agent.Foundation.Logging.Internal;

internal sealed class ContextualAgentLogger : AbstractAgentLogger {
    public ContextualAgentLogger(GlobalLogger globalLogger, ILoggerContext context)
        : base(CreateLogger(globalLogger, context), GetContextPropertyNames(context)) {
    }

    private static Serilog.ILogger CreateLogger(GlobalLogger globalLogger, ILoggerContext context) {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(context.Properties);
        LogPropertyValidation.ValidateContextProperties(context.Properties);

        var logger = CreateExplicitLogger(globalLogger)
            .ForContext(LogPropertyNames.Category, context.Category, destructureObjects: false);

        foreach (var property in context.Properties)
            logger = logger.ForContext(property.Key, property.Value, destructureObjects: false);

        return logger;
    }

    private static IEnumerable<string> GetContextPropertyNames(ILoggerContext context) {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(context.Properties);
        // CreateLogger is evaluated first among the base constructor arguments, so a null context
        // has already thrown by the time this runs.
        return context.Properties.Keys;
    }
}
