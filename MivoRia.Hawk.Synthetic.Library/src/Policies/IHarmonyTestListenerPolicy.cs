/*
 * Policy contract that gives the listener's endpoint name as a read-only string.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Hawk.Synthetic.Library.Policies
{
    [PolicyDescription("Settings to control the behavior of the IHarmonyTestListener")]
    public interface IHarmonyTestListenerPolicy
    {
        string EndpointName { get; }
    }
}
