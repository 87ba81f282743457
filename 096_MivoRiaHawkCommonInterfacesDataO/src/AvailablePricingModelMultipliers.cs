/*
 * Identifiers for pricing multipliers, numbered 0 to 44 without gaps. IEMultiplier is 0 and
 * therefore the default, and blank lines group multipliers of related kinds.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailablePricingModelMultipliers
    {
        IEMultiplier = 0,
        SingleObjectMultiplier = 1,
        EmulatedMultiplier = 2,
        DnsTraceMultiplier = 3,
        PingTcpMultiplier = 4,
        DnsExperienceMultiplier = 5,
        DnsDirectMultiplier = 6,
        PortTcpMultiplier = 7,
        FtpMultiplier = 8,
        BrowserChromeMultiplier = 9,

        EmulatedPlusMultiplier = 10,
        EmulatedPlusMobileMultiplier = 11,

        SmtpMultiplier = 12,

        PortUdpMultiplier = 13,
        PingUdpMultiplier = 14,

        StreamingMultiplier = 15,
        EmulatedApiMultiplier = 16,
        EmulatedWebSocketMultiplier = 17,
        BrowserMobileMultiplier = 18,
        SshMultiplier = 19,

        /// <summary>
        /// Trace-route multipliers by protocol at 20 to 22, with the debug variant at 23.
        /// </summary>
        TraceRouteUdpMultiplier = 20,
        TraceRouteTcpMultiplier = 21,
        TraceRouteMultiplier = 22, // icmp
        DebugTraceRouteMultiplier = 23,

        IndicatorMultiplier = 24,
        TracepointMultiplier = 25,

        VerifyOnFailureMultiplier = 26,
        DebugOnFailureMultiplier = 27,

        /// <summary>
        /// PingMultiplier at 28 is listed apart from PingTcpMultiplier at 4 and PingUdpMultiplier
        /// at 14.
        /// </summary>
        PingMultiplier = 28, // icmp

        HostMultiplier = 29, // host
        ZoneMultiplier = 30, // zone

        FilmstripMultiplier = 31,
        ScreenshotMultiplier = 32,

        /// <summary>
        /// Multipliers by location class, 33 to 37, followed by NtpMultiplier at 38.
        /// </summary>
        BackboneMultiplier = 33,
        LastMileMultiplier = 34,
        WirelessMultiplier = 35,
        PrivateMultiplier = 36,
        EnterpriseMultiplier = 37,
        NtpMultiplier = 38,

        ImapMultiplier = 39,

        MqttMultiplier = 40,

        /// <summary>
        /// Instant test multipliers, split into UI (41) and API (42).
        /// </summary>
        InstantTestUIMultiplier = 41,
        InstantTestAPIMultiplier = 42,

        PublicCloudMultiplier = 43,

        SslMultiplier = 44,
    }
}
