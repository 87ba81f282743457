/*
 * Forwards the Info, Warning and Error calls to a Serilog logger built by a subclass, converting
 * the policy level to a Serilog level on the way. Calls that carry event properties go through
 * ApplyEventProperties first. It validates them against the context property names the subclass
 * declared, then stacks them onto a child logger for that call only, so the shared _logger is
 * never changed. Subclasses build that shared logger starting from CreateExplicitLogger.
 */
using MivoRia.Agent.Foundation.Logging.Interfaces;
using System.Collections.Frozen;
using Serilog;
using Serilog.Events;

namespace MivoRia.Agent.Foundation.Logging.Internal;

internal abstract class AbstractAgentLogger : IAgentLogger {
    /// <summary>
    /// Value stored under LogPropertyNames.LogSource on each logger built by CreateExplicitLogger.
    /// </summary>
    private const string ExplicitLogSource = "Explicit";

    private readonly ILogger _logger;
    /// <summary>
    /// Frozen once in the constructor with ordinal comparison, so TestId and testid count as
    /// different names; the single-argument constructor leaves it empty.
    /// </summary>
    private readonly IReadOnlySet<string> _contextPropertyNames;

    protected AbstractAgentLogger(ILogger serilogGlobalLogger) : this(serilogGlobalLogger, Array.Empty<string>()) {
    }

    protected AbstractAgentLogger(ILogger serilogGlobalLogger, IEnumerable<string> contextPropertyNames) {
        _logger = serilogGlobalLogger ?? throw new ArgumentNullException(nameof(serilogGlobalLogger));
        ArgumentNullException.ThrowIfNull(contextPropertyNames);
        // ToFrozenSet takes a snapshot, so later changes to the caller's sequence do not reach the
        // set, and duplicate names collapse to one entry.
        _contextPropertyNames = contextPropertyNames.ToFrozenSet(StringComparer.Ordinal);
    }

    public void Info(string messageTemplate, params object?[] propertyValues) =>
        Log(LoggerPolicyLevel.Info, messageTemplate, propertyValues);

    public void Info(string messageTemplate, LogProperties? eventProperties, params object?[] propertyValues) =>
        Log(LoggerPolicyLevel.Info, messageTemplate, eventProperties, propertyValues);

    public void Warning(string messageTemplate, params object?[] propertyValues) =>
        Log(LoggerPolicyLevel.Warn, messageTemplate, propertyValues);

    public void Warning(string messageTemplate, LogProperties? eventProperties, params object?[] propertyValues) =>
        Log(LoggerPolicyLevel.Warn, messageTemplate, eventProperties, propertyValues);

    public void Error(string messageTemplate, Exception exception, params object?[] propertyValues) =>
        Log(LoggerPolicyLevel.Error, exception, messageTemplate, propertyValues);

    public void Error(string messageTemplate, Exception exception, LogProperties? eventProperties, params object?[] propertyValues) =>
        Log(LoggerPolicyLevel.Error, exception, messageTemplate, eventProperties, propertyValues);

    public void Error(string messageTemplate, params object?[] propertyValues) =>
        Log(LoggerPolicyLevel.Error, messageTemplate, propertyValues);

    public void Error(string messageTemplate, LogProperties? eventProperties, params object?[] propertyValues) =>
        Log(LoggerPolicyLevel.Error, messageTemplate, eventProperties, propertyValues);

    /// <summary>
    /// Plain path with no validation and no child logger: the event goes straight to the shared
    /// logger.
    /// </summary>
    private void Log(LoggerPolicyLevel level, string messageTemplate, params object?[] propertyValues)
        => _logger.Write(ToSerilogLogLevel(level), messageTemplate, propertyValues);

    /// <summary>
    /// Both Info, Warning and Error overloads that take event properties but no exception end up
    /// here; the extra properties apply to this one event only.
    /// </summary>
    private void Log(LoggerPolicyLevel level, string messageTemplate, LogProperties eventProperties, params object?[] propertyValues) {
        var logger = ApplyEventProperties(eventProperties);
        logger.Write(ToSerilogLogLevel(level), messageTemplate, propertyValues);
    }

    private void Log(LoggerPolicyLevel level, Exception exception, string messageTemplate, params object?[] propertyValues)
        => _logger.Write(ToSerilogLogLevel(level), exception, messageTemplate, propertyValues);

    private void Log(
        LoggerPolicyLevel level,
        Exception exception,
        string messageTemplate,
        IReadOnlyCollection<ILogProperty>? eventProperties,
        params object?[] propertyValues
    ) {
        var logger = ApplyEventProperties(eventProperties);
        logger.Write(ToSerilogLogLevel(level), exception, messageTemplate, propertyValues);
    }

    /// <summary>
    /// Validation runs before any property is attached. Each ForContext wraps the previous logger,
    /// so two properties give a chain of two child loggers over _logger. Values are captured
    /// without destructuring, as scalars rather than structured objects.
    /// </summary>
    private ILogger ApplyEventProperties(IReadOnlyCollection<ILogProperty>? eventProperties) {
        LogPropertyValidation.ValidateEventProperties(eventProperties, _contextPropertyNames);

        var logger = _logger;
        foreach (var property in eventProperties!)
            logger = logger.ForContext(property.Name, property.Value, destructureObjects: false);

        return logger;
    }

    /// <summary>
    /// AgentLogger and ContextualAgentLogger both build on this logger, so their events carry
    /// LogSource set to Explicit ahead of the category and context properties.
    /// </summary>
    protected static ILogger CreateExplicitLogger(GlobalLogger globalLogger) {
        ArgumentNullException.ThrowIfNull(globalLogger);
        return globalLogger.Logger.ForContext(LogPropertyNames.LogSource, ExplicitLogSource, destructureObjects: false);
    }

    /// <summary>
    /// Maps one to one, for example Warn to Warning and Info to Information; any value outside the
    /// six named members throws ArgumentOutOfRangeException.
    /// </summary>
    private static LogEventLevel ToSerilogLogLevel(LoggerPolicyLevel level) => level switch {
        LoggerPolicyLevel.Verbose => LogEventLevel.Verbose,
        LoggerPolicyLevel.Debug => LogEventLevel.Debug,
        LoggerPolicyLevel.Info => LogEventLevel.Information,
        LoggerPolicyLevel.Warn => LogEventLevel.Warning,
        LoggerPolicyLevel.Error => LogEventLevel.Error,
        LoggerPolicyLevel.Fatal => LogEventLevel.Fatal,
        _ => throw new ArgumentOutOfRangeException(nameof(level), level, "Unsupported logger policy level.")
    };
}
