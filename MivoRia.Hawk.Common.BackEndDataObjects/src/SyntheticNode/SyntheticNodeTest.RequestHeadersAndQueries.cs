/*
 * Builds the raw HTTP request-header text for a synthetic test from its configured header entries,
 * and answers block, delay and header-presence questions about them.
 * PopulateChildHostPatternRequestHeaders sorts the entries once and splits them into root entries
 * kept under the empty-string key of a host dictionary and an ordered list of child-host pattern
 * entries. It also collects DNS overrides and a resolver override, and sets the flags for blocks,
 * delays and path-bearing patterns. GetRequestHeadersString and GetRegexRequestHeaders then
 * resolve a child URL to its first matching pattern and cache the result per host, with
 * _lockRequestHeaders guarding that shared dictionary. The remaining members format diagnostic
 * text, pick post data, check expiry, correct runtimes and build self-zone regexes.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Security;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.FileSystem;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Monitor;
using MivoRia.Common.Shared;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Regex = MivoRia.Common.Shared.SafeRegex.Regex;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	public partial class SyntheticNodeTest : BaseVersionedData, ICloneable, IComparable<SyntheticNodeTest>, IDataValidator, IEquatable<SyntheticNodeTest>, IInstantTestDefinition, IJsonReaderWriter, IJsonReader, IJsonWriter, IJsonRequestReader, IJsonReaderWriterByteDictionary, IJsonReaderByteDictionary, IJsonWriterByteDictionary, IKey, IRandomize
	{
		/// <summary>
		/// Root requests (childUrl null) use the entries stored under the empty key. Child URLs use
		/// the first pattern entry that matches. The chosen headers are then filtered by type,
		/// composed and concatenated. Returns null only when nothing applies and useConnectionClose
		/// is false; otherwise the string ends with the Connection-close constant when requested.
		/// </summary>
		public string GetRequestHeadersString(bool useConnectionClose, string childUrl, AvailableRequestHeaderType? specificRequestHeaderType, bool isSpecificRequestHeaderTypeNegated, ref string matchingHostSegments)
		{
			RegexRequestHeaders regexRequestHeaders = null;
			IList<FeederAssociatedRequestHeaderFlyweight> matchedHeaders = null;
			bool isRootPage = childUrl == null;
			if (isRootPage)
			{
				// The lock covers both the lazy population and the host cache, because both write
				// the same dictionary.
				lock (this._lockRequestHeaders)
				{
					bool childHostHeadersMissing = this._dictionaryChildHostRequestHeaders == null;
					if (childHostHeadersMissing)
					{
						// Only root requests trigger population; after the first call the
						// dictionary is non-null and this is skipped.
						this.PopulateChildHostPatternRequestHeaders();
					}
					bool hasRootHeaders = this._dictionaryChildHostRequestHeaders.TryGetValue(string.Empty, out regexRequestHeaders) && regexRequestHeaders != null;
					if (hasRootHeaders)
					{
						matchedHeaders = regexRequestHeaders.ListRequestHeaders;
					}
				}
			}
			else
			{
				// With no pattern entries a child URL gets null, even when useConnectionClose is
				// true, because this returns before that flag is looked at.
				bool hasNoChildHostPatterns = this._listChildHostPatternRequestHeaders == null;
				if (hasNoChildHostPatterns)
				{
					return null;
				}
				string hostFromUrl = UrlUtility.GetHostFromUrl(childUrl);
				int count = this._listChildHostPatternRequestHeaders.Count;
				lock (this._lockRequestHeaders)
				{
					// When any pattern includes a path, the host alone cannot decide the match, so
					// every request rescans the list. Otherwise a cached host result is reused,
					// including a cached null meaning "no pattern matched".
					bool mustScanPatterns = this._hasChildHostPatternsWithPaths || !this._dictionaryChildHostRequestHeaders.TryGetValue(hostFromUrl, out regexRequestHeaders);
					if (mustScanPatterns)
					{
						for (int i = 0; i < count; i++)
						{
							RegexRequestHeaders candidateHeaders = this._listChildHostPatternRequestHeaders[i];
							// IsMatch receives matchingHostSegments by ref and may set it; null
							// entries in the list count as a miss.
							bool patternMissed = candidateHeaders == null || !candidateHeaders.IsMatch(childUrl, ref matchingHostSegments);
							if (!patternMissed)
							{
								regexRequestHeaders = candidateHeaders;
								break;
							}
						}
						bool hasPatternsWithPaths = this._hasChildHostPatternsWithPaths;
						if (!hasPatternsWithPaths)
						{
							// Safe to Add here: this branch is reached only when the TryGetValue
							// above missed under the same lock. A null result is cached too, so
							// unmatched hosts are not rescanned.
							this._dictionaryChildHostRequestHeaders.Add(hostFromUrl, regexRequestHeaders);
						}
					}
					else
					{
						// On a cache hit no IsMatch call runs, so the host itself becomes the
						// matched segments, which later selects macro composition.
						matchingHostSegments = hostFromUrl;
					}
				}
				bool hasMatchedHeaders = regexRequestHeaders != null;
				if (hasMatchedHeaders)
				{
					matchedHeaders = regexRequestHeaders.ListRequestHeaders;
				}
			}
			byte headerCount = (byte)((matchedHeaders != null) ? matchedHeaders.Count : 0);
			// Nothing to build when there are no matched entries, no insight header and no type
			// filter; then the result is either null or just the close header.
			bool hasNothingToAdd = 0 == headerCount && this._insightRequestHeader == null && specificRequestHeaderType == null;
			string result;
			if (hasNothingToAdd)
			{
				bool omitConnectionClose = !useConnectionClose;
				if (omitConnectionClose)
				{
					result = null;
				}
				else
				{
					result = HawkConstant.RequestHeaderConnectionClose;
				}
			}
			else
			{
				StringBuilder stringBuilder = new StringBuilder();
				string value = null;
				bool hasHeaders = 0 < headerCount;
				if (hasHeaders)
				{
					lock (this._lockRequestHeaders)
					{
						for (byte headerIndex = 0; headerIndex < headerCount; headerIndex += 1)
						{
							FeederAssociatedRequestHeaderFlyweight feederAssociatedRequestHeaderFlyweight = matchedHeaders[(int)headerIndex];
							bool isTypeFiltered = specificRequestHeaderType != null;
							if (isTypeFiltered)
							{
								// Equals compares the negation flag with "type matches". Filter
								// user_agent, not negated: a non-user_agent entry gives
								// false.Equals(false) = true and is skipped. Negated: a user_agent
								// entry gives true.Equals(true) and is skipped, so everything
								// except user_agent remains.
								bool isExcludedType = isSpecificRequestHeaderTypeNegated.Equals((byte)specificRequestHeaderType.Value == feederAssociatedRequestHeaderFlyweight.RequestHeaderTypeId);
								if (isExcludedType)
								{
									continue;
								}
								// When user_agent is being excluded, entries with type id 13 are
								// dropped as well.
								bool isDroppedWithUserAgent = feederAssociatedRequestHeaderFlyweight.RequestHeaderTypeId == 13 && specificRequestHeaderType.Value == AvailableRequestHeaderType.user_agent && isSpecificRequestHeaderTypeNegated;
								if (isDroppedWithUserAgent)
								{
									continue;
								}
							}
							// The stored header string is used as is unless there are matched host
							// segments and the entry has a sequential-list dictionary. Only then
							// are its macros composed against childUrl.
							bool useFixedHeaderString = matchingHostSegments == null || matchingHostSegments.Length == 0 || 0 == feederAssociatedRequestHeaderFlyweight.CountSequentialListDictionary;
							if (useFixedHeaderString)
							{
								value = feederAssociatedRequestHeaderFlyweight.GetHeaderString();
							}
							else
							{
								value = SyntheticNodeMacroUtility.ComposeData(feederAssociatedRequestHeaderFlyweight.RequestValue, new DateTime?(DateTime.MinValue), this, 0, feederAssociatedRequestHeaderFlyweight.SequentialListDictionary, false, childUrl, null, true, false);
								bool isComposed = value != null;
								if (isComposed)
								{
									// A null composition yields no header for this entry, since
									// null is never appended below.
									value = feederAssociatedRequestHeaderFlyweight.GetHeaderString(value);
								}
							}
							// Any entry text containing "Connection:" anywhere, in any case, is
							// left out, so the Connection-close constant appended later is the
							// only Connection header this method emits.
							bool isNonConnectionHeader = value != null && -1 == value.IndexOf("Connection:", StringComparison.OrdinalIgnoreCase);
							if (isNonConnectionHeader)
							{
								stringBuilder.Append(value);
							}
						}
					}
				}
				bool hasInsightHeader = this._insightRequestHeader != null;
				if (hasInsightHeader)
				{
					// The insight header goes in when no filter is set, or when the filter is
					// "everything but user_agent". A positive filter for any single type leaves it
					// out.
					bool wantsInsightHeader = specificRequestHeaderType == null || (specificRequestHeaderType.Value == AvailableRequestHeaderType.user_agent && isSpecificRequestHeaderTypeNegated);
					if (wantsInsightHeader)
					{
						stringBuilder.Append(this._insightRequestHeader);
					}
				}
				else
				{
					// A fallback User-Agent is produced only for a positive user_agent filter that
					// matched nothing. The stored emulated string wins over one derived from the
					// emulated type.
					bool needsFallbackUserAgent = 0 == stringBuilder.Length && specificRequestHeaderType != null && specificRequestHeaderType.Value == AvailableRequestHeaderType.user_agent && !isSpecificRequestHeaderTypeNegated;
					if (needsFallbackUserAgent)
					{
						bool hasEmulatedUserAgentString = !string.IsNullOrEmpty(this._emulatedPlusUserAgentString);
						if (hasEmulatedUserAgentString)
						{
							stringBuilder.Append(this._emulatedPlusUserAgentString);
						}
						else
						{
							stringBuilder.Append(GetUserAgentString(this._emulatedPlusUserAgentType));
						}
					}
				}
				bool appendConnectionClose = useConnectionClose;
				if (appendConnectionClose)
				{
					// The close header is always appended last, after all other headers.
					stringBuilder.Append(HawkConstant.RequestHeaderConnectionClose);
				}
				result = stringBuilder.ToString();
			}
			return result;
		}

		/// <summary>
		/// Convenience overloads fill in the defaults: no Connection close, root page, no type
		/// filter, not negated. Those without a ref parameter discard the matched host segments.
		/// </summary>
		public string GetRequestHeadersString()
		{
			string matchingHostSegments = null;
			return this.GetRequestHeadersString(false, null, null, false, ref matchingHostSegments);
		}

		public string GetRequestHeadersString(bool useConnectionClose)
		{
			string matchingHostSegments = null;
			return this.GetRequestHeadersString(useConnectionClose, null, null, false, ref matchingHostSegments);
		}

		public string GetRequestHeadersString(bool useConnectionClose, string childUrl)
		{
			string matchingHostSegments = null;
			return this.GetRequestHeadersString(useConnectionClose, childUrl, null, false, ref matchingHostSegments);
		}

		/// <summary>
		/// Keeps the ref parameter so the caller receives the segments set by pattern matching or
		/// the cache hit.
		/// </summary>
		public string GetRequestHeadersString(string childUrl, ref string matchingHostSegments)
		{
			return this.GetRequestHeadersString(false, childUrl, null, false, ref matchingHostSegments);
		}

		public string GetRequestHeadersString(bool useConnectionClose, string childUrl, AvailableRequestHeaderType? specificRequestHeaderType, bool isSpecificRequestNegated)
		{
			string matchingHostSegments = null;
			return this.GetRequestHeadersString(useConnectionClose, childUrl, specificRequestHeaderType, isSpecificRequestNegated, ref matchingHostSegments);
		}

		public string GetRequestHeadersStringAndUrl(ref string host, ref string url, out bool didHostChange)
		{
			// Forwards to the overload that takes a leading unsigned value, passing 1U.
			return this.GetRequestHeadersStringAndUrl(1U, ref host, ref url, out didHostChange);
		}

		/// <summary>
		/// Root-page headers for url of a non-browser (WinHTTP) request.
		/// </summary>
		public string GetRequestHeadersStringAndUrlForRoot(ref string url)
		{
			return this.GetRequestHeadersStringAndUrlForRoot(ref url, false);
		}

		public string GetRequestHeadersStringAndUrlForRoot(ref string url, bool isFullBrowser)
		{
			bool didHostChange;
			return this.GetRequestHeadersStringAndUrlForRoot(ref url, isFullBrowser, out didHostChange);
		}

		/// <summary>
		/// Builds root headers, then lets ValidateHostRequestHeader adjust the header text and host
		/// for url. When it reports a change, FinalizeHostUrl updates host and url accordingly.
		/// </summary>
		public string GetRequestHeadersStringAndUrlForRoot(ref string url, bool isFullBrowser, out bool didHostChange)
		{
			string matchingHostSegments = null;
			string host = UrlUtility.GetHostFromUrl(url);
			AvailableRequestHeaderType? availableRequestHeaderType = null;
			bool wantsOtherTypeOnly = isFullBrowser;
			if (wantsOtherTypeOnly)
			{
				// Full-browser requests take only entries of type other from the root set.
				availableRequestHeaderType = new AvailableRequestHeaderType?(AvailableRequestHeaderType.other);
			}
			string requestHeadersString = this.GetRequestHeadersString(false, null, availableRequestHeaderType, false);
			bool didMacroGetUsed = false;
			// A URL without a host skips validation, so didHostChange is false and url stays
			// untouched.
			didHostChange = (host != null && ValidateHostRequestHeader(ref requestHeadersString, ref host, url, out didMacroGetUsed));
			bool hostChanged = didHostChange;
			if (hostChanged)
			{
				// matchingHostSegments is always null here, so FinalizeHostUrl gets no matched
				// segments from this path.
				FinalizeHostUrl(ref host, ref url, matchingHostSegments, didMacroGetUsed);
			}
			return requestHeadersString;
		}

		/// <summary>
		/// Returns null when there is no stored post data. Otherwise it returns the URL-encoded
		/// form unless a Content-Type header is present whose value does not start with
		/// application/x-www-form-urlencoded. Example: "Content-Type: application/json" gives
		/// "application/json" after trimming, IndexOf returns -1, so the raw post data is returned.
		/// </summary>
		public string GetRequestPostDataViaHeaders(string headers)
		{
			string postData = null;
			bool hasPostData = !string.IsNullOrEmpty(this._requestPostData);
			if (hasPostData)
			{
				postData = RequestPostDataUrlEncoded;
				string header = HttpHeaderUtility.GetHeader("Content-Type:", headers);
				bool hasContentType = !string.IsNullOrEmpty(header);
				if (hasContentType)
				{
					// Substring(13) drops the length of "Content-Type:" before trimming the value.
					header = header.Substring(13).Trim();
					bool isNotUrlEncoded = header.IndexOf("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase) != 0;
					if (isNotUrlEncoded)
					{
						postData = this._requestPostData;
					}
				}
			}
			return postData;
		}

		public byte[] GetRequestPostDataBytes(string requestPostData = null, ILogger log = null, bool throwException = true)
		{
			// A null or empty argument falls back to the test's own post data; the format type
			// always comes from the test.
			bool isRequestPostDataEmpty = string.IsNullOrEmpty(requestPostData);
			if (isRequestPostDataEmpty)
			{
				requestPostData = this._requestPostData;
			}
			return GetRequestPostDataBytes(this._requestPostDataFormatType, requestPostData, log, throwException);
		}

		/// <summary>
		/// Same lookup as in GetRequestHeadersString, but the root branch reads the dictionary
		/// without locking or lazy population, so PopulateChildHostPatternRequestHeaders must
		/// already have run. The child branch returns null when no pattern entries exist.
		/// </summary>
		private SyntheticNodeTest.RegexRequestHeaders GetRegexRequestHeaders(string childUrl, ref string matchingHostSegments)
		{
			SyntheticNodeTest.RegexRequestHeaders result = null;
			bool isRootPage = childUrl == null;
			if (isRootPage)
			{
				this._dictionaryChildHostRequestHeaders.TryGetValue(string.Empty, out result);
			}
			else
			{
				bool hasChildHostPatterns = this._listChildHostPatternRequestHeaders != null;
				if (hasChildHostPatterns)
				{
					string hostFromUrl = UrlUtility.GetHostFromUrl(childUrl);
					int count = this._listChildHostPatternRequestHeaders.Count;
					lock (this._lockRequestHeaders)
					{
						// Block rules also bypass the host cache here, so each child URL is
						// matched against the patterns individually.
						bool skipHostCache = this._hasChildHostPatternsWithPaths || this._hasRequestsWithBlock;
						bool mustScanPatterns = skipHostCache || !this._dictionaryChildHostRequestHeaders.TryGetValue(hostFromUrl, out result);
						if (mustScanPatterns)
						{
							for (int i = 0; i < count; i++)
							{
								SyntheticNodeTest.RegexRequestHeaders regexRequestHeaders = this._listChildHostPatternRequestHeaders[i];
								bool isMatch = regexRequestHeaders != null && regexRequestHeaders.IsMatch(childUrl, ref matchingHostSegments);
								if (isMatch)
								{
									result = regexRequestHeaders;
									break;
								}
							}
							bool useHostCache = !skipHostCache;
							if (useHostCache)
							{
								// Reached only after a cache miss under the lock, so the host key
								// is absent and Add does not collide.
								this._dictionaryChildHostRequestHeaders.Add(hostFromUrl, result);
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns false at once when population found no blocking entry; otherwise it reports the
		/// block flag of the entry matching childUrl.
		/// </summary>
		public bool IsRequestBlocked(string childUrl)
		{
			bool hasNoBlockRules = !this._hasRequestsWithBlock;
			bool result;
			if (hasNoBlockRules)
			{
				result = false;
			}
			else
			{
				string matchingHostSegments = null;
				SyntheticNodeTest.RegexRequestHeaders regexRequestHeaders = this.GetRegexRequestHeaders(childUrl, ref matchingHostSegments);
				bool hasNoEntry = regexRequestHeaders == null;
				if (hasNoEntry)
				{
					result = false;
				}
				else
				{
					result = regexRequestHeaders.HasRequestBlock;
				}
			}
			return result;
		}

		/// <summary>
		/// delayMSec is written only when an entry is found and is left unchanged otherwise. It
		/// returns true only for a positive delay; an entry with 0 sets delayMSec to 0 and returns
		/// false.
		/// </summary>
		public bool IsRequestDelayed(string childUrl, ref int delayMSec)
		{
			bool hasNoDelayRules = !this._hasRequestsWithDelay;
			bool result;
			if (hasNoDelayRules)
			{
				result = false;
			}
			else
			{
				bool isDelayed = false;
				string matchingHostSegments = null;
				SyntheticNodeTest.RegexRequestHeaders regexRequestHeaders = this.GetRegexRequestHeaders(childUrl, ref matchingHostSegments);
				bool hasEntry = regexRequestHeaders != null;
				if (hasEntry)
				{
					delayMSec = regexRequestHeaders.RequestDelayMSec;
					isDelayed = (0 < delayMSec);
				}
				result = isDelayed;
			}
			return result;
		}

		public bool HasRequestHeader(AvailableRequestHeaderType requestHeaderType)
		{
			return this.HasRequestHeader(requestHeaderType, null, null, false);
		}

		public bool HasRequestHeader(AvailableRequestHeaderType requestHeaderType, string customHeaderKey)
		{
			return this.HasRequestHeader(requestHeaderType, customHeaderKey, null, false);
		}

		public bool HasRequestHeader(AvailableRequestHeaderType requestHeaderType, string childHost, bool matchAny)
		{
			return this.HasRequestHeader(requestHeaderType, null, childHost, matchAny);
		}

		/// <summary>
		/// Scans the raw header list, not the populated structures, so it works before population.
		/// With matchAny false, the entry's host pattern must equal childHost ignoring case, with
		/// null on either side treated as empty. Entries of type id 11 must also carry
		/// customHeaderKey as their header name.
		/// </summary>
		public bool HasRequestHeader(AvailableRequestHeaderType requestHeaderType, string customHeaderKey, string childHost, bool matchAny)
		{
			bool result = false;
			byte countRequestHeaders = this.CountRequestHeaders;
			for (byte b = 0; b < countRequestHeaders; b += 1)
			{
				FeederAssociatedRequestHeaderFlyweight feederAssociatedRequestHeaderFlyweight = this._listRequestHeaders[(int)b];
				bool isSameType = feederAssociatedRequestHeaderFlyweight.RequestHeaderTypeId == (byte)requestHeaderType;
				if (isSameType)
				{
					bool mustMatchHost = !matchAny;
					if (mustMatchHost)
					{
						string childHostPattern = feederAssociatedRequestHeaderFlyweight.ChildHostPattern ?? string.Empty;
						bool isOtherHost = !string.Equals(childHostPattern, childHost ?? string.Empty, StringComparison.OrdinalIgnoreCase);
						if (isOtherHost)
						{
							continue;
						}
					}
					bool isMatchingHeader = feederAssociatedRequestHeaderFlyweight.RequestHeaderTypeId != 11 || string.Equals(feederAssociatedRequestHeaderFlyweight.HeaderName, customHeaderKey, StringComparison.OrdinalIgnoreCase);
					if (isMatchingHeader)
					{
						result = true;
						break;
					}
				}
			}
			return result;
		}

		public IList<FeederAssociatedRequestHeaderFlyweight> GetRequestHeaders(AvailableRequestHeaderType requestHeaderType)
		{
			List<FeederAssociatedRequestHeaderFlyweight> matchingHeaders = new List<FeederAssociatedRequestHeaderFlyweight>();
			byte countRequestHeaders = this.CountRequestHeaders;
			for (byte b = 0; b < countRequestHeaders; b += 1)
			{
				FeederAssociatedRequestHeaderFlyweight feederAssociatedRequestHeaderFlyweight = this._listRequestHeaders[(int)b];
				// Only root entries (no child-host pattern) of the requested type are collected.
				bool isRootHeaderOfType = feederAssociatedRequestHeaderFlyweight.RequestHeaderTypeId == (byte)requestHeaderType && string.IsNullOrEmpty(feederAssociatedRequestHeaderFlyweight.ChildHostPattern);
				if (isRootHeaderOfType)
				{
					matchingHeaders.Add(feederAssociatedRequestHeaderFlyweight);
				}
			}
			// An empty match yields null rather than an empty list.
			bool isEmpty = 0 >= matchingHeaders.Count;
			IList<FeederAssociatedRequestHeaderFlyweight> result;
			if (isEmpty)
			{
				result = null;
			}
			else
			{
				result = matchingHeaders;
			}
			return result;
		}

		/// <summary>
		/// True when any header entry has type id 15. For transactional tests with post data, it is
		/// also true when RegexSetHeaderRequestBlock matches that post data.
		/// </summary>
		public bool IsRequestBlockDetected()
		{
			bool isBlockDetected = false;
			byte countRequestHeaders = this.CountRequestHeaders;
			for (int i = 0; i < (int)countRequestHeaders; i++)
			{
				// Overwritten on every pass, but the loop breaks as soon as it becomes true, so
				// the final value reflects a found entry.
				isBlockDetected = (this._listRequestHeaders[i].RequestHeaderTypeId == 15);
				bool isBlockHeader = isBlockDetected;
				if (isBlockHeader)
				{
					break;
				}
			}
			bool mustCheckPostData = !isBlockDetected && this.IsTransactionalTestWithRequestPostData;
			if (mustCheckPostData)
			{
				Match match = RegexSetHeaderRequestBlock.Match(this._requestPostData);
				isBlockDetected = match.Success;
			}
			return isBlockDetected;
		}

		/// <summary>
		/// Runs once; a non-null host dictionary marks it as done. Each entry is classified in
		/// order: type id 14 with pattern and value becomes a DNS override; type id 17 without a
		/// pattern becomes the resolver override; other entries without a pattern join the root
		/// entry; the rest join per-pattern entries. New entries are prepared only after every
		/// header has been added.
		/// </summary>
		public void PopulateChildHostPatternRequestHeaders()
		{
			bool isPopulated = this._dictionaryChildHostRequestHeaders != null;
			if (!isPopulated)
			{
				this._dictionaryChildHostRequestHeaders = new Dictionary<string, SyntheticNodeTest.RegexRequestHeaders>();
				// Derived state is reset before rebuilding; _dictionaryDnsOverrides is not reset
				// and only receives added or overwritten keys.
				this._listDnsPreparedRegexOverrides = null;
				this._dnsResolverOverride = null;
				this._hasChildHostPatternsWithPaths = false;
				this._hasRequestsWithBlock = false;
				this._hasRequestsWithDelay = false;
				this._insightRequestHeader = this.GetInsightRequestHeader();
				this._listChildHostPatternRequestHeaders = null;
				byte countRequestHeaders = this.CountRequestHeaders;
				bool hasNoHeaders = countRequestHeaders == 0;
				if (!hasNoHeaders)
				{
					// Sorting in place fixes the order of the pattern list built below, and that
					// order decides which pattern wins in first-match lookups.
					this._listRequestHeaders.Sort();
					Dictionary<string, RegexRequestHeaders> patternEntries = new Dictionary<string, RegexRequestHeaders>();
					List<RegexRequestHeaders> entriesToPrepare = new List<RegexRequestHeaders>();
					for (byte b = 0; b < countRequestHeaders; b += 1)
					{
						FeederAssociatedRequestHeaderFlyweight feederAssociatedRequestHeaderFlyweight = this._listRequestHeaders[(int)b];
						string childHostPattern = feederAssociatedRequestHeaderFlyweight.ChildHostPattern ?? string.Empty;
						bool hasNoPattern = string.IsNullOrEmpty(childHostPattern);
						if (feederAssociatedRequestHeaderFlyweight.RequestHeaderTypeId == 14)
						{
							bool hasPatternAndValue = !string.IsNullOrEmpty(childHostPattern) && !string.IsNullOrEmpty(feederAssociatedRequestHeaderFlyweight.RequestValue);
							if (hasPatternAndValue)
							{
								bool hasNoDnsOverrides = this._dictionaryDnsOverrides == null;
								if (hasNoDnsOverrides)
								{
									this._dictionaryDnsOverrides = new Dictionary<string, string>();
								}
								// The indexer lets a later entry for the same pattern overwrite
								// the dictionary value, while the regex list below gains another
								// pair.
								this._dictionaryDnsOverrides[childHostPattern] = feederAssociatedRequestHeaderFlyweight.RequestValue;
								// If no regex can be built, the pattern still stays in the DNS
								// dictionary but gets no prepared regex pair.
								Regex regex = StringUtility.OptimizeRegularExpression(childHostPattern, RegexOptions.None, false);
								bool isRegexBuilt = regex != null;
								if (isRegexBuilt)
								{
									bool hasNoDnsRegexOverrides = this._listDnsPreparedRegexOverrides == null;
									if (hasNoDnsRegexOverrides)
									{
										this._listDnsPreparedRegexOverrides = new List<KeyValuePair<Regex, string>>();
									}
									this._listDnsPreparedRegexOverrides.Add(new KeyValuePair<Regex, string>(regex, feederAssociatedRequestHeaderFlyweight.RequestValue));
								}
							}
						}
						else
						{
							bool isDnsResolverOverride = feederAssociatedRequestHeaderFlyweight.RequestHeaderTypeId == 17 && hasNoPattern && !string.IsNullOrEmpty(feederAssociatedRequestHeaderFlyweight.RequestValue);
							if (isDnsResolverOverride)
							{
								// TryParse writes straight into the field, leaving it null when
								// parsing fails. A 16-byte address is cleared when IPv6 is not
								// enabled on the monitor.
								bool isUnusableIPv6Resolver = IPAddress.TryParse(feederAssociatedRequestHeaderFlyweight.RequestValue, out this._dnsResolverOverride) && this._dnsResolverOverride.GetAddressBytes().Length == 16 && !MonitorNetworkData.IsIPv6Enabled;
								if (isUnusableIPv6Resolver)
								{
									this._dnsResolverOverride = null;
								}
							}
							else
							{
								bool isRootHeader = hasNoPattern;
								if (isRootHeader)
								{
									RegexRequestHeaders regexRequestHeaders;
									// All root entries share one RegexRequestHeaders stored under
									// the empty key; it is queued for preparation only when first
									// created.
									bool isNewRootEntry = !this._dictionaryChildHostRequestHeaders.TryGetValue(childHostPattern, out regexRequestHeaders);
									IList<FeederAssociatedRequestHeaderFlyweight> entryHeaders;
									if (isNewRootEntry)
									{
										entryHeaders = new List<FeederAssociatedRequestHeaderFlyweight>();
										regexRequestHeaders = new RegexRequestHeaders(null, entryHeaders);
										this._dictionaryChildHostRequestHeaders.Add(childHostPattern, regexRequestHeaders);
										entriesToPrepare.Add(regexRequestHeaders);
									}
									else
									{
										entryHeaders = regexRequestHeaders.ListRequestHeaders;
									}
									entryHeaders.Add(feederAssociatedRequestHeaderFlyweight);
								}
								else
								{
									// Any exception while grouping a pattern entry is swallowed,
									// and that header is simply not included.
									try
									{
										RegexRequestHeaders patternEntry;
										// patternEntries groups headers sharing the same pattern
										// text so each pattern gets one RegexRequestHeaders.
										bool isNewPattern = !patternEntries.TryGetValue(childHostPattern, out patternEntry);
										IList<FeederAssociatedRequestHeaderFlyweight> entryHeaders;
										if (isNewPattern)
										{
											entryHeaders = new List<FeederAssociatedRequestHeaderFlyweight>();
											patternEntry = new RegexRequestHeaders(childHostPattern, entryHeaders);
											bool hasRegex = patternEntry.HasRegex;
											if (hasRegex)
											{
												entriesToPrepare.Add(patternEntry);
												bool hasPath = !patternEntry.IsHostPatternOnly;
												if (hasPath)
												{
													this._hasChildHostPatternsWithPaths = true;
												}
											}
											else
											{
												// A pattern without a usable regex is stored as null
												// in both the local map and the list; lookups treat
												// null list entries as no match.
												patternEntry = null;
											}
											patternEntries.Add(childHostPattern, patternEntry);
											bool hasNoPatternList = this._listChildHostPatternRequestHeaders == null;
											if (hasNoPatternList)
											{
												this._listChildHostPatternRequestHeaders = new List<RegexRequestHeaders>();
											}
											// The list keeps the order of first appearance after
											// the sort, which is the match priority used by
											// lookups.
											this._listChildHostPatternRequestHeaders.Add(patternEntry);
										}
										else
										{
											entryHeaders = patternEntry.ListRequestHeaders;
										}
										// Initialising the sequential-list dictionary here is what
										// later allows GetRequestHeadersString to compose the
										// value with macros.
										feederAssociatedRequestHeaderFlyweight.InitializeSequentialListDictionary();
										entryHeaders.Add(feederAssociatedRequestHeaderFlyweight);
									}
									catch (Exception)
									{
									}
								}
							}
						}
					}
					// Prepare runs once per entry with its full header list. Only afterwards do
					// the entry's block and delay settings become available for setting the
					// test-wide flags.
					int count = entriesToPrepare.Count;
					for (int i = 0; i < count; i++)
					{
						RegexRequestHeaders entryToPrepare = entriesToPrepare[i];
						entryToPrepare.Prepare();
						bool isFirstBlock = !this._hasRequestsWithBlock && entryToPrepare.HasRequestBlock;
						if (isFirstBlock)
						{
							this._hasRequestsWithBlock = true;
						}
						bool isFirstDelay = !this._hasRequestsWithDelay && 0 < entryToPrepare.RequestDelayMSec;
						if (isFirstDelay)
						{
							this._hasRequestsWithDelay = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Produces a one-line summary: "id=" with the key and monitor-type acronym, then report
		/// window, manual, html or transaction, group number, and the user-agent type when set.
		/// monitorTypeIdOverride, when given, replaces MonitorTypeId for the acronym only.
		/// </summary>
		public string GetCommonInfo(byte? monitorTypeIdOverride = null)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "id={0}, {1}, ", new object[]
			{
				this.TestKey,
				SyntheticUtility.GetMonitorTypeAcronym((AvailableMonitorType)((byte?)monitorTypeIdOverride ?? this.MonitorTypeId))
			});
			DateTime reportWindowTime = this.ReportWindowTime;
			// DateTime.MinValue marks an unset report window, which is then omitted.
			bool hasReportWindow = !reportWindowTime.Equals(DateTime.MinValue);
			if (hasReportWindow)
			{
				stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "rpt-window={0}, ", new object[]
				{
					DateTimeUtility.GetString(reportWindowTime, DateTimeUtility.Format.DateTimeSortableNoMsec)
				});
			}
			bool isManualTest = this.IsManualTest;
			if (isManualTest)
			{
				stringBuilder.Append("manual, ");
			}
			// html and transaction are exclusive in the output; an HTML content test never prints
			// "transaction".
			bool isHtmlContentTest = this.IsHtmlContentTest;
			if (isHtmlContentTest)
			{
				stringBuilder.Append("html, ");
			}
			else
			{
				bool isTransactionalTest = this.IsTransactionalTest;
				if (isTransactionalTest)
				{
					stringBuilder.Append("transaction, ");
				}
			}
			stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "g={0}", new object[]
			{
				this._groupNumber
			});
			bool hasUserAgentType = this._emulatedPlusUserAgentType != AvailableUserAgentType.none;
			if (hasUserAgentType)
			{
				stringBuilder.AppendFormat(CultureInfo.InvariantCulture, ", ua={0}", new object[]
				{
					this._emulatedPlusUserAgentType
				});
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Each non-empty collection contributes a banner line followed by its items separated by
		/// CRLF. The request-header and custom-data banners are preceded by CRLF only when text
		/// already exists. The API real-time URL line is appended directly after whatever precedes
		/// it.
		/// </summary>
		public string GetDetails()
		{
			StringBuilder stringBuilder = new StringBuilder();
			byte countAlertGroupItems = this.CountAlertGroupItems;
			for (byte b = 0; b < countAlertGroupItems; b += 1)
			{
				bool isNotFirst = 0 < b;
				if (isNotFirst)
				{
					stringBuilder.Append("\r\n");
				}
				else
				{
					stringBuilder.Append("<< ALERT-GROUP-ITEMS >>\r\n");
				}
				stringBuilder.Append(this._listAlertGroupItems[(int)b].ToString());
			}
			// The same byte counter is reused for each section's count.
			countAlertGroupItems = this.CountApiRealTimeSummaryAlertGroupItems;
			for (byte b = 0; b < countAlertGroupItems; b += 1)
			{
				bool isNotFirst = 0 < b;
				if (isNotFirst)
				{
					stringBuilder.Append("\r\n");
				}
				else
				{
					stringBuilder.Append("<< API-SUMMARY-ALERT-GROUP-ITEMS >>\r\n");
				}
				stringBuilder.Append(this._listApiRealTimeSummaryAlertGroupItems[(int)b].ToString());
			}
			countAlertGroupItems = this.CountRequestHeaders;
			for (byte b = 0; b < countAlertGroupItems; b += 1)
			{
				bool isNotFirst = 0 < b;
				if (isNotFirst)
				{
					stringBuilder.Append("\r\n");
				}
				else
				{
					bool hasPrecedingText = 0 < stringBuilder.Length;
					if (hasPrecedingText)
					{
						stringBuilder.Append("\r\n");
					}
					stringBuilder.Append("<< REQUEST-HEADERS >>\r\n");
				}
				stringBuilder.Append(this._listRequestHeaders[(int)b].ToString());
			}
			countAlertGroupItems = this.CountCustomTestDataElements;
			for (byte b = 0; b < countAlertGroupItems; b += 1)
			{
				bool isNotFirst = 0 < b;
				if (isNotFirst)
				{
					stringBuilder.Append("\r\n");
				}
				else
				{
					bool hasPrecedingText = 0 < stringBuilder.Length;
					if (hasPrecedingText)
					{
						stringBuilder.Append("\r\n");
					}
					stringBuilder.Append("<< CUSTOM-DATA-ELEMENTS >>\r\n");
				}
				stringBuilder.Append(this._listCustomTestDataElements[(int)b].ToString());
			}
			bool hasApiPostUrlRealTime = this.HasApiPostUrlRealTime;
			if (hasApiPostUrlRealTime)
			{
				stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "<< API REAL-TIME URL - fmt={0}, url='{1}', attempts_before_alert={2} >>", new object[]
				{
					this._apiPostUrlRealTimeFormatType,
					this._apiPostUrlRealTime,
					this._apiPostUrlRealTimeNumOfAttemptsBeforeAlert
				});
			}
			return stringBuilder.ToString();
		}

		public bool HasMonitorType(AvailableMonitorType monitorType)
		{
			return SyntheticUtility.HasMonitorType(this._monitorTypeBitFlags, (byte)monitorType);
		}

		public bool HasTestFlag(AvailableTestFlag flag)
		{
			return HasTestFlag(flag, this._testBitFlags);
		}

		public bool HasFtpTestFlag(AvailableFtpTestFlag flag)
		{
			return HasFtpTestFlag(this._ftpTestBitFlags, flag);
		}

		public byte[] ConvertToByteArray()
		{
			return BinaryFileUtility.ConvertToByteArray<SyntheticNodeTest>(this, DefaultConvertToBytesSize);
		}

		public bool IsCaptureSnapshotFinalOnError(IScreenShotResultsData resultsData, bool lastStepHasErrorAny, bool lastStepHasErrorPage)
		{
			// Null results give false, and so do results not marked
			// HasLoadedIgnoreResponseFailures. Otherwise it is true when a final or final-on-error
			// snapshot is requested and any error exists, or when an on-error-page snapshot is
			// requested and a page error exists.
			return resultsData != null && resultsData.HasLoadedIgnoreResponseFailures && ((this.DoCaptureSnapshotFinal || this.DoCaptureSnapshotFinalOnError) && (lastStepHasErrorAny || resultsData.HasError) || (this.DoCaptureSnapshotFinalOnErrorPage && (lastStepHasErrorPage || resultsData.HasErrorPage)));
		}

		/// <summary>
		/// Scheduled tests need a positive frequency and a set report window. They expire once the
		/// offset-adjusted now is past the expected runtime (or the report window when unset) plus
		/// the frequency. Example: expected 10:00, frequency 5, adjusted now 10:06 gives expiry
		/// 10:05 &lt; 10:06, so true. Instantaneous tests expire five minutes after creation, and
		/// never when the creation time is unset.
		/// </summary>
		public bool HasTestExpired(DateTime utcNow)
		{
			bool result = false;
			bool isScheduledTest = !this.IsInstantaneousTest;
			if (isScheduledTest)
			{
				bool hasRunSchedule = 0 < this._runMinutesFrequency && !this._reportWindowTime.Equals(DateTime.MinValue);
				if (hasRunSchedule)
				{
					DateTime adjustedTimestamp = GetAdjustedTimestamp(this._actualRuntimeSpanOffset, utcNow);
					DateTime expectedRuntime = (!this._expectedRuntime.Equals(DateTime.MinValue)) ? this._expectedRuntime : this._reportWindowTime;
					DateTime expiryTime = expectedRuntime.AddMinutes((double)this._runMinutesFrequency);
					result = (expiryTime < adjustedTimestamp);
				}
			}
			else
			{
				bool hasCreationTime = !this._creationTime.Equals(DateTime.MinValue);
				if (hasCreationTime)
				{
					result = (this._creationTime.AddMinutes(5.0) < utcNow);
				}
			}
			return result;
		}

		/// <summary>
		/// Clamps the offset-adjusted timestamp toward the expected runtime and logs a warning
		/// whenever it changes. Without an expected runtime it returns the adjusted value
		/// unchanged.
		/// </summary>
		public DateTime GetAdjustedActualRuntime(DateTime timestamp)
		{
			DateTime adjustedTimestamp = GetAdjustedTimestamp(this._actualRuntimeSpanOffset, timestamp);
			bool hasExpectedRuntime = !this._expectedRuntime.Equals(DateTime.MinValue);
			if (hasExpectedRuntime)
			{
				DateTime correctedTimestamp = adjustedTimestamp;
				TimeSpan timeSpan = adjustedTimestamp - this._expectedRuntime;
				double totalMinutes = timeSpan.TotalMinutes;
				// Floor rounds toward negative infinity, so 1.5 minutes early becomes -2 and
				// counts as early by two.
				int minutesFromExpected = (int)Math.Floor(totalMinutes);
				bool isEarlyByTwoOrMore = minutesFromExpected <= -2;
				if (isEarlyByTwoOrMore)
				{
					// Early by two or more moves it to just under one minute early. Example: 3.0
					// minutes early gives floor -3, adding 2 minutes leaves it 1 minute early.
					correctedTimestamp = adjustedTimestamp.AddMinutes((double)(-(double)minutesFromExpected - 1.0));
				}
				else
				{
					bool hasLongInterval = this._runMinutesFrequency > 1;
					if (hasLongInterval)
					{
						bool isLateByTenOrMore = minutesFromExpected >= 10;
						if (isLateByTenOrMore)
						{
							// For frequencies above one minute, ten or more minutes late is pulled
							// back to about five minutes late. Example: 12.4 late gives floor 12,
							// subtracting 7 leaves 5.4.
							correctedTimestamp = adjustedTimestamp.AddMinutes((double)(-(double)(minutesFromExpected - 5)));
						}
					}
					else
					{
						bool isLateByTwoOrMore = minutesFromExpected >= 2;
						if (isLateByTwoOrMore)
						{
							// For one-minute (or unset) frequencies, two or more minutes late is
							// pulled back to about one minute late. Example: 3.2 late subtracts 2,
							// leaving 1.2.
							correctedTimestamp = adjustedTimestamp.AddMinutes((double)(-(double)(minutesFromExpected - 1)));
						}
					}
				}
				bool wasCorrected = !correctedTimestamp.Equals(adjustedTimestamp);
				if (wasCorrected)
				{
					LoggerSingleton.Log?.Warn("SyntheticNodeTest.GetAdjustedActualRuntime - {0}, changed from {1} to {2}", new object[]
					{
						string.Format(CultureInfo.InvariantCulture, "id={0}", new object[]
						{
							this.TestKey
						}),
						DateTimeUtility.GetString(adjustedTimestamp, DateTimeUtility.Format.DateTimeSortable),
						DateTimeUtility.GetString(correctedTimestamp, DateTimeUtility.Format.DateTimeSortable)
					});
					adjustedTimestamp = correctedTimestamp;
				}
			}
			return adjustedTimestamp;
		}

		public bool FindDivisionInsightIndicator(string token, out int id)
		{
			bool result = false;
			id = 0;
			bool hasIndicators = 0 < this.CountDivisionInsightIndicators;
			if (hasIndicators)
			{
				// The token is trimmed and lower-cased, with null becoming empty, so only keys
				// stored in that normalised form can match. Both lookups return false with id 0
				// when the count is zero.
				token = ((token != null) ? token.Trim().ToLowerInvariant() : string.Empty);
				result = this._dictionaryDivisionInsightIndicators.TryGetValue(token, out id);
			}
			return result;
		}

		public bool FindDivisionInsightTracepoint(string token, out int id)
		{
			bool result = false;
			id = 0;
			bool hasTracepoints = 0 < this.CountDivisionInsightTracepoints;
			if (hasTracepoints)
			{
				token = ((token != null) ? token.Trim().ToLowerInvariant() : string.Empty);
				result = this._dictionaryDivisionInsightTracepoints.TryGetValue(token, out id);
			}
			return result;
		}

		public bool FindFileReference(string referenceName, out FeederFileReference fileReference)
		{
			fileReference = null;
			bool result = false;
			bool hasFileReferences = this._dictionaryFileReferences != null;
			if (hasFileReferences)
			{
				// The name is used as given, without trimming or case folding.
				result = this._dictionaryFileReferences.TryGetValue(referenceName, out fileReference);
			}
			return result;
		}

		/// <summary>
		/// The first call creates the list. Later calls return early only when a configured pattern
		/// exists, so with no pattern each call that has a finalUrl can add automatic-match regexes
		/// again.
		/// </summary>
		public void PrepareSelfZoneRegexes(string finalUrl = null)
		{
			ILogger log = LoggerSingleton.Log;
			string[] patternParts = null;
			string patternPart = null;
			int partCount = 0;
			bool hasNoSelfZonePattern = string.IsNullOrEmpty(this._selfZonePattern);
			bool isFirstBuild = this._listSelfZoneRegexes == null;
			if (isFirstBuild)
			{
				this._listSelfZoneRegexes = new List<RegexPair>();
			}
			else
			{
				bool hasSelfZonePattern = !hasNoSelfZonePattern;
				if (hasSelfZonePattern)
				{
					return;
				}
			}
			try
			{
				bool useAutomaticMatch = hasNoSelfZonePattern;
				if (useAutomaticMatch)
				{
					bool hasFinalUrl = !string.IsNullOrEmpty(finalUrl);
					if (hasFinalUrl)
					{
						this.PrepareSelfZoneRegexesForAutomaticMatch(this._listSelfZoneRegexes, finalUrl);
					}
				}
				else
				{
					bool isRegexFormat = this._isSelfZonePatternInRegexFormat;
					if (isRegexFormat)
					{
						// A pattern in regex format becomes a single pair, constructed with true
						// as its last argument.
						this._listSelfZoneRegexes.Add(new RegexPair(this._selfZonePattern, this._selfZoneRegexFlags, true));
					}
					else
					{
						// Otherwise the pattern is a comma- or semicolon-separated list. For
						// example "a.com; b.com,," yields two pairs after trimming and dropping
						// blank parts.
						patternParts = this._selfZonePattern.Split(new char[]
						{
							',',
							';'
						});
						partCount = ((patternParts != null) ? patternParts.Length : 0);
						for (int i = 0; i < partCount; i++)
						{
							patternPart = patternParts[i].Trim();
							bool isNonBlankPart = !string.IsNullOrEmpty(patternPart);
							if (isNonBlankPart)
							{
								this._listSelfZoneRegexes.Add(new RegexPair(patternPart, this._selfZoneRegexFlags, false));
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Instantaneous tests are logged with the "inst_" prefix and their instantaneous
				// id, others with the test id. Pairs added before the exception stay in the list.
				string idPrefix = this.IsInstantaneousTest ? "inst_" : string.Empty;
				long loggedId = this.IsInstantaneousTest ? this._instantaneousId : this._testId;
				log.Error("{0}.PrepareSelfZoneRegexes - {1}id={2}, unable to generate a list of self-zone regex(es),", new object[]
				{
					base.GetType().Name,
					idPrefix,
					loggedId
				});
				log.Exception(ex, log.OptionsError | LoggerOptions.IncludeStackTrace, LoggerLevel.Normal, null, new object[0]);
			}
		}
	}
}
