/*
 * Monitor kinds as single bits of a 64-bit mask, so a set of kinds is stored as one long; for
 * example, RealUser | SyntheticNodePing is 2 | 256 = 258.
 */
using System;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    /// <summary>
    /// Values must never repeat in new releases; values which no longer have a purpose must remain unused.
    /// </summary>
    [Flags]
    public enum AvailableMonitorTypeFlags : long
    {
        SyntheticNode = 1 << 0,
        RealUser = 1 << 1,
        SyntheticNodeSingleObject = 1 << 2,
        SyntheticNodeEmulated = 1 << 3,
        SyntheticNodeBrowserFeoDesktop = 1 << 4,
        SyntheticNodeMqtt = 1 << 5,
        SyntheticNodeImap = 1 << 6,
        SyntheticNodeNtp = 1 << 7,
        SyntheticNodePing = 1 << 8,
        SyntheticNodeTraceRoute = 1 << 9,
        SyntheticNodeDnsTrace = 1 << 10,
        SyntheticNodePingTcp = 1 << 11,
        SyntheticNodeDnsExperience = 1 << 12,
        SyntheticNodeDnsDirect = 1 << 13,
        SyntheticNodeTraceRouteUdp = 1 << 14,
        SyntheticNodePortTcp = 1 << 15,
        SyntheticNodeFtp = 1 << 16,
        SyntheticNodeApiRealTimeSummary = 1 << 17,
        SyntheticNodeBrowserChrome = 1 << 18,
        SyntheticNodeEmulatedPlus = 1 << 19,
        SyntheticNodeEmulatedPlusMobile = 1 << 20,
        SyntheticNodeSmtp = 1 << 21,
        SyntheticNodePortUdp = 1 << 22,
        SyntheticNodePingUdp = 1 << 23,
        SyntheticNodeStreaming = 1 << 24,
        SyntheticNodeEmulatedApi = 1 << 25,
        SyntheticNodeBrowserMobile = 1 << 26,
        SyntheticNodeSftp = 1 << 27,
        SyntheticNodeSsh = 1 << 28,
        SyntheticNodeTraceRouteTcp = 1 << 29,
        SyntheticNodeWebSocket = 1 << 30,
        /// <summary>
        /// Shifting 1L keeps the value positive. The int expression 1 &lt;&lt; 31 is negative, and
        /// widened to long it would set bits 31 to 63.
        /// </summary>
        SyntheticNodeSsl = 1L << 31,
        /// <summary>
        /// An int 1 &lt;&lt; 32 wraps its shift count to 0 and equals 1, the SyntheticNode value,
        /// so the long literal is required from here on.
        /// </summary>
        SyntheticNodeWifi = 1L << 32,
        SyntheticNodeShellScript = 1L << 33
    }
}
