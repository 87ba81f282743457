/*
 * Fallback converter that turns a policy string into any type that has a TypeDescriptor converter,
 * reporting format and unsupported-type failures through the returned tuple instead of throwing.
 */
using System;
using System.ComponentModel;

using MivoRia.Agent.Foundation.Policy.Interfaces;

namespace MivoRia.Agent.Foundation.Policy.Internal.Converters
{
    /// <summary>
    /// Attempts to convert using available TypeConverters
    /// </summary>
    internal class DefaultFrameworkConverter : IPolicyConverter
    {
        /// <summary>
        /// No type is refused up front; success stays true unless one of the two handled exceptions
        /// is caught.
        /// </summary>
        public (bool success, object convertedValue, string reason) TryConvert(string propName, Type propType, string value)
        {
            if (propName == null)
                throw new ArgumentNullException(nameof(propName));
            // Null was rejected just above; this check rejects "" and whitespace-only names.
            if (string.IsNullOrWhiteSpace(propName))
                throw new ArgumentOutOfRangeException("Cannot be empty or all-whitespace string", nameof(propName));
            if (propType == null)
                throw new ArgumentNullException(nameof(propType));
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            bool wasConversionSuccess = true;
            object convertedValue = null;
            string failureReason = null;

            try
            {
                // The invariant culture keeps parsing independent of the machine locale, so "1.5"
                // reads as one and a half on every system.
                convertedValue = TypeDescriptor.GetConverter(propType).ConvertFromInvariantString(value);
            }
            catch (Exception ex) when (ex is FormatException || ex.InnerException is FormatException)
            {
                // The filter also catches a FormatException wrapped as the inner exception, as
                // numeric TypeConverters throw it; any other exception type propagates to the
                // caller.
                failureReason =
            $"Input data is not in the correct format. {this.GetType().Name}.{propName} property's target type. " +
            $"Make sure that the destination property's type is convertible from string. {Environment.NewLine}" +
            $"Exception details: {propType.Name}{ex.ToString()}";

                wasConversionSuccess = false;
            }
            catch (NotSupportedException ex)
            {
                failureReason =
            $"Unable to convert configuration setting value '{value ?? "(null)"}' to {this.GetType().Name}.{propName} property's target type. The default policy value will be used " +
            $"instead. Make sure that the destination property's type is convertible from string. For custom types, you must implement a TypeConverter. " +
            $"Exception details: {propType.Name}{ex.ToString()}";
                wasConversionSuccess = false;
            }

            // On failure convertedValue stays null and reason holds the message; on success reason
            // is null.
            return (wasConversionSuccess, convertedValue, failureReason);
        }
    }
}
