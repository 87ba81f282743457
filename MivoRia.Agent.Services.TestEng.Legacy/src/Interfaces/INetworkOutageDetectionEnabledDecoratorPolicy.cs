using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Legacy.Interfaces
{
    /// <summary>
    /// Settings to control the criteria to determine if network outage detection logic is to be called or not.
    /// <para />
    /// Following criterias are considered to determine if network outage detection logic is to be called or not:
    /// <para /> 1) Agent setting to enable/disable network outage detection logic. This setting only enabled the execution of network outage detection logic but if the output of network outage detection logic is not used then it doesn't serve any purpose.
    /// <para /> 2) The setting of <see cref="INetworkOutageDetectorFilterPolicy"/> Policy.
    /// <para /> Here is the logic to determine if network outage detection logic is to be called or not:
    /// <para /> 1) If the policy is disabled then don't execute network outage detection logic.
    /// <para /> 2) If policy is enabled, then only execute the network outage detection logic for the node device types (like external node) for which the node network type is (like bbl).
    /// </summary>
    [PolicyDescription("Settings to control the criteria to determine if network outage detection logic is to be called or not.")]
    internal interface INetworkOutageDetectionEnabledDecoratorPolicy
    {
        /// <summary>
        /// The master flag that enables or disables network outage detection logic for this Agent instance, regardless of current node network type.
        /// </summary>
        [PolicyDescription("The master flag that enables or disables network outage detection logic for this Agent instance, regardless of current node network type.")]
        bool NetworkOutageDetectionEnabled { get; }
    }
}
