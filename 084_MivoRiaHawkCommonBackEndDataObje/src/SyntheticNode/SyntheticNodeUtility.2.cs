/*
 * Forwards obsolete monitor-type queries to SyntheticUtility and turns a configured log or
 * schedule server address into a full endpoint URL by trimming it, cutting it back at a known
 * suffix or server path, and appending that path and suffix. It also derives the configuration and
 * feeder URLs from a schedule server URL and applies received node configuration data. That
 * configuration data sets the SSL flag, the capture server override and the log and schedule URL
 * overrides; the shared fields are written under _lockObject. The failover helpers move the log
 * and schedule override indices through their arrays under the same lock. The key builders produce
 * comma-joined strings or tuples that identify a report by timestamp, location, monitor type and
 * destination.
 */
using System;
using System.Globalization;
using System.Text;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Command;
using MivoRia.Common.Core.Exceptions;
using MivoRia.Common.Core.Install;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Logging;
using MivoRia.Common.Core.Process;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.Common;
using MivoRia.Hawk.Common.Interfaces.CaptureServer;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces.Logging;
using MivoRia.Hawk.Common.Interfaces.SyntheticNode;
using ProtoBuf.Meta;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	public static partial class SyntheticNodeUtility
	{
		#region "MonitorType-related Logic"

		/// <summary>
		/// Every method in this region is marked obsolete and passes its arguments unchanged to the
		/// SyntheticUtility method of the same name, returning that result, so any change in
		/// behaviour belongs in SyntheticUtility rather than here.
		/// </summary>
		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static long[] ConvertMonitorTypeBitFlagsToNumericArray(long monitorTypeBitFlagsToUse)
		{
			return SyntheticUtility.ConvertMonitorTypeBitFlagsToNumericArray(monitorTypeBitFlagsToUse);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static long GetPrimaryMonitorTypeBitFlags(long monitorTypeBitFlags)
		{
			return SyntheticUtility.GetPrimaryMonitorTypeBitFlags(monitorTypeBitFlags);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static AvailableMonitorType GetMonitorTypeFromMonitorTypeBitFlags(long monitorTypeBitFlags, bool allowGlimpse = false)
		{
			return SyntheticUtility.GetMonitorTypeFromMonitorTypeBitFlags(monitorTypeBitFlags, allowGlimpse);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static string GetMonitorTypeBitFlagsString(long monitorTypeBitFlags)
		{
			return SyntheticUtility.GetMonitorTypeBitFlagsString(monitorTypeBitFlags);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static string GetMonitorTypeBitFlagsStringShortened(long monitorTypeBitFlags)
		{
			return SyntheticUtility.GetMonitorTypeBitFlagsStringShortened(monitorTypeBitFlags);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static long GetMonitorTypeBitFlagsExcludingAdditionalMonitorTypes(long monitorTypeBitFlags)
		{
			return SyntheticUtility.GetMonitorTypeBitFlagsExcludingAdditionalMonitorTypes(monitorTypeBitFlags);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsAdditionalMonitorType(byte monitorTypeId)
		{
			return SyntheticUtility.IsAdditionalMonitorType(monitorTypeId);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsBandwidthMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsBandwidthMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsBgpPeerStatusMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsBgpPeerStatusMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsEndpointDesktopAppMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsEndpointDesktopAppMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsRealUserMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsRealUserMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsRealUserEndpointMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsRealUserEndpointMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsRealUserEndpointMonitorTypeBitFlags(long monitorTypeBitFlags)
		{
			return SyntheticUtility.IsRealUserEndpointMonitorTypeBitFlags(monitorTypeBitFlags);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticMonitorType(AvailableMonitorType monitorType, bool treatBgpPeerStatusAsSynthetic = false)
		{
			return SyntheticUtility.IsSyntheticMonitorType(monitorType, treatBgpPeerStatusAsSynthetic);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticMonitorTypeWithDebugOnError(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticMonitorTypeWithDebugOnError(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticBgpMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticBgpMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticBrowserMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticBrowserMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticBrowserOrEmulatedMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticBrowserOrEmulatedMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticTransactionalMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticTransactionalMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticBrowserOrStreamingMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticBrowserOrStreamingMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticDiagnosticMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticDiagnosticMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticDnsMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticDnsMonitorType(monitorType);
		}

		/// <summary>
		/// Overloads taking a byte id sit beside the AvailableMonitorType versions, so callers
		/// holding a raw stored id can ask the same question without converting to the enum first.
		/// </summary>
		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticDnsMonitorType(byte monitorType)
		{
			return SyntheticUtility.IsSyntheticDnsMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticEmulatedMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticEmulatedMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticEmulatedPlusMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticEmulatedPlusMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticFtpMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticFtpMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticHttpMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticHttpMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticHttpMonitorType(byte monitorTypeId)
		{
			return SyntheticUtility.IsSyntheticHttpMonitorType(monitorTypeId);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticHttpMonitorTypeIncludingWebSocket(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticHttpMonitorTypeIncludingWebSocket(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticHttpBasedWithCertificate(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticHttpBasedWithCertificate(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticHttpBasedWithCertificate(byte monitorTypeId)
		{
			return SyntheticUtility.IsSyntheticHttpBasedWithCertificate(monitorTypeId);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticNtpMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticNtpMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticPingMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticPingMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticPingMonitorType(byte monitorTypeId)
		{
			return SyntheticUtility.IsSyntheticPingMonitorType(monitorTypeId);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticAdditionalMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticAdditionalMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticAdditionalMonitorType(byte monitorTypeId)
		{
			return SyntheticUtility.IsSyntheticAdditionalMonitorType(monitorTypeId);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticPortMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticPortMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticPreventUsageInWirelessNodesMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticPreventUsageInWirelessNodesMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticSingleObjectMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticSingleObjectMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticSingleObjectMonitorType(byte monitorTypeId)
		{
			return SyntheticUtility.IsSyntheticSingleObjectMonitorType(monitorTypeId);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticTraceRouteMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticTraceRouteMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticTraceRouteMonitorType(byte monitorTypeId)
		{
			return SyntheticUtility.IsSyntheticTraceRouteMonitorType(monitorTypeId);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticTraceRouteOrWifiMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticTraceRouteOrWifiMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticTraceRouteOrWifiMonitorType(byte monitorTypeId)
		{
			return SyntheticUtility.IsSyntheticTraceRouteOrWifiMonitorType(monitorTypeId);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticWebSocketMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticWebSocketMonitorType(monitorType);
		}
		
		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticMqttMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticMqttMonitorType(monitorType);
		}
		
		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticSslMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticSslMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticWifiMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticWifiMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticWebPageTestMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.IsSyntheticWebPageTestMonitorType(monitorType);
		}

		[Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
		public static bool IsSyntheticWebPageTestMonitorType(byte monitorType)
		{
			return SyntheticUtility.IsSyntheticWebPageTestMonitorType(monitorType);
		}

        #endregion


        #region "Validate Log and Schedule Server URLs"

        /// <summary>
        /// Only a null suffix falls back to "/sn.ashx"; passing string.Empty is kept as is, which
        /// yields a URL that ends at LogServerPath with nothing after it.
        /// </summary>
        public static string ValidateLogServerUrl(string logServerUrl, string suffix = null)
        {
            return ValidateServerUrl(logServerUrl, LogServerPath, suffix == null ? "/sn.ashx" : suffix);
        }

        /// <summary>
        /// Same normalisation as the log server variant but with ScheduleServerPath as the path to
        /// find or append; a null suffix again means "/sn.ashx".
        /// </summary>
        public static string ValidateScheduleServerUrl(string scheduleServerUrl, string suffix = null)
        {
            return ValidateServerUrl(scheduleServerUrl, ScheduleServerPath, suffix == null ? "/sn.ashx" : suffix);
        }

        /// <summary>
        /// Returns null for a null, empty or whitespace-only URL; otherwise the trimmed URL is cut
        /// back and rebuilt in one of four ways, checked in order: at the last suffix match, at the
        /// last server path match, at a single trailing slash, or by plain appending. Matching
        /// ignores case, and the final string goes through
        /// UrlUtility.VerifyUrlBeginsWithHttpOrHttps before it is returned.
        /// </summary>
        public static string ValidateServerUrl(string serverUrl, string serverPath, string suffix)
        {
            // Validate that the URL contains the reqiured server path
            if (string.IsNullOrEmpty(serverUrl))
            {
                return null;
            }
            // Trimming first matters because a URL of only spaces passes the first check but must
            // still be rejected, and trailing spaces would stop the trailing-slash test below from
            // matching.
            var serverUrlToUse = serverUrl.Trim();
            if (string.IsNullOrEmpty(serverUrlToUse))
            {
                return null;
            }

            // Null path or suffix are turned into empty strings so the concatenations below never
            // hit a null operand and LastIndexOf is never called with a null value.
            if (serverPath == null)
            {
                serverPath = string.Empty;
            }
            if (suffix == null)
            {
                suffix = string.Empty;
            }

            // LastIndexOf is used so that, if the suffix appears more than once, everything after
            // its final occurrence is discarded.
            var index = serverUrlToUse.LastIndexOf(suffix, StringComparison.OrdinalIgnoreCase);
            // The test is 0 < index, not 0 <= index, so a match at the very start of the string is
            // treated as no match and falls through to the next rule. Example:
            // "h/app/sn.ashx?id=5" with suffix "/sn.ashx" matches at index 5 and becomes
            // "h/app/sn.ashx", dropping the query string.
            if (0 < index)
            {
                serverUrlToUse = string.Format(CultureInfo.InvariantCulture, "{0}{1}", serverUrlToUse.Substring(0, index), suffix);
            }
            else
            {
                index = serverUrlToUse.LastIndexOf(serverPath, StringComparison.OrdinalIgnoreCase);
                if (0 < index)
                {
                    serverUrlToUse = serverUrlToUse.Substring(0, index) + serverPath + suffix;
                }
                else
                {
                    index = serverUrlToUse.LastIndexOf('/');
                    if ((0 < index) && (index == (serverUrlToUse.Length - 1)))
                    {
                        serverUrlToUse = serverUrlToUse.Substring(0, index) + serverPath + suffix;
                    }
                    else
                    {
                        serverUrlToUse =  serverUrlToUse + serverPath + suffix;
                    }
                }
            }

            // Every successful path ends here, so the scheme check is applied to whichever of the
            // four rebuilt forms was chosen.
            serverUrlToUse = UrlUtility.VerifyUrlBeginsWithHttpOrHttps(serverUrlToUse);

            return serverUrlToUse;
        }

        /// <summary>
        /// The configuration URL is the schedule server URL with its "/sn.ashx" ending, or its
        /// missing path, replaced by SyntheticNodeConfigurationUrlSuffix; a null or blank input
        /// gives null.
        /// </summary>
        public static string ConvertScheduleServerUrlToSyntheticNodeConfigurationUrl(string scheduleServerUrl)
        {
            return ConvertScheduleServerUrlToOtherUrl(scheduleServerUrl, SyntheticNodeConfigurationUrlSuffix);
        }

        /// <summary>
        /// The feeder URL is built in three steps: the schedule server URL is rewritten to the
        /// feeder suffix, SyntheticNodeFeederUrlQueryStringFormat is appended, and that combined
        /// string is used as a composite format with the type abbreviation as argument 0 and the
        /// timestamp as argument 1.
        /// </summary>
        public static string ConvertScheduleServerUrlToSyntheticNodeFeederUrl(string scheduleServerUrl, AvailableObjectType objectType, DateTime maxChangeDateUtc)
        {
            // Because the combined string is later passed to string.Format, any brace inside the
            // schedule server URL would be read as a format item too.
            var syntheticNodeFeederUrlQueryString = ConvertScheduleServerUrlToOtherUrl(scheduleServerUrl, SyntheticNodeFeederUrlSuffix);
            syntheticNodeFeederUrlQueryString += SyntheticNodeFeederUrlQueryStringFormat;
            string syntheticNodeFeederUrlTypeAbbreviation = string.Empty;
            // Only four object types have an abbreviation; any other AvailableObjectType leaves it
            // as an empty string, so argument 0 is filled with nothing rather than causing an
            // error.
            switch (objectType)
            {
                case AvailableObjectType.Configuration:
                    syntheticNodeFeederUrlTypeAbbreviation = "cz";
                    break;
                case AvailableObjectType.GlobalVariable:
                    syntheticNodeFeederUrlTypeAbbreviation = "gv";
                    break;
                case AvailableObjectType.HttpCustomBody:
                    syntheticNodeFeederUrlTypeAbbreviation = "hcb";
                    break;
                case AvailableObjectType.ReportsHour:
                    syntheticNodeFeederUrlTypeAbbreviation = "rh";
                    break;
            }

            // The timestamp uses the same underscore-separated millisecond format as GetKey, and
            // InvariantCulture keeps digits and separators the same on every machine locale.
            var url = string.Format(CultureInfo.InvariantCulture,
                syntheticNodeFeederUrlQueryString,
                syntheticNodeFeederUrlTypeAbbreviation,
                DateTimeUtility.GetString(maxChangeDateUtc, DateTimeUtility.Format.DateTimeWithMsUnderscoreSeparated));

            return url;
        }

        /// <summary>
        /// Mirrors ValidateServerUrl, but the suffix searched for is always "/sn.ashx" and is
        /// replaced by otherUrlSuffix. When that suffix is found, ScheduleServerPath is not
        /// appended again, because the text before it is assumed to hold the path already.
        /// </summary>
        private static string ConvertScheduleServerUrlToOtherUrl(string scheduleServerUrl, string otherUrlSuffix)
        {
            // Both the raw and the trimmed value are checked so that null, empty and
            // whitespace-only URLs all return null before any index search runs.
            if (string.IsNullOrEmpty(scheduleServerUrl))
            {
                return null;
            }
            scheduleServerUrl = scheduleServerUrl.Trim();
            if (string.IsNullOrEmpty(scheduleServerUrl))
            {
                return null;
            }

            string url = null;
            var index = scheduleServerUrl.LastIndexOf("/sn.ashx", StringComparison.OrdinalIgnoreCase);
            if (0 < index)
            {
                url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", scheduleServerUrl.Substring(0, index), otherUrlSuffix);
            }
            else
            {
                // Without "/sn.ashx", the URL is cut at the last ScheduleServerPath match and that
                // path is put back in front of otherUrlSuffix, so any trailing segments after the
                // path are dropped.
                index = scheduleServerUrl.LastIndexOf(ScheduleServerPath, StringComparison.OrdinalIgnoreCase);
                if (0 < index)
                {
                    url = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}",scheduleServerUrl.Substring(0, index), ScheduleServerPath, otherUrlSuffix);
                }
                else
                {
                    // Only a slash in the final position is removed. A bare host such as "h" has
                    // no slash and gets ScheduleServerPath and otherUrlSuffix appended directly.
                    index = scheduleServerUrl.LastIndexOf('/');
                    if ((0 < index) && (index == (scheduleServerUrl.Length - 1)))
                    {
                        url = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", scheduleServerUrl.Substring(0, index), ScheduleServerPath, otherUrlSuffix);
                    }
                    else
                    {
                        url = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", scheduleServerUrl, ScheduleServerPath, otherUrlSuffix);
                    }
                }
            }

            // The scheme check runs on the assembled URL, never on the raw input, so it sees the
            // string exactly as it is returned.
            url = UrlUtility.VerifyUrlBeginsWithHttpOrHttps(url);

            return url;
        }

        /// <summary>
        /// Applies received configuration, or clears it when data is null. The SSL flag is computed
        /// once so AutoInstall, the capture server override and _forceSslUsage all receive the same
        /// value.
        /// </summary>
        public static void UpdateSyntheticNodeConfiguration(SyntheticNodeConfigurationData data)
        {
            // A null configuration means SSL is not forced, and the same false value is then used
            // for every receiver below.
            var forceSslUsage = data == null ? false : data.IsEnabledForForceSslUsage;
            // This assignment and the capture server update happen outside _lockObject, so another
            // thread can briefly see the new SSL value here before the URL overrides below are
            // changed.
            AutoInstall.ForceSslUsage = forceSslUsage;

            // With no data, the capture server override is cleared with a null URL and a
            // non-enterprise network type; otherwise the values from data are passed through.
            if (data == null)
            {
                CaptureServerUtility.UpdateCaptureServerUrlOverride(null, false, forceSslUsage);
            }
            else
            {
                CaptureServerUtility.UpdateCaptureServerUrlOverride(data.CaptureServerUrl, data.IsSyntheticNetworkTypeEnterprise, forceSslUsage);
            }

            // The SSL field and both URL overrides are written inside one lock, so code that reads
            // them under _lockObject sees the old set or the new set, never a mix of the two.
            lock (_lockObject)
            {
                _forceSslUsage = forceSslUsage;

                if (data == null)
                {
                    LogServerUrlOverride = null;
                    ScheduleServerUrlOverride = null;
                }
                else
                {
                    LogServerUrlOverride = data.LogServerUrl;
                    ScheduleServerUrlOverride = data.ScheduleServerUrl;
                }
            }
        }

        /// <summary>
        /// Moves to the next log server URL override in round-robin order and returns true. It
        /// returns false and leaves the index unchanged when the array is null or holds fewer than
        /// two entries.
        /// </summary>
        public static bool IncrementLogServerUrlOverrideIndex()
        {
            bool success = false;

            lock (_lockObject)
            {
                // A single entry gives no alternative to switch to, so the index is left alone and
                // the caller gets false.
                if ((_logServerUrlOverrides != null) && (1 < _logServerUrlOverrides.Length))
                {
                    // The index is pre-incremented and wraps to the first entry. Example with
                    // three entries: index 2 becomes 3, which is not below the length, so it
                    // resets to 0.
                    if (++_indexLogServerUrlOverride >= _logServerUrlOverrides.Length)
                    {
                        _indexLogServerUrlOverride = 0;
                    }

                    // UpdateLogServerUrlOverride is called while the lock is still held, so the
                    // index change and whatever that method applies happen as one step for other
                    // locked callers.
                    UpdateLogServerUrlOverride();
                    success = true;
                }
            }

            return success;
        }

        /// <summary>
        /// Resets to the first, primary entry and reapplies it. Unlike the increment, this runs
        /// even when the array is null or has a single entry.
        /// </summary>
        public static void RevertLogServerUrlOverrideIndexToPrimary()
        {
            lock (_lockObject)
            {
                // The index is set before the update call, and both happen under the lock, so the
                // update always works from index 0.
                _indexLogServerUrlOverride = 0;
                UpdateLogServerUrlOverride();
            }
        }

        /// <summary>
        /// Works the same way as the log server version on the schedule server array and index:
        /// true only when there are at least two entries, with wrap-around to 0 after the last one.
        /// </summary>
        public static bool IncrementScheduleServerUrlOverrideIndex()
        {
            bool success = false;

            lock (_lockObject)
            {
                // An array with fewer than two entries returns false, so a caller can tell that no
                // alternate schedule server is available.
                if ((_scheduleServerUrlOverrides != null) && (1 < _scheduleServerUrlOverrides.Length))
                {
                    if (++_indexScheduleServerUrlOverride >= _scheduleServerUrlOverrides.Length)
                    {
                        _indexScheduleServerUrlOverride = 0;
                    }

                    UpdateScheduleServerUrlOverride();
                    success = true;
                }
            }

            return success;
        }

        /// <summary>
        /// Returns the schedule server selection to entry 0 under the lock and reapplies it,
        /// whether or not an increment happened before.
        /// </summary>
        public static void RevertScheduleServerUrlOverrideIndexToPrimary()
        {
            lock (_lockObject)
            {
                _indexScheduleServerUrlOverride = 0;
                UpdateScheduleServerUrlOverride();
            }
        }

        #endregion

        #region "Key creation Logic"

        /// <summary>
        /// Builds a comma-joined key of five fields: the underscore-separated millisecond
        /// timestamp, location id, monitor type id, destination id and wpt id. The last two default
        /// to 0, so GetKey(t, 12, 3) ends with ",12,3,0,0". Keys are equal only when all five
        /// fields match.
        /// </summary>
        public static string GetKey(DateTime reportTimestamp, int syntheticLocationId, byte monitorTypeId, int syntheticLocationDestinationId = 0, long wptUniqueId = 0)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}", DateTimeUtility.GetString(reportTimestamp, DateTimeUtility.Format.DateTimeWithMsUnderscoreSeparated), syntheticLocationId, monitorTypeId, syntheticLocationDestinationId, wptUniqueId);
        }

        /// <summary>
        /// Builds an allocation-free key from the timestamp's Ticks. It has no wpt id, so two
        /// reports that differ only in that id produce the same tuple, though their GetKey strings
        /// differ.
        /// </summary>
        public static (long, int, byte, int) GetKeyTuple(DateTime reportTimestamp, int syntheticLocationId, byte monitorTypeId, int syntheticLocationDestinationId = 0)
        {
            return (reportTimestamp.Ticks, syntheticLocationId, monitorTypeId, syntheticLocationDestinationId);
        }

        /// <summary>
        /// Identifies a report window per location only, by timestamp and location id, so every
        /// monitor type and destination at that location and time shares one key.
        /// </summary>
        public static string GetKeyScheduleWindowNode(DateTime reportTimestamp, int syntheticLocationId)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", DateTimeUtility.GetString(reportTimestamp, DateTimeUtility.Format.DateTimeWithMsUnderscoreSeparated), syntheticLocationId);
        }

        /// <summary>
        /// Obsolete; it forwards the id and the instantaneous flag to SyntheticUtility.GetTestKey
        /// and returns that key unchanged.
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static string GetTestKey(long id, bool isInstantaneous)
        {
            return SyntheticUtility.GetTestKey(id, isInstantaneous);
        }
        #endregion
    }
}
