/*
 * Internal policy contract with one read-only flag. Per its description, the flag turns network
 * outage detection on or off for the whole agent instance.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Hawk.Synthetic.Library
{
    [PolicyDescription("Settings to control the criteria to determine if network outage detection logic is to be called or not.")]
    internal interface INetworkOutageDetectionEnabledDecoratorPolicy
    {
        /// <summary>
        /// Per the description, this flag applies whatever the node's network type is.
        /// </summary>
        [PolicyDescription("The master flag that enables or disables network outage detection logic for this Agent instance, regardless of current node network type.")]
        bool NetworkOutageDetectionEnabled { get; }
    }
}
