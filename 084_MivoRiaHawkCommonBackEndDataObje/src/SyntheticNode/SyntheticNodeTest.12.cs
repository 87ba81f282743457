using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Web;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Diagnostics;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Monitor;
using MivoRia.Hawk.Common.BackEndDataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public partial class SyntheticNodeTest : BaseVersionedData, ICloneable, IComparable<SyntheticNodeTest>, IDataValidator, IEquatable<SyntheticNodeTest>, IInstantTestDefinition, IJsonReaderWriter, IJsonRequestReader, IJsonReaderWriterByteDictionary, IKey, IRandomize
    {
        /// <summary>
        /// duplicated in the feeder when loading
        /// </summary>
        /// <returns></returns>
        public string GetRequestHeadersString()
        {
            string matchingHostSegments = null;
            return GetRequestHeadersString(false, null, null, false, ref matchingHostSegments);
        }

        /// <summary>
        /// overrides the user agent request header string, returns default user agent request header if one
        ///     was not defined for this test. includes the 'Connection: close' request header if
        ///     specified. automatically converts macros in the request header with values that
        ///     may change such as random numbers, dates, etc.
        /// </summary>
        /// <param name="useConnectionClose"></param>
        /// <returns></returns>
        public string GetRequestHeadersString(bool useConnectionClose)
        {
            string matchingHostSegments = null;
            return GetRequestHeadersString(useConnectionClose, null, null, false, ref matchingHostSegments);
        }

        /// <summary>
        /// overrides the user agent request header string, returns default user agent request header if one
        ///     was not defined for this test. includes the 'Connection: close' request header if
        ///     specified. automatically converts macros in the request header with values that
        ///     may change such as random numbers, dates, etc.
        /// </summary>
        /// <param name="useConnectionClose"></param>
        /// <param name="childUrl"></param>
        /// <returns></returns>
        public string GetRequestHeadersString(bool useConnectionClose, string childUrl)
        {
            string matchingHostSegments = null;
            return GetRequestHeadersString(useConnectionClose, childUrl, null, false, ref matchingHostSegments);
        }

        /// <summary>
        /// overrides the user agent request header string, returns default user agent request header if one
        ///     was not defined for this test. automatically converts macros in the request header with values that
        ///     may change such as random numbers, dates, etc.
        /// </summary>
        /// <param name="childUrl"></param>
        /// <param name="matchingHostSegments"></param>
        /// <returns></returns>
        public string GetRequestHeadersString(string childUrl, ref string matchingHostSegments)
        {
            return GetRequestHeadersString(false, childUrl, null, false, ref matchingHostSegments);
        }

        /// <summary>
        /// overrides the user agent request header string, returns default user agent request header if one
        ///     was not defined for this test. includes the 'Connection: close' request header if
        ///     specified. automatically converts macros in the request header with values that
        ///     may change such as random numbers, dates, etc.
        /// </summary>
        /// <param name="useConnectionClose"></param>
        /// <param name="childUrl"></param>
        /// <param name="specificRequestHeaderType"></param>
        /// <param name="isSpecificRequestNegated"></param>
        /// <returns></returns>
        public string GetRequestHeadersString(bool useConnectionClose, string childUrl, AvailableRequestHeaderType? specificRequestHeaderType, bool isSpecificRequestNegated)
        {
            string matchingHostSegments = null;
            return GetRequestHeadersString(useConnectionClose, childUrl, specificRequestHeaderType, isSpecificRequestNegated, ref matchingHostSegments);
        }

        /// <summary>
        /// overrides the user agent request header string, returns default user agent request header if one
        ///     was not defined for this test. includes the 'Connection: close' request header if
        ///     specified. automatically converts macros in the request header with values that
        ///     may change such as random numbers, dates, etc.
        /// </summary>
        /// <param name="useConnectionClose"></param>
        /// <param name="childUrl"></param>
        /// <param name="specificRequestHeaderType"></param>
        /// <param name="isSpecificRequestHeaderTypeNegated"></param>
        /// <returns></returns>
        /// <remarks>build code path specific to HawkMonitorNet</remarks>
        public string GetRequestHeadersString(bool useConnectionClose, string childUrl, AvailableRequestHeaderType? specificRequestHeaderType, bool isSpecificRequestHeaderTypeNegated, ref string matchingHostSegments)
        {
            // Picks the header group for the root page (childUrl null) or for the first child host
            // pattern that matches childUrl, then renders its headers into one string. Returns
            // null when nothing applies and no Connection: close is asked for.
            var regexRequestHeaders = null as RegexRequestHeaders;
            var listRequestHeaders = null as IList<FeederAssociatedRequestHeaderFlyweight>;
            var isRootHost = childUrl == null;
            if (isRootHost)
            {
                // specific for the root host
                lock (_lockRequestHeaders)
                {
                    if (_dictionaryChildHostRequestHeaders == null) // build dictionary on demand
                        PopulateChildHostPatternRequestHeaders();
                    // The root's own headers are stored under the empty-string key, since headers with
                    // no child host pattern are grouped there.
                    if (_dictionaryChildHostRequestHeaders.TryGetValue(string.Empty, out regexRequestHeaders) && regexRequestHeaders != null)
                    {
                        listRequestHeaders = regexRequestHeaders.ListRequestHeaders;
                    }
                }
            }
            else
            {
                // No child host patterns were loaded, so a child request gets no extra headers at
                // all, not even Connection: close.
                if (_listChildHostPatternRequestHeaders == null)
                {
                    return null;
                }

                // attempt to filter for host specific request headers first
                var childHost = UrlUtility.GetHostFromUrl(childUrl);
                var countRegexRequestHeaders = _listChildHostPatternRequestHeaders.Count;
                lock (_lockRequestHeaders)
                {
                    // When any pattern carries a path, two URLs on the same host can match
                    // different groups, so the host cache cannot be used and every call rescans
                    // the list in order.
                    if (_hasChildHostPatternsWithPaths || !_dictionaryChildHostRequestHeaders.TryGetValue(childHost, out regexRequestHeaders))
                    {
                        RegexRequestHeaders item;
                        // The first match in list order wins, so list order decides which pattern
                        // applies when several overlap.
                        for (var i = 0; i < countRegexRequestHeaders; i++)
                        {
                            item = _listChildHostPatternRequestHeaders[i];
                            if (item != null && item.IsMatch(childUrl, ref matchingHostSegments))
                            {
                                regexRequestHeaders = item;
                                break;
                            }
                        }
                        // The host is cached even when nothing matched (a null value), so later
                        // calls for that host skip the scan and return no headers. This only holds
                        // while no pattern has a path.
                        if (!_hasChildHostPatternsWithPaths)
                            _dictionaryChildHostRequestHeaders.Add(childHost, regexRequestHeaders);
                    }
                    else
                    {
                        // On a cache hit the matched segment is taken to be the whole host,
                        // because IsMatch is not run again.
                        matchingHostSegments = childHost;
                    }
                }
                if (regexRequestHeaders != null)
                    listRequestHeaders = regexRequestHeaders.ListRequestHeaders;
            }

            // The count is cast to byte, so it wraps modulo 256; for example 300 headers would
            // give 44. The loops below are byte-indexed on the same basis.
            var countRequestHeaders = (byte)((listRequestHeaders != null) ? listRequestHeaders.Count : 0);
            // Stops early so that a bare Connection: close, or null, is returned with no builder
            // allocated.
            if (countRequestHeaders == 0 && _insightRequestHeader == null && !specificRequestHeaderType.HasValue)
                return useConnectionClose ? RequestHeaderConnectionClose : null;

            FeederAssociatedRequestHeaderFlyweight item2;
            var builder = new StringBuilder();
            var headerString = null as string;
            if (0 < countRequestHeaders)
            {
                lock (_lockRequestHeaders)
                {
                    for (byte i = 0; i < countRequestHeaders; i++)
                    {
                        item2 = listRequestHeaders[i];
                        // do not add if it's the specific request header
                        if (specificRequestHeaderType.HasValue &&
                            ((isSpecificRequestHeaderTypeNegated.Equals((byte)specificRequestHeaderType.Value == item2.RequestHeaderTypeId)) ||
                            ((item2.RequestHeaderTypeId == (byte)AvailableRequestHeaderType.HostHeader_Custom && specificRequestHeaderType.Value == AvailableRequestHeaderType.UserAgent) & isSpecificRequestHeaderTypeNegated)))
                        {
                            continue;
                        }

                        // Root headers and headers with no sequential list are rendered once as
                        // they are. Child headers with sequential lists are composed through the
                        // macro utility for each childUrl.
                        if (isRootHost || item2.CountSequentialListDictionary == 0)
                        {
                            headerString = item2.GetHeaderString();
                        }
                        else
                        {
                            headerString = SyntheticNodeMacroUtility.ComposeData(item2.RequestValue, DateTime.MinValue, this, 0 /*encodeType*/, item2.SequentialListDictionary, false, childUrl);
                            if (headerString != null)
                                headerString = item2.GetHeaderString(headerString);
                        }
                        // Any Connection header from the test is dropped, so that Connection:
                        // close is controlled only by useConnectionClose.
                        if (headerString != null && -1 == headerString.IndexOf("Connection:", StringComparison.OrdinalIgnoreCase))
                        {
                            builder.Append(headerString);
                        }
                    }
                }
            }
            // add the insight request header if it exists (via plus domains) and if 'useragent' specific request header type does not 
            // specific requests should not be affected by any synthetic insight settings, so as not to skew their results
            if (_insightRequestHeader != null && (!specificRequestHeaderType.HasValue || (specificRequestHeaderType.Value == AvailableRequestHeaderType.UserAgent & isSpecificRequestHeaderTypeNegated)))
            {
                builder.Append(_insightRequestHeader);
            }
            // or append a test emulated user agent plus version if it exists (by design, takes priority over default emulated User-Agent based on a device type)
            else if (builder.Length == 0 && specificRequestHeaderType.HasValue && specificRequestHeaderType.Value == AvailableRequestHeaderType.UserAgent && !isSpecificRequestHeaderTypeNegated)
            {
                // see if a user agent computed string (custom plus version) already exists, if not then use the user agent base type with no version appended string
                if (!string.IsNullOrEmpty(this._emulatedPlusUserAgentString))
                    builder.Append(this._emulatedPlusUserAgentString);
                else
                    builder.Append(GetUserAgentString(this._emulatedPlusUserAgentType));
            }
            if (useConnectionClose)
                builder.Append(RequestHeaderConnectionClose);
            return builder.ToString();
        }

        /// <summary>
        /// used for JSON API and monitor
        /// </summary>
        /// <param name="host"></param>
        /// <param name="url"></param>
        /// <param name="didHostChange"></param>
        /// <returns></returns>
        public string GetRequestHeadersStringAndUrl(ref string host, ref string url, out bool didHostChange)
        {
            // Always treated as step 1.
            return GetRequestHeadersStringAndUrl(1 /*stepNumber*/, ref host, ref url, out didHostChange);
        }

        /// <summary>
        /// used for the root record when loading the feeder effectively a variation of 'GetRequestHeadersStringAndUrl', to account for fullbrowser vs http user agent requests
        /// </summary>
        /// <param name="url"></param>
        /// <param name="isFullBrowser"></param>
        /// <returns></returns>
        public string GetRequestHeadersStringAndUrlForRoot(ref string url, bool isFullBrowser)
        {
            var didHostChange = false;
            var result = GetRequestHeadersStringAndUrlForRoot(ref url, isFullBrowser, out didHostChange);
            return result;
        }

        /// <summary>
        /// For a full browser only the custom Host header is requested, so that the browser keeps
        /// its own User-Agent. The host may then be rewritten from that header, and url is rebuilt
        /// to match.
        /// </summary>
        public string GetRequestHeadersStringAndUrlForRoot(ref string url, bool isFullBrowser, out bool didHostChange)
        {
            var headings = default(string);
            // This is a separate host string, because ValidateHostRequestHeader may change it and
            // it is also used as a macro value.
            var host = UrlUtility.GetHostFromUrl(url); // cannot zero-alloc to not affect the 'url' here as the host needs to double as a macro string
            var requestHeaderType = default(Hawk.Common.Interfaces.DataObjects.AvailableRequestHeaderType?);
            if (isFullBrowser)
                requestHeaderType = Interfaces.DataObjects.AvailableRequestHeaderType.HostHeader_Custom;
            var requestHeadersString = GetRequestHeadersString(false, null, requestHeaderType, false);
            var portOverrideNotSet = false;
            // A null host (the url could not be parsed) skips validation and reports no host
            // change.
            didHostChange = (host != null) ? ValidateHostRequestHeader(ref requestHeadersString, ref host, url, out portOverrideNotSet) : false;
            if (didHostChange)
                FinalizeHostUrl(ref host, ref url, headings, portOverrideNotSet);

            return requestHeadersString;
        }

        /// <summary>
        /// Defaults to the url-encoded form of the post data. The raw post data is used only when a
        /// Content-Type header exists and does not start with application/x-www-form-urlencoded.
        /// </summary>
        public string GetRequestPostDataViaHeaders(string headers)
        {
            var requestPostData = default(string);
            if (!string.IsNullOrEmpty(this._requestPostData))
            {
                // Fix for BITHAWK-34296 - Synthetic (HTTP) Monitor not logging request value if http request header "Content-Type: application/x-www-form-urlencoded" 
                requestPostData = RequestPostDataUrlEncoded;
                var contentTypeHeader = HttpHeaderUtility.GetHeader("Content-Type:", headers);
                if (!string.IsNullOrEmpty(contentTypeHeader))
                {
                    // 13 is the length of "Content-Type:", so only the media type value is kept.
                    contentTypeHeader = contentTypeHeader.Substring(13).Trim();
                    // Encode the Request-post data except for "Content-Type: application/x-www-form-urlencoded".
                    // Affects HTTP JSON and Hawk.Mon based feeder
                    if (contentTypeHeader.IndexOf("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase) != 0)
                        requestPostData = this._requestPostData;
                }
            }
            return requestPostData;
        }

        public byte[] GetRequestPostDataBytes(string requestPostData = null, ILogger log = null, bool throwException = true)
        {
            // Both null and empty input fall back to the test's stored post data, so an empty
            // string cannot be sent explicitly through this overload.
            if (string.IsNullOrEmpty(requestPostData))
                requestPostData = this._requestPostData;
            return GetRequestPostDataBytes(this._requestPostDataFormatType, requestPostData, log, throwException);
        }

        /// <summary>
        /// get the most appropriate child host regex request header element behind the scenes which should help deal with running
        /// a request block test for ex. where it's important to get the target url match (of which child host pattern override)
        /// via 'IsRequestBlocked', 'IsRequestDelayed', or regular test run routines that use this method
        /// here 'matchingHostSegments' provides the user with the extra match information in case the caller requires it,
        /// especially if matching via 'IsMatch' was used vs 'IsHostMatch'
        /// </summary>
        /// <param name="childUrl"></param>
        /// <param name="matchingHostSegments"></param>
        /// <returns></returns>
        /// <remarks>suitable for the three use cases: host/host+path/host+path+regex, not used by the root</remarks>
        private RegexRequestHeaders GetRegexRequestHeaders(string childUrl, ref string matchingHostSegments)
        {
            // This differs from the header lookup in one way: request-block patterns also force a
            // full scan, so a block rule that is narrower than the host is never hidden behind a
            // cached host entry.
            var regexRequestHeaders = null as RegexRequestHeaders;
            var isRootHost = childUrl == null;
            if (isRootHost)
            {
                // Unlike GetRequestHeadersString, this does not build the dictionary on demand, so
                // PopulateChildHostPatternRequestHeaders must already have run.
                _dictionaryChildHostRequestHeaders.TryGetValue(string.Empty, out regexRequestHeaders);
            }
            else if (_listChildHostPatternRequestHeaders != null)
            {
                // attempt to filter for host specific request headers first (the dictionary eventually ends up being identical to the list, but is quicker to search)
                var childHost = UrlUtility.GetHostFromUrl(childUrl);
                var countRegexRequestHeaders = _listChildHostPatternRequestHeaders.Count;
                lock (_lockRequestHeaders)
                {
                    RegexRequestHeaders item2;
                    var hasComplexPatterns = _hasChildHostPatternsWithPaths || _hasRequestsWithBlock; // reuse the same variable
                    if (hasComplexPatterns || !_dictionaryChildHostRequestHeaders.TryGetValue(childHost, out regexRequestHeaders))
                    {
                        for (var i = 0; i < countRegexRequestHeaders; i++)
                        {
                            item2 = _listChildHostPatternRequestHeaders[i];
                            if (item2 != null && item2.IsMatch(childUrl, ref matchingHostSegments))
                            {
                                regexRequestHeaders = item2;
                                break;
                            }
                        }
                        if (!hasComplexPatterns)
                            _dictionaryChildHostRequestHeaders.Add(childHost, regexRequestHeaders);
                    }
                }
            }
            return regexRequestHeaders;
        }

        public bool IsRequestBlocked(string childUrl)
        {
            // A cheap exit using the flag that Populate sets, so the pattern lookup runs only when
            // some group blocks requests.
            if (!_hasRequestsWithBlock)
                return false;
            var matchingHostSegments = default(string);
            var requestBlockRegexRequestHeaders = GetRegexRequestHeaders(childUrl, ref matchingHostSegments);
            return (requestBlockRegexRequestHeaders != null) ? requestBlockRegexRequestHeaders.HasRequestBlock : false;
        }

        /// <summary>
        /// delayMSec is written whenever a group matches, even if the delay is 0. The method
        /// returns true only for a positive delay.
        /// </summary>
        public bool IsRequestDelayed(string childUrl, ref int delayMSec)
        {
            if (!_hasRequestsWithDelay)
                return false;
            var returnVal = false;
            var matchingHostSegments = null as string;
            var delayRegexRequestHeaders = GetRegexRequestHeaders(childUrl, ref matchingHostSegments);
            if (delayRegexRequestHeaders != null)
            {
                delayMSec = delayRegexRequestHeaders.RequestDelayMSec;
                returnVal = 0 < delayMSec;
            }
            return returnVal;
        }

        /// <summary>
        /// checks for the existence of a particular request header type, replaces method named 'HasUserDefinedRequestHeader'
        /// child host pattern can be null, 'matchAny == true' takes priority
        /// </summary>
        public bool HasRequestHeader(AvailableRequestHeaderType requestHeaderType)
        {
            return HasRequestHeader(requestHeaderType, null, null, false);
        }

        public bool HasRequestHeader(AvailableRequestHeaderType requestHeaderType, string customHeaderKey)
        {
            return HasRequestHeader(requestHeaderType, customHeaderKey, null, false);
        }

        public bool HasRequestHeader(AvailableRequestHeaderType requestHeaderType, string childHost, bool matchAny)
        {
            return HasRequestHeader(requestHeaderType, null, childHost, matchAny);
        }

        public bool HasRequestHeader(AvailableRequestHeaderType requestHeaderType, string customHeaderKey, string childHost, bool matchAny)
        {
            // Custom headers also have to match by header name. Without matchAny, the child host
            // pattern must match too, where a null pattern and a null host both count as empty.
            var found = false;
            var countRequestHeaders = CountRequestHeaders;
            for (byte i = 0; i < countRequestHeaders; i++)
            {
                var item = this._listRequestHeaders[i];
                if (item.RequestHeaderTypeId == (byte)requestHeaderType &&
                    (matchAny || string.Equals(item.ChildHostPattern ?? string.Empty, childHost ?? string.Empty, StringComparison.OrdinalIgnoreCase)) &&
                    ((item.RequestHeaderTypeId != (byte)AvailableRequestHeaderType.Custom) || string.Equals(item.HeaderName, customHeaderKey, StringComparison.OrdinalIgnoreCase)))
                {
                    found = true;
                    break;
                }
            }
            return found;
        }

        public IList<FeederAssociatedRequestHeaderFlyweight> GetRequestHeaders(AvailableRequestHeaderType requestHeaderType)
        {
            // Only headers without a child host pattern are returned. Returns null rather than an
            // empty list when none are found.
            var returnVal = new List<FeederAssociatedRequestHeaderFlyweight>();
            var countRequestHeaders = CountRequestHeaders;
            for (byte i = 0; i < countRequestHeaders; i++)
            {
                var item = this._listRequestHeaders[i];
                if (item.RequestHeaderTypeId == (byte)requestHeaderType && string.IsNullOrEmpty(item.ChildHostPattern))
                {
                    returnVal.Add(item);
                }
            }
            return 0 < returnVal.Count ? returnVal : null;
        }

        /// <summary>
        /// returns true if the test has request blocks detected, either via request block header or via transactional steps
        /// </summary>
        public bool IsRequestBlockDetected()
        {
            var returnVal = false;
            var countRequestHeaders = CountRequestHeaders;
            for (var i = 0; i < countRequestHeaders; i++)
            {
                returnVal = this._listRequestHeaders[i].RequestHeaderTypeId == (byte)AvailableRequestHeaderType.RequestBlockHost;
                if (returnVal)
                {
                    break;
                }
            }
            // Transactional tests can also declare blocks inside their post data script, so that
            // text is scanned when no block header is found.
            if (!returnVal && IsTransactionalTestWithRequestPostData)
            {
                var match = RegexSetHeaderRequestBlock.Match(this._requestPostData);
                returnVal = match.Success;
            }
            return returnVal;
        }

        /// <summary>
        /// called by the feeder or web-server when loading the test
        /// needs to be called when the test is loading to the caller begins to invoke 'GetRequestHeadersString', it is undefined behavior to either
        /// add or remove request headers once the dictionary is populated!
        /// </summary>
        public void PopulateChildHostPatternRequestHeaders()
        {
            // Runs once. A non-null dictionary means it already ran, so headers added later are
            // ignored.
            if (this._dictionaryChildHostRequestHeaders != null) // build dictionary on demand, and once per protostream
                return;
            this._dictionaryChildHostRequestHeaders = new Dictionary<string, RegexRequestHeaders>();
            this._listDnsPreparedRegexOverrides = null;
            this._dnsResolverOverride = null;
            this._hasChildHostPatternsWithPaths = false; // slight overhead (to optimize some day if possible w/o losing regex performance)
            this._hasRequestsWithBlock = false; // slight overhead (to optimize some day if possible w/o losing regex performance)
            this._hasRequestsWithDelay = false; // slight overhead (to optimize some day if possible w/o losing regex performance)
            // The cached flags and overrides are reset before the early return below, so a test
            // with no headers still ends up with an empty, consistent state.
            this._insightRequestHeader = GetInsightRequestHeader();
            this._listChildHostPatternRequestHeaders = null;
            var countRequestHeaders = CountRequestHeaders;
            if (countRequestHeaders == 0)
                return;
            // Sorting fixes the order of the lists built below, and so which pattern wins the
            // first-match scan.
            this._listRequestHeaders.Sort(); // turns out technically it is possible to skip this step and not sort and things still work
            var dictionaryChildHostPatternRequestHeaders = new Dictionary<string, RegexRequestHeaders>();
            var listRegexRequestHeaders = new List<RegexRequestHeaders>(); // for more optimal operations especially with regex header initialization
            var item = null as FeederAssociatedRequestHeaderFlyweight;
            var listRequestHeaders = null as IList<FeederAssociatedRequestHeaderFlyweight>;
            var childHostPattern = null as string;
            RegexRequestHeaders regexRequestHeaders;
            bool isEmptyHostPattern;
            for (byte i = 0; i < countRequestHeaders; i++)
            {
                item = this._listRequestHeaders[i];
                childHostPattern = item.ChildHostPattern ?? string.Empty;
                isEmptyHostPattern = string.IsNullOrEmpty(childHostPattern);
                // DNS host overrides are not sent as headers. They are only recorded, as a literal
                // map and as a compiled regex list, and need both a pattern and a value.
                if (item.RequestHeaderTypeId == (byte)AvailableRequestHeaderType.HostOverrideForDns)
                {
                    if (!string.IsNullOrEmpty(childHostPattern) && !string.IsNullOrEmpty(item.RequestValue))
                    {
                        if (this._dictionaryDnsOverrides == null)
                            this._dictionaryDnsOverrides = new Dictionary<string, string>();
                        // A repeated pattern overwrites the dictionary entry, but both regexes are
                        // still added to the list.
                        this._dictionaryDnsOverrides[childHostPattern] = item.RequestValue;
                        var regex = StringUtility.OptimizeRegularExpression(childHostPattern, RegexOptions.None, false); // already invariant culture
                        if (regex != null)
                        {
                            if (this._listDnsPreparedRegexOverrides == null)
                                this._listDnsPreparedRegexOverrides = new List<KeyValuePair<Regex, string>>();
                            this._listDnsPreparedRegexOverrides.Add(new KeyValuePair<Regex, string>(regex, item.RequestValue));
                        }
                    }
                    continue;
                }
                if (item.RequestHeaderTypeId == (byte)AvailableRequestHeaderType.ResolverOverrideForDns)
                {
                    // A resolver override is used only without a child pattern. An IPv6 address
                    // (16 bytes) is discarded when IPv6 is disabled. An entry with a pattern falls
                    // through and is treated as an ordinary header.
                    if (isEmptyHostPattern && !string.IsNullOrEmpty(item.RequestValue))
                    {
                        if (IPAddress.TryParse(item.RequestValue, out this._dnsResolverOverride))
                        {
                            if (this._dnsResolverOverride.GetAddressBytes().Length == 16 && !MonitorNetworkData.IsIPv6Enabled)
                            {
                                this._dnsResolverOverride = null;
                            }
                        }
                        continue;
                    }
                }
                // Headers with no pattern go to the root group under the empty key, which
                // GetRequestHeadersString reads for the root.
                if (isEmptyHostPattern)
                {
                    if (!this._dictionaryChildHostRequestHeaders.TryGetValue(childHostPattern, out regexRequestHeaders))
                    {
                        listRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>();
                        regexRequestHeaders = new RegexRequestHeaders(null, listRequestHeaders);
                        this._dictionaryChildHostRequestHeaders.Add(childHostPattern, regexRequestHeaders);
                        listRegexRequestHeaders.Add(regexRequestHeaders);
                    }
                    else
                    {
                        listRequestHeaders = regexRequestHeaders.ListRequestHeaders;
                    }
                    listRequestHeaders.Add(item);
                    continue;
                }
                try
                {
                    if (!dictionaryChildHostPatternRequestHeaders.TryGetValue(childHostPattern, out regexRequestHeaders))
                    {
                        listRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>();
                        regexRequestHeaders = new RegexRequestHeaders(childHostPattern, listRequestHeaders);
                        // A pattern that yields no regex is stored as null in both the dictionary
                        // and the list, so later headers for that pattern hit a null group and are
                        // dropped in the catch below.
                        if (regexRequestHeaders.HasRegex)
                        {
                            listRegexRequestHeaders.Add(regexRequestHeaders);
                            if (!regexRequestHeaders.IsHostPatternOnly) // has a path regex
                                this._hasChildHostPatternsWithPaths = true;
                        }
                        else
                        {
                            regexRequestHeaders = null;
                        }
                        dictionaryChildHostPatternRequestHeaders.Add(childHostPattern, regexRequestHeaders);
                        if (this._listChildHostPatternRequestHeaders == null)
                            this._listChildHostPatternRequestHeaders = new List<RegexRequestHeaders>();
                        this._listChildHostPatternRequestHeaders.Add(regexRequestHeaders);
                    }
                    else
                    {
                        listRequestHeaders = regexRequestHeaders.ListRequestHeaders;
                    }
                    // populate our sequential loop flyweight provider BEFORE we add to valid list (so we do nothing if failure)
                    item.InitializeSequentialListDictionary();
                    listRequestHeaders.Add(item);
                }
                catch (Exception)
                {
                }
            }
            var countRegexRequestHeaders = listRegexRequestHeaders.Count;
            for (var i = 0; i < countRegexRequestHeaders; i++)
            {
                regexRequestHeaders = listRegexRequestHeaders[i];
                // Groups are prepared only after all their headers are added, because block and
                // delay are read from the prepared group.
                regexRequestHeaders.Prepare();
                if (!_hasRequestsWithBlock && regexRequestHeaders.HasRequestBlock)
                    _hasRequestsWithBlock = true;
                if (!_hasRequestsWithDelay && 0 < regexRequestHeaders.RequestDelayMSec)
                    _hasRequestsWithDelay = true;
            }
        }

        /// <summary>
        /// useful output routine, override if a new field needs to be added
        /// </summary>
        /// <returns></returns>
        public string GetCommonInfo(byte? monitorTypeIdOverride = null)
        {
            var _sb = new StringBuilder();
            _sb.AppendFormat(CultureInfo.InvariantCulture, "id={0}, {1}, ", TestKey, ((AvailableMonitorType)(monitorTypeIdOverride ?? MonitorTypeId)).GetMonitorTypeAcronym());
            var _synthTestProfileReportWindow = ReportWindowTime;
            if (!_synthTestProfileReportWindow.Equals(DateTime.MinValue))
            {
                // Shown only when a report window is set; MinValue means it is not set.
                _sb.AppendFormat(CultureInfo.InvariantCulture, "rpt-window={0}, ", _synthTestProfileReportWindow.GetString(DateTimeUtility.Format.CompareDateTimePrintableXX));
            }
            if (this.IsManualTest)
                _sb.Append("manual, ");
            if (IsHtmlContentTest)
                _sb.Append("html, ");
            else if (IsTransactionalTest)
                _sb.Append("transaction, ");
            _sb.AppendFormat(CultureInfo.InvariantCulture, "g={0}", _groupNumber);
            if (_emulatedPlusUserAgentType != AvailableEmulatedPlusUserAgentType.None)
                _sb.AppendFormat(CultureInfo.InvariantCulture, ", ua={0}", _emulatedPlusUserAgentType);
            return _sb.ToString();
        }

        public string GetDetails()
        {
            var sb = new StringBuilder();
            byte index, count;
            count = this.CountAlertGroupItems;
            for (index = 0; index < count; index++)
            {
                // Each section header is written before its first item only, and a blank-line
                // separator is added only when earlier output exists.
                if (0 < index)
                    sb.Append("\r\n");
                else
                    sb.Append("<< ALERT-GROUP-ITEMS >>\r\n");
                sb.Append(this._listAlertGroupItems[index].ToString());
            }
            count = this.CountApiRealTimeSummaryAlertGroupItems;
            for (index = 0; index < count; index++)
            {
                if (0 < index)
                    sb.Append("\r\n");
                else
                    sb.Append("<< API-SUMMARY-ALERT-GROUP-ITEMS >>\r\n");
                sb.Append(this._listApiRealTimeSummaryAlertGroupItems[index].ToString());
            }
            count = this.CountRequestHeaders;
            for (index = 0; index < count; index++)
            {
                if (0 < index)
                    sb.Append("\r\n");
                else
                {
                    if (0 < sb.Length)
                        sb.Append("\r\n");
                    sb.Append("<< REQUEST-HEADERS >>\r\n");
                }
                sb.Append(this._listRequestHeaders[index].ToString());
            }
            count = this.CountCustomTestDataElements;
            for (index = 0; index < count; index++)
            {
                if (0 < index)
                    sb.Append("\r\n");
                else
                {
                    if (0 < sb.Length)
                        sb.Append("\r\n");
                    sb.Append("<< CUSTOM-DATA-ELEMENTS >>\r\n");
                }
                sb.Append(this._listCustomTestDataElements[index].ToString());
            }
            if (HasApiPostUrlRealTime)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "<< API REAL-TIME URL - fmt={0}, url='{1}', attempts_before_alert={2} >>", this._apiPostUrlRealTimeFormatType, this._apiPostUrlRealTime, this._apiPostUrlRealTimeNumOfAttemptsBeforeAlert);
            }
            return sb.ToString();
        }

        public bool HasMonitorType(AvailableMonitorType monitorType)
        {
            return _monitorTypeBitFlags.HasMonitorType((byte)monitorType);
        }

        public bool HasTestFlag(AvailableTestFlag flag)
        {
            return HasTestFlag(flag, _testBitFlags);
        }

        public bool HasFtpTestFlag(AvailableFtpTestFlag flag)
        {
            return HasFtpTestFlag(_ftpTestBitFlags, flag);
        }

        public byte[] ConvertToByteArray()
        {
            return BinaryFileUtility.ConvertToByteArray(this, DefaultConvertToBytesSize);
        }

        /// <summary>
        /// do not add any conditions for 'DoCaptureSnapshotOnStart' (wasted cycles), for ie this
        ///     might change in the future if we're caching the snapshot at this point (no point
        ///     in optimizing an overridden bool
        /// </summary>
        /// <param name="resultsData"></param>
        /// <param name="lastStepHasErrorAny"></param>
        /// <param name="lastStepHasErrorPage"></param>
        /// <returns></returns>
        public bool IsCaptureSnapshotFinalOnError(IScreenShotResultsData resultsData, bool lastStepHasErrorAny, bool lastStepHasErrorPage)
        {
            // Needs loaded results. It captures on any error when final or final-on-error capture
            // is set, or on a page error when final-on-error-page is set.
            var isCaptureTestLast = resultsData != null && resultsData.HasLoadedIgnoreResponseFailures && ((DoCaptureSnapshotFinal || DoCaptureSnapshotFinalOnError) && (lastStepHasErrorAny || resultsData.HasError) || (DoCaptureSnapshotFinalOnErrorPage && (lastStepHasErrorPage || resultsData.HasErrorPage)));
            return isCaptureTestLast;
        }

        /// <summary>
        /// used by the scheduler to determine if a join/leave should be invoked
        ///     firstSchedule is when the schedule has it's first DO_JOIN command.
        /// </summary>
        public bool HasTestExpired(DateTime utcNow)
        {
            var returnVal = false;
            // A scheduled test expires once one frequency interval has passed since its expected
            // runtime, or since the report window when no expected runtime is set, measured
            // against the offset-adjusted now. For example, with a 5 minute frequency and a 10:00
            // expected time, it expires after 10:05. Without a frequency or a window it never
            // expires.
            if (!IsInstantaneousTest)
            {
                if (0 < _runMinutesFrequency && !_reportWindowTime.Equals(DateTime.MinValue))
                {
                    var adjustedTimestamp = this.GetAdjustedTimestamp(this._actualRuntimeSpanOffset, utcNow);
                    var timestamp = (!this._expectedRuntime.Equals(System.DateTime.MinValue)) ? this._expectedRuntime : this._reportWindowTime;

                    var tsLive = timestamp.AddMinutes(_runMinutesFrequency); // BITHAWK-3302
                    returnVal = tsLive < adjustedTimestamp;
                }
            }
            else if (!_creationTime.Equals(DateTime.MinValue))
            {
                // Instant tests expire 5 minutes after creation. With no creation time they never
                // expire.
                returnVal = _creationTime.AddMinutes(5) < utcNow;
            }
            return returnVal;
        }

        /// <summary>
        /// added for BITHAWK-16692 to resolve a bug that seems to happen at .005% rate, and move on with life
        /// </summary>
        public DateTime GetAdjustedActualRuntime(DateTime timestamp)
        {
            // Pulls the adjusted time back near the expected runtime when it drifts. For example,
            // 3 minutes early (delta -3) adds 2 minutes; with a frequency above 1, 12 minutes late
            // subtracts 7; otherwise 4 minutes late subtracts 3.
            var returnVal = this.GetAdjustedTimestamp(this._actualRuntimeSpanOffset, timestamp);
            if (!this._expectedRuntime.Equals(System.DateTime.MinValue))
            {
                // E.g. ExpectedRunTime = day/time the test is executing
                // adjustedTimestamp = ExpectedRunTime
                // .LET'S ASSUME THE DATETIME CLOCKS ARE ACCURATE......
                var tsAdjusted = returnVal;
                var tsDelta = returnVal - this._expectedRuntime;
                var mnDelta = (int)Math.Floor(tsDelta.TotalMinutes);
                if (mnDelta <= -2)
                {
                    tsAdjusted = returnVal.AddMinutes(-mnDelta - 1); // we'll lose a few joins here (at most once every 30 days)
                }
                else if (this._runMinutesFrequency > 1)
                {
                    if (mnDelta >= 10)
                        tsAdjusted = returnVal.AddMinutes(-(mnDelta - 5)); // we'll lose a few joins here
                }
                else if (mnDelta >= 2)
                {
                    tsAdjusted = returnVal.AddMinutes(-(mnDelta - 1)); // we'll lose a few joins here
                }
                if (!tsAdjusted.Equals(returnVal))
                {
                    LoggerSingleton.Log?.Warn("SyntheticNodeTest.GetAdjustedActualRuntime - {0}, changed from {1} to {2}", string.Format(CultureInfo.InvariantCulture, "id={0}", this.TestKey), returnVal.GetString(DateTimeUtility.Format.CompareDateTimePrintableX), tsAdjusted.GetString(DateTimeUtility.Format.CompareDateTimePrintableX));
                    returnVal = tsAdjusted;
                }
            }
            return returnVal;
        }

        public bool FindDivisionInsightIndicator(String token, out int id)
        {
            var returnVal = false;
            id = 0;
            if (0 < this.CountDivisionInsightIndicators)
            {
                // Lookups use the trimmed, lower-invariant token, and a null token becomes the
                // empty string, so the dictionary keys are expected in that same form.
                token = (token != null) ? token.Trim().ToLowerInvariant() : string.Empty;
                returnVal = _dictionaryDivisionInsightIndicators.TryGetValue(token, out id);
            }
            return returnVal;
        }

        public bool FindDivisionInsightTracepoint(String token, out int id)
        {
            var returnVal = false;
            id = 0;
            if (0 < this.CountDivisionInsightTracepoints)
            {
                token = (token != null) ? token.Trim().ToLowerInvariant() : string.Empty;
                returnVal = _dictionaryDivisionInsightTracepoints.TryGetValue(token, out id);
            }
            return returnVal;
        }

        /// <summary>
        /// called by the customer code after the test is loaded from the database, fileReference can be null if method returns false
        /// </summary>
        /// <param name="referenceName"></param>
        public bool FindFileReference(string referenceName, out FeederFileReference fileReference)
        {
            fileReference = null;
            var result = false;
            if (this._dictionaryFileReferences != null)
                result = this._dictionaryFileReferences.TryGetValue(referenceName, out fileReference);
            return result;
        }

        /// <summary>
        /// called on initialization and when the url changes, not called when the macros change (among other cases), caller can actually feed a 'childUrl' here separate from
        /// the 'this.Url' which should be helpful for a future implementation where we are unable to determine the host.
        /// cares only about Url host, and not a complete 'without a port' url match, if the self-zone url pattern is not null, or not set then it triggers the auto-match of the
        /// host name without the port attached
        /// </summary>
        /// <param name="finalUrl"></param>
        public void PrepareSelfZoneRegexes(string finalUrl = null)
        {
            var logger = LoggerSingleton.Log;
            var arraySelfZones = default(String[]);
            var selfZoneTrim = default(String);
            var countSelfZoneRegex = default(Int32);
            // Despite its name, a value of 1 means the pattern is empty, so the host is matched
            // automatically from finalUrl.
            var isSelfZonePatternSet = String.IsNullOrEmpty(_selfZonePattern) ? 1 : 0;
            // For an explicit pattern the list is built only once. In auto-match mode every call
            // appends entries for finalUrl to the same list.
            if (_listSelfZoneRegexes == null)
                _listSelfZoneRegexes = new List<RegexPair>();
            else if (isSelfZonePatternSet == 0)
                return;
            try
            {
                if (isSelfZonePatternSet != 0)
                {
                    if (!String.IsNullOrEmpty(finalUrl))
                        PrepareSelfZoneRegexesForAutomaticMatch(_listSelfZoneRegexes, finalUrl);
                }
                else
                {
                    // this URL for self zone detection is not parsed by Synthetic Dashboard application,
                    // Self-Zone URL as set by  the user in Synthetic Dashboard currently must not have URL macro in it.
                    // Thus using the URL directly for detection
                    if (_isSelfZonePatternInRegexFormat)
                    {
                        _listSelfZoneRegexes.Add(new RegexPair(_selfZonePattern, _selfZoneRegexFlags, true));
                    }
                    else
                    {
                        // A non-regex pattern is a list separated by commas or semicolons. Blank
                        // entries are skipped.
                        arraySelfZones = _selfZonePattern.Split(',', ';');
                        countSelfZoneRegex = (arraySelfZones != null) ? arraySelfZones.Length : 0;
                        for (var i = 0; i < countSelfZoneRegex; i++)
                        {
                            selfZoneTrim = arraySelfZones[i].Trim();
                            if (!String.IsNullOrEmpty(selfZoneTrim))
                                _listSelfZoneRegexes.Add(new RegexPair(selfZoneTrim, _selfZoneRegexFlags, false));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A bad pattern is logged and not thrown, so the regexes added before the failure
                // stay in the list.
                logger.Error("{0}.PrepareSelfZoneRegexes - {1}id={2}, unable to generate a list of self-zone regex(es),", GetType().Name, IsInstantaneousTest ? "inst_" : String.Empty, IsInstantaneousTest ? _instantaneousId : _testId);
                logger.Exception(ex, logger.OptionsError | LoggerOptions.PrintExceptionMessageOnly, LoggerLevel.Error);
            }
        }
    }
}
