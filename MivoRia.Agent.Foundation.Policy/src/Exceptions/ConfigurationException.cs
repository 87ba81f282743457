/*
 * Abstract root of the configuration exceptions, building one ApplicationException message from
 * the offending key, its raw value and a caller-supplied detail text.
 */
using System;

namespace MivoRia.Agent.Foundation.Policy.Exceptions
{
    /// <summary>
    /// The root configuration related exception which indicates the problem and the
    /// offending configuration setting.
    /// </summary>
    public abstract class ConfigurationException : ApplicationException
    {
        /// <summary>
        /// The full key is prefix and name joined with nothing between, so a prefix such as
        /// "MyAgent." must carry its own trailing dot.
        /// </summary>
        protected ConfigurationException(
            string policyKeyPrefix,
            string settingName,
            string policyValue,
            string additionalMessageDetails,
            Exception innerException = null) :
            base($"CONFIGURATION ERROR! The configuration setting {policyKeyPrefix}{settingName} value format is " +
                $"incorrect (\"{policyValue}\"). Verify the input data format is correct for the given configuration " +
                $"setting.{Environment.NewLine}{Environment.NewLine}DETAILS: {additionalMessageDetails}", innerException)
        {
        }
    }
}
