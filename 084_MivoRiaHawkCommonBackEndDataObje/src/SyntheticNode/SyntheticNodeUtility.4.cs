/*
 * Keeps static settings current and builds per-test-type data objects. Configuration change
 * handlers copy each ConfigParameter's new value into a static field or property. The server URL
 * helpers split a delimited string into validated override lists, and the update methods later
 * pick one entry by a clamped index. That pick falls back to a default URL and switches the scheme
 * to https when SSL is forced. The schedule server pick also refreshes the derived node
 * configuration URL. Parameterless factory methods create a fresh raw-data or results object for
 * each test kind, and two delegate types match their signatures.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Bgp;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public static partial class SyntheticNodeUtility
    {
        /// <summary>
        /// Each handler below casts the sender to ConfigParameter and reads the typed value, so it
        /// must be attached only to a ConfigParameter's set-value event. Any other sender causes an
        /// InvalidCastException.
        /// </summary>
        private static void param_OnSetValueSnapshotFilmStripHeight(object sender, EventArgs e)
        {
            _snapshotFilmStripHeight = ((ConfigParameter) sender).ValueInt;
        }

        private static void param_OnSetValueSnapshotFinalOnErrorWidth(object sender, EventArgs e)
        {
            _snapshotFinalOnErrorWidth = ((ConfigParameter) sender).ValueInt;
        }

        private static void param_OnSetValueSnapshotFinalOnErrorHeight(object sender, EventArgs e)
        {
            _snapshotFinalOnErrorHeight = ((ConfigParameter) sender).ValueInt;
        }

        /// <summary>
        /// Unlike the neighbouring size settings, the scale-down factor is read as a byte, not an
        /// int.
        /// </summary>
        private static void param_OnSetValueSnapshotFinalOnErrorScaleDownFactor(object sender, EventArgs e)
        {
            _snapshotFinalOnErrorScaleDownFactor = ((ConfigParameter) sender).ValueByte;
        }

        private static void param_OnSetValueSnapshotJpegQuality(object sender, EventArgs e)
        {
            _snapshotJpegQuality = ((ConfigParameter) sender).ValueInt;
        }

        /// <summary>
        /// This handler assigns a property rather than a backing field, so any logic in that
        /// property's setter runs on each configuration change.
        /// </summary>
        private static void param_onSetValueSonicFeoSaveOptimizedImagesToFileSystem(object sender, EventArgs e)
        {
            SonicFeoSaveOptimizedImagesToFileSystem = ((ConfigParameter) sender).ValueBool;
        }

        private static void param_OnSetValueMaxAssociatedContentZones(object sender, EventArgs e)
        {
            _maxAssociatedContentZones = ((ConfigParameter) sender).ValueInt;
        }

        private static void param_OnSetValueScheduleServerRequestFormatBinary(object sender, EventArgs e)
        {
            _scheduleServerRequestFormatBinary = ((ConfigParameter) sender).ValueBool;
        }

        private static void param_OnSetValueViewPortHeight(object sender, EventArgs e)
        {
            _viewPortHeight = ((ConfigParameter) sender).ValueInt;
        }

        private static void param_OnSetValueViewPortWidth(object sender, EventArgs e)
        {
            _viewPortWidth = ((ConfigParameter) sender).ValueInt;
        }

        /// <summary>
        /// Both regex timeouts are stored as plain ints, as their names suggest, in milliseconds.
        /// </summary>
        private static void param_OnSetValueRegexTimeoutMSecInsight(object sender, EventArgs e)
        {
            _regexTimeoutMSecInsight = ((ConfigParameter) sender).ValueInt;
        }

        private static void param_OnSetValueRegexTimeoutMSecZoneHost(object sender, EventArgs e)
        {
            _regexTimeoutMSecZoneHost = ((ConfigParameter) sender).ValueInt;
        }

        /// <summary>
        /// Resolves the effective URL in three steps: an entry from the override list chosen by
        /// index, otherwise the default, then an optional https rewrite. The result is null only
        /// when no override applies and the default is also null, and it is empty when the default
        /// is empty.
        /// </summary>
        private static string GetServerUrlOverride(string[] urlOverrides, int indexOverride, string urlDefault)
        {
            string urlFinal = null;

            // A null override array counts as empty, so the default URL is used without any
            // indexing.
            int countUrlOverrides = ((null == urlOverrides) ? (0) : (urlOverrides.Length));
            if (0 < countUrlOverrides)
            {
                // The index is clamped into the array bounds rather than rejected. With 3
                // overrides, index 5 selects element 2, and index -1 selects element 0.
                int indexSelected = Math.Max(0, Math.Min(indexOverride, countUrlOverrides - 1));
                urlFinal = urlOverrides[indexSelected];
            }

            // A selected override that is null or empty also falls back to the default, not only a
            // missing list.
            if (string.IsNullOrEmpty(urlFinal))
            {
                urlFinal = urlDefault;
            }

            // The scheme is forced only on a non-empty URL, so a missing URL stays null or empty
            // instead of being passed to SwitchUrlScheme.
            if ((!string.IsNullOrEmpty(urlFinal)) && (_forceSslUsage))
            {
                urlFinal = UrlUtility.SwitchUrlScheme(urlFinal, "https");
            }

            return urlFinal;
        }

        /// <summary>
        /// Parses a delimited list of log server URLs. Each piece is trimmed, blank pieces are
        /// dropped, and each remaining piece goes through ValidateLogServerUrl with a null second
        /// argument. For example, " a ,, b " gives two validated entries.
        /// </summary>
        private static string[] GetLogServerUrlOverrides(string value)
        {
            string[] urlOverrides = null;

            // A null input yields null rather than an empty array.
            if (null != value)
            {
                string[] urls = value.Split(SyntheticUtility.UrlDelimiters);
                int countUrl = urls.Length;
                // Capacity is a hint only. The list holds at most countUrl entries because blank
                // pieces are skipped.
                List<string> urlOverridesList = new List<string>(1 + countUrl);

                string trimmed;

                for (int i = 0; i < countUrl; ++i)
                {
                    trimmed = urls[i].Trim();
                    if (0 < trimmed.Length)
                    {
                        urlOverridesList.Add(ValidateLogServerUrl(trimmed, null));
                    }
                }

                // A list with no non-blank entries also yields null, so callers see a single "no
                // overrides" value and GetServerUrlOverride falls back to the default.
                if (0 < urlOverridesList.Count)
                {
                    urlOverrides = urlOverridesList.ToArray();
                }
            }

            return urlOverrides;
        }

        /// <summary>
        /// Parses schedule server URLs the same way as the log server list. The difference is that
        /// the optional suffix is passed to ValidateScheduleServerUrl for every entry, and a null
        /// suffix is passed through unchanged.
        /// </summary>
        internal static string[] GetScheduleServerUrlOverrides(string value, string suffix = null)
        {
            string[] urlOverrides = null;

            if (null != value)
            {
                string[] urls = value.Split(SyntheticUtility.UrlDelimiters);
                int countUrl = urls.Length;
                List<string> urlOverridesList = new List<string>(1 + countUrl);

                string trimmed;

                for (int i = 0; i < countUrl; ++i)
                {
                    trimmed = urls[i].Trim();
                    if (0 < trimmed.Length)
                    {
                        urlOverridesList.Add(ValidateScheduleServerUrl(trimmed, suffix));
                    }
                }

                if (0 < urlOverridesList.Count)
                {
                    urlOverrides = urlOverridesList.ToArray();
                }
            }

            return urlOverrides;
        }

        /// <summary>
        /// Recomputes the cached log server URL from the current override list, index and default.
        /// It must run again after any of those three fields changes, or the cache keeps the old
        /// choice.
        /// </summary>
        private static void UpdateLogServerUrlOverride()
        {
            _logServerUrlOverride = GetServerUrlOverride(
                _logServerUrlOverrides,
                _indexLogServerUrlOverride,
                _logServerUrl);
        }

        /// <summary>
        /// Refreshes the cached schedule server URL from the current override list, index and
        /// default.
        /// </summary>
        private static void UpdateScheduleServerUrlOverride()
        {
            _scheduleServerUrlOverride = GetServerUrlOverride(
                _scheduleServerUrlOverrides,
                _indexScheduleServerUrlOverride,
                _scheduleServerUrl);

            // This must follow the assignment above, because the configuration URL is derived from
            // the newly chosen schedule server URL. Running it first would derive it from the
            // stale value.
            _syntheticNodeConfigurationUrlOverride = ConvertScheduleServerUrlToSyntheticNodeConfigurationUrl(
                _scheduleServerUrlOverride);
        }

        /// <summary>
        /// Each raw-data factory returns a new instance on every call, so callers never share one
        /// object.
        /// </summary>
        private static BaseSyntheticNodeRawData CreateRawDataBgp()
        {
            return new SyntheticNodeBgpRawData();
        }

        /// <summary>
        /// This factory yields null instead of an instance.
        /// </summary>
        private static BaseSyntheticNodeRawData CreateRawDataWebPageTest()
        {
            return null;
        }

        private static BaseSyntheticNodeRawData CreateRawDataBrowser()
        {
            return new SyntheticNodeBrowserRawData();
        }

        private static BaseSyntheticNodeRawData CreateRawDataDns()
        {
            return new SyntheticNodeDnsTraceRawData();
        }

        private static BaseSyntheticNodeRawData CreateRawDataEmulated()
        {
            return new SyntheticNodeEmulatedRawData();
        }

        private static BaseSyntheticNodeRawData CreateRawDataFtp()
        {
            return new SyntheticNodeFtpRawData();
        }

        private static BaseSyntheticNodeRawData CreateRawDataIMap()
        {
            return new SyntheticNodeIMapRawData();
        }

        private static BaseSyntheticNodeRawData CreateRawDataMqtt()
        {
            return new SyntheticNodeMqttRawData();
        }

        private static BaseSyntheticNodeRawData CreateRawDataNtp()
        {
            return new SyntheticNodeNtpRawData();
        }

        private static BaseSyntheticNodeRawData CreateRawDataPing()
        {
            return new SyntheticNodePingRawData();
        }

        /// <summary>
        /// Edge uses the same raw-data type as the browser test.
        /// </summary>
        private static BaseSyntheticNodeRawData CreateRawDataEdge()
        {
            return new SyntheticNodeBrowserRawData();
        }

        private static BaseSyntheticNodeRawData CreateRawDataPortTcp()
        {
            return new SyntheticNodePortTcpRawData();
        }

        private static BaseSyntheticNodeRawData CreateRawDataSingleObject()
        {
            return new SyntheticNodeSingleObjectRawData();
        }

        private static BaseSyntheticNodeRawData CreateRawDataTraceRoute()
        {
            return new SyntheticNodeTraceRouteRawData();
        }

        private static BaseSyntheticNodeRawData CreateRawDataSmtp()
        {
            return new SyntheticNodeSmtpRawData();
        }

        private static BaseSyntheticNodeRawData CreateRawDataSsh()
        {
            return new SyntheticNodeSshRawData();
        }

        private static BaseSyntheticNodeRawData CreateRawDataSsl()
        {
            return new SyntheticNodeSslRawData();
        }

        private static BaseSyntheticNodeRawData CreateRawDataStreaming()
        {
            return new SyntheticNodeStreamingRawData();
        }

        private static BaseSyntheticNodeRawData CreateRawDataWebSocket()
        {
            return new SyntheticNodeWebSocketRawData();
        }

        private static BaseSyntheticNodeRawData CreateRawDataWifi()
        {
            return new SyntheticNodeWifiRawData();
        }

        /// <summary>
        /// The results factories follow the same pattern as the raw-data ones and return a new
        /// object per call, typed as IResultsData.
        /// </summary>
        private static IResultsData CreateTestResultsDataBgp()
        {
            return new SyntheticNodeBgpTestResultsData();
        }

        /// <summary>
        /// This factory likewise yields null instead of an instance.
        /// </summary>
        private static IResultsData CreateTestResultsDataWebPageTest()
        {
            return null;
        }

        private static IResultsData CreateTestResultsDataBrowser()
        {
            return new SyntheticNodeTestResultsData();
        }

        private static IResultsData CreateTestResultsDataDns()
        {
            return new SyntheticNodeDnsTraceTestResultsData();
        }

        private static IResultsData CreateTestResultsDataEmulated()
        {
            return new SyntheticNodeEmulatedTestResultsData();
        }

        private static IResultsData CreateTestResultsDataFtp()
        {
            return new SyntheticNodeFtpTestResultsData();
        }

        private static IResultsData CreateTestResultsDataIMap()
        {
            return new SyntheticNodeIMapTestResultsData();
        }

        private static IResultsData CreateTestResultsDataMqtt()
        {
            return new SyntheticNodeMqttTestResultsData();
        }

        private static IResultsData CreateTestResultsDataNtp()
        {
            return new SyntheticNodeNtpTestResultsData();
        }

        private static IResultsData CreateTestResultsDataPing()
        {
            return new SyntheticNodePingTestResultsData();
        }

        /// <summary>
        /// Edge results use the same SyntheticNodeTestResultsData type as browser results.
        /// </summary>
        private static IResultsData CreateTestResultsDataEdge()
        {
            return new SyntheticNodeTestResultsData();
        }

        private static IResultsData CreateTestResultsDataPortTcp()
        {
            return new SyntheticNodePortTcpTestResultsData();
        }

        private static IResultsData CreateTestResultsDataPortUdp()
        {
            return new SyntheticNodePortTcpTestResultsData();
        }

        private static IResultsData CreateTestResultsDataSingleObject()
        {
            return new SyntheticNodeSingleObjectTestResultsData();
        }

        private static IResultsData CreateTestResultsDataSmtp()
        {
            return new SyntheticNodeSmtpTestResultsData();
        }

        private static IResultsData CreateTestResultsDataSsh()
        {
            return new SyntheticNodeSshTestResultsData();
        }

        private static IResultsData CreateTestResultsDataSsl()
        {
            return new SyntheticNodeSslTestResultsData();
        }

        private static IResultsData CreateTestResultsDataStreaming()
        {
            return new SyntheticNodeStreamingTestResultsData();
        }

        private static IResultsData CreateTestResultsDataTraceRoute()
        {
            return new SyntheticNodeTraceRouteTestResultsData();
        }

        private static IResultsData CreateTestResultsDataWebSocket()
        {
            return new SyntheticNodeWebSocketTestResultsData();
        }

        private static IResultsData CreateTestResultsDataWifi()
        {
            return new SyntheticNodeWifiTestResultsData();
        }

        /// <summary>
        /// This delegate matches the signature of the raw-data factory methods above, so any of
        /// them can be stored or passed as a value of this type.
        /// </summary>
        private delegate BaseSyntheticNodeRawData CreateRawDataDelegate();

        /// <summary>
        /// This delegate matches the signature of the results factory methods above.
        /// </summary>
        private delegate IResultsData CreateTestResultsDataDelegate();

        /// <summary>
        /// Any code that still uses this enum gets a compiler warning pointing to the type named in
        /// the attribute.
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public enum SyntheticGroupType
        {
            HttpBrowser = 0,
            HttpNonBrowser = 1,
            HttpEmulated = 2,
            TraceRoute = 3,
            Ping = 4,
            Dns = 5,
            Email = 6,
            Ssl = 7,
            Port = 8,
            Wifi = 9,
            Script = 10,
            Ftp = 11,
            Bgp = 12,
            HttpWebSocket = 13,
            Ntp = 14,
            Streaming = 15,
            Other = 16,

            /// <summary>
            /// Total is not a group. It equals the number of real members, because values 0 through
            /// 16 make 17, so it can size arrays indexed by group.
            /// </summary>
            Total = 17,
        }
    }
}
