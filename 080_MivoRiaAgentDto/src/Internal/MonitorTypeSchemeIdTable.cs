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
        /// An explicit interface implementation, reachable only through IMonitorTypeSchemeIdTable.
        /// </summary>
        Type IMonitorTypeSchemeIdTable.GetPrimaryTestType(AvailableMonitorTypeFlags monitorType)
        {
            // A missing key and a (default, default) entry both leave testType null, so both throw
            // ArgumentException.
            TypeSchemeIdTable.TryGetValue(monitorType, out ( Type testType, string schemeId)result);

            if (result.testType is null)
                throw new ArgumentException($"No internal test type found for {monitorType}.");

            return result.testType;
        }

        string IMonitorTypeSchemeIdTable.GetTestMonitorSchema(AvailableMonitorTypeFlags monitorType)
        {
            // Never throws. It returns null for a missing key, for (default, default) entries and
            // for entries whose scheme is null, so callers must handle null.
            TypeSchemeIdTable.TryGetValue(monitorType, out (Type, string schemeId)result);
            return result.schemeId;
        }

        #endregion Methods

        #region Attributes

        /// <summary>
        /// Entries that use the bare prefix yield just "cp-".
        /// </summary>
        private const string TempMonitorSchemeIdPrefix = "cp-";

        /// <summary>
        /// Keys are single flag values; a combined flags value is not found. Example: cp_ping gives
        /// (IPingTest, "cp-ping") and cp_ftp gives (IFtpTest, "cp-"). Schemes are not unique:
        /// cp_transport_experimental_udp and cp_transport_quic both give "cp-transport-", and
        /// cp_sne and cp_sno_sw give different test types with schemes "cp-sne-" and "cp-sno-".
        /// </summary>
        private readonly IReadOnlyDictionary<AvailableMonitorTypeFlags, (Type, string)> TypeSchemeIdTable = new Dictionary<AvailableMonitorTypeFlags, (Type, string)>()
        {
            { AvailableMonitorTypeFlags.cp_three_tier_http, (default, default) },  // <=== Should not receive this value
            { AvailableMonitorTypeFlags.cp_two_tier_http, (default, default) },  // <=== Should not receive this value
            { AvailableMonitorTypeFlags.cp_two_tier_standalone_http, (default, default) },  // <=== Should not receive this value
            { AvailableMonitorTypeFlags.cp_bs_html, (typeof(IWebBrowserTest), TempMonitorSchemeIdPrefix + "puppeteer-") },
            { AvailableMonitorTypeFlags.cp_bs_http, (typeof(IWebBrowserTest), null) },
            { AvailableMonitorTypeFlags.cp_bs_webrum, (typeof(IWebBrowserTest), TempMonitorSchemeIdPrefix + "mobile-") },
            { AvailableMonitorTypeFlags.cp_dns_direct, (typeof(IDnsTest), TempMonitorSchemeIdPrefix + "dns-direct") },
            { AvailableMonitorTypeFlags.cp_dns_experimental, (typeof(IDnsTest), TempMonitorSchemeIdPrefix + "dns-exp") },
            { AvailableMonitorTypeFlags.cp_dns_tracelist, (typeof(IDnsTest), TempMonitorSchemeIdPrefix + "dns-trace") },
            { AvailableMonitorTypeFlags.cp_sne, (typeof(IEmulatedTest), TempMonitorSchemeIdPrefix + "sne-") },
            { AvailableMonitorTypeFlags.cp_sno_sw, (typeof(IEmulatedTest), TempMonitorSchemeIdPrefix + "sno-") },
            { AvailableMonitorTypeFlags.cp_sneso_https, (typeof(IEmulatedPlusTest), null) },
            { AvailableMonitorTypeFlags.cp_sneso_sssl, (typeof(IEmulatedPlusTest), null) },
            { AvailableMonitorTypeFlags.cp_ftp, (typeof(IFtpTest), TempMonitorSchemeIdPrefix) },
            { AvailableMonitorTypeFlags.cp_imap, (typeof(IImapTest), TempMonitorSchemeIdPrefix) },
            { AvailableMonitorTypeFlags.cp_mqtt, (typeof(IMqttTest), TempMonitorSchemeIdPrefix) },
            { AvailableMonitorTypeFlags.cp_ntp_client, (typeof(INtpTest), TempMonitorSchemeIdPrefix + "ntp") },
            { AvailableMonitorTypeFlags.cp_ping, (typeof(IPingTest), TempMonitorSchemeIdPrefix + "ping") },
            { AvailableMonitorTypeFlags.cp_ping_experimental_tcp, (typeof(IPingTest), TempMonitorSchemeIdPrefix + "ping-tcp") },
            { AvailableMonitorTypeFlags.cp_ping_experimental_udp, (typeof(IPingTest), TempMonitorSchemeIdPrefix + "ping-udp") },
            { AvailableMonitorTypeFlags.cp_transport_experimental_udp, (typeof(IPortTest), TempMonitorSchemeIdPrefix + "transport-") },
            { AvailableMonitorTypeFlags.cp_transport_quic, (typeof(IPortTest), TempMonitorSchemeIdPrefix + "transport-") },
            { AvailableMonitorTypeFlags.cp_rest_api, ( typeof(IFtpTest), null) },
            { AvailableMonitorTypeFlags.cp_sno_wa, (typeof(ISingleObjectTest), TempMonitorSchemeIdPrefix + "sno-") },
            { AvailableMonitorTypeFlags.cp_smtp, (typeof(ISmtpTest), TempMonitorSchemeIdPrefix) },
            { AvailableMonitorTypeFlags.cp_ssh, (typeof(ISshTest), TempMonitorSchemeIdPrefix) },
            { AvailableMonitorTypeFlags.cp_ssh_shell, (typeof(ISshTest), TempMonitorSchemeIdPrefix + "shell") },
            { AvailableMonitorTypeFlags.cp_ssl, (typeof(ISslTest), TempMonitorSchemeIdPrefix) },
            { AvailableMonitorTypeFlags.cp_stream_http, (typeof(IWebBrowserTest), TempMonitorSchemeIdPrefix + "stream-http") },
            { AvailableMonitorTypeFlags.cp_experimental_traceroute, (typeof(ITraceRouteTest), TempMonitorSchemeIdPrefix + "traceroute") },
            { AvailableMonitorTypeFlags.cp_experimental_traceroute_tcp, (typeof(ITraceRouteTest), TempMonitorSchemeIdPrefix + "traceroute-tcp") },
            { AvailableMonitorTypeFlags.cp_experimental_traceroute_udp, (typeof(ITraceRouteTest), TempMonitorSchemeIdPrefix + "traceroute-udp") },
            { AvailableMonitorTypeFlags.cp_experimental_traceroute_sack, (typeof(ITraceRouteTest), TempMonitorSchemeIdPrefix + "traceroute-sack") },
            { AvailableMonitorTypeFlags.cp_experimental_traceroute_quic, (typeof(ITraceRouteTest), TempMonitorSchemeIdPrefix + "traceroute-quic") },
            { AvailableMonitorTypeFlags.cp_ws, (typeof(IWebSocketTest), TempMonitorSchemeIdPrefix + "ws-") },
            { AvailableMonitorTypeFlags.cp_wifi, (typeof(IWifiTest), TempMonitorSchemeIdPrefix + "wifi") },
            { AvailableMonitorTypeFlags.cp_playwright, (typeof(IWebBrowserTest), TempMonitorSchemeIdPrefix + "playwright-") }
        };

        #endregion Attributes
    }
}
