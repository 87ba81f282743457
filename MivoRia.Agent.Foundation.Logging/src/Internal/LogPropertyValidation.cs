using System.Collections.Frozen;
using MivoRia.Agent.Foundation.Logging.Interfaces;

namespace MivoRia.Agent.Foundation.Logging.Internal;

/// <summary>
/// Provides validation helpers for structured log properties.
/// </summary>
internal static class LogPropertyValidation
{
	/// <summary>
	/// Category is excluded from the supported set, so a property named Category fails the support
	/// check before the reserved check is reached.
	/// </summary>
	private static readonly FrozenSet<string> SupportedDisplayProperties = LogPropertyNames.OrderedLogDisplayProperties
		.Where(propertyName => propertyName != LogPropertyNames.Category)
		.ToFrozenSet(StringComparer.Ordinal);

	/// <summary>
	/// LogSource is reserved because its value decides which file sink an event reaches.
	/// </summary>
	private static readonly FrozenSet<string> ReservedProperties = new[]
	{
		LogPropertyNames.Category,
		LogPropertyNames.LogSource
	}.ToFrozenSet(StringComparer.Ordinal);

	/// <summary>
	/// Validates the property names from a copied logger context.
	/// </summary>
	/// <param name="properties">The copied context properties.</param>
	internal static void ValidateContextProperties(IReadOnlyDictionary<string, object> properties)
	{
		// Each key must be a supported display name and must not be reserved; the first failing
		// key throws and stops the check.
		ArgumentNullException.ThrowIfNull(properties);

		foreach (var propertyName in properties.Keys)
		{
			ValidatePropertyName(propertyName);

			if (ReservedProperties.Contains(propertyName))
			{
				throw new InvalidOperationException($"Context property '{propertyName}' is reserved and cannot be supplied by a logger context.");
			}
		}
	}

	/// <summary>
	/// Validates one resolved set of explicit event properties.
	/// </summary>
	/// <param name="eventProperties">The positional event properties, if any.</param>
	/// <param name="contextPropertyNames">The names of context properties already applied to the event.</param>
	internal static void ValidateEventProperties(IReadOnlyCollection<ILogProperty> eventProperties, IReadOnlySet<string> contextPropertyNames)
	{
		ArgumentNullException.ThrowIfNull(eventProperties);
		ArgumentNullException.ThrowIfNull(contextPropertyNames);

		// Ordinal comparison, so names differing only in case count as distinct entries.
		var eventPropertyNames = new HashSet<string>(StringComparer.Ordinal);

		foreach (var eventProperty in eventProperties)
		{
			ArgumentNullException.ThrowIfNull(eventProperty);
			ValidatePropertyName(eventProperty.Name);

			if (ReservedProperties.Contains(eventProperty.Name))
			{
				throw new InvalidOperationException($"Event property '{eventProperty.Name}' is reserved and cannot be supplied by a log call.");
			}

			// An event property may not shadow a context property of the same name.
			if (contextPropertyNames.Contains(eventProperty.Name))
			{
				throw new InvalidOperationException($"Event property '{eventProperty.Name}' would replace a logger context property.");
			}

			// Set.Add returns false on a repeat, which is how a duplicate name within one call is
			// detected.
			if (!eventPropertyNames.Add(eventProperty.Name))
			{
				throw new InvalidOperationException($"Event property '{eventProperty.Name}' was supplied more than once.");
			}
		}
	}

	/// <summary>
	/// Validates that one property name is supported by the log format contract.
	/// </summary>
	/// <param name="propertyName">The property name to validate.</param>
	private static void ValidatePropertyName(string propertyName)
	{
		// An empty or null name is an argument error, kept apart from the unsupported-name error
		// below.
		if (string.IsNullOrEmpty(propertyName))
			throw new ArgumentException("The log property name cannot be null or empty.", nameof(propertyName));

		if (!SupportedDisplayProperties.Contains(propertyName))
		{
			throw new InvalidOperationException($"Property '{propertyName}' is not a supported log property.");
		}
	}
}
