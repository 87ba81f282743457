using System;

namespace MivoRia.Agent.Foundation.Policy.Exceptions
{
    /// <summary>
    /// Exception indicating a configuration setting could not be set because it was outside of an enforced range.
    /// </summary>
    public class ConfigurationDataOutOfRangeException : ConfigurationException
    {
        /// <summary>
        /// Bounds are int only, so ranges for other numeric types must fit in int.
        /// </summary>
        public ConfigurationDataOutOfRangeException(
            string policyKeyPrefix,
            string settingName,
            string policyValue,
            Type policyValueType,
            int minimum,
            int maximum)
            : base(
            policyKeyPrefix,
            settingName,
            policyValue,
            "The supplied configuration setting value is not within the allowed range." +
            $"{Environment.NewLine}Minimum: {minimum}" +
            $"{Environment.NewLine}Maximum: {maximum}" +
            $"{Environment.NewLine}Type: ${policyValueType}",
            null)
        {
        }
    }
}
