/*
 * Parses comma-separated key=value text into a dictionary keyed by MonitorSetId, with keys and
 * values converted through their TypeDescriptor converters. TryConvert rejects null or blank
 * arguments by throwing, then checks that the target property can hold the result before any
 * parsing happens. It then calls the virtual ConvertStringToMonitorSetsTable and maps its format,
 * overflow, unsupported-conversion and argument exceptions to a false result with a message.
 * Derived classes fix TValue and may override the parsing step.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Policy.Interfaces;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Policies.Converters
{
    /// <summary>
    /// Turns "key=value,key=value" text into a table keyed by MonitorSetId. Failures come back as a
    /// result tuple instead of being thrown.
    /// </summary>
    internal abstract class AbstractMonitorSetsTablePolicyConverter<TValue> : IPolicyConverter
    {
        /// <summary>
        /// Only bad arguments throw; conversion problems come back in the tuple.
        /// </summary>
        public (bool success, object convertedValue, string reason) TryConvert(string propName, Type propType, string value)
        {
            ArgumentNullException.ThrowIfNull(propName);

            // A null propName has already thrown ArgumentNullException, so this check only rejects
            // empty or whitespace names.
            if (string.IsNullOrWhiteSpace(propName))
                throw new ArgumentOutOfRangeException(nameof(propName), "Cannot be empty or all-whitespace string");

            ArgumentNullException.ThrowIfNull(propType);
            ArgumentNullException.ThrowIfNull(value);

            var expectedPropType = typeof(Dictionary<MonitorSetId, TValue>);

            // The property has to accept a Dictionary<MonitorSetId, TValue>, so a property typed
            // as the read-only interface passes this check too.
            if (!propType.IsAssignableFrom(expectedPropType))
            {
                // A mismatch returns before value is read, so even an empty value fails here.
                return (false, null, $"Type mismatch: Converter generates {expectedPropType.Name}, but property expects {propType.Name}.");
            }

            // Each catch below sets both the message and the flag, and convertedValue stays null
            // on every failure path.
            var isSuccess = true;
            object? convertedValue = null;
            string? errorMessage = null;

            try
            {
                // Duplicate keys make ToDictionary throw ArgumentException. For example, "1=5,1=6"
                // ends in the last catch as a format error.
                convertedValue = ConvertStringToMonitorSetsTable(value);
            }
            catch (FormatException ex)
            {
                errorMessage = $"Input data is not in the correct format to convert to {typeof(TValue).Name}. " +
                               $"Make sure the values in the dictionary string are valid. {Environment.NewLine}Exception details: {propType?.Name}{ex}";

                isSuccess = false;
            }
            catch (OverflowException ex)
            {
                errorMessage = $@"Value entry part overflows {typeof(TValue).Name} type bounds: {Environment.NewLine}Exception details: {ex.Message}";

                isSuccess = false;
            }
            catch (NotSupportedException ex)
            {
                errorMessage = $"Unable to convert configuration setting key entry to {nameof(MonitorSetId)} or value to {typeof(TValue).Name}. " +
                               $"Exception details: {propType.Name}{ex}";

                isSuccess = false;
            }
            catch (Exception ex) when (ex is ArgumentException || ex.InnerException is FormatException)
            {
                // The filter accepts any ArgumentException, or any exception whose inner exception
                // is a FormatException. Exception types outside all these catches are not handled
                // here and reach the caller.
                errorMessage = $"Input configuration setting value '{value}' is not in the correct format. " +
                               $"Exception details: {propType?.Name}{ex}";

                isSuccess = false;
            }

            // On success the reason is null.
            return (isSuccess, convertedValue, errorMessage);
        }


        /// <summary>
        /// The object returned is a Dictionary, which is the type that the check in TryConvert
        /// requires the property to accept.
        /// </summary>
        protected virtual IReadOnlyDictionary<MonitorSetId, TValue> ConvertStringToMonitorSetsTable(string value)
        {
            // An empty or whitespace-only setting gives an empty table rather than a failure.
            if (string.IsNullOrWhiteSpace(value))
            {
                return new Dictionary<MonitorSetId, TValue>();
            }

            // Both converters are looked up once per call and reused for every entry, and parsing
            // is culture-invariant. For example, with a decimal TValue, "1=2.5" parses the same
            // under every locale.
            var keyConverter = TypeDescriptor.GetConverter(typeof(MonitorSetId));
            var valueConverter = TypeDescriptor.GetConverter(typeof(TValue));

            // Entries split on ',' and then on '='; an entry without exactly one non-empty '='
            // part is dropped without error. For example, "1=5,bad,2=7" gives {1:5, 2:7}.
            return value.Split(',', StringSplitOptions.RemoveEmptyEntries)
                        .Select(capEntry => new
                        {
                            Entry = capEntry,
                            Parts = capEntry.Split('=', StringSplitOptions.RemoveEmptyEntries)
                        })
                        .Where(a => a.Parts.Length == 2)
                        .Select(a => new
                        {
                            Entry = a,
                            MonitorSet = (MonitorSetId)keyConverter.ConvertFromInvariantString(a.Parts[0].Trim())!
                        })
                        .Select(a => new
                        {
                            a.Entry,
                            a.MonitorSet,
                            ParsedValue = (TValue)valueConverter.ConvertFromInvariantString(a.Entry.Parts[1].Trim())!
                        })
                        .Select(a => KeyValuePair.Create(a.MonitorSet, a.ParsedValue))
                        .ToDictionary(kvp => kvp.Key,
                                      kvp => kvp.Value);
        }


        /// <summary>
        /// Protected, so only derived converters can be created.
        /// </summary>
        protected AbstractMonitorSetsTablePolicyConverter()
        {
        }
    }
}
