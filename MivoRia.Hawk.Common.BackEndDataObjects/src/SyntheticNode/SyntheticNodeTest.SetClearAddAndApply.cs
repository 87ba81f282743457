/*
 * Edits a synthetic test definition in place: sets bit flags, resets state, appends alert groups,
 * custom data, file references and request headers, parses a raw header block, splits cookie
 * headers, encrypts a password, expands macros, picks a logon and trims settings to fit a node.
 * Request headers move through several of these steps. AddRequestHeaders fills _listRequestHeaders
 * from text. PrepareRequestHeadersForCookieOverrides may rebuild that list. ApplyMacros rewrites
 * the header values in place. BackupHeaders and RestoreHeaders keep cloned copies around those
 * edits. Clear empties the collections and then calls ClearLight to reset scalar fields. Most add
 * methods stop adding once a list holds byte.MaxValue (255) entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Har;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public partial class SyntheticNodeTest : BaseVersionedData, ICloneable, IComparable<SyntheticNodeTest>, IDataValidator, IEquatable<SyntheticNodeTest>,
                                     IInstantTestDefinition, IJsonReaderWriter, IJsonReader, IJsonWriter, IJsonRequestReader,
                                     IJsonReaderWriterByteDictionary, IJsonReaderByteDictionary, IJsonWriterByteDictionary, IKey, IRandomize
    {
        // Self-Zone Matching applies ONLY to Web and MultiURL transaction tests
        public void PrepareSelfZoneRegexesForAutomaticMatch(List<RegexPair> listRegexes, string finalUrl = null)
        {
            // Acts only when finalUrl parses as an absolute URI whose host yields a non-empty
            // second-level domain. That domain is formatted into SelfZoneMatchPattern and stored
            // with _selfZoneRegexFlags.
            Uri uriFinal = null;
            string secondLevelDomain = null, sPattern = null;
            if (!string.IsNullOrEmpty(finalUrl)
                && Uri.TryCreate(finalUrl, UriKind.Absolute, out uriFinal)
                && null != uriFinal) {
                secondLevelDomain = UrlUtility.GetSecondLevelDomainFromHost(uriFinal.Host);
                if (!string.IsNullOrEmpty(secondLevelDomain)) {
                    sPattern = string.Format(CultureInfo.InvariantCulture, SelfZoneMatchPattern, secondLevelDomain);
                    // Single-URL tests add the pattern even if the list already holds it.
                    // Transactional tests add it only when no entry has the same pattern. Any
                    // other test type adds nothing.
                    if (IsSingleUrlTest)
                        listRegexes.Add(new RegexPair(sPattern, _selfZoneRegexFlags, true));
                    else if (IsTransactionalTest && !DoesRegexPatternAlreadyExist(listRegexes, sPattern))
                        listRegexes.Add(new RegexPair(sPattern, _selfZoneRegexFlags, true));
                }
            }
        }

        /// <summary>
        /// Returns false for a null or empty list or an empty pattern. Otherwise it scans until the
        /// first entry whose Pattern is equal and returns true.
        /// </summary>
        public bool DoesRegexPatternAlreadyExist(List<RegexPair> listRegexes, string pattern)
        {
            if (null == listRegexes || 0 == listRegexes.Count || string.IsNullOrEmpty(pattern)) return false;
            bool found = false;
            using (var iter = listRegexes.GetEnumerator()) {
                while (iter.MoveNext()) {
                    // string.Equals(string, string) compares ordinally, so patterns that differ
                    // only by case are treated as different.
                    if (string.Equals(iter.Current.Pattern, pattern)) {
                        found = true;
                        break;
                    }
                }
            }
            return found;
        }

        public void SetMonitorType(AvailableMonitorType monitorType, bool value)
        {
            // The enum value is the bit position. For example, a monitor type with value 3 gives
            // mask 1 << 3 = 8. The long mask allows positions 0 to 63, and clearing uses the
            // inverted mask so other bits are kept.
            var monitorTypeBit = ((long)1) << (byte)monitorType;
            if (value) _monitorTypeBitFlags |= monitorTypeBit;
            else _monitorTypeBitFlags &= ~monitorTypeBit;
        }

        public void SetTestFlag(AvailableTestFlag flag, bool value)
        {
            // Passes the field by ref so the shared overload edits _testBitFlags directly.
            SetTestFlag(flag, ref _testBitFlags, value);
        }

        public void SetFtpTestFlag(AvailableFtpTestFlag flag, bool value)
        {
            // FTP flags are one-based. A value of 0 maps to no bit and is ignored. Value 1 maps to
            // bit 0 (mask 1), and value 3 maps to 1 << 2 = 4.
            var enumByte = (byte)flag;
            if (0 < enumByte) {
                var iFlag = 1 << (enumByte - 1);
                if (value) _ftpTestBitFlags |= iFlag;
                else _ftpTestBitFlags &= ~iFlag;
            }
        }

        /// <summary>
        /// The collections are emptied in place rather than replaced, so any other holder of the
        /// same list or dictionary instance also sees it empty. Scalar reset is then delegated to
        /// ClearLight.
        /// </summary>
        public void Clear()
        {
            if (null != _dictionaryAuthenticationTokens) _dictionaryAuthenticationTokens.Clear();
            if (null != _dictionaryAuthenticationUsernamePasswords) _dictionaryAuthenticationUsernamePasswords.Clear();
            if (null != _listAlertGroupItems) _listAlertGroupItems.Clear();
            if (null != _listApiRealTimeSummaryAlertGroupItems) _listApiRealTimeSummaryAlertGroupItems.Clear();
            if (null != _listCustomTestDataElements) _listCustomTestDataElements.Clear();
            ClearRequestHeaders();
            if (null != _listTransactionSteps) _listTransactionSteps.Clear();
            _bandwidthThrottleSettings = null;
            ClearLight();
        }

        /// <summary>
        /// Resets scalar settings and some optional collections. Several defaults are not zero or
        /// null: the film strip frequency, the max download bytes, the playback time and the DSCP
        /// value. Collections cleared by Clear are not touched here, except the real-time summary
        /// alert list, which is set to null.
        /// </summary>
        private void ClearLight()
        {
            _actualRuntime = DateTime.MinValue;
            _actualRuntimeSpanOffset = TimeSpan.Zero;
            _additionalConfigurationData = null;
            _apiPostUrlRealTimeFormatType = AvailableApiPostFormatType.TEXT;
            _apiPostUrlRealTime = null;
            _apiPostUrlRealTimeNumOfAttemptsBeforeAlert = 0;
            _apiTransactionScriptType = null;
            _captureSnapshotFilmStripFreq = (short)SnapshotFilmStripFreqLimits.DefaultInt;
            // Only CertificateData is reset; the values noted in the comment are left as they are.
            CertificateData = null; // Do NOT reset values formerly accessed via CertificateThumbprint or CertificateAuthorityThumbprints
            ContinuousFrequencyMSec = 0; // !! dependent on IsContiuousJob !!
            _customizedFormatData = null;
            _customizedFormatType = AvailableApiPostFormatType.TEXT;
            _dictionaryDivisionInsightIndicators = null;
            _dictionaryDivisionInsightTracepoints = null;
            _dictionaryFileReferences = null;
            DisplayTestType = null;
            _divisionParentId = 0;
            _divisionParentType = AvailableObjectType.UNKNOWN;
            DnsQueryAttempts = null;
            DnsQueryTimeout = null;
            _dnsQueryTypeId = 0;
            _dscpValue = 255;
            _ecnValue = null;
            _emulatedPlusUserAgentType = AvailableUserAgentType.UNKNOWN;
            _expectedRuntime = DateTime.MinValue;
            _ftpTestBitFlags = 0;
            _ftpTestUploadFileSize = 0;
            _height = 0;
            HttpSettingsId = 0;
            _isSelfZonePatternInRegexFormat = false;
            _isUsingCloudStorageOverride = false; // v979
            _lastHopProbeCount = 0;
            _listApiRealTimeSummaryAlertGroupItems = null;
            _listNodeToNodeInfo = null;
            _listProxyConfig = null; // v943
            _maxDownloadBytes = FeederClientJob.DefaultTestSizePriceThresholdBytes;
            _maxStepRuntimeSecOverride = 0; // compare to Synthetic SubJob...
            _miniHarLog = null; // v993
            _pingsPerHop = 0;
            _pingAttempts = 0;
            _pingBufferSize = 0;
            _pingOverride = null;
            PlaybackTime = SyntheticNodeTest.DefaultPlaybackTimeSec;
            _publishMessage = null;
            _publishTopic = null;
            _requestPostDataFormatType = AvailableTextFormatType.UNKNOWN;
            _runMinutesFrequency = 0;
            _selfZonePattern = null;
            _selfZoneRegexFlags = 0;
            _subscribeTopic = null;
            _testName = null;
            _testTypeId = 0;
            _thresholdForContinuousFailingHops = 0;
            _waitForNoRequestOverride = 0; // compare to Synthetic SubJob...
            _width = 0;
        }

        /// <summary>
        /// The main header list is emptied in place. The child-host header list and dictionary are
        /// dropped, so callers must allow for them being null afterwards.
        /// </summary>
        public void ClearRequestHeaders()
        {
            if (null != _listRequestHeaders)
                _listRequestHeaders.Clear();
            _listChildHostPatternRequestHeaders = null;
            _dictionaryChildHostRequestHeaders = null;
        }

        public void AddAlertGroupItem(FeederAlertGroupItem alertGroupItem)
        {
            // A null item throws. Once 255 items are held, further items are dropped silently and
            // nothing signals it.
            if (null == alertGroupItem) throw new ArgumentNullException("alertGroupItem");
            if (null == _listAlertGroupItems)
                _listAlertGroupItems = new List<FeederAlertGroupItem>();
            if (byte.MaxValue > _listAlertGroupItems.Count)
                _listAlertGroupItems.Add(alertGroupItem);
        }

        public void AddCustomTestDataElement(FeederCustomTestDataElementFlyweight item)
        {
            if (null == item) throw new ArgumentNullException("item");
            if (null == _listCustomTestDataElements)
                _listCustomTestDataElements = new List<FeederCustomTestDataElementFlyweight>();
            if (byte.MaxValue > _listCustomTestDataElements.Count) {
                // A full FeederCustomTestDataElement is stored as its CloneFlyweight copy. Any
                // other flyweight is stored as the same instance, so later changes to it show up
                // here.
                var ftItem1 = item as FeederCustomTestDataElement;
                if (null != ftItem1)
                    _listCustomTestDataElements.Add(ftItem1.CloneFlyweight());
                else {
                    _listCustomTestDataElements.Add(item); // uses same instance throughout...
                }
            }
        }

        public void AddCustomTestDataElements(IList<FeederCustomTestDataElementFlyweight> listCustomElements)
        {
            // Unlike AddCustomTestDataElement, this bulk path neither clones elements nor rejects
            // nulls. It stops as soon as the list reaches 255 entries, and the initial capacity is
            // capped the same way.
            var nCustomElements = null != listCustomElements ? listCustomElements.Count : 0;
            if (0 == nCustomElements) return;
            if (null == _listCustomTestDataElements)
                _listCustomTestDataElements = new List<FeederCustomTestDataElementFlyweight>(Math.Min(nCustomElements, byte.MaxValue));
            for (byte i = 0; i < nCustomElements; i++) {
                if (byte.MaxValue <= _listCustomTestDataElements.Count) break;
                _listCustomTestDataElements.Add(listCustomElements[i]);
            }
        }

        public void AddFileReference(FeederFileReference fileReference)
        {
            // Null is ignored. Entries are keyed by ReferenceName, so a later reference with the
            // same name replaces the earlier one.
            if (null == fileReference) return;
            if (null == _dictionaryFileReferences) _dictionaryFileReferences = new Dictionary<string, FeederFileReference>();
            _dictionaryFileReferences[fileReference.ReferenceName] = fileReference;
        }

        public void BackupHeaders()
        {
            // Each header is cloned, so later in-place edits such as ApplyMacros rewriting
            // RequestValue do not reach the backup. A null list gives a null backup.
            ListRequestHeadersOriginal = ListRequestHeaders?.Select(x => (FeederAssociatedRequestHeaderFlyweight)x.Clone()).ToList();
        }

        public void RestoreHeaders()
        {
            // The backup is cloned again on restore, so it stays unchanged and can be restored
            // more than once.
            ListRequestHeaders = ListRequestHeadersOriginal?.Select(x => (FeederAssociatedRequestHeaderFlyweight)x.Clone()).ToList();
        }

        public void AddRequestHeader(AvailableRequestHeaderType reqType, string reqValue)
        {
            // This single-header path has no 255-entry limit.
            if (null == _listRequestHeaders) _listRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>();
            _listRequestHeaders.Add(new FeederAssociatedRequestHeaderFlyweight(reqType, reqValue));
        }

        public void AddRequestHeaders(string requestHeaders)
        {
            AddRequestHeaders(requestHeaders, false);
        }

        public void AddRequestHeaders(string requestHeaders, bool clearRequestHeaders)
        {
            // A group number of 0 is treated as a browser monitor. That setting decides whether
            // Cookie values are split on semicolons.
            AddRequestHeaders(requestHeaders, clearRequestHeaders, 0 == _groupNumber);
        }

        public void AddRequestHeaders(string requestHeaders, bool clearRequestHeaders, bool isBrowserMonitor)
        {
            if (clearRequestHeaders) ClearRequestHeaders();
            if (null == requestHeaders) return;
            // Lines are split on '\n' only. A trailing '\r' from CRLF text is removed by the Trim
            // below.
            var arrayHeaders = requestHeaders.Split('\n');
            string sHeaderKeyVal, sHeaderKey = null, sHeaderKeyLower, sHeaderVal, sValue = null;
            var nCount = arrayHeaders.Length;
            Match match;
            AvailableRequestHeaderType availableRequestHeaderType;
            var dictHeaders = new Dictionary<string, bool>();
            var listValues = new List<string>();
            for (var i = 0; i < nCount; i++) {
                sHeaderKeyVal = arrayHeaders[i].Trim();
                sHeaderKey = sValue = sHeaderVal = null;
                // The first regex is tried on the whole line. On success, group 1 is the key and
                // group 2 the value. The key is then tested again with the colon regex so a
                // prefixed pattern can be peeled off into sHeaderVal.
                match = RegexRequestKeyValueSeparatorSpace.Match(sHeaderKeyVal);
                if (match.Success) {
                    sHeaderKey = match.Groups[1].ToString().Trim();
                    sValue = match.Groups[2].ToString().Trim();
                    // Validate HeaderKey that the match skipped: applies to ":authority: <host>"
                    match = RegexRequestKeyValueSeparatorColon.Match(sHeaderKey);
                    if (match.Success) {
                        sHeaderKey = match.Groups[1].ToString();
                        sHeaderVal = match.Groups[2].ToString();
                        // Trailing colons left on the peeled pattern are removed one at a time.
                        // For example, "abc::" becomes "abc".
                        while (0 < sHeaderVal.Length && sHeaderVal[sHeaderVal.Length - 1].Equals(':'))
                            sHeaderVal = sHeaderVal.Substring(0, sHeaderVal.Length - 1); // strip ':'
                    }
                }
                else {
                    // Fallback when the first regex fails. The colon regex splits the line into
                    // key and value, then runs once more on the value. On that second match, group
                    // 1 becomes sHeaderVal, the pattern passed on as the header's fourth
                    // constructor argument, and group 2 becomes the value.
                    match = RegexRequestKeyValueSeparatorColon.Match(sHeaderKeyVal);
                    if (match.Success) {
                        sHeaderKey = match.Groups[1].ToString().Trim();
                        sValue = match.Groups[2].ToString().Trim();
                        // Validate HeaderKey a 2nd time due to potential issue (combination of #2 and #3) being missed above
                        match = RegexRequestKeyValueSeparatorColon.Match(sValue);
                        if (match.Success) {
                            sHeaderVal = match.Groups[1].ToString().Trim();
                            sValue = match.Groups[2].ToString().Trim();
                        }
                    }
                }
                // Lines that yield no key are skipped along with keys starting with ':'.
                if (!string.IsNullOrEmpty(sHeaderKey) && !sHeaderKey[0].Equals(':')) { // skip if header key is starting with : e.g. ":authority: regex...."
                    if (string.Equals(sHeaderKey.ToLowerInvariant(), "request-block")
                   && string.IsNullOrEmpty(sHeaderVal) && !string.IsNullOrEmpty(sValue)) {
                        // Maintain backwards compatibility with Request-Block <REGEX>
                        sHeaderVal = sValue;
                        sValue = string.Empty;
                    }
                    // The dedupe key is the lower-cased key, or "key:pattern" lower-cased when a
                    // pattern exists. So "Accept" and "accept" on two lines keep only the first.
                    // dictHeaders is local, so headers added by earlier calls are not checked.
                    sHeaderKeyLower = string.IsNullOrEmpty(sHeaderVal) ? sHeaderKey.ToLowerInvariant()
                              : string.Format(CultureInfo.InvariantCulture, "{0}:{1}", sHeaderKey, sHeaderVal).ToLowerInvariant();
                    if (null == _listRequestHeaders) _listRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>();
                    if (!dictHeaders.ContainsKey(sHeaderKeyLower)) {
                        // The 255 check runs only before a new key and stops all remaining lines.
                        // One cookie line split into several values can still push the count past
                        // 255.
                        if (byte.MaxValue <= _listRequestHeaders.Count) break;
                        dictHeaders.Add(sHeaderKeyLower, true);
                        listValues.Clear();
                        // For a browser monitor, "a=1; ; b=2" gives two entries, "a=1" and "b=2".
                        // Empty pieces are dropped, so a Cookie line with only semicolons adds
                        // nothing.
                        if (!isBrowserMonitor || !string.Equals(sHeaderKey, HeaderKeyCookie, StringComparison.OrdinalIgnoreCase))
                            listValues.Add(sValue);
                        else {
                            // Cookie might contain multiple cookies split by semicolons for browser monitors only.
                            foreach (var item in sValue.Split(';')) {
                                sValue = item.Trim();
                                if (!string.IsNullOrEmpty(sValue))
                                    listValues.Add(sValue);
                            }
                        }
                        var count = listValues.Count;
                        for (var j = 0; j < count; j++) {
                            sValue = listValues[j];
                            // Known keys are stored under their header type with no custom key.
                            // Unknown keys are stored as UNKNOWN and keep their original key text.
                            if (ValidRequestHeaderKeys.TryGetValue(sHeaderKey.ToLowerInvariant(), out availableRequestHeaderType))
                                _listRequestHeaders.Add(new FeederAssociatedRequestHeaderFlyweight(availableRequestHeaderType, sValue, null, sHeaderVal));
                            else _listRequestHeaders.Add(new FeederAssociatedRequestHeaderFlyweight(AvailableRequestHeaderType.UNKNOWN, sValue,
                                                                                                   sHeaderKey, sHeaderVal));
                        }
                    }
                }
            }
        }

        public void PrepareRequestHeadersForCookieOverrides()
        {
            // A new list is built and swapped in at the end, so earlier references to the old list
            // keep the unsplit headers.
            var nCount = CountRequestHeaders;
            if (0 == nCount) return;
            var list = new List<string>();
            FeederAssociatedRequestHeaderFlyweight requestHeader;
            string sCookies;
            string[] arrayCookies;
            var listRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>();
            string sCookie;
            var nCookies = 0;
            for (var n = 0; n < nCount; n++) {
                requestHeader = _listRequestHeaders[n];
                // Headers of any other type are copied across in their original order.
                if ((byte)AvailableRequestHeaderType.HTTP_COOKIE != requestHeader.RequestHeaderTypeId) {
                    listRequestHeaders.Add(requestHeader);
                    continue;
                }
                list.Clear();
                sCookies = requestHeader.RequestValue ?? string.Empty;
                arrayCookies = sCookies.Split(';');
                nCookies = arrayCookies.Length;
                for (var i = 0; i < nCookies; i++) {
                    sCookie = arrayCookies[i].Trim();
                    if (!string.IsNullOrEmpty(sCookie))
                        list.Add(sCookie);
                }
                nCookies = list.Count;
                // A value such as "a=1; b=2" becomes two HTTP_COOKIE headers that keep the
                // original ChildHostPattern. A value with one cookie or none stays as the same
                // original, untrimmed instance.
                if (1 < nCookies) {
                    for (var i = 0; i < nCookies; i++) {
                        sCookie = list[i];
                        listRequestHeaders.Add(new FeederAssociatedRequestHeaderFlyweight(AvailableRequestHeaderType.HTTP_COOKIE,
                                                                          sCookie,
                                                                          null, // no custom header key
                                                                          requestHeader.ChildHostPattern));
                    }
                }
                else listRequestHeaders.Add(requestHeader); // single request HTTP_COOKIE
            }
            _listRequestHeaders = listRequestHeaders;
        }

        public void EncryptPassword(string password)
        {
            if (null != password) {
                var key = _authenticationPasswordKey;
                // The out parameter overwrites the copied key. The new ciphertext and its key are
                // always stored together as a pair.
                _authenticationPassword = EncryptSymmetricRinjdael.Encrypt(password, out key);
                _authenticationPasswordKey = key;
            }
            else {
                // A null password clears both the ciphertext and its key.
                _authenticationPassword = null;
                _authenticationPasswordKey = null;
            }
        }

        public void ApplyMacros(DateTime utcNow, short syntheticLocationId, bool? allowUserNamePasswordOnly = false)
        {
            // The URL and post data are assigned through their property setters, not the fields.
            // Post data passes !IsTransactionalTest where the URL passes true.
            if (null != _url)
                Url = SyntheticNodeMacroUtility.ComposeData(_url, utcNow,
                                                            this, syntheticLocationId,
                                                            allowUserNamePasswordOnly, true, false);
            if (null != _requestPostData)
                RequestPostData = SyntheticNodeMacroUtility.ComposeData(_requestPostData, utcNow, this,
                                                                        syntheticLocationId, allowUserNamePasswordOnly, !IsTransactionalTest, false);
            var nCount = 0;
            FeederAssociatedRequestHeaderFlyweight requestHeader;
            if (null != _listRequestHeaders) {
                nCount = _listRequestHeaders.Count;
                for (var i = 0; i < nCount; i++) {
                    requestHeader = _listRequestHeaders[i];
                    // Header values are replaced on the existing header objects, not on copies. A
                    // BackupHeaders call made beforehand therefore keeps the values as they were
                    // before macro expansion.
                    requestHeader.RequestValue = SyntheticNodeMacroUtility.ComposeData(requestHeader.RequestValue, utcNow, this,
                                                                    syntheticLocationId, allowUserNamePasswordOnly, true, false);
                }
            }
            if (null != _miniHarLog)
                MiniHarUtility.ApplyMacros(_miniHarLog, utcNow, this, syntheticLocationId, allowUserNamePasswordOnly);
            // The real-time API URL and its headers are expanded only when HasApiPostUrlRealTime
            // is true. Both pass true as the final argument, unlike the calls above.
            if (HasApiPostUrlRealTime) {
                ApiPostUrlRealTime = SyntheticNodeMacroUtility.ComposeData(_apiPostUrlRealTime, utcNow, this,
                                                                          syntheticLocationId, allowUserNamePasswordOnly, true, true);
                nCount = null != _listApiRealTimeSummaryRequestHeaders ? _listApiRealTimeSummaryRequestHeaders.Count : 0;
                if (0 < nCount) {
                    for (var i = 0; i < nCount; i++) {
                        requestHeader = _listApiRealTimeSummaryRequestHeaders[i];
                        requestHeader.RequestValue = SyntheticNodeMacroUtility.ComposeData(requestHeader.RequestValue, utcNow, this,
                                                                        syntheticLocationId, allowUserNamePasswordOnly,
                                                                        true, true);
                    }
                }
            }
        }

        /// <summary>
        /// Exits when there are no stored logons. It also exits when a key is already present
        /// together with either a password or a user name. Otherwise it copies the first logon in
        /// the dictionary's enumeration order.
        /// </summary>
        public void ApplyAuthentication()
        {
            // Simple single alias Authentication.
            // A. Multi-alias Authentication in a job/node test is applied at DIA.
            // B. Web Transaction MultiURL tests are handled in the desired way so no logon set NOW.
            if (0 == CountAuthenticationUsernamePasswords || // no logon
                (null != _authenticationPasswordKey && // logon set NOW..
                 (null != _authenticationPassword || !string.IsNullOrEmpty(_authenticationUserName)))) return;
            // The key, password and user name are copied as a set, so the password always matches
            // the key it was encrypted with.
            var authObj = _dictionaryAuthenticationUsernamePasswords.First().Value;
            _authenticationPasswordKey = authObj.AuthenticationKey;
            _authenticationPassword = authObj.AuthenticationPassword;
            AuthenticationUserName = authObj.AuthenticationUsernameInternal; // Username AND Domain
        }

        public void AdjustTestBitFlagsViaClientAndProductFeatures(FeederClient client, int? productId)
        {
            // The stored flags are passed to the overload and its result is written back.
            _testBitFlags = AdjustTestBitFlagsViaClientAndProductFeatures(client, productId, _testBitFlags);
        }

        public void AdjustAuthentications()
        {
            // Rebuilds a dictionary keyed by each value's AuthenticationAlias when any key differs
            // from its alias. ToDictionary throws ArgumentException if two values share an alias.
            if (0 < CountAuthenticationUsernamePasswords && _dictionaryAuthenticationUsernamePasswords.Any(kv => kv.Key != kv.Value.AuthenticationAlias))
                _dictionaryAuthenticationUsernamePasswords = _dictionaryAuthenticationUsernamePasswords.Values.ToDictionary(v => v.AuthenticationAlias);
            if (0 < CountAuthenticationTokens && _dictionaryAuthenticationTokens.Any(kv => kv.Key != kv.Value.AuthenticationAlias))
                _dictionaryAuthenticationTokens = _dictionaryAuthenticationTokens.Values.ToDictionary(v => v.AuthenticationAlias);
        }

        public void AdjustPlaybackTime()
        {
            // Only instantaneous tests with a playback time of 0 get the default.
            if (IsInstantaneousTest && 0 == PlaybackTime)
                PlaybackTime = SyntheticNodeTest.DefaultPlaybackTimeSec;
        }

        public void AdjustTestBitFlagsViaNode(FeederSyntheticLocation location)
        {
            if (null == location) return; // no change
            // This step can only clear the flag, never set it. It stays true only for synthetic or
            // composite server locations.
            if (DoIgnoreNodeProxySetting) DoIgnoreNodeProxySetting = (location.ObjectType == AvailableObjectType.SYNTHETIC_SERVER
                                                    || location.ObjectType == AvailableObjectType.COMPOSITE_SERVER);
            var bIsRoutingSyntheticNetworkType = ((AvailableSyntheticNetworkType)location.SyntheticNetworkTypeId == AvailableSyntheticNetworkType.ROUTING);
            // TRACE_ROUTE, CLOUD and DC_NODE count as network types here. ROUTING is tracked on
            // its own and is enough only for the heartbeat check.
            var bHasSyntheticNetworkType = ((AvailableSyntheticNetworkType)location.SyntheticNetworkTypeId == AvailableSyntheticNetworkType.TRACE_ROUTE)
                                        || ((AvailableSyntheticNetworkType)location.SyntheticNetworkTypeId == AvailableSyntheticNetworkType.CLOUD)
                                        || (AvailableSyntheticNetworkType)location.SyntheticNetworkTypeId == AvailableSyntheticNetworkType.DC_NODE; // v26
            // Both checks read the ECN flag and frequency before the reset below. Doing the reset
            // first would make every test look non-continuous.
            var bIsContinuousTest = bHasSyntheticNetworkType
                                 && FeederTestFlyweight.IsContinuousTest(HasTestFlag(AvailableTestFlag.ECN_TEST),
                                                                         ContinuousFrequencyMSec,
                                                                         _monitorTypeBitFlags);
            var bIsHeartbeatTest = (bHasSyntheticNetworkType || bIsRoutingSyntheticNetworkType) && location.IsAllowedHeartbeat
                                && FeederTestFlyweight.IsHeartbeatTest(HasTestFlag(AvailableTestFlag.ECN_TEST), ContinuousFrequencyMSec, _monitorTypeBitFlags); // v26
            // When the node supports neither a continuous nor a heartbeat run, the ECN flag is
            // cleared and the frequency is zeroed.
            if (!bIsContinuousTest && !bIsHeartbeatTest) {
                SetTestFlag(AvailableTestFlag.ECN_TEST, false);
                ContinuousFrequencyMSec = 0;
            }
            // Hop settings are kept only for routing locations or the three network types above.
            if (!bIsRoutingSyntheticNetworkType && !bHasSyntheticNetworkType) {
                _pingsPerHop = 0;
                _thresholdForContinuousFailingHops = 0;
            }
        }
    }
}
