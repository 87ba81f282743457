/*
 * Sorts monitor types for the synthetic test system by mapping each AvailableMonitorType value n
 * to the single bit 1L << n of an Int64, so that a set of types fits in one number. Static field
 * initializers build the group masks as unions of those bits. Most predicates here AND a caller's
 * flags with one mask and test whether the result is above zero. Three private tables, indexed by
 * the enum's numeric value, give each type an acronym, a queue type and a display group, and the
 * static constructor scans the queue table to build one mask per queue. Other helpers turn flags
 * back into type lists, pick one type to represent a mixed set, map error codes to names, and
 * compute a network score and a throughput.
 */
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Static field initializers run in textual order and all finish before the static constructor
    /// body runs. A mask may therefore build only on masks declared above it, because a field
    /// declared below would still read as zero at that point.
    /// </summary>
    public static class SyntheticUtility
    {
        #region Constants

        public const String ParameterMaxParallelJobsDnsTrace = "MaxParallelJobsDnsTrace";  // Integer
        public const String ParameterMaxParallelJobsEmulated = "MaxParallelJobsEmulated";  // Integer
        public const String ParameterMaxParallelJobsSingleObject = "MaxParallelJobsSingleObject";  // Integer
        public const String ParameterMaxParallelJobsTraceRoute = "MaxParallelJobsTraceRoute";  // Integer

        public const Int32 AbsoluteMaxTestsToRequest = 64;

        /// <summary>
        /// readonly fixes only the field reference. A write to an element from any caller would be
        /// seen by every reader of the array.
        /// </summary>
        public static readonly Char[] UrlDelimiters = new Char[] { ',', '|' };

        /// <summary>
        /// Holds only the RealUser bit. The endpoint mask on the next line does not contain that
        /// bit, so the two tests never both pass for the same single type.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsRealUser = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.RealUser);
        /// <summary>
        /// Read by IsRealUserEndpointMonitorType and IsRealUserEndpointMonitorTypeBitFlags. It
        /// mixes types outside the synthetic groups (Nprobe, NprobeRFactor, BandwidthTest,
        /// UploadLogFile) with all five trace-route types, the three ping types and SingleObject.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsRealUserAnyEndpoint = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.Nprobe)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.NprobeRFactor)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.BandwidthTest)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRoute)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteSack)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteTcp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteUdp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteQuic)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePing)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePingTcp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePingUdp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSingleObject)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.UploadLogFile);
        /// <summary>
        /// Subtracting from Int64.MaxValue clears the three given bits only because each is set
        /// in it. The result keeps bits 0..62 apart from those three.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsNonDebugOnError = Int64.MaxValue - (ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePing) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRoute) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsTrace));
        /// <summary>
        /// Holds three browser types: Chrome, FEO desktop and mobile. The IE type has its own mask
        /// on the next line, and Edge is added only in MonitorTypeBitFlagsAnySyntheticBrowser.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticBrowserChrome = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeBrowserChrome)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeBrowserFeoDesktop)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeBrowserMobile);
        /// <summary>
        /// Despite the IE in its name, this is the bare SyntheticNode bit.
        /// MonitorTypeBitFlagsWindowsOnly holds the same bit, and GetMonitorTypeEfficientName turns
        /// that type's name into "IE".
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticBrowserIE = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNode);
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticHeartbeat = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSingleObject) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedApi);
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticStreaming = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeStreaming);
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticBrowserChromeOrStreaming = MonitorTypeBitFlagsAnySyntheticBrowserChrome | MonitorTypeBitFlagsAnySyntheticStreaming;
        /// <summary>
        /// Covers every browser type: IE, the three Chrome-group types and Edge. The plural
        /// converter called with one argument gives the same single bit as the singular one.
        /// IsSyntheticBrowserMonitorType reads this mask.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticBrowser = MonitorTypeBitFlagsAnySyntheticBrowserIE | MonitorTypeBitFlagsAnySyntheticBrowserChrome | ConvertMonitorTypesToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEdge);
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticBrowserOrStreaming = MonitorTypeBitFlagsAnySyntheticBrowser | MonitorTypeBitFlagsAnySyntheticStreaming;
        /// <summary>
        /// ApiRealTimeSummary is treated apart throughout the class. The group-only and exclusion
        /// helpers ignore its bit, GetMonitorTypeFromMonitorTypeBitFlags skips it, and the list
        /// conversions drop it.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticRealTimeSummary = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeApiRealTimeSummary);
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticBrowserOrStreamingOrRealTimeSummary = MonitorTypeBitFlagsAnySyntheticBrowserOrStreaming | MonitorTypeBitFlagsAnySyntheticRealTimeSummary;
        /// <summary>
        /// Holds the browser types plus the four emulated types. SingleObject is added only in the
        /// next mask.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticHttpBasedExcludingSingleObject = MonitorTypeBitFlagsAnySyntheticBrowser
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulated)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedApi)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedPlus)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedPlusMobile);
        /// <summary>
        /// This is the HTTP set read by HasMonitorTypeHttpBased and IsSyntheticHttpMonitorType. It
        /// is also the starting point for the non-HTTP complement, the debug-on-error mask and
        /// several wider unions below.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticHttpBased = MonitorTypeBitFlagsAnySyntheticHttpBasedExcludingSingleObject
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSingleObject);
        /// <summary>
        /// Holds the TCP and UDP port types. The certificate, insight and total-load-time masks
        /// include this mask.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticPort = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePortTcp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePortUdp);
        /// <summary>
        /// Compared with the HTTP set, this mask adds MQTT and both port types but leaves out
        /// EmulatedPlus and EmulatedPlusMobile. The IsSyntheticHttpBasedWithCertificate overloads
        /// read it.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticHttpBasedWithCertificate = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSingleObject)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeMqtt)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulated)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedApi)
            | MonitorTypeBitFlagsAnySyntheticBrowser
            | MonitorTypeBitFlagsAnySyntheticPort;
        /// <summary>
        /// Subtracting from Int64.MaxValue clears bits only because every bit of the HTTP mask is
        /// also set in Int64.MaxValue. The result is bits 0..62 without the HTTP types, so it also
        /// covers RealUser, Nprobe and numbers that have no enum member.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticNonHttpBased = Int64.MaxValue - MonitorTypeBitFlagsAnySyntheticHttpBased;
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticHttpBasedIncludingApiRealTimeSummary = MonitorTypeBitFlagsAnySyntheticHttpBased | MonitorTypeBitFlagsAnySyntheticRealTimeSummary;

        /// <summary>
        /// Holds the HTTP set without SingleObject, the two scheduling DNS types, FTP, SFTP, IMAP,
        /// SMTP, MQTT, streaming, SSH, SSL, WebSocket and shell script. It has no ping,
        /// trace-route, port, Wifi or DNS trace bit.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticNonDiagnosticNonSingleObject = MonitorTypeBitFlagsAnySyntheticHttpBasedExcludingSingleObject
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsDirect)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsExperience)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeFtp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeImap)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeMqtt)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSftp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSmtp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeStreaming)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsh)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsl)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeWebSocket)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeShellScript);
        /// <summary>
        /// Unlike the mask above, this one starts from the full HTTP set, so SingleObject is
        /// included. FTP and SFTP are not added here.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticNonDiagnosticNonTraceRoute = MonitorTypeBitFlagsAnySyntheticHttpBased
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsDirect)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsExperience)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeImap)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeMqtt)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSmtp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsh)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsl)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeStreaming)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeWebSocket)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeShellScript);
        /// <summary>
        /// Adds SingleObject, both port types and the TCP and UDP pings to the non-single-object
        /// mask. Those two pings are also in MonitorTypeBitFlagsAnySyntheticDiagnostic through the
        /// ping group, so the diagnostic and non-diagnostic masks overlap rather than split the
        /// types between them.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticNonDiagnostic = MonitorTypeBitFlagsAnySyntheticNonDiagnosticNonSingleObject
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSingleObject)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePortTcp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePortUdp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePingTcp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePingUdp);
        /// <summary>
        /// Holds only the two DNS types that also appear in MonitorTypesForScheduling. The full DNS
        /// mask two lines down adds DnsTrace, which that list does not contain.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticSchedulingDns = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsDirect) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsExperience);
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticBgp = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeBgp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeBgpBasic);
        /// <summary>
        /// Read by HasMonitorTypeDns and by both IsSyntheticDnsMonitorType overloads.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticDns = MonitorTypeBitFlagsAnySyntheticSchedulingDns | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsTrace);
        /// <summary>
        /// Holds the four emulated types. IsSyntheticEmulatedMonitorType reads it, and
        /// MonitorTypeBitFlagsAnySyntheticBrowserOrEmulated combines it with the browser mask.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticEmulated = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulated)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedApi)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedPlus)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedPlusMobile);
        /// <summary>
        /// Has the same two bits as the private MonitorTypeBitFlagsEmulatedPlus that the static
        /// constructor sets. The public and private masks are read by different methods, and they
        /// stay equal only if both are edited together.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticEmulatedPlus = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedPlus)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedPlusMobile);
        /// <summary>
        /// Has the same single bit as the private MonitorTypeBitFlagsFeo that HasMonitorTypeFeo
        /// reads.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticFeo = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeBrowserFeoDesktop);
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticBrowserOrEmulated = MonitorTypeBitFlagsAnySyntheticBrowser | MonitorTypeBitFlagsAnySyntheticEmulated;
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticFtp = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeFtp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSftp);
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticNtp = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeNtp);
        /// <summary>
        /// Holds the three ping types. HasMonitorTypePingOnly and IsSyntheticPingMonitorType read
        /// it, and the static constructor removes these bits from the SingleObject queue mask.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticPing = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePing)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePingTcp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePingUdp);
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticShellScript = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeShellScript);
        public static readonly Int64 MonitorTypeBitFlagsOnlySyntheticSingleObject = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSingleObject);
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticPortOrSingleObject = MonitorTypeBitFlagsAnySyntheticPort | MonitorTypeBitFlagsOnlySyntheticSingleObject;
        /// <summary>
        /// The Only mask holds just the SingleObject bit. This Any mask also holds
        /// ApiRealTimeSummary, so IsSyntheticSingleObjectMonitorType returns true for that type as
        /// well.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticSingleObject = MonitorTypeBitFlagsOnlySyntheticSingleObject | MonitorTypeBitFlagsAnySyntheticRealTimeSummary;
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticSmtp = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSmtp);
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticImap = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeImap);
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticMqtt = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeMqtt);
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticSsl = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsl);
        /// <summary>
        /// Holds all five trace-route types. IsSyntheticTraceRouteMonitorType reads it, and
        /// GetMonitorTypeFromMonitorTypeBitFlags calls that method to notice a trace route among
        /// the additional types.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticTraceRoute = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRoute)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteSack)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteTcp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteUdp)
            | ConvertMonitorTypesToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteQuic);
        /// <summary>
        /// Eight bits: five trace-route types and three ping types. Together with Wifi, this gives
        /// exactly the bits of MonitorTypeBitFlagsAdditionalMonitor.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticTraceRouteOrPing = MonitorTypeBitFlagsAnySyntheticTraceRoute | MonitorTypeBitFlagsAnySyntheticPing;
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticWifi = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeWifi);
        public static readonly Int64 MonitorTypeBitFlagsAnyWebPageTest = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.WebPageTest);
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticTraceRouteOrWifi = MonitorTypeBitFlagsAnySyntheticTraceRoute | MonitorTypeBitFlagsAnySyntheticWifi;  // Useful for getting time synced for events in nodes.
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticWebSocket = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeWebSocket);
        /// <summary>
        /// Holds the browser, emulated, WebSocket, Wifi and WebPageTest types.
        /// IsSyntheticTransactionalMonitorType reads it.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticTransactional = MonitorTypeBitFlagsAnySyntheticBrowserOrEmulated | MonitorTypeBitFlagsAnySyntheticWebSocket | MonitorTypeBitFlagsAnySyntheticWifi | MonitorTypeBitFlagsAnyWebPageTest;

        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticHttpBasedIncludingWebSocket = MonitorTypeBitFlagsAnySyntheticHttpBased | MonitorTypeBitFlagsAnySyntheticWebSocket;
        /// <summary>
        /// Holds DNS trace, the three pings, the five trace routes and Wifi.
        /// IsSyntheticDiagnosticMonitorType reads it.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticDiagnostic = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsTrace)
            | MonitorTypeBitFlagsAnySyntheticPing
            | MonitorTypeBitFlagsAnySyntheticTraceRoute
            | MonitorTypeBitFlagsAnySyntheticWifi;

        /// <summary>
        /// Contains the plain Ping bit, which MonitorTypeBitFlagsNonDebugOnError clears, so these
        /// two masks are not complements of each other. IsSyntheticMonitorTypeWithDebugOnError
        /// reads this mask.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticWithDebugOnError = MonitorTypeBitFlagsAnySyntheticHttpBased
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsDirect)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsExperience)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeFtp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeImap)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeMqtt)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeNtp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePing)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePingTcp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePingUdp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePortTcp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePortUdp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSftp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsh)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsl)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSmtp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeWebSocket)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeShellScript);

        /// <summary>
        /// Holds protocol types outside the HTTP, DNS, ping, trace-route and browser groups.
        /// MonitorTypeBitFlagsAnySyntheticWithContent combines it with the HTTP set and Wifi.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticOther = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeFtp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeImap)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeMqtt)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeNtp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePortTcp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePortUdp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSftp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSmtp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsh)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsl)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeWebSocket)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeShellScript);
        /// <summary>
        /// Has no DNS, ping, trace-route or streaming bit, because none of its three parts contains
        /// one.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAnySyntheticWithContent = MonitorTypeBitFlagsAnySyntheticHttpBased
            | MonitorTypeBitFlagsAnySyntheticWifi
            | MonitorTypeBitFlagsAnySyntheticOther;
        /// <summary>
        /// Holds FTP, SFTP and streaming. IsSyntheticPreventUsageInWirelessNodesMonitorType reads
        /// it.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsPreventUsageInWirelessNodes = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeFtp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSftp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeStreaming);

        /// <summary>
        /// Includes the emulated types and every ping and trace-route type. It has no browser type,
        /// and no FTP, SFTP, streaming, WebSocket, Wifi, DNS trace or BGP bit.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsForMinuteFreq = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsDirect)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsExperience)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulated)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedApi)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedPlus)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedPlusMobile)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeImap)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeMqtt)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeNtp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePing)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePingTcp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePingUdp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePortTcp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePortUdp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeShellScript)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSingleObject)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSmtp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsh)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsl)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRoute)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteSack)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteTcp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteUdp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteQuic);

        /// <summary>
        /// Contains every type in MonitorTypesForAlerting except the IE browser, both BGP types and
        /// WebPageTest. It adds DnsTrace, which that list does not contain.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsInternetWeather = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSingleObject)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulated)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeBrowserFeoDesktop)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeMqtt)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeImap)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeNtp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePing)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRoute)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsTrace)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePingTcp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsExperience)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsDirect)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteUdp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePortTcp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeFtp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeApiRealTimeSummary)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeBrowserChrome)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedPlus)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedPlusMobile)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSmtp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePortUdp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePingUdp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeStreaming)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedApi)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeBrowserMobile)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSftp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsh)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteTcp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeWebSocket)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsl)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeWifi)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeShellScript)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteSack)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEdge)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteQuic);

        /// <summary>
        /// Covers the browser, emulated, FTP, port and streaming groups, plus IMAP, SingleObject,
        /// SMTP, SSH, WebSocket, NTP and shell script. It has no DNS, ping, trace-route, MQTT, SSL
        /// or Wifi bit.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsInsightEnabled = MonitorTypeBitFlagsAnySyntheticBrowserOrEmulated
            | MonitorTypeBitFlagsAnySyntheticFtp
            | MonitorTypeBitFlagsAnySyntheticPort
            | MonitorTypeBitFlagsAnySyntheticStreaming
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeImap)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSingleObject)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSmtp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsh)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeWebSocket)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeNtp)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeShellScript);

        /// <summary>
        /// Has the same bits as MonitorTypeBitFlagsAnySyntheticBrowserOrStreaming: every browser
        /// type plus streaming.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsSnapshotEnabled = MonitorTypeBitFlagsAnySyntheticBrowser | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeStreaming);

        public static readonly Int64 MonitorTypeBitFlagsUsesTotalLoadTimePage = MonitorTypeBitFlagsAnySyntheticBrowserOrEmulated
            | MonitorTypeBitFlagsAnySyntheticPort
            | MonitorTypeBitFlagsAnySyntheticStreaming
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSingleObject);

        /// <summary>
        /// Same single bit as MonitorTypeBitFlagsAnySyntheticBrowserIE.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsWindowsOnly = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNode);
        /// <summary>
        /// An empty mask. ANDing any flags with it gives zero, so every 0 &lt; test against it is
        /// false.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsLinuxOnly = 0;

        /// <summary>
        /// Holds 38 types and has no DnsTrace entry. Unlike the billing list, it includes
        /// ApiRealTimeSummary.
        /// </summary>
        public static readonly AvailableMonitorType[] MonitorTypesForAlerting = new AvailableMonitorType[] {
            AvailableMonitorType.SyntheticNode,
            AvailableMonitorType.SyntheticNodeSingleObject,
            AvailableMonitorType.SyntheticNodeEmulated,
            AvailableMonitorType.SyntheticNodeBrowserFeoDesktop,
            AvailableMonitorType.SyntheticNodeNtp,
            AvailableMonitorType.SyntheticNodePing,
            AvailableMonitorType.SyntheticNodeTraceRoute,
            AvailableMonitorType.SyntheticNodePingTcp,
            AvailableMonitorType.SyntheticNodeDnsExperience,
            AvailableMonitorType.SyntheticNodeDnsDirect,
            AvailableMonitorType.SyntheticNodeTraceRouteUdp,
            AvailableMonitorType.SyntheticNodePortTcp,
            AvailableMonitorType.SyntheticNodeFtp,
            AvailableMonitorType.SyntheticNodeBrowserChrome,
            AvailableMonitorType.SyntheticNodeApiRealTimeSummary,
            AvailableMonitorType.SyntheticNodeEmulatedPlus,
            AvailableMonitorType.SyntheticNodeEmulatedPlusMobile,
            AvailableMonitorType.SyntheticNodeSmtp,
            AvailableMonitorType.SyntheticNodePortUdp,
            AvailableMonitorType.SyntheticNodePingUdp,
            AvailableMonitorType.SyntheticNodeStreaming,
            AvailableMonitorType.SyntheticNodeEmulatedApi,
            AvailableMonitorType.SyntheticNodeBrowserMobile,
            AvailableMonitorType.SyntheticNodeSftp,
            AvailableMonitorType.SyntheticNodeSsh,
            AvailableMonitorType.SyntheticNodeTraceRouteTcp,
            AvailableMonitorType.SyntheticNodeWebSocket,
            AvailableMonitorType.SyntheticNodeImap,
            AvailableMonitorType.SyntheticNodeMqtt,
            AvailableMonitorType.SyntheticNodeSsl,
            AvailableMonitorType.SyntheticNodeWifi,
            AvailableMonitorType.SyntheticNodeShellScript,
            AvailableMonitorType.SyntheticNodeBgp,
            AvailableMonitorType.SyntheticNodeTraceRouteSack,
            AvailableMonitorType.WebPageTest,
            AvailableMonitorType.SyntheticNodeEdge,
            AvailableMonitorType.SyntheticNodeBgpBasic,
            AvailableMonitorType.SyntheticNodeTraceRouteQuic
        };

        public const Int32 MaxRecursions = 64;

        /// <summary>
        /// The highest defined enum member by numeric value, found by reflection once when the type
        /// is initialized. It follows the enum automatically, unlike the 45-entry position tables
        /// and MaxMonitorTypeValues.
        /// </summary>
        public static readonly AvailableMonitorType MaxMonitorType = Enum.GetValues(typeof(AvailableMonitorType)).Cast<AvailableMonitorType>().Max();

        /// <summary>
        /// Holds nine types: the three pings, the five trace routes and Wifi.
        /// GetPrimaryMonitorTypeBitFlags strips these types when any other bit is set, and
        /// GetMonitorTypeFromMonitorTypeBitFlags picks one of them only when no other type is set.
        /// </summary>
        public static readonly AvailableMonitorType[] MonitorTypesForAdditionalMonitor = new AvailableMonitorType[] {
            AvailableMonitorType.SyntheticNodePing,
            AvailableMonitorType.SyntheticNodePingTcp,
            AvailableMonitorType.SyntheticNodePingUdp,
            AvailableMonitorType.SyntheticNodeTraceRoute,
            AvailableMonitorType.SyntheticNodeTraceRouteSack,
            AvailableMonitorType.SyntheticNodeTraceRouteTcp,
            AvailableMonitorType.SyntheticNodeTraceRouteUdp,
            AvailableMonitorType.SyntheticNodeTraceRouteQuic,
            AvailableMonitorType.SyntheticNodeWifi
        };

        /// <summary>
        /// Sum gives the same result as a bitwise OR only because the nine entries are distinct. A
        /// repeated type would add its bit twice and carry into the next bit. Example: types at
        /// bits 3 and 5 give 8 + 32 = 40.
        /// </summary>
        public static readonly Int64 MonitorTypeBitFlagsAdditionalMonitor = MonitorTypesForAdditionalMonitor.Select(monitor => ConvertMonitorTypeToMonitorTypeBitFlags(monitor)).Sum();

        // MUST keep the same order for MonitorTypeBillingFeature
        public static readonly AvailableMonitorType[] MonitorTypesForBilling = new AvailableMonitorType[] {
            AvailableMonitorType.SyntheticNode,
            AvailableMonitorType.SyntheticNodeSingleObject,
            AvailableMonitorType.SyntheticNodeEmulated,
            AvailableMonitorType.SyntheticNodeNtp,
            AvailableMonitorType.SyntheticNodePing,
            AvailableMonitorType.SyntheticNodeTraceRoute,
            AvailableMonitorType.SyntheticNodeDnsTrace,
            AvailableMonitorType.SyntheticNodePingTcp,
            AvailableMonitorType.SyntheticNodeDnsExperience,
            AvailableMonitorType.SyntheticNodeDnsDirect,
            AvailableMonitorType.SyntheticNodeTraceRouteUdp,
            AvailableMonitorType.SyntheticNodePortTcp,
            AvailableMonitorType.SyntheticNodeFtp,
            AvailableMonitorType.SyntheticNodeBrowserChrome,
            AvailableMonitorType.SyntheticNodeEmulatedPlus,
            AvailableMonitorType.SyntheticNodeEmulatedPlusMobile,
            AvailableMonitorType.SyntheticNodeSmtp,
            AvailableMonitorType.SyntheticNodePortUdp,
            AvailableMonitorType.SyntheticNodePingUdp,
            AvailableMonitorType.SyntheticNodeStreaming,
            AvailableMonitorType.SyntheticNodeEmulatedApi,
            AvailableMonitorType.SyntheticNodeBrowserMobile,
            AvailableMonitorType.SyntheticNodeSftp,
            AvailableMonitorType.SyntheticNodeSsh,
            AvailableMonitorType.SyntheticNodeTraceRouteTcp,
            AvailableMonitorType.SyntheticNodeWebSocket,
            AvailableMonitorType.SyntheticNodeImap,
            AvailableMonitorType.SyntheticNodeMqtt,
            AvailableMonitorType.SyntheticNodeBrowserFeoDesktop,
            AvailableMonitorType.SyntheticNodeSsl,
            AvailableMonitorType.SyntheticNodeWifi,
            AvailableMonitorType.SyntheticNodeShellScript,
            AvailableMonitorType.SyntheticNodeBgp,
            AvailableMonitorType.SyntheticNodeTraceRouteSack,
            AvailableMonitorType.WebPageTest,
            AvailableMonitorType.SyntheticNodeEdge,
            AvailableMonitorType.SyntheticNodeBgpBasic,
            AvailableMonitorType.SyntheticNodeTraceRouteQuic
        };

        /// <summary>
        /// Taken from the array's length, so it changes whenever an entry is added to or removed
        /// from the billing list. The list as written gives 38.
        /// </summary>
        public static readonly Int32 MaxMonitorTypesForBilling = MonitorTypesForBilling.Length;

        /// <summary>
        /// Holds 28 types. It has no ping type, no Wifi and no DNS trace. Of the trace-route types,
        /// only TCP, SACK and QUIC are listed.
        /// </summary>
        public static readonly AvailableMonitorType[] MonitorTypesForFailureChecking = new AvailableMonitorType[] {
            AvailableMonitorType.SyntheticNode,
            AvailableMonitorType.SyntheticNodeSingleObject,
            AvailableMonitorType.SyntheticNodeEmulated,
            AvailableMonitorType.SyntheticNodeDnsExperience,
            AvailableMonitorType.SyntheticNodeDnsDirect,
            AvailableMonitorType.SyntheticNodePortTcp,
            AvailableMonitorType.SyntheticNodeFtp,
            AvailableMonitorType.SyntheticNodeBrowserChrome,
            AvailableMonitorType.SyntheticNodeEmulatedPlus,
            AvailableMonitorType.SyntheticNodeEmulatedPlusMobile,
            AvailableMonitorType.SyntheticNodeSmtp,
            AvailableMonitorType.SyntheticNodePortUdp,
            AvailableMonitorType.SyntheticNodeStreaming,
            AvailableMonitorType.SyntheticNodeEmulatedApi,
            AvailableMonitorType.SyntheticNodeBrowserMobile,
            AvailableMonitorType.SyntheticNodeSftp,
            AvailableMonitorType.SyntheticNodeSsh,
            AvailableMonitorType.SyntheticNodeTraceRouteTcp,
            AvailableMonitorType.SyntheticNodeWebSocket,
            AvailableMonitorType.SyntheticNodeNtp,
            AvailableMonitorType.SyntheticNodeImap,
            AvailableMonitorType.SyntheticNodeMqtt,
            AvailableMonitorType.SyntheticNodeBrowserFeoDesktop,
            AvailableMonitorType.SyntheticNodeSsl,
            AvailableMonitorType.SyntheticNodeShellScript,
            AvailableMonitorType.SyntheticNodeTraceRouteSack,
            AvailableMonitorType.SyntheticNodeEdge,
            AvailableMonitorType.SyntheticNodeTraceRouteQuic
        };

        /// <summary>
        /// Holds 34 types. Compared with the billing list, it lacks DnsTrace, both BGP types and
        /// WebPageTest.
        /// </summary>
        public static readonly AvailableMonitorType[] MonitorTypesForScheduling = new AvailableMonitorType[] {
            AvailableMonitorType.SyntheticNode,
            AvailableMonitorType.SyntheticNodeSingleObject,
            AvailableMonitorType.SyntheticNodeEmulated,
            AvailableMonitorType.SyntheticNodePing,
            AvailableMonitorType.SyntheticNodeTraceRoute,
            AvailableMonitorType.SyntheticNodePingTcp,
            AvailableMonitorType.SyntheticNodeDnsExperience,
            AvailableMonitorType.SyntheticNodeDnsDirect,
            AvailableMonitorType.SyntheticNodeTraceRouteUdp,
            AvailableMonitorType.SyntheticNodePortTcp,
            AvailableMonitorType.SyntheticNodeFtp,
            AvailableMonitorType.SyntheticNodeBrowserChrome,
            AvailableMonitorType.SyntheticNodeEmulatedPlus,
            AvailableMonitorType.SyntheticNodeEmulatedPlusMobile,
            AvailableMonitorType.SyntheticNodeSmtp,
            AvailableMonitorType.SyntheticNodePortUdp,
            AvailableMonitorType.SyntheticNodePingUdp,
            AvailableMonitorType.SyntheticNodeStreaming,
            AvailableMonitorType.SyntheticNodeEmulatedApi,
            AvailableMonitorType.SyntheticNodeBrowserMobile,
            AvailableMonitorType.SyntheticNodeSftp,
            AvailableMonitorType.SyntheticNodeSsh,
            AvailableMonitorType.SyntheticNodeTraceRouteTcp,
            AvailableMonitorType.SyntheticNodeWebSocket,
            AvailableMonitorType.SyntheticNodeNtp,
            AvailableMonitorType.SyntheticNodeImap,
            AvailableMonitorType.SyntheticNodeMqtt,
            AvailableMonitorType.SyntheticNodeBrowserFeoDesktop,
            AvailableMonitorType.SyntheticNodeSsl,
            AvailableMonitorType.SyntheticNodeWifi,
            AvailableMonitorType.SyntheticNodeShellScript,
            AvailableMonitorType.SyntheticNodeTraceRouteSack,
            AvailableMonitorType.SyntheticNodeEdge,
            AvailableMonitorType.SyntheticNodeTraceRouteQuic
        };

        /// <summary>
        /// Assigns the same array object, not a copy. An element written through either field is
        /// seen through both, so the billing order rule applies here too.
        /// </summary>
        public static readonly AvailableMonitorType[] MonitorTypesForRawData = MonitorTypesForBilling;

        /// <summary>
        /// Builds a new array from the billing list with the same order, so it shares no storage
        /// with it. With the list as written, it drops WebPageTest.
        /// </summary>
        public static readonly AvailableMonitorType[] MonitorTypesForDataWebhook = MonitorTypesForBilling
            .Where(m => m != AvailableMonitorType.SyntheticNodeApiRealTimeSummary && m != AvailableMonitorType.WebPageTest)
            .ToArray();

        /// <summary>
        /// Holds 29 types. It excludes every browser type, streaming, both BGP types and
        /// WebPageTest, and keeps DnsTrace and Wifi.
        /// </summary>
        public static readonly AvailableMonitorType[] MonitorTypesForNonBrowserJob = new AvailableMonitorType[] {
            AvailableMonitorType.SyntheticNodeSingleObject,
            AvailableMonitorType.SyntheticNodeEmulated,
            AvailableMonitorType.SyntheticNodePing,
            AvailableMonitorType.SyntheticNodeTraceRoute,
            AvailableMonitorType.SyntheticNodeDnsTrace,
            AvailableMonitorType.SyntheticNodePingTcp,
            AvailableMonitorType.SyntheticNodeDnsExperience,
            AvailableMonitorType.SyntheticNodeDnsDirect,
            AvailableMonitorType.SyntheticNodeTraceRouteUdp,
            AvailableMonitorType.SyntheticNodePortTcp,
            AvailableMonitorType.SyntheticNodeFtp,
            AvailableMonitorType.SyntheticNodeEmulatedPlus,
            AvailableMonitorType.SyntheticNodeEmulatedPlusMobile,
            AvailableMonitorType.SyntheticNodeSmtp,
            AvailableMonitorType.SyntheticNodePortUdp,
            AvailableMonitorType.SyntheticNodePingUdp,
            AvailableMonitorType.SyntheticNodeEmulatedApi,
            AvailableMonitorType.SyntheticNodeSftp,
            AvailableMonitorType.SyntheticNodeSsh,
            AvailableMonitorType.SyntheticNodeTraceRouteTcp,
            AvailableMonitorType.SyntheticNodeWebSocket,
            AvailableMonitorType.SyntheticNodeNtp,
            AvailableMonitorType.SyntheticNodeImap,
            AvailableMonitorType.SyntheticNodeMqtt,
            AvailableMonitorType.SyntheticNodeSsl,
            AvailableMonitorType.SyntheticNodeWifi,
            AvailableMonitorType.SyntheticNodeShellScript,
            AvailableMonitorType.SyntheticNodeTraceRouteSack,
            AvailableMonitorType.SyntheticNodeTraceRouteQuic
        };

        #endregion Constants

        #region Constants.QueueMonitorTypes

        /// <summary>
        /// A private mask that is not readonly and is set once in the static constructor. It has
        /// the same two bits as the public MonitorTypeBitFlagsAnySyntheticEmulatedPlus, and
        /// HasMonitorTypeEmulatedPlus reads this copy.
        /// </summary>
        private static Int64 MonitorTypeBitFlagsEmulatedPlus;
        /// <summary>
        /// Set once in the static constructor to the FEO desktop bit. HasMonitorTypeFeo reads it.
        /// </summary>
        private static Int64 MonitorTypeBitFlagsFeo;

        /// <summary>
        /// The per-queue masks. Each holds the bit of every type whose
        /// MonitorTypeToMonitorTypeQueue entry names that queue, and the static constructor fills
        /// them in.
        /// </summary>
        public static readonly Int64 MonitorTypeQueueBitFlagsBrowser;
        public static readonly Int64 MonitorTypeQueueBitFlagsDnsTrace;
        public static readonly Int64 MonitorTypeQueueBitFlagsEmulated;
        public static readonly Int64 MonitorTypeQueueBitFlagsSingleObject;
        public static readonly Int64 MonitorTypeQueueBitFlagsSingleObjectMinusAdditionalMonitorTypes;
        public static readonly Int64 MonitorTypeQueueBitFlagsTraceRouteMinusAdditionalMonitorTypes;
        public static readonly Int64 MonitorTypeQueueBitFlagsTraceRoute;

        /// <summary>
        /// Runs after every field initializer in the class, including the
        /// MonitorTypeToMonitorTypeQueue table declared further down. The queue scans below
        /// therefore see the full table rather than a null array.
        /// </summary>
        static SyntheticUtility() {
            // Addition gives the same result as OR here because the two bits differ.
            MonitorTypeBitFlagsEmulatedPlus = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedPlus) + ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedPlusMobile);
            MonitorTypeBitFlagsFeo = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeBrowserFeoDesktop);

            // Collects every table position mapped to the SyntheticNode queue. Because the table
            // is indexed by enum value, bit n here stands for the type whose value is n.
            MonitorTypeQueueBitFlagsBrowser = GetMonitorTypeQueueBitFlags(AvailableMonitorType.SyntheticNode);
            MonitorTypeQueueBitFlagsDnsTrace = GetMonitorTypeQueueBitFlags(AvailableMonitorType.SyntheticNodeDnsTrace);
            MonitorTypeQueueBitFlagsEmulated = GetMonitorTypeQueueBitFlags(AvailableMonitorType.SyntheticNodeEmulated);
            MonitorTypeQueueBitFlagsSingleObject = GetMonitorTypeQueueBitFlags(AvailableMonitorType.SyntheticNodeSingleObject);
            // Clears the three ping bits from the SingleObject queue mask. The ~ sets bit 63, but
            // that has no effect because the left operand only has bits below 45, the table
            // length.
            MonitorTypeQueueBitFlagsSingleObjectMinusAdditionalMonitorTypes = MonitorTypeQueueBitFlagsSingleObject & (~MonitorTypeBitFlagsAnySyntheticPing);
            MonitorTypeQueueBitFlagsTraceRoute = GetMonitorTypeQueueBitFlags(AvailableMonitorType.SyntheticNodeTraceRoute);
            // Clears the trace-route and Wifi bits, leaving only the other types that share the
            // TraceRoute queue.
            MonitorTypeQueueBitFlagsTraceRouteMinusAdditionalMonitorTypes = MonitorTypeQueueBitFlagsTraceRoute & (~MonitorTypeBitFlagsAnySyntheticTraceRouteOrWifi);
        }
        #endregion Constants
        #region Constants.Reports

        /// <summary>
        /// Like MaxMonitorType, each of these takes the highest member of a report enum by
        /// reflection once, when the type is first initialized.
        /// </summary>
        public static readonly AvailableLightCustomReportNonDateKey MaxReportDimensionType = Enum.GetValues(typeof(AvailableLightCustomReportNonDateKey)).Cast<AvailableLightCustomReportNonDateKey>().Max();
        public static readonly AvailablePartitionTestReportMetricType MaxReportMetricType = Enum.GetValues(typeof(AvailablePartitionTestReportMetricType)).Cast<AvailablePartitionTestReportMetricType>().Max();
        public static readonly AvailablePartitionTestReportMetricDataType MaxReportDataType = Enum.GetValues(typeof(AvailablePartitionTestReportMetricDataType)).Cast<AvailablePartitionTestReportMetricDataType>().Max();
        public static readonly AvailablePartitionTestReportMetricDerivativeType MaxReportDerivativeType = Enum.GetValues(typeof(AvailablePartitionTestReportMetricDerivativeType)).Cast<AvailablePartitionTestReportMetricDerivativeType>().Max();
        public static readonly AvailablePartitionTestReportType MaxReportType = Enum.GetValues(typeof(AvailablePartitionTestReportType)).Cast<AvailablePartitionTestReportType>().Max();

        #endregion Constants.Reports

        #region Constants.Scores

        /// <summary>
        /// Lower bound of the round-trip range. A time at or below 20 gives the full time score of
        /// 100.
        /// </summary>
        public const Double SyntheticExperienceScorePerfectNetworkTime = 20.0;
        /// <summary>
        /// Serves both as the upper round-trip bound, where the time score reaches 0, and as the
        /// top score that loss and time are subtracted from.
        /// </summary>
        public const Double SyntheticExperienceScoreZeroNetworkTime = 100.0;
        /// <summary>
        /// With the time weight of 1.0, packet loss counts twice as much as round-trip time. The
        /// method divides by the literal 3.0, which equals the sum of the two weights.
        /// </summary>
        public const Double SyntheticExperienceScoreNetworkPacketLossWeight = 2.0;
        public const Double SyntheticExperienceScoreNetworkTimeWeight = 1.0;

        #endregion Constants.Scores

        /// <summary>
        /// Equals the length of each of the three position tables (MonitorTypeAcronyms,
        /// MonitorTypeToMonitorTypeQueue, SyntheticMonitorToGroup), which have 45 entries each as
        /// written. Nothing links this constant to those arrays at compile time.
        /// </summary>
        public const Int32 MaxMonitorTypeValues = 45;

        #region Methods

        public static Double CalculateSyntheticExperienceScoreForNetworkTests(Double? packetLossPct, Double? roundTripTime) {
            // Returns 0 only when both values are missing. When one value is present, the other
            // still enters the formula.
            if (!packetLossPct.HasValue && !roundTripTime.HasValue)
                return 0;

            // A missing loss counts as 0%, which gives a loss score of 100. Loss is not clamped,
            // so a value of 150 gives -50.
            Double packetLossScore = SyntheticExperienceScoreZeroNetworkTime - packetLossPct.GetValueOrDefault();
            // Stays 0 when the round-trip time is missing, which lowers the average. Loss 0 with
            // no time gives 200 / 3 ≈ 66.67.
            Double networkResponseTimeScore = 0.0;
            if (roundTripTime.HasValue)
                networkResponseTimeScore = SyntheticExperienceScoreZeroNetworkTime - SyntheticExperienceScoreZeroNetworkTime * ((Math.Min(SyntheticExperienceScoreZeroNetworkTime, Math.Max(SyntheticExperienceScorePerfectNetworkTime, roundTripTime.Value)) - SyntheticExperienceScorePerfectNetworkTime) / 80.0);

            // A weighted mean whose divisor 3.0 is the sum of the weights. Example: loss 10 and
            // time 60 give (2 × 90 + 1 × 50) / 3 ≈ 76.67.
            Double syntheticExperienceScore = (SyntheticExperienceScoreNetworkPacketLossWeight * packetLossScore + SyntheticExperienceScoreNetworkTimeWeight * networkResponseTimeScore) / 3.0;
            return syntheticExperienceScore;
        }

        /// <summary>
        /// The result is in units of 1024 bytes per second, because bytes / (ms × 1.024) = (bytes /
        /// 1024) / (ms / 1000). Example: 2048 bytes in 500 ms give 2048 / 512 = 4.
        /// </summary>
        public static Double? CalculateThroughput(Double bytes, Double timeMSec)
        {
            // The negated comparisons reject negative bytes and zero or negative time, which
            // return null. Zero bytes with a positive time give 0. NaN passes both checks, because
            // every comparison with NaN is false, and the result is then NaN.
            if (!(bytes < 0) && !(timeMSec <= 0))
                return bytes / (timeMSec * 1.024);
            else
                return null;
        }

        public static Boolean HasMonitorType(Int64 monitorTypeBitFlags, AvailableMonitorType monitorType) {
            // Narrowing to Byte keeps only the low eight bits of the enum value before the shift.
            return HasMonitorType(monitorTypeBitFlags, (Byte)monitorType);
        }

        public static Boolean HasMonitorType(Int64 monitorTypeBitFlags, Byte monitorTypeId) {
            // C# masks the shift count of a long to six bits, so id 64 tests bit 0 again. Bit 63
            // makes the AND negative, so the 0 < test returns false even when that bit is set. The
            // usable ids are 0..62.
            return 0 < (monitorTypeBitFlags & (1L << monitorTypeId));
        }

        public static Boolean HasMonitorTypeBgpOnly(Int64 monitorTypeBitFlags)
        {
            // True when some BGP bit is set and no bit outside BGP and ApiRealTimeSummary is set.
            return HasMonitorTypeSpecificGroupOnly(monitorTypeBitFlags, MonitorTypeBitFlagsAnySyntheticBgp);
        }

        public static Boolean AreAnyMonitorTypeBitFlagsTargeted(Int64 monitorTypeBitFlagsTargeted, Int64 monitorTypeBitFlagsPermitted)
        {
            // Uses 0 < rather than != 0, so masks that overlap only on bit 63 are treated as not
            // overlapping.
            return 0 < (monitorTypeBitFlagsTargeted & monitorTypeBitFlagsPermitted);
        }

        public static Boolean HasMonitorTypeDns(Int64 monitorTypeBitFlags) {
            return 0 < (monitorTypeBitFlags & MonitorTypeBitFlagsAnySyntheticDns);
        }

        public static Boolean HasMonitorTypeEmulatedPlus(Int64 monitorTypeBitFlags)
        {
            // Reads the private mask set in the static constructor, not the public
            // MonitorTypeBitFlagsAnySyntheticEmulatedPlus.
            return 0 < (monitorTypeBitFlags & MonitorTypeBitFlagsEmulatedPlus);
        }

        public static Boolean HasMonitorTypeFeo(Int64 monitorTypeBitFlags)
        {
            return 0 < (monitorTypeBitFlags & MonitorTypeBitFlagsFeo);
        }

        public static Boolean HasMonitorTypeHttpBased(Int64 monitorTypeBitFlags) {
            return 0 < (monitorTypeBitFlags & MonitorTypeBitFlagsAnySyntheticHttpBased);
        }

        public static Boolean HasMonitorTypePingOnly(Int64 monitorTypeBitFlags) {
            return HasMonitorTypeSpecificGroupOnly(monitorTypeBitFlags, MonitorTypeBitFlagsAnySyntheticPing);
        }

        public static Boolean HasMonitorTypePingTraceRouteOrWifiOnly(Int64 monitorTypeBitFlags) {
            // Ping, trace route and Wifi together have the same bits as
            // MonitorTypeBitFlagsAdditionalMonitor, so this method and
            // HasMonitorTypeAdditionalMonitorTypeOnly always agree.
            return HasMonitorTypeSpecificGroupOnly(monitorTypeBitFlags, MonitorTypeBitFlagsAnySyntheticTraceRouteOrPing | MonitorTypeBitFlagsAnySyntheticWifi);
        }

        public static Boolean HasMonitorTypeTraceRouteOnly(Int64 monitorTypeBitFlags) {
            return HasMonitorTypeSpecificGroupOnly(monitorTypeBitFlags, MonitorTypeBitFlagsAnySyntheticTraceRoute);
        }

        public static Boolean HasMonitorTypeTraceRouteOrPingOnly(Int64 monitorTypeBitFlags) {
            return HasMonitorTypeSpecificGroupOnly(monitorTypeBitFlags, MonitorTypeBitFlagsAnySyntheticTraceRouteOrPing);
        }

        public static Boolean HasMonitorTypeTraceRouteOrWifiOnly(Int64 monitorTypeBitFlags) {
            return HasMonitorTypeSpecificGroupOnly(monitorTypeBitFlags, MonitorTypeBitFlagsAnySyntheticTraceRouteOrWifi);
        }

        public static Boolean HasMonitorTypeAdditionalMonitorTypeOnly(Int64 monitorTypeBitFlags)
        {
            return HasMonitorTypeSpecificGroupOnly(monitorTypeBitFlags, MonitorTypeBitFlagsAdditionalMonitor);
        }

        public static Boolean HasMonitorTypeSpecificGroupOnly(Int64 monitorTypeBitFlags, Int64 monitorTypeBitFlagsGroupOnly)
        {
            // The first test needs at least one bit from the group. The second test rejects any
            // bit outside the group and ApiRealTimeSummary. Examples with the ping group:
            // Ping|ApiRealTimeSummary is true, Ping|TraceRoute is false, and 0 is false because
            // the first test fails.
            Boolean hasSpecificMonitorType = AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlags, monitorTypeBitFlagsGroupOnly)
                && !AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlags, ~(MonitorTypeBitFlagsAnySyntheticRealTimeSummary | monitorTypeBitFlagsGroupOnly));

            return hasSpecificMonitorType;
        }

        public static String GetMonitorTypeEfficientName(AvailableMonitorType monitorType) {
            // For a value with no enum member, ToString gives its digits, which lack the prefix
            // and are returned unchanged.
            String efficientName = monitorType.ToString();
            if (efficientName.StartsWith("SyntheticNode")) {
                // Drops the 13-character prefix "SyntheticNode", so SyntheticNodePingTcp becomes
                // "PingTcp". A name without the prefix, such as RealUser, stays as it is.
                efficientName = efficientName.Substring(13);
                // Only the bare SyntheticNode member leaves nothing after the prefix, and it
                // becomes "IE".
                if (String.IsNullOrEmpty(efficientName))
                    efficientName = "IE";
            }
            return efficientName;
        }

        /// <summary>
        /// Position n holds the acronym of enum value n, so the order must match the enum's numeric
        /// values exactly. Inserting an entry in the middle shifts every later acronym onto the
        /// wrong type.
        /// </summary>
        private static readonly String[] MonitorTypeAcronyms = {
            "SNB-IE",
            "RU",
            "SNO",
            "SNE",
            "FEO-DESKTOP",
            "MQTT",
            "IMAP",
            "NTP",
            "PING",
            "TRACERT",
            "DNS-TRACE",
            "PING-TCP",
            "DNS-EXP",
            "DNS-DIRECT",
            "TRACERT-UDP",
            "PORT-TCP",
            "FTP",
            "SNAPIRT",
            "SNB-CHROME",
            "SNE-PLAYBACK",
            "SNE-PLAYBACK-MOB",
            "SMTP",
            "PORT-UDP",
            "PING-UDP",
            "STREAMING",
            "SNE-API",
            "SNB-MOB",
            "SFTP",
            "SSH",
            "TRACERT-TCP",
            "WS",
            "SSL",
            "WIFI",
            "SHELL",
            "BGP",
            "TRACERT-SACK",
            "BANDWIDTH",
            "WPT",
            "UPLOAD-LOG",
            "SN-EDGE",
            "NPROBE",
            "BGP-BASIC",
            "TRACERT-QUIC",
            "NPROBERFACTOR",
            "BGP-PEER-STATUS"
        };  // Increase this array length when adding new monitor type in AvailableMonitorType enum.

        public static String GetMonitorTypeAcronym(AvailableMonitorType monitorType) {
            String monitorTypeAcronym = null;
            Int32 monitorIndex = (Int32)monitorType;
            // Values outside 0..44, the 45 table positions, give "NA". The result is never null,
            // even though the local starts as null.
            if (0 <= monitorIndex && monitorIndex < MonitorTypeAcronyms.Length)
                monitorTypeAcronym = MonitorTypeAcronyms[monitorIndex];
            else
                monitorTypeAcronym = "NA";

            return monitorTypeAcronym;
        }

        /// <summary>
        /// Maps each enum value, by position, to the type whose queue it runs on; null marks a type
        /// with no queue. Five queue types appear: SyntheticNode, SingleObject, Emulated, DnsTrace
        /// and TraceRoute. The static constructor builds a mask for each of them.
        /// </summary>
        private static readonly AvailableMonitorType?[] MonitorTypeToMonitorTypeQueue = new AvailableMonitorType?[] {
            AvailableMonitorType.SyntheticNode,
            null,
            AvailableMonitorType.SyntheticNodeSingleObject,
            AvailableMonitorType.SyntheticNodeEmulated,
            AvailableMonitorType.SyntheticNode,
            AvailableMonitorType.SyntheticNodeDnsTrace,
            AvailableMonitorType.SyntheticNodeDnsTrace,
            AvailableMonitorType.SyntheticNodeSingleObject,
            AvailableMonitorType.SyntheticNodeSingleObject,
            AvailableMonitorType.SyntheticNodeTraceRoute,
            AvailableMonitorType.SyntheticNodeDnsTrace,
            AvailableMonitorType.SyntheticNodeSingleObject,
            AvailableMonitorType.SyntheticNodeDnsTrace,
            AvailableMonitorType.SyntheticNodeDnsTrace,
            AvailableMonitorType.SyntheticNodeTraceRoute,
            AvailableMonitorType.SyntheticNodeSingleObject,
            AvailableMonitorType.SyntheticNodeTraceRoute,
            null,
            AvailableMonitorType.SyntheticNode,
            AvailableMonitorType.SyntheticNodeEmulated,
            AvailableMonitorType.SyntheticNodeEmulated,
            AvailableMonitorType.SyntheticNodeDnsTrace,
            AvailableMonitorType.SyntheticNodeSingleObject,
            AvailableMonitorType.SyntheticNodeSingleObject,
            AvailableMonitorType.SyntheticNode,
            AvailableMonitorType.SyntheticNodeEmulated,
            AvailableMonitorType.SyntheticNode,
            AvailableMonitorType.SyntheticNodeTraceRoute,
            AvailableMonitorType.SyntheticNodeTraceRoute,
            AvailableMonitorType.SyntheticNodeTraceRoute,
            AvailableMonitorType.SyntheticNodeEmulated,
            AvailableMonitorType.SyntheticNodeDnsTrace,
            AvailableMonitorType.SyntheticNodeTraceRoute,
            AvailableMonitorType.SyntheticNodeTraceRoute,
            null,
            AvailableMonitorType.SyntheticNodeTraceRoute,
            null,
            null,
            null,
            AvailableMonitorType.SyntheticNode,
            null,
            null,
            AvailableMonitorType.SyntheticNodeTraceRoute,
            null,
            null
        };  // Increase this array length when adding new monitor type in AvailableMonitorType enum

        public static AvailableMonitorType GetMonitorTypeQueue(AvailableMonitorType monitorType) {
            return GetMonitorTypeQueue((Byte)monitorType);
        }

        public static AvailableMonitorType GetMonitorTypeQueue(Byte monitorTypeId) {
            // Ids past the table end fall back to SyntheticNode.
            AvailableMonitorType monitorTypeQueue = AvailableMonitorType.SyntheticNode;
            if (0 <= monitorTypeId && monitorTypeId < MonitorTypeToMonitorTypeQueue.Length) {
                // A null entry goes through GetValueOrDefault and gives
                // default(AvailableMonitorType), the enum's zero value, rather than the fallback
                // set above.
                monitorTypeQueue = MonitorTypeToMonitorTypeQueue[monitorTypeId].GetValueOrDefault();
            }
            return monitorTypeQueue;
        }

        public static Int64 GetMonitorTypeQueueBitFlags(AvailableMonitorType monitorTypeQueue) {
            Int64 monitorTypeBitFlags = 0;
            // Scans all positions and adds the bit of each one mapped to the requested queue; null
            // entries never match. A queue type that does not appear in the table gives 0.
            Int32 monitorTypeToMonitorTypeQueueArrayLength = MonitorTypeToMonitorTypeQueue.Length;
            for (Int32 iMonitorIndex = 0; iMonitorIndex < monitorTypeToMonitorTypeQueueArrayLength; iMonitorIndex++) {
                AvailableMonitorType? possibleMonitorTypeQueue = MonitorTypeToMonitorTypeQueue[iMonitorIndex];
                if (possibleMonitorTypeQueue.HasValue && possibleMonitorTypeQueue.Value == monitorTypeQueue) {
                    // Addition gives the same result as OR because each position contributes a
                    // different bit.
                    monitorTypeBitFlags += ConvertMonitorTypeToMonitorTypeBitFlags((Byte)iMonitorIndex);
                }
            }
            return monitorTypeBitFlags;
        }

        public static Int64 ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType monitorType) {
            return ConvertMonitorTypeToMonitorTypeBitFlags((Byte)monitorType);
        }

        public static Int64 ConvertMonitorTypeToMonitorTypeBitFlags(Byte monitorTypeId) {
            // The shift count is masked to six bits, so id 64 maps back to bit 0 and id 63 maps to
            // the sign bit.
            return 1L << monitorTypeId;
        }

        public static Int64 ConvertMonitorTypesToMonitorTypeBitFlags(params AvailableMonitorType[] monitorTypes) {
            Int64 monitorTypeBitFlags = 0;
            // null or empty input gives 0. Using OR means a repeated type cannot carry into
            // another bit.
            Int32 monitorTypesCount = monitorTypes != null ? monitorTypes.Length : 0;
            for (Int32 i = 0; i < monitorTypesCount; i++) {
                monitorTypeBitFlags |= ConvertMonitorTypeToMonitorTypeBitFlags((Byte)monitorTypes[i]);
            }
            return monitorTypeBitFlags;
        }

        public static AvailableMonitorType[] ConvertMonitorTypeBitFlagsToMonitorTypes(Int64 monitorTypeBitFlags) {
            // Each set bit becomes the enum value equal to its index, except ApiRealTimeSummary
            // and UploadLogFile, which the list helper leaves out.
            return GetMonitorTypeListFromMonitorTypeBitFlags(monitorTypeBitFlags).Select(m => (AvailableMonitorType)m).ToArray();
        }

        public static Int64[] ConvertMonitorTypeBitFlagsToNumericArray(Int64 monitorTypeBitFlagsToUse)
        {
            // Gives the same indexes as the method above, as plain numbers in ascending order.
            return GetMonitorTypeListFromMonitorTypeBitFlags(monitorTypeBitFlagsToUse).ToArray();
        }

        private static List<Int64> GetMonitorTypeListFromMonitorTypeBitFlags(Int64 monitorTypeBitFlagsToUse) {
            var monitorTypes = new List<Int64>();
            Int32 monitorTypeBitFlagIndex = 0;
            // Walks the bits from lowest to highest, shifting right until the value is zero. A
            // negative input (bit 63 set) fails 0 < at once and gives an empty list.
            while (0 < monitorTypeBitFlagsToUse) {
                if (0 < (monitorTypeBitFlagsToUse & 1)) {

                    // These two types are dropped even when their bits are set, so converting
                    // flags to a list and back loses them.
                    switch ((AvailableMonitorType)monitorTypeBitFlagIndex) {
                        case AvailableMonitorType.SyntheticNodeApiRealTimeSummary:
                        case AvailableMonitorType.UploadLogFile:
                            break;
                        default:
                            monitorTypes.Add(monitorTypeBitFlagIndex);
                            break;
                    }
                    
                }
                // The arithmetic right shift cannot bring in sign bits, because the loop runs only
                // while the value is positive.
                monitorTypeBitFlagsToUse >>= 1;
                monitorTypeBitFlagIndex++;
            }

            return monitorTypes;
        }

        public static Int64 GetPrimaryMonitorTypeBitFlags(Int64 monitorTypeBitFlags)
        {
            Int64 monitorTypeBitFlagsPrimary = monitorTypeBitFlags;

            // Strips the additional types only when some other bit is also set. Examples:
            // SingleObject|Ping gives SingleObject; Ping|TraceRoute stays as it is;
            // Ping|ApiRealTimeSummary gives ApiRealTimeSummary alone, because that type counts as
            // another bit here.
            if (0 < (monitorTypeBitFlagsPrimary & MonitorTypeBitFlagsAdditionalMonitor)
                && 0 < (monitorTypeBitFlagsPrimary & ~MonitorTypeBitFlagsAdditionalMonitor)) {
                monitorTypeBitFlagsPrimary = monitorTypeBitFlagsPrimary & ~MonitorTypeBitFlagsAdditionalMonitor;
            }

            return monitorTypeBitFlagsPrimary;
        }

        public static AvailableMonitorType GetMonitorTypeFromMonitorTypeBitFlags(Int64 monitorTypeBitFlags, Boolean allowGlimpse=false) {
            // Returned for zero or negative flags, and for flags whose only set bits belong to
            // skipped types such as ApiRealTimeSummary.
            AvailableMonitorType monitorType = AvailableMonitorType.SyntheticNode;
            if (0 < monitorTypeBitFlags) {
                Boolean foundExactMatch = false;
                Int64 exactMonitorTypeBitFlags;

                AvailableMonitorType? alternateMonitorType = null;
                AvailableMonitorType? alternateTraceRouteOrPingMonitorTypeEmbedded = null;

                Boolean hasTraceRouteMonitorType = false;

                // Enum.GetValues returns the members sorted by value, so types are visited from
                // the lowest bit up, and among several candidates the lower value is found first.
                foreach (AvailableMonitorType itemMonitorType in Enum.GetValues(typeof(AvailableMonitorType))) {
                    if (itemMonitorType == AvailableMonitorType.SyntheticNodeApiRealTimeSummary)
                        continue;
                    // RealUser counts only when allowGlimpse is true. Otherwise its bit is
                    // ignored, like ApiRealTimeSummary.
                    if (itemMonitorType == AvailableMonitorType.RealUser && !allowGlimpse)
                        continue;

                    exactMonitorTypeBitFlags = 1L << (Byte)itemMonitorType;
                    if (0 < (monitorTypeBitFlags & exactMonitorTypeBitFlags)) {

                        // Accepts the type at once if it is the only bit, or if it is not an
                        // additional type. Any main type therefore wins over additional types
                        // whatever the order, so SingleObject|Ping gives SingleObject.
                        if (exactMonitorTypeBitFlags == monitorTypeBitFlags || !AreAnyMonitorTypeBitFlagsTargeted(exactMonitorTypeBitFlags, MonitorTypeBitFlagsAdditionalMonitor)) {
                            foundExactMatch = true;
                            monitorType = itemMonitorType;
                            break;  // Stop if found exact match
                        }
                        else {

                            // Keeps the first additional type seen, except that a Wifi choice is
                            // replaced by the next additional type found.
                            if (!alternateMonitorType.HasValue || alternateMonitorType.Value == AvailableMonitorType.SyntheticNodeWifi)
                                alternateMonitorType = itemMonitorType;  // Remember first encounter, replacing Wifi

                            // Trace routes are only noted here. A ping is remembered so that a
                            // ping and trace-route pair resolves to the ping after the loop.
                            if (IsSyntheticTraceRouteMonitorType(itemMonitorType)) {
                                // Remember that a Trace Route is there
                                hasTraceRouteMonitorType = true;
                            }
                            else if (IsSyntheticPingMonitorType(itemMonitorType) && !alternateTraceRouteOrPingMonitorTypeEmbedded.HasValue) {
                                // Remember first ping encounter but continue looking for trace route
                                alternateTraceRouteOrPingMonitorTypeEmbedded = itemMonitorType;
                            }
                        }
                    }
                }

                if (!foundExactMatch) {
                    // A ping together with a trace route gives the lowest-valued ping, so
                    // Ping|TraceRoute gives Ping. With only trace routes and Wifi, the fallback is
                    // the lowest-valued trace route, because Wifi is always replaced.
                    if (hasTraceRouteMonitorType && alternateTraceRouteOrPingMonitorTypeEmbedded.HasValue) {
                        monitorType = alternateTraceRouteOrPingMonitorTypeEmbedded.Value;
                    }
                    else if (alternateMonitorType.HasValue) {
                        monitorType = alternateMonitorType.Value;
                    }
                }
            }
            return monitorType;
        }

        public static String GetMonitorTypeBitFlagsString(Int64 monitorTypeBitFlags) {
            return EnumerationUtility.GetBitFlagsString<AvailableMonitorType>(monitorTypeBitFlags, true, GetMonitorTypeAcronym);
        }

        public static String GetMonitorTypeBitFlagsStringShortened(Int64 monitorTypeBitFlags)
        {
            return EnumerationUtility.GetBitFlagsString<AvailableMonitorType>(monitorTypeBitFlags, true, false, ", ", GetMonitorTypeAcronym, 3);
        }

        public static Int64 GetMonitorTypeBitFlagsExcludingAdditionalMonitorTypes(Int64 monitorTypeBitFlags) {
            // Unlike GetPrimaryMonitorTypeBitFlags, this clears the additional types and
            // ApiRealTimeSummary unconditionally, so Ping|TraceRoute gives 0.
            return monitorTypeBitFlags & (~(MonitorTypeBitFlagsAdditionalMonitor | MonitorTypeBitFlagsAnySyntheticRealTimeSummary));
        }

        /// <summary>
        /// Scheduled tests are prefixed with Test ID
        /// Instantaneous tests are prefixed with Job ID
        /// </summary>
        public static String GetTestKey(Int64 id, Boolean isInstantaneous) {
            // Example: id 42 gives "I42" when isInstantaneous is true and "S42" otherwise.
            if (isInstantaneous) {
                return GetTestKeyInstantaneous(id);
            }
            else {
                return GetTestKeyScheduled(id);
            }
        }

        /// <summary>
        /// Scheduled tests are prefixed with "S" + Test ID
        /// </summary>
        public static String GetTestKeyScheduled(Int64 id) {
            return String.Format("S{0}", id);
        }

        /// <summary>
        /// Instantaneous tests are prefixed with "I" + Job ID
        /// </summary>
        public static String GetTestKeyInstantaneous(Int64 id) {
            return String.Format("I{0}", id);
        }

        public static Boolean IsAdditionalMonitorType(Byte monitorTypeId) {
            // Performs the same test as IsSyntheticAdditionalMonitorType(Byte).
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorTypeId) & MonitorTypeBitFlagsAdditionalMonitor);
        }

        public static Boolean IsBandwidthMonitorType(AvailableMonitorType monitorType) {
            return (monitorType == AvailableMonitorType.BandwidthTest);
        }

        public static Boolean IsBgpPeerStatusMonitorType(AvailableMonitorType monitorType) {
            return (monitorType == AvailableMonitorType.BgpPeerStatus);
        }

        public static Boolean IsEndpointDesktopAppMonitorType(AvailableMonitorType monitorType) {
            return (monitorType == AvailableMonitorType.Nprobe || monitorType == AvailableMonitorType.NprobeRFactor);
        }

        public static Boolean IsRealUserMonitorType(AvailableMonitorType monitorType) {
            return (monitorType == AvailableMonitorType.RealUser);
        }

        public static Boolean IsRealUserEndpointMonitorType(AvailableMonitorType monitorType) {
            // Uses the endpoint mask, which includes pings, trace routes and SingleObject but not
            // the RealUser bit itself.
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsRealUserAnyEndpoint);
        }

        public static Boolean IsRealUserEndpointMonitorTypeBitFlags(Int64 monitorTypeBitFlags) {
            return 0 < (monitorTypeBitFlags & MonitorTypeBitFlagsRealUserAnyEndpoint);
        }

        /// <summary>
        /// Returns true for every value other than RealUser and BgpPeerStatus, including Nprobe,
        /// BandwidthTest, UploadLogFile and numbers that have no enum member.
        /// </summary>
        public static Boolean IsSyntheticMonitorType(AvailableMonitorType monitorType, Boolean treatBgpPeerStatusAsSynthetic = false) {
            switch (monitorType) {
                case AvailableMonitorType.RealUser:
                    return false;
                case AvailableMonitorType.BgpPeerStatus:
                    return treatBgpPeerStatusAsSynthetic;
                default:
                    return true;
            }
        }

        public static Boolean IsSyntheticMonitorTypeWithDebugOnError(AvailableMonitorType monitorType) {
            // The plain Ping type returns true here, even though
            // MonitorTypeBitFlagsNonDebugOnError clears its bit.
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticWithDebugOnError);
        }

        public static Boolean IsSyntheticBgpMonitorType(AvailableMonitorType monitorType)
        {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticBgp);
        }

        public static Boolean IsSyntheticBrowserMonitorType(AvailableMonitorType monitorType) {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticBrowser);
        }

        public static Boolean IsSyntheticBrowserOrEmulatedMonitorType(AvailableMonitorType monitorType) {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticBrowserOrEmulated);
        }

        public static Boolean IsSyntheticTransactionalMonitorType(AvailableMonitorType monitorType) {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticTransactional);
        }

        public static Boolean IsSyntheticBrowserOrStreamingMonitorType(AvailableMonitorType monitorType) {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticBrowserOrStreaming);
        }

        public static Boolean IsSyntheticDiagnosticMonitorType(AvailableMonitorType monitorType) {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticDiagnostic);
        }

        public static Boolean IsSyntheticDnsMonitorType(AvailableMonitorType monitorType) {
            return IsSyntheticDnsMonitorType((Byte)monitorType);
        }

        public static Boolean IsSyntheticDnsMonitorType(Byte monitorType) {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticDns);
        }

        public static Boolean IsSyntheticEmulatedMonitorType(AvailableMonitorType monitorType) {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticEmulated);
        }
        public static Boolean IsSyntheticEmulatedPlusMonitorType(AvailableMonitorType monitorType)
        {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticEmulatedPlus);
        }

        public static Boolean IsSyntheticFtpMonitorType(AvailableMonitorType monitorType) {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticFtp);
        }

        public static Boolean IsSyntheticHttpMonitorType(AvailableMonitorType monitorType) {
            return IsSyntheticHttpMonitorType((Byte)monitorType);
        }

        public static Boolean IsSyntheticHttpMonitorType(Byte monitorTypeId) {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorTypeId) & MonitorTypeBitFlagsAnySyntheticHttpBased);
        }

        public static Boolean IsSyntheticHttpMonitorTypeIncludingWebSocket(AvailableMonitorType monitorType) {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticHttpBasedIncludingWebSocket);
        }

        public static Boolean IsSyntheticHttpBasedWithCertificate(AvailableMonitorType monitorType) {
            return IsSyntheticHttpBasedWithCertificate((Byte)monitorType);
        }

        public static Boolean IsSyntheticHttpBasedWithCertificate(Byte monitorTypeId) {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorTypeId) & MonitorTypeBitFlagsAnySyntheticHttpBasedWithCertificate);
        }

        public static Boolean IsSyntheticNtpMonitorType(AvailableMonitorType monitorType) {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticNtp);
        }

        public static Boolean IsSyntheticPingMonitorType(AvailableMonitorType monitorType) {
            return IsSyntheticPingMonitorType((Byte)monitorType);
        }

        public static Boolean IsSyntheticPingMonitorType(Byte monitorTypeId) {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorTypeId) & MonitorTypeBitFlagsAnySyntheticPing);
        }

        public static Boolean IsSyntheticAdditionalMonitorType(AvailableMonitorType monitorType) {
            return IsSyntheticAdditionalMonitorType((Byte)monitorType);
        }

        public static Boolean IsSyntheticAdditionalMonitorType(Byte monitorTypeId) {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorTypeId) & MonitorTypeBitFlagsAdditionalMonitor);
        }

        public static Boolean IsSyntheticPortMonitorType(AvailableMonitorType monitorType) {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticPort);
        }

        public static Boolean IsSyntheticPreventUsageInWirelessNodesMonitorType(AvailableMonitorType monitorType) {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsPreventUsageInWirelessNodes);
        }

        public static Boolean IsSyntheticSingleObjectMonitorType(AvailableMonitorType monitorType) {
            return IsSyntheticSingleObjectMonitorType((Byte)monitorType);
        }

        public static Boolean IsSyntheticSingleObjectMonitorType(Byte monitorTypeId) {
            // Uses the Any mask, so ApiRealTimeSummary also returns true.
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorTypeId) & MonitorTypeBitFlagsAnySyntheticSingleObject);
        }

        public static Boolean IsSyntheticTraceRouteMonitorType(AvailableMonitorType monitorType) {
            return IsSyntheticTraceRouteMonitorType((Byte)monitorType);
        }

        public static Boolean IsSyntheticTraceRouteMonitorType(Byte monitorTypeId) {
            // GetMonitorTypeFromMonitorTypeBitFlags calls this through the enum overload while it
            // looks for a trace route among the additional types.
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorTypeId) & MonitorTypeBitFlagsAnySyntheticTraceRoute);
        }

        public static Boolean IsSyntheticTraceRouteOrWifiMonitorType(AvailableMonitorType monitorType) {
            return IsSyntheticTraceRouteOrWifiMonitorType((Byte)monitorType);
        }

        public static Boolean IsSyntheticTraceRouteOrWifiMonitorType(Byte monitorTypeId) {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorTypeId) & MonitorTypeBitFlagsAnySyntheticTraceRouteOrWifi);
        }

        public static Boolean IsSyntheticWebSocketMonitorType(AvailableMonitorType monitorType) {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticWebSocket);
        }

        public static Boolean IsSyntheticMqttMonitorType(AvailableMonitorType monitorType) {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticMqtt);
        }

        public static Boolean IsSyntheticSslMonitorType(AvailableMonitorType monitorType) {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticSsl);
        }

        public static Boolean IsSyntheticWifiMonitorType(AvailableMonitorType monitorType) {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticWifi);
        }

        public static Boolean IsSyntheticWebPageTestMonitorType(AvailableMonitorType monitorType)
        {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnyWebPageTest);
        }

        public static Boolean IsSyntheticWebPageTestMonitorType(Byte monitorType)
        {
            return 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnyWebPageTest);
        }

        /// <summary>
        /// Turns a numeric code into the name of a member of the error enum for the type's family.
        /// ToString is not checked against defined members, so codes with no member are not
        /// rejected.
        /// </summary>
        public static Boolean TryGetErrorString(AvailableMonitorType monitorType, Int32 errorCode, ref String error) {
            Boolean isValidErrorCode = true;
            switch (monitorType) {
                case AvailableMonitorType.SyntheticNode:
                case AvailableMonitorType.SyntheticNodeSingleObject:
                case AvailableMonitorType.SyntheticNodeEmulated:
                case AvailableMonitorType.SyntheticNodeBrowserFeoDesktop:
                case AvailableMonitorType.SyntheticNodeApiRealTimeSummary:
                case AvailableMonitorType.SyntheticNodeBrowserChrome:
                case AvailableMonitorType.SyntheticNodeEmulatedPlus:
                case AvailableMonitorType.SyntheticNodeEmulatedPlusMobile:
                case AvailableMonitorType.SyntheticNodeEmulatedApi:
                case AvailableMonitorType.SyntheticNodeBrowserMobile:
                case AvailableMonitorType.UploadLogFile:
                case AvailableMonitorType.SyntheticNodeEdge:
                    // WinHttp codes are cast from the full Int32.
                    error = ((WinHttpErrorCode)errorCode).ToString();
                    break;
                case AvailableMonitorType.SyntheticNodePing:
                case AvailableMonitorType.SyntheticNodePingTcp:
                case AvailableMonitorType.SyntheticNodePingUdp:
                    // Ping codes also keep the full Int32. The families below cast through Byte
                    // first, so only the low eight bits count and 257 reads as 1.
                    error = ((AvailablePingErrorCode)errorCode).ToString();
                    break;
                case AvailableMonitorType.SyntheticNodeTraceRoute:
                case AvailableMonitorType.SyntheticNodeTraceRouteUdp:
                case AvailableMonitorType.SyntheticNodeTraceRouteTcp:
                case AvailableMonitorType.SyntheticNodeTraceRouteSack:
                case AvailableMonitorType.SyntheticNodeTraceRouteQuic:
                    error = ((AvailableTraceRouteErrorCode)(Byte)errorCode).ToString();
                    break;
                case AvailableMonitorType.SyntheticNodeDnsTrace:
                case AvailableMonitorType.SyntheticNodeDnsExperience:
                case AvailableMonitorType.SyntheticNodeDnsDirect:
                    error = ((AvailableDnsTraceErrorCode)(Byte)errorCode).ToString();
                    break;
                case AvailableMonitorType.SyntheticNodeMqtt:
                    error = ((AvailableMqttErrorCode)(Byte)errorCode).ToString();
                    break;
                case AvailableMonitorType.SyntheticNodePortTcp:
                case AvailableMonitorType.SyntheticNodePortUdp:
                    // UDP port tests use the TCP port error family.
                    error = ((AvailablePortTcpErrorCode)(Byte)errorCode).ToString();
                    break;
                case AvailableMonitorType.SyntheticNodeFtp:
                case AvailableMonitorType.SyntheticNodeSftp:
                    // SFTP shares the FTP family, and shell script shares the SSH family below.
                    error = ((AvailableFtpErrorCode)(Byte)errorCode).ToString();
                    break;
                case AvailableMonitorType.SyntheticNodeSsh:
                case AvailableMonitorType.SyntheticNodeShellScript:
                    error = ((AvailableSshErrorCode)(Byte)errorCode).ToString();
                    break;
                case AvailableMonitorType.SyntheticNodeSsl:
                    error = ((AvailableSslErrorCode)(Byte)errorCode).ToString();
                    break;
                case AvailableMonitorType.SyntheticNodeSmtp:
                    error = ((AvailableSmtpErrorCode)(Byte)errorCode).ToString();
                    break;
                case AvailableMonitorType.SyntheticNodeImap:
                    error = ((AvailableIMapErrorCode)(Byte)errorCode).ToString();
                    break;
                case AvailableMonitorType.SyntheticNodeWifi:
                    error = ((AvailableWifiErrorCode)(Byte)errorCode).ToString();
                    break;
                case AvailableMonitorType.SyntheticNodeBgp:
                case AvailableMonitorType.SyntheticNodeBgpBasic:
                    error = ((AvailableBgpErrorCode)(Byte)errorCode).ToString();
                    break;
                case AvailableMonitorType.BandwidthTest:
                    error = ((AvailableBandwidthErrorCode)(Byte)errorCode).ToString();
                    break;
                default:
                    // Types with no family here, such as RealUser, NTP, streaming, WebSocket and
                    // WebPageTest, return false and leave the error argument unchanged.
                    isValidErrorCode = false;
                    break;
            }
            return isValidErrorCode;
        }

        public static AvailableDisplayTestType GetDisplayTestType(AvailableMonitorType monitorType, AvailableTestType testType) {
            // Web remains for any type not listed, such as SingleObject and ApiRealTimeSummary.
            var displayTestType = AvailableDisplayTestType.Web;
            switch (monitorType) {
                case AvailableMonitorType.SyntheticNodeDnsTrace:
                case AvailableMonitorType.SyntheticNodeDnsExperience:
                case AvailableMonitorType.SyntheticNodeDnsDirect:
                    displayTestType = AvailableDisplayTestType.Dns;
                    break;
                case AvailableMonitorType.SyntheticNodeFtp:
                case AvailableMonitorType.SyntheticNodeSftp:
                    displayTestType = AvailableDisplayTestType.Ftp;
                    break;
                case AvailableMonitorType.SyntheticNodePortTcp:
                    displayTestType = AvailableDisplayTestType.Tcp;
                    break;
                case AvailableMonitorType.SyntheticNodePortUdp:
                    displayTestType = AvailableDisplayTestType.Udp;
                    break;
                case AvailableMonitorType.SyntheticNode:
                case AvailableMonitorType.SyntheticNodeEmulated:
                case AvailableMonitorType.SyntheticNodeBrowserFeoDesktop:
                case AvailableMonitorType.SyntheticNodeBrowserChrome:
                case AvailableMonitorType.SyntheticNodeEmulatedPlus:
                case AvailableMonitorType.SyntheticNodeEmulatedPlusMobile:
                case AvailableMonitorType.SyntheticNodeBrowserMobile:
                        // Browser and emulated types change only for Transactional or HtmlContent
                        // tests. Any other test type leaves them as Web.
                        if (testType == AvailableTestType.Transactional) {
                            displayTestType = AvailableDisplayTestType.Transaction;
                        }
                        else if (testType == AvailableTestType.HtmlContent) {
                            displayTestType = AvailableDisplayTestType.HtmlCode;
                        }
                        break;
                case AvailableMonitorType.SyntheticNodeEdge:
                    // Edge maps to Playwright whatever the test type, unlike the browser types
                    // above.
                    displayTestType = AvailableDisplayTestType.Playwright;
                    break;
                case AvailableMonitorType.SyntheticNodeEmulatedApi:
                    displayTestType = AvailableDisplayTestType.Api;
                    break;
                case AvailableMonitorType.SyntheticNodeImap:
                    displayTestType = AvailableDisplayTestType.Imap;
                    break;
                case AvailableMonitorType.SyntheticNodeNtp:
                    displayTestType = AvailableDisplayTestType.Ntp;
                    break;
                case AvailableMonitorType.SyntheticNodePing:
                case AvailableMonitorType.SyntheticNodePingTcp:
                case AvailableMonitorType.SyntheticNodePingUdp:
                    // NodeToNode display is available only to the ping and trace-route types.
                    // Every other type ignores that test type.
                    displayTestType = testType == AvailableTestType.NodeToNode ? AvailableDisplayTestType.NodeToNode : AvailableDisplayTestType.Ping;
                    break;
                case AvailableMonitorType.SyntheticNodeSmtp:
                    displayTestType = AvailableDisplayTestType.Smtp;
                    break;
                case AvailableMonitorType.SyntheticNodeSsh:
                case AvailableMonitorType.SyntheticNodeShellScript:
                    displayTestType = AvailableDisplayTestType.Ssh;
                    break;
                case AvailableMonitorType.SyntheticNodeSsl:
                    displayTestType = AvailableDisplayTestType.Ssl;
                    break;
                case AvailableMonitorType.SyntheticNodeStreaming:
                    displayTestType = AvailableDisplayTestType.Streaming;
                    break;
                case AvailableMonitorType.SyntheticNodeTraceRoute:
                case AvailableMonitorType.SyntheticNodeTraceRouteUdp:
                case AvailableMonitorType.SyntheticNodeTraceRouteTcp:
                case AvailableMonitorType.SyntheticNodeTraceRouteSack:
                case AvailableMonitorType.SyntheticNodeTraceRouteQuic:
                    displayTestType = testType == AvailableTestType.NodeToNode ? AvailableDisplayTestType.NodeToNode : AvailableDisplayTestType.Traceroute;
                    break;
                case AvailableMonitorType.SyntheticNodeWebSocket:
                    displayTestType = AvailableDisplayTestType.WebSocket;
                    break;
                case AvailableMonitorType.SyntheticNodeMqtt:
                    displayTestType = AvailableDisplayTestType.Mqtt;
                    break;
                case AvailableMonitorType.SyntheticNodeWifi:
                    displayTestType = AvailableDisplayTestType.Wifi;
                    break;
                case AvailableMonitorType.SyntheticNodeBgp:
                case AvailableMonitorType.SyntheticNodeBgpBasic:
                    displayTestType = AvailableDisplayTestType.Bgp;
                    break;
                case AvailableMonitorType.WebPageTest:
                    // Any test type other than Transactional, including HtmlContent, gives the URL
                    // form.
                    displayTestType = testType == AvailableTestType.Transactional ? AvailableDisplayTestType.WebPageTestTransaction : AvailableDisplayTestType.WebPageTestUrl;
                    break;
            }
            return displayTestType;
        }

        /// <summary>
        /// Unlisted values, including numbers with no enum member, give an empty string rather than
        /// null or the enum name.
        /// </summary>
        public static String GetMonitorTypeName(AvailableMonitorType monitorType) {
            switch (monitorType) {
                case AvailableMonitorType.SyntheticNode:
                    return "IE Browser";
                case AvailableMonitorType.RealUser:
                    return "RealUser";
                case AvailableMonitorType.SyntheticNodeSingleObject:
                    return "Object";
                case AvailableMonitorType.SyntheticNodeEmulated:
                    return "Emulated";
                case AvailableMonitorType.SyntheticNodeBrowserFeoDesktop:
                    return "Browser FEO Desktop";
                case AvailableMonitorType.SyntheticNodeMqtt:
                    return "MQTT";
                case AvailableMonitorType.SyntheticNodeImap:
                    return "IMAP";
                case AvailableMonitorType.SyntheticNodeNtp:
                    return "NTP";
                case AvailableMonitorType.SyntheticNodePing:
                    return "Ping";
                case AvailableMonitorType.SyntheticNodeTraceRoute:
                    return "Trace Route";
                case AvailableMonitorType.SyntheticNodeDnsTrace:
                    return "DNS Trace";
                case AvailableMonitorType.SyntheticNodePingTcp:
                    return "TCP Ping";
                case AvailableMonitorType.SyntheticNodeDnsExperience:
                    return "DNS Experience";
                case AvailableMonitorType.SyntheticNodeDnsDirect:
                    return "DNS Direct";
                case AvailableMonitorType.SyntheticNodeTraceRouteUdp:
                    return "UDP Trace Route";
                case AvailableMonitorType.SyntheticNodePortTcp:
                    return "TCP Port";
                case AvailableMonitorType.SyntheticNodeFtp:
                    return "FTP";
                case AvailableMonitorType.SyntheticNodeApiRealTimeSummary:
                    return "API Real Time";
                case AvailableMonitorType.SyntheticNodeBrowserChrome:
                    return "Chrome Browser";
                case AvailableMonitorType.SyntheticNodeEmulatedPlus:
                    return "Playback";
                case AvailableMonitorType.SyntheticNodeEmulatedPlusMobile:
                    return "Mobile Playback";
                case AvailableMonitorType.SyntheticNodeSmtp:
                    return "SMTP";
                case AvailableMonitorType.SyntheticNodePortUdp:
                    return "UDP Port";
                case AvailableMonitorType.SyntheticNodePingUdp:
                    return "UDP Ping";
                case AvailableMonitorType.SyntheticNodeStreaming:
                    return "Streaming";
                case AvailableMonitorType.SyntheticNodeEmulatedApi:
                    return "API";
                case AvailableMonitorType.SyntheticNodeBrowserMobile:
                    return "Mobile";
                case AvailableMonitorType.SyntheticNodeSftp:
                    return "SFTP";
                case AvailableMonitorType.SyntheticNodeShellScript:
                    return "Shell Script";
                case AvailableMonitorType.SyntheticNodeSsh:
                    return "SSH";
                case AvailableMonitorType.SyntheticNodeSsl:
                    return "SSL";
                case AvailableMonitorType.SyntheticNodeTraceRouteTcp:
                    return "TCP Trace Route";
                case AvailableMonitorType.SyntheticNodeWebSocket:
                    return "Web Socket";
                case AvailableMonitorType.SyntheticNodeWifi:
                    return "WiFi";
                case AvailableMonitorType.SyntheticNodeBgp:
                    return "BGP";
                case AvailableMonitorType.SyntheticNodeTraceRouteSack:
                    return "SACK Trace Route";
                case AvailableMonitorType.BandwidthTest:
                    return "Bandwidth";
                case AvailableMonitorType.WebPageTest:
                    return "WebPageTest";
                case AvailableMonitorType.UploadLogFile:
                    return "Upload Log File";
                case AvailableMonitorType.SyntheticNodeEdge:
                    return "Edge Browser";
                case AvailableMonitorType.Nprobe:
                    return "Nprobe";
                case AvailableMonitorType.SyntheticNodeBgpBasic:
                    return "BGP Basic";
                case AvailableMonitorType.SyntheticNodeTraceRouteQuic:
                    return "QUIC Trace Route";
                case AvailableMonitorType.NprobeRFactor:
                    return "NprobeRFactor";
                case AvailableMonitorType.BgpPeerStatus:
                    return "BGP Peer Status";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// The members have no explicit values, so they are numbered 0..17 in the order written.
        /// SyntheticGroupTypeAcronyms is indexed by that number and must keep the same order and
        /// count (18).
        /// </summary>
        public enum SyntheticGroupType
        {
            HttpBrowser,
            HttpNonBrowser,
            HttpEmulated,
            TraceRoute,
            Ping,
            Dns,
            Email,
            Ssl,
            Port,
            Wifi,
            Script,
            Ftp,
            Bgp,
            HttpWebSocket,
            Ntp,
            Streaming,
            Other,
            Total
        }

        /// <summary>
        /// Position n is the label of group n. The trailing comma after "TOTAL" adds no entry.
        /// </summary>
        private static readonly String[] SyntheticGroupTypeAcronyms = {
            "HTTP (Browser)",
            "HTTP (Non-Browser)",
            "HTTP (Emulated)",
            "TRACE-ROUTE",
            "PING",
            "DNS",
            "EMAIL",
            "SSL",
            "PORT",
            "WIFI",
            "SCRIPT",
            "FTP",
            "BGP",
            "HTTP (WebSocket)",
            "NTP",
            "STREAMING",
            "OTHER",
            "TOTAL",
        };

        public static String GetSyntheticGroupAcronym(SyntheticGroupType syntheticGroupType)
        {
            String syntheticGroupAcronym;

            Int32 syntheticGroupIndex = (Int32)syntheticGroupType;
            // Values outside the 18 labels give "NA".
            if (0 <= syntheticGroupIndex && syntheticGroupIndex < SyntheticGroupTypeAcronyms.Length)
                syntheticGroupAcronym = SyntheticGroupTypeAcronyms[syntheticGroupIndex];
            else
                syntheticGroupAcronym = "NA";

            return syntheticGroupAcronym;
        }

        /// <summary>
        /// Position n gives the group of the monitor type whose value is n, in the same enum order
        /// as MonitorTypeAcronyms. It has 45 entries as written. Total never appears here, and
        /// neither Ping nor TraceRoute is keyed by protocol.
        /// </summary>
        private static readonly SyntheticGroupType[] SyntheticMonitorToGroup =
        {
            SyntheticGroupType.HttpBrowser,
            SyntheticGroupType.Other,
            SyntheticGroupType.HttpNonBrowser,
            SyntheticGroupType.HttpEmulated,
            SyntheticGroupType.Other,
            SyntheticGroupType.Other,
            SyntheticGroupType.Email,
            SyntheticGroupType.Ntp,
            SyntheticGroupType.Ping,
            SyntheticGroupType.TraceRoute,
            SyntheticGroupType.Dns,
            SyntheticGroupType.Ping,
            SyntheticGroupType.Dns,
            SyntheticGroupType.Dns,
            SyntheticGroupType.TraceRoute,
            SyntheticGroupType.Port,
            SyntheticGroupType.Ftp,
            SyntheticGroupType.Other,
            SyntheticGroupType.HttpBrowser,
            SyntheticGroupType.HttpEmulated,
            SyntheticGroupType.HttpEmulated,
            SyntheticGroupType.Email,
            SyntheticGroupType.Port,
            SyntheticGroupType.Ping,
            SyntheticGroupType.Streaming,
            SyntheticGroupType.HttpNonBrowser,
            SyntheticGroupType.HttpBrowser,
            SyntheticGroupType.Ftp,
            SyntheticGroupType.Script,
            SyntheticGroupType.TraceRoute,
            SyntheticGroupType.HttpWebSocket,
            SyntheticGroupType.Ssl,
            SyntheticGroupType.Wifi,
            SyntheticGroupType.Script,
            SyntheticGroupType.Bgp,
            SyntheticGroupType.TraceRoute,
            SyntheticGroupType.Other,
            SyntheticGroupType.Other,
            SyntheticGroupType.Other,
            SyntheticGroupType.HttpBrowser,
            SyntheticGroupType.Other,
            SyntheticGroupType.Bgp,
            SyntheticGroupType.TraceRoute,
            SyntheticGroupType.Other,
            SyntheticGroupType.Other
        };

        public static SyntheticGroupType GetSynthetciGroupType(AvailableMonitorType monitorType)
        {
            SyntheticGroupType syntheticGroupType;

            Int32 monitorIndex = (Int32)monitorType;
            // Any value with no table entry falls back to Other instead of throwing.
            if (0 <= monitorIndex && monitorIndex < SyntheticMonitorToGroup.Length)
                syntheticGroupType = SyntheticMonitorToGroup[monitorIndex];
            else
                syntheticGroupType = SyntheticGroupType.Other;

            return syntheticGroupType;
        }

        #endregion Methods
    }
}
