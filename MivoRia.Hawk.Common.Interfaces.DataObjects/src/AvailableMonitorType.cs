using System;
using ProtoBuf;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Serialized with protobuf-net, so existing numbers must never change. Value n lines up with
    /// bit 1 &lt;&lt; n in AvailableMonitorTypeFlags; for example, SyntheticNodeSsl=31 matches
    /// 2_147_483_648.
    /// </summary>
    [ProtoContract]
    public enum AvailableMonitorType
    {
        /// <summary>
        /// Zero is the default protobuf value, so an unset field reads as SyntheticNode.
        /// </summary>
        [ProtoEnum]SyntheticNode=0,
        [ProtoEnum]RealUser=1,
        [ProtoEnum]SyntheticNodeSingleObject=2,
        [ProtoEnum]SyntheticNodeEmulated=3,
        [ProtoEnum]SyntheticNodeBrowserFeoDesktop=4,
        [ProtoEnum]SyntheticNodeMqtt=5,
        [ProtoEnum]SyntheticNodeImap=6,
        [ProtoEnum]SyntheticNodeNtp=7,
        [ProtoEnum]SyntheticNodePing=8,
        [ProtoEnum]SyntheticNodeTraceRoute=9,
        [ProtoEnum]SyntheticNodeDnsTrace=10,
        [ProtoEnum]SyntheticNodePingTcp=11,
        [ProtoEnum]SyntheticNodeDnsExperience=12,
        [ProtoEnum]SyntheticNodeDnsDirect=13,
        [ProtoEnum]SyntheticNodeTraceRouteUdp=14,
        [ProtoEnum]SyntheticNodePortTcp=15,
        [ProtoEnum]SyntheticNodeFtp=16,
        [ProtoEnum]SyntheticNodeApiRealTimeSummary=17,
        [ProtoEnum]SyntheticNodeBrowserChrome=18,
        [ProtoEnum]SyntheticNodeEmulatedPlus=19,
        [ProtoEnum]SyntheticNodeEmulatedPlusMobile=20,
        [ProtoEnum]SyntheticNodeSmtp=21,
        [ProtoEnum]SyntheticNodePortUdp=22,
        [ProtoEnum]SyntheticNodePingUdp=23,
        [ProtoEnum]SyntheticNodeStreaming=24,
        [ProtoEnum]SyntheticNodeEmulatedApi=25,
        [ProtoEnum]SyntheticNodeBrowserMobile=26,
        [ProtoEnum]SyntheticNodeSftp=27,
        [ProtoEnum]SyntheticNodeSsh=28,
        [ProtoEnum]SyntheticNodeTraceRouteTcp=29,
        [ProtoEnum]SyntheticNodeWebSocket=30,
        [ProtoEnum]SyntheticNodeSsl=31,
        [ProtoEnum]SyntheticNodeWifi=32,
        [ProtoEnum]SyntheticNodeShellScript=33,
        [ProtoEnum]SyntheticNodeBgp=34,
        [ProtoEnum]SyntheticNodeTraceRouteSack=35,
        [ProtoEnum]BandwidthTest=36,
        [ProtoEnum]WebPageTest=37,
        [ProtoEnum]UploadLogFile=38,
        [ProtoEnum]SyntheticNodeEdge=39,
        [ProtoEnum]Nprobe=40,
        [ProtoEnum]SyntheticNodeBgpBasic=41,
        [ProtoEnum]SyntheticNodeTraceRouteQuic=42,

        /// <summary>
        /// Value 43 matches NprobeRFactor = 1 &lt;&lt; 43 in the flags enum.
        /// </summary>
        [ProtoEnum]NprobeRFactor=43,
        /// <summary>
        /// No member of AvailableMonitorTypeFlags corresponds to this value.
        /// </summary>
        [ProtoEnum]BgpPeerStatus=44,

        // Names of the retired monitor types that the transaction parser still tells apart. They
        // take values unused by any current type; those written as a byte id (None, Udp, Dns,
        // Streaming) take free values below 256, the others negative ones. WebSocket and
        // GenericPlugIn (the parser's WebSocket verb lists) are the node's WebSocket type.
        None=77,
        Udp=190,
        Socket=-3,
        Dns=250,
        WebTransactionBrowser=-5,
        WebTransactionEmulated=-6,
        WebSocket=SyntheticNodeWebSocket,
        GenericPlugIn=SyntheticNodeWebSocket,
        SyntheticTransaction=-9,
        Streaming=252,
        DataTransaction=-11,
        LegacyWebRecorderBrowserReplay=-12,
        LegacyHtmlReplay319=-13,
        // members the BackEndDataObjects code (022/084) uses
        AdvancedFtp = 45,
        Api = 46,
        ApiTransaction = 47,
        Audio_Streaming = 48,
        BGPBasic = 49,
        BGPStandard = 50,
        Bandwidth = 51,
        Bgp = 52,
        BgpBasic = 53,
        BgpHawk = 54,
        Browser = 55,
        BrowserChrome = SyntheticNodeBrowserChrome, // snsvctest, the Chrome results and SyntheticNodeTest.DoBrowserChrome mean the node's Chrome type
        BrowserFreedom = 57,
        BrowserIe = 58,
        BrowserMobile = SyntheticNodeBrowserMobile, // as BrowserChrome
        CaptureSnapshot = 60,
        ClassicWeb = 61,
        DNS = Dns,
        DNSSEC = 62,
        DNS_Trace = 63,
        DataWebhook = 64,
        DnsDirect = SyntheticNodeDnsDirect,
        DnsExperience = SyntheticNodeDnsExperience,
        DnsPerspective = 67,
        DnsQuery = 68,
        DnsSoa = 69,
        DnsSynthetic = 70,
        DnsTrace = SyntheticNodeDnsTrace,
        DoH = 72,
        DoT = 73,
        DomainNameServiceMonitor = 74,
        EmailEndToEnd = 75,
        EmailSend = 76,
        Emulated = SyntheticNodeEmulated, // the node's job and snsvctest compare it with the test's monitor type
        EmulatedPlayback = 78,
        EmulatedPlaybackMobile = 79,
        EmulatedPlus = SyntheticNodeEmulatedPlus,
        EndpointRealtimeData = 81,
        FTP = 82,
        FTP_Custom = 83,
        Feeder = 84,
        FeoDesktop = SyntheticNodeBrowserFeoDesktop, // as BrowserChrome
        Flex = 86,
        Ftp = SyntheticNodeFtp,
        FtpDownLoad = 88,
        FtpDownload = 89,
        FtpSynthetic = 90,
        FtpUpload = 91,
        Glimpse = 92,
        GlimpseEndpointNprobe = 93,
        GlimpseUser = 94,
        HTML_Browser_Step = 95,
        HTML_Content_Exclude = 96,
        HTML_Content_Match = 97,
        HTTP_Dynamic_Request = 98,
        HTTP_HTTPS = 99,
        Http = 100,
        HttpDeleteResponse = 101,
        HttpGet = 102,
        HttpGetFullResponse = 103,
        HttpGetResponse = 104,
        HttpHeadResponse = 105,
        HttpPost = 106,
        HttpPostResponse = 107,
        HttpPutResponse = 108,
        HttpWeb = 109,
        IMAPv4 = 110,
        ITE = 111,
        Imap4 = 112,
        ImapMonitor = 113,
        InternetTransaction = 114,
        Iping = 115,
        MQTT_Ping = 116,
        MTGlimpseWeb = 117,
        MediaStream = 118,
        Mobile = 119,
        MonitorTypeEndpoint = 120,
        MqttSubscriber = 121,
        Mtr = 122,
        NProbeTest = 123,
        NTP = 124,
        NetBgpLookupWhoIs = 125,
        NetDns = SyntheticNodeDnsDirect,
        NetDnsTrace = SyntheticNodeDnsTrace,
        NetTraceTestNoDns = SyntheticNodeTraceRoute,
        NetworkIcmp = 129,
        NetworkIcmpPingAlways = 130,
        NetworkIcmpTracePingAlways = 131,
        NetworkQuicTracePingAlways = 132,
        NetworkSackTracePingAlways = 133,
        NetworkTcp = 134,
        NetworkTcpPingAlways = 135,
        NetworkTcpTracePingAlways = 136,
        NetworkUdp = 137,
        NetworkUdpPingAlways = 138,
        NetworkUdpTracePingAlways = 139,
        Node = SyntheticNodeEmulatedApi,
        NodeDnsExperience = SyntheticNodeDnsExperience,
        NodeDnsTrace = SyntheticNodeDnsTrace,
        NodeEdge = SyntheticNodeEdge,
        NodeFtp = SyntheticNodeFtp,
        NodeImap = SyntheticNodeImap,
        NodeMqtt = SyntheticNodeMqtt,
        NodeNtp = SyntheticNodeNtp,
        NodePing = SyntheticNodePing,
        NodePingTcp = SyntheticNodePingTcp,
        NodePingUdp = SyntheticNodePingUdp,
        NodePortTcp = SyntheticNodePortTcp, // the test's port-TCP bit (SyntheticNodeTest.DoPortTcp)
        NodePortUdp = SyntheticNodePortUdp,
        NodeSSHInsight = 153,
        NodeSftp = SyntheticNodeSftp,
        NodeShellScript = SyntheticNodeShellScript,
        NodeSmtp = SyntheticNodeSmtp,
        NodeSsh = SyntheticNodeSsh,
        NodeSsl = SyntheticNodeSsl,
        NodeStreaming = SyntheticNodeStreaming,
        NodeTrace = SyntheticNodeTraceRoute,
        NodeTraceRouteQuic = SyntheticNodeTraceRouteQuic,
        NodeTraceRouteSack = SyntheticNodeTraceRouteSack,
        NodeTraceRouteTcp = SyntheticNodeTraceRouteTcp,
        NodeTraceRouteUdp = SyntheticNodeTraceRouteUdp,
        NodeWebSocket = SyntheticNodeWebSocket,
        NodeWifi = SyntheticNodeWifi,
        NotSet = 167,
        Ntp = SyntheticNodeNtp,
        Pathtrace = 169,
        Ping = SyntheticNodePing,
        PingEcho = 171,
        PingSweep = 172,
        Ping_IPv6 = 173,
        Playwright = 174,
        Pop3 = 175,
        PortTCP = 176,
        PortTCP_IPv6 = 177,
        Puppeteer = 178,
        QUIC_Trace = 179,
        RTPServerReceiveTransmitTimestamps = 180,
        RUM = 181,
        RUM_IoTDevice = 182,
        RUM_Mobile = 183,
        RUM_WebPage = 184,
        SAP = 185,
        SMTP = 186,
        SSH = 187,
        SecureSocket = 188,
        Sftp = SyntheticNodeSftp,
        SingleObject = SyntheticNodeSingleObject, // as Emulated
        Smtp = SyntheticNodeSmtp, // the legacy TestEng code (086) reports SMTP results under this name
        SmtpMonitor = 192,
        Ssl = 193,
        StreamingTest = 194,
        SummaryWebGet = SyntheticNodeApiRealTimeSummary,
        SynthMqtt = 196,
        SyntheticCyberTeam = 197,
        SyntheticDNS = 198,
        SyntheticEndpointWifi = 199,
        SyntheticMultihopTrace = 200,
        SyntheticNodeBrowser = 201,
        SyntheticNodeBrowserBGPrioritized = 202,
        SyntheticNodeBrowserEmulated = 203,
        SyntheticNodeCurlCommand = 204,
        SyntheticNodeCurlFtp = 205,
        SyntheticNodeCurlPing = 206,
        SyntheticNodeCurlSftp = 207,
        SyntheticNodeDns = 208,
        SyntheticNodeDnsTraceResolveUntilSuccess = 209,
        SyntheticNodeEmulatedScript = 210,
        SyntheticNodeFeo = 211,
        SyntheticNodeFile = 212,
        SyntheticNodeHAR = 213,
        SyntheticNodeHttpPageLoad = 214,
        SyntheticNodeHttpWebRequest = 215,
        SyntheticNodeIMap = SyntheticNodeImap,
        SyntheticNodeIcmpPing = 216,
        SyntheticNodeIcmpTraceRoute = 217,
        SyntheticNodeJst = 218,
        SyntheticNodeMQTT = SyntheticNodeMqtt,
        SyntheticNodeRoute = 219,
        SyntheticNodeTelnet = 220,
        SyntheticNodeTelnetNoLogin = 221,
        SyntheticNodeTracePath = 222,
        SyntheticNodeUrl = 223,
        SyntheticNodeWifiTraceRoute = 224,
        SyntheticNodeWifiWalk = 225,
        SyntheticObject = 226,
        SyntheticObjectNonWebGet = 227,
        SyntheticPing = SyntheticNodePing,
        SyntheticPingIcmp = 229,
        SyntheticPingTcp = SyntheticNodePingTcp,
        SyntheticPingTestBgp = 231,
        SyntheticTraceRoute = 232,
        SyntheticTraceRouteIcmp = 233,
        SyntheticTraceRouteTcp = 234,
        SyntheticTraceRouteTcpIcmp = 235,
        SyntheticUserAgentSupportMask = 236,
        TCP_TraceRoute = 237,
        Tcp = 238,
        Tls = 239,
        TraceRoute = SyntheticNodeTraceRoute,
        Traceroute = SyntheticNodeTraceRoute,
        TransactionFlash = 242,
        TransactionMqtt = SyntheticNodeMqtt,
        Transfer = 244,
        UDP_TraceRoute = 245,
        UdpInOut = 246,
        Unknown = 247,
        UploadLogFileGlimpse = 248,
        UserPageLoad = 249,
        Video = 259,
        Voice = 260,
        Web = 261,
        WebAll = 253,
        WebBrowserProxy = 254,
        WebOrb = 255,
        Webpage = 256,
        Wifi = 257,
        eSRUNEndpoint_Bandwidth = 258,
        // names of the Hawk synthetic library (009) for the node's monitor types above (its jobs switch on them)
        Synthetic = SyntheticNodeSingleObject, TestTypeSimpleBrowser = SyntheticNodeSingleObject, BasicTest = SyntheticNodeSingleObject,
        EMULATED = SyntheticNodeEmulated, EmulatedTest = SyntheticNodeEmulated, TestTypeWebTransaction = SyntheticNodeEmulated,
        PageSpeed = SyntheticNodeBrowserFeoDesktop, SpinningWeb = SyntheticNodeBrowserFeoDesktop,
        SnMqtt = SyntheticNodeMqtt, TestTypeMqtt = SyntheticNodeMqtt, SnImap = SyntheticNodeImap, TestTypeImap = SyntheticNodeImap,
        SyntheticNtp = SyntheticNodeNtp, TestTypeNtp = SyntheticNodeNtp,
        ICMP = SyntheticNodePing, Ping6 = SyntheticNodePing, TestTypePing = SyntheticNodePing,
        SENode = SyntheticNodeTraceRoute, TestTypeHttpTrace = SyntheticNodeTraceRoute,
        DNSTRACE = SyntheticNodeDnsTrace, WinsockLookup = SyntheticNodeDnsTrace, TestTypeDnsTrace = SyntheticNodeDnsTrace,
        TransactionalSynthetic = SyntheticNodeDnsTrace, Dns_Trace_Tcp = SyntheticNodeDnsTrace, SyntheticNodeDNS = SyntheticNodeDnsTrace,
        TCP = SyntheticNodePingTcp, TestTypePingTcpTrace = SyntheticNodePingTcp,
        TestTypeDns = SyntheticNodeDnsExperience, GetHtml = SyntheticNodeDnsExperience, Dns_Trace_Udp = SyntheticNodeDnsExperience,
        TestTypeDnsExperience = SyntheticNodeDnsDirect,
        SynUdpNode = SyntheticNodeTraceRouteUdp, TraceRouteUdp = SyntheticNodeTraceRouteUdp, TraceRoute_Udp = SyntheticNodeTraceRouteUdp,
        TestTypeUdpTrace = SyntheticNodeTraceRouteUdp,
        PortTcp = SyntheticNodePortTcp, SyntheticPortTcp = SyntheticNodePortTcp, TestTypePortTcp = SyntheticNodePortTcp,
        FtpGet = SyntheticNodeFtp, SyntheticNodeFTP = SyntheticNodeFtp, TestTypeFtp = SyntheticNodeFtp,
        BrowserIE = SyntheticNodeStreaming,
        WebTest = SyntheticNodeBrowserChrome, SyntheticNodeDesktop_Browser = SyntheticNodeBrowserChrome,
        HttpMetaRequestEmulatedPlus = SyntheticNodeEmulatedPlus, TestTypeHttp = SyntheticNodeEmulatedPlus,
        HttpMetaRequestEmulatedPlusMobile = SyntheticNodeEmulatedPlusMobile, TestTypeHttpInstantaneous = SyntheticNodeEmulatedPlusMobile,
        SnSmtp = SyntheticNodeSmtp, SyntheticNodeSMTP = SyntheticNodeSmtp, TestTypeSmtp = SyntheticNodeSmtp,
        SyntheticPortUdp = SyntheticNodePortUdp, TestTypePortTcpPing = SyntheticNodePortUdp,
        UDP = SyntheticNodePingUdp, SyntheticPingUdp = SyntheticNodePingUdp, TestTypePingUdpTrace = SyntheticNodePingUdp,
        HttpMetaRequestEmulatedApi = SyntheticNodeEmulatedApi, TestTypeWebTransactionInstantaneous = SyntheticNodeEmulatedApi,
        SyntheticNodeMobile_Mobile = SyntheticNodeBrowserMobile,
        SyntheticNodeSFTP = SyntheticNodeSftp, TestTypeFtpClearCredentials = SyntheticNodeSftp,
        Ssh = SyntheticNodeSsh, SyntheticNodeSSH = SyntheticNodeSsh, TestTypeSsh = SyntheticNodeSsh,
        SynTcpNode = SyntheticNodeTraceRouteTcp, TraceRouteTcp = SyntheticNodeTraceRouteTcp, TraceRoute_Tcp = SyntheticNodeTraceRouteTcp,
        TestTypeTcpTrace = SyntheticNodeTraceRouteTcp, TCPInSessionTracerouteTestType = SyntheticNodeTraceRouteTcp,
        Websocket = SyntheticNodeWebSocket, SyntheticWebSocket = SyntheticNodeWebSocket, TestTypeWebSocket = SyntheticNodeWebSocket,
        SnSsl = SyntheticNodeSsl, TestTypeSsl = SyntheticNodeSsl, TestTypeWifi = SyntheticNodeWifi,
        ShellScript = SyntheticNodeShellScript, SyntheticNodeSNMP = SyntheticNodeShellScript, TestTypeSshScp = SyntheticNodeShellScript,
        SyntheticNodeDesktop_Edge = SyntheticNodeEdge, WebPagePerfEvents = WebPageTest, Unidentified = None,
        // the node's own kinds with no type above: below the retired ones
        FtpVerify = -101, SyntheticNodeExplicitTLSHTTP = -102, SyntheticNodeImplicitTLSHTTP = -103, SyntheticNodeSMTPSecured = -104,
        // snsvctest's (013) names: -monitor numbers, and the DNS queue of the node's monitor-type-to-queue table
        WinHttp = SyntheticNode, PingTcp = SyntheticNodePingTcp, PingUdp = SyntheticNodePingUdp, WebSockets = SyntheticNodeWebSocket,
        EmulatedApi = SyntheticNodeEmulatedApi, DnsTraversal = DnsTrace,
        // members the legacy TestEng code (086) uses
        DataIntelligence = 262,
        DnsEnum = 263,
        FlashTrace = 264,
        FtpSecure = 265,
        Grpc = 266,
        HttpSynthetic = 267,
        ICMPPing = 268,
        NewContentMetrics = 269,
        NtpTime = 270,
        PingMs = 271,
        PingRange = 272,
        Port = SyntheticNodePortTcp, // the legacy TestEng code (086) reports TCP port results under this name
        PortUdp = SyntheticNodePortUdp,
        PortWebSocket = 275,
        RecursiveDns = 276,
        Sap = 277,
        Shell = 278,
        Sip = 279,
        SpotSingleObject = 280,
        SyntheticApiRealTime = 281,
        TCPPing = 282,
        TracerouteGre = 283,
        TracerouteIcmpParisTraceroute = 284,
        TracerouteTcp = 285,
        TracerouteTcpParisTraceroute = 286,
        TracerouteUdpParisTraceroute = 287,
        TracertDns = 288,
        UDPPing = 289,
        Voip = 290,
        WEB = 291,
        WebBrowserEmulation = 292,
        Imap = 293,
        Mqtt = 294
    }

    /// <summary>
    /// Declared as long because bits go up to 1 &lt;&lt; 43; int would overflow past
    /// SyntheticNodeWebSocket at 1 &lt;&lt; 30. Combine flags with bitwise OR.
    /// </summary>
    [Flags]
    public enum AvailableMonitorTypeFlags:long
    {
        /// <summary>
        /// Synthetic monitor type.
        /// </summary>
        SyntheticNode = 1,
        /// <summary>
        /// Real usage monitoring type.
        /// </summary>
        RealUser = 2,
        /// <summary>
        /// Synthetic custom object - custom object are single transactions a customer runs as 'one off' or random requirements, they are not onboarded as full tests if possible.
        /// </summary>
        SyntheticNodeSingleObject = 4,
        /// <summary>
        /// Synthetic emulated monitor type.
        /// </summary>
        SyntheticNodeEmulated = 8,
        /// <summary>
        /// Synthetic feo headless monitor type.
        /// </summary>
        SyntheticNodeBrowserFeoDesktop = 16,
        /// <summary>
        /// Synthetic Mqtt monitor type.
        /// </summary>
        SyntheticNodeMqtt = 32,
        /// <summary>
        /// Synthetic Imap monitor type.
        /// </summary>
        SyntheticNodeImap = 64,
        /// <summary>
        /// Synthetic Ntp monitor type.
        /// </summary>
        SyntheticNodeNtp = 128,
        /// <summary>
        /// Synthetic Ping monitor type.
        /// </summary>
        SyntheticNodePing = 256,
        /// <summary>
        /// Synthetic TraceRoute monitor type.
        /// </summary>
        SyntheticNodeTraceRoute = 512,
        /// <summary>
        /// Synthetic DnsTrace monitor type.
        /// </summary>
        SyntheticNodeDnsTrace = 1024,
        /// <summary>
        /// Synthetic PingTcp monitor type.
        /// </summary>
        SyntheticNodePingTcp = 2048,
        /// <summary>
        /// Synthetic DnsExperience monitor type.
        /// </summary>
        SyntheticNodeDnsExperience = 4096,
        /// <summary>
        /// Synthetic DnsDirect monitor type.
        /// </summary>
        SyntheticNodeDnsDirect = 8192,
        /// <summary>
        /// Synthetic TraceRouteUdp monitor type.
        /// </summary>
        SyntheticNodeTraceRouteUdp = 16384,
        /// <summary>
        /// Synthetic PortTcp monitor type.
        /// </summary>
        SyntheticNodePortTcp = 32768,
        /// <summary>
        /// Synthetic Ftp monitor type.
        /// </summary>
        SyntheticNodeFtp = 65536,
        /// <summary>
        /// Synthetic ApiRealTimeSummary monitor type.
        /// </summary>
        SyntheticNodeApiRealTimeSummary = 131072,
        /// <summary>
        /// Synthetic Browser (Chrome) monitor type.
        /// </summary>
        SyntheticNodeBrowserChrome = 262144,
        /// <summary>
        /// Synthetic Emulated Plus monitor type.
        /// </summary>
        SyntheticNodeEmulatedPlus = 524288,
        /// <summary>
        /// Synthetic Emulated Plus Mobile monitor type.
        /// </summary>
        SyntheticNodeEmulatedPlusMobile = 1048576,
        /// <summary>
        /// Synthetic SMTP monitor type.
        /// </summary>
        SyntheticNodeSmtp = 2097152,
        /// <summary>
        /// Synthetic PortUdp monitor type.
        /// </summary>
        SyntheticNodePortUdp = 4194304,
        /// <summary>
        /// Synthetic Ping Udp monitor type.
        /// </summary>
        SyntheticNodePingUdp = 8388608,
        /// <summary>
        /// Synthetic streamin monitor type.
        /// </summary>
        SyntheticNodeStreaming = 16777216,
        /// <summary>
        /// Synthetic Emulated API monitor type.
        /// </summary>
        SyntheticNodeEmulatedApi = 33554432,
        /// <summary>
        /// Synthetic browser mobile monitor type.
        /// </summary>
        SyntheticNodeBrowserMobile = 67108864,
        /// <summary>
        /// Synthetic SFTP monitor type.
        /// </summary>
        SyntheticNodeSftp = 134217728,
        /// <summary>
        /// Synthetic SSH monitor type.
        /// </summary>
        SyntheticNodeSsh = 268435456,
        /// <summary>
        /// Synthetic Trace Route TCP monitor type.
        /// </summary>
        SyntheticNodeTraceRouteTcp = 536870912,
        /// <summary>
        /// Synthetic Web Socket monitor type.
        /// </summary>
        SyntheticNodeWebSocket = 1_073_741_824,
        /// <summary>
        /// Synthetic Ssl monitor type.
        /// </summary>
        SyntheticNodeSsl = 2_147_483_648,
        /// <summary>
        /// Synthetic Wifi monitor type.
        /// </summary>
        SyntheticNodeWifi = 4_294_967_296,
        /// <summary>
        /// Synthetic Shell script monitor type.
        /// </summary>
        SyntheticNodeShellScript = 8_589_934_592,
        /// <summary>
        /// Synthetic Bgp monitor type.
        /// </summary>
        SyntheticNodeBgp = 17_179_869_184,
        /// <summary>
        /// Synthetic TraceRouteSack monitor type.
        /// </summary>
        SyntheticNodeTraceRouteSack = 34_359_738_368,
        /// <summary>
        /// Bandwidth monitor type.
        /// </summary>
        BandwidthTest = 68_719_476_736,
        /// <summary>
        /// Web-Page-Test monitor type.
        /// </summary>
        WebPageTest = 137_438_953_472,
        /// <summary>
        /// UploadLogFile monitor type.
        /// </summary>
        UploadLogFile = 274_877_906_944,
        /// <summary>
        /// Synthetic Edge monitor type.
        /// </summary>
        SyntheticNodeEdge = 549_755_813_888,
        /// <summary>
        /// Synthetic Nprobe monitor type.
        /// </summary>
        Nprobe = 1_099_511_627_776,
        /// <summary>
        /// Synthetics Bgp basic monitor type.
        /// </summary>
        SyntheticNodeBgpBasic = 2_199_023_255_552,
        /// <summary>
        /// Synthetic - Quic Trace Route monitor type.
        /// </summary>
        SyntheticNodeTraceRouteQuic = 4_398_046_511_104,
        /// <summary>
        /// Nprobe R-Factor
        /// </summary>
        NprobeRFactor = 8_796_093_022_208,
        // names of the Hawk synthetic library (009) for the flags above
        NodeSynthetic = SyntheticNode, SyntheticNodeMobile = SyntheticNodeBrowserMobile, SyntheticNodeDesktop = SyntheticNodeBrowserChrome,
        SyntheticNodeLagoon = SyntheticNodeBrowserFeoDesktop,
    }

    /// <summary>
    /// Monitor type groupings...
    /// </summary>
    public enum AvailableMonitorTypeGroup:long
    {
        /// <summary>
        /// Web group.
        /// </summary>
        Web=549824757773,
        /// <summary>
        /// Transaction group.
        /// </summary>
        Transaction = 67371017,
        /// <summary>
        /// Transaction group.
        /// </summary>
        HtmlCode = 67371017,

        /// <summary>
        /// Api group.
        /// </summary>
        Api = 33554432,

        /// <summary>
        /// Streaming group.
        /// </summary>
        Streaming = 16777216,

        /// <summary>
        /// Ftp group.
        /// </summary>
        Ftp = 65536,

        /// <summary>
        /// Tcp group.
        /// </summary>
        Tcp = 4227072,

        /// <summary>
        /// Dns group.
        /// </summary>
        Dns = 12288,

        /// <summary>
        /// Smtp group.
        /// </summary>
        Smtp = 2097152,

        /// <summary>
        /// Ping group.
        /// </summary>
        Ping = 8390912,
        /// <summary>
        /// Debug-On-Error Ping group.
        /// </summary>
        DebugOnErrorPing = 256,
        /// <summary>
        /// Ssh group.
        /// </summary>
        Ssh = 8858370048,

        /// <summary>
        /// TraceRoute group.
        /// </summary>
        TraceRoute = 4432943137280,

        /// <summary>
        /// WebSocket group.
        /// </summary>
        WebSocket = 1073741824,

        /// <summary>
        /// Ntp group.
        /// </summary>
        Ntp = 128,
        /// <summary>
        /// Waterfall (isWaterfall = true) group.
        /// </summary>
        WaterfallSynthetic=2778164211949,

        /// <summary>
        /// Synthetic group.
        /// </summary>
        Synthetic = 7215410707437,

        /// <summary>
        /// Real user group.
        /// </summary>
        Real = 2,
        /// <summary>
        /// Imap group.
        /// </summary>
        Imap=64,
        /// <summary>
        /// Mqtt group.
        /// </summary>
        Mqtt=32,

        /// <summary>
        /// Being used to query data where all monitor types requested.
        /// </summary>
        Bulk=549824757773,

        /// <summary>
        /// Ssl group.
        /// </summary>
        Ssl=2147483648,

        /// <summary>
        /// Wifi group.
        /// </summary>
        Wifi=4294967296,

        /// <summary>
        /// Bgp group.
        /// </summary>
        Bgp=2216203124736,

        /// <summary>
        /// Node to node group.
        /// </summary>
        NodeToNode=4432951528192,
        
        /// <summary>
        /// Bandwidth group.
        /// </summary>
        Bandwidth=68719476736,

        /// <summary>
        /// Web-Page-Test group.
        /// </summary>
        WebPageTest=137438953472,

        /// <summary>
        /// Playwright
        /// </summary>
        Playwright=549756076032,

        /// <summary>
        /// Puppeteer
        /// </summary>
        Puppeteer=262144,

        // Note: This should stay in sync with .net monitor types set.
        /// <summary>
        /// All enums.
        /// </summary>
        All = 7215410707439
    }
}
