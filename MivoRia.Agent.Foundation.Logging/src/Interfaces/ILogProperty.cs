namespace MivoRia.Agent.Foundation.Logging.Interfaces;

/// <summary>
/// Represents one structured property in a log entry. A name/value association in a log event.
/// </summary>
public interface ILogProperty
{
	/// <summary>
	/// The name of the event property.
	/// </summary>
	string Name { get; }

	/// <summary>
	/// The value of the event property.
	/// </summary>
	object? Value { get; }
}
