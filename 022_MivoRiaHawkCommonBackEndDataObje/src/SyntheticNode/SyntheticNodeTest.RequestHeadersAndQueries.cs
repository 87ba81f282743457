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
		/// Builds the raw header block for the root page (childUrl null) or for a child URL. An
		/// empty string key holds the headers that have no child-host pattern. When
		/// specificRequestHeaderType is set, only headers of that type are kept, or, when negated,
		/// only headers of other types. The result is null only when nothing would be emitted and
		/// useConnectionClose is false.
		/// </summary>
		public string GetRequestHeadersString(bool useConnectionClose, string childUrl, AvailableRequestHeaderType? specificRequestHeaderType, bool isSpecificRequestHeaderTypeNegated, ref string matchingHostSegments)
		{
			RegexRequestHeaders regexRequestHeaders = null;
			IList<FeederAssociatedRequestHeaderFlyweight> list = null;
			bool flag = childUrl == null;
			if (flag)
			{
				lock (this._lockRequestHeaders)
				{
					bool flag2 = this._dictionaryChildHostRequestHeaders == null;
					if (flag2)
					{
						this.PopulateChildHostPatternRequestHeaders();
					}
					// Headers without a child-host pattern are stored under string.Empty by
					// PopulateChildHostPatternRequestHeaders, so this is the root lookup.
					bool flag3 = this._dictionaryChildHostRequestHeaders.TryGetValue(string.Empty, out regexRequestHeaders) && regexRequestHeaders != null;
					if (flag3)
					{
						list = regexRequestHeaders.ListRequestHeaders;
					}
				}
			}
			else
			{
				// A null pattern list means no header has a child-host pattern, so a child URL
				// gets no headers at all, not even Connection: close.
				bool flag4 = this._listChildHostPatternRequestHeaders == null;
				if (flag4)
				{
					return null;
				}
				string hostFromUrl = UrlUtility.GetHostFromUrl(childUrl);
				int count = this._listChildHostPatternRequestHeaders.Count;
				lock (this._lockRequestHeaders)
				{
					// Results are cached per host only when every pattern is host-only; a pattern
					// with a path can match one URL and not another on the same host, so the cache
					// is skipped and each URL is tested.
					bool flag6 = this._hasChildHostPatternsWithPaths || !this._dictionaryChildHostRequestHeaders.TryGetValue(hostFromUrl, out regexRequestHeaders);
					if (flag6)
					{
						for (int i = 0; i < count; i++)
						{
							RegexRequestHeaders regexRequestHeaders2 = this._listChildHostPatternRequestHeaders[i];
							// Entries can be null for patterns that failed to build a regex; those
							// are skipped so list order still follows the pattern order.
							bool flag7 = regexRequestHeaders2 == null || !regexRequestHeaders2.IsMatch(childUrl, ref matchingHostSegments);
							if (!flag7)
							{
								regexRequestHeaders = regexRequestHeaders2;
								break;
							}
						}
						bool flag8 = this._hasChildHostPatternsWithPaths;
						if (!flag8)
						{
							// A null result is cached too, so later URLs on an unmatched host skip
							// the pattern scan. Add would throw on a duplicate host, but the
							// TryGetValue above rules that out inside the same lock.
							this._dictionaryChildHostRequestHeaders.Add(hostFromUrl, regexRequestHeaders);
						}
					}
					else
					{
						// On a cache hit no pattern ran, so the whole host stands in for the
						// matched segments that macro composition uses.
						matchingHostSegments = hostFromUrl;
					}
				}
				bool flag9 = regexRequestHeaders != null;
				if (flag9)
				{
					list = regexRequestHeaders.ListRequestHeaders;
				}
			}
			// The count is held in a byte, so the loop below reads at most 255 headers; a longer
			// list is cut to its count modulo 256.
			byte b = (byte)((list != null) ? list.Count : 0);
			bool flag10 = 0 == b && this._insightRequestHeader == null && specificRequestHeaderType == null;
			string result;
			if (flag10)
			{
				bool flag11 = !useConnectionClose;
				if (flag11)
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
				bool flag12 = 0 < b;
				if (flag12)
				{
					lock (this._lockRequestHeaders)
					{
						for (byte b2 = 0; b2 < b; b2 += 1)
						{
							FeederAssociatedRequestHeaderFlyweight feederAssociatedRequestHeaderFlyweight = list[(int)b2];
							bool flag13 = specificRequestHeaderType != null;
							if (flag13)
							{
								// Equals against the negation flag folds both modes into one test.
								// Not negated: skip headers of other types. Negated: skip headers
								// of the named type.
								bool flag14 = isSpecificRequestHeaderTypeNegated.Equals((byte)specificRequestHeaderType.Value == feederAssociatedRequestHeaderFlyweight.RequestHeaderTypeId);
								if (flag14)
								{
									continue;
								}
								// In negated user_agent mode, type 13 is skipped as well, so that
								// header is dropped together with the user agent.
								bool flag15 = feederAssociatedRequestHeaderFlyweight.RequestHeaderTypeId == 13 && specificRequestHeaderType.Value == AvailableRequestHeaderType.user_agent && isSpecificRequestHeaderTypeNegated;
								if (flag15)
								{
									continue;
								}
							}
							// Macro composition runs only when a host segment was matched and the
							// header has sequential values; otherwise the fixed header string is
							// used.
							bool flag16 = matchingHostSegments == null || matchingHostSegments.Length == 0 || 0 == feederAssociatedRequestHeaderFlyweight.CountSequentialListDictionary;
							if (flag16)
							{
								value = feederAssociatedRequestHeaderFlyweight.GetHeaderString();
							}
							else
							{
								value = SyntheticNodeMacroUtility.ComposeData(feederAssociatedRequestHeaderFlyweight.RequestValue, new DateTime?(DateTime.MinValue), this, 0, feederAssociatedRequestHeaderFlyweight.SequentialListDictionary, false, childUrl, null, true, false);
								bool flag17 = value != null;
								if (flag17)
								{
									value = feederAssociatedRequestHeaderFlyweight.GetHeaderString(value);
								}
							}
							// Any configured Connection header is dropped here so that only the
							// HawkConstant value appended below can set it.
							bool flag18 = value != null && -1 == value.IndexOf("Connection:", StringComparison.OrdinalIgnoreCase);
							if (flag18)
							{
								stringBuilder.Append(value);
							}
						}
					}
				}
				bool flag19 = this._insightRequestHeader != null;
				if (flag19)
				{
					// The insight header is added for an unfiltered request, or when all but the
					// user agent are wanted, so it is treated as part of the non-user-agent set.
					bool flag20 = specificRequestHeaderType == null || (specificRequestHeaderType.Value == AvailableRequestHeaderType.user_agent && isSpecificRequestHeaderTypeNegated);
					if (flag20)
					{
						stringBuilder.Append(this._insightRequestHeader);
					}
				}
				else
				{
					// A request for the user agent alone, with no configured one, falls back to
					// the emulated user agent string or to one derived from its type.
					bool flag21 = 0 == stringBuilder.Length && specificRequestHeaderType != null && specificRequestHeaderType.Value == AvailableRequestHeaderType.user_agent && !isSpecificRequestHeaderTypeNegated;
					if (flag21)
					{
						bool flag22 = !string.IsNullOrEmpty(this._emulatedPlusUserAgentString);
						if (flag22)
						{
							stringBuilder.Append(this._emulatedPlusUserAgentString);
						}
						else
						{
							stringBuilder.Append(GetUserAgentString(this._emulatedPlusUserAgentType));
						}
					}
				}
				bool flag23 = useConnectionClose;
				if (flag23)
				{
					stringBuilder.Append(HawkConstant.RequestHeaderConnectionClose);
				}
				result = stringBuilder.ToString();
			}
			return result;
		}

		public string GetRequestHeadersString()
		{
			string text = null;
			return this.GetRequestHeadersString(false, null, null, false, ref text);
		}

		public string GetRequestHeadersString(bool useConnectionClose)
		{
			string text = null;
			return this.GetRequestHeadersString(useConnectionClose, null, null, false, ref text);
		}

		public string GetRequestHeadersString(bool useConnectionClose, string childUrl)
		{
			string text = null;
			return this.GetRequestHeadersString(useConnectionClose, childUrl, null, false, ref text);
		}

		public string GetRequestHeadersString(string childUrl, ref string matchingHostSegments)
		{
			return this.GetRequestHeadersString(false, childUrl, null, false, ref matchingHostSegments);
		}

		public string GetRequestHeadersString(bool useConnectionClose, string childUrl, AvailableRequestHeaderType? specificRequestHeaderType, bool isSpecificRequestNegated)
		{
			string text = null;
			return this.GetRequestHeadersString(useConnectionClose, childUrl, specificRequestHeaderType, isSpecificRequestNegated, ref text);
		}

		public string GetRequestHeadersStringAndUrl(ref string host, ref string url, out bool didHostChange)
		{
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
			bool flag;
			return this.GetRequestHeadersStringAndUrlForRoot(ref url, isFullBrowser, out flag);
		}

		/// <summary>
		/// Root-page headers for url. A full browser asks only for type other. When the Host header
		/// differs from the URL host, url and host are rewritten in place and didHostChange is set.
		/// </summary>
		public string GetRequestHeadersStringAndUrlForRoot(ref string url, bool isFullBrowser, out bool didHostChange)
		{
			string text = null;
			string host = UrlUtility.GetHostFromUrl(url);
			AvailableRequestHeaderType? availableRequestHeaderType = null;
			bool flag = isFullBrowser;
			if (flag)
			{
				availableRequestHeaderType = new AvailableRequestHeaderType?(AvailableRequestHeaderType.other);
			}
			string requestHeadersString = this.GetRequestHeadersString(false, null, availableRequestHeaderType, false);
			bool flag2 = false;
			didHostChange = (host != null && ValidateHostRequestHeader(ref requestHeadersString, ref host, url, out flag2));
			bool flag3 = didHostChange;
			if (flag3)
			{
				// text is always null here, so FinalizeHostUrl gets no header string from this
				// path.
				FinalizeHostUrl(ref host, ref url, text, flag2);
			}
			return requestHeadersString;
		}

		/// <summary>
		/// Returns post data only when set. It defaults to the url-encoded form. The raw data is
		/// used when a Content-Type header is present and its value does not begin with
		/// application/x-www-form-urlencoded.
		/// </summary>
		public string GetRequestPostDataViaHeaders(string headers)
		{
			string text = null;
			bool flag = !string.IsNullOrEmpty(this._requestPostData);
			if (flag)
			{
				text = RequestPostDataUrlEncoded;
				string header = HttpHeaderUtility.GetHeader("Content-Type:", headers);
				bool flag2 = !string.IsNullOrEmpty(header);
				if (flag2)
				{
					// 13 is the length of "Content-Type:", so this strips the header name and
					// keeps the value.
					header = header.Substring(13).Trim();
					bool flag3 = header.IndexOf("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase) != 0;
					if (flag3)
					{
						text = this._requestPostData;
					}
				}
			}
			return text;
		}

		public byte[] GetRequestPostDataBytes(string requestPostData = null, ILogger log = null, bool throwException = true)
		{
			bool flag = string.IsNullOrEmpty(requestPostData);
			if (flag)
			{
				requestPostData = this._requestPostData;
			}
			return GetRequestPostDataBytes(this._requestPostDataFormatType, requestPostData, log, throwException);
		}

		/// <summary>
		/// Same lookup as GetRequestHeadersString but returns the matched entry itself. Assumes
		/// PopulateChildHostPatternRequestHeaders has run, since the dictionary is read without a
		/// null check.
		/// </summary>
		private SyntheticNodeTest.RegexRequestHeaders GetRegexRequestHeaders(string childUrl, ref string matchingHostSegments)
		{
			SyntheticNodeTest.RegexRequestHeaders result = null;
			bool flag = childUrl == null;
			if (flag)
			{
				this._dictionaryChildHostRequestHeaders.TryGetValue(string.Empty, out result);
			}
			else
			{
				bool flag2 = this._listChildHostPatternRequestHeaders != null;
				if (flag2)
				{
					string hostFromUrl = UrlUtility.GetHostFromUrl(childUrl);
					int count = this._listChildHostPatternRequestHeaders.Count;
					lock (this._lockRequestHeaders)
					{
						// With block rules present the per-host cache is also skipped, so each URL
						// is matched on its own.
						bool flag3 = this._hasChildHostPatternsWithPaths || this._hasRequestsWithBlock;
						bool flag4 = flag3 || !this._dictionaryChildHostRequestHeaders.TryGetValue(hostFromUrl, out result);
						if (flag4)
						{
							for (int i = 0; i < count; i++)
							{
								SyntheticNodeTest.RegexRequestHeaders regexRequestHeaders = this._listChildHostPatternRequestHeaders[i];
								bool flag5 = regexRequestHeaders != null && regexRequestHeaders.IsMatch(childUrl, ref matchingHostSegments);
								if (flag5)
								{
									result = regexRequestHeaders;
									break;
								}
							}
							bool flag6 = !flag3;
							if (flag6)
							{
								this._dictionaryChildHostRequestHeaders.Add(hostFromUrl, result);
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// A cheap flag check comes first, so tests without block rules never do a regex lookup.
		/// </summary>
		public bool IsRequestBlocked(string childUrl)
		{
			bool flag = !this._hasRequestsWithBlock;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				string text = null;
				SyntheticNodeTest.RegexRequestHeaders regexRequestHeaders = this.GetRegexRequestHeaders(childUrl, ref text);
				bool flag2 = regexRequestHeaders == null;
				if (flag2)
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
		/// delayMSec is written only when an entry is found, and is left as passed otherwise; true
		/// only for a positive delay.
		/// </summary>
		public bool IsRequestDelayed(string childUrl, ref int delayMSec)
		{
			bool flag = !this._hasRequestsWithDelay;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				bool flag2 = false;
				string text = null;
				SyntheticNodeTest.RegexRequestHeaders regexRequestHeaders = this.GetRegexRequestHeaders(childUrl, ref text);
				bool flag3 = regexRequestHeaders != null;
				if (flag3)
				{
					delayMSec = regexRequestHeaders.RequestDelayMSec;
					flag2 = (0 < delayMSec);
				}
				result = flag2;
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
		/// With matchAny false, the child-host pattern must equal childHost case-insensitively, and
		/// a null pattern equals null or empty. Type 11 also needs the header name to equal
		/// customHeaderKey.
		/// </summary>
		public bool HasRequestHeader(AvailableRequestHeaderType requestHeaderType, string customHeaderKey, string childHost, bool matchAny)
		{
			bool result = false;
			byte countRequestHeaders = this.CountRequestHeaders;
			for (byte b = 0; b < countRequestHeaders; b += 1)
			{
				FeederAssociatedRequestHeaderFlyweight feederAssociatedRequestHeaderFlyweight = this._listRequestHeaders[(int)b];
				bool flag = feederAssociatedRequestHeaderFlyweight.RequestHeaderTypeId == (byte)requestHeaderType;
				if (flag)
				{
					bool flag2 = !matchAny;
					if (flag2)
					{
						string text = feederAssociatedRequestHeaderFlyweight.ChildHostPattern ?? string.Empty;
						bool flag3 = !string.Equals(text, childHost ?? string.Empty, StringComparison.OrdinalIgnoreCase);
						if (flag3)
						{
							continue;
						}
					}
					bool flag4 = feederAssociatedRequestHeaderFlyweight.RequestHeaderTypeId != 11 || string.Equals(feederAssociatedRequestHeaderFlyweight.HeaderName, customHeaderKey, StringComparison.OrdinalIgnoreCase);
					if (flag4)
					{
						result = true;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Only headers without a child-host pattern are returned; an empty match gives null, not
		/// an empty list.
		/// </summary>
		public IList<FeederAssociatedRequestHeaderFlyweight> GetRequestHeaders(AvailableRequestHeaderType requestHeaderType)
		{
			List<FeederAssociatedRequestHeaderFlyweight> list = new List<FeederAssociatedRequestHeaderFlyweight>();
			byte countRequestHeaders = this.CountRequestHeaders;
			for (byte b = 0; b < countRequestHeaders; b += 1)
			{
				FeederAssociatedRequestHeaderFlyweight feederAssociatedRequestHeaderFlyweight = this._listRequestHeaders[(int)b];
				bool flag = feederAssociatedRequestHeaderFlyweight.RequestHeaderTypeId == (byte)requestHeaderType && string.IsNullOrEmpty(feederAssociatedRequestHeaderFlyweight.ChildHostPattern);
				if (flag)
				{
					list.Add(feederAssociatedRequestHeaderFlyweight);
				}
			}
			bool flag2 = 0 >= list.Count;
			IList<FeederAssociatedRequestHeaderFlyweight> result;
			if (flag2)
			{
				result = null;
			}
			else
			{
				result = list;
			}
			return result;
		}

		/// <summary>
		/// True when any header has type 15, or when transactional post data matches the set-header
		/// block regex.
		/// </summary>
		public bool IsRequestBlockDetected()
		{
			bool flag = false;
			byte countRequestHeaders = this.CountRequestHeaders;
			for (int i = 0; i < (int)countRequestHeaders; i++)
			{
				flag = (this._listRequestHeaders[i].RequestHeaderTypeId == 15);
				bool flag2 = flag;
				if (flag2)
				{
					break;
				}
			}
			bool flag3 = !flag && this.IsTransactionalTestWithRequestPostData;
			if (flag3)
			{
				Match match = RegexSetHeaderRequestBlock.Match(this._requestPostData);
				flag = match.Success;
			}
			return flag;
		}

		/// <summary>
		/// Runs once, since a non-null dictionary marks it as done. Every derived field is reset
		/// first, so state from the header list never mixes with earlier results. Sorting first
		/// fixes the order of patterns, and so which pattern wins the first match.
		/// </summary>
		public void PopulateChildHostPatternRequestHeaders()
		{
			bool flag = this._dictionaryChildHostRequestHeaders != null;
			if (!flag)
			{
				this._dictionaryChildHostRequestHeaders = new Dictionary<string, SyntheticNodeTest.RegexRequestHeaders>();
				this._listDnsPreparedRegexOverrides = null;
				this._dnsResolverOverride = null;
				this._hasChildHostPatternsWithPaths = false;
				this._hasRequestsWithBlock = false;
				this._hasRequestsWithDelay = false;
				this._insightRequestHeader = this.GetInsightRequestHeader();
				this._listChildHostPatternRequestHeaders = null;
				byte countRequestHeaders = this.CountRequestHeaders;
				bool flag2 = countRequestHeaders == 0;
				if (!flag2)
				{
					this._listRequestHeaders.Sort();
					Dictionary<string, RegexRequestHeaders> dictionary = new Dictionary<string, RegexRequestHeaders>();
					List<RegexRequestHeaders> list = new List<RegexRequestHeaders>();
					for (byte b = 0; b < countRequestHeaders; b += 1)
					{
						FeederAssociatedRequestHeaderFlyweight feederAssociatedRequestHeaderFlyweight = this._listRequestHeaders[(int)b];
						string text = feederAssociatedRequestHeaderFlyweight.ChildHostPattern ?? string.Empty;
						bool flag3 = string.IsNullOrEmpty(text);
						// Type 14 entries are DNS overrides keyed by pattern; they need both a
						// pattern and a value and are never used as headers.
						if (feederAssociatedRequestHeaderFlyweight.RequestHeaderTypeId == 14)
						{
							bool flag4 = !string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(feederAssociatedRequestHeaderFlyweight.RequestValue);
							if (flag4)
							{
								bool flag5 = this._dictionaryDnsOverrides == null;
								if (flag5)
								{
									this._dictionaryDnsOverrides = new Dictionary<string, string>();
								}
								// The indexer lets a later duplicate pattern replace the
								// dictionary value, yet both entries stay in the regex list.
								this._dictionaryDnsOverrides[text] = feederAssociatedRequestHeaderFlyweight.RequestValue;
								Regex regex = StringUtility.OptimizeRegularExpression(text, RegexOptions.None, false);
								bool flag6 = regex != null;
								if (flag6)
								{
									bool flag7 = this._listDnsPreparedRegexOverrides == null;
									if (flag7)
									{
										this._listDnsPreparedRegexOverrides = new List<KeyValuePair<Regex, string>>();
									}
									this._listDnsPreparedRegexOverrides.Add(new KeyValuePair<Regex, string>(regex, feederAssociatedRequestHeaderFlyweight.RequestValue));
								}
							}
						}
						else
						{
							bool flag8 = feederAssociatedRequestHeaderFlyweight.RequestHeaderTypeId == 17 && flag3 && !string.IsNullOrEmpty(feederAssociatedRequestHeaderFlyweight.RequestValue);
							if (flag8)
							{
								// An IPv6 resolver (16 address bytes) is dropped when IPv6 is not
								// enabled on this machine; a value that fails to parse also leaves
								// it null.
								bool flag16 = IPAddress.TryParse(feederAssociatedRequestHeaderFlyweight.RequestValue, out this._dnsResolverOverride) && this._dnsResolverOverride.GetAddressBytes().Length == 16 && !MonitorNetworkData.IsIPv6Enabled;
								if (flag16)
								{
									this._dnsResolverOverride = null;
								}
							}
							else
							{
								bool flag9 = flag3;
								if (flag9)
								{
									RegexRequestHeaders regexRequestHeaders;
									bool flag10 = !this._dictionaryChildHostRequestHeaders.TryGetValue(text, out regexRequestHeaders);
									IList<FeederAssociatedRequestHeaderFlyweight> list2;
									if (flag10)
									{
										list2 = new List<FeederAssociatedRequestHeaderFlyweight>();
										regexRequestHeaders = new RegexRequestHeaders(null, list2);
										this._dictionaryChildHostRequestHeaders.Add(text, regexRequestHeaders);
										list.Add(regexRequestHeaders);
									}
									else
									{
										list2 = regexRequestHeaders.ListRequestHeaders;
									}
									list2.Add(feederAssociatedRequestHeaderFlyweight);
								}
								else
								{
									// A pattern that throws while being built is skipped, so one
									// bad pattern does not stop the rest.
									try
									{
										RegexRequestHeaders regexRequestHeaders2;
										bool flag11 = !dictionary.TryGetValue(text, out regexRequestHeaders2);
										IList<FeederAssociatedRequestHeaderFlyweight> list2;
										if (flag11)
										{
											list2 = new List<FeederAssociatedRequestHeaderFlyweight>();
											regexRequestHeaders2 = new RegexRequestHeaders(text, list2);
											bool hasRegex = regexRequestHeaders2.HasRegex;
											if (hasRegex)
											{
												list.Add(regexRequestHeaders2);
												bool flag12 = !regexRequestHeaders2.IsHostPatternOnly;
												if (flag12)
												{
													this._hasChildHostPatternsWithPaths = true;
												}
											}
											else
											{
												// A pattern with no usable regex is still recorded
												// as null, in both the dictionary and the ordered
												// list, so it is not retried. The next header with
												// the same pattern will then fail on the null entry
												// and be caught.
												regexRequestHeaders2 = null;
											}
											dictionary.Add(text, regexRequestHeaders2);
											bool flag13 = this._listChildHostPatternRequestHeaders == null;
											if (flag13)
											{
												this._listChildHostPatternRequestHeaders = new List<RegexRequestHeaders>();
											}
											this._listChildHostPatternRequestHeaders.Add(regexRequestHeaders2);
										}
										else
										{
											list2 = regexRequestHeaders2.ListRequestHeaders;
										}
										feederAssociatedRequestHeaderFlyweight.InitializeSequentialListDictionary();
										list2.Add(feederAssociatedRequestHeaderFlyweight);
									}
									catch (Exception)
									{
									}
								}
							}
						}
					}
					// Prepare runs after every header is grouped, and the block and delay flags
					// come from the prepared entries.
					int count = list.Count;
					for (int i = 0; i < count; i++)
					{
						RegexRequestHeaders regexRequestHeaders3 = list[i];
						regexRequestHeaders3.Prepare();
						bool flag14 = !this._hasRequestsWithBlock && regexRequestHeaders3.HasRequestBlock;
						if (flag14)
						{
							this._hasRequestsWithBlock = true;
						}
						bool flag15 = !this._hasRequestsWithDelay && 0 < regexRequestHeaders3.RequestDelayMSec;
						if (flag15)
						{
							this._hasRequestsWithDelay = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// A single-line summary for logs; the report window shows only when set.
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
			bool flag = !reportWindowTime.Equals(DateTime.MinValue);
			if (flag)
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
			bool flag2 = this._emulatedPlusUserAgentType != AvailableUserAgentType.none;
			if (flag2)
			{
				stringBuilder.AppendFormat(CultureInfo.InvariantCulture, ", ua={0}", new object[]
				{
					this._emulatedPlusUserAgentType
				});
			}
			return stringBuilder.ToString();
		}

		public string GetDetails()
		{
			StringBuilder stringBuilder = new StringBuilder();
			byte countAlertGroupItems = this.CountAlertGroupItems;
			for (byte b = 0; b < countAlertGroupItems; b += 1)
			{
				bool flag = 0 < b;
				if (flag)
				{
					stringBuilder.Append("\r\n");
				}
				else
				{
					stringBuilder.Append("<< ALERT-GROUP-ITEMS >>\r\n");
				}
				stringBuilder.Append(this._listAlertGroupItems[(int)b].ToString());
			}
			countAlertGroupItems = this.CountApiRealTimeSummaryAlertGroupItems;
			for (byte b = 0; b < countAlertGroupItems; b += 1)
			{
				bool flag2 = 0 < b;
				if (flag2)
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
				bool flag3 = 0 < b;
				if (flag3)
				{
					stringBuilder.Append("\r\n");
				}
				else
				{
					bool flag4 = 0 < stringBuilder.Length;
					if (flag4)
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
				bool flag5 = 0 < b;
				if (flag5)
				{
					stringBuilder.Append("\r\n");
				}
				else
				{
					bool flag6 = 0 < stringBuilder.Length;
					if (flag6)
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
			return resultsData != null && resultsData.HasLoadedIgnoreResponseFailures && ((this.DoCaptureSnapshotFinal || this.DoCaptureSnapshotFinalOnError) && (lastStepHasErrorAny || resultsData.HasError) || (this.DoCaptureSnapshotFinalOnErrorPage && (lastStepHasErrorPage || resultsData.HasErrorPage)));
		}

		/// <summary>
		/// A scheduled test expires once more than one run interval has passed since its expected
		/// run, or since its report window when that is unset. For example, expected at 10:00 with
		/// a 5-minute interval gives expiry after 10:05. An instant test expires 5 minutes after
		/// creation. A missing time means never expired.
		/// </summary>
		public bool HasTestExpired(DateTime utcNow)
		{
			bool result = false;
			bool flag = !this.IsInstantaneousTest;
			if (flag)
			{
				bool flag2 = 0 < this._runMinutesFrequency && !this._reportWindowTime.Equals(DateTime.MinValue);
				if (flag2)
				{
					DateTime adjustedTimestamp = GetAdjustedTimestamp(this._actualRuntimeSpanOffset, utcNow);
					DateTime expectedRuntime = (!this._expectedRuntime.Equals(DateTime.MinValue)) ? this._expectedRuntime : this._reportWindowTime;
					DateTime d2 = expectedRuntime.AddMinutes((double)this._runMinutesFrequency);
					result = (d2 < adjustedTimestamp);
				}
			}
			else
			{
				bool flag4 = !this._creationTime.Equals(DateTime.MinValue);
				if (flag4)
				{
					result = (this._creationTime.AddMinutes(5.0) < utcNow);
				}
			}
			return result;
		}

		/// <summary>
		/// Pulls a run time that lies far from the expected run back toward it, and logs each
		/// change. Early by 2 or more minutes: -3 gives -3+3-1, which is +2 minutes, so it lands 1
		/// minute early. Late with an interval over 1: 12 minutes late becomes 5 minutes late. Late
		/// with an interval of 1: 4 minutes late becomes 1 minute late.
		/// </summary>
		public DateTime GetAdjustedActualRuntime(DateTime timestamp)
		{
			DateTime adjustedTimestamp = GetAdjustedTimestamp(this._actualRuntimeSpanOffset, timestamp);
			bool flag = !this._expectedRuntime.Equals(DateTime.MinValue);
			if (flag)
			{
				DateTime dateTime2 = adjustedTimestamp;
				TimeSpan timeSpan = adjustedTimestamp - this._expectedRuntime;
				double totalMinutes = timeSpan.TotalMinutes;
				// Floor makes 90 seconds early count as -2, not -1.
				int num = (int)Math.Floor(totalMinutes);
				bool flag3 = num <= -2;
				if (flag3)
				{
					dateTime2 = adjustedTimestamp.AddMinutes((double)(-(double)num - 1.0));
				}
				else
				{
					bool flag4 = this._runMinutesFrequency > 1;
					if (flag4)
					{
						bool flag5 = num >= 10;
						if (flag5)
						{
							dateTime2 = adjustedTimestamp.AddMinutes((double)(-(double)(num - 5)));
						}
					}
					else
					{
						bool flag6 = num >= 2;
						if (flag6)
						{
							dateTime2 = adjustedTimestamp.AddMinutes((double)(-(double)(num - 1)));
						}
					}
				}
				bool flag7 = !dateTime2.Equals(adjustedTimestamp);
				if (flag7)
				{
					LoggerSingleton.Log?.Warn("SyntheticNodeTest.GetAdjustedActualRuntime - {0}, changed from {1} to {2}", new object[]
					{
						string.Format(CultureInfo.InvariantCulture, "id={0}", new object[]
						{
							this.TestKey
						}),
						DateTimeUtility.GetString(adjustedTimestamp, DateTimeUtility.Format.DateTimeSortable),
						DateTimeUtility.GetString(dateTime2, DateTimeUtility.Format.DateTimeSortable)
					});
					adjustedTimestamp = dateTime2;
				}
			}
			return adjustedTimestamp;
		}

		public bool FindDivisionInsightIndicator(string token, out int id)
		{
			bool result = false;
			id = 0;
			bool flag = 0 < this.CountDivisionInsightIndicators;
			if (flag)
			{
				// Keys are looked up trimmed and in lower case, and null becomes empty.
				token = ((token != null) ? token.Trim().ToLowerInvariant() : string.Empty);
				result = this._dictionaryDivisionInsightIndicators.TryGetValue(token, out id);
			}
			return result;
		}

		public bool FindDivisionInsightTracepoint(string token, out int id)
		{
			bool result = false;
			id = 0;
			bool flag = 0 < this.CountDivisionInsightTracepoints;
			if (flag)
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
			bool flag = this._dictionaryFileReferences != null;
			if (flag)
			{
				result = this._dictionaryFileReferences.TryGetValue(referenceName, out fileReference);
			}
			return result;
		}

		/// <summary>
		/// Builds the list once, unless no pattern is set; then it builds again on each call from
		/// finalUrl, and the list keeps growing. A pattern not in regex format is split on commas
		/// and semicolons, and blank parts are dropped. Errors are logged, not thrown.
		/// </summary>
		public void PrepareSelfZoneRegexes(string finalUrl = null)
		{
			ILogger log = LoggerSingleton.Log;
			string[] array = null;
			string text = null;
			int num = 0;
			bool flag = string.IsNullOrEmpty(this._selfZonePattern);
			bool flag2 = this._listSelfZoneRegexes == null;
			if (flag2)
			{
				this._listSelfZoneRegexes = new List<RegexPair>();
			}
			else
			{
				bool flag3 = !flag;
				if (flag3)
				{
					return;
				}
			}
			try
			{
				bool flag4 = flag;
				if (flag4)
				{
					bool flag5 = !string.IsNullOrEmpty(finalUrl);
					if (flag5)
					{
						this.PrepareSelfZoneRegexesForAutomaticMatch(this._listSelfZoneRegexes, finalUrl);
					}
				}
				else
				{
					bool flag6 = this._isSelfZonePatternInRegexFormat;
					if (flag6)
					{
						this._listSelfZoneRegexes.Add(new RegexPair(this._selfZonePattern, this._selfZoneRegexFlags, true));
					}
					else
					{
						array = this._selfZonePattern.Split(new char[]
						{
							',',
							';'
						});
						num = ((array != null) ? array.Length : 0);
						for (int i = 0; i < num; i++)
						{
							text = array[i].Trim();
							bool flag7 = !string.IsNullOrEmpty(text);
							if (flag7)
							{
								this._listSelfZoneRegexes.Add(new RegexPair(text, this._selfZoneRegexFlags, false));
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				string text2 = this.IsInstantaneousTest ? "inst_" : string.Empty;
				long text3 = this.IsInstantaneousTest ? this._instantaneousId : this._testId;
				log.Error("{0}.PrepareSelfZoneRegexes - {1}id={2}, unable to generate a list of self-zone regex(es),", new object[]
				{
					base.GetType().Name,
					text2,
					text3
				});
				log.Exception(ex, log.OptionsError | LoggerOptions.IncludeStackTrace, LoggerLevel.Normal, null, new object[0]);
			}
		}
	}
}
