/*
 * Maps monitor type flags to a pair made of the test interface type that handles that monitor and
 * a scheme id string. Both interface methods read the same private dictionary, but they treat a
 * missing value differently: GetPrimaryTestType throws when no test type is found, while
 * GetTestMonitorSchema returns whatever string is stored, which can be null. The three cp_*_http
 * flags are stored with default values, so they behave exactly like flags that are absent from the
 * table. Scheme ids are built from the "cp-" prefix, either on its own or followed by a suffix,
 * and some entries store null instead.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Dto.Interfaces;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Dto.Internal
{
    internal class MonitorTypeSchemeIdTable : IMonitorTypeSchemeIdTable
    {
        #region Methods


        /// <summary>
        /// Explicit interface implementation, so this method can only be called through an
        /// IMonitorTypeSchemeIdTable reference.
        /// </summary>
        Type IMonitorTypeSchemeIdTable.GetPrimaryTestType(AvailableMonitorTypeFlags monitorType)
        {
            // The bool returned by TryGetValue is ignored. On a miss the out value is the default
            // tuple (null, null), so an unknown flag reaches the same throw as the placeholder
            // entries. The element names here are only local labels for the unnamed stored tuple.
            TypeSchemeIdTable.TryGetValue(monitorType, out ( Type testType, string schemeId)result);

            // Example: cp_two_tier_http finds (default, default), so testType is null and an
            // ArgumentException is thrown. SyntheticNodeDnsTrace finds IDnsTest, which is
            // returned.
            if (result.testType is null)
                throw new ArgumentException($"No internal test type found for {monitorType}.");

            return result.testType;
        }

        string IMonitorTypeSchemeIdTable.GetTestMonitorSchema(AvailableMonitorTypeFlags monitorType)
        {
            // No check is made here, so an unknown flag returns null, and so do entries stored
            // with a null scheme such as SyntheticNode. SyntheticNodePing returns "cp-ping".
            TypeSchemeIdTable.TryGetValue(monitorType, out (Type, string schemeId)result);
            return result.schemeId;
        }

        #endregion Methods

        #region Attributes

        /// <summary>
        /// This prefix is concatenated while the table is initialized. Entries such as
        /// SyntheticNodeFtp, SyntheticNodeImap and SyntheticNodeSsl store the bare prefix "cp-" as
        /// their scheme id.
        /// </summary>
        private const string TempMonitorSchemeIdPrefix = "cp-";

        /// <summary>
        /// Instance field, so every table instance builds its own dictionary. The collection
        /// initializer calls Add for each entry, and Add throws on a repeated key, so each flag may
        /// appear only once. Several flags share an identical pair: SyntheticNodePortUdp,
        /// cp_transport_quic and SyntheticNodePortTcp all map to IPortTest with "cp-transport-",
        /// and cp_sno_sw and SyntheticNodeSingleObject both map to ISingleObjectTest with
        /// "cp-sno-".
        /// </summary>
        private readonly IReadOnlyDictionary<AvailableMonitorTypeFlags, (Type, string)> TypeSchemeIdTable = new Dictionary<AvailableMonitorTypeFlags, (Type, string)>()
        {
            { AvailableMonitorTypeFlags.cp_three_tier_http, (default, default) },  // <=== Should not receive this value
            { AvailableMonitorTypeFlags.cp_two_tier_http, (default, default) },  // <=== Should not receive this value
            { AvailableMonitorTypeFlags.cp_two_tier_standalone_http, (default, default) },  // <=== Should not receive this value
            { AvailableMonitorTypeFlags.SyntheticNodeBrowserChrome, (typeof(IWebBrowserTest), TempMonitorSchemeIdPrefix + "puppeteer-") },  // core scheme cp_bs_html
            { AvailableMonitorTypeFlags.SyntheticNode, (typeof(IWebBrowserTest), null) },  // core scheme cp_bs_http
            { AvailableMonitorTypeFlags.SyntheticNodeBrowserMobile, (typeof(IWebBrowserTest), TempMonitorSchemeIdPrefix + "mobile-") },  // core scheme cp_bs_webrum
            { AvailableMonitorTypeFlags.SyntheticNodeDnsDirect, (typeof(IDnsTest), TempMonitorSchemeIdPrefix + "dns-direct") },  // core scheme cp_dns_direct
            { AvailableMonitorTypeFlags.SyntheticNodeDnsExperience, (typeof(IDnsTest), TempMonitorSchemeIdPrefix + "dns-exp") },  // core scheme cp_dns_experimental
            { AvailableMonitorTypeFlags.SyntheticNodeDnsTrace, (typeof(IDnsTest), TempMonitorSchemeIdPrefix + "dns-trace") },  // core scheme cp_dns_tracelist
            { AvailableMonitorTypeFlags.SyntheticNodeEmulated, (typeof(IEmulatedTest), TempMonitorSchemeIdPrefix + "sne-") },  // core scheme cp_sne
            { AvailableMonitorTypeFlags.cp_sno_sw, (typeof(ISingleObjectTest), TempMonitorSchemeIdPrefix + "sno-") },
            { AvailableMonitorTypeFlags.SyntheticNodeEmulatedPlus, (typeof(IEmulatedPlusTest), null) },  // core scheme cp_sneso_https
            { AvailableMonitorTypeFlags.SyntheticNodeEmulatedPlusMobile, (typeof(IEmulatedPlusTest), null) },  // core scheme cp_sneso_sssl
            { AvailableMonitorTypeFlags.SyntheticNodeFtp, (typeof(IFtpTest), TempMonitorSchemeIdPrefix) },  // core scheme cp_ftp
            { AvailableMonitorTypeFlags.SyntheticNodeImap, (typeof(IImapTest), TempMonitorSchemeIdPrefix) },  // core scheme cp_imap
            { AvailableMonitorTypeFlags.SyntheticNodeMqtt, (typeof(IMqttTest), TempMonitorSchemeIdPrefix) },  // core scheme cp_mqtt
            { AvailableMonitorTypeFlags.SyntheticNodeNtp, (typeof(INtpTest), TempMonitorSchemeIdPrefix + "ntp") },  // core scheme cp_ntp_client
            { AvailableMonitorTypeFlags.SyntheticNodePing, (typeof(IPingTest), TempMonitorSchemeIdPrefix + "ping") },  // core scheme cp_ping
            { AvailableMonitorTypeFlags.SyntheticNodePingTcp, (typeof(IPingTest), TempMonitorSchemeIdPrefix + "ping-tcp") },  // core scheme cp_ping_experimental_tcp
            { AvailableMonitorTypeFlags.SyntheticNodePingUdp, (typeof(IPingTest), TempMonitorSchemeIdPrefix + "ping-udp") },  // core scheme cp_ping_experimental_udp
            { AvailableMonitorTypeFlags.SyntheticNodePortUdp, (typeof(IPortTest), TempMonitorSchemeIdPrefix + "transport-") },  // core scheme cp_transport_experimental_udp
            { AvailableMonitorTypeFlags.cp_transport_quic, (typeof(IPortTest), TempMonitorSchemeIdPrefix + "transport-") },
            { AvailableMonitorTypeFlags.SyntheticNodePortTcp, (typeof(IPortTest), TempMonitorSchemeIdPrefix + "transport-") },  // the TCP port test CommEng sends
            { AvailableMonitorTypeFlags.SyntheticNodeEmulatedApi, ( typeof(IFtpTest), null) },  // core scheme cp_rest_api
            { AvailableMonitorTypeFlags.SyntheticNodeSingleObject, (typeof(ISingleObjectTest), TempMonitorSchemeIdPrefix + "sno-") },  // core scheme cp_sno_wa
            { AvailableMonitorTypeFlags.SyntheticNodeSmtp, (typeof(ISmtpTest), TempMonitorSchemeIdPrefix) },  // core scheme cp_smtp
            { AvailableMonitorTypeFlags.SyntheticNodeSsh, (typeof(ISshTest), TempMonitorSchemeIdPrefix) },  // core scheme cp_ssh
            { AvailableMonitorTypeFlags.SyntheticNodeShellScript, (typeof(ISshTest), TempMonitorSchemeIdPrefix + "shell") },  // core scheme cp_ssh_shell
            { AvailableMonitorTypeFlags.SyntheticNodeSsl, (typeof(ISslTest), TempMonitorSchemeIdPrefix) },  // core scheme cp_ssl
            { AvailableMonitorTypeFlags.SyntheticNodeStreaming, (typeof(IWebBrowserTest), TempMonitorSchemeIdPrefix + "stream-http") },  // core scheme cp_stream_http
            { AvailableMonitorTypeFlags.SyntheticNodeTraceRoute, (typeof(ITraceRouteTest), TempMonitorSchemeIdPrefix + "traceroute") },  // core scheme cp_experimental_traceroute
            { AvailableMonitorTypeFlags.SyntheticNodeTraceRouteTcp, (typeof(ITraceRouteTest), TempMonitorSchemeIdPrefix + "traceroute-tcp") },  // core scheme cp_experimental_traceroute_tcp
            { AvailableMonitorTypeFlags.SyntheticNodeTraceRouteUdp, (typeof(ITraceRouteTest), TempMonitorSchemeIdPrefix + "traceroute-udp") },  // core scheme cp_experimental_traceroute_udp
            { AvailableMonitorTypeFlags.SyntheticNodeTraceRouteSack, (typeof(ITraceRouteTest), TempMonitorSchemeIdPrefix + "traceroute-sack") },  // core scheme cp_experimental_traceroute_sack
            { AvailableMonitorTypeFlags.SyntheticNodeTraceRouteQuic, (typeof(ITraceRouteTest), TempMonitorSchemeIdPrefix + "traceroute-quic") },  // core scheme cp_experimental_traceroute_quic
            { AvailableMonitorTypeFlags.SyntheticNodeWebSocket, (typeof(IWebSocketTest), TempMonitorSchemeIdPrefix + "ws-") },  // core scheme cp_ws
            { AvailableMonitorTypeFlags.SyntheticNodeWifi, (typeof(IWifiTest), TempMonitorSchemeIdPrefix + "wifi") },  // core scheme cp_wifi
            { AvailableMonitorTypeFlags.SyntheticNodeEdge, (typeof(IWebBrowserTest), TempMonitorSchemeIdPrefix + "playwright-") }  // core scheme cp_playwright
        };

        #endregion Attributes
    }
}
