/*
 * Declares an internal policy contract with a single read-only setting, whose attributes carry the
 * human-readable descriptions of the policy and its value.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Dto.Internal.Policies
{
    [PolicyDescriptionAttribute("Policy setting MonitorsSupportingSpecialHostCharacters, controls the monitors allowed to support wildcard or other non-URI-safe characters in test URLs")]
    // ReSharper disable once UnusedMember.Global
    internal interface ITestSettingsConverterPolicy
    {
        /// <summary>
        /// A single enum-typed property stands for the whole comma-delimited list, so every listed
        /// name or value must combine into one AvailableMonitorTypeFlags value.
        /// </summary>
        [PolicyDescriptionAttribute("Monitor types supporting wildcard or other non-URI-safe characters in test URLs. The value is a comma-delimited list of unique names or values from the AvailableMonitorTypeFlags enum type.\nAny invalid or malformed entry resets the policy to its default value.")]
        AvailableMonitorTypeFlags MonitorsSupportingSpecialHostCharacters { get; }
    }
}
