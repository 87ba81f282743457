/*
 * Renders each Serilog event as one text line: an optional timestamp, a three-letter level tag, an
 * optional LogSource tag, the event's properties in LogPropertyNames.OrderedLogDisplayProperties
 * order, then the rendered message. Property values go through RenderProperty; an exception
 * follows on its own line, and each event ends with a line break.
 */
using System.IO;
using Serilog.Events;
using Serilog.Formatting;

namespace MivoRia.Agent.Foundation.Logging.Internal;

/// <summary>
/// One line per event: optional timestamp, short level, ordered display properties, message, then
/// exception on its own line.
/// </summary>
internal sealed class AgentLogFormatter : ITextFormatter {
    private readonly bool _includeTimestamp;
    private readonly bool _includeLogSource;

    public AgentLogFormatter(bool includeTimestamp = true, bool includeLogSource = false) {
        _includeTimestamp = includeTimestamp;
        _includeLogSource = includeLogSource;
    }

    public void Format(LogEvent logEvent, TextWriter output) {
        ArgumentNullException.ThrowIfNull(logEvent);
        ArgumentNullException.ThrowIfNull(output);

        if (_includeTimestamp) {
            // Local timestamp from the event offset with millisecond precision, for example
            // "2024-01-02 03:04:05.678".
            output.Write($"{logEvent.Timestamp:yyyy-MM-dd HH:mm:ss.fff} ");
        }

        output.Write($"[{ToShortLevel(logEvent.Level)}] ");

        // LogSource is not in the ordered display list, so this flag is the only way it is
        // printed; events lacking it print nothing here.
        if (_includeLogSource && logEvent.Properties.TryGetValue(LogPropertyNames.LogSource, out var logSource)) {
            output.Write($"[{LogPropertyNames.LogSource}: {RenderProperty(logSource)}] ");
        }

        WriteDisplayProperties(logEvent, output);

        output.Write(logEvent.RenderMessage());

        // Writing the exception object uses its ToString, so its type, message and stack trace
        // follow the message.
        if (logEvent.Exception is not null) {
            output.WriteLine();
            output.Write(logEvent.Exception);
        }

        output.WriteLine();
    }

    private static void WriteDisplayProperties(LogEvent logEvent, TextWriter output) {
        foreach (var propertyName in LogPropertyNames.OrderedLogDisplayProperties) {
            // Absent properties are skipped, so an event with none of the listed names adds
            // nothing between level and message.
            if (!logEvent.Properties.TryGetValue(propertyName, out var value))
                continue;

            // Category is written as "<Name> " without a label; other properties are written as
            // "[Name: value] ".
            if (propertyName == LogPropertyNames.Category) {
                output.Write('<');
                output.Write(RenderProperty(value));
                output.Write("> ");
                continue;
            }

            output.Write('[');
            output.Write(propertyName);
            output.Write(": ");
            output.Write(RenderProperty(value));
            output.Write("] ");
        }
    }

    private static string RenderProperty(LogEventPropertyValue value) {
        // Scalars print their raw value, so strings appear unquoted and a null scalar as empty;
        // other values use their own ToString.
        if (value is ScalarValue scalarValue)
            return scalarValue.Value?.ToString() ?? string.Empty;

        return value.ToString();
    }

    /// <summary>
    /// Levels outside the six known ones fall back to the upper-cased enum name.
    /// </summary>
    private static string ToShortLevel(LogEventLevel level) => level switch {
        LogEventLevel.Verbose => "VRB",
        LogEventLevel.Debug => "DBG",
        LogEventLevel.Information => "INF",
        LogEventLevel.Warning => "WRN",
        LogEventLevel.Error => "ERR",
        LogEventLevel.Fatal => "FTL",
        _ => level.ToString().ToUpperInvariant()
    };
}
