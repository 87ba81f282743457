/*
 * Decides whether a DNS trace points to a network outage by counting timed-out servers at the
 * trace's first level. FilterResults checks the trace for null and gets a count from
 * GetTldFailureCount. That count is the timeouts found by IsDnsTimeout, minus those whose input
 * host is on the policy's ignore list. An outage is reported when the count reaches the policy's
 * minimum.
 */
namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    using System;
    using System.Linq;
    using System.Net.Sockets;

    using MivoRia.Agent.Services.TestEng.Legacy.Interfaces;
    using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;

    internal class NetworkOutageDetectorFilter : ITestResultsFilter
    {
        private const char TrailingDot = '.';

        public NetworkOutageDetectorFilter(INetworkOutageDetectorFilterPolicy2 policy)
        {
            this.Policy = policy ?? throw new ArgumentNullException(nameof(policy));
        }

        protected INetworkOutageDetectorFilterPolicy2 Policy { get; }

        public bool FilterResults(DnsTraceData dnsTraceData)
        {
            if (dnsTraceData == null)
            {
                throw new ArgumentNullException(nameof(dnsTraceData));
            }

            int failureCount = this.GetTldFailureCount(dnsTraceData);

            bool networkOutageDetected = failureCount >= this.Policy.DnsTraceTldServerMinimumFailureCount;
            return networkOutageDetected;
        }

        protected int GetTldFailureCount(DnsTraceData dnsTraceData)
        {
            int failureCount = 0;

            // A null or zero level count gives zero failures. Only FirstLevel is examined, so
            // deeper levels never add to the count.
            if (dnsTraceData.CountLevels is > 0)
            {
                var tldStatsEnum =
                    dnsTraceData.FirstLevel.ListGroups
                        .SelectMany(tldGroup => tldGroup.ListStats, (tldGroup, tldStats) => new { tldGroup, tldStats })
                        .Where(e => IsDnsTimeout(e.tldStats))
                        .Select(e => e.tldStats);

                failureCount = tldStatsEnum.Count();

                // Each subtracted entry is one already counted as a timeout, and host matching is
                // exact and case-sensitive. Example: 3 timeouts with one ignored host gives 2,
                // which is below the default minimum of 3.
                failureCount -= tldStatsEnum.Count(dnsResult => !string.IsNullOrWhiteSpace(dnsResult.ServerAddressInputHost) && this.Policy.DnsTraceTldHostIgnoreList.Contains(dnsResult.ServerAddressInputHost));
            }

            return failureCount;
        }

        internal static bool IsDnsTimeout(DnsTraceDataLevelGroupStats tldStats)
        {
            bool isTimeout = tldStats.SocketErrorCode == SocketError.TimedOut || tldStats.ReturnCode == AvailableDnsTraceRCode.Timeout;
            return isTimeout;
        }
    }
}
