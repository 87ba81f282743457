using HawkFlags = MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableMonitorTypeFlags;
using HawkDataFlags = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableMonitorTypeFlags;

namespace MivoRia.Agent.Services
{
    /// <summary>
    /// The monitor-kind and rule-scope names the TestEng rule engine, its workflows and the legacy
    /// result processor use on AvailableMonitorTypeFlags (AvailableMonitorTypeFlags.Ping,
    /// .PortTcp, .Url ...). They are static extension properties, not enum members, so the Hawk enum
    /// keeps one name per value (Enum.GetName and ToString still give the Hawk names). A name of a
    /// monitor kind gives that kind's Hawk flag, so rule sets keyed by it are found from a test's
    /// flags; a rule scope with no Hawk kind gives a bit above the Hawk range (2^44 up), which no
    /// test's flags carry and the monitor-type scheme table does not know.
    /// The namespace encloses the TestEng, ResultsProcessing and TestEng.Legacy code that uses them.
    /// </summary>
    public static class AvailableMonitorTypeFlagsRuleScopes
    {
        extension(HawkFlags)
        {
            public static HawkFlags Web => HawkFlags.SyntheticNodeSingleObject;
            public static HawkFlags Simple => HawkFlags.SyntheticNodeSingleObject;
            public static HawkFlags EmulatedWeb => HawkFlags.SyntheticNodeEmulated;
            public static HawkFlags WebApi => HawkFlags.SyntheticNodeEmulatedApi;
            public static HawkFlags BrowserChrome => HawkFlags.SyntheticNodeBrowserChrome;
            public static HawkFlags BrowserMobile => HawkFlags.SyntheticNodeBrowserMobile;
            public static HawkFlags Edge => HawkFlags.SyntheticNodeEdge;
            public static HawkFlags Mqtt => HawkFlags.SyntheticNodeMqtt;
            public static HawkFlags Imap => HawkFlags.SyntheticNodeImap;
            public static HawkFlags Ntp => HawkFlags.SyntheticNodeNtp;
            public static HawkFlags Smtp => HawkFlags.SyntheticNodeSmtp;
            public static HawkFlags Ftp => HawkFlags.SyntheticNodeFtp;
            public static HawkFlags Sftp => HawkFlags.SyntheticNodeSftp;
            public static HawkFlags Ssh => HawkFlags.SyntheticNodeSsh;
            public static HawkFlags SshTest => HawkFlags.SyntheticNodeSsh;
            public static HawkFlags Ssl => HawkFlags.SyntheticNodeSsl;
            public static HawkFlags Wifi => HawkFlags.SyntheticNodeWifi;
            public static HawkFlags WebSocket => HawkFlags.SyntheticNodeWebSocket;
            public static HawkFlags ShellScript => HawkFlags.SyntheticNodeShellScript;
            public static HawkFlags Streaming => HawkFlags.SyntheticNodeStreaming;
            public static HawkFlags StreamingTestEx => HawkFlags.SyntheticNodeStreaming;
            public static HawkFlags Ping => HawkFlags.SyntheticNodePing;
            public static HawkFlags PingIcmp => HawkFlags.SyntheticNodePing;
            public static HawkFlags PingTest => HawkFlags.SyntheticNodePing;
            public static HawkFlags NetworkPing => HawkFlags.SyntheticNodePing;
            public static HawkFlags PingTcp => HawkFlags.SyntheticNodePingTcp;
            public static HawkFlags TcpPing => HawkFlags.SyntheticNodePingTcp;
            public static HawkFlags PingUdp => HawkFlags.SyntheticNodePingUdp;
            public static HawkFlags UdpPing => HawkFlags.SyntheticNodePingUdp;
            public static HawkFlags Port => HawkFlags.SyntheticNodePortTcp;
            public static HawkFlags PortTcp => HawkFlags.SyntheticNodePortTcp;
            public static HawkFlags TcpPort => HawkFlags.SyntheticNodePortTcp;
            public static HawkFlags PortUdp => HawkFlags.SyntheticNodePortUdp;
            public static HawkFlags Traceroute => HawkFlags.SyntheticNodeTraceRoute;
            public static HawkFlags TraceRoute => HawkFlags.SyntheticNodeTraceRoute;
            public static HawkFlags TracerouteUdp => HawkFlags.SyntheticNodeTraceRouteUdp;
            public static HawkFlags UdpTraceRoute => HawkFlags.SyntheticNodeTraceRouteUdp;
            public static HawkFlags TracerouteTcp => HawkFlags.SyntheticNodeTraceRouteTcp;
            public static HawkFlags TcpTraceRoute => HawkFlags.SyntheticNodeTraceRouteTcp;
            public static HawkFlags TcpSackTraceRoute => HawkFlags.SyntheticNodeTraceRouteSack;
            public static HawkFlags QuicTraceRoute => HawkFlags.SyntheticNodeTraceRouteQuic;
            public static HawkFlags DnsTrace => HawkFlags.SyntheticNodeDnsTrace;
            public static HawkFlags DnsExperience => HawkFlags.SyntheticNodeDnsExperience;
            public static HawkFlags DnsDirect => HawkFlags.SyntheticNodeDnsDirect;
            public static HawkFlags Dns => HawkFlags.SyntheticNodeDnsDirect;
            public static HawkFlags RecursiveDns => HawkFlags.SyntheticNodeDnsExperience;
            public static HawkFlags RumTest => HawkFlags.RealUser;

            public static HawkFlags Url => (HawkFlags)(1L << 44);
            public static HawkFlags Transaction => (HawkFlags)(1L << 45);
            public static HawkFlags IpValid => (HawkFlags)(1L << 46);
            public static HawkFlags Ipv4 => (HawkFlags)(1L << 47);
            public static HawkFlags Ipv6 => (HawkFlags)(1L << 48);
            public static HawkFlags NodeToNode => (HawkFlags)(1L << 49);
            public static HawkFlags RumTestOriginalWebsite => (HawkFlags)(1L << 50);
            public static HawkFlags FtpSecure => (HawkFlags)(1L << 51);
            public static HawkFlags Grpc => (HawkFlags)(1L << 52);
            public static HawkFlags Sap => (HawkFlags)(1L << 53);
            public static HawkFlags Sip => (HawkFlags)(1L << 54);
            public static HawkFlags TracerouteGre => (HawkFlags)(1L << 58);
            public static HawkFlags TracerouteIcmpParisTraceroute => (HawkFlags)(1L << 59);
            public static HawkFlags TracerouteTcpParisTraceroute => (HawkFlags)(1L << 60);
            public static HawkFlags TracerouteUdpParisTraceroute => (HawkFlags)(1L << 61);
        }

        // the same names on the Hawk data objects' copy of the enum (equal bit values)
        extension(HawkDataFlags)
        {
            public static HawkDataFlags SnoTest => HawkDataFlags.SyntheticNodeSingleObject;
            public static HawkDataFlags WebBrowserEmulation => HawkDataFlags.SyntheticNodeEmulated;
            public static HawkDataFlags DataIntelligence => (HawkDataFlags)(1L << 55);
            public static HawkDataFlags FlashTrace => (HawkDataFlags)(1L << 56);
            public static HawkDataFlags NewContentMetrics => (HawkDataFlags)(1L << 57);
        }
    }
}
