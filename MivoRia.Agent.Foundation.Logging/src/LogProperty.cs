/*
 * Name and value pair for one event property. The name must be non-empty, although whitespace such
 * as " " is accepted; the value may be null.
 */
namespace MivoRia.Agent.Foundation.Logging;

public class LogProperty : Interfaces.ILogProperty {
    public LogProperty(string name, object? value) {
        if (string.IsNullOrEmpty(name))
            throw new ArgumentException("The log property name cannot be null or empty.", nameof(name));

        Name = name;
        Value = value;
    }

    public string Name { get; }

    public object? Value { get; }
}
