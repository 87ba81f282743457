/*
 * Exception for a setting whose string could not be converted to its target type; it hands prefix,
 * name and raw value to ConfigurationException and supplies detail text naming the destination
 * type.
 */
using System;

namespace MivoRia.Agent.Foundation.Policy.Exceptions
{
    /// <summary>
    /// Exception indicating a configuration setting could not be parsed from its string format
    /// to its desired type.
    /// </summary>
    public class ConfigurationDataFormatException : ConfigurationException
    {
        /// <summary>
        /// The inner exception is the conversion failure itself, kept so its own message and stack
        /// trace stay reachable from this wrapper.
        /// </summary>
        public ConfigurationDataFormatException(
            string policyKeyPrefix,
            string settingName,
            string policyValue,
            Type policyValueType,
            Exception innerException)
            : base(
            policyKeyPrefix,
            settingName,
            policyValue,
            $"The supplied configuration setting value is not convertible to type {policyValueType}. " +
            $"Either the supplied input string is not in the correct format for the destination type or the " +
            $"destination type does not support conversion from a string. The latter case may indicate a " +
            $"programming error exists in the code.",
            innerException)
        {
        }
    }
}
