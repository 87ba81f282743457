/*
 * Policy contract for the filter that decides a global network outage for the agent. It sets how
 * many top-level domain servers must fail within one DNS-TRACE result to trigger that condition.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Hawk.Synthetic.Library.Policies
{
    [PolicyDescription("Settings to control the behavior of the NetworkOutageDetectorFilter object that is used to determine global network outage condition for the entire Agent.")]
    public interface INetworkOutageDetectorFilterPolicy
    {
        /// <summary>
        /// A plain int. The description requires a non-zero positive count, for example 2 meaning
        /// at least two failing entries in one result.
        /// </summary>
        [PolicyDescription("The minimum number of GTLD entries in a single DNS-TRACE test result that must be failing to trigger the network outage condition. This must be a non-zero positive integral value.")]
        int DnsTraceTldServerMinimumFailureCount { get; }
    }
}
