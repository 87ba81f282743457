/*
 * Translates between related enums for tests and monitors. It builds a two-way lookup between
 * instant test types and monitor types, and a one-way lookup from display test types to search
 * values. It also uses switch statements to map display types to broader test categories. The two
 * Build methods fill static dictionaries that the rest of this partial class shares.
 * ToMonitorType, ToInstantTestType and ToTestSearchType read those dictionaries through
 * RetrieveValue, passing a fallback each time. The builders must therefore have run before these
 * lookups, or the pairs are not in the dictionaries.
 */
#region Namespaces

using System;

using MivoRia.Hawk.Common.Interfaces.FrontEnd.DataTransferObjects.Search;

#endregion

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public static partial class EnumConversion
    {
        #region Private methods

        /// <summary>
        /// Every Mirror call passes both dictionaries, the monitor-to-instant one first, so each
        /// pair is registered for lookup in both directions from one line. Adding a new instant
        /// type means one more Mirror line here; ToMonitorType and ToInstantTestType need no
        /// change. A few pairs do not follow the naming pattern: TcpUdp pairs with
        /// SyntheticNodePortUdp, and Bandwidth pairs with BandwidthTest, which has no SyntheticNode
        /// prefix.
        /// </summary>
        private static void BuildInstantToMonitorTypeMapping()
        {
            // Common
            Mirror(AvailableInstantMonitorType.DnsTrace, AvailableMonitorType.SyntheticNodeDnsTrace, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.TraceRouteIcmp, AvailableMonitorType.SyntheticNodeTraceRoute, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.TraceRouteUdp, AvailableMonitorType.SyntheticNodeTraceRouteUdp, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.TraceRouteTcp, AvailableMonitorType.SyntheticNodeTraceRouteTcp, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.TraceRouteSack, AvailableMonitorType.SyntheticNodeTraceRouteSack, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.PingIcmp, AvailableMonitorType.SyntheticNodePing, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.PingUdp, AvailableMonitorType.SyntheticNodePingUdp, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.PingTcp, AvailableMonitorType.SyntheticNodePingTcp, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Object, AvailableMonitorType.SyntheticNodeSingleObject, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Emulated, AvailableMonitorType.SyntheticNodeEmulated, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Ftp, AvailableMonitorType.SyntheticNodeFtp, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Tcp, AvailableMonitorType.SyntheticNodePortTcp, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.TcpUdp, AvailableMonitorType.SyntheticNodePortUdp, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.DnsDirect, AvailableMonitorType.SyntheticNodeDnsDirect, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.DnsExperience, AvailableMonitorType.SyntheticNodeDnsExperience, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.ChromeBrowser, AvailableMonitorType.SyntheticNodeBrowserChrome, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Mobile, AvailableMonitorType.SyntheticNodeBrowserMobile, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Playback, AvailableMonitorType.SyntheticNodeEmulatedPlus, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.MobilePlayback, AvailableMonitorType.SyntheticNodeEmulatedPlusMobile, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Smtp, AvailableMonitorType.SyntheticNodeSmtp, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Api, AvailableMonitorType.SyntheticNodeEmulatedApi, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Streaming, AvailableMonitorType.SyntheticNodeStreaming, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Ssh, AvailableMonitorType.SyntheticNodeSsh, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.WebSocket, AvailableMonitorType.SyntheticNodeWebSocket, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Ntp, AvailableMonitorType.SyntheticNodeNtp, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Imap, AvailableMonitorType.SyntheticNodeImap, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Mqtt, AvailableMonitorType.SyntheticNodeMqtt, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Ssl, AvailableMonitorType.SyntheticNodeSsl, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.ShellScript, AvailableMonitorType.SyntheticNodeShellScript, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Wifi, AvailableMonitorType.SyntheticNodeWifi, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Bandwidth, AvailableMonitorType.BandwidthTest, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.Bgp, AvailableMonitorType.SyntheticNodeBgp, _monitorToInstantType, _instantToMonitorType);
            Mirror(AvailableInstantMonitorType.TracerouteQUIC, AvailableMonitorType.SyntheticNodeTraceRouteQuic, _monitorToInstantType, _instantToMonitorType);
        }

        #endregion

        #region Public Methods and Operators	

        /// <summary>
        /// Looks the instant type up in the instant-to-monitor dictionary filled by
        /// BuildInstantToMonitorTypeMapping. SyntheticNode is passed to RetrieveValue as the
        /// fallback for types that have no Mirror pair.
        /// </summary>
        public static AvailableMonitorType ToMonitorType(AvailableInstantMonitorType instantTestType)
        {
            return RetrieveValue(_instantToMonitorType, instantTestType, AvailableMonitorType.SyntheticNode);
        }

        /// <summary>
        /// Reverse of ToMonitorType, with IEBrowser as the fallback. For example, BandwidthTest
        /// comes back as Bandwidth. SyntheticNode has no Mirror pair, so it gets the fallback. That
        /// also means an instant type with no pair, taken through ToMonitorType and then back
        /// through this method, ends up as IEBrowser rather than where it started.
        /// </summary>
        public static AvailableInstantMonitorType ToInstantTestType(AvailableMonitorType monitorType)
        {
            return RetrieveValue(_monitorToInstantType, monitorType, AvailableInstantMonitorType.IEBrowser);
        }

        /// <summary>
        /// Collapses the detailed display test kinds into the coarser test categories. Any display
        /// type not named in a case, such as Ftp, Dns or Ping, drops out of the switch and becomes
        /// SingleUrl.
        /// </summary>
        public static AvailableTestType ToTestType(AvailableDisplayTestType testType)
        {
            switch (testType)
            {
                case AvailableDisplayTestType.HtmlCode:
                    return AvailableTestType.HtmlContent;

                // These five script-driven kinds all share the Transactional category, so after
                // this call they can no longer be told apart.
                case AvailableDisplayTestType.Transaction:
                case AvailableDisplayTestType.Api:
                case AvailableDisplayTestType.WebSocket:
				case AvailableDisplayTestType.Playwright:
                case AvailableDisplayTestType.Puppeteer:
                    return AvailableTestType.Transactional;

                case AvailableDisplayTestType.Bulk:
                    return AvailableTestType.BulkUrl;

                case AvailableDisplayTestType.NodeToNode:
                    return AvailableTestType.NodeToNode;
               
            }
            // Catch-all for every value not matched above. A new display type that needs its own
            // category must get a case, or it is silently treated as SingleUrl.
            return AvailableTestType.SingleUrl;
        }

        /// <summary>
        /// Same idea as the display-type overload, for the instant display enum. Only HtmlCode and
        /// three Transactional kinds have their own cases here. Everything else, whatever the enum
        /// holds, becomes SingleUrl.
        /// </summary>
        public static AvailableTestType ToTestType(AvailableDisplayInstantTestType testType)
        {
            switch (testType)
            {
                case AvailableDisplayInstantTestType.HtmlCode:
                    return AvailableTestType.HtmlContent;

                case AvailableDisplayInstantTestType.Transaction:
                case AvailableDisplayInstantTestType.Api:
                case AvailableDisplayInstantTestType.WebSocket:
                    return AvailableTestType.Transactional;
                    
            }

            return AvailableTestType.SingleUrl;
        }

        /// <summary>
        /// Only the ICMP, UDP and TCP variants of trace route and ping are handled. Each family
        /// collapses to one display test type.
        /// </summary>
        public static AvailableDisplayTestType ToDisplayTestType(AvailableDisplayMonitorType monitorType)
        {
            switch (monitorType)
            {
                case AvailableDisplayMonitorType.TraceRouteIcmp:
                case AvailableDisplayMonitorType.TraceRouteUdp:
                case AvailableDisplayMonitorType.TraceRouteTcp:
                    return AvailableDisplayTestType.TraceRoute;

                case AvailableDisplayMonitorType.PingIcmp:
                case AvailableDisplayMonitorType.PingTcp:
                case AvailableDisplayMonitorType.PingUdp:
                    return AvailableDisplayTestType.Ping;
                // Any other monitor type throws, so callers must limit the input to the six values
                // listed above.
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Assigns through the indexer, so running this more than once overwrites the same keys
        /// instead of failing on duplicates. Display types with no entry here resolve to the
        /// Webpage fallback in ToTestSearchType. For example, Puppeteer is grouped with
        /// Transactional in ToTestType but gets no search value here, so it maps to Webpage.
        /// </summary>
        private static void BuildDisplayToSearchTestTypeMapping()
        {
            _displayToSearchTestType[AvailableDisplayTestType.Transaction] = TestModuleTypeSearchValue.Transaction;
            _displayToSearchTestType[AvailableDisplayTestType.HtmlCode] = TestModuleTypeSearchValue.HtmlCode;
            _displayToSearchTestType[AvailableDisplayTestType.Ftp] = TestModuleTypeSearchValue.Ftp;
            _displayToSearchTestType[AvailableDisplayTestType.Tcp] = TestModuleTypeSearchValue.Tcp;
            _displayToSearchTestType[AvailableDisplayTestType.Smtp] = TestModuleTypeSearchValue.Smtp;
            _displayToSearchTestType[AvailableDisplayTestType.Dns] = TestModuleTypeSearchValue.Dns;
            _displayToSearchTestType[AvailableDisplayTestType.Ping] = TestModuleTypeSearchValue.Ping;
            _displayToSearchTestType[AvailableDisplayTestType.Api] = TestModuleTypeSearchValue.Api;
            _displayToSearchTestType[AvailableDisplayTestType.Streaming] = TestModuleTypeSearchValue.Streaming;
            _displayToSearchTestType[AvailableDisplayTestType.Ssh] = TestModuleTypeSearchValue.Ssh;
            _displayToSearchTestType[AvailableDisplayTestType.TraceRoute] = TestModuleTypeSearchValue.TraceRoute;
            _displayToSearchTestType[AvailableDisplayTestType.WebSocket] = TestModuleTypeSearchValue.WebSocket;
            _displayToSearchTestType[AvailableDisplayTestType.Ntp] = TestModuleTypeSearchValue.Ntp;
            _displayToSearchTestType[AvailableDisplayTestType.Imap] = TestModuleTypeSearchValue.Imap;
            _displayToSearchTestType[AvailableDisplayTestType.Mqtt] = TestModuleTypeSearchValue.Mqtt;
            _displayToSearchTestType[AvailableDisplayTestType.Bulk] = TestModuleTypeSearchValue.Bulk;
            _displayToSearchTestType[AvailableDisplayTestType.Ssl] = TestModuleTypeSearchValue.Ssl;
            _displayToSearchTestType[AvailableDisplayTestType.Bgp] = TestModuleTypeSearchValue.Bgp;
            _displayToSearchTestType[AvailableDisplayTestType.NodeToNode] = TestModuleTypeSearchValue.NodeToNode;
			_displayToSearchTestType[AvailableDisplayTestType.Playwright] = TestModuleTypeSearchValue.Playwright;
            
		}

        /// <summary>
        /// Looks the display test type up in the dictionary filled by
        /// BuildDisplayToSearchTestTypeMapping. Webpage is the fallback for display types with no
        /// entry, including plain single-URL tests.
        /// </summary>
        public static TestModuleTypeSearchValue ToTestSearchType(AvailableDisplayTestType testType)
        {
            return RetrieveValue(_displayToSearchTestType, testType, TestModuleTypeSearchValue.Webpage);
        }

        #endregion

        /// <summary>
        /// Expression-bodied property that returns TestTime on every read; it has no setter and
        /// reads no state.
        /// </summary>
        public static AvailablePartitionTestReportMetricType MirrorApdexMetric => AvailablePartitionTestReportMetricType.TestTime;
    }
}
