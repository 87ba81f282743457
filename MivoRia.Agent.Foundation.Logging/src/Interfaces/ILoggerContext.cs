namespace MivoRia.Agent.Foundation.Logging.Interfaces;

/// <summary>
/// Represents immutable contextual values and properties that can be applied to agent log events.
/// </summary>
public interface ILoggerContext
{
	/// <summary>
	/// Represents a log entry grouping value usually representing a domain or area of business or operational culture.
	/// </summary>
	string Category { get; }

	/// <summary>
	/// Gets the immutable context properties.
	/// </summary>
	IReadOnlyDictionary<string, object> Properties { get; }
}
