/*
 * Static helpers and a few instance members of the synthetic test definition. They check
 * node-to-node targets against the location registry, pull a host override out of raw request
 * headers, rebuild a test URL around a new host, and filter alert group items by agent kind. They
 * also serialize test lists in three binary formats, resolve user-agent strings, decode request
 * bodies, and mask test bit flags by client and product features. Registry lookups go through
 * singleton job instances that may be null, so those paths fall back to a default result instead
 * of failing. Every test flag maps to one bit of a long: flag n is bit n-1, and flag 0 is ignored
 * by both the check and the setter.
 */
using MivoRia.Common.Core;
using System;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.Interfaces.CaptureServer.BackEnd;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using System.Globalization;
using MivoRia.Common.Core.DateTimeCustom;
using MivoRia.Hawk.Common.BackEndDataObjects.HarLog;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using System.Text;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using System.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.CaptureServer;
using MivoRia.Common.Core.Networking;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public partial class SyntheticNodeTest : BaseVersionedData, IDataValidator, ICloneable, IComparable<SyntheticNodeTest>, IInstantTestDefinition, IJsonReaderWriterByteDictionary, IJsonRequestReader, IKey, IRandomize, IEquatable<SyntheticNodeTest>
    {
        /// <summary>
        /// Returns true when the list holds at least one target this location may run against.
        /// Public locations that are not in the cloud qualify only through another node that
        /// resolves to a location without that property. Any other source qualifies through any
        /// second entry. Example: source 5 with list [{5}] gives false; [{7}] gives true.
        /// </summary>
        public static bool HasAllowedNodeToNodeTargets(short syntheticLocationId, IList<NodeToNodeInfo> listNodeToNodeInfo)
        {
            var has = false;

            // A null or empty list means there is nothing to target.
            if (0 == (listNodeToNodeInfo?.Count ?? 0))
            {
                return has;
            }

            // Both a null job instance and an unknown id leave nodeFrom null, so the source
            // location must be known before any target is judged.
            var nodeFrom = FeederSyntheticLocationJob.Instance?[syntheticLocationId];

            if (null == nodeFrom)
            {
                return has;
            }

            if (nodeFrom.IsPublicAndNotInCloud)
            {
                FeederSyntheticLocation nodeTo;

                foreach (var nodeInfo in listNodeToNodeInfo)
                {
                    // The source never counts as its own target in this branch.
                    if (nodeInfo.NodeId == syntheticLocationId)
                    {
                        continue;
                    }

                    nodeTo = FeederSyntheticLocationJob.Instance?[(short)(nodeInfo?.NodeId ?? 0)];

                    // Comparing false with a nullable bool succeeds only when the lookup found a
                    // location and it is not public-not-in-cloud, so unknown target ids are
                    // skipped rather than accepted.
                    if (false == nodeTo?.IsPublicAndNotInCloud)
                    {
                        has = true;
                        break;
                    }
                }
            }
            else
            {
                // The list is known to be non-empty here, so index 0 is safe. Any list of two or
                // more entries returns true even when every entry is the source itself, e.g.
                // [{5},{5}] for source 5.
                has = (1 < listNodeToNodeInfo.Count || listNodeToNodeInfo[0].NodeId != syntheticLocationId);
            }

            return has;
        }

        /// <summary>
        /// Finds the override header, or else the Host header, and cuts it out of headers. It then
        /// normalizes the part after its first colon and, when that differs from host ignoring
        /// case, writes it to host and returns true. headers is rewritten whenever the header text
        /// is located, even if the call then returns false because the value matches host.
        /// </summary>
        public static bool ValidateHostRequestHeader(ref string headers, ref string host, string childUrl, out bool didMacroGetUsed)
        {
            didMacroGetUsed = false;

            if (string.IsNullOrEmpty(headers))
            {
                return false;
            }

            var removed = false;
            // The override header takes precedence; the Host header is read only when the override
            // is absent.
            var value = HttpHeaderUtility.GetHeader(HeaderKeyRequestOverrideWithColon, headers) ?? HttpHeaderUtility.GetHeader(HeaderKeyHostRequestWithColon, headers);

            if (null != value)
            {
                var index = headers.IndexOf(value);

                if (0 <= index)
                {
                    // Keeps the text before the header, appends the trimmed text after it and ends
                    // with CRLF. Example: "A: 1\r\nHost: x\r\nB: 2" with "Host: x" removed becomes
                    // "A: 1\r\nB: 2\r\n".
                    headers = string.Format(CultureInfo.InvariantCulture, "{0}{1}\r\n", (0 < index ? headers.Substring(0, index) : string.Empty), headers.Substring(index + value.Length).Trim());
                    // The returned header text still carries its key, so the host value starts
                    // after the first colon; a missing colon, or one at position 0, leaves host
                    // untouched.
                    index = value.IndexOf(':');

                    if (0 < index)
                    {
                        value = value.Substring(index + 1).Trim();

                        if (!string.IsNullOrEmpty(value))
                        {
                            index = value.IndexOf('/');

                            if (0 < index && index < value.Length - 1)
                            {
                                value = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", value.Substring(0, index).ToLowerInvariant(), value.Substring(index + 1));
                            }
                            else
                            {
                                value = value.ToLowerInvariant();
                            }

                            var composed = SyntheticNodeMacroUtility.ComposeData(value, childUrl);

                            // Any change made by macro composition, compared ordinally, marks the
                            // macro as used; callers read this through the out parameter.
                            didMacroGetUsed = false == string.Equals(composed, value);
                            value = composed;

                            while (0 < value.Length && '/' == value[value.Length - 1])
                            {
                                value = value.Substring(0, value.Length - 1);
                            }

                            // An empty result or one equal to host ignoring case leaves host as is
                            // and the method reports false.
                            if (false == string.IsNullOrEmpty(value) && false == string.Equals(value, host, StringComparison.OrdinalIgnoreCase))
                            {
                                host = value;
                                removed = true;
                            }
                        }
                    }
                }
            }

            return removed;
        }

        /// <summary>
        /// Decides whether an alert group item applies to a test run by the given agent kind.
        /// Storage items are rejected first, then non-webhook page-failure items are accepted for
        /// every agent kind, and only the remaining items are judged by their alert type.
        /// </summary>
        public static bool IsAlertGroupItemAssignable(FeederAlertGroupItem alertGroupItem, bool isSyntheticAgentFull = true, bool isAgentWebhook = false)
        {
            if (alertGroupItem.IsNeededForAlertTestReportFileStorage)
            {
                return false;
            }

            var alertType = (AvailableAlertType)alertGroupItem.AlertTypeId;

            if (alertGroupItem.DoTreatAsPageFailure && AvailableAlertType.Webhook != alertType)
            {
                // Webhook is NEVER treated as a Page Failure as that could have a very negative impact on production systems.
                return true;
            }

            var isAssignable = false;

            switch (alertType)
            {
                case AvailableAlertType.Recovery:
                    isAssignable = true;
                    break;

                case AvailableAlertType.CompletionTime:
                case AvailableAlertType.FullLoadTime:
                case AvailableAlertType.Html:
                    isAssignable = isSyntheticAgentFull;
                    break;

                case AvailableAlertType.Heartbeat:
                    // Heartbeat needs both a full agent and subtype id 90.
                    isAssignable = (isSyntheticAgentFull && 90 == alertGroupItem.AlertSubtypeId);
                    break;

                case AvailableAlertType.SiteDown:
                    isAssignable = !isAgentWebhook;
                    break;

                case AvailableAlertType.Webhook:
                    isAssignable = alertGroupItem.HasFilterTypeMatch;
                    break;

                // These listed types and any unlisted value stay unassignable unless the
                // page-failure rule above already accepted them.
                case AvailableAlertType.Availability:
                case AvailableAlertType.ContainsMatch:
                case AvailableAlertType.DOMLoad:
                case AvailableAlertType.LiveGeneric:
                case AvailableAlertType.LiveHeartbeat:
                case AvailableAlertType.PingTimeLimit:
                default:
                    break;
            }

            return isAssignable;
        }

        public static bool IsEnabledForTraceRouteAny(long monitorTypeBitFlags)
        {
            // True when any bit of the trace-route mask defined in SyntheticUtility is set in the
            // given flags.
            return SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticTraceRoute);
        }

        public static bool IsEnabledForPingAny(long monitorTypeBitFlags)
        {
            // Same test as the trace-route check, using the ping mask instead.
            return SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticPing);
        }

        /// <summary>
        /// Builds a new list of copies of the assignable items. At most 255 items (byte.MaxValue)
        /// are examined, so entries past index 254 are ignored. The output is null, never empty,
        /// when the input is null or empty or when no item qualifies.
        /// </summary>
        internal static void AssignListAlertGroupItemsInternal(out List<FeederAlertGroupItem> listAlertGroupItemsToUpdate, IList<FeederAlertGroupItem> list, bool isSyntheticAgentFull = true, bool isAgentWebhook = false)
        {
            var count = Math.Min(byte.MaxValue, list?.Count ?? 0);

            if (0 < count)
            {
                listAlertGroupItemsToUpdate = new List<FeederAlertGroupItem>(count);
                FeederAlertGroupItem item;

                for (var inx = 0; inx < count; inx++)
                {
                    item = list[inx];

                    if (IsAlertGroupItemAssignable(item, isSyntheticAgentFull, isAgentWebhook))
                    {
                        // Each kept entry is a new FeederAlertGroupItem built from the source
                        // item, not the source instance itself.
                        listAlertGroupItemsToUpdate.Add(new FeederAlertGroupItem(item));
                    }
                }

                if (0 == listAlertGroupItemsToUpdate.Count)
                {
                    listAlertGroupItemsToUpdate = null;
                }
            }
            else
            {
                listAlertGroupItemsToUpdate = null;
            }
        }

        /// <summary>
        /// Serializes the list in the requested format and returns the stream contents. The result
        /// is null for a null or empty list.
        /// </summary>
        public static byte[] ConvertToByteArray(IList<SyntheticNodeTest> listTests, BinarySerializationFormat binarySerializationFormat)
        {
            byte[] bytes = null;
            var count = listTests?.Count ?? 0;

            if (0 < count)
            {
                // The product of count and DefaultConvertToBytesSize is only the initial capacity;
                // the stream grows past it if needed.
                using (var stream = new MemoryStream(count * DefaultConvertToBytesSize))
                {
                    var writer = new BinaryWriter(stream);

                    switch (binarySerializationFormat)
                    {
                        case BinarySerializationFormat.Json:
                            // Each test becomes its own JSON byte dictionary, and the collection
                            // is written once as a single JSON array.
                            var list = new List<JsonObject>(count);

                            for (var inx = 0; inx < count; inx++)
                            {
                                list.Add(JsonObject.ToJsonByteDictionary(listTests[inx]));
                            }

                            var jsonArray = new JsonObject(list);

                            jsonArray.Write(writer, true);
                            break;

                        case BinarySerializationFormat.ProtoBuf:
                            // Only the first test's Version decides compression for the whole
                            // list, by comparison with JsonSizeV30.
                            var compress = listTests.Count > 0 && listTests[0].Version >= JsonSizeV30;

                            ProtoBufSerializer.Serialize(stream, listTests, compress);
                            break;

                        default:
                            // Any format other than Json and ProtoBuf uses the collection writer.
                            BinaryFileUtility.WriteCollection4(writer, listTests);
                            break;
                    }

                    // The bytes are copied out of the stream before it is closed and disposed.
                    bytes = stream.ToArray();
                    stream.Close();
                }
            }

            return bytes;
        }

        /// <summary>
        /// Resolves the user-agent header text for a type. Zero or negative types yield an empty
        /// string. A non-empty string configured in the emulated user-agent job wins and gets
        /// UserAgentPrefix in front. Otherwise a built-in constant is used as is, and types without
        /// a case stay empty.
        /// </summary>
        public static string GetUserAgentString(AvailableUserAgentType userAgentType)
        {
            var userAgent = string.Empty;

            if (0 >= (int) userAgentType)
            {
                return userAgent;
            }

            var job = FeederEmulatedPlusUserAgentTypeJob.Instance;
            var entity = job?[(short) userAgentType];

            if (!string.IsNullOrEmpty(entity?.UserAgentString))
            {
                userAgent = UserAgentPrefix + entity.UserAgentString;
            }
            else
            {
                switch (userAgentType)
                {
                    case AvailableUserAgentType.Android:
                        userAgent = UserAgentAndroid;
                        break;

                    case AvailableUserAgentType.GenericChrome:
                        userAgent = UserAgentChrome;
                        break;

                    case AvailableUserAgentType.GalaxyNote:
                        userAgent = UserAgentGalaxyNote;
                        break;

                    case AvailableUserAgentType.GalaxyTab:
                        userAgent = UserAgentGalaxyTab;
                        break;

                    case AvailableUserAgentType.GenericIE:
                        userAgent = UserAgentIE;
                        break;

                    case AvailableUserAgentType.IPad2:
                        userAgent = UserAgentIPad2;
                        break;

                    case AvailableUserAgentType.IPadMini:
                        userAgent = UserAgentIPadMini;
                        break;

                    case AvailableUserAgentType.IPhone:
                        userAgent = UserAgentIPhone;
                        break;

                    case AvailableUserAgentType.IPhone5:
                        userAgent = UserAgentIPhone5;
                        break;

                    case AvailableUserAgentType.KindleFire:
                        userAgent = UserAgentKindleFire;
                        break;

                    case AvailableUserAgentType.Nexus4:
                        userAgent = UserAgentNexus4;
                        break;

                    case AvailableUserAgentType.Nexus7:
                        userAgent = UserAgentNexus7;
                        break;

                    case AvailableUserAgentType.NokiaLumia920:
                        userAgent = UserAgentNokiaLumia920;
                        break;

                    case AvailableUserAgentType.IPhone6:
                        userAgent = UserAgentIPhone6;
                        break;

                    case AvailableUserAgentType.BlackBerryZ30:
                        userAgent = UserAgentBlackBerryZ30;
                        break;

                    case AvailableUserAgentType.GalaxyS4:
                        userAgent = UserAgentGalaxyS4;
                        break;

                    case AvailableUserAgentType.HTCOneX:
                        userAgent = UserAgentHTCOneX;
                        break;

                    case AvailableUserAgentType.LGOptimusG:
                        userAgent = UserAgentLGOptimusG;
                        break;

                    case AvailableUserAgentType.DroidRazrHD:
                        userAgent = UserAgentDroidRazrHD;
                        break;

                    case AvailableUserAgentType.Nexus6:
                        userAgent = UserAgentNexus6;
                        break;

                    case AvailableUserAgentType.IPhone6s:
                        userAgent = UserAgentIPhone6s;
                        break;

                    case AvailableUserAgentType.GalaxyS6:
                        userAgent = UserAgentGalaxyS6;
                        break;

                    case AvailableUserAgentType.IPhone7:
                        userAgent = UserAgentIPhone7;
                        break;

                    case AvailableUserAgentType.GooglePixel:
                        userAgent = UserAgentGooglePixel;
                        break;

                    case AvailableUserAgentType.GalaxyS8:
                        userAgent = UserAgentGalaxyS8;
                        break;
                }
            }

            return userAgent;
        }

        public static DateTime GetAdjustedTimestamp(TimeSpan spanNodeToServerOffset, DateTime timestamp)
        {
            // Subtracts the offset from the timestamp: an offset of +2 seconds turns 10:00:05 into
            // 10:00:03.
            return timestamp.Add(-spanNodeToServerOffset);
        }

        public static string GetHttpMethodTypeString(byte httpMethodTypeId)
        {
            // The byte is cast straight to WinHttpMethod, so the string returned for ids outside
            // that enum depends on WinHttp.
            return WinHttp.WinHttpMethodToString((WinHttpMethod) httpMethodTypeId);
        }

        /// <summary>
        /// Converts post data to bytes according to its declared format. Null or empty input
        /// returns null. Decoding errors are rethrown when throwException is set; otherwise they
        /// are logged and the bytes fall back to plain UTF-8.
        /// </summary>
        public static byte[] GetRequestPostDataBytes(AvailableTextFormatType formatType, string postData, ILogger log = null, bool throwException = true)
        {
            byte[] response = null;

            if (false == string.IsNullOrEmpty(postData))
            {
                var hasException = false;

                try
                {
                    switch(formatType)
                    {
                        case AvailableTextFormatType.Base64:
                            response = Convert.FromBase64String(postData);
                            break;

                        case AvailableTextFormatType.ByteArray:
                            {
                                // Keeps only hexadecimal digits, so separators are dropped: "1F
                                // 2a-00" becomes "1F2a00" before conversion.
                                var length = postData.Length;
                                var builder = new StringBuilder(postData.Length);

                                for (var inx = 0; inx < length; inx++)
                                {
                                    var c = postData[inx];

                                    if (char.IsDigit(c) || ('a' <= c && 'f' >= c) || ('A' <= c && 'F' >= c))
                                    {
                                        builder.Append(c);
                                    }
                                }

                                postData = builder.ToString();

                                // Input with no hex digits at all returns null without raising an
                                // error, so the fallback below does not run for it.
                                if (false == string.IsNullOrEmpty(postData))
                                {
                                    response = StringUtility.ConvertHexStringToByteArray(postData);
                                }
                            }
                            break;

                        default:
                            response = Encoding.UTF8.GetBytes(postData);
                            break;
                    }
                }
                catch (Exception e)
                {
                    if (throwException)
                    {
                        throw;
                    }

                    hasException = true;
                    log?.Exception(e);
                }

                // The fallback runs only after a caught error and only for non-plain-text formats.
                // For ByteArray, postData already holds the filtered hex text at this point, so
                // that text, not the original input, is encoded.
                if (null == response && hasException && AvailableTextFormatType.PlainText != formatType)
                {
                    // Fallback to raw.
                    try
                    {
                        response = Encoding.UTF8.GetBytes(postData);
                    }
                    catch (Exception e)
                    {
                        log?.Exception(e);
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Applies client features to a test's bit flags. IExpress and IExpressFull are always set
        /// and NodeToNode is always cleared, whatever the client. The client-dependent steps run
        /// only for a non-null client.
        /// </summary>
        public static long AdjustTestBitFlagsViaClientAndProductFeatures(FeederClient client, int? productId, long testBitFlags)
        {
            var bitFlags = testBitFlags;

            SetTestFlag(AvailableTestFlag.IExpress, ref bitFlags, true);

            SetTestFlag(AvailableTestFlag.IExpressFull, ref bitFlags, true);

            if (null != client)
            {
                // HideFromWaterfall is kept only when the client has the advanced-setting feature;
                // it is cleared otherwise and never set here.
                SetTestFlag(AvailableTestFlag.HideFromWaterfall, ref bitFlags, HasTestFlag(AvailableTestFlag.HideFromWaterfall, bitFlags) && client.HasFeature(AvailableFeatures.SyntheticAdvancedTestSetting));

                // WebPageTest is dropped when the client lacks the matching feature; it is never
                // turned on here.
                if (HasTestFlag(AvailableTestFlag.WebPageTest, bitFlags) && false == client.HasFeature(AvailableFeatures.SyntheticWebPageTest))
                {
                    SetTestFlag(AvailableTestFlag.WebPageTest, ref bitFlags, false);
                }

                // Capture masking is gated by a static switch and sits inside the null check
                // because it calls client.HasFeature.
                if (_applyClientSettingsForCaptureSettings)
                {
                    bitFlags = AdjustCaptureBitFlagsViaClientAndProductFeatures(client, productId, bitFlags);
                }
            }

            // Disabled for now.
            SetTestFlag(AvailableTestFlag.NodeToNode, ref bitFlags, false);
            return bitFlags;
        }

        /// <summary>
        /// Rebuilds url around a new host and sets host to the resulting URI's host. A scheme
        /// prefixed on host replaces the url's scheme. Without a macro the path is kept, either
        /// after the host's own port or after matchingHostSegments found in url. With a macro the
        /// url becomes just scheme and host, dropping any path.
        /// </summary>
        private static void FinalizeHostUrl(ref string host, ref string url, string matchingHostSegments, bool didMacroGetUsed)
        {
            string urlAssigned = null;
            var scheme = UrlUtility.GetSchemeFromUrl(url);
            int index;
            var forwardSlashIndex = -1;

            if (UrlUtility.DoesUrlStartWithHttpOrHttps(host))
            {
                // host already contains a scheme
                index = host.IndexOf("://", StringComparison.OrdinalIgnoreCase);

                // Index 4 or 5 matches the length of "http" or "https", so only those prefixes are
                // split off.
                if (index == 4 || index == 5)
                {
                    scheme = host.Substring(0, index);
                    host = host.Substring(index + 3);
                }
            }

            Uri uri;

            if (false == didMacroGetUsed)
            {
                if (false == string.IsNullOrEmpty(matchingHostSegments))
                {
                    if (UrlUtility.DoesUrlStartWithHttpOrHttps(matchingHostSegments))
                    {
                        // matchingHostSegments already contains a scheme
                        index = matchingHostSegments.IndexOf("://", StringComparison.OrdinalIgnoreCase);

                        if (index == 4 || index == 5)
                        {
                            matchingHostSegments = matchingHostSegments.Substring(index + 3);
                        }
                    }

                    // A slash in the matching segments means they include a path, and the url is
                    // then split around them instead of being rebuilt.
                    forwardSlashIndex = matchingHostSegments.IndexOf('/');
                }

                if (-1 == forwardSlashIndex)
                {
                    var indexColon = host.IndexOf(':');
                    var port = string.Empty;

                    if (-1 == indexColon)
                    {
                        port = UrlUtility.GetPortString(url);
                    }
                    else if (0 < indexColon)
                    {
                        port = host.Substring(indexColon);
                        host = host.Substring(0, indexColon);
                    }
                    else
                    {
                        // A host that starts with a colon has no name part and is replaced by an
                        // empty string.
                        host = string.Empty;
                    }

                    urlAssigned = string.Format(CultureInfo.InvariantCulture, "{0}://{1}{2}{3}", scheme, host, port, UrlUtility.GetPathAndQueryFromUrl(url));
                }
                else
                {
                    var splitIndex = url.IndexOf(matchingHostSegments);

                    if (0 < splitIndex)
                    {
                        urlAssigned = string.Format(CultureInfo.InvariantCulture, "{0}://{1}{2}", scheme, host, url.Substring(splitIndex + matchingHostSegments.Length));
                    }
                }
            }
            else
            {
                urlAssigned = string.Format(CultureInfo.InvariantCulture, "{0}://{1}", scheme, host);
            }

            if (null != urlAssigned)
            {
                url = urlAssigned;

                // host becomes the parsed host, which drops any port or path. If parsing fails
                // host keeps its value, and if no URL was assigned url is unchanged.
                if (Uri.TryCreate(url, UriKind.Absolute, out uri))
                {
                    host = uri.Host;
                }
            }
        }

        /// <summary>
        /// Clears capture flag groups that the product disables or the client lacks a feature for.
        /// Each group is judged on its own, and flags are only cleared, never set. client must not
        /// be null.
        /// </summary>
        private static long AdjustCaptureBitFlagsViaClientAndProductFeatures(FeederClient client, int? productId, long existingTestBitFlags)
        {
            var bitFlags = existingTestBitFlags;
            FeederProduct product = null;

            if (productId.HasValue)
            {
                // A missing productId or an unknown one leaves product null, so only client
                // features restrict the flags.
                product = FeederProductJob.Instance?[productId.Value];
            }

            // Null product is ALWAYS referring to the default capture settings, which MUST NOT be restricted.
            if (true == product?.IsFinalSnapshotDisabled || false == client.HasFeature(AvailableFeatures.CaptureScreenshot))
            {
                SetTestFlag(AvailableTestFlag.CaptureScreenshotAny, ref bitFlags, false);
                SetTestFlag(AvailableTestFlag.CaptureScreenshotViewPort, ref bitFlags, false);
                SetTestFlag(AvailableTestFlag.CaptureScreenshotFullPage, ref bitFlags, false);
            }

            if (true == product?.IsFilmstripDisabled || false == client.HasFeature(AvailableFeatures.CaptureFilmStrip))
            {
                SetTestFlag(AvailableTestFlag.CaptureFilmStrip, ref bitFlags, false);
            }

            if (true == product?.IsCaptureResponseContentDisabled || false == client.HasFeature(AvailableFeatures.CaptureResponseContent))
            {
                SetTestFlag(AvailableTestFlag.CaptureResponseHtml, ref bitFlags, false);
                SetTestFlag(AvailableTestFlag.CaptureResponseBase64, ref bitFlags, false);
                SetTestFlag(AvailableTestFlag.CaptureMiniHar, ref bitFlags, false);
            }

            if (true == product?.IsCaptureHeadersDisabled || false == client.HasFeature(AvailableFeatures.CaptureHeaders))
            {
                SetTestFlag(AvailableTestFlag.CaptureResponseHeadersCore, ref bitFlags, false);
                SetTestFlag(AvailableTestFlag.CaptureResponseHeadersExtended, ref bitFlags, false);
                SetTestFlag(AvailableTestFlag.CaptureResponseHeadersSetCookie, ref bitFlags, false);
            }

            return bitFlags;
        }

        public static long GetTestBitFlag(AvailableTestFlag flag)
        {
            // Flag n maps to bit n-1: flag 1 gives 1 and flag 3 gives 4. For flag 0 the shift
            // count is -1, which a long shift masks to 63, giving the sign bit; this is why the
            // check and setter below skip flag 0.
            return 1L << ((byte)flag - 1);
        }

        private static bool HasTestFlag(AvailableTestFlag flag, long testBitFlagsParam)
        {
            // Flag 0 always reads as unset.
            return (0 < (byte)flag && 0 < (testBitFlagsParam & SyntheticNodeTest.GetTestBitFlag(flag)));
        }

        /// <summary>
        /// Sets the flag's bit with OR or clears it with AND of its complement; flag 0 leaves the
        /// value untouched.
        /// </summary>
        private static void SetTestFlag(AvailableTestFlag flag, ref long testBitFlags, bool value)
        {
            if (0 < (byte)flag)
            {
                var testBitFlag = SyntheticNodeTest.GetTestBitFlag(flag);

                if (value)
                {
                    testBitFlags = testBitFlags | testBitFlag;
                }
                else
                {
                    testBitFlags = testBitFlags & ~testBitFlag;
                }
            }
        }

        public bool IsDataValid()
        {
            // Valid data needs an identity (test id, instant id or manual test) and content (a
            // URL, post data or a mini HAR log). A manual test with empty URL and post data and no
            // HAR log is invalid.
            return ((0 < _testId || 0 < _instantaneousId || IsManualTest) && (false == (string.IsNullOrEmpty(_url) && string.IsNullOrEmpty(_requestPostData)) || _miniHarLog != null));
        }

        public object Clone()
        {
            // Cloning goes through the copy constructor.
            return new SyntheticNodeTest(this);
        }

        public override string ToString()
        {
            // Text output is produced by ToStringOverride.
            return ToStringOverride();
        }
    }
}
