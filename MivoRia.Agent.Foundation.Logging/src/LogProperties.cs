/*
 * Immutable, null-free array of per-event log properties passed to the logger methods. Create
 * converts a dictionary in its enumeration order. The constructor copies its input, so later edits
 * to the caller's array are not seen, and it throws if any element is null.
 */
using MivoRia.Agent.Foundation.Logging.Interfaces;

namespace MivoRia.Agent.Foundation.Logging;

public class LogProperties : IReadOnlyCollection<ILogProperty> {
    private readonly ILogProperty[] _properties;

    public static LogProperties Create(IReadOnlyDictionary<string, object?>? properties) {
        ArgumentNullException.ThrowIfNull(properties);

        // Sized from Count up front, so an empty dictionary gives a collection with Count 0; an
        // empty key makes LogProperty throw.
        var logProperties = new ILogProperty[properties.Count];
        var index = 0;

        foreach (var property in properties) logProperties[index++] = new LogProperty(property.Key, property.Value);

        return new LogProperties(logProperties);
    }

    public LogProperties(params ILogProperty[] properties) {
        ArgumentNullException.ThrowIfNull(properties);

        _properties = new ILogProperty[properties.Length];
        Array.Copy(properties, _properties, properties.Length);

        for (var index = 0; index < _properties.Length; index++)
            if (_properties[index] is null)
                throw new ArgumentException("The log property collection cannot contain a null property.", nameof(properties));
    }

    public int Count => _properties.Length;

    public IEnumerator<ILogProperty> GetEnumerator() {
        return ((IEnumerable<ILogProperty>)_properties).GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
        return _properties.GetEnumerator();
    }
}
