/*
 * Decides from a DNS trace whether its results show a network outage. It counts the stats at the
 * first level whose socket error is TimedOut and subtracts those whose input host is on the
 * policy's ignore list. It reports an outage when the remaining count reaches the policy minimum.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.Policies;

namespace MivoRia.Hawk.Synthetic.Library.BusinessObjects
{
    internal class NetworkOutageDetectorFilter : ITestResultsFilter
    {
        private const char TrailingDot = '.';
        protected INetworkOutageDetectorFilterPolicy2 Policy { get; }

        public NetworkOutageDetectorFilter(INetworkOutageDetectorFilterPolicy2 policy)
        {
            this.Policy = policy ?? throw new ArgumentNullException(nameof(policy));
        }
        public bool FilterResults(DnsTraceData dnsTraceData)
        {
            if (dnsTraceData == null)
            {
                throw new ArgumentNullException(nameof(dnsTraceData));
            }            

            // we only concern ourselves with TLD failures of DNS-trace
            int tldFailureCount = this.GetTldFailureCount(dnsTraceData);           
            // For example, with a minimum of 3, four timeouts with one ignored host give 3, so the
            // result is true.
            return tldFailureCount >= this.Policy.DnsTraceTldServerMinimumFailureCount;
        }

        protected int GetTldFailureCount(DnsTraceData dnsTraceData)
        {
            int tldFailureCount = 0;

            // A trace with no levels keeps the count at 0, so it reports an outage only if the
            // minimum is 0 or lower.
            if (dnsTraceData.CountLevels > 0)
            {
                // Flattens every stat of every group at the first level into one sequence.
                var connections = from tldGroup in dnsTraceData.FirstLevel.ListGroups
                                  from tldStats in tldGroup.ListStats
                                  select new { tldGroup, tldStats };

                var failures = from e in connections
                               where e.tldStats.SocketErrorCode == SocketError.TimedOut
                               select e.tldStats;

                tldFailureCount = failures.Count();                

                // A null or blank host is never ignored. The ignored entries are taken from the
                // failures, so the count cannot drop below zero.
                var ignoredTlds = from dnsResult in failures
                                  where !String.IsNullOrWhiteSpace(dnsResult.ServerAddressInputHost) && this.Policy.DnsTraceTldHostIgnoreList.Contains(dnsResult.ServerAddressInputHost)
                                  select dnsResult;

                tldFailureCount -= ignoredTlds.Count();                
            }

            return tldFailureCount;
        }
    }
}
