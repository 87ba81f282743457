/*
 * Static helpers for synthetic test definitions: they pull a host override out of request headers,
 * filter alert group items, serialize test lists, choose user agent strings, decode request post
 * data and adjust test bit flags, plus the validation, cloning and ToString members of the class.
 * AssignListAlertGroupItemsInternal filters through IsAlertGroupItemAssignable.
 * AdjustTestBitFlagsViaClientAndProductFeatures and
 * AdjustCaptureBitFlagsViaClientAndProductFeatures change bits only through SetTestFlag and
 * HasTestFlag. Those helpers map an AvailableTestFlag value n to bit n-1 via GetTestBitFlag and
 * ignore value 0. Shared static state read here is limited to the
 * _applyClientSettingsForCaptureSettings switch and the feeder job singletons.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Globalization;

using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Randomize;

using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public partial class SyntheticNodeTest : BaseVersionedData, ICloneable, IComparable<SyntheticNodeTest>, IDataValidator, IEquatable<SyntheticNodeTest>, IInstantTestDefinition, IJsonRequestReader
    {
        /// <summary>
        /// Returns true only when host was replaced with a different value. The matched header line
        /// is removed from headers even when host ends up unchanged. didMacroGetUsed reports
        /// whether macro composition against childUrl changed the header value.
        /// </summary>
        public static bool ValidateHostRequestHeader(ref string headers, ref string host, string childUrl, out bool didMacroGetUsed)
        {
            // Set before the early return so every path leaves the out value defined.
            didMacroGetUsed = false;

            if (string.IsNullOrEmpty(headers))
                return false;

            bool result = false;
            // The override header takes precedence, and the host header is consulted only when the
            // override is absent. The returned text includes the key, since the value is later
            // taken after the colon.
            string header = HttpHeaderUtility.GetHeader(HeaderKeyRequestOverrideWithColon, headers);
            if (null == header)
                header = HttpHeaderUtility.GetHeader(HeaderKeyHostRequestWithColon, headers);

            if (null != header)
            {
                int indexHeader = headers.IndexOf(header);
                if (0 <= indexHeader)
                {
                    // Rebuilds headers without the matched header: the text before it is kept
                    // as-is and the text after it is trimmed, then CRLF is appended. Example: "A:
                    // 1\r\nHost: x\r\nB: 2" with header "Host: x" becomes "A: 1\r\nB: 2\r\n".
                    headers =
                        string.Format
                        (
                            CultureInfo.InvariantCulture,
                            "{0}{1}\r\n",
                            (0 < indexHeader) ? headers.Substring(0, indexHeader) : string.Empty,
                            headers.Substring(indexHeader + header.Length).Trim()
                        );

                    // The value is what follows the first colon. A colon at index 0 (empty key)
                    // leaves host untouched.
                    indexHeader = header.IndexOf(':');
                    if (0 < indexHeader)
                    {
                        header = header.Substring(indexHeader + 1).Trim();

                        if (false == string.IsNullOrEmpty(header))
                        {
                            indexHeader = header.IndexOf('/');
                            if ((0 < indexHeader) && (indexHeader < (header.Length - 1)))//valid and not trailing
                                header = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", header.Substring(0, indexHeader).ToLowerInvariant(), header.Substring(indexHeader + 1));
                            else
                                header = header.ToLowerInvariant();

                            string macroResolvedData = SyntheticNodeMacroUtility.ComposeData(header, childUrl);
                            // Ordinal, case-sensitive comparison: any change made by ComposeData
                            // counts as macro use.
                            didMacroGetUsed = (false == string.Equals(macroResolvedData, header));
                            header = macroResolvedData;

                            // Strips every trailing slash, so "site.com//" becomes "site.com". A
                            // value made only of slashes ends up empty, and host is then left
                            // alone.
                            while ((0 < header.Length) && (header[header.Length - 1].Equals('/')))
                                header = header.Substring(0, header.Length - 1);

                            // A case-insensitive compare means a value differing from host only in
                            // case is not reported as a change.
                            if ((false == string.IsNullOrEmpty(header)) && (false == string.Equals(header, host, StringComparison.OrdinalIgnoreCase)))
                            {
                                host = header;
                                result = true;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Rules run in order. Items needed for report file storage are always rejected. Items
        /// treated as page failures are accepted for every type except Focus. Focus depends on
        /// HasFilterTypeMatch even when the page-failure flag is set. Remaining types follow the
        /// switch, and any type without a case yields false.
        /// </summary>
        public static bool IsAlertGroupItemAssignable(FeederAlertGroupItem alertGroupItem, bool isSyntheticAgentFull = true, bool isAgentWebhook = false)
        {
            if (alertGroupItem.IsNeededForAlertTestReportFileStorage)
                return false;

            AvailableAlertType alertType = (AvailableAlertType)alertGroupItem.AlertTypeId;
            if (alertGroupItem.DoTreatAsPageFailure && (alertType != AvailableAlertType.Focus))
                return true;

            bool result = false;
            switch (alertType)
            {
                case AvailableAlertType.JsError :
                    result = true;
                    break;

                case AvailableAlertType.PageTimeout :
                case AvailableAlertType.TransactionTimeout :
                case AvailableAlertType.ErrorPageContent :
                    // Timeout and error-page alerts apply only when the agent is the full
                    // synthetic agent.
                    result = isSyntheticAgentFull;
                    break;

                case AvailableAlertType.IndividualProfile :
                    // Only the timed-out subtype qualifies, and only for the full agent.
                    result = isSyntheticAgentFull && (alertGroupItem.AlertSubtypeId == (byte)AvailableAlertSubtype.PageTimedOut);
                    break;

                case AvailableAlertType.DontRunOnSyntheticNode :
                    // Rejected for webhook agents and accepted otherwise.
                    result = (false == isAgentWebhook);
                    break;

                case AvailableAlertType.Focus ://handled above
                    result = alertGroupItem.HasFilterTypeMatch;
                    break;

                // These types are listed explicitly but stay not assignable.
                case AvailableAlertType.Response :
                case AvailableAlertType.Html :
                case AvailableAlertType.IntervalTimeSpan :
                    break;
            }
            return result;
        }
        /// <summary>
        /// Delegates to SyntheticUtility with its trace-route mask.
        /// </summary>
        public static bool IsEnabledForTraceRouteAny(long monitorTypeBitFlags)
        {
            return SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticTraceRoute);
        }
        /// <summary>
        /// Delegates to SyntheticUtility with its ping mask.
        /// </summary>
        public static bool IsEnabledForPingAny(long monitorTypeBitFlags)
        {
            return SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticPing);
        }
        /// <summary>
        /// Output is null, not an empty list, when the input is null or empty or when no item
        /// passes, so callers must null-check. Accepted items are added as new FeederAlertGroupItem
        /// instances built from each original.
        /// </summary>
        internal static void AssignListAlertGroupItemsInternal(out List<FeederAlertGroupItem> listAlertGroupItemsToUpdate, IList<FeederAlertGroupItem> list, bool isSyntheticAgentFull = true, bool isAgentWebhook = false)
        {
            // At most the first 255 items are examined. For example, a 300-item list contributes
            // only indexes 0–254. A null list counts as 0.
            int listCount = Math.Min(255, list?.Count ?? 0);
            if (0 < listCount)
            {
                listAlertGroupItemsToUpdate = new List<FeederAlertGroupItem>(listCount);
                for (int index = 0; index < listCount; index++)
                {
                    FeederAlertGroupItem feederAlertGroupItemOriginal = list[index];
                    if (IsAlertGroupItemAssignable(feederAlertGroupItemOriginal, isSyntheticAgentFull, isAgentWebhook))
                        listAlertGroupItemsToUpdate.Add(new FeederAlertGroupItem(feederAlertGroupItemOriginal));
                }
                // An all-rejected pass is normalized to null, the same as empty input.
                if (0 == listAlertGroupItemsToUpdate.Count)
                    listAlertGroupItemsToUpdate = null;
            }
            else
                listAlertGroupItemsToUpdate = null;
        }

        /// <summary>
        /// Returns null for a null or empty list. Every other format falls to the default branch,
        /// which writes the collection with WriteCollection4. Json wraps one byte dictionary per
        /// test in a single JsonObject. ProtoBuf hands the whole list to the serializer.
        /// </summary>
        public static byte[] ConvertToByteArray(IList<SyntheticNodeTest> listTests, BinarySerializationFormat binarySerializationFormat)
        {
            byte[] result = null;

            int listTestsCount = listTests?.Count ?? 0;
            if (0 < listTestsCount)
            {
                // The initial capacity is an estimate of count times DefaultConvertToBytesSize,
                // and the stream grows if the output is larger.
                using (MemoryStream stream = new MemoryStream(listTestsCount * DefaultConvertToBytesSize))
                {
                    BinaryWriter binaryWriter = new BinaryWriter(stream);
                    switch (binarySerializationFormat)
                    {
                        default:
                            BinaryFileUtility.WriteCollection4<SyntheticNodeTest>(binaryWriter, listTests);
                            break;

                        case BinarySerializationFormat.Json:
                        {
                            List<JsonObject> listObjects = new List<JsonObject>(listTestsCount);
                            for (int index = 0; index < listTestsCount; index++)
                                listObjects.Add(JsonObject.ToJsonByteDictionary(listTests[index]));
                            JsonObject jsonObject = new JsonObject(listObjects);
                            jsonObject.Write(binaryWriter, true);
                        }
                        break;

                        case BinarySerializationFormat.ProtoBuf:
                            // The count check is always true here because the list is non-empty.
                            // The flag is true when the first test's Version is not below
                            // JsonSizeV30. Only the first item is consulted, so a mixed-version
                            // list follows its first element.
                            ProtoBufSerializer.Serialize(stream, listTests, (listTests.Count > 0) && (false == (listTests[0].Version < JsonSizeV30)));
                            break;
                    }
                    // ToArray copies the full stream contents regardless of the current position.
                    result = stream.ToArray();
                    stream.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Type 0 yields an empty string. A record from the feeder job with a non-empty string wins
        /// and gets UserAgentPrefix prepended. Otherwise a built-in constant per type is used, and
        /// types without a case also yield an empty string.
        /// </summary>
        public static string GetUserAgentString(AvailableUserAgentType userAgentType)
        {
            string result = string.Empty;
            if (0 < (byte)userAgentType)
            {
                FeederEmulatedPlusUserAgentTypeJob userAgentTypeJob = FeederEmulatedPlusUserAgentTypeJob.Instance;
                // A missing job instance or record falls through to the built-in switch through
                // the null-conditional access.
                FeederEmulatedPlusUserAgentType userAgentRecord = userAgentTypeJob?[(short)userAgentType];
                if (false == string.IsNullOrEmpty(userAgentRecord?.UserAgentString))
                    result = $"{UserAgentPrefix}{userAgentRecord.UserAgentString}";
                else
                {
                    switch (userAgentType)
                    {
                        case AvailableUserAgentType.AndroidPhone :
                            result = UserAgentAndroid;
                            break;
                        case AvailableUserAgentType.DesktopChrome :
                            result = UserAgentChrome;
                            break;
                        case AvailableUserAgentType.GalaxyNotePhone :
                            result = UserAgentGalaxyNote;
                            break;
                        case AvailableUserAgentType.GalaxyTablet :
                            result = UserAgentGalaxyTab;
                            break;
                        case AvailableUserAgentType.DesktopIE :
                            result = UserAgentIE;
                            break;
                        case AvailableUserAgentType.IPad2Tablet :
                            result = UserAgentIPad2;
                            break;
                        case AvailableUserAgentType.IPadMiniTablet :
                            result = UserAgentIPadMini;
                            break;
                        case AvailableUserAgentType.IPhonePhone :
                            result = UserAgentIPhone;
                            break;
                        case AvailableUserAgentType.IPhone5Phone :
                            result = UserAgentIPhone5;
                            break;
                        case AvailableUserAgentType.KindleFireTablet :
                            result = UserAgentKindleFire;
                            break;
                        case AvailableUserAgentType.Nexus4Phone :
                            result = UserAgentNexus4;
                            break;
                        case AvailableUserAgentType.Nexus7Tablet :
                            result = UserAgentNexus7;
                            break;
                        case AvailableUserAgentType.LumiaPhone :
                            result = UserAgentNokiaLumia920;
                            break;
                        case AvailableUserAgentType.IPhone6Phone :
                            result = UserAgentIPhone6;
                            break;
                        case AvailableUserAgentType.BlackBerryZ30 :
                            result = UserAgentBlackBerryZ30;
                            break;
                        case AvailableUserAgentType.GalaxyS4 :
                            result = UserAgentGalaxyS4;
                            break;
                        case AvailableUserAgentType.HTCOneX :
                            result = UserAgentHTCOneX;
                            break;
                        case AvailableUserAgentType.LGOptimusG :
                            result = UserAgentLGOptimusG;
                            break;
                        case AvailableUserAgentType.DroidRazrHD :
                            result = UserAgentDroidRazrHD;
                            break;
                        case AvailableUserAgentType.Nexus6 :
                            result = UserAgentNexus6;
                            break;
                        case AvailableUserAgentType.IPhone6sPhone :
                            result = UserAgentIPhone6s;
                            break;
                        case AvailableUserAgentType.GalaxyS6Phone :
                            result = UserAgentGalaxyS6;
                            break;
                        case AvailableUserAgentType.IPhone7Phone :
                            result = UserAgentIPhone7;
                            break;
                        case AvailableUserAgentType.GooglePixel :
                            result = UserAgentGooglePixel;
                            break;
                        case AvailableUserAgentType.GalaxyS8 :
                            result = UserAgentGalaxyS8;
                            break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Subtracts the node-to-server offset. Example: an offset of +2h turns 10:00 into 08:00,
        /// and an offset of -30min turns 10:00 into 10:30. DateTime.Add keeps the timestamp's Kind.
        /// </summary>
        public static DateTime GetAdjustedTimestamp(TimeSpan spanNodeToServerOffset, DateTime timestamp)
        {
            return timestamp.Add(-spanNodeToServerOffset);//negative is minus and positive is plus
        }
        /// <summary>
        /// The byte is cast straight to WinHttpMethod, so the id must use that enum's numbering.
        /// </summary>
        public static string GetHttpMethodTypeString(byte httpMethodTypeId)
        {
            return WinHttp.WinHttpMethodToString((WinHttpMethod)httpMethodTypeId);
        }
        /// <summary>
        /// Returns null for null or empty input. The default branch, UTF8 included, encodes as
        /// UTF-8, Base64 is decoded, and Hex is filtered and then converted. When decoding throws,
        /// the exception is rethrown if throwException is set. Otherwise it is logged and the text
        /// is UTF-8 encoded as a fallback.
        /// </summary>
        public static byte[] GetRequestPostDataBytes(AvailableTextFormatType formatType, string postData, ILogger log = null, bool throwException = true)
        {
            byte[] result = null;
            if (false == string.IsNullOrEmpty(postData))
            {
                bool tryAgain = false;
                try
                {
                    switch (formatType)
                    {
                        default:
                            result = Encoding.UTF8.GetBytes(postData);
                            break;

                        case AvailableTextFormatType.Base64 :
                            result = Convert.FromBase64String(postData);
                            break;

                        case AvailableTextFormatType.Hex :
                        {
                            int postDataLength = postData.Length;
                            StringBuilder sbStrippedPostData = new StringBuilder(postData.Length);
                            for (int index = 0; index < postDataLength; index++)
                            {
                                char ch = postData[index];
                                // Keeps digits plus a–f and A–F and drops separators such as
                                // spaces and dashes. Example: "4a 2F-0b" becomes "4a2F0b".
                                if (char.IsDigit(ch) || ((ch >= '\x61') && (ch <= '\x66')) || ((ch >= '\x41') && (ch <= '\x46')))
                                    sbStrippedPostData.Append(ch);
                            }

                            // postData is reassigned here, so a failure in the hex conversion
                            // makes the fallback encode the filtered text, not the original.
                            postData = sbStrippedPostData.ToString();
                            // Input with no hex characters leaves result null without an
                            // exception, so the UTF-8 fallback does not run.
                            if (false == string.IsNullOrEmpty(postData))
                                result = postData.ConvertHexStringToByteArray();
                        }
                        break;
                    }
                }
                catch (Exception ex)
                {
                    if (throwException)
                        throw;

                    tryAgain = true;
                    if (null != log)
                        log.Exception(ex);
                }
                // The fallback runs only after a swallowed exception, and not for UTF8, which
                // already used that encoding.
                if ((null == result) && tryAgain && (AvailableTextFormatType.UTF8 != formatType))
                {
                    try
                    {
                        result = Encoding.UTF8.GetBytes(postData);
                    }
                    catch (Exception ex)
                    {
                        if (null != log)
                            log.Exception(ex);
                    }
                }
            }
            return result;
        }
        #region private convenient methods

        /// <summary>
        /// RequestServerPingByDeviceHost and CompleteHealthCheck are always set and
        /// TargetSyntheticAgentBeta is always cleared. With a null client nothing else changes.
        /// Otherwise the client's features adjust the certificate and host-ping bits, and the
        /// capture bits too when _applyClientSettingsForCaptureSettings is on.
        /// </summary>
        public static long AdjustTestBitFlagsViaClientAndProductFeatures(FeederClient client, int? productId, long testBitFlags)
        {
            long result = testBitFlags;

            SetTestFlag(AvailableTestFlag.RequestServerPingByDeviceHost, ref result, true);
            SetTestFlag(AvailableTestFlag.CompleteHealthCheck, ref result, true);

            if (null != client)
            {
                // The bit is set or cleared to match the feature, so the incoming value is
                // overridden either way.
                SetTestFlag(AvailableTestFlag.CaptureDetailCertificate, ref result, client.HasFeature(AvailableFeatures.CaptureDetailCertificate));

                // Can only clear RequestHostPingByDevice; the bit is never added here. The check
                // uses the RequestServerPingByDeviceHost feature.
                if (HasTestFlag(AvailableTestFlag.RequestHostPingByDevice, result) &&
                    (false == client.HasFeature(AvailableFeatures.RequestServerPingByDeviceHost)))
                {
                    SetTestFlag(AvailableTestFlag.RequestHostPingByDevice, ref result, false);
                }

                if (_applyClientSettingsForCaptureSettings)
                    result = AdjustCaptureBitFlagsViaClientAndProductFeatures(client, productId, result);
            }
            // Done last so no earlier step can leave the beta bit set.
            SetTestFlag(AvailableTestFlag.TargetSyntheticAgentBeta, ref result, false);

            return result;
        }
        private static void FinalizeHostUrl(ref string host, ref string url, string matchingHostSegments, bool didMacroGetUsed)
        {
            string schemeAndSeparator = null;
            string schemeString = url.GetSchemeFromUrl();
            int index;
            int matchingHostSegmentsIndex = -1;

            if (UrlUtility.DoesUrlStartWithHttpOrHttps(host))
            {
                index = host.IndexOf("://", StringComparison.OrdinalIgnoreCase);
                // An index of 4 or 5 matches the length of "http" or "https" before the separator.
                if ((4 == index) || (5 == index))
                {
                    schemeString = host.Substring(0, index);
                    host = host.Substring(index + 3);
                }
            }

            if (false == didMacroGetUsed)
            {
                if (false == string.IsNullOrEmpty(matchingHostSegments))
                {
                    if (UrlUtility.DoesUrlStartWithHttpOrHttps(matchingHostSegments))
                    {
                        index = matchingHostSegments.IndexOf("://", StringComparison.OrdinalIgnoreCase);
                        if ((4 == index) || (5 == index))
                            matchingHostSegments = matchingHostSegments.Substring(index + 3);
                    }
                    matchingHostSegmentsIndex = matchingHostSegments.IndexOf('/');
                }
                // Taken when matchingHostSegments is empty or has no slash after its scheme is
                // stripped. For example, host "example.com:8080" splits into host "example.com"
                // and port ":8080". A host with no colon takes the port from url, and a host
                // starting with a colon becomes empty.
                if (-1 == matchingHostSegmentsIndex)
                {
                    int hostIndex = host.IndexOf(':');
                    string hostPortString = string.Empty;

                    if (-1 == hostIndex)
                        hostPortString = url.GetPortString();
                    else if (0 < hostIndex)
                    {
                        hostPortString = host.Substring(hostIndex);
                        host = host.Substring(0, hostIndex);
                    }
                    else
                        host = string.Empty;

                    schemeAndSeparator = string.Format(CultureInfo.InvariantCulture, "{0}://{1}{2}{3}", schemeString, host, hostPortString, url.GetPathAndQueryFromUrl());
                }
                else
                {
                    index = url.IndexOf(matchingHostSegments);
                    if (0 < index)
                        schemeAndSeparator = string.Format(CultureInfo.InvariantCulture, "{0}://{1}{2}", schemeString, host, url.Substring(index + matchingHostSegments.Length));
                }
            }
            else
                schemeAndSeparator = string.Format(CultureInfo.InvariantCulture, "{0}://{1}", schemeString, host);

            if (null != schemeAndSeparator)
            {
                url = schemeAndSeparator;
                if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                    host = uri.Host;//in case host was modified
            }
        }
        /// <summary>
        /// Only clears bits. Each capture group is cleared when the product disables it or the
        /// client lacks the matching feature. A null productId or a product missing from the job
        /// counts as not disabled, because the null-conditional comparison with true is then false.
        /// </summary>
        private static long AdjustCaptureBitFlagsViaClientAndProductFeatures(FeederClient client, int? productId, long existingTestBitFlags)
        {
            long result = existingTestBitFlags;

            FeederProduct feederProduct = null;
            if (null != productId)
            {
                FeederProductJob job = FeederProductJob.Instance;
                feederProduct = job?[productId.Value];
            }

            if ((true == feederProduct?.IsFinalSnapshotDisabled) ||
                (false == client.HasFeature(AvailableFeatures.FinalBrowserSnapshot)))
            {
                SetTestFlag(AvailableTestFlag.SyntheticDefinitionBrowserSnapshot, ref result, false);
                SetTestFlag(AvailableTestFlag.SyntheticDefinitionCSS, ref result, false);
                SetTestFlag(AvailableTestFlag.CaptureFinalSnapshotEnabled, ref result, false);
            }

            if ((true == feederProduct?.IsFilmstripDisabled) ||
                (false == client.HasFeature(AvailableFeatures.Filmstrip)))
            {
                SetTestFlag(AvailableTestFlag.SyntheticDefinitionFilmstrip, ref result, false);
            }

            if ((true == feederProduct?.IsCaptureResponseContentDisabled) ||
                (false == client.HasFeature(AvailableFeatures.CaptureResponseContent)))
            {
                SetTestFlag(AvailableTestFlag.SyntheticDefinitionJavaScript, ref result, false);
                SetTestFlag(AvailableTestFlag.SyntheticDefinitionHtml, ref result, false);
                SetTestFlag(AvailableTestFlag.CaptureFinalSnapshotResources, ref result, false);
            }

            if ((true == feederProduct?.IsCaptureHeadersDisabled) ||
                (false == client.HasFeature(AvailableFeatures.CaptureHeaders)))
            {
                SetTestFlag(AvailableTestFlag.SyntheticDefinitionAlways, ref result, false);
                SetTestFlag(AvailableTestFlag.SyntheticDefinitionHeader, ref result, false);
                SetTestFlag(AvailableTestFlag.CaptureFinalSnapshotComponentHeaders, ref result, false);
            }

            return result;
        }
        /// <summary>
        /// Flag value n maps to bit n-1. For example, flag 1 gives 1 and flag 3 gives 4.
        /// HasTestFlag and SetTestFlag both reject value 0 before shifting.
        /// </summary>
        public static long GetTestBitFlag(AvailableTestFlag flag)
        {
            return 1L << ((byte)flag - 1);
        }
        private static bool HasTestFlag(AvailableTestFlag flag, long testBitFlagsParam)
        {
            return ((0 < (byte)flag) && (0 < (testBitFlagsParam & GetTestBitFlag(flag))));
        }
        private static void SetTestFlag(AvailableTestFlag flag, ref long testBitFlags, bool value)
        {
            // Flag value 0 is silently ignored, leaving testBitFlags unchanged.
            if (0 < (byte)flag)
            {
                long testFlag = GetTestBitFlag(flag);
                if (value)
                    testBitFlags |= testFlag;
                else
                    testBitFlags &= ~testFlag;
            }
        }
        #endregion

        #region IDataValidator

        /// <summary>
        /// Requires an identity (a test id, an instantaneous id or a manual test) and some request
        /// content (a url, post data or a mini HAR log). Example: a manual test with only post data
        /// is valid, but test id 5 with no url, post data or HAR log is not.
        /// </summary>
        public bool IsDataValid()
        {
            return
                (
                    ((0 < _testId) || (0 < _instantaneousId) || IsManualTest) &&
                    ((false == string.IsNullOrEmpty(_url)) || (false == string.IsNullOrEmpty(_requestPostData)) || (null != _miniHarLog))
                );
        }
        #endregion
        #region ICloneable

        /// <summary>
        /// Delegates to the copy constructor, so cloning follows whatever that constructor copies.
        /// </summary>
        public object Clone()
        {
            return new SyntheticNodeTest(this);
        }
        #endregion

        #region override methods

        /// <summary>
        /// Delegates to ToStringOverride.
        /// </summary>
        public override string ToString()
        {
            return ToStringOverride();
        }
        #endregion
    }
}
