using System.Collections.Generic;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Legacy.Interfaces
{
    /// <summary>
    /// Settings to control the behavior of the NetworkOutageDetectorFilter object that is used to determine global network outage condition for the entire Agent.
    /// <para />Replaced by <see cref="INetworkOutageDetectorFilterPolicy2"/> that adds a configurable ignore list.
    /// </summary>
    [PolicyDescription("Settings to control the behavior of the NetworkOutageDetectorFilter object that is used to determine global network outage condition for the entire Agent.")]
    public interface INetworkOutageDetectorFilterPolicy
    {
        /// <summary>
        ///  The minimum number of GTLD entries in a single DNS-TRACE test result that must be failing to trigger the network outage condition. This must be a non-zero positive integral value.
        /// </summary>
        [PolicyDescription("The minimum number of GTLD entries in a single DNS-TRACE test result that must be failing to trigger the network outage condition. This must be a non-zero positive integral value.")]
        int DnsTraceTldServerMinimumFailureCount { get; }
    }

    /// <summary>
    /// Extends the failure-count rule with an ignore list of GTLD hosts. Hosts on the list do not
    /// count toward the minimum failure count, so with a minimum of 3 and one failing host ignored,
    /// three other hosts must still fail to signal an outage. Being a subtype, any consumer of the
    /// base policy can be given this one unchanged, and it always carries
    /// DnsTraceTldServerMinimumFailureCount as well.
    /// </summary>
    [PolicyDescription("Settings to control the behavior of the NetworkOutageDetectorFilter object that is used to determine global network outage condition for the entire Agent.")]
    public interface INetworkOutageDetectorFilterPolicy2 : INetworkOutageDetectorFilterPolicy
    {
        /// <summary>
        ///  The list of GTLD hosts in a DNS-TRACE test result that can be ignored from triggering the network outage condition. This must comma separated list of string.
        /// </summary>
        [PolicyDescription("The list of GTLD hosts in a DNS-TRACE test result that can be ignored from triggering the network outage condition. This must comma separated list of string.")]
        IReadOnlyList<string> DnsTraceTldHostIgnoreList { get; }
    }
}
