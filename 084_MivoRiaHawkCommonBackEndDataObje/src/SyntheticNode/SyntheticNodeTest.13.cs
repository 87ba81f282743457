/*
 * Builds and adjusts a synthetic test's run configuration. It parses request header text into
 * header objects, derives self-zone regex patterns from a final URL, stores alert groups, custom
 * data elements and file references, and sets bits in the monitor-type, test and FTP flag fields.
 * Header lists come from AddRequestHeaders or AddRequestHeader, can be split per cookie by
 * PrepareRequestHeadersForCookieOverrides, are copied by BackupHeaders, rewritten in place by
 * ApplyMacros and copied back by RestoreHeaders. Several collections stop growing at 255 entries.
 * The Adjust methods align flags, authentication and playback time with the client, product and
 * node, and Clear with ClearLight resets the object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Mivoria.Common.Core.Encoding.Cps02;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.Encryption;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.CustomTestData;
using MivoRia.Hawk.Common.BackEndDataObjects.DataObjectsEF.Product;
using MivoRia.Hawk.Common.BackEndDataObjects.Exceptions;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Har;
using MivoRia.Hawk.Common.BackEndDataObjects.Pages;
using MivoRia.Hawk.Common.BackEndDataObjects.Proxy;
using MivoRia.Hawk.Common.BackEndDataObjects.ThirdParty;
using MivoRia.Hawk.Common.BackEndDataObjects.Subnet;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces.Pages;


namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public partial class SyntheticNodeTest: BaseVersionedData, ICloneable, IComparable<SyntheticNodeTest>, IDataValidator, IEquatable<SyntheticNodeTest>,
        IInstantTestDefinition, IJsonReaderWriter, IJsonReader, IJsonWriter, IJsonRequestReader, IJsonReaderWriterByteDictionary,
        IJsonReaderByteDictionary, IJsonWriterByteDictionary, IKey, IRandomize
    {
        /// <summary>
        /// The method that has all the logic to prepare the self zone regex(es) in listRegexes argument.
        /// </summary>
        /// <param name="listRegexes"></param>
        /// <param name="finalUrl"></param>
        public void PrepareSelfZoneRegexesForAutomaticMatch(List<RegexPair> listRegexes, string finalUrl = null)
        {
            // Nothing is added unless finalUrl is non-empty, parses as an absolute URI and yields
            // a non-empty second-level domain; any failing step leaves listRegexes untouched,
            // while a produced pattern requires listRegexes to be non-null.
            if (!string.IsNullOrEmpty(finalUrl))
            {
                Uri urlTarget;
                if (Uri.TryCreate(finalUrl, UriKind.Absolute, out urlTarget))
                {
                    if (null != urlTarget)
                    {
                        string sld = UrlUtility.GetSecondLevelDomainFromHost(urlTarget.Host);
                        if (!string.IsNullOrEmpty(sld))
                        {
                            // SelfZoneMatchPattern serves as a format string with the domain at
                            // placeholder zero, formatted with the invariant culture so the
                            // pattern text does not vary with the current culture.
                            string regexHost = string.Format(CultureInfo.InvariantCulture, SelfZoneMatchPattern, sld);
                            // Single-URL tests append without a duplicate check, so calling this
                            // twice with the same URL adds the pattern twice; transactional tests
                            // skip a pattern already in the list; any other test type adds
                            // nothing.
                            if (IsSingleUrlTest)
                            {
                                listRegexes.Add(new RegexPair(regexHost, _selfZoneRegexFlags, true));
                            }
                            else if (IsTransactionalTest)
                            {
                                if (!DoesRegexPatternAlreadyExist(listRegexes, regexHost)) listRegexes.Add(new RegexPair(regexHost, _selfZoneRegexFlags, true));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares only the pattern text with string.Equals, which is ordinal and case-sensitive,
        /// so patterns differing only in case count as different, while a pair with the same text
        /// but other flags counts as a match.
        /// </summary>
        public bool DoesRegexPatternAlreadyExist(List<RegexPair> listRegexes, string pattern)
        {
            // A null or empty list, or an empty pattern, returns false, which makes the caller add
            // the pattern.
            if (null == listRegexes || 0 == listRegexes.Count || string.IsNullOrEmpty(pattern)) return false;
            bool doesRegexPatternAlreadyExist = false;
            foreach (RegexPair p in listRegexes)
            {
                if (string.Equals(p.Pattern, pattern))
                {
                    doesRegexPatternAlreadyExist = true;
                    break;
                }
            }
            return doesRegexPatternAlreadyExist;
        }

        public void SetMonitorType(AvailableMonitorType monitorType, bool value)
        {
            // Each monitor type owns the bit at its own enum value with no offset: value 5 gives
            // mask 1 << 5 = 32. The shift is on a long and C# uses only the low six bits of that
            // shift count, so values 0 to 63 map to distinct bits.
            long bitMask = ((long) 1) << (byte)monitorType;
            if (value)
            {
                _monitorTypeBitFlags |= bitMask;
            }
            else
            {
                // Clearing uses the inverted mask, so every other monitor-type bit is kept as it
                // was.
                _monitorTypeBitFlags &= ~bitMask;
            }

        }



        public void SetTestFlag(AvailableTestFlag flag, bool value)
        {
            // Passes _testBitFlags by reference, so the overload updates the field directly.
            SetTestFlag(flag, ref _testBitFlags, value);
        }

        public void SetFtpTestFlag(AvailableFtpTestFlag flag, bool value)
        {
            byte intValue = (byte)flag;
            // FTP flags are offset by one: enum value 0 sets no bit and is ignored, value 1 maps
            // to bit 0 and value 3 to mask 1 << 2 = 4.
            if (0 < intValue)
            {
                int mask = 1 << (intValue - 1);
                if (value)
                {
                    _ftpTestBitFlags |= mask;
                }
                else
                {
                    _ftpTestBitFlags &= ~mask;
                }
            }
        }

        /// <summary>
        /// Empties the collections in place and then resets the remaining fields through
        /// ClearLight; since Clear is called on the instances themselves, other code holding the
        /// same list or dictionary sees it emptied too.
        /// </summary>
        public void Clear()
        {
            // clear out all dictionaries and lists, and let the garbage collector do the rest
            _dictionaryAuthenticationTokens?.Clear();
            _dictionaryAuthenticationUsernamePasswords?.Clear();
            _listAlertGroupItems?.Clear();
            _listApiRealTimeSummaryAlertGroupItems?.Clear();
            _listCustomTestDataElements?.Clear();
            // Empties the main header list and drops the child-host header collections in one
            // step.
            ClearRequestHeaders();
            _listTransactionSteps?.Clear();
            _bandwidthThrottleSettings = null;

            // Runs after the collections are emptied; it also sets
            // _listApiRealTimeSummaryAlertGroupItems to null, which was just emptied above.
            ClearLight();

        }

        /// <summary>
        /// Resets scalar fields and drops several dictionaries and lists by setting them to null
        /// rather than emptying them. Some fields return to non-zero defaults instead of zero:
        /// PlaybackTime to DefaultPlaybackTimeSec, _maxDownloadBytes to
        /// FeederClientJob.DefaultTestSizePriceThresholdBytes and _captureSnapshotFilmStripFreq to
        /// SnapshotFilmStripFreqLimits.DefaultInt.
        /// </summary>
        private void ClearLight()
        {
            _actualRuntime = DateTime.MinValue;
            _actualRuntimeSpanOffset = TimeSpan.Zero;
            _additionalConfigurationData = null;
            _apiPostUrlRealTimeFormatType = AvailableApiPostFormatType.NotSet;
            _apiPostUrlRealTime = null;
            _apiPostUrlRealTimeNumOfAttemptsBeforeAlert = (byte)0;
            _apiTransactionScriptType = null;
            _captureSnapshotFilmStripFreq = (short)SnapshotFilmStripFreqLimits.DefaultInt;
            CertificateData = null;
            ContinuousFrequencyMSec = 0;
            _customizedFormatData = null;
            _customizedFormatType = AvailableApiPostFormatType.NotSet;
            _dictionaryDivisionInsightIndicators = null;
            _dictionaryDivisionInsightTracepoints = null;
            _dictionaryFileReferences = null;
            DisplayTestType = null;
            _divisionParentId = 0L;
            _divisionParentType = AvailableObjectType.NotAvailable;
            DnsQueryAttempts = null;
            DnsQueryTimeout = null;
            _dnsQueryTypeId = 0;
            // Unlike the other numeric fields here, _dscpValue is reset to 0xFF rather than 0.
            _dscpValue = 0xFF;
            _ecnValue = null;
            _emulatedPlusUserAgentType = AvailableUserAgentType.NotSet;
            _expectedRuntime = DateTime.MinValue;
            _ftpTestBitFlags = 0;
            _ftpTestUploadFileSize = 0;
            _height = 0;
            HttpSettingsId = 0;
            _isSelfZonePatternInRegexFormat = false;
            _isUsingCloudStorageOverride = false;
            _lastHopProbeCount = 0;
            _listApiRealTimeSummaryAlertGroupItems = null;
            _listNodeToNodeInfo = null;
            _listProxyConfig = null;
            _maxDownloadBytes = FeederClientJob.DefaultTestSizePriceThresholdBytes;
            _maxStepRuntimeSecOverride = 0;
            _miniHarLog = null;
            _pingsPerHop = 0;
            _pingAttempts = 0;
            _pingBufferSize = 0;
            _pingOverride = null;
            PlaybackTime = DefaultPlaybackTimeSec;
            _publishMessage = null;
            _publishTopic = null;
            _requestPostDataFormatType = AvailableTextFormatType.NotSpecified;
            _runMinutesFrequency = 0;
            _selfZonePattern = null;
            _selfZoneRegexFlags = 0;
            _subscribeTopic = null;
            _testName = null;
            _testTypeId = 0;
            _thresholdForContinuousFailingHops = 0;
            _waitForNoRequestOverride = 0;
            _width = 0;
        }


        /// <summary>
        /// Keeps the _listRequestHeaders instance but empties it, while the child-host pattern list
        /// and dictionary are replaced with null.
        /// </summary>
        public void ClearRequestHeaders()
        {
            _listRequestHeaders?.Clear();
            _listChildHostPatternRequestHeaders = null;
            _dictionaryChildHostRequestHeaders = null;
        }

        /// <summary>
        /// Method to add a single FeederAlertGroupItem
        /// </summary>
        /// <param name="alertGroupItem"></param>
        public void AddAlertGroupItem(FeederAlertGroupItem alertGroupItem)
        {
            // A null item throws; once the list holds 255 items, further items are dropped
            // silently with no exception.
            if (null == alertGroupItem) throw new ArgumentNullException(nameof(alertGroupItem));
            if (null == _listAlertGroupItems) _listAlertGroupItems = new List<FeederAlertGroupItem>();
            if (255 > _listAlertGroupItems.Count)
            {
                _listAlertGroupItems.Add(alertGroupItem);
            }
        }



        /// <summary>
        /// Adds a custom test data element to the test data elements
        /// </summary>
        /// <param name="item">an instance of <see cref="FeederCustomTestDataElementFlyweight"/></param>
        public void AddCustomTestDataElement(FeederCustomTestDataElementFlyweight item)
        {
            if (null == item) throw new ArgumentNullException("item");
            if (null == _listCustomTestDataElements) _listCustomTestDataElements = new List<FeederCustomTestDataElementFlyweight>();
            if (255 > _listCustomTestDataElements.Count)
            {
                // A full FeederCustomTestDataElement is stored as the result of its CloneFlyweight
                // call, while a plain flyweight is stored as given.
                if (item is FeederCustomTestDataElement f) _listCustomTestDataElements.Add(f.CloneFlyweight());
                else _listCustomTestDataElements.Add(item);
            }
        }

        /// <summary>
        /// Adds a list of custom data elements
        /// </summary>
        /// <param name="listCustomElements">list data to add</param>
        public void AddCustomTestDataElements(IList<FeederCustomTestDataElementFlyweight> listCustomElements)
        {
            // A null or empty input returns before the list is created, so
            // _listCustomTestDataElements stays null if it was null.
            int ctElements = null != listCustomElements ? listCustomElements.Count : 0;
            if (0 == ctElements) return;
            // Initial capacity is capped at 255 because no more elements are kept.
            if (null == _listCustomTestDataElements) _listCustomTestDataElements = new List<FeederCustomTestDataElementFlyweight>(Math.Min(ctElements, 255));
            for (int i = 0; i < ctElements; i++)
            {
                // The cap counts elements already present: with 250 stored and 10 offered, 5 are
                // added and the loop stops.
                if (255 > _listCustomTestDataElements.Count)
                {
                    _listCustomTestDataElements.Add(listCustomElements[i]);
                }
                else
                {
                    break; // we cannot add more elements
                }
            }
        }

        /// <summary>
        /// A null reference is ignored rather than throwing, unlike the alert group and custom
        /// element adders.
        /// </summary>
        public void AddFileReference(FeederFileReference fileReference)
        {
            if (null == fileReference) return;
            if (null == _dictionaryFileReferences) _dictionaryFileReferences = new Dictionary<string, FeederFileReference>();

            // Keyed by ReferenceName, so a later reference with the same name replaces the earlier
            // one; the Dictionary indexer throws ArgumentNullException if ReferenceName is null.
            _dictionaryFileReferences[fileReference.ReferenceName] = fileReference;

        }

        /// <summary>
        /// This method backs up the original list of request headers
        /// </summary>
        public void BackupHeaders()
        {
            // Stores what each header's Clone returns rather than the live header objects, so, as
            // long as Clone returns new objects, ApplyMacros writing RequestValue onto the live
            // headers leaves the backup's values as they were; a null header list makes the backup
            // null.
            ListRequestHeadersOriginal = ListRequestHeaders?.Select(x => (FeederAssociatedRequestHeaderFlyweight)x.Clone()).ToList();
        }

        /// <summary>
        /// This method restores the original headers to be used onto current headers (deep clone)
        /// </summary>
        public void RestoreHeaders()
        {
            // Clones again on restore, so with Clone returning new objects the backup list itself
            // is not handed out and can be restored more than once; a null backup sets the header
            // list to null.
            ListRequestHeaders = ListRequestHeadersOriginal?.Select(x => (FeederAssociatedRequestHeaderFlyweight)x.Clone()).ToList();
        }

        /// <summary>
        /// Adds a single request header
        /// </summary>
        /// <param name="reqType">The request header type</param>
        /// <param name="reqValue">Request Header value/string</param>
        public void AddRequestHeader(AvailableRequestHeaderType reqType, string reqValue)
        {
            // Adds without the 255 cap or the duplicate check that AddRequestHeaders applies.
            if (_listRequestHeaders == null) _listRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>();
            _listRequestHeaders.Add(new FeederAssociatedRequestHeaderFlyweight(reqType, reqValue));
        }

        /// <summary>
        /// Wrapper method to add request headers with the default values for clearRequestHeaders = false
        /// </summary>
        /// <param name="requestHeaders">request headers encoded as a string</param>
        public void AddRequestHeaders(string requestHeaders)
        {
            AddRequestHeaders(requestHeaders, false);
        }

        /// <summary>
        /// Wrapper method to add request headers with the default value for isBrowserMonitor = _groupNumber == 0
        /// </summary>
        /// <param name="requestHeaders">request headers encoded as a string</param>
        /// <param name="clearRequestHeaders">boolean indicating whether to clear currently available request headers or not</param>
        public void AddRequestHeaders(string requestHeaders, bool clearRequestHeaders)
        {
            // isBrowserMonitor is true only when _groupNumber is 0, which turns on per-value
            // splitting of Cookie lines.
            AddRequestHeaders(requestHeaders, clearRequestHeaders, _groupNumber == 0);
        }

        /// <summary>
        /// Adds request headers to the test
        /// </summary>
        /// <param name="requestHeaders">Request headers in the form of a string (multi-line) with request header per line</param>
        /// <param name="clearRequestHeaders">boolean indicating whether to clear request headers of the object or not</param>
        /// <param name="isBrowserMonitor">boolean indicating whether we are processing a browser monitor or not</param>
        public void AddRequestHeaders(string requestHeaders, bool clearRequestHeaders, bool isBrowserMonitor)
        {
            // Clearing happens before the null check, so passing null with clearRequestHeaders
            // true still empties the headers.
            if (clearRequestHeaders) ClearRequestHeaders();



            if (null == requestHeaders) return;

            // Lines are split on '\n' only; the Trim below removes any '\r' left from CRLF text.
            string[] arrayRequestHeaderLines = requestHeaders.Split('\n');
            string currentRequestHeaderLine;
            string currentRequestHeaderKey;
            string currentRequestTokenKey;
            string requestHeaderCommentValue;
            int lenRequestHeaderLines = arrayRequestHeaderLines.Length;
            Match theMatch;
            AvailableRequestHeaderType availableRequestHeaderType;
            // Holds the lowercased key or key:token of each accepted line for this call only, so a
            // repeated header is skipped within one call, but headers already in the list from
            // earlier calls are not checked.
            Dictionary<string, bool> dictCookiesPlusValues = new Dictionary<string, bool>();
            List<string> cookieValues = new List<string>();
            for (int i = 0; i < lenRequestHeaderLines; i++)
            {
                currentRequestHeaderLine = arrayRequestHeaderLines[i].Trim();
                currentRequestHeaderKey = null;
                currentRequestTokenKey = null;
                requestHeaderCommentValue = null;

                // let us pretty up the request header line for processing in the form of:
                //     Request.Key action Request.Value
                // where action is the separator between key (RegExRequestParser.GroupKey) and value (regexRequestParser.GroupResponse): White Space or ':'
                // and the sequence Key action is captured by the group identified by regexRequestParser.GroupRequest

                theMatch = RegexRequestKeyValueSeparatorSpace.Match(currentRequestHeaderLine);


                if (theMatch.Success)
                {
                    // Group 1 of the space-separated match is the key part and group 2 the value;
                    // the key part can still hold a colon-separated token key, which the colon
                    // regex splits out next.
                    currentRequestHeaderKey = theMatch.Groups[1].ToString().Trim();
                    requestHeaderCommentValue = theMatch.Groups[2].ToString().Trim();


                    theMatch = RegexRequestKeyValueSeparatorColon.Match(currentRequestHeaderKey);
                    if (theMatch.Success)
                    {
                        currentRequestHeaderKey = theMatch.Groups[1].ToString();
                        currentRequestTokenKey = theMatch.Groups[2].ToString();

                        // Trailing colons are stripped from the token key, e.g. 'abc::' becomes
                        // 'abc', and an all-colon token becomes empty.
                        while (0 < currentRequestTokenKey.Length && currentRequestTokenKey[currentRequestTokenKey.Length - 1].Equals(':'))
                        {
                            currentRequestTokenKey = currentRequestTokenKey.Substring(0, currentRequestTokenKey.Length - 1);

                        }


                    }

                }
                else
                {
                    // Without a space match, the line is split by the colon regex, and the colon
                    // regex is applied again to the value so that, when it matches, its group 1
                    // becomes the token key and group 2 the value.
                    theMatch = RegexRequestKeyValueSeparatorColon.Match(currentRequestHeaderLine);
                    if (theMatch.Success)
                    {
                        currentRequestHeaderKey = theMatch.Groups[1].ToString().Trim();
                        requestHeaderCommentValue = theMatch.Groups[2].ToString().Trim();

                        theMatch = RegexRequestKeyValueSeparatorColon.Match(requestHeaderCommentValue);


                        if (theMatch.Success)
                        {
                            currentRequestTokenKey = theMatch.Groups[1].ToString().Trim();
                            requestHeaderCommentValue = theMatch.Groups[2].ToString().Trim();
                        }
                    }
                }

                // if no request header key has been nailed down from the string; simply continue to the next iteration disregarding this one

                if (string.IsNullOrEmpty(currentRequestHeaderKey) || currentRequestHeaderKey[0].Equals(':')) continue;

                // A request-block line with a value but no token key moves the value into the
                // token key and empties the value: value 'x' gives token 'x' and dedup key
                // 'request-block:x', so request-block lines with different values are all kept.
                if (string.Equals(currentRequestHeaderKey.ToLowerInvariant(), "request-block") && string.IsNullOrEmpty(currentRequestTokenKey) && !string.IsNullOrEmpty(requestHeaderCommentValue))
                {
                    currentRequestTokenKey = requestHeaderCommentValue;
                    requestHeaderCommentValue = string.Empty;
                }


                // The dedup key is the lowercased key alone, or lowercased key:token when a token
                // is present, so 'Accept' and 'accept' collide while 'X:a' and 'X:b' do not.
                if (string.IsNullOrEmpty(currentRequestTokenKey))
                {
                    currentRequestHeaderLine = currentRequestHeaderKey.ToLowerInvariant(); // HashSet implementation of headers is in lower case
                }
                else
                {
                    currentRequestHeaderLine = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", currentRequestHeaderKey, currentRequestTokenKey).ToLowerInvariant(); // HashSet implementation of headers is in lower case
                }

                if (_listRequestHeaders == null) _listRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>();

                if (dictCookiesPlusValues.ContainsKey(currentRequestHeaderLine)) continue;

                // The 255 limit is checked once per line, before that line's values are added, and
                // reaching it ends the whole parse rather than just skipping this line.
                if (_listRequestHeaders.Count < 255)
                {
                    dictCookiesPlusValues.Add(currentRequestHeaderLine, true);
                    cookieValues.Clear();
                    // Cookie values are split on ';' only for browser monitors; empty parts, such
                    // as the one after a trailing ';', are dropped, so 'a=1; b=2;' yields two
                    // values and two headers.
                    if (!isBrowserMonitor || !string.Equals(currentRequestHeaderKey, HeaderKeyCookie, StringComparison.OrdinalIgnoreCase))
                    {
                        // either we are not treating browser monitors, in which case this is not the 
                        // analysis we have to perform, or, the request header key is not cookies
                        cookieValues.Add(requestHeaderCommentValue);
                    }
                    else
                    {
                        // since both cookie key and browser monitors, we need to split separated value into individual headers
                        string[] arrayCookieValues = requestHeaderCommentValue.Split(';');
                        int lenCookieValues = arrayCookieValues.Length;
                        for (int j = 0; j < lenCookieValues; j++)
                        {
                            requestHeaderCommentValue = arrayCookieValues[j].Trim();
                            if (string.IsNullOrEmpty(requestHeaderCommentValue)) continue;

                            cookieValues.Add(requestHeaderCommentValue);
                        }
                    }
                    int ctCookieValues = cookieValues.Count;
                    for (int j = 0; j < ctCookieValues; j++)
                    {
                        requestHeaderCommentValue = cookieValues[j];

                        // Known keys, looked up in lowercase, become typed headers with no custom
                        // name; unknown keys become Generic headers that keep the key text as
                        // written, and both carry the token key.
                        if (ValidRequestHeaderKeys.TryGetValue(currentRequestHeaderKey.ToLowerInvariant(), out availableRequestHeaderType))
                        {
                            _listRequestHeaders.Add(new FeederAssociatedRequestHeaderFlyweight(availableRequestHeaderType,
                                requestHeaderCommentValue, null, currentRequestTokenKey));
                        }
                        else
                        {
                            _listRequestHeaders.Add(new FeederAssociatedRequestHeaderFlyweight(AvailableRequestHeaderType.Generic,
                                requestHeaderCommentValue, currentRequestHeaderKey, currentRequestTokenKey));
                        }
                    }

                    
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Splits each Cookies header whose value has more than one non-empty ';'-separated part
        /// into one Cookies header per part, keeping all other headers and their order; the list is
        /// replaced by a new one, so references to the old list keep the unsplit headers.
        /// </summary>
        public void PrepareRequestHeadersForCookieOverrides()
        {
            // The loop indexes _listRequestHeaders up to CountRequestHeaders, so that count must
            // match the list's length.
            byte ctRequestHeaders = CountRequestHeaders;
            if (0 == ctRequestHeaders) return;

            List<String> cookieValues = new List<string>();
            string cookieCommentValue;
            string[] arrayCookieValues;
            string requestHeaderCommentValue;
            List<FeederAssociatedRequestHeaderFlyweight> newRequestHeaderList = new List<FeederAssociatedRequestHeaderFlyweight>();
            FeederAssociatedRequestHeaderFlyweight currentRequestHeader;
            int lenCookieValues;

            for (byte i = 0; i < ctRequestHeaders; i++)
            {
                currentRequestHeader = _listRequestHeaders[i];
                if (currentRequestHeader.RequestHeaderTypeId != (byte)AvailableRequestHeaderType.Cookies)
                {
                    newRequestHeaderList.Add(currentRequestHeader);
                    continue;
                }
                
                cookieValues.Clear();
                // A null value is treated as empty, giving no parts, and the header is then kept
                // unchanged.
                cookieCommentValue = currentRequestHeader.RequestValue ?? string.Empty;
                arrayCookieValues = cookieCommentValue.Split(';');
                lenCookieValues = arrayCookieValues.Length;

                for (int j = 0; j < lenCookieValues; j++)
                {
                    requestHeaderCommentValue = arrayCookieValues[j].Trim();
                    if (string.IsNullOrEmpty(requestHeaderCommentValue)) continue;

                    cookieValues.Add(requestHeaderCommentValue);
                }

                lenCookieValues = cookieValues.Count;
                // Example: 'a=1; b=2' gives two new headers, 'a=1' and 'b=2', each carrying the
                // original header's ChildHostPattern; a value with one part keeps the original
                // header object.
                if (1 < lenCookieValues)
                {
                    // we need to create multiple headers here for the same value ...
                    for (int j = 0; j < lenCookieValues; j++)
                    {
                        requestHeaderCommentValue = cookieValues[j];
                        
                        
                        newRequestHeaderList.Add(new FeederAssociatedRequestHeaderFlyweight(AvailableRequestHeaderType.Cookies, requestHeaderCommentValue, null, currentRequestHeader.ChildHostPattern));
                    }
                }
                else
                {
                    newRequestHeaderList.Add(currentRequestHeader);
                }
            }

            _listRequestHeaders = newRequestHeaderList;
        }

        /// <summary>
        /// Stores the ciphertext and the key produced by the same Encrypt call; a null password
        /// sets both to null, so the two fields stay paired.
        /// </summary>
        public void EncryptPassword(string password)
        {
            if (null != password)
            {
                _authenticationPassword = EncryptSymmetricRinjdael.Encrypt(password, out _authenticationPasswordKey);
            }
            else
            {
                _authenticationPassword = null;
                _authenticationPasswordKey = null;
            }
        }

        /// <summary>
        /// Method which applies a given macro to a set of text entries such as url, headers, etc.
        /// </summary>
        /// <param name="utcNow">the given UTC time stamp to be used to compute various tokens</param>
        /// <param name="syntheticLocationId">the id of the synthetic node</param>
        /// <param name="allowUserNamePasswordOnly">allows only the user name and password to be set if required and processes the other macros</param>
        public void ApplyMacros(DateTime utcNow, short syntheticLocationId, bool? allowUserNamePasswordOnly = false)
        {
            // Reads the private fields and writes through the public properties, replacing each
            // text with its macro-expanded form; post data also passes !IsTransactionalTest as an
            // extra argument, whose effect lies in ComposeData.
            if (null != _url) Url = SyntheticNodeMacroUtility.ComposeData(_url, utcNow, this, syntheticLocationId, allowUserNamePasswordOnly);
            if (null != _requestPostData) RequestPostData = SyntheticNodeMacroUtility.ComposeData(_requestPostData, utcNow, this, syntheticLocationId, allowUserNamePasswordOnly, !IsTransactionalTest);

            //headers
            if (null != _listRequestHeaders)
            {
                int lenHeaders = _listRequestHeaders.Count;
                for (int idxHeader = 0; idxHeader < lenHeaders; idxHeader++)
                {
                    // Header values are rewritten on the existing header objects rather than on
                    // copies, which is why BackupHeaders keeps cloned headers.
                    FeederAssociatedRequestHeaderFlyweight header = _listRequestHeaders[idxHeader];
                    header.RequestValue = SyntheticNodeMacroUtility.ComposeData(header.RequestValue, utcNow, this,
                        syntheticLocationId, allowUserNamePasswordOnly);
                }
            }

            //mini har
            if (null != _miniHarLog)
            {
                MiniHarUtility.ApplyMacros(_miniHarLog, utcNow, this, syntheticLocationId, allowUserNamePasswordOnly);
            }

            // The real-time post URL and its headers are expanded only when HasApiPostUrlRealTime
            // holds, and with isRealTimeInstantTest set to true.
            if (HasApiPostUrlRealTime)
            {
                ApiPostUrlRealTime = SyntheticNodeMacroUtility.ComposeData(_apiPostUrlRealTime, utcNow, this, syntheticLocationId,
                    allowUserNamePasswordOnly, isRealTimeInstantTest: true);

                // A null real-time header list counts as zero headers, so the loop is skipped.
                int lenRealTimeAlertingHeaders = null != _listApiRealTimeSummaryRequestHeaders ? _listApiRealTimeSummaryRequestHeaders.Count : 0;
                if (lenRealTimeAlertingHeaders > 0)
                {
                    for (int idxHeader = 0; idxHeader < lenRealTimeAlertingHeaders; idxHeader++)
                    {
                        FeederAssociatedRequestHeaderFlyweight header = _listApiRealTimeSummaryRequestHeaders[idxHeader];
                        header.RequestValue = SyntheticNodeMacroUtility.ComposeData(header.RequestValue, utcNow, this,
                            syntheticLocationId, allowUserNamePasswordOnly, isRealTimeInstantTest: true);
                    }
                }
            }
        }

        /// <summary>
        /// Method which applies a given authentication keys
        /// </summary>
        public void ApplyAuthentication()
        {
            // Returns when there are no stored username/password entries, or when a password key
            // is already set together with a password or a user name; otherwise the first
            // enumerated dictionary entry supplies key, password and user name.
            if (CountAuthenticationUsernamePasswords == 0 || (null != _authenticationPasswordKey && (null != _authenticationPassword || !string.IsNullOrEmpty(_authenticationUserName))))
            {
                return;
            }

            FeederAuthentication auth = _dictionaryAuthenticationUsernamePasswords.First().Value;
            _authenticationPasswordKey = auth.AuthenticationKey;
            _authenticationPassword = auth.AuthenticationPassword;
            AuthenticationUserName = auth.AuthenticationUsernameInternal;
        }

        /// <summary>
        /// Adjust Test Bit Flags based on client and product features
        /// </summary>
        /// <param name="client">The instantiated client</param>
        /// <param name="productId">the product id</param>
        public void AdjustTestBitFlagsViaClientAndProductFeatures(FeederClient client, int? productId)
        {
            // The overload computes a new flag value from the current one, and that value replaces
            // _testBitFlags.
            _testBitFlags = AdjustTestBitFlagsViaClientAndProductFeatures(client, productId, _testBitFlags);
        }

        /// <summary>
        /// Adjusts authentication token
        /// </summary>
        public void AdjustAuthentications()
        {
            // Rebuilds each dictionary keyed by AuthenticationAlias when any key differs from its
            // value's alias; ToDictionary throws ArgumentException if two values share an alias
            // and ArgumentNullException if an alias is null.
            if (CountAuthenticationUsernamePasswords > 0)
            {
                if (_dictionaryAuthenticationUsernamePasswords.Any(kv => kv.Key != kv.Value.AuthenticationAlias))
                    _dictionaryAuthenticationUsernamePasswords =
                        _dictionaryAuthenticationUsernamePasswords.Values.ToDictionary(v => v.AuthenticationAlias);
            }

            if (CountAuthenticationTokens > 0)
            {
                if (_dictionaryAuthenticationTokens.Any(kv => kv.Key != kv.Value.AuthenticationAlias))
                    _dictionaryAuthenticationTokens =
                        _dictionaryAuthenticationTokens.Values.ToDictionary(v => v.AuthenticationAlias);
            }
        }

        /// <summary>
        /// Adjusts play back time
        /// </summary>
        public void AdjustPlaybackTime()
        {
            // Only instantaneous tests with a zero playback time get the default; other tests and
            // non-zero values are left alone.
            if (IsInstantaneousTest && 0 == PlaybackTime) PlaybackTime = DefaultPlaybackTimeSec;
        }

        /// <summary>
        /// Method to adjust test bit flags via a given synthetic node
        /// </summary>
        /// <param name="location">the synthetic location</param>
        public void AdjustTestBitFlagsViaNode(FeederSyntheticLocation location)
        {
            // A null location leaves every flag unchanged; otherwise LocalSnapshot is set to
            // whether the node uses a local DNS setting and IsLocalSnapshotApplicable returns
            // true.
            if (null == location) return;
            // based on the synthetic network type of the synthetic node
            SetTestFlag(AvailableTestFlag.LocalSnapshot, location.IsLocalDnsSetting && IsLocalSnapshotApplicable());

            // Ignoring the node proxy setting is kept only for SyntheticClientNode and Agent
            // locations; for any other object type it is switched off.
            if (DoIgnoreNodeProxySetting)
            {
                if (location.ObjectType != AvailableObjectType.SyntheticClientNode && location.ObjectType != AvailableObjectType.Agent) DoIgnoreNodeProxySetting = false;
            }

            // The node's network type decides the rest: cloud nodes may run heartbeat tests, while
            // last-mile ISP, client local agent and corporate nodes may run continuous tests.
            var avType = (AvailableSyntheticNetworkType) location.SyntheticNetworkTypeId;
            bool isCloudType = avType == AvailableSyntheticNetworkType.MivoriaCloud;

            bool isLastMileOrAgentType = avType == AvailableSyntheticNetworkType.LastMileISP ||
                                         avType == AvailableSyntheticNetworkType.ClientLocalAgent ||
                                         avType == AvailableSyntheticNetworkType.Corporate;
            // adjust continuous test flag and ping hop threshold and pings per hop based on node type
            bool isContinuousTest = isLastMileOrAgentType && FeederTestFlyweight.IsContinuousTest(HasTestFlag(AvailableTestFlag.FastWebTestJsonSend),
                                        ContinuousFrequencyMSec, _monitorTypeBitFlags);
            // Heartbeat also needs the node's IsAllowedHeartbeat; both checks read
            // FastWebTestJsonSend before it may be cleared below.
            bool isHeartbeatTest = isCloudType && location.IsAllowedHeartbeat &&
                                   FeederTestFlyweight.IsHeartbeatTest(HasTestFlag(AvailableTestFlag.FastWebTestJsonSend),
                                       ContinuousFrequencyMSec, _monitorTypeBitFlags);

            // When the test qualifies as neither, the FastWebTestJsonSend flag is cleared and
            // ContinuousFrequencyMSec set to 0; for example, a test on a cloud node that is not
            // allowed heartbeats loses both.
            if(!isContinuousTest && !isHeartbeatTest)
            {
                SetTestFlag(AvailableTestFlag.FastWebTestJsonSend, false);
                ContinuousFrequencyMSec = 0;
            }
            // Ping hop settings are zeroed for nodes of any network type other than cloud,
            // last-mile ISP, client local agent or corporate.
            if (!isCloudType && !isLastMileOrAgentType)
            {
                _pingsPerHop = 0;
                _thresholdForContinuousFailingHops = 0;
            }
        }
    }
}
