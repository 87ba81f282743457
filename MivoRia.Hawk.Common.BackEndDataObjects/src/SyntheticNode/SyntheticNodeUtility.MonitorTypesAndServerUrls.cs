/*
 * Gives older callers the monitor-type bit-flag helpers by forwarding to SyntheticUtility, and
 * builds the server URLs a synthetic node talks to. Log and schedule server URLs are normalized by
 * cutting at a known suffix or server path and re-appending them. Configuration and feeder URLs
 * are derived from the schedule server URL in the same way. Incoming node configuration is written
 * into shared static state, partly under _lockObject. The index pair can then step through the
 * override lists or snap back to the primary entry, and two helpers build string and tuple keys
 * for a report.
 */
using System;
using System.Globalization;
using MivoRia.Common.Core.Install;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode {
    public static partial class SyntheticNodeUtility {
        /// <summary>
        /// Each method from here down to the byte overload of IsSyntheticWebPageTestMonitorType
        /// passes its arguments unchanged to the same-named SyntheticUtility method and returns
        /// that result, with no checks or conversions of its own. Behaviour changes therefore
        /// belong in SyntheticUtility, and these wrappers only need to keep their signatures.
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static AvailableMonitorType[] ConvertMonitorTypeBitFlagsToMonitorTypes(long monitorTypeBitFlags) {
            return SyntheticUtility.ConvertMonitorTypeBitFlagsToMonitorTypes(monitorTypeBitFlags);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static long[] ConvertMonitorTypeBitFlagsToNumericArray(long monitorTypeBitFlagsToUse) {
            return SyntheticUtility.ConvertMonitorTypeBitFlagsToNumericArray(monitorTypeBitFlagsToUse);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static long GetPrimaryMonitorTypeBitFlags(long monitorTypeBitFlags) {
            return SyntheticUtility.GetPrimaryMonitorTypeBitFlags(monitorTypeBitFlags);
        }

        /// <summary>
        /// The wrapper declares its own default of false and always passes allowGlimpse explicitly.
        /// A caller that omits the argument therefore gets false even if SyntheticUtility's own
        /// default differs.
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static AvailableMonitorType GetMonitorTypeFromMonitorTypeBitFlags(long monitorTypeBitFlags, bool allowGlimpse = false) {
            return SyntheticUtility.GetMonitorTypeFromMonitorTypeBitFlags(monitorTypeBitFlags, allowGlimpse);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static string GetMonitorTypeBitFlagsString(long monitorTypeBitFlags) {
            return SyntheticUtility.GetMonitorTypeBitFlagsString(monitorTypeBitFlags);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static string GetMonitorTypeBitFlagsStringShortened(long monitorTypeBitFlags) {
            return SyntheticUtility.GetMonitorTypeBitFlagsStringShortened(monitorTypeBitFlags);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static long GetMonitorTypeBitFlagsExcludingAdditionalMonitorTypes(long monitorTypeBitFlags) {
            return SyntheticUtility.GetMonitorTypeBitFlagsExcludingAdditionalMonitorTypes(monitorTypeBitFlags);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsAdditionalMonitorType(byte monitorTypeId) {
            return SyntheticUtility.IsAdditionalMonitorType(monitorTypeId);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsBandwidthMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsBandwidthMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsBgpPeerStatusMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsBgpPeerStatusMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsEndpointDesktopAppMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsEndpointDesktopAppMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsRealUserMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsRealUserMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsRealUserEndpointMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsRealUserEndpointMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsRealUserEndpointMonitorTypeBitFlags(long monitorTypeBitFlags) {
            return SyntheticUtility.IsRealUserEndpointMonitorTypeBitFlags(monitorTypeBitFlags);
        }

        /// <summary>
        /// As with allowGlimpse above, the default of false is fixed here and forwarded explicitly.
        /// Callers of this wrapper never fall through to SyntheticUtility's default.
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticMonitorType(AvailableMonitorType monitorType, bool treatBgpPeerStatusAsSynthetic = false) {
            return SyntheticUtility.IsSyntheticMonitorType(monitorType, treatBgpPeerStatusAsSynthetic);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticMonitorTypeWithDebugOnError(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticMonitorTypeWithDebugOnError(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticBgpMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticBgpMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticBrowserMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticBrowserMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticBrowserOrEmulatedMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticBrowserOrEmulatedMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticTransactionalMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticTransactionalMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticBrowserOrStreamingMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticBrowserOrStreamingMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticDiagnosticMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticDiagnosticMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticDnsMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticDnsMonitorType(monitorType);
        }

        /// <summary>
        /// The byte overloads let callers holding a raw monitor type id query the same category
        /// without first casting to AvailableMonitorType.
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticDnsMonitorType(byte monitorType) {
            return SyntheticUtility.IsSyntheticDnsMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticEmulatedMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticEmulatedMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticEmulatedPlusMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticEmulatedPlusMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticFtpMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticFtpMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticHttpMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticHttpMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticHttpMonitorType(byte monitorTypeId) {
            return SyntheticUtility.IsSyntheticHttpMonitorType(monitorTypeId);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticHttpMonitorTypeIncludingWebSocket(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticHttpMonitorTypeIncludingWebSocket(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticHttpBasedWithCertificate(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticHttpBasedWithCertificate(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticHttpBasedWithCertificate(byte monitorTypeId) {
            return SyntheticUtility.IsSyntheticHttpBasedWithCertificate(monitorTypeId);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticNtpMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticNtpMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticPingMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticPingMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticPingMonitorType(byte monitorTypeId) {
            return SyntheticUtility.IsSyntheticPingMonitorType(monitorTypeId);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticAdditionalMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticAdditionalMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticAdditionalMonitorType(byte monitorTypeId) {
            return SyntheticUtility.IsSyntheticAdditionalMonitorType(monitorTypeId);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticPortMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticPortMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticPreventUsageInWirelessNodesMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticPreventUsageInWirelessNodesMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticSingleObjectMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticSingleObjectMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticSingleObjectMonitorType(byte monitorTypeId) {
            return SyntheticUtility.IsSyntheticSingleObjectMonitorType(monitorTypeId);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticTraceRouteMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticTraceRouteMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticTraceRouteMonitorType(byte monitorTypeId) {
            return SyntheticUtility.IsSyntheticTraceRouteMonitorType(monitorTypeId);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticTraceRouteOrWifiMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticTraceRouteOrWifiMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticTraceRouteOrWifiMonitorType(byte monitorTypeId) {
            return SyntheticUtility.IsSyntheticTraceRouteOrWifiMonitorType(monitorTypeId);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticWebSocketMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticWebSocketMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticMqttMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticMqttMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticSslMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticSslMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticWifiMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticWifiMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticWebPageTestMonitorType(AvailableMonitorType monitorType) {
            return SyntheticUtility.IsSyntheticWebPageTestMonitorType(monitorType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool IsSyntheticWebPageTestMonitorType(byte monitorType) {
            return SyntheticUtility.IsSyntheticWebPageTestMonitorType(monitorType);
        }

        /// <summary>
        /// Only a null suffix falls back to "/sn.ashx". An empty string is kept as given, so the
        /// URL ends at LogServerPath with nothing after it.
        /// </summary>
        public static string ValidateLogServerUrl(string logServerUrl, string suffix = null) {
            return ValidateServerUrl(logServerUrl, LogServerPath, suffix ?? "/sn.ashx");
        }

        /// <summary>
        /// Same defaulting as ValidateLogServerUrl, but the URL is normalized against
        /// ScheduleServerPath instead of LogServerPath.
        /// </summary>
        public static string ValidateScheduleServerUrl(string scheduleServerUrl, string suffix = null) {
            return ValidateServerUrl(scheduleServerUrl, ScheduleServerPath, suffix ?? "/sn.ashx");
        }

        public static string ValidateServerUrl(string serverUrl, string serverPath, string suffix) {
            if (string.IsNullOrEmpty(serverUrl)) {
                return null;
            }

            // The trim runs before the second emptiness test, so a string of only spaces is
            // treated like an empty one and yields null.
            var url = serverUrl.Trim();
            if (string.IsNullOrEmpty(url)) {
                return null;
            }

            // LastIndexOf throws on a null search string and concatenation would silently drop it.
            // Null path and suffix are therefore mapped to empty strings before either is used.
            if (serverPath == null) {
                serverPath = string.Empty;
            }

            if (suffix == null) {
                suffix = string.Empty;
            }

            // The search is case-insensitive and takes the last occurrence. Everything after the
            // matched suffix, such as a query string, is discarded and the suffix is written back
            // in its passed-in casing.
            var idx = url.LastIndexOf(suffix, StringComparison.OrdinalIgnoreCase);
            // The test is 0 < idx, not 0 <= idx, so a match at position zero is ignored and the
            // code falls through to the next rule.
            if (0 < idx) {
                url = $"{url.Substring(0, idx)}{suffix}";
            }
            else {
                // The URL already names the server path but not the suffix. The URL is cut at the
                // last path match, dropping anything after it, and then path and suffix are
                // appended.
                idx = url.LastIndexOf(serverPath, StringComparison.OrdinalIgnoreCase);
                if (0 < idx) {
                    url = url.Substring(0, idx) + serverPath + suffix;
                }
                else {
                    idx = url.LastIndexOf('/');
                    if (0 < idx && idx == url.Length - 1) {
                        url = url.Substring(0, idx) + serverPath + suffix;
                    }
                    else {
                        url += serverPath + suffix;
                    }
                }
            }

            // The scheme check is the last step, so it sees the fully rebuilt URL, including the
            // appended path for bare host names such as "h".
            url = UrlUtility.VerifyUrlBeginsWithHttpOrHttps(url);

            return url;
        }

        /// <summary>
        /// Applies the cutting rules of ConvertScheduleServerUrlToOtherUrl with the configuration
        /// suffix. A null or blank schedule URL yields null.
        /// </summary>
        public static string ConvertScheduleServerUrlToSyntheticNodeConfigurationUrl(string scheduleServerUrl) {
            return ConvertScheduleServerUrlToOtherUrl(scheduleServerUrl, SyntheticNodeConfigurationUrlSuffix);
        }

        /// <summary>
        /// Builds a feeder request URL from a schedule server URL plus a query string naming the
        /// object type and the newest change time already held.
        /// </summary>
        public static string ConvertScheduleServerUrlToSyntheticNodeFeederUrl(string scheduleServerUrl, AvailableObjectType objectType,
            DateTime maxChangeDateUtc) {
            var url = ConvertScheduleServerUrlToOtherUrl(scheduleServerUrl, SyntheticNodeFeederUrlSuffix);
            // The appended query-string format becomes part of the string passed to string.Format
            // below. Its placeholders receive the type text as argument 0 and the timestamp as
            // argument 1. If the base URL is null, the concatenation yields the format alone.
            url += SyntheticNodeFeederUrlQueryStringFormat;

            // Object types without a case below keep the empty type text, so the request is still
            // built, just with an empty type value.
            var typeText = string.Empty;
            switch (objectType) {
                case AvailableObjectType.Certificate:
                    typeText = "cz";
                    break;

                case AvailableObjectType.GlimpseVariable:
                    typeText = "gv";
                    break;

                case AvailableObjectType.HostCustomBranding:
                    typeText = "hcb";
                    break;

                case AvailableObjectType.ResultHttp:
                    typeText = "rh";
                    break;
            }

            // The invariant culture keeps the formatting independent of the machine's regional
            // settings. The timestamp uses the same file-name-safe format as GetKey.
            var formattedUrl = string.Format(CultureInfo.InvariantCulture, url, typeText,
                DateTimeUtility.GetString(maxChangeDateUtc, DateTimeUtility.Format.FileNameSafeDateTime));

            return formattedUrl;
        }

        private static string ConvertScheduleServerUrlToOtherUrl(string scheduleServerUrl, string otherUrlSuffix) {
            if (string.IsNullOrEmpty(scheduleServerUrl)) {
                return null;
            }

            scheduleServerUrl = scheduleServerUrl.Trim();
            if (string.IsNullOrEmpty(scheduleServerUrl)) {
                return null;
            }

            string otherUrl = null;

            // "/sn.ashx" is hard-coded here and matches the default suffix of the two Validate
            // methods. A URL normalized by ValidateScheduleServerUrl with that default is
            // therefore cut at this first check.
            var idx = scheduleServerUrl.LastIndexOf("/sn.ashx", StringComparison.OrdinalIgnoreCase);
            if (0 < idx) {
                otherUrl = string.Format(CultureInfo.InvariantCulture, "{0}{1}", scheduleServerUrl.Substring(0, idx), otherUrlSuffix);
            }
            else {
                // With no "/sn.ashx" present, the URL is cut at the last ScheduleServerPath match.
                // The path is written back before the new suffix, so anything that followed the
                // path is dropped.
                idx = scheduleServerUrl.LastIndexOf(ScheduleServerPath, StringComparison.OrdinalIgnoreCase);
                if (0 < idx) {
                    otherUrl = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", scheduleServerUrl.Substring(0, idx),
                        ScheduleServerPath, otherUrlSuffix);
                }
                else {
                    idx = scheduleServerUrl.LastIndexOf('/');
                    // A lone trailing slash is stripped so the appended path does not double it.
                    // Any other URL has the path and suffix appended after its full text.
                    if (0 < idx && idx == scheduleServerUrl.Length - 1) {
                        otherUrl = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", scheduleServerUrl.Substring(0, idx),
                            ScheduleServerPath, otherUrlSuffix);
                    }
                    else {
                        otherUrl = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", scheduleServerUrl, ScheduleServerPath,
                            otherUrlSuffix);
                    }
                }
            }

            otherUrl = UrlUtility.VerifyUrlBeginsWithHttpOrHttps(otherUrl);

            return otherUrl;
        }

        /// <summary>
        /// Applies a node configuration to process-wide settings. A null data object resets
        /// everything: forced SSL becomes false, the capture server override gets a null URL with
        /// false for the enterprise flag, and both log and schedule overrides become null.
        /// </summary>
        public static void UpdateSyntheticNodeConfiguration(SyntheticNodeConfigurationData data) {
            var forceSslUsage = data?.IsEnabledForForceSslUsage ?? false;

            // AutoInstall and the capture server override are updated before the lock is taken.
            // For a short time a reader can see the new SSL flag there while _forceSslUsage and
            // the log and schedule overrides still hold the old values.
            AutoInstall.ForceSslUsage = forceSslUsage;

            if (data != null) {
                // The same forceSslUsage value computed above is passed on, so the capture server
                // override and AutoInstall agree on forced SSL.
                CaptureServerUtility.UpdateCaptureServerUrlOverride(data.CaptureServerUrl, data.IsSyntheticNetworkTypeEnterprise,
                    forceSslUsage);
            }
            else {
                CaptureServerUtility.UpdateCaptureServerUrlOverride(null, false, forceSslUsage);
            }

            // _forceSslUsage and both override properties are written together under _lockObject.
            // Readers that take the same lock see either the old set or the new set, never a mix.
            lock (_lockObject) {
                _forceSslUsage = forceSslUsage;

                if (data != null) {
                    LogServerUrlOverride = data.LogServerUrl;
                    ScheduleServerUrlOverride = data.ScheduleServerUrl;
                }
                else {
                    LogServerUrlOverride = null;
                    ScheduleServerUrlOverride = null;
                }
            }
        }

        /// <summary>
        /// Advances to the next log server override and wraps to index 0 after the last entry. With
        /// three entries, index 2 moves to 3 and is reset to 0. It returns true only when there are
        /// at least two overrides. Otherwise the index is left unchanged and false tells the caller
        /// there is no alternative to switch to.
        /// </summary>
        public static bool IncrementLogServerUrlOverrideIndex() {
            var result = false;
            lock (_lockObject) {
                if (_logServerUrlOverrides != null && 1 < _logServerUrlOverrides.Length) {
                    if (++_indexLogServerUrlOverride >= _logServerUrlOverrides.Length) {
                        _indexLogServerUrlOverride = 0;
                    }

                    // UpdateLogServerUrlOverride is called inside the lock right after the index
                    // changes, so the index and the state it derives from move together.
                    UpdateLogServerUrlOverride();

                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Resets to the first entry unconditionally, even when there is no override list or only
        /// one entry. UpdateLogServerUrlOverride is still called under the lock.
        /// </summary>
        public static void RevertLogServerUrlOverrideIndexToPrimary() {
            lock (_lockObject) {
                _indexLogServerUrlOverride = 0;
                UpdateLogServerUrlOverride();
            }
        }

        /// <summary>
        /// Mirrors IncrementLogServerUrlOverrideIndex for the schedule server list: it needs at
        /// least two entries, wraps to 0 past the end, and returns false when nothing changed.
        /// </summary>
        public static bool IncrementScheduleServerUrlOverrideIndex() {
            var result = false;
            lock (_lockObject) {
                if (_scheduleServerUrlOverrides != null && 1 < _scheduleServerUrlOverrides.Length) {
                    if (++_indexScheduleServerUrlOverride >= _scheduleServerUrlOverrides.Length) {
                        _indexScheduleServerUrlOverride = 0;
                    }

                    // The index change and the refresh run under one lock, as on the log server
                    // side, so concurrent increments cannot interleave between the two steps.
                    UpdateScheduleServerUrlOverride();

                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Mirrors RevertLogServerUrlOverrideIndexToPrimary: the index is set to 0 and the schedule
        /// override is refreshed, whether or not a list exists.
        /// </summary>
        public static void RevertScheduleServerUrlOverrideIndexToPrimary() {
            lock (_lockObject) {
                _indexScheduleServerUrlOverride = 0;
                UpdateScheduleServerUrlOverride();
            }
        }

        /// <summary>
        /// Joins five comma-separated fields in a fixed order: formatted timestamp, location id,
        /// monitor type id, destination id and wpt id. For example, location 12 and type 3 with
        /// both defaults give the formatted time followed by ",12,3,0,0". The defaulted zeros keep
        /// the field count at five, so keys built with and without a destination have the same
        /// shape.
        /// </summary>
        public static string GetKey(DateTime reportTimestamp, int syntheticLocationId, byte monitorTypeId,
            int syntheticLocationDestinationId = 0, long wptUniqueId = 0) {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}",
                DateTimeUtility.GetString(reportTimestamp, DateTimeUtility.Format.FileNameSafeDateTime),
                syntheticLocationId, monitorTypeId, syntheticLocationDestinationId, wptUniqueId);
        }

        /// <summary>
        /// Builds a value-equality key from the raw tick count. The full tick precision is kept,
        /// whereas the string key depends on the precision of the file-name-safe format.
        /// DateTime.Ticks ignores DateTimeKind, so equal ticks of different kinds give equal
        /// tuples. There is no wpt id, so two reports that differ only in wptUniqueId share a tuple
        /// even though their GetKey strings differ.
        /// </summary>
        public static (long reportTimestampTicks, int syntheticLocationId, byte monitorTypeId, int syntheticLocationDestinationId)
            GetKeyTuple(DateTime reportTimestamp, int syntheticLocationId, byte monitorTypeId, int syntheticLocationDestinationId = 0) {
            return (reportTimestamp.Ticks, syntheticLocationId, monitorTypeId, syntheticLocationDestinationId);
        }
    }
}
