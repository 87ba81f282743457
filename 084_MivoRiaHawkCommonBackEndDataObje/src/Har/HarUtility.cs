/*
 * Converts the entries, pages and timings of a HAR (HTTP Archive) capture into
 * SyntheticNodeWaterfallMetric objects and SyntheticNodeTestResultsData. AssignPage sets
 * ActualRuntime, which AssignEntry subtracts from each entry's start time, so pages must be
 * assigned before their entries. AssignEntry runs AssignRequest, then AssignResponse and
 * AssignTimings only if the request was accepted, then AssignEntryError and AssignEntryInsight.
 * Caller-owned dictionaries carry state from one entry to the next: connection IDs to indexes,
 * URLs to metrics for referer, initiator and cache lookups, and redirect targets to the metric
 * that redirected. AssignResponse records a redirect target and the AssignRequest of a later entry
 * consumes it to link the chain.
 */
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Har
{
	/// <summary>
	/// HAR Utilities.
	/// </summary>
	public static class HarUtility
	{
		/// <summary>
		/// Error strings matched against HarEntry.Error in AssignEntryError. The constants from
		/// here through ErrorHttpPostFailure are compared with the default case-sensitive
		/// string.Equals.
		/// </summary>
		private const string ErrorTimeoutTest = "timeout_test";
		private const string ErrorTransactionExpectedNextStep = "transaction_expected_next_step";
		private const string ErrorTransactionStepItemFailure = "transaction_step_item_failure";
		private const string ErrorTransactionInvalidNavigation = "transaction_invalid_navigation";
		private const string ErrorTransactionNoNavigationOnFirstStep = "transaction_no_navigation_on_first_step";
		private const string ErrorTransactionNoSteps = "transaction_no_steps";
		private const string ErrorTransactionTooManySteps = "transaction_too_many_steps";
		private const string ErrorTransactionTooMuchTime = "transaction_too_much_time";
		private const string ErrorTooManyBytesTest = "too_many_bytes_test";
		private const string ErrorTooManyBytesUrl = "too_many_bytes_url";
		private const string ErrorTooManyBytesTestFromObjectUrl = "too_many_bytes_test_from_object_url";
		private const string ErrorTooManyUrls = "too_many_urls";
		private const string ErrorHttpPostFailure = "http_post_failure";
		/// <summary>
		/// From here on, comparisons ignore case, so the mixed upper and lower casing of these
		/// net:: strings does not affect matching.
		/// </summary>
		private const string ErrorProxyConnection = "net::err_proxy_connection_failed";
		private const string ErrorTooManyRedirects = "net::err_too_many_redirects";
		private const string ErrorBlockedByClient = "net::ERR_BLOCKED_BY_CLIENT";
		private const string ErrorBlockedByResponse = "net::ERR_BLOCKED_BY_RESPONSE";
		private const string ErrorNetworkChanged = "net::ERR_NETWORK_CHANGED";
		private const string ErrorSpdyProtocolError = "net::ERR_SPDY_PROTOCOL_ERROR";
		private const string ErrorInsufficientResources = "net::ERR_INSUFFICIENT_RESOURCES";
		private const string ErrorFailed = "net::ERR_FAILED";
		private const string ErrorHttp2ProtocolError = "net::ERR_HTTP2_PROTOCOL_ERROR";
		private const string ErrorSpdyClientRefusedStream = "net::ERR_SPDY_CLIENT_REFUSED_STREAM";
		private const string ErrorInterstitialPage = "error_interstitial_shown";
		private const string ErrorFileDownloadRejection = "file_download_rejection";
		private const string ErrorUnknown = "error_unknown";

		/// <summary>
		/// Keys in an entry's JSON object read by AssignEntryInsight. "tra" holds string dimensions
		/// and "ind" holds numeric metrics, each keyed by an integer written as a string.
		/// </summary>
		internal const string JsonKeyEntryInsightIndicators = "ind";
		internal const string JsonKeyEntryInsightTracepoints = "tra";

		/// <summary>
		/// Maps the character that follows a backslash to the character it stands for. It is filled
		/// by the static constructor and read only by UnescapeHttpResponseContent.
		/// </summary>
		private static readonly Dictionary<char, char> DictionaryEscapeCharacterReplacements;

		/// <summary>
		/// Returns false when AssignRequest rejects the request (non-http scheme or an over-long
		/// redirect chain) and the entry carries no error string. An error string always makes the
		/// result true. Only entry is null-checked; the metric, the results and the dictionaries
		/// are dereferenced directly.
		/// </summary>
		public static bool AssignEntry(HarEntry entry, SyntheticNodeWaterfallMetric metric, SyntheticNodeTestResultsData resultsData, IDictionary<string, short> dictionaryConnections, IDictionary<string, SyntheticNodeWaterfallMetric> dictionaryUrls, IDictionary<string, SyntheticNodeWaterfallMetric> dictionaryUrlsRedirecting, SyntheticNodeTest test, out bool isRedirect, ILogger log = null)
		{
			if (null == entry)
				throw new ArgumentNullException(nameof(entry));

			// MinValue means the entry has no start time, and then both StartedDateTime and
			// StartTimeMSec keep their previous values.
			var startedDateTime = entry.StartedDateTime;
			if (DateTime.MinValue != startedDateTime)
			{
				// Offset from the run start that AssignPage stored; an entry 1.25 s after page
				// start passes 1.25 seconds to GetTimingMSec.
				var timeSpan = startedDateTime - resultsData.ActualRuntime;
				metric.StartedDateTime = startedDateTime;
				metric.StartTimeMSec = BaseWaterfallMetric.GetTimingMSec(timeSpan.TotalSeconds, false);
			}

			var connection = entry.Connection;
			if (null != connection)
			{
				// Connections are numbered from 1 in order of first appearance: the first distinct
				// ID gets 1, the next gets 2, and a repeated ID reuses its index.
				if (!dictionaryConnections.TryGetValue(connection, out var connectionIndex))
				{
					connectionIndex = (short)(dictionaryConnections.Count + 1);
					dictionaryConnections[connection] = connectionIndex;
				}
				metric.ConnectionIndex = connectionIndex;
			}

			var ipAddress = entry.ServerIPAddress;
			if (null != ipAddress)
			{
				// An address string that does not parse leaves metric.Address unchanged.
				if (IPAddress.TryParse(ipAddress, out var ip))
					metric.Address = ip;
			}

			// request
			var assignRequestSuccess = true;
			// Must be assigned before any use because it is an out parameter; it stays false when
			// the entry has no request.
			isRedirect = false;
			var allowIsCachedCheck = false;
			var request = entry.Request;
			if (null != request)
			{
				if ((null == ipAddress) && !string.IsNullOrEmpty(request.Url))
				{
					if (Uri.TryCreate(request.Url, UriKind.Absolute, out var requestUri))
					{
						if (null != requestUri && IPAddress.TryParse(requestUri.Host, out var ip))
						{
							entry.ServerIPAddress = ip.ToString();
							metric.Address = ip;
						}
					}
				}

				// On rejection, the response, the timings and the URL registration below are all
				// skipped.
				if (!AssignRequest(request, metric, resultsData, dictionaryUrls, dictionaryUrlsRedirecting, test, out isRedirect, out allowIsCachedCheck))
				{
					assignRequestSuccess = false;
				}
			}

			// if AssignRequest failed, skip these methods that require the request to succeed the first time
			if (assignRequestSuccess)
			{
				// response
				var response = entry.Response;
				// AssignResponse may set IsCached, which the branch below reads, and AssignTimings
				// must run before that branch zeroes cached timings, or the timings would be
				// written back.
				if (null != response)
					AssignResponse(response, metric, dictionaryUrlsRedirecting, test);

				// timings
				var timings = entry.Timings;
				if (null != timings)
					AssignTimings(timings, metric);

				// cached metrics do not belong in the dictionary
				if (!metric.IsCached)
				{
					// cancelled metrics do not belong in the dictionary
					if (!metric.IsCancelledError)
					{
						// keep track of all the URLs this entry reported (excluding cancelled entries)
						if (!string.IsNullOrEmpty(request?.Url))
						{
							// The fragment is stripped so that referer and initiator lookups find
							// the entry; a '#' at index 0 is kept. A later entry with the same URL
							// replaces the earlier one.
							var url = request.Url;
							var indexOfHash = url.IndexOf('#');
							if (0 < indexOfHash)
								url = url.Substring(0, indexOfHash);
							dictionaryUrls[url] = metric;
						}
					}
					else if (0 == metric.ReturnCode)
					{
						// A cancelled request that never got a status code has no received data,
						// so its receive time is cleared.
						metric.ReceiveTimeMSec = 0;
					}
				}
				else
				{
					// cached metrics should have all their timings zeroed out
					metric.Address            = null;
					metric.DnsTimeMSec        = 0;
					metric.ConnectTimeMSec    = 0;
					metric.SslTimeMSec        = 0;
					metric.SendTimeMSec       = 0;
					metric.WaitTimeMSec       = 0;
					metric.ReceiveTimeMSec    = 0;
				}
			}

			// Runs even when the request was rejected, and after the timings so that abort
			// handling can zero later phases; an entry with an error string is reported as
			// successful.
			if (AssignEntryError(entry, metric, log))
				assignRequestSuccess = true;

			// now export the page ID
			if (entry.IsRoot)
				metric.IsRoot = true;

			// export custom data dimensions and metrics
			AssignEntryInsight(entry.JsonReader, metric);

			return assignRequestSuccess;
		}

		/// <summary>
		/// Missing JSON, a missing key or a non-object value adds nothing. Keys that are not
		/// integers are skipped. For example {"tra":{"3":"cart"},"ind":{"1":2.5}} adds dimension 3
		/// = "cart" and metric 1 = 2.5. Empty strings are skipped, and integer values are read
		/// through FloatObject.
		/// </summary>
		internal static void AssignEntryInsight(JsonObject jsonReader, ISyntheticNodeInsightData insightData)
		{
			var dictionaryObjectRoot = jsonReader?.DictionaryObject;
			if (null != dictionaryObjectRoot)
			{
				if (dictionaryObjectRoot.TryGetValue(JsonKeyEntryInsightTracepoints, out var value))
				{
					var dictionaryTracepoints = value.DictionaryObject;
					if (null != dictionaryTracepoints)
					{
						foreach (var pair in dictionaryTracepoints)
						{
							if (int.TryParse(pair.Key, out var index))
							{
								var jsonValue = pair.Value;
								if (jsonValue.IsString)
								{
									var stringValue = pair.Value.StringObject;
									if (!string.IsNullOrEmpty(stringValue))
										insightData.AddCustomDataDimension(index, stringValue);
								}
							}
						}
					}
				}

				if (dictionaryObjectRoot.TryGetValue(JsonKeyEntryInsightIndicators, out value))
				{
					var dictionaryTracepoints = value.DictionaryObject;
					if (null != dictionaryTracepoints)
					{
						foreach (var pair in dictionaryTracepoints)
						{
							if (int.TryParse(pair.Key, out var index))
							{
								var jsonValue = pair.Value;
								if (jsonValue.IsFloat || jsonValue.IsInteger)
								{
									var floatValue = jsonValue.FloatObject;

									insightData.AddCustomDataMetric(index, floatValue);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Must run before the page's entries, because ActualRuntime is the base for their
		/// StartTimeMSec. PageTimings is dereferenced without a null check.
		/// </summary>
		public static void AssignPage(HarPage page, SyntheticNodeTestResultsData resultsData)
		{
			if (null == page)
				throw new ArgumentNullException(nameof(page));

			resultsData.ActualRuntime = page.StartedDateTime;

			var pageTimingsList = page.PageTimings;
			var count = pageTimingsList.Count;
			if (0 < count)
			{
				// if there are multiple page timings assume zero based index 0 is the main page
				var pageTimings = pageTimingsList[0];
				AssignPageTimings(pageTimings, resultsData);
			}
		}

		/// <summary>
		/// Some values pass through ConvertTimingToSyntheticNodeTiming and others are copied as
		/// they are.
		/// </summary>
		public static void AssignPageTimings(HarPageTimings pageTimings, SyntheticNodeTestResultsData resultsData)
		{
			if (null == pageTimings)
				throw new ArgumentNullException(nameof(pageTimings));

			resultsData.AverageFramesPerSecond = pageTimings.AverageFramesPerSecond;
			resultsData.CumulativeLayoutShift = pageTimings.CumlativeLayoutShift;
			resultsData.DomTimeMSec = HarTimings.ConvertTimingToSyntheticNodeTiming(pageTimings.OnContentLoad, false);
			resultsData.DocumentCompleteTimeMSec = HarTimings.ConvertTimingToSyntheticNodeTiming(pageTimings.OnLoad, false);
			resultsData.FirstPaintTimeMSec = pageTimings.OnFirstPaint;
			resultsData.FirstContentfulPaintTimeMSec = pageTimings.OnFirstContentfulPaint;
			resultsData.LargestContentfulPaintTimeMSec = pageTimings.OnLargestContentfulPaint;
			resultsData.StartRenderingTimeMSec = HarTimings.ConvertTimingToSyntheticNodeTiming(pageTimings.OnRenderStart, false);
			resultsData.StopTimeMSec = resultsData.TotalTimeMSec;
			resultsData.TimeToInteractiveMSec = pageTimings.OnTimeToInteractive;
			resultsData.TotalTimeMSec = HarTimings.ConvertTimingToSyntheticNodeTiming(pageTimings.OnStop, false);
			resultsData.VisuallyCompleteTimeMSec = pageTimings.OnVisuallyComplete;
		}

		/// <summary>
		/// The URL-encoded form of the parameters is preferred over the raw text, and it is stored
		/// as UTF-8 bytes. When both are null, PostData stays unchanged.
		/// </summary>
		public static void AssignPostData(HarPostData postData, SyntheticNodeWaterfallMetric metric)
		{
			if (null == postData)
				throw new ArgumentNullException(nameof(postData));

			var parameterContainer = postData.Parameters;
			var data = parameterContainer?.DataUrlEncoded ?? postData.Text;
			if (null != data)
				metric.PostData = Encoding.UTF8.GetBytes(data);
		}

		/// <summary>
		/// A metric whose RedirectLevel would exceed this value is not linked; its referer is
		/// marked with an error and the request is rejected.
		/// </summary>
		private const int MaxRedirectsPerRedirectChain = 50;
		/// <summary>
		/// Returns false only for a non-http URL or a redirect chain past the limit. In every other
		/// case it links the metric to its redirect parent, its referer and its initiator, and it
		/// reports through allowIsCachedCheck whether an earlier entry already registered this URL.
		/// </summary>
		public static bool AssignRequest(HarRequest request, SyntheticNodeWaterfallMetric metric, SyntheticNodeTestResultsData resultsData, IDictionary<string, SyntheticNodeWaterfallMetric> dictionaryUrls, IDictionary<string, SyntheticNodeWaterfallMetric> dictionaryUrlsRedirecting, SyntheticNodeTest test, out bool isRedirect, out bool allowIsCachedCheck)
		{
			if (null == request)
				throw new ArgumentNullException(nameof(request));

			isRedirect = false;
			allowIsCachedCheck = false;

			Uri urlObject = null;
			var url = request.Url;
			if (!string.IsNullOrEmpty(url))
			{
				if (Uri.TryCreate(url, UriKind.Absolute, out urlObject))
				{
					// skip dns:// requests
					if (!urlObject.Scheme.StartsWith("http", StringComparison.OrdinalIgnoreCase))
						return false;
				}
				else if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
				{
					// skip non-http requests
					return false;
				}
			}
			metric.Name = url;
			metric.MethodType = WinHttp.StringToWinHttpMethod(request.Method);
			var postData = request.PostData;
			if (null != postData)
				AssignPostData(postData, metric);
			SyntheticNodeWaterfallMetric referer = null;
			var urlToCheck = url;
			if (!string.IsNullOrEmpty(url))
			{
				// if no results in the request redirecting dictionary, skip this part
				if (0 < dictionaryUrlsRedirecting.Count)
				{
					// Redirect to any pages (root page or child page) that asked for this url
					isRedirect = dictionaryUrlsRedirecting.TryGetValue(url, out referer);
					// handle links to abc.com/ and abc.com the same
					if (!isRedirect && (null != urlObject) && (1 == urlObject.AbsolutePath.Length))
					{
						urlToCheck = url.Substring(0, url.Length - 1);
						isRedirect = dictionaryUrlsRedirecting.TryGetValue(urlToCheck, out referer);
					}

					if (isRedirect)
					{
						// The level is the referer's level plus one, so a hop from the root at
						// level 0 gets level 1. The target is removed so that each redirect is
						// consumed only once.
						metric.RedirectLevel = (byte)(referer.RedirectLevel + 1);
						dictionaryUrlsRedirecting.Remove(urlToCheck);
						// prevent infinite redirect loops
						if (!(MaxRedirectsPerRedirectChain < metric.RedirectLevel))
						{
							// Parent and redirect links are set both ways, and the start is moved
							// no earlier than the referer's end: a referer total of 300 and a
							// start of 250 give 300.
							metric.MetricParent = referer;
							referer.MetricRedirect = metric;
							var totalTimeMSec = referer.TotalTimeMSec;
							if (totalTimeMSec > metric.StartTimeMSec)
								metric.StartTimeMSec = totalTimeMSec;
						}
						else
						{
							// The referer gets the error code unless it already has a blocking
							// error. The page metric is marked only when the global setting allows
							// it. isRedirect stays true on this return.
							if (!referer.IsErrorExcludingCanContinue)
								referer.ErrorCode = 50002;
							if (SyntheticNodeUtility.AllowChildTooManyRedirectsErrorToStopTest && !resultsData.PageMetric.IsErrorAnyExcludingCanContinue)
								resultsData.PageMetric.ErrorCode = 50021;

							return false;
						}
					}
				}
			}

			var headers = request.Headers;
			var countHeaders = headers?.Count ?? 0;
			if (0 < countHeaders)
			{
				// The Referer header is consulted only when no redirect parent was found. Both
				// header casings are tried, and the URL is looked up with the trailing-slash
				// fallback.
				metric.HttpRequestHeaders = request.HeaderInfo;
				if (null == referer)
				{
					var referrerUrl = headers["Referer"];
					if (string.IsNullOrEmpty(referrerUrl))
						referrerUrl = headers["referer"];

					if (!string.IsNullOrEmpty(referrerUrl) && LookupDictionaryUrls(referrerUrl, dictionaryUrls, out referer))
					{
						metric.MetricParent = referer;
					}
				}
			}

			// this is the real chain concerning redirects and initiators
			var initiator = request.InitiatorUrl;
			if (!string.IsNullOrEmpty(initiator))
			{
				// The initiator link is kept apart from MetricParent, so a metric can have both.
				if (LookupDictionaryUrls(initiator, dictionaryUrls, out var initiatorMetric))
					metric.MetricInitiator = initiatorMetric;
			}

			if (!string.IsNullOrEmpty(url))
			{
				// True when an earlier entry already registered this URL, checked exactly and then
				// without its fragment. The stripped url is used only for this check.
				allowIsCachedCheck = dictionaryUrls.ContainsKey(url);
				// fallback to clipped url
				if (!allowIsCachedCheck)
				{
					var indexOfHash = url.IndexOf('#');
					if (0 < indexOfHash)
					{
						url = url.Substring(0, indexOfHash);
						allowIsCachedCheck = dictionaryUrls.ContainsKey(url);
					}
				}
			}

			var cookies = request.Cookies;
			// A null test disables cookie collection, but the cookies are still passed to
			// AddCookieRequest with the flag set to false.
			var doCollectCookies = test?.DoCollectCookies ?? false;
			var countCookies = cookies?.Count ?? 0;
			for (var index = 0; index < countCookies; index++)
			{
				metric.AddCookieRequest(cookies[index].ToString(), doCollectCookies);
			}

			return true;
		}
		private static bool LookupDictionaryUrls(string url, IDictionary<string, SyntheticNodeWaterfallMetric> dictionaryUrls, out SyntheticNodeWaterfallMetric metricFound)
		{
			var success = dictionaryUrls.TryGetValue(url, out metricFound);

			// fallback to the url with a terminating '/' when it has no path
			if (!success && (8 < url.Length))
			{
				var index = url.IndexOf('/', 8);
				if (-1 == index)
				{
					url += "/";
					success = dictionaryUrls.TryGetValue(url, out metricFound);
				}
			}

			return success;
		}

		/// <summary>
		/// Relative Location headers are resolved against metric.Name, so AssignRequest must have
		/// set Name first. Each redirect target is stored in dictionaryUrlsRedirecting, where a
		/// later request to that URL picks it up; a repeated target overwrites the earlier metric.
		/// </summary>
		public static void AssignResponse(HarResponse response, SyntheticNodeWaterfallMetric metric, IDictionary<string, SyntheticNodeWaterfallMetric> dictionaryUrlsRedirecting, SyntheticNodeTest test)
		{
			if (null == response)
				throw new ArgumentNullException(nameof(response));

			metric.ReturnCode = (ushort)response.Status;

			var httpVersion = response.HttpVersion;
			if (!string.IsNullOrEmpty(httpVersion))
			{
				// unusual to see http/1.0, so just assume keepalive is true by default
				if (string.Equals("http/1.1", httpVersion, StringComparison.OrdinalIgnoreCase))
				{
					// HTTP/1.1 defaults to keep-alive; a "Connection: close" header in the loop
					// below can turn it off, so the version must be read before the headers.
					metric.IsHttpVersion1Point1 = true;
					metric.IsKeepAlive = true;
				}
				else if (string.Equals("http/2", httpVersion, StringComparison.OrdinalIgnoreCase))
				{
					metric.IsHttpVersion2 = true;
				}
				else if (string.Equals("h3", httpVersion, StringComparison.OrdinalIgnoreCase) || httpVersion.StartsWith("h3-", StringComparison.OrdinalIgnoreCase))
				{
					metric.IsHttpVersion3 = true;
				}
			}

			var redirectUrl = response.RedirectUrl;
			var headers = response.Headers;

			// fall back to the Location header when a redirect has no redirect URL
			if (HttpHeaderUtility.IsRedirection(response.Status) && string.IsNullOrEmpty(redirectUrl) && null != headers)
			{
				var locationUrl = headers["Location"];
				if (string.IsNullOrEmpty(locationUrl))
					locationUrl = headers["location"];

				if (!string.IsNullOrEmpty(locationUrl))
				{
					if (!locationUrl.StartsWith("http", StringComparison.Ordinal))
						locationUrl = UrlUtility.ConvertRelativeToAbsoluteUrl(metric.Name, locationUrl);

					redirectUrl = locationUrl;
				}
			}

			if (!string.IsNullOrEmpty(redirectUrl))
				dictionaryUrlsRedirecting[redirectUrl] = metric;

			// Only ever sets IsCached and never clears it; AssignEntry then zeroes the metric's
			// timings.
			if (response.IsFromCache)
				metric.IsCached = true;

			var content = response.Content;
			if (null != content)
				AssignResponseContent(content, metric);

			var cookies = response.Cookies;
			var countCookies = cookies?.Count ?? 0;
			var doCollectCookies = test?.DoCollectCookies ?? false;
			for (var index = 0; index < countCookies; index++)
			{
				metric.AddCookie(cookies[index].ToString(), doCollectCookies);
			}

			// headers
			var countHeaders = headers?.Count ?? 0;
			if (0 < countHeaders)
			{
				// HeaderBytes and HttpResponseHeaders are set only when the response has at least
				// one header.
				metric.HeaderBytes = (short)response.HeaderSize;
				metric.HttpResponseHeaders = response.HeaderInfo;
				for (var index = 0; index < countHeaders; index++)
				{
					var header = headers[index];
					if (string.Equals("transfer-encoding", header.Name, StringComparison.OrdinalIgnoreCase))
					{
						if (string.Equals("chunked", header.Value, StringComparison.OrdinalIgnoreCase))
							metric.IsChunked = true;
					}
					else if (string.Equals("connection", header.Name, StringComparison.OrdinalIgnoreCase))
					{
						// The keep-alive state from the HTTP version is toggled: "close" turns it
						// off, and "keep-alive" turns it on when it was off.
						if (metric.IsKeepAlive)
						{
							if (string.Equals("close", header.Value, StringComparison.OrdinalIgnoreCase))
								metric.IsKeepAlive = false;
						}
						else
						{
							// unusual to see this for HTTP/1.1
							if (string.Equals("keep-alive", header.Value, StringComparison.OrdinalIgnoreCase))
								metric.IsKeepAlive = true;
						}
					}
					else if (string.Equals("content-encoding", header.Name, StringComparison.OrdinalIgnoreCase))
					{
						// These are substring matches, with gzip checked first, so a value naming
						// both encodings sets only IsGzipped.
						if (0 <= header.Value.IndexOf("gzip", StringComparison.OrdinalIgnoreCase))
							metric.IsGzipped = true;
						else if (0 <= header.Value.IndexOf("deflate", StringComparison.OrdinalIgnoreCase))
							metric.IsDeflated = true;
					}
				}
			}
		}

		/// <summary>
		/// Size becomes the decompressed byte count and ContentBytes the transferred count, both
		/// cast to int. The body text is unescaped before it is stored.
		/// </summary>
		public static void AssignResponseContent(HarResponseContent responseContent, SyntheticNodeWaterfallMetric metric)
		{
			if (null == responseContent)
				throw new ArgumentNullException(nameof(responseContent));

			metric.ContentBytesDecompressed = (int)responseContent.Size;
			metric.ContentBytes = (int)responseContent.ContentBytes;
			metric.ContentType = responseContent.MimeType;

			metric.HttpResponseContent = UnescapeHttpResponseContent(responseContent.Text);
		}

		/// <summary>
		/// Uses the one-argument overload of ConvertTimingToSyntheticNodeTiming, unlike the page
		/// timings, which pass false.
		/// </summary>
		public static void AssignTimings(HarTimings timings, SyntheticNodeWaterfallMetric metric)
		{
			if (null == timings)
				throw new ArgumentNullException(nameof(timings));

			metric.BlockedTimeMSec = HarTimings.ConvertTimingToSyntheticNodeTiming(timings.Blocked);
			metric.DnsTimeMSec = HarTimings.ConvertTimingToSyntheticNodeTiming(timings.Dns);
			metric.ConnectTimeMSec = HarTimings.ConvertTimingToSyntheticNodeTiming(timings.Connect);
			metric.SslTimeMSec = HarTimings.ConvertTimingToSyntheticNodeTiming(timings.Ssl);
			metric.SendTimeMSec = HarTimings.ConvertTimingToSyntheticNodeTiming(timings.Send);
			metric.WaitTimeMSec = HarTimings.ConvertTimingToSyntheticNodeTiming(timings.Wait);
			metric.ReceiveTimeMSec = HarTimings.ConvertTimingToSyntheticNodeTiming(timings.Receive);
		}

		/// <summary>
		/// Returns false only when the entry has no error string. The flag checks (timeout, DNS,
		/// abort, connection, SSL) run before any string match, and an unmatched string falls
		/// through to the generic code at the end.
		/// </summary>
		private static bool AssignEntryError(HarEntry entry, SyntheticNodeWaterfallMetric metric, ILogger log = null)
		{
			var entryError = entry.Error;
			if (string.IsNullOrEmpty(entryError))
				return false;

			var time = entry.Time;
			if (entry.IsErrorTimeout)
			{
				// With no load time recorded, the failure is attributed by duration: a time of
				// 4000 gives a DNS failure with DnsTimeMSec 4000, and 15000 gives a connection
				// failure. ErrorCode is then set to 50005 in either case.
				if (0 == metric.LoadTimeMSecNormalized)
				{
					if (10000 > time)
					{
						metric.AssignDnsFailure();
						metric.DnsTimeMSec = time;
					}
					else
					{
						metric.AssignConnectionFailure();
						metric.ConnectTimeMSec = time;
					}
				}
				metric.ErrorCode = 50005;
			}
			else if (entry.IsErrorDns)
			{
				metric.AssignDnsFailure();
			}
			else if (entry.IsErrorAbort)
			{
				// An abort on a metric that already has an error keeps the existing code and
				// timings.
				if (metric.IsError)
				{
					return true;
				}
				metric.ErrorCode = 12017;
				// zero out the timings that follow the point where the accumulated time reaches the total
				var actual = metric.TotalTimeMSec;
				var blocked = metric.BlockedTimeMSecNormalized;
				if (blocked == actual)
				{
					metric.DnsTimeMSec = 0;
					metric.ConnectTimeMSec = 0;
					metric.SslTimeMSec = 0;
					metric.SendTimeMSec = 0;
					metric.WaitTimeMSec = 0;
					metric.ReceiveTimeMSec = 0;
				}
				else
				{
					blocked += metric.DnsTimeMSecNormalized;
					if (blocked == actual)
					{
						metric.ConnectTimeMSec = 0;
						metric.SslTimeMSec = 0;
						metric.SendTimeMSec = 0;
						metric.WaitTimeMSec = 0;
						metric.ReceiveTimeMSec = 0;
					}
					else
					{
						blocked += metric.ConnectTimeMSecNormalized;
						if (blocked == actual)
						{
							metric.SslTimeMSec = 0;
							metric.SendTimeMSec = 0;
							metric.WaitTimeMSec = 0;
							metric.ReceiveTimeMSec = 0;
						}
						else
						{
							blocked += metric.SslTimeMSecNormalized;
							if (blocked == actual)
							{
								metric.SendTimeMSec = 0;
								metric.WaitTimeMSec = 0;
								metric.ReceiveTimeMSec = 0;
							}
							else
							{
								blocked += metric.SendTimeMSecNormalized;
								if (blocked == actual)
								{
									metric.WaitTimeMSec = 0;
									metric.ReceiveTimeMSec = 0;
								}
								else
								{
									blocked += metric.WaitTimeMSecNormalized;
									if (blocked == actual)
									{
										metric.ReceiveTimeMSec = 0;
									}
								}
							}
						}
					}
				}
			}
			else if (entry.IsErrorConnection)
			{
				metric.AssignConnectionFailure();
				// The entry time is recorded as connect time only when it is non-zero.
				if (0 != time)
					metric.ConnectTimeMSec = time;
			}
			else if (entry.IsErrorSsl)
			{
				// The error is lowercased and two strings get their own codes; any other SSL error
				// gets the default code.
				switch (entryError.ToLowerInvariant())
				{
					case "net::err_cert_date_invalid":
						metric.ErrorCode = 12037;
						break;
					case "net::ssl_version_interference":
						metric.ErrorCode = 50114;
						break;
					default:
						metric.ErrorCode = 12175;
						break;
				}
			}
			else if (string.Equals(entryError, ErrorTimeoutTest))
			{
				// The cases from here through ErrorHttpPostFailure require an exact,
				// case-sensitive match.
				metric.ErrorCode = 50022;
			}
			else if (string.Equals(entryError, ErrorTransactionExpectedNextStep))
			{
				metric.ErrorCode = 50108;
			}
			else if (string.Equals(entryError, ErrorTransactionInvalidNavigation))
			{
				metric.ErrorCode = 50102;
			}
			else if (string.Equals(entryError, ErrorTransactionNoNavigationOnFirstStep))
			{
				metric.ErrorCode = 50103;
			}
			else if (string.Equals(entryError, ErrorTransactionNoSteps))
			{
				metric.ErrorCode = 50101;
			}
			else if (string.Equals(entryError, ErrorTransactionStepItemFailure))
			{
				metric.ErrorCode = 50112;
			}
			else if (string.Equals(entryError, ErrorTransactionTooManySteps))
			{
				metric.ErrorCode = 50105;
			}
			else if (string.Equals(entryError, ErrorTransactionTooMuchTime))
			{
				metric.ErrorCode = 50107;
			}
			else if (string.Equals(entryError, ErrorTooManyBytesUrl))
			{
				metric.ErrorCode = 50012;
			}
			else if (string.Equals(entryError, ErrorTooManyBytesTestFromObjectUrl))
			{
				metric.ErrorCode = 50020;
			}
			else if (string.Equals(entryError, ErrorTooManyUrls))
			{
				metric.ErrorCode = 50004;
			}
			else if (string.Equals(entryError, ErrorTooManyBytesTest))
			{
				metric.ErrorCode = 50013;
			}
			else if (string.Equals(entryError, ErrorHttpPostFailure))
			{
				metric.ErrorCode = 50026;
			}
			else if (string.Equals(entryError, ErrorProxyConnection, StringComparison.OrdinalIgnoreCase))
			{
				metric.ErrorCode = 50011;
			}
			else if (string.Equals(entryError, ErrorTooManyRedirects, StringComparison.OrdinalIgnoreCase))
			{
				metric.ErrorCode = 50002;
			}
			else if (string.Equals(entryError, ErrorBlockedByClient, StringComparison.OrdinalIgnoreCase))
			{
				metric.ErrorCode = 50027;
			}
			else if (string.Equals(entryError, ErrorBlockedByResponse, StringComparison.OrdinalIgnoreCase))
			{
				metric.ErrorCode = 50029;
			}
			else if (string.Equals(entryError, ErrorNetworkChanged, StringComparison.OrdinalIgnoreCase))
			{
				metric.ErrorCode = 50116;
			}
			else if (string.Equals(entryError, ErrorSpdyProtocolError, StringComparison.OrdinalIgnoreCase))
			{
				metric.ErrorCode = 50117;
			}
			else if (string.Equals(entryError, ErrorFileDownloadRejection, StringComparison.OrdinalIgnoreCase))
			{
				metric.ErrorCode = 50019;
			}
			else if (string.Equals(entryError, ErrorInsufficientResources, StringComparison.OrdinalIgnoreCase))
			{
				metric.ErrorCode = 50118;
			}
			else if (string.Equals(entryError, ErrorFailed, StringComparison.OrdinalIgnoreCase))
			{
				metric.ErrorCode = 50119;
			}
			else if (string.Equals(entryError, ErrorInterstitialPage, StringComparison.OrdinalIgnoreCase))
			{
				// The URL is requested again synchronously through WinHttp to obtain an underlying
				// error code. A zero result, or an entry without a URL, falls back to 50201.
				var request = entry.Request;
				if ((null != request) && !string.IsNullOrEmpty(request.Url))
				{
					using (var winHttp = new WinHttp())
					{
						// Use WinHttp to get what Chrome doesn't provide: SSL, DNS, or other error message
						winHttp.Run(request.Url);
						if (0 != winHttp.ErrorCode)
							metric.ErrorCode = (ushort)winHttp.ErrorCode;
						else
							metric.ErrorCode = 50201;
					}
					log?.Info("AssignEntryError - Used WinHttp to get SSL, DNS, or other error message that Chrome does not provide for us");
				}
				else
				{
					metric.ErrorCode = 50201;
				}
			}
			else if (string.Equals(entryError, ErrorUnknown, StringComparison.OrdinalIgnoreCase))
			{
				metric.ErrorCode = 65535;
			}
			else
			{
				// Unrecognised strings keep a generic code and store the raw text in
				// BrowserErrorString. A warning is logged unless the entry is a Chromium timeout
				// or no logger was given.
				metric.ErrorCode = 50200;
				metric.BrowserErrorString = entryError;

				if ((!entry.IsErrorChromiumTimeout) && (null != log))
					log.Warn("AssignEntryError - Encountered new Chromium error string: " + entryError);
			}

			return true;
		}

		/// <summary>
		/// A single pass where a backslash followed by r, n, t, a double quote or a backslash
		/// becomes that control or literal character, and both characters are consumed. Input \\n
		/// (backslash, backslash, n) therefore yields a backslash and then n. Other backslashes,
		/// including a trailing one, are kept as they are. Null returns null.
		/// </summary>
		public static string UnescapeHttpResponseContent(string content)
		{
			if (null == content)
				return null;

			var builder = new StringBuilder();

			for (var index = 0; index < content.Length; index++)
			{
				if (('\\' == content[index]) && ((index < content.Length - 1) && DictionaryEscapeCharacterReplacements.TryGetValue(content[index + 1], out var result)))
				{
					builder.Append(result);
					// ignore the next character which is already captured
					index++;
				}
				else
				{
					builder.Append(content[index]);
				}
			}

			return builder.ToString();
		}

		/// <summary>
		/// Fills the escape map before any member of the class is used, so
		/// UnescapeHttpResponseContent never sees it null.
		/// </summary>
		static HarUtility()
		{
			DictionaryEscapeCharacterReplacements = new Dictionary<char, char>
			{
				{ 'r', '\r' },
				{ 'n', '\n' },
				{ 't', '\t' },
				{ '"', '\"' },
				{ '\\', '\\' }
			};
		}
	}
}
