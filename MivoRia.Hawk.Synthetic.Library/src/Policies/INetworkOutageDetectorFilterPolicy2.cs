/*
 * Extends the outage detector filter policy with top-level domain hosts whose failures, per the
 * description, are ignored when deciding whether a DNS-TRACE result triggers the outage condition.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;
using System.Collections.Generic;

namespace MivoRia.Hawk.Synthetic.Library.Policies
{
    [PolicyDescription("Settings to control the behavior of the NetworkOutageDetectorFilter object that is used to determine global network outage condition for the entire Agent.")]

    public interface INetworkOutageDetectorFilterPolicy2: INetworkOutageDetectorFilterPolicy
    {


        /// <summary>
        /// Exposed as a read-only list of host strings, so consumers can check it but not change
        /// it.
        /// </summary>
        [PolicyDescription("The list of GTLD hosts in a DNS-TRACE test result that can be ignored from triggering the network outage condition. This must comma separated list of string.")]
        IReadOnlyList<string> DnsTraceTldHostIgnoreList { get; }
    }
}
