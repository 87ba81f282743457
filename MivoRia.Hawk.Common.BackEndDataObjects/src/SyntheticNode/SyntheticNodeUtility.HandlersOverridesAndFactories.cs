/*
 * Holds the configuration handlers, server URL override logic and per-test-type object factories
 * for SyntheticNodeUtility, all working on the class's static fields. Each configuration handler
 * copies the new value of the ConfigParameter that raised the event into a static field or
 * property. The URL override helpers split a delimited string into validated URLs. They then pick
 * one entry by a clamped index, fall back to a default, and optionally switch the scheme to https.
 * The two Update methods recompute the cached override URLs from those fields. The factory methods
 * match the two private delegate signatures and return a fresh raw-data or test-results object for
 * one test type.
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
        #region Delegates

        /// <summary>
        /// Signature shared by every CreateRawData factory below; each call returns a new raw-data
        /// object, or null for the web page test type.
        /// </summary>
        private delegate BaseSyntheticNodeRawData CreateRawDataDelegate();

        /// <summary>
        /// Signature shared by every CreateTestResultsData factory below; each call returns a new
        /// results object, or null for the web page test type.
        /// </summary>
        private delegate IResultsData CreateTestResultsDataDelegate();

        #endregion

        #region Configuration parameter event handlers

        /// <summary>
        /// Every handler here casts sender to ConfigParameter, so raising one with any other sender
        /// throws InvalidCastException. None of them range-checks the value; the field simply takes
        /// whatever the parameter holds at that moment.
        /// </summary>
        private static void param_OnSetValueMaxPageSpeedResourceIndexesToDisplay(object sender, EventArgs e)
        {
            _maxPageSpeedResourceIndexesToDisplay = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMinOffsetBetweenRootFirstByteAndChildStart(object sender, EventArgs e)
        {
            _minOffsetBetweenRootFirstByteAndChildStart = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueSnapshotFilmStripWidth(object sender, EventArgs e)
        {
            _snapshotFilmStripWidth = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueSnapshotFilmStripHeight(object sender, EventArgs e)
        {
            _snapshotFilmStripHeight = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueSnapshotFinalOnErrorWidth(object sender, EventArgs e)
        {
            _snapshotFinalOnErrorWidth = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueSnapshotFinalOnErrorHeight(object sender, EventArgs e)
        {
            _snapshotFinalOnErrorHeight = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueSnapshotFinalOnErrorScaleDownFactor(object sender, EventArgs e)
        {
            // The value is read as a byte, so the scale-down factor is limited to 0 through 255.
            _snapshotFinalOnErrorScaleDownFactor = ((ConfigParameter)sender).ValueByte;
        }

        private static void param_OnSetValueSnapshotJpegQuality(object sender, EventArgs e)
        {
            _snapshotJpegQuality = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_onSetValueSonicFeoSaveOptimizedImagesToFileSystem(object sender, EventArgs e)
        {
            // Unlike its neighbours, this handler assigns a property rather than a backing field,
            // so any logic in that property's setter also runs.
            SonicFeoSaveOptimizedImagesToFileSystem = ((ConfigParameter)sender).ValueBool;
        }

        private static void param_OnSetValueMaxAssociatedContentZones(object sender, EventArgs e)
        {
            _maxAssociatedContentZones = ((ConfigParameter)sender).ValueInt; ;
        }

        private static void param_OnSetValueScheduleServerRequestFormatBinary(object sender, EventArgs e)
        {
            _scheduleServerRequestFormatBinary = ((ConfigParameter)sender).ValueBool;
        } 

        private static void param_OnSetValueViewPortHeight(object sender, EventArgs e)
        {
            _viewPortHeight = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueViewPortWidth(object sender, EventArgs e)
        {
            _viewPortWidth = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueRegexTimeoutMSecInsight(object sender, EventArgs e)
        {
            _regexTimeoutMSecInsight = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueRegexTimeoutMSecZoneHost(object sender, EventArgs e)
        {
            _regexTimeoutMSecZoneHost = ((ConfigParameter)sender).ValueInt;
        }

        #endregion

        #region Server URL overrides

        /// <summary>
        /// Picks one URL from the override list by a clamped index. For three overrides and index
        /// 5, Min(5, 2) gives 2, so the third entry is used. For index -1, Max(0, -1) gives 0, so
        /// the first entry is used. A null or empty array skips the lookup, and a null or empty
        /// chosen entry falls back to urlDefault.
        /// </summary>
        private static string GetServerUrlOverride(string[] urlOverrides, int indexOverride, string urlDefault)
        {
            string serverUrlOverride = null;

            // A null array counts as zero overrides, so callers may pass the null that the
            // Get...UrlOverrides methods return when nothing parsed.
            int serverOverrideCount = urlOverrides != null ? urlOverrides.Length : 0;

            if (0 < serverOverrideCount)
            {
                // Clamping both ends means an out-of-range index never throws; it always lands on
                // the nearest valid entry.
                int indexOverrideTmp = System.Math.Max(0, System.Math.Min(indexOverride, serverOverrideCount - 1));

                serverUrlOverride = urlOverrides[indexOverrideTmp];
            }

            if (string.IsNullOrEmpty(serverUrlOverride))
            {
                serverUrlOverride = urlDefault;
            }

            // The https switch is applied only to a non-empty result, so a missing default still
            // comes back as null or empty rather than as a bare scheme.
            if (!string.IsNullOrEmpty(serverUrlOverride) && _forceSslUsage)
            {
                serverUrlOverride = UrlUtility.SwitchUrlScheme(serverUrlOverride, "https");
            }

            return serverUrlOverride;
        }

        /// <summary>
        /// Splits on SyntheticUtility.UrlDelimiters and trims each piece. Blank pieces are dropped
        /// and the rest are passed through ValidateLogServerUrl with a null second argument,
        /// keeping their original order. A value of three pieces whose middle one is only spaces
        /// yields two entries. Null input, or input with no non-blank pieces, returns null rather
        /// than an empty array.
        /// </summary>
        private static string[] GetLogServerUrlOverrides(string value)
        {
            string[] serverUrlOverrides = null;

            if (value != null)
            {
                var urlOverrides = value.Split(SyntheticUtility.UrlDelimiters);

                var urlsOverrideCount = urlOverrides.Length;

                // The capacity is only a sizing hint; the list grows past it if needed and may end
                // up smaller after blanks are skipped.
                var collection = new List<string>(1 + urlsOverrideCount);

                for (int i = 0; i < urlsOverrideCount; ++i)
                {
                    string serverUrlOverrideToValidate = urlOverrides[i].Trim();
                    if (0 < serverUrlOverrideToValidate.Length)
                    {
                        collection.Add(ValidateLogServerUrl(serverUrlOverrideToValidate, null));
                    }
                }

                if (0 < collection.Count)
                {
                    serverUrlOverrides = collection.ToArray();
                }
            }

            return serverUrlOverrides;
        }

        /// <summary>
        /// Works like GetLogServerUrlOverrides, but each piece goes through
        /// ValidateScheduleServerUrl with the caller's suffix, which defaults to null. This method
        /// is internal rather than private, so code elsewhere in the assembly can parse schedule
        /// server lists too.
        /// </summary>
        internal static string[] GetScheduleServerUrlOverrides(string value, string suffix = null)
        {
            string[] serverUrlOverrides = null;

            if (value != null)
            {
                var urlOverrides = value.Split(SyntheticUtility.UrlDelimiters);

                var urlsOverrideCount = urlOverrides.Length;

                var collection = new List<string>(1 + urlsOverrideCount);

                for (int i = 0; i < urlsOverrideCount; ++i)
                {
                    string serverUrlOverrideToValidate = urlOverrides[i].Trim();
                    if (0 < serverUrlOverrideToValidate.Length)
                    {
                        collection.Add(ValidateScheduleServerUrl(serverUrlOverrideToValidate, suffix));
                    }
                }

                if (0 < collection.Count)
                {
                    serverUrlOverrides = collection.ToArray();
                }
            }

            return serverUrlOverrides;
        }

        #endregion

        #region Gets and Updates mode specific

        /// <summary>
        /// Recomputes the cached log server URL. It must be called again whenever the override
        /// list, the override index, the default log URL or the forced-SSL setting changes;
        /// otherwise _logServerUrlOverride keeps its old value.
        /// </summary>
        private static void UpdateLogServerUrlOverride()
        {
            _logServerUrlOverride = GetServerUrlOverride(_logServerUrlOverrides, _indexLogServerUrlOverride, _logServerUrl);
        }

        private static void UpdateScheduleServerUrlOverride()
        {
            // The schedule override is computed first because the node configuration URL on the
            // next line is derived from it. Reversing the two statements would build the
            // configuration URL from the previous schedule override.
            _scheduleServerUrlOverride = GetServerUrlOverride(_scheduleServerUrlOverrides, _indexScheduleServerUrlOverride, _scheduleServerUrl);

            _syntheticNodeConfigurationUrlOverride = ConvertScheduleServerUrlToSyntheticNodeConfigurationUrl(_scheduleServerUrlOverride);
        }

        #endregion

        #region Raw data methods

        private static BaseSyntheticNodeRawData CreateRawDataBgp()
        {
            return new SyntheticNodeBgpRawData();
        }

        /// <summary>
        /// This type has no raw-data object; callers receive null and must handle it.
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
        /// The Edge test type produces the same browser raw-data type as CreateRawDataBrowser, so
        /// both share one parsing shape.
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

        #endregion

        #region Test results data

        /// <summary>
        /// Each results factory returns a new instance per call, so callers never share results
        /// objects between tests.
        /// </summary>
        private static IResultsData CreateTestResultsDataBgp()
        {
            return new SyntheticNodeBgpTestResultsData();
        }

        /// <summary>
        /// This type has no results object; callers receive null, matching
        /// CreateRawDataWebPageTest.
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
        /// The Edge test type reuses the browser results type returned by
        /// CreateTestResultsDataBrowser.
        /// </summary>
        private static IResultsData CreateTestResultsDataEdge()
        {
            return new SyntheticNodeTestResultsData();
        }

        private static IResultsData CreateTestResultsDataPortTcp()
        {
            return new SyntheticNodePortTcpTestResultsData();
        }

        /// <summary>
        /// UDP port tests produce the same results type as TCP port tests, so both protocols are
        /// stored in one shape.
        /// </summary>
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

        #endregion

        #region Obsolete types

        /// <summary>
        /// The attribute only causes compiler warnings for code that uses these names; the enum
        /// still compiles and can be used.
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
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
            /// <summary>
            /// The members take the implicit values 0 through 17, so Total, as the last member,
            /// equals the count of the seventeen members before it; inserting a member anywhere
            /// shifts every later value.
            /// </summary>
            Total
        }

        #endregion
    }
}
