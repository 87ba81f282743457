/*
 * Gives each monitor type one bit of a 64-bit long through the shift 1L << id, and builds named
 * group masks from those bits as static readonly fields, so a membership test is one AND against a
 * mask. Arrays indexed by a monitor type's numeric value hold its acronym, its output queue and
 * its display group, and each lookup into them returns a default when the value falls outside the
 * table. Conversion helpers turn types into masks and turn masks back into id lists or into one
 * representative type, preferring non-additional types over ping, trace route and wifi. The static
 * fields are initialized in textual order, so a mask or table must be declared above any field
 * that reads it. Smaller helpers compute a network experience score, a throughput, test keys,
 * error names and display names.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    using System;
    using System.Linq;
    using System.Collections.Generic;

    using MivoRia.Common.Interfaces.Core;

    /// <summary>
    /// All state lives in static fields filled by the type initializer in declaration order. A mask
    /// that reads another mask declared further down sees 0 rather than failing, so a misplaced
    /// field silently loses bits. A method reached during initialization, such as
    /// GetMonitorTypeQueueBitFlags, needs its table declared first. Apart from two private masks
    /// every field is readonly or const, and no method here writes a field after initialization.
    /// </summary>
    public static class SyntheticUtility
    {
        /// <summary>
        /// Display groups for monitor types. GetSyntheticGroupAcronym uses each member's numeric
        /// value as an index into SyntheticGroupTypeAcronyms, so the order of the members must
        /// match that array entry by entry. SyntheticMonitorToGroup stores these values per monitor
        /// type id.
        /// </summary>
        public enum SyntheticGroupType
        {
            /// <summary>
            /// Members are numbered from 0 in declaration order, so HttpBrowser is 0 and selects
            /// the first acronym, "HTTP (Browser)".
            /// </summary>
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
            /// <summary>
            /// Other is also the value GetSynthetciGroupType returns for any id beyond the end of
            /// SyntheticMonitorToGroup, so an unmapped monitor type lands here.
            /// </summary>
            Other,
            /// <summary>
            /// Total is the eighteenth member, value 17, and maps to the last acronym, TOTAL. No
            /// entry of SyntheticMonitorToGroup holds it, so no monitor type resolves to this
            /// group.
            /// </summary>
            Total
        }

        /// <summary>
        /// The text of each of these four parameter names equals its field name. The string is what
        /// callers receive, not the identifier, so renaming a field leaves the key unchanged, while
        /// editing the string changes the key itself.
        /// </summary>
        public const string ParameterMaxParallelJobsDnsTrace = "MaxParallelJobsDnsTrace";

        public const string ParameterMaxParallelJobsEmulated = "MaxParallelJobsEmulated";

        public const string ParameterMaxParallelJobsSingleObject = "MaxParallelJobsSingleObject";

        public const string ParameterMaxParallelJobsTraceRoute = "MaxParallelJobsTraceRoute";

        /// <summary>
        /// Max tests that can be requested for a specific get metrics call.
        /// </summary>
        public const int AbsoluteMaxTestsToRequest = 64;

        /// <summary>
        /// Delimiters to use when getting actual domain from a URL.
        /// </summary>
        public static readonly char[] UrlDelimiters = new char[] { ',', '|' };

        /// <summary>
        /// RealUser monitor type bit flag value.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsRealUser = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.RealUser);

        /// <summary>
        /// Any endpoint RealUser monitor type bit flag value.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsRealUserAnyEndpoint = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.Nprobe) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.NprobeRFactor) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.BandwidthTest) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRoute) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteSack) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteTcp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteUdp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteQuic) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePing) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePingTcp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePingUdp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSingleObject) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.UploadLogFile);

        /// <summary>
        /// Synthetic monitor types that do not contain non-debug on error behavior.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsNonDebugOnError = long.MaxValue - (ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePing) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRoute) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsTrace));

        /// <summary>
        /// Synthetic Chrome browser monitor type bit flag values.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticBrowserChrome = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeBrowserChrome) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeBrowserFeoDesktop) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeBrowserMobile);

        /// <summary>
        /// Synthetic IE browser monitor type bit flag value.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticBrowserIE = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNode);

        /// <summary>
        /// Synthetic monitor types that are Heartbeat.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticHeartbeat = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSingleObject) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedApi);

        /// <summary>
        /// Synthetic streaming monitor type bit flag value.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticStreaming = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeStreaming);

        /// <summary>
        /// Synthetic Chrome browser and streaming monitor type bit flag values.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticBrowserChromeOrStreaming = MonitorTypeBitFlagsAnySyntheticBrowserChrome | MonitorTypeBitFlagsAnySyntheticStreaming;

        /// <summary>
        /// Synthetic browser monitor type bit flag value.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticBrowser = MonitorTypeBitFlagsAnySyntheticBrowserIE | MonitorTypeBitFlagsAnySyntheticBrowserChrome | ConvertMonitorTypesToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEdge);

        /// <summary>
        /// Synthetic browser and streaming monitor type bit flag value.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticBrowserOrStreaming = MonitorTypeBitFlagsAnySyntheticBrowser | MonitorTypeBitFlagsAnySyntheticStreaming;

        /// <summary>
        /// Synthetic API real time summary monitor type bit flag value.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticRealTimeSummary = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeApiRealTimeSummary);

        /// <summary>
        /// Synthetic browser, streaming, or RealTimeSummary monitor type bit flag value.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticBrowserOrStreamingOrRealTimeSummary = MonitorTypeBitFlagsAnySyntheticBrowserOrStreaming | MonitorTypeBitFlagsAnySyntheticRealTimeSummary;

        /// <summary>
        /// Synthetic HTTP-based monitor types with the exception of SNO.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticHttpBasedExcludingSingleObject = MonitorTypeBitFlagsAnySyntheticBrowser | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulated) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedApi) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedPlus) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedPlusMobile);

        /// <summary>
        /// Synthetic HTTP-based monitor types.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticHttpBased = MonitorTypeBitFlagsAnySyntheticHttpBasedExcludingSingleObject | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSingleObject);

        /// <summary>
        /// Synthetic monitor types that are providing a port.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticPort = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePortTcp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePortUdp);

        /// <summary>
        /// Synthetic monitor types that work with a certificate.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticHttpBasedWithCertificate = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSingleObject)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeMqtt)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulated)
            | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedApi)
            | MonitorTypeBitFlagsAnySyntheticBrowser
            | MonitorTypeBitFlagsAnySyntheticPort;

        /// <summary>
        /// Synthetic monitor types that are NOT HTTP-based.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticNonHttpBased = long.MaxValue - MonitorTypeBitFlagsAnySyntheticHttpBased;

        /// <summary>
        /// Synthetic monitor types that are HTTP-based, including API real time summary.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticHttpBasedIncludingApiRealTimeSummary = MonitorTypeBitFlagsAnySyntheticHttpBased | MonitorTypeBitFlagsAnySyntheticRealTimeSummary;

        /// <summary>
        /// Synthetic monitor types excluding diagnostic or SNO.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticNonDiagnosticNonSingleObject = MonitorTypeBitFlagsAnySyntheticHttpBasedExcludingSingleObject | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsDirect) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsExperience) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeFtp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeImap) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeMqtt) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSftp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSmtp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeStreaming) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsh) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsl) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeWebSocket) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeShellScript);

        /// <summary>
        /// Synthetic monitor types excluding diagnostic or TraceRoute.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticNonDiagnosticNonTraceRoute = MonitorTypeBitFlagsAnySyntheticHttpBased | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsDirect) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsExperience) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeImap) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeMqtt) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSmtp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsh) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsl) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeStreaming) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeWebSocket) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeShellScript);

        /// <summary>
        /// Synthetic monitor types excluding diagnostic.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticNonDiagnostic = MonitorTypeBitFlagsAnySyntheticNonDiagnosticNonSingleObject | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSingleObject) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePortTcp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePortUdp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePingTcp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePingUdp);

        /// <summary>
        /// Synthetic monitor types relating to DNS for scheduling checks.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticSchedulingDns = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsDirect) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsExperience);

        /// <summary>
        /// BGP Synthetic monitor types.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticBgp = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeBgp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeBgpBasic);

        /// <summary>
        /// Synthetic monitor types relating to DNS.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticDns = MonitorTypeBitFlagsAnySyntheticSchedulingDns | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsTrace);

        /// <summary>
        /// Synthetic emulated monitor types.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticEmulated = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulated) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedApi) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedPlus) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedPlusMobile);

        /// <summary>
        /// Synthetic emulated plus monitor type bit flag values.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticEmulatedPlus = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedPlus) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedPlusMobile);

        /// <summary>
        /// Synthetic FEO desktop browser monitor type bit flag value.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticFeo = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeBrowserFeoDesktop);

        /// <summary>
        /// Synthetic browser and emulated monitor type bit flag values.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticBrowserOrEmulated = MonitorTypeBitFlagsAnySyntheticBrowser | MonitorTypeBitFlagsAnySyntheticEmulated;

        /// <summary>
        /// Synthetic FTP monitor type bit flag values.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticFtp = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeFtp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSftp);

        /// <summary>
        /// Synthetic NTP monitor type bit flag value.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticNtp = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeNtp);

        /// <summary>
        /// Synthetic monitor types relating to ping.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticPing = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePing) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePingTcp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePingUdp);

        /// <summary>
        /// Single-bit mask for the shell script type. The Other, WithDebugOnError, NonDiagnostic
        /// and minute-frequency masks OR in the shell script bit by calling the converter directly
        /// rather than reading this field, so those masks do not depend on where this field is
        /// declared.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticShellScript = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeShellScript);

        /// <summary>
        /// Synthetic monitor type bit flag values for just SNO.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsOnlySyntheticSingleObject = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSingleObject);

        /// <summary>
        /// Synthetic monitor type bit flag values for SNO or port.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticPortOrSingleObject = MonitorTypeBitFlagsAnySyntheticPort | MonitorTypeBitFlagsOnlySyntheticSingleObject;

        /// <summary>
        /// Synthetic monitor type bit flag values for SNO or RealtimeSummary.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticSingleObject = MonitorTypeBitFlagsOnlySyntheticSingleObject | MonitorTypeBitFlagsAnySyntheticRealTimeSummary;

        /// <summary>
        /// Synthetic SMTP monitor types.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticSmtp = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSmtp);

        /// <summary>
        /// Synthetic IMAP monitor type.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticImap = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeImap);

        /// <summary>
        /// Synthetic monitor type that uses MQTT.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticMqtt = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeMqtt);

        /// <summary>
        /// Synthetic SSL monitor type.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticSsl = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsl);

        /// <summary>
        /// Synthetic monitor types relating to trace route.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticTraceRoute = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRoute) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteSack) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteTcp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteUdp) | ConvertMonitorTypesToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteQuic);

        /// <summary>
        /// Synthetic monitor types relating to trace route or ping.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticTraceRouteOrPing = MonitorTypeBitFlagsAnySyntheticTraceRoute | MonitorTypeBitFlagsAnySyntheticPing;

        /// <summary>
        /// Synthetic wifi monitor types.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticWifi = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeWifi);

        /// <summary>
        /// Synthetic WebPageTest monitor types.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnyWebPageTest = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.WebPageTest);

        /// <summary>
        /// Synthetic monitor types relating to trace route or wifi.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticTraceRouteOrWifi = MonitorTypeBitFlagsAnySyntheticTraceRoute | MonitorTypeBitFlagsAnySyntheticWifi;

        /// <summary>
        /// Synthetic WebSocket monitor type bit flag value.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticWebSocket = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeWebSocket);

        /// <summary>
        /// Synthetic transaction monitor type bit flag values.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticTransactional = MonitorTypeBitFlagsAnySyntheticBrowserOrEmulated | MonitorTypeBitFlagsAnySyntheticWebSocket | MonitorTypeBitFlagsAnySyntheticWifi | MonitorTypeBitFlagsAnyWebPageTest;

        /// <summary>
        /// Synthetic monitor types including WebSockets.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticHttpBasedIncludingWebSocket = MonitorTypeBitFlagsAnySyntheticHttpBased | MonitorTypeBitFlagsAnySyntheticWebSocket;

        /// <summary>
        /// Synthetic monitor types that are diagnostic.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticDiagnostic = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsTrace) | MonitorTypeBitFlagsAnySyntheticPing | MonitorTypeBitFlagsAnySyntheticTraceRoute | MonitorTypeBitFlagsAnySyntheticWifi;

        /// <summary>
        /// Synthetic monitor types with default test settings of "debugOnError".
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticWithDebugOnError = MonitorTypeBitFlagsAnySyntheticHttpBased | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsDirect) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsExperience) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeFtp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeImap) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeMqtt) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeNtp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePing) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePingTcp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePingUdp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePortTcp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePortUdp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSftp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsh) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsl) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSmtp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeWebSocket) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeShellScript);

        /// <summary>
        /// Other non-HTTP synthetic monitor types.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticOther = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeFtp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeImap) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeMqtt) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeNtp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePortTcp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePortUdp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSftp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSmtp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsh) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsl) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeWebSocket) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeShellScript);

        /// <summary>
        /// Synthetic monitor types that manages some form of content.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAnySyntheticWithContent = MonitorTypeBitFlagsAnySyntheticHttpBased | MonitorTypeBitFlagsAnySyntheticWifi | MonitorTypeBitFlagsAnySyntheticOther;

        /// <summary>
        /// Synthetic monitor types that cannot be used with wireless nodes.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsPreventUsageInWirelessNodes = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeFtp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSftp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeStreaming);

        /// <summary>
        /// Synthetic monitor types to use for the atomic scheduling algorithm at 1 minute intervals.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsForMinuteFreq = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsDirect) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsExperience) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulated) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedApi) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedPlus) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedPlusMobile) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeImap) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeMqtt) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeNtp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePing) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePingTcp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePingUdp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePortTcp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePortUdp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeShellScript) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSingleObject) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSmtp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsh) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsl) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRoute) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteSack) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteTcp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteUdp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteQuic);

        /// <summary>
        /// Synthetic monitor types that power the old internet weather page.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsInternetWeather = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSingleObject) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulated) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeBrowserFeoDesktop) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeMqtt) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeImap) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeNtp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePing) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRoute) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsTrace) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePingTcp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsExperience) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeDnsDirect) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteUdp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePortTcp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeFtp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeApiRealTimeSummary) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeBrowserChrome) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedPlus) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedPlusMobile) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSmtp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePortUdp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodePingUdp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeStreaming) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedApi) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeBrowserMobile) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSftp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsh) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteTcp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeWebSocket) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsl) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeWifi) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeShellScript) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteSack) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEdge) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeTraceRouteQuic);

        /// <summary>
        /// Synthetic monitor types that can be Insight enabled.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsInsightEnabled = MonitorTypeBitFlagsAnySyntheticBrowserOrEmulated | MonitorTypeBitFlagsAnySyntheticFtp | MonitorTypeBitFlagsAnySyntheticPort | MonitorTypeBitFlagsAnySyntheticStreaming | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeImap) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSingleObject) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSmtp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSsh) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeWebSocket) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeNtp) | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeShellScript);

        /// <summary>
        /// Synthetic monitor types that can be Snapshot enabled.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsSnapshotEnabled = MonitorTypeBitFlagsAnySyntheticBrowser | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeStreaming);

        /// <summary>
        /// Synthetic monitor types that uses total load time to calculate page load time.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsUsesTotalLoadTimePage = MonitorTypeBitFlagsAnySyntheticBrowserOrEmulated | MonitorTypeBitFlagsAnySyntheticPort | MonitorTypeBitFlagsAnySyntheticStreaming | ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeSingleObject);

        /// <summary>
        /// Synthetic monitor types that work only in Windows.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsWindowsOnly = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNode);

        /// <summary>
        /// Synthetic monitor types that work only in Ubuntu.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsLinuxOnly = 0;

        /// <summary>
        /// Synthetic monitor types eligible for alerting.
        /// </summary>
        public static readonly AvailableMonitorType[] MonitorTypesForAlerting = new[]
        {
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
            AvailableMonitorType.SyntheticNodeBgpBasic, // Deprecated -> we do not plan to remove support for this type.
            AvailableMonitorType.SyntheticNodeTraceRouteQuic
        };

        /// <summary>
        /// Maximum recurisons for a BGP route path.
        /// </summary>
        public const int MaxRecursions = 64;

        /// <summary>
        /// Maximum value for monitor type values.
        /// </summary>
        public static readonly AvailableMonitorType MaxMonitorType = Enum.GetValues(typeof(AvailableMonitorType)).Cast<AvailableMonitorType>().Max();

        /// <summary>
        /// Synthetic monitor types that are classified as an additional monitor.
        /// </summary>
        public static readonly AvailableMonitorType[] MonitorTypesForAdditionalMonitor = new[]
        {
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
        /// Synthetic monitor type bit flags that are classified as additional monitors.
        /// </summary>
        public static readonly long MonitorTypeBitFlagsAdditionalMonitor = MonitorTypesForAdditionalMonitor.Select(monitor => ConvertMonitorTypeToMonitorTypeBitFlags(monitor)).Sum();

        /// <summary>
        /// Synthetic monitor types eligible for billing.
        /// </summary>
        public static readonly AvailableMonitorType[] MonitorTypesForBilling = new[]
        {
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
            AvailableMonitorType.SyntheticNodeBgpBasic, // Deprecated -> we do not plan to remove support for this type.
            AvailableMonitorType.SyntheticNodeTraceRouteQuic
        };

        /// <summary>
        /// Maximum number of monitor types to request for billing.
        /// </summary>
        public static readonly int MaxMonitorTypesForBilling = MonitorTypesForBilling.Length;

        /// <summary>
        /// Synthetic monitor types eligible for failure checking.
        /// </summary>
        public static readonly AvailableMonitorType[] MonitorTypesForFailureChecking = new[]
        {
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
        /// Synthetic monitor types eligible for alert scheduling checking.
        /// </summary>
        public static readonly AvailableMonitorType[] MonitorTypesForScheduling = new[]
        {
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
        /// Synthetic monitor types eligible for capture raw data to manage limited capture data usage per-account.
        /// </summary>
        public static readonly AvailableMonitorType[] MonitorTypesForRawData = MonitorTypesForBilling;

        /// <summary>
        /// Synthetic monitor types eligible for webhook notification of raw performance test result data.
        /// </summary>
        public static readonly AvailableMonitorType[] MonitorTypesForDataWebhook = MonitorTypesForBilling.Where(m => m != AvailableMonitorType.SyntheticNodeApiRealTimeSummary && m != AvailableMonitorType.WebPageTest).ToArray();

        /// <summary>
        /// Synthetic monitors eligible for non-browsing jobs.
        /// </summary>
        public static readonly AvailableMonitorType[] MonitorTypesForNonBrowserJob = new[]
        {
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

        /// <summary>
        /// Synthetic Emulated bit flags and Emulated Mobile.
        /// </summary>
        private static long MonitorTypeBitFlagsEmulatedPlus = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedPlus) + ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeEmulatedPlusMobile);

        /// <summary>
        /// Synthetic Browser Feo for desktop.
        /// </summary>
        private static long MonitorTypeBitFlagsFeo = ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeBrowserFeoDesktop);

        /// <summary>
        /// Synthetic monitor types programmatic acronyms.
        /// </summary>
        private static readonly string[] MonitorTypeAcronyms = new[]
        {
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
        };

        /// <summary>
        /// Synthetic monitor types to its monitor type queue value (values ordered based)
        /// </summary>
        private static readonly AvailableMonitorType?[] MonitorTypeToMonitorTypeQueue = new AvailableMonitorType?[]
        {
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNode,
            (AvailableMonitorType?)null,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeSingleObject,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeEmulated,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNode,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeDnsTrace,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeDnsTrace,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeSingleObject,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeSingleObject,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeTraceRoute,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeDnsTrace,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeSingleObject,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeDnsTrace,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeDnsTrace,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeTraceRoute,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeSingleObject,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeTraceRoute,
            (AvailableMonitorType?)null,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNode,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeEmulated,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeEmulated,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeDnsTrace,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeSingleObject,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeSingleObject,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNode,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeEmulated,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNode,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeTraceRoute,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeTraceRoute,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeTraceRoute,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeEmulated,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeDnsTrace,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeTraceRoute,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeTraceRoute,
            (AvailableMonitorType?)null,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeTraceRoute,
            (AvailableMonitorType?)null,
            (AvailableMonitorType?)null,
            (AvailableMonitorType?)null,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNode,
            (AvailableMonitorType?)null,
            (AvailableMonitorType?)null,
            (AvailableMonitorType?)AvailableMonitorType.SyntheticNodeTraceRoute,
            (AvailableMonitorType?)null,
            (AvailableMonitorType?)null
        };

        /// <summary>
        /// Synthetic group acronyms for display.
        /// </summary>
        private static readonly string[] SyntheticGroupTypeAcronyms = new[]
        {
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
            "TOTAL"
        };

        /// <summary>
        /// Synthetic groups that map to specific monitor types.
        /// </summary>
        private static readonly SyntheticGroupType[] SyntheticMonitorToGroup = new[]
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

        // Output MFS queues
        /// <summary>
        /// Browser monitor type queue bit flags.
        /// </summary>
        public static readonly long MonitorTypeQueueBitFlagsBrowser = GetMonitorTypeQueueBitFlags(AvailableMonitorType.SyntheticNode);

        /// <summary>
        /// DNS monitor type queue bit flags.
        /// </summary>
        public static readonly long MonitorTypeQueueBitFlagsDnsTrace = GetMonitorTypeQueueBitFlags(AvailableMonitorType.SyntheticNodeDnsTrace);

        /// <summary>
        /// Emulated monitor type queue bit flags.
        /// </summary>
        public static readonly long MonitorTypeQueueBitFlagsEmulated = GetMonitorTypeQueueBitFlags(AvailableMonitorType.SyntheticNodeEmulated);

        /// <summary>
        /// Single Object monitor type queue bit flags.
        /// </summary>
        public static readonly long MonitorTypeQueueBitFlagsSingleObject = GetMonitorTypeQueueBitFlags(AvailableMonitorType.SyntheticNodeSingleObject);

        /// <summary>
        /// Single Object monitor type queue bit flags without monitor types that are additional monitors.
        /// </summary>
        public static readonly long MonitorTypeQueueBitFlagsSingleObjectMinusAdditionalMonitorTypes = MonitorTypeQueueBitFlagsSingleObject & (~MonitorTypeBitFlagsAnySyntheticPing);

        /// <summary>
        /// Trace Route monitor type queue bit flags.
        /// </summary>
        public static readonly long MonitorTypeQueueBitFlagsTraceRoute = GetMonitorTypeQueueBitFlags(AvailableMonitorType.SyntheticNodeTraceRoute);

        /// <summary>
        /// Trace Route monitor type queue bit flags without monitor types that are additional monitors.
        /// </summary>
        public static readonly long MonitorTypeQueueBitFlagsTraceRouteMinusAdditionalMonitorTypes = MonitorTypeQueueBitFlagsTraceRoute & (~MonitorTypeBitFlagsAnySyntheticTraceRouteOrWifi);

        /// <summary>
        /// Maximum custom report dimension type.
        /// </summary>
        public static readonly AvailableLightCustomReportNonDateKey MaxReportDimensionType = Enum.GetValues(typeof(AvailableLightCustomReportNonDateKey)).Cast<AvailableLightCustomReportNonDateKey>().Max();

        /// <summary>
        /// Maximum partition test report metric type.
        /// </summary>
        public static readonly AvailablePartitionTestReportMetricType MaxReportMetricType = Enum.GetValues(typeof(AvailablePartitionTestReportMetricType)).Cast<AvailablePartitionTestReportMetricType>().Max();

        /// <summary>
        /// Maximum partition test report metric data type.
        /// </summary>
        public static readonly AvailablePartitionTestReportMetricDataType MaxReportDataType = Enum.GetValues(typeof(AvailablePartitionTestReportMetricDataType)).Cast<AvailablePartitionTestReportMetricDataType>().Max();

        /// <summary>
        /// Maximum partition test report metric derivative type.
        /// </summary>
        public static readonly AvailablePartitionTestReportMetricDerivativeType MaxReportDerivativeType = Enum.GetValues(typeof(AvailablePartitionTestReportMetricDerivativeType)).Cast<AvailablePartitionTestReportMetricDerivativeType>().Max();

        /// <summary>
        /// Maximum report type.
        /// </summary>
        public static readonly AvailablePartitionTestReportType MaxReportType = Enum.GetValues(typeof(AvailablePartitionTestReportType)).Cast<AvailablePartitionTestReportType>().Max();

        #region Synthetic Experience Score

        /// <summary>
        /// Round-trip time, in the unit of the roundTripTime argument, at or below which a network
        /// test gets the full time quality of 100. Shorter times are clamped up to this value
        /// before scoring.
        /// </summary>
        public const double SyntheticExperienceScorePerfectNetworkTime = 20.0;

        /// <summary>
        /// Round-trip time at or above which the time quality drops to 0. The same constant is also
        /// the 100-point top of both quality scales in the score, so changing it moves the time
        /// ceiling and the maximum loss quality together.
        /// </summary>
        public const double SyntheticExperienceScoreZeroNetworkTime = 100.0;

        /// <summary>
        /// Weight of the packet-loss quality in the weighted mean. At 2 against a time weight of 1,
        /// loss makes up two thirds of the score.
        /// </summary>
        public const double SyntheticExperienceScoreNetworkPacketLossWeight = 2.0;

        /// <summary>
        /// Weight of the round-trip quality. The mean divides by the sum of both weights, which is
        /// 3 with the current values.
        /// </summary>
        public const double SyntheticExperienceScoreNetworkTimeWeight = 1.0;

        #endregion

        /// <summary>
        /// Blends a packet-loss quality and a round-trip quality into one score by a weighted mean.
        /// Loss quality is 100 minus the loss percentage. Time quality falls linearly from 100 at a
        /// time of 20 to 0 at a time of 100, with the time clamped to that range. Example: loss 10
        /// and time 60 give 90 and 100 - 100 * (40 / 80) = 50, so (2 * 90 + 1 * 50) / 3 = 76.67.
        /// </summary>
        public static double CalculateSyntheticExperienceScoreForNetworkTests(double? packetLossPct, double? roundTripTime)
        {
            // The method returns early only when both inputs are null. With one input present it
            // still produces a score and treats the other as described below.
            if (packetLossPct == null && roundTripTime == null)
            {
                // 0 means no data, but a test with 100 percent loss and a time of 100 or more also
                // scores (2 * 0 + 0) / 3 = 0, so the result alone does not tell the two cases
                // apart.
                return 0.0;
            }

            // A null loss counts as 0 percent, which gives the full loss quality of 100. For
            // example, time 20 with no loss value scores (2 * 100 + 100) / 3 = 100.
            var qualityFromPackLoss = SyntheticExperienceScoreZeroNetworkTime - (packetLossPct ?? 0.0);
            // Stays 0 when no round-trip time is given, so a loss-only score tops out at two
            // thirds of the scale: loss 0 alone gives 2 * 100 / 3 = 66.67.
            double qualityFromTime = 0.0;

            // Only a measured round-trip time contributes time quality. Otherwise the 0 above
            // enters the mean with its weight of 1.
            if (roundTripTime != null)
            {
                // Clamps the time into [20, 100] and subtracts 20 to get 0 to 80. Dividing by 80,
                // the width of that range, gives a fraction from 0 to 1, which is scaled to the
                // 100-point range and taken from 100. A time of 15 clamps to 20 and scores 100;
                // 250 clamps to 100 and scores 0. The literal 80 equals the difference of the two
                // time constants, so it must change with them.
                qualityFromTime = SyntheticExperienceScoreZeroNetworkTime -
                                  SyntheticExperienceScoreZeroNetworkTime *
                                  ((Math.Min(SyntheticExperienceScoreZeroNetworkTime,
                                         Math.Max(SyntheticExperienceScorePerfectNetworkTime, roundTripTime.Value)) - SyntheticExperienceScorePerfectNetworkTime) / 80.0);
            }

            // Weighted mean of the two qualities. Time 20 with loss 5 gives (2 * 95 + 1 * 100) / 3
            // = 96.67, and time 100 with loss 0 gives (200 + 0) / 3 = 66.67.
            return ((SyntheticExperienceScoreNetworkPacketLossWeight * qualityFromPackLoss) + (SyntheticExperienceScoreNetworkTimeWeight * qualityFromTime)) / (SyntheticExperienceScoreNetworkPacketLossWeight + SyntheticExperienceScoreNetworkTimeWeight);
        }

        /// <summary>
        /// Converts a byte count and a duration in milliseconds into kilobytes per second, counting
        /// 1024 bytes to a kilobyte. Bytes per millisecond is a thousand times bytes per second, so
        /// dividing by 1.024 turns it into units of 1024 bytes per second. Example: 2048 bytes in
        /// 1000 ms gives 2048 / (1000 * 1.024) = 2.
        /// </summary>
        public static double? CalculateThroughput(double bytes, double timeMSec)
        {
            // A zero duration would divide by zero and a negative one would give a negative rate,
            // and a negative byte count has no meaning, so all of these return null. Zero bytes
            // with a positive duration passes and gives 0.
            if (bytes < 0 || timeMSec <= 0)
            {
                // null keeps "no rate" apart from a measured rate of 0 for the caller.
                return null;
            }

            // 1.024 is 1024 bytes per kilobyte divided by 1000 milliseconds per second, which
            // folds both unit changes into one divisor.
            const double KilobytesPerSecondConversion = 1.024;

            return bytes / (timeMSec * KilobytesPerSecondConversion);
        }

        /// <summary>
        /// Maximum number of monitor type values.
        /// </summary>
        public const int MaxMonitorTypeValues = 45;

        #region Bit Flag Utilities
        /// <summary>
        /// Checks whether the flags contain one monitor type by casting it to its byte id and
        /// reusing the byte overload. It is an extension, so it reads as
        /// flags.HasMonitorType(type).
        /// </summary>
        public static bool HasMonitorType(this long monitorTypeBitFlags, AvailableMonitorType monitorType) => HasMonitorType(monitorTypeBitFlags, (byte)monitorType);

        /// <summary>
        /// Builds the type's bit with 1L &lt;&lt; id and ANDs it with the flags. C# uses only the
        /// low six bits of a long shift count, so an id of 64 or more lands on bit id modulo 64.
        /// The test is 0 &lt; result, so it holds for bits 0 to 62; a lone bit 63 makes the result
        /// negative.
        /// </summary>
        public static bool HasMonitorType(this long monitorTypeBitFlags, byte monitorTypeId) => 0 < (monitorTypeBitFlags & (1L << monitorTypeId));

        /// <summary>
        /// True when the flags hold at least one of the two BGP bits and nothing outside BGP and
        /// the real time summary bit.
        /// </summary>
        public static bool HasMonitorTypeBgpOnly(long monitorTypeBitFlags) => HasMonitorTypeSpecificGroupOnly(monitorTypeBitFlags, MonitorTypeBitFlagsAnySyntheticBgp);

        /// <summary>
        /// True when the two masks share at least one bit. AND is symmetric, so swapping the
        /// arguments gives the same answer, and an empty mask on either side gives false.
        /// </summary>
        public static bool AreAnyMonitorTypeBitFlagsTargeted(this long monitorTypeBitFlagsTargeted, long monitorTypeBitFlagsPermitted) => 0 < (monitorTypeBitFlagsTargeted & monitorTypeBitFlagsPermitted);

        /// <summary>
        /// True when any DNS bit is set, whatever else is present. Unlike the Only helpers, it does
        /// not reject other types in the mask.
        /// </summary>
        public static bool HasMonitorTypeDns(long monitorTypeBitFlags) => 0 < (monitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticDns);

        /// <summary>
        /// Uses the private EmulatedPlus mask, which adds the two playback bits with + rather than
        /// OR. When the two types have different ids this equals
        /// MonitorTypeBitFlagsAnySyntheticEmulatedPlus.
        /// </summary>
        public static bool HasMonitorTypeEmulatedPlus(this long monitorTypeBitFlags) => 0 < (monitorTypeBitFlags & MonitorTypeBitFlagsEmulatedPlus);

        /// <summary>
        /// Any-bit test against the private mask, which holds only the FEO desktop browser bit.
        /// </summary>
        public static bool HasMonitorTypeFeo(long monitorTypeBitFlags) => 0 < (monitorTypeBitFlags & MonitorTypeBitFlagsFeo);

        /// <summary>
        /// True when any browser, emulated or SingleObject bit is set. Neither the API real time
        /// summary bit nor WebSocket is part of this mask.
        /// </summary>
        public static bool HasMonitorTypeHttpBased(long monitorTypeBitFlags) => 0 < (monitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticHttpBased);

        /// <summary>
        /// Ping, TCP ping or UDP ping only, optionally with the real time summary bit. Any other
        /// type makes it false.
        /// </summary>
        public static bool HasMonitorTypePingOnly(long monitorTypeBitFlags) => HasMonitorTypeSpecificGroupOnly(monitorTypeBitFlags, MonitorTypeBitFlagsAnySyntheticPing);

        /// <summary>
        /// Allows any mix of ping, trace route and wifi types plus real time summary. Ping with
        /// wifi is true, while ping with SingleObject is false.
        /// </summary>
        public static bool HasMonitorTypePingTraceRouteOrWifiOnly(long monitorTypeBitFlags) => HasMonitorTypeSpecificGroupOnly(monitorTypeBitFlags, MonitorTypeBitFlagsAnySyntheticTraceRouteOrPing | MonitorTypeBitFlagsAnySyntheticWifi);

        /// <summary>
        /// Only the five trace route types, optionally with real time summary.
        /// </summary>
        public static bool HasMonitorTypeTraceRouteOnly(long monitorTypeBitFlags) => HasMonitorTypeSpecificGroupOnly(monitorTypeBitFlags, MonitorTypeBitFlagsAnySyntheticTraceRoute);

        /// <summary>
        /// Any mix of ping and trace route types. A wifi bit makes it false, unlike
        /// HasMonitorTypePingTraceRouteOrWifiOnly.
        /// </summary>
        public static bool HasMonitorTypeTraceRouteOrPingOnly(long monitorTypeBitFlags) => HasMonitorTypeSpecificGroupOnly(monitorTypeBitFlags, MonitorTypeBitFlagsAnySyntheticTraceRouteOrPing);

        /// <summary>
        /// Any mix of trace route and wifi. A ping bit makes it false.
        /// </summary>
        public static bool HasMonitorTypeTraceRouteOrWifiOnly(long monitorTypeBitFlags) => HasMonitorTypeSpecificGroupOnly(monitorTypeBitFlags, MonitorTypeBitFlagsAnySyntheticTraceRouteOrWifi);

        /// <summary>
        /// Uses the additional-monitor mask built from MonitorTypesForAdditionalMonitor, which
        /// holds the same nine bits as ping, trace route and wifi combined.
        /// </summary>
        public static bool HasMonitorTypeAdditionalMonitorTypeOnly(long monitorTypeBitFlags) => HasMonitorTypeSpecificGroupOnly(monitorTypeBitFlags, MonitorTypeBitFlagsAdditionalMonitor);

        /// <summary>
        /// Requires two things: the flags share a bit with the group, and they have no bit outside
        /// the union of the group and real time summary. The real time summary bit is therefore
        /// tolerated, but it does not satisfy the first test on its own. With the ping group: TCP
        /// ping plus real time summary is true, real time summary alone is false, ping plus SSL is
        /// false, and empty flags give false.
        /// </summary>
        public static bool HasMonitorTypeSpecificGroupOnly(long monitorTypeBitFlags, long monitorTypeBitFlagsGroupOnly) => AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlags, monitorTypeBitFlagsGroupOnly) && !AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlags, ~(MonitorTypeBitFlagsAnySyntheticRealTimeSummary | monitorTypeBitFlagsGroupOnly));

        /// <summary>
        /// Derives a short name from the enum member's name. A leading SyntheticNode prefix is cut,
        /// and the bare SyntheticNode member becomes IE. Names without the prefix, such as RealUser
        /// or WebPageTest, come back unchanged, and a value with no named member comes back as its
        /// number in text, since that is what ToString returns for it.
        /// </summary>
        public static string GetMonitorTypeEfficientName(AvailableMonitorType monitorType)
        {
            var name = monitorType.ToString();

            // The match is ordinal-insensitive to nothing beyond the prefix: only names that begin
            // with exactly "SyntheticNode" are shortened.
            if (name.StartsWith("SyntheticNode"))
            {
                // 13 is the length of "SyntheticNode", so SyntheticNodePingTcp becomes PingTcp and
                // SyntheticNodeBrowserChrome becomes BrowserChrome.
                name = name.Substring(13);
                // Only the member named exactly SyntheticNode leaves nothing after the cut, so
                // only it becomes IE.
                if (string.IsNullOrEmpty(name))
                {
                    name = "IE";
                }
            }

            return name;
        }

        /// <summary>
        /// Finds the acronym by using the type's numeric value as an index into
        /// MonitorTypeAcronyms. That array has 45 entries, the same count as MaxMonitorTypeValues.
        /// A new monitor type needs an entry at the position equal to its value, or it reads as NA.
        /// </summary>
        public static string GetMonitorTypeAcronym(this AvailableMonitorType monitorType)
        {
            string name = null;

            var monitorTypeId = (int)monitorType;
            // The range check makes negative values and values past the table give NA instead of
            // throwing IndexOutOfRangeException.
            if (0 <= monitorTypeId && monitorTypeId < MonitorTypeAcronyms.Length)
            {
                name = MonitorTypeAcronyms[monitorTypeId];
            }
            else
            {
                name = "NA";
            }

            return name;
        }

        /// <summary>
        /// Casts the type to its byte id before the lookup. The byte overload below sets the
        /// fallback rules.
        /// </summary>
        public static AvailableMonitorType GetMonitorTypeQueue(AvailableMonitorType monitorType) => GetMonitorTypeQueue((byte)monitorType);

        /// <summary>
        /// Maps a type id to the type whose queue runs it, through MonitorTypeToMonitorTypeQueue.
        /// An id past the table falls back to SyntheticNode. An id inside the table whose entry is
        /// null gets GetValueOrDefault's result, the enum's zero value, rather than the
        /// SyntheticNode fallback.
        /// </summary>
        public static AvailableMonitorType GetMonitorTypeQueue(byte monitorTypeId)
        {
            // Fallback for ids beyond the 45 table entries. It is overwritten for every id that is
            // inside the table.
            var monitorTypeQueue = AvailableMonitorType.SyntheticNode;
            // Reads the table only within its length, so ids of 45 and above keep the
            // SyntheticNode fallback.
            if (0 <= monitorTypeId && monitorTypeId < MonitorTypeToMonitorTypeQueue.Length) { monitorTypeQueue = MonitorTypeToMonitorTypeQueue[monitorTypeId].GetValueOrDefault(); }
            return monitorTypeQueue;
        }

        /// <summary>
        /// Collects into one mask every type id whose queue entry equals the given queue. Static
        /// field initializers call it to build the MonitorTypeQueueBitFlags fields, and it reads
        /// MonitorTypeToMonitorTypeQueue. That table must therefore stay declared above those
        /// fields, or it would still be null during initialization and the loop would throw.
        /// </summary>
        public static long GetMonitorTypeQueueBitFlags(AvailableMonitorType monitorTypeQueue)
        {
            long monitorTypeBitFlags = 0;
            // The table length, 45, bounds the ids, so no id reaches the 64-bit wrap of the shift.
            var count = MonitorTypeToMonitorTypeQueue.Length;
            for (var monitorTypeId = 0; monitorTypeId < count; monitorTypeId++)
            {
                var monitorTypeQueueForEvaluation = MonitorTypeToMonitorTypeQueue[monitorTypeId];
                // Null entries mark ids that belong to no queue. They are skipped so they never
                // add a bit to any queue's mask.
                if (monitorTypeQueueForEvaluation == null)
                {
                    continue;
                }

                // Compares the entry with the requested queue. Several ids can share one queue,
                // and each of them contributes its own bit.
                if (monitorTypeQueueForEvaluation.Value == monitorTypeQueue)
                {
                    // Each id is visited once, so each bit is added at most once and += gives the
                    // same result as OR. For example, ids 2 and 7 on the same queue give 4 + 128 =
                    // 132.
                    monitorTypeBitFlags += ConvertMonitorTypeToMonitorTypeBitFlags((byte)monitorTypeId);
                }
            }

            // 0 when no id maps to the queue, as for a queue type that appears nowhere in the
            // table.
            return monitorTypeBitFlags;
        }

        /// <summary>
        /// Casts the type to its byte id and delegates, so both overloads produce the same single
        /// bit.
        /// </summary>
        public static long ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType monitorType) => ConvertMonitorTypeToMonitorTypeBitFlags((byte)monitorType);

        /// <summary>
        /// The one-bit-per-type encoding that the masks in this class are built from: id 0 gives 1,
        /// id 5 gives 32. The shift count is taken modulo 64, so id 64 would give the same bit as
        /// id 0.
        /// </summary>
        public static long ConvertMonitorTypeToMonitorTypeBitFlags(byte monitorTypeId) => 1L << monitorTypeId;

        /// <summary>
        /// Combines any number of types into one mask with OR, so a repeated type is counted once:
        /// (Ping, Ping) equals Ping alone. A null array or no arguments returns 0.
        /// </summary>
        public static long ConvertMonitorTypesToMonitorTypeBitFlags(params AvailableMonitorType[] monitorTypes)
        {
            long allowedSyntheticTypeBitFlags = 0;

            // A null array is treated as empty instead of throwing, so the loop below runs zero
            // times.
            var count = monitorTypes?.Length ?? 0;

            for (var pos = 0; pos < count; pos++)
            {
                // OR rather than + keeps a duplicate from carrying into the neighbouring bit.
                allowedSyntheticTypeBitFlags |= ConvertMonitorTypeToMonitorTypeBitFlags((byte)monitorTypes[pos]);
            }

            // The result has one bit per distinct type passed, and 0 for none.
            return allowedSyntheticTypeBitFlags;
        }

        /// <summary>
        /// Turns a mask into the types it holds, in ascending id order. The real time summary and
        /// upload log file bits are left out.
        /// </summary>
        public static AvailableMonitorType[] ConvertMonitorTypeBitFlagsToMonitorTypes(long monitorTypeBitFlags) => GetMonitorTypeListFromMonitorTypeBitFlags(monitorTypeBitFlags).Select(m => (AvailableMonitorType)m).ToArray();

        /// <summary>
        /// Gives the same list as numeric ids rather than enum values, without the enum cast.
        /// </summary>
        public static long[] ConvertMonitorTypeBitFlagsToNumericArray(long monitorTypeBitFlagsToUse) => GetMonitorTypeListFromMonitorTypeBitFlags(monitorTypeBitFlagsToUse).ToArray();

        /// <summary>
        /// Walks the mask from bit 0 upward, shifting it right one place per step and recording the
        /// position of each set bit. A mask of 10, binary 1010, gives ids 1 and 3 unless one of
        /// them is a skipped type. The loop runs while the remaining mask is positive, so 0 gives
        /// an empty list, and so does a mask with bit 63 set, because such a mask is negative.
        /// </summary>
        private static List<long> GetMonitorTypeListFromMonitorTypeBitFlags(long monitorTypeBitFlagsToUse)
        {
            var monitorTypesToUse = new List<long>();
            // Position of the bit now in the lowest place. It equals the type id, because each
            // type's bit is 1L << id.
            var bitNumber = 0;
            // Stops once no higher bits remain, so a positive mask takes at most 63 steps and
            // sparse high bits cost only up to the highest one.
            while (monitorTypeBitFlagsToUse > 0)
            {
                // Tests only the lowest bit of what is left of the mask.
                if (0 < (monitorTypeBitFlagsToUse & 1))
                {
                    // Casts the bit position back to a type to decide whether it is reported.
                    switch ((AvailableMonitorType)bitNumber)
                    {
                        // Real time summary and upload log file bits are dropped from the output
                        // even when set, so they never appear in the array forms of a mask.
                        case AvailableMonitorType.SyntheticNodeApiRealTimeSummary:
                        case AvailableMonitorType.UploadLogFile:
                            break;
                        default:
                            monitorTypesToUse.Add(bitNumber);
                            break;
                    }
                }

                // The remaining mask is positive here, so the arithmetic shift brings in zeros and
                // the loop ends once the highest set bit has been consumed.
                monitorTypeBitFlagsToUse >>= 1;
                bitNumber++;
            }

            // Ids come out in ascending order, with no duplicates, since each bit position is
            // visited once.
            return monitorTypesToUse;
        }

        /// <summary>
        /// Drops the additional monitor bits, meaning the ping, trace route and wifi types, but
        /// only when the mask also holds some other bit. Ping with SingleObject gives SingleObject.
        /// Ping with trace route is returned unchanged, since nothing else is present.
        /// </summary>
        public static long GetPrimaryMonitorTypeBitFlags(long monitorTypeBitFlags)
        {
            var monitorTypeBitFlagsPrimary = monitorTypeBitFlags;
            // Both parts must be non-zero, so a mask of only additional types never collapses to
            // 0. The second part also counts bits such as real time summary as "other".
            if (0L < (monitorTypeBitFlagsPrimary & MonitorTypeBitFlagsAdditionalMonitor) && 0L < (monitorTypeBitFlagsPrimary & ~MonitorTypeBitFlagsAdditionalMonitor))
            {
                // Keeps every bit outside the additional set, including real time summary and any
                // non-synthetic bits.
                monitorTypeBitFlagsPrimary &= ~MonitorTypeBitFlagsAdditionalMonitor;
            }

            // Either the input unchanged or the input minus its additional bits; no bit is ever
            // added.
            return monitorTypeBitFlagsPrimary;
        }

        /// <summary>
        /// Picks one representative type from a mask. The first type in enum order that is not an
        /// additional type wins, and a lone additional type that makes up the whole mask also wins.
        /// With only additional types, a ping type is chosen if a trace route type is also present;
        /// otherwise the first non-wifi additional type, or wifi. Zero, negative or fully skipped
        /// masks return SyntheticNode.
        /// </summary>
        public static AvailableMonitorType GetMonitorTypeFromMonitorTypeBitFlags(long monitorTypeBitFlags, bool allowGlimpse = false)
        {
            // Result for a mask that is 0 or negative, or that holds only skipped types, such as
            // real time summary alone.
            var monitorType = AvailableMonitorType.SyntheticNode;

            // A negative mask, with bit 63 set, skips the search entirely and returns
            // SyntheticNode.
            if (0 < monitorTypeBitFlags)
            {
                // Set once the loop chooses a type, which also ends the loop.
                var hasFlag = false;
                // Holds the first additional type seen, and is replaced only while it is still
                // wifi. It therefore ends as the first non-wifi additional type, or as wifi when
                // no other additional type was seen.
                AvailableMonitorType? monitorTypeWifi = null;
                // First ping-family type seen. It is used only when a trace route type is also
                // present.
                AvailableMonitorType? monitorTypePing = null;
                // Marks that some trace route type is in the mask. The trace route type itself is
                // not stored here.
                var hasTraceRoute = false;

                // Enum.GetValues returns the values sorted by unsigned magnitude, so "first" in
                // this loop means lowest value, and the lowest qualifying type wins.
                foreach (var monitor in Enum.GetValues(typeof(AvailableMonitorType)).Cast<AvailableMonitorType>())
                {
                    // The real time summary type is never chosen. RealUser is chosen only when
                    // allowGlimpse is set.
                    // Only the monitor types that own a bit (0..BgpPeerStatus); the other names of the enum would wrap onto their bits.
                    if (monitor < 0 || monitor > AvailableMonitorType.BgpPeerStatus || monitor == AvailableMonitorType.SyntheticNodeApiRealTimeSummary || (monitor == AvailableMonitorType.RealUser && !allowGlimpse))
                    {
                        // A skipped type contributes no bit here, so a mask holding only such
                        // types falls through to the SyntheticNode default.
                        continue;
                    }

                    // Bit for the current type, built the same way as
                    // ConvertMonitorTypeToMonitorTypeBitFlags.
                    var monitorTypeBitFlagsCurrent = 1L << (byte)monitor;
                    if (0 < (monitorTypeBitFlags & monitorTypeBitFlagsCurrent))
                    {
                        // A non-additional type is chosen as soon as it is seen. An additional
                        // type is accepted here only when its bit is the entire mask, as for a
                        // test that is plain ping.
                        if (monitorTypeBitFlagsCurrent == monitorTypeBitFlags || !AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlagsCurrent, MonitorTypeBitFlagsAdditionalMonitor))
                        {
                            hasFlag = true;
                            monitorType = monitor;
                            // break stops at the first qualifying type, so for a mask with two
                            // HTTP types the one with the smaller value is returned.
                            break;
                        }

                        // Keeps the first additional type, but lets a later one replace it while
                        // the kept one is wifi. So wifi followed by a trace route type keeps the
                        // trace route type.
                        if (monitorTypeWifi == null || monitorTypeWifi == AvailableMonitorType.SyntheticNodeWifi)
                        {
                            monitorTypeWifi = monitor;
                        }

                        // A trace route type only sets the marker here. It is returned later only
                        // if it was kept in monitorTypeWifi.
                        if (IsSyntheticTraceRouteMonitorType(monitor))
                        {
                            hasTraceRoute = true;
                        }
                        else if (IsSyntheticPingMonitorType(monitor) && monitorTypePing == null)
                        {
                            // Only the first ping type is kept, so TCP ping seen after plain ping
                            // does not replace it.
                            monitorTypePing = monitor;
                        }
                    }
                }

                // Reached only when every set bit that was considered is an additional type, so a
                // non-additional choice has already ended the loop.
                if (!hasFlag)
                {
                    // Ping with trace route resolves to the ping type, whichever of the two has
                    // the lower value.
                    if (hasTraceRoute && monitorTypePing != null)
                    {
                        monitorType = monitorTypePing.Value;
                    }
                    else if (monitorTypeWifi != null)
                    {
                        // Otherwise the first non-wifi additional type, or wifi. For trace route
                        // with wifi this returns the trace route type.
                        monitorType = monitorTypeWifi.Value;
                    }
                }
            }

            return monitorType;
        }

        /// <summary>
        /// Formats the mask through EnumerationUtility and names each type with
        /// GetMonitorTypeAcronym, so the text follows the MonitorTypeAcronyms table and unknown
        /// values read NA.
        /// </summary>
        public static string GetMonitorTypeBitFlagsString(this long monitorTypeBitFlags) => EnumerationUtility.GetBitFlagsString<AvailableMonitorType>(monitorTypeBitFlags, true, GetMonitorTypeAcronym);

        /// <summary>
        /// Same acronym naming, with ", " as the separator and 3 passed as the last argument to
        /// EnumerationUtility.
        /// </summary>
        public static string GetMonitorTypeBitFlagsStringShortened(long monitorTypeBitFlags) => EnumerationUtility.GetBitFlagsString<AvailableMonitorType>(monitorTypeBitFlags, true, false, ", ", GetMonitorTypeAcronym, 3);

        /// <summary>
        /// Clears the additional monitor and real time summary bits unconditionally. Unlike
        /// GetPrimaryMonitorTypeBitFlags, a ping-only mask becomes 0 here.
        /// </summary>
        public static long GetMonitorTypeBitFlagsExcludingAdditionalMonitorTypes(long monitorTypeBitFlags) => monitorTypeBitFlags & (~(MonitorTypeBitFlagsAdditionalMonitor | MonitorTypeBitFlagsAnySyntheticRealTimeSummary));
        #endregion Bit Flag Utilities

        /// <summary>
        /// Builds a string key from a test id: scheduled tests get an S prefix and instantaneous
        /// ones an I, so 42 gives S42 or I42 and the two kinds never collide for the same id.
        /// </summary>
        public static string GetTestKey(this long id, bool isInstantaneous = false)
        {
            // The default false makes the scheduled form the one returned when the flag is
            // omitted.
            return !isInstantaneous ? GetTestKeyScheduled(id) : GetTestKeyInstantaneous(id);
        }

        public static string GetTestKeyScheduled(this long id)
        {
            // The id is formatted as is, so a negative id gives a key such as S-5.
            return $"S{id}";
        }

        public static string GetTestKeyInstantaneous(long id)
        {
            return $"I{id}";
        }

        /// <summary>
        /// Same test as IsSyntheticAdditionalMonitorType(byte): true for the ping, trace route and
        /// wifi type ids.
        /// </summary>
        public static bool IsAdditionalMonitorType(byte monitorTypeId) => 0 < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorTypeId) & SyntheticUtility.MonitorTypeBitFlagsAdditionalMonitor);

        public static bool IsBandwidthMonitorType(AvailableMonitorType monitorType) => monitorType == AvailableMonitorType.BandwidthTest;

        public static bool IsBgpPeerStatusMonitorType(AvailableMonitorType monitorType) => monitorType == AvailableMonitorType.BgpPeerStatus;

        /// <summary>
        /// Both Nprobe variants count as endpoint desktop app types. No other type does.
        /// </summary>
        public static bool IsEndpointDesktopAppMonitorType(AvailableMonitorType monitorType) => monitorType == AvailableMonitorType.Nprobe || monitorType == AvailableMonitorType.NprobeRFactor;

        public static bool IsRealUserMonitorType(AvailableMonitorType monitorType) => monitorType == AvailableMonitorType.RealUser;

        /// <summary>
        /// Tests membership in MonitorTypeBitFlagsRealUserAnyEndpoint. That mask holds the Nprobe,
        /// bandwidth, ping, trace route, single object and upload log types and not RealUser, so
        /// RealUser itself returns false here.
        /// </summary>
        public static bool IsRealUserEndpointMonitorType(AvailableMonitorType monitorType) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsRealUserAnyEndpoint);

        /// <summary>
        /// Mask form of the check above: true when any endpoint bit is present, whatever else is
        /// set.
        /// </summary>
        public static bool IsRealUserEndpointMonitorTypeBitFlags(long monitorTypeBitFlags) => 0L < (monitorTypeBitFlags & MonitorTypeBitFlagsRealUserAnyEndpoint);

        /// <summary>
        /// Treats every type as synthetic except RealUser and, unless treatBgpPeerStatusAsSynthetic
        /// is set, BgpPeerStatus. Other types, such as BandwidthTest, Nprobe or an undefined value,
        /// fall to the default and count as synthetic.
        /// </summary>
        public static bool IsSyntheticMonitorType(AvailableMonitorType monitorType, bool treatBgpPeerStatusAsSynthetic = false)
        {
            switch (monitorType)
            {
                // RealUser is never synthetic, whatever the flag.
                case AvailableMonitorType.RealUser: return false;
                // BgpPeerStatus follows the caller's flag and so is not synthetic by default.
                case AvailableMonitorType.BgpPeerStatus: return treatBgpPeerStatusAsSynthetic;
                default: return true;
            }
        }

        /// <summary>
        /// The WithDebugOnError mask holds every HTTP-based type and most protocol types. It leaves
        /// out trace route, DNS trace, streaming, wifi, BGP, WebPageTest and real time summary.
        /// </summary>
        public static bool IsSyntheticMonitorTypeWithDebugOnError(AvailableMonitorType monitorType) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticWithDebugOnError);
        
        /// <summary>
        /// True for both BGP and BGP basic.
        /// </summary>
        public static bool IsSyntheticBgpMonitorType(AvailableMonitorType monitorType) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticBgp);

        /// <summary>
        /// Browser mask: SyntheticNode, browser Chrome, FEO desktop, browser mobile and Edge.
        /// </summary>
        public static bool IsSyntheticBrowserMonitorType(AvailableMonitorType monitorType) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticBrowser);

        /// <summary>
        /// The browser types plus the four emulated types: Emulated, EmulatedApi, EmulatedPlus and
        /// EmulatedPlusMobile.
        /// </summary>
        public static bool IsSyntheticBrowserOrEmulatedMonitorType(AvailableMonitorType monitorType) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticBrowserOrEmulated);

        /// <summary>
        /// Transactional adds WebSocket, wifi and WebPageTest to the browser and emulated types.
        /// </summary>
        public static bool IsSyntheticTransactionalMonitorType(this AvailableMonitorType monitorType) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticTransactional);

        /// <summary>
        /// The browser types plus streaming.
        /// </summary>
        public static bool IsSyntheticBrowserOrStreamingMonitorType(AvailableMonitorType monitorType) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticBrowserOrStreaming);

        /// <summary>
        /// Diagnostic: DNS trace, the three ping types, the five trace route types and wifi.
        /// </summary>
        public static bool IsSyntheticDiagnosticMonitorType(AvailableMonitorType monitorType) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticDiagnostic);

        /// <summary>
        /// Casts the type to its byte id and uses the byte overload.
        /// </summary>
        public static bool IsSyntheticDnsMonitorType(AvailableMonitorType monitorType) => IsSyntheticDnsMonitorType((byte)monitorType);

        /// <summary>
        /// DNS mask: DNS direct, DNS experience and DNS trace.
        /// </summary>
        public static bool IsSyntheticDnsMonitorType(byte monitorType) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticDns);

        /// <summary>
        /// All four emulated types, including EmulatedApi.
        /// </summary>
        public static bool IsSyntheticEmulatedMonitorType(AvailableMonitorType monitorType) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticEmulated);

        /// <summary>
        /// Only EmulatedPlus and EmulatedPlusMobile.
        /// </summary>
        public static bool IsSyntheticEmulatedPlusMonitorType(AvailableMonitorType monitorType) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticEmulatedPlus);

        /// <summary>
        /// FTP and SFTP.
        /// </summary>
        public static bool IsSyntheticFtpMonitorType(AvailableMonitorType monitorType) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticFtp);

        /// <summary>
        /// Casts the type to its byte id and uses the byte overload.
        /// </summary>
        public static bool IsSyntheticHttpMonitorType(AvailableMonitorType monitorType) => IsSyntheticHttpMonitorType((byte)monitorType);

        /// <summary>
        /// HTTP-based mask: the browser, emulated and SingleObject types. WebSocket and real time
        /// summary are not included.
        /// </summary>
        public static bool IsSyntheticHttpMonitorType(byte monitorTypeId) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorTypeId) & MonitorTypeBitFlagsAnySyntheticHttpBased);

        /// <summary>
        /// The HTTP-based types plus WebSocket.
        /// </summary>
        public static bool IsSyntheticHttpMonitorTypeIncludingWebSocket(AvailableMonitorType monitorType) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticHttpBasedIncludingWebSocket);

        public static bool IsSyntheticHttpBasedWithCertificate(AvailableMonitorType monitorType) => IsSyntheticHttpBasedWithCertificate((byte)monitorType);

        /// <summary>
        /// Certificate mask: SingleObject, MQTT, Emulated, EmulatedApi, every browser type and both
        /// port types. EmulatedPlus and EmulatedPlusMobile are not in it.
        /// </summary>
        public static bool IsSyntheticHttpBasedWithCertificate(byte monitorTypeId) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorTypeId) & MonitorTypeBitFlagsAnySyntheticHttpBasedWithCertificate);

        public static bool IsSyntheticNtpMonitorType(AvailableMonitorType monitorType) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticNtp);

        public static bool IsSyntheticPingMonitorType(this AvailableMonitorType monitorType) => IsSyntheticPingMonitorType((byte)monitorType);

        /// <summary>
        /// Ping, TCP ping and UDP ping.
        /// </summary>
        public static bool IsSyntheticPingMonitorType(byte monitorTypeId) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorTypeId) & MonitorTypeBitFlagsAnySyntheticPing);

        public static bool IsSyntheticAdditionalMonitorType(AvailableMonitorType monitorType) => IsSyntheticAdditionalMonitorType((byte)monitorType);

        /// <summary>
        /// Additional monitors: the three ping types, the five trace route types and wifi, built
        /// from MonitorTypesForAdditionalMonitor.
        /// </summary>
        public static bool IsSyntheticAdditionalMonitorType(byte monitorTypeId) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorTypeId) & SyntheticUtility.MonitorTypeBitFlagsAdditionalMonitor);

        /// <summary>
        /// TCP port and UDP port.
        /// </summary>
        public static bool IsSyntheticPortMonitorType(AvailableMonitorType monitorType) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticPort);

        /// <summary>
        /// FTP, SFTP and streaming.
        /// </summary>
        public static bool IsSyntheticPreventUsageInWirelessNodesMonitorType(AvailableMonitorType monitorType) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & SyntheticUtility.MonitorTypeBitFlagsPreventUsageInWirelessNodes);

        public static bool IsSyntheticSingleObjectMonitorType(AvailableMonitorType monitorType) => IsSyntheticSingleObjectMonitorType((byte)monitorType);

        /// <summary>
        /// SingleObject or API real time summary. For the SingleObject bit alone,
        /// MonitorTypeBitFlagsOnlySyntheticSingleObject is the mask to test against.
        /// </summary>
        public static bool IsSyntheticSingleObjectMonitorType(byte monitorTypeId) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorTypeId) & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticSingleObject);

        public static bool IsSyntheticTraceRouteMonitorType(AvailableMonitorType monitorType) => IsSyntheticTraceRouteMonitorType((byte)monitorType);

        /// <summary>
        /// The five trace route types: plain, SACK, TCP, UDP and QUIC.
        /// </summary>
        public static bool IsSyntheticTraceRouteMonitorType(byte monitorTypeId) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorTypeId) & MonitorTypeBitFlagsAnySyntheticTraceRoute);

        public static bool IsSyntheticTraceRouteOrWifiMonitorType(AvailableMonitorType monitorType) => IsSyntheticTraceRouteOrWifiMonitorType((byte)monitorType);

        /// <summary>
        /// The trace route types plus wifi.
        /// </summary>
        public static bool IsSyntheticTraceRouteOrWifiMonitorType(byte monitorTypeId) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorTypeId) & MonitorTypeBitFlagsAnySyntheticTraceRouteOrWifi);

        /// <summary>
        /// Single WebSocket bit, so the HTTP-based checks do not include it.
        /// </summary>
        public static bool IsSyntheticWebSocketMonitorType(AvailableMonitorType monitorType) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticWebSocket);

        public static bool IsSyntheticMqttMonitorType(AvailableMonitorType monitorType) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticMqtt);

        public static bool IsSyntheticSslMonitorType(AvailableMonitorType monitorType) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticSsl);

        public static bool IsSyntheticWifiMonitorType(AvailableMonitorType monitorType) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnySyntheticWifi);

        public static bool IsSyntheticWebPageTestMonitorType(AvailableMonitorType monitorType) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnyWebPageTest);

        /// <summary>
        /// The byte and enum overloads test the same single WebPageTest bit.
        /// </summary>
        public static bool IsSyntheticWebPageTestMonitorType(byte monitorType) => 0L < (ConvertMonitorTypeToMonitorTypeBitFlags(monitorType) & MonitorTypeBitFlagsAnyWebPageTest);

        /// <summary>
        /// Names an error code by casting it to the error enum of the monitor type's family and
        /// calling ToString. For a listed type it overwrites error and returns true. For any other
        /// type, such as streaming, WebSocket, NTP or RealUser, it returns false and leaves error
        /// as the caller passed it. A code with no named member comes back as its number in text.
        /// </summary>
        public static bool TryGetErrorString(AvailableMonitorType monitorType, int errorCode, ref string error)
        {
            var result = true;
            // Cases are grouped by the error enum they share, so a new type needs a case here or
            // the method returns false for it.
            switch (monitorType)
            {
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
                    // Browser, emulated, SingleObject, real time summary, upload log and Edge
                    // types share the WinHttp code enum. The int is cast without narrowing.
                    error = ((WinHttpErrorCode)errorCode).ToString();
                    break;
                case AvailableMonitorType.SyntheticNodePing:
                case AvailableMonitorType.SyntheticNodePingTcp:
                case AvailableMonitorType.SyntheticNodePingUdp:
                    // Ping codes are also cast straight from int, without the byte step used by
                    // the cases below.
                    error = ((AvailablePingErrorCode)errorCode).ToString();
                    break;
                case AvailableMonitorType.SyntheticNodeTraceRoute:
                case AvailableMonitorType.SyntheticNodeTraceRouteUdp:
                case AvailableMonitorType.SyntheticNodeTraceRouteTcp:
                case AvailableMonitorType.SyntheticNodeTraceRouteSack:
                case AvailableMonitorType.SyntheticNodeTraceRouteQuic:
                    // The (byte) cast keeps only the low eight bits, so 300 is named as 44 and -1
                    // as 255.
                    error = ((AvailableTraceRouteErrorCode)(byte)errorCode).ToString();
                    break;
                case AvailableMonitorType.SyntheticNodeDnsTrace:
                case AvailableMonitorType.SyntheticNodeDnsExperience:
                case AvailableMonitorType.SyntheticNodeDnsDirect:
                    // DNS direct and DNS experience share the DNS trace error names.
                    error = ((AvailableDnsTraceErrorCode)(byte)errorCode).ToString();
                    break;
                case AvailableMonitorType.SyntheticNodeMqtt:
                    error = ((AvailableMqttErrorCode)(byte)errorCode).ToString();
                    break;
                case AvailableMonitorType.SyntheticNodePortTcp:
                case AvailableMonitorType.SyntheticNodePortUdp:
                    // TCP and UDP port types share one port error enum.
                    error = ((AvailablePortTcpErrorCode)(byte)errorCode).ToString();
                    break;
                case AvailableMonitorType.SyntheticNodeFtp:
                case AvailableMonitorType.SyntheticNodeSftp:
                    // FTP and SFTP share one error enum.
                    error = ((AvailableFtpErrorCode)(byte)errorCode).ToString();
                    break;
                case AvailableMonitorType.SyntheticNodeSsh:
                case AvailableMonitorType.SyntheticNodeShellScript:
                    // Shell script reports SSH error names.
                    error = ((AvailableSshErrorCode)(byte)errorCode).ToString();
                    break;
                case AvailableMonitorType.SyntheticNodeSsl:
                    error = ((AvailableSslErrorCode)(byte)errorCode).ToString();
                    break;
                case AvailableMonitorType.SyntheticNodeSmtp:
                    error = ((AvailableSmtpErrorCode)(byte)errorCode).ToString();
                    break;
                case AvailableMonitorType.SyntheticNodeImap:
                    error = ((AvailableIMapErrorCode)(byte)errorCode).ToString();
                    break;
                case AvailableMonitorType.SyntheticNodeWifi:
                    error = ((AvailableWifiErrorCode)(byte)errorCode).ToString();
                    break;
                case AvailableMonitorType.SyntheticNodeBgp:
                case AvailableMonitorType.SyntheticNodeBgpBasic:
                    // BGP and BGP basic share one error enum.
                    error = ((AvailableBgpErrorCode)(byte)errorCode).ToString();
                    break;
                case AvailableMonitorType.BandwidthTest:
                    error = ((AvailableBandwidthErrorCode)(byte)errorCode).ToString();
                    break;
                default:
                    // Any type without a case reports failure, and error keeps the caller's value.
                    result = false;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Chooses the display category for a test from its monitor type and, for browser, ping,
        /// trace route and WebPageTest types, from its test type too. Types without a case, such as
        /// SingleObject, real time summary or RealUser, stay Web.
        /// </summary>
        public static AvailableDisplayTestType GetDisplayTestType(AvailableMonitorType monitorType, AvailableTestType testType)
        {
            // Web is the default for unlisted monitor types and for browser types whose test type
            // has no label of its own.
            var displayTestType = AvailableDisplayTestType.Web;
            switch (monitorType)
            {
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
                    // For browser and emulated types, though not EmulatedApi, which is labelled
                    // API, HTML content and transactional tests get their own labels. Any other
                    // test type keeps Web.
                    switch (testType)
                    {
                        case AvailableTestType.HtmlContent:
                            displayTestType = AvailableDisplayTestType.HtmlCode;
                            break;
                        case AvailableTestType.Transactional:
                            displayTestType = AvailableDisplayTestType.Transaction;
                            break;
                        default:
                            break;
                    }

                    break;
                case AvailableMonitorType.SyntheticNodeEdge:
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
                    // A node-to-node ping is labelled Latency; any other ping test is labelled
                    // Ping.
                    displayTestType = testType == AvailableTestType.NodeToNode ? AvailableDisplayTestType.Latency : AvailableDisplayTestType.Ping;
                    break;
                case AvailableMonitorType.SyntheticNodeSmtp:
                    displayTestType = AvailableDisplayTestType.Smtp;
                    break;
                case AvailableMonitorType.SyntheticNodeSsh:
                case AvailableMonitorType.SyntheticNodeShellScript:
                    // Shell script shares the SSH label.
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
                    // Trace route follows the ping rule: node-to-node is Latency, otherwise
                    // TraceRoute.
                    displayTestType = testType == AvailableTestType.NodeToNode ? AvailableDisplayTestType.Latency : AvailableDisplayTestType.TraceRoute;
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
                    // BGP and BGP basic share one label.
                    displayTestType = AvailableDisplayTestType.Bgp;
                    break;
                case AvailableMonitorType.WebPageTest:
                    // WebPageTest splits on Transactional: a custom script label for transactional
                    // tests, a web page label otherwise.
                    displayTestType = testType == AvailableTestType.Transactional ? AvailableDisplayTestType.WptDetailedCustomScript : AvailableDisplayTestType.WptDetailedWebPage;
                    break;
            }

            return displayTestType;
        }

        /// <summary>
        /// Gives a human-readable name per type. Unlike GetMonitorTypeEfficientName, it uses fixed
        /// wording, so EmulatedPlus is Playback and SyntheticNode is IE Browser. Unknown values
        /// return an empty string, not null.
        /// </summary>
        public static string GetMonitorTypeName(AvailableMonitorType monitorType)
        {
            switch (monitorType)
            {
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

                // An empty string for any value without a case, including values cast from numbers
                // with no member.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Looks up the display text for a group by its numeric value in
        /// SyntheticGroupTypeAcronyms. The 18 strings line up with the 18 enum members, so Ping
        /// gives PING and Total gives TOTAL, while a value cast from outside 0 to 17 gives NA.
        /// </summary>
        public static string GetSyntheticGroupAcronym(SyntheticGroupType syntheticGroupType)
        {
            string name;
            var syntheticGroupTypeId = (int)syntheticGroupType;
            if (0 <= syntheticGroupTypeId && syntheticGroupTypeId < SyntheticGroupTypeAcronyms.Length)
            {
                name = SyntheticGroupTypeAcronyms[syntheticGroupTypeId];
            }
            else
            {
                name = "NA";
            }

            return name;
        }

        /// <summary>
        /// Maps a monitor type to its group through SyntheticMonitorToGroup, which has 45 entries
        /// like the acronym and queue tables. Values beyond it fall back to Other, so a new type
        /// without an entry is grouped as Other.
        /// </summary>
        public static SyntheticGroupType GetSynthetciGroupType(AvailableMonitorType monitorType)
        {
            SyntheticGroupType syntheticGroupType;
            var monitorTypeId = (int)monitorType;
            // Negative values and values past the 45 entries skip the table and keep the Other
            // fallback.
            if (0 <= monitorTypeId && monitorTypeId < SyntheticMonitorToGroup.Length)
            {
                syntheticGroupType = SyntheticMonitorToGroup[monitorTypeId];
            }
            else
            {
                syntheticGroupType = SyntheticGroupType.Other;
            }

            return syntheticGroupType;
        }
    }
}
