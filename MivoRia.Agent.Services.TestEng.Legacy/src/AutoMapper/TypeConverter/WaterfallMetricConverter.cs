/*
 * Converts one monitor metric item, a dictionary of typed values under dotted keys, into a
 * synthetic-node waterfall entry for AutoMapper. Convert first requires a URL and then copies
 * scalar fields. It derives phase timings as a chain of time frames that each start where the
 * previous phase ended. Request and response headers are resolved to text and scanned line by line
 * for encoding, keep-alive, content type and cookies. The response body and SSL data come last.
 * Status code and headers must be set before the body step, because the body and content-type
 * logic read ReturnCode and the header-derived flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using System.Net;
using System.Net.Http;

using AutoMapperUtility = MivoRia.Hawk.Synthetic.Library.AutoMapper.AutoMapperUtility;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.TypeConverter
{
    public class WaterfallMetricConverter : ITypeConverter<IMetricItem, SyntheticNodeWaterfallMetric>
    {
        /// <summary>
        /// Separator for the request header text handled by RemoveAuthorizationRequestHeader; lines
        /// are split and rejoined with it.
        /// </summary>
        private static readonly string CarriageReturn = "\r\n";
        private static readonly string AuthorizationHeaderKey = "Authorization";
        private static readonly string ContentEncodingBrotli = "br";
        /// <summary>
        /// Bounds each match of the header regexes below; an overrun throws
        /// RegexMatchTimeoutException, which ExtractValueFromHeader catches per line.
        /// </summary>
        private static readonly TimeSpan RegexTimeOut = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Dependencies are get-only and assigned once in the constructor, so one converter
        /// instance keeps the same collaborators for every call.
        /// </summary>
        protected IDataCacheUtility DataCacheUtility
        {
            get;
        }

        protected ILogger Logger
        {
            get;
        }

        protected ITimingProvider TimeConversionProvider
        {
            get;
        }

        protected ISyntheticNodeWaterfallMetricFactory WaterfallMetricFactory
        {
            get;
        }

        protected EncodedDataBufferResolver EncodedDataBufferResolver
        {
            get;
        }

        protected HeaderValueResolver HeaderValueResolver
        {
            get;
        }

        protected SslCaptureDataResolver SslCaptureDataResolver
        {
            get;
        }

        protected TimeFrameResolver TimeFrameResolver
        {
            get;
        }

        /// <summary>
        /// Stores the collaborators as given; Logger is the only one later used through a
        /// null-conditional call.
        /// </summary>
        public WaterfallMetricConverter(ISyntheticNodeWaterfallMetricFactory waterfallMetricFactory, ILogger logger, ITimingProvider timeConversionProvider, IDataCacheUtility dataCacheUtility,
                                        EncodedDataBufferResolver encodedDataBufferResolver, HeaderValueResolver headerValueResolver, SslCaptureDataResolver sslCaptureDataResolver, TimeFrameResolver timeFrameResolver)
        {
            DataCacheUtility = dataCacheUtility;
            Logger = logger;
            TimeConversionProvider = timeConversionProvider;
            WaterfallMetricFactory = waterfallMetricFactory;

            EncodedDataBufferResolver = encodedDataBufferResolver;
            HeaderValueResolver = headerValueResolver;
            SslCaptureDataResolver = sslCaptureDataResolver;
            TimeFrameResolver = timeFrameResolver;
        }

        #region Regex (static)
        private static readonly Regex RegexAborted = new Regex(@"^\s*abort", RegexOptions.Compiled | RegexOptions.IgnoreCase, RegexTimeOut);
        /// <summary>
        /// Case-sensitive and needs a dotted decimal: "block: 12.5" matches and captures "12.5",
        /// while "block: 12" does not.
        /// </summary>
        private static readonly Regex RegexBlockedTime = new Regex(@"^\s*block:\s*(\d+\.\d+)", RegexOptions.Compiled, RegexTimeOut);
        private static readonly Regex RegexCacheHit = new Regex(@"^\s*cache_hit", RegexOptions.Compiled | RegexOptions.IgnoreCase, RegexTimeOut);
        private static readonly Regex RegexCode = new Regex(@"^\s*code:\s+(\d{3})", RegexOptions.Compiled | RegexOptions.IgnoreCase, RegexTimeOut);
        private static readonly Regex RegexConnection = new Regex(@"^\s*connection:\s*(keep-alive|close)", RegexOptions.Compiled | RegexOptions.IgnoreCase, RegexTimeOut);
        private static readonly Regex RegexConnectFail = new Regex(@"^\s*connect_fail", RegexOptions.Compiled | RegexOptions.IgnoreCase, RegexTimeOut);
        private static readonly Regex RegexConnectTime = new Regex(@"^\s*conn:\s*(\d+\.\d+)", RegexOptions.Compiled);
        /// <summary>
        /// All header patterns are anchored at the line start after optional spaces; the capture
        /// takes everything from the first non-space character to the end of the line.
        /// </summary>
        private static readonly Regex RegexContentEncoding = new Regex(@"^\s*content-encoding:\s*(\S.+)", RegexOptions.Compiled | RegexOptions.IgnoreCase, RegexTimeOut);
        private static readonly Regex RegexContentLength = new Regex(@"^\s*content-length:\s*(\d+)", RegexOptions.Compiled | RegexOptions.IgnoreCase, RegexTimeOut);
        private static readonly Regex RegexContentType = new Regex(@"^\s*content-type:\s*(\S.+)", RegexOptions.Compiled | RegexOptions.IgnoreCase, RegexTimeOut);
        /// <summary>
        /// Cookie patterns require a name=value pair; the response form also accepts a numeric
        /// suffix such as "set-cookie2:".
        /// </summary>
        private static readonly Regex RegexCookie = new Regex(@"^\s*cookie:\s*(\S+=.+)", RegexOptions.Compiled | RegexOptions.IgnoreCase, RegexTimeOut);
        private static readonly Regex RegexSetCookie = new Regex(@"^\s*set-cookie\d*:\s*(\S+=.+)", RegexOptions.Compiled | RegexOptions.IgnoreCase, RegexTimeOut);
        #endregion

        /// <summary>
        /// Fills destination in a fixed order and returns it, or returns null instead when no
        /// non-null URL is present. ReturnCode is assigned before the header scan and the body
        /// step, because both call CanHaveContent, which reads it.
        /// </summary>
        public virtual SyntheticNodeWaterfallMetric Convert(IMetricItem source, SyntheticNodeWaterfallMetric destination, ResolutionContext context)
        {
            IReadOnlyDictionary<string, object> metricData = source.MetricData;

            // url, method, version, response-code, response-text
            if (!metricData.TryGetValue("common.results.waterfall.url", out Uri url) || (url == null))
                return null;

            destination.Name = url.ToString();

            if (metricData.TryGetValue("common.results.host.address", out IPAddress address))
                destination.Address = address;

            // Timings are only computed when the caller put the step's time frame into the context
            // items; the value is cast directly to TimeFrame.
            if (context.Items.TryGetValue("common.results.metrics.timeframe.step", out object timeObject))
                CalculateWaterfallTimings(metricData, destination, (TimeFrame)timeObject);

            if (metricData.TryGetValue("common.results.waterfall.connection-id", out ConnectionId connectionId))
                destination.ConnectionIndex = (short)connectionId;

            if (metricData.TryGetValue("common.results.waterfall.flag.content-is-cached.boolean", out bool contentIsCached))
                destination.IsCached = contentIsCached;

            // The index may be stored as ushort or as long, so the ushort lookup comes first and
            // the long lookup is the fallback when it does not succeed; the parent index below
            // follows the same pattern.
            if (metricData.TryGetValue("common.results.waterfall.initiator-index.number", out ushort waterfallIndexInitiator))
                destination.WaterfallIndexInitiator = waterfallIndexInitiator;
            else if (metricData.TryGetValue("common.results.waterfall.initiator-index.number", out long waterfallIndexInitiator64))
                destination.WaterfallIndexInitiator = (ushort)waterfallIndexInitiator64;

            if (metricData.TryGetValue("common.results.waterfall.parent-index.number", out ushort waterfallIndexParent))
                destination.WaterfallIndexParent = waterfallIndexParent;
            else if (metricData.TryGetValue("common.results.waterfall.parent-index.number", out long waterfallIndexParent64))
                destination.WaterfallIndexParent = (ushort)waterfallIndexParent64;

            // When the method is missing or null, MethodType stays unset, but httpMethod falls
            // back to GET so the request-header context item is never null.
            if (metricData.TryGetValue("common.results.waterfall.protocol.http-method", out HttpMethod httpMethod) && (httpMethod != null))
                destination.MethodType = context.Mapper.Map<WinHttpMethod>(httpMethod);
            else
                httpMethod = HttpMethod.Get;

            if (metricData.TryGetValue("common.results.waterfall.protocol.http-status-code", out HttpStatusCode returnCode))
                destination.ReturnCode = (ushort)returnCode;

            if (metricData.TryGetValue("common.results.waterfall.protocol.http-version", out HttpProtocolVersion httpProtocolVersion))
            {
                // Only these three versions set a flag; any other version, or a missing one,
                // leaves all three flags false.
                if (httpProtocolVersion == HttpProtocolVersion.Version11)
                    destination.IsHttpVersion1Point1 = true;
                else if (httpProtocolVersion == HttpProtocolVersion.Http2)
                    destination.IsHttpVersion2 = true;
                else if (httpProtocolVersion == HttpProtocolVersion.Http3)
                    destination.IsHttpVersion3 = true;
            }

            if (metricData.TryGetValue("common.results.waterfall.error-code", out string errorCodeString))
            {
                WinHttpErrorCode winHttpErrorCode = AutoMapperUtility.GetWinHttpErrorCode(errorCodeString);
                destination.ErrorCode = (ushort)winHttpErrorCode;

                // The error-details text is copied only when the mapped error code equals 50200;
                // for any other code it is ignored.
                if (((int)winHttpErrorCode == 50200) && metricData.TryGetValue("common.results.waterfall.error-details", out string errorDetails))
                {
                    destination.BrowserErrorString = errorDetails;
                }
            }

            // A missing status text is passed on as null rather than as an empty string.
            if (!metricData.TryGetValue("common.results.waterfall.protocol.status-text", out string statusText))
                statusText = null;

            // request-headers
            if (metricData.TryGetValue("common.results.waterfall.request.headers.encoded-data", out object requestHeaders))
            {
                if (requestHeaders is IList<KeyValuePair<string, string>> requestHeadersList)
                {
                    // These context items are written just before Resolve runs with the same
                    // context. httpProtocolVersion and returnCode carry their default values when
                    // their lookups failed.
                    context.Items["http-header-type"] = HeaderValueResolver.HeaderType.Request;
                    context.Items["http-method"] = httpMethod;
                    context.Items["http-version"] = httpProtocolVersion;
                    context.Items["http-uri-path"] = destination.UrlCompactObject.PathAndQuery;
                    context.Items["http-status-code"] = returnCode;
                    context.Items["http-status-text"] = statusText;
                    destination.HttpRequestHeaders = HeaderValueResolver.Resolve(null, null, (IReadOnlyList<KeyValuePair<string, string>>)requestHeadersList, null, context);
                }
                else if (requestHeaders is EncodedDataBuffer requestHeadersBytes)
                {
                    // A pre-encoded header buffer is resolved to text, and then any Authorization
                    // line is removed from it.
                    destination.HttpRequestHeaders = RemoveAuthorizationRequestHeader(EncodedDataBufferResolver.Resolve(requestHeadersBytes));
                }

                // Runs after either branch; if the value had neither shape, it scans whatever
                // HttpRequestHeaders already held.
                ExtractValueFromHeader(destination, false);
            }

            // request-body
            if (metricData.TryGetValue("common.results.waterfall.request.body.encoded-data", out object requestBody))
            {
                if (requestBody is EncodedDataBuffer requestBodyBytes)
                {
                    // An empty buffer leaves PostData unset; non-empty data is copied to an array
                    // and passed through the data cache.
                    if (requestBodyBytes.HasData)
                        destination.PostData = DataCacheUtility.GetDataFromCache(requestBodyBytes.Data.ToArray());
                }
                else if (TryParseByteArray(requestBody, out byte[] byteResult))
                {
                    destination.PostData = DataCacheUtility.GetDataFromCache(byteResult);
                }
            }

            // response-headers
            if (metricData.TryGetValue("common.results.waterfall.response.headers.encoded-data", out object responseHeaders))
            {
                if (responseHeaders is IList<KeyValuePair<string, string>> responseHeadersList)
                {
                    context.Items["http-header-type"] = HeaderValueResolver.HeaderType.Response;
                    destination.HttpResponseHeaders = HeaderValueResolver.Resolve(null, null, (IReadOnlyList<KeyValuePair<string, string>>)responseHeadersList, null, context);
                    // HeaderBytes is the UTF-8 byte count of the resolved text, clamped to the
                    // short range; a 40000-byte header block is stored as 32767.
                    destination.HeaderBytes = (short)Clamp(Encoding.UTF8.GetByteCount(destination.HttpResponseHeaders), short.MinValue, short.MaxValue);
                }
                else if (responseHeaders is EncodedDataBuffer responseHeadersBytes)
                {
                    destination.HttpResponseHeaders = EncodedDataBufferResolver.Resolve(responseHeadersBytes);
                    // For a raw buffer, the stored byte count is used instead of re-encoding the
                    // text.
                    destination.HeaderBytes = (short)Clamp(responseHeadersBytes.Data.Count, short.MinValue, short.MaxValue);
                }

                ExtractValueFromHeader(destination, true);
            }

            // An explicit header length, when present, overrides either count computed above.
            if (metricData.TryGetValue("common.results.waterfall.response.headers.length.number", out ushort? responseHeadersLength) && responseHeadersLength.HasValue)
            {
                destination.HeaderBytes = (short)Clamp(responseHeadersLength.Value, short.MinValue, short.MaxValue);
            }
            else if (metricData.TryGetValue("common.results.waterfall.response.headers.length.number", out long responseHeadersLength64))
            {
                // The long value is cast to int before clamping.
                destination.HeaderBytes = (short)Clamp((int)responseHeadersLength64, short.MinValue, short.MaxValue);
            }

            // response-body
            if (CanHaveContent(destination))
                MapResponseBody(destination, metricData);

            // Runs for every mapped item, whatever the status or header outcome.
            MapSslCaptureData(destination, metricData, context);

            return destination;
        }

        /// <summary>
        /// Example: Clamp(40000, -32768, 32767) gives 32767, Clamp(-5, -32768, 32767) gives -5.
        /// </summary>
        private static int Clamp(int value, int lowValue, int highValue)
            => value < lowValue ? lowValue : (value > highValue ? highValue : value);

        /// <summary>
        /// Builds consecutive phases: blocked, DNS, connect, SSL, send, wait. Each starts at the
        /// previous present phase's end and ends at the reported frame's End, so a missing phase is
        /// skipped. Example: with the step beginning at 0 and the waterfall starting at 100, phases
        /// end at 110, 130, 160, 200 and 210, and receive begins at 300. The resolved frames are
        /// then start (0,100), blocked (100,110), DNS (110,130), connect (130,160), SSL (160,200),
        /// send (200,210) and wait (210,300). Without the DNS frame, connect would run from 110.
        /// </summary>
        private void CalculateWaterfallTimings(IReadOnlyDictionary<string, object> metricData, SyntheticNodeWaterfallMetric snMetric, TimeFrame stepTiming)
        {
            // start timestamp, use it to define the start timestamp, the blockedTime begin, etc
            if (metricData.TryGetValue("common.results.waterfall.start.timestamp", out Timestamp waterfallStart))
            {
                snMetric.StartedDateTime = TimeConversionProvider.ToDateTime(waterfallStart);

                // StartTimeMSec is the offset of this request from the step's beginning.
                TimeFrame initialTiming = new TimeFrame(stepTiming.Begin, waterfallStart);
                snMetric.StartTimeMSec = TimeFrameResolver.Resolve(initialTiming);
            }
            TimeFrame blockedTime = TimeFrame.Invalid;
            TimeFrame dnsTime = TimeFrame.Invalid;
            TimeFrame connectTime = TimeFrame.Invalid;
            TimeFrame sslTime = TimeFrame.Invalid;
            TimeFrame sendTime = TimeFrame.Invalid;
            TimeFrame receiveTime = TimeFrame.Invalid;

            metricData.TryGetValue("common.results.waterfall.common.results.metrics.timeframe.blocked", out blockedTime);
            metricData.TryGetValue("common.results.metrics.timeframe.dns", out dnsTime);
            metricData.TryGetValue("common.results.metrics.timeframe.connect", out connectTime);
            metricData.TryGetValue("common.results.metrics.timeframe.ssl", out sslTime);
            metricData.TryGetValue("common.results.metrics.timeframe.send", out sendTime);
            metricData.TryGetValue("common.results.metrics.timeframe.receive", out receiveTime);

            // If no waterfall start was found, the chain begins at the step's own start.
            Timestamp actionBegin = waterfallStart != Timestamp.Invalid ? waterfallStart : stepTiming.Begin;
            Timestamp currentEnd = actionBegin;

            if (blockedTime != TimeFrame.Invalid)
            {
                TimeFrame blockedTimeFrame = new TimeFrame(actionBegin, blockedTime.End);
                snMetric.BlockedTimeMSec = TimeFrameResolver.Resolve(blockedTimeFrame);

                currentEnd = blockedTimeFrame.End;
            }
            Timestamp dnsBegin = currentEnd;

            if (dnsTime != TimeFrame.Invalid)
            {
                TimeFrame dnsTimeFrame = new TimeFrame(currentEnd, dnsTime.End);
                snMetric.DnsTimeMSec = TimeFrameResolver.Resolve(dnsTimeFrame);

                dnsBegin = dnsTimeFrame.End;
            }
            Timestamp connectBegin = dnsBegin;

            if (connectTime != TimeFrame.Invalid)
            {
                TimeFrame connectTimeFrame = new TimeFrame(dnsBegin, connectTime.End);
                snMetric.ConnectTimeMSec = TimeFrameResolver.Resolve(connectTimeFrame);

                connectBegin = connectTimeFrame.End;
            }
            Timestamp sslBegin = connectBegin;

            if (sslTime != TimeFrame.Invalid)
            {
                TimeFrame sslBlockedTimeFrame = new TimeFrame(connectBegin, sslTime.End);
                snMetric.SslTimeMSec = TimeFrameResolver.Resolve(sslBlockedTimeFrame);

                sslBegin = sslBlockedTimeFrame.End;
            }

            // Wait and receive are only computed when a send frame exists. Wait runs from send end
            // to receive begin, or to the step end when no receive frame exists. Receive is
            // resolved from its own frame, not chained.
            if (sendTime != TimeFrame.Invalid)
            {
                TimeFrame sendTimeFrame = new TimeFrame(sslBegin, sendTime.End);
                snMetric.SendTimeMSec = TimeFrameResolver.Resolve(sendTimeFrame);
                Timestamp sendEnd = sendTimeFrame.End;

                Timestamp waitEnd = stepTiming.End;

                if (receiveTime != TimeFrame.Invalid)
                {
                    waitEnd = receiveTime.Begin;
                    snMetric.ReceiveTimeMSec = TimeFrameResolver.Resolve(receiveTime);
                }

                TimeFrame waitFrame = new TimeFrame(sendEnd, waitEnd);
                snMetric.WaitTimeMSec = TimeFrameResolver.Resolve(waitFrame);
            }
        }

        /// <summary>
        /// An unset ReturnCode of 0 counts as able to have content.
        /// </summary>
        private bool CanHaveContent(SyntheticNodeWaterfallMetric metric)
        {
            ushort statusCode = metric.ReturnCode;

            return statusCode != 204 &&
                statusCode != 304;
        }

        /// <summary>
        /// Scans the chosen header text line by line and sets flags, content type and cookies on
        /// the metric. Splitting on '\n' and trimming also strips the '\r' of CRLF endings. Each
        /// line goes through one if/else chain, so a line that matched content-encoding is not
        /// tested for connection or cookies. The blocked-time check runs separately on every line.
        /// </summary>
        private void ExtractValueFromHeader(SyntheticNodeWaterfallMetric metric, bool isResponse)
        {
            if (metric == null) return;

            string headers = isResponse ? metric.HttpResponseHeaders : metric.HttpRequestHeaders;

            if (string.IsNullOrEmpty(headers)) return;

            Match match;
            string[] headerStrings = headers.Split('\n');

            foreach (string headerLine in headerStrings)
            {
                try
                {
                    string trimmedHeaderLine = headerLine.Trim();

                    if (trimmedHeaderLine.Length == 0) continue;

                    // Only the first recognised encoding counts: once any compression flag is set,
                    // later content-encoding lines fall through to the other checks. Within one
                    // value gzip wins over deflate and brotli, so "gzip, br" sets only IsGzipped.
                    if (!metric.IsGzipped && !metric.IsDeflated && !metric.IsBrotli && (match = RegexContentEncoding.Match(trimmedHeaderLine)).Success)
                    {
                        string contentEncoding = match.Groups[1].ToString();

                        if (0 <= contentEncoding.IndexOf("gzip", StringComparison.OrdinalIgnoreCase))
                            metric.IsGzipped = true;
                        else if (0 <= contentEncoding.IndexOf("deflate", StringComparison.OrdinalIgnoreCase))
                            metric.IsDeflated = true;
                        else if (0 <= contentEncoding.IndexOf(ContentEncodingBrotli, StringComparison.OrdinalIgnoreCase))
                            metric.IsBrotli = true;

                    }
                    else if ((match = RegexConnection.Match(trimmedHeaderLine)).Success)
                    {
                        // Connection headers move IsKeepAlive in either direction: "close" clears
                        // it and "keep-alive" sets it, so the last such line decides.
                        if (metric.IsKeepAlive)
                        {
                            if (match.Groups[1].ToString().ToLowerInvariant().Equals("close"))
                                metric.IsKeepAlive = false;
                        }
                        else if (match.Groups[1].ToString().ToLowerInvariant().Equals("keep-alive"))
                        {
                            metric.IsKeepAlive = true;
                        }

                    }
                    else if (isResponse)
                    {
                        // Content type is taken from the first matching line only, and only when
                        // the status allows content. MapResponseBody may later overwrite it from
                        // the metric data.
                        if ((metric.ContentType == null) && CanHaveContent(metric) && (match = RegexContentType.Match(trimmedHeaderLine)).Success)
                        {
                            metric.ContentType = match.Groups[1].ToString();

                        }
                        else if ((match = RegexSetCookie.Match(trimmedHeaderLine)).Success)
                        {
                            string cookieKeyValue = match.Groups[1].ToString();
                            metric.AddCookie(cookieKeyValue, true);
                        }
                    }
                    else if ((match = RegexCookie.Match(trimmedHeaderLine)).Success)
                    {
                        metric.AddCookieRequest(match.Groups[1].ToString(), true);

                    }

                    if ((match = RegexBlockedTime.Match(trimmedHeaderLine)).Success)
                        metric.BlockedTimeMSec = SyntheticNodeWaterfallMetric.GetTimingMSec(match.Groups[1].ToString());
                }
                catch (RegexMatchTimeoutException timeoutException)
                {
                    Logger?.Debug($"Regex timed out with source: {timeoutException.Source}, pattern: {timeoutException.Pattern}", timeoutException);
                }
            }
        }

        /// <summary>
        /// Body data wins over the length metrics: when a body is present, both sizes are set to
        /// its length. For resolved text this is the string length in characters, for bytes it is
        /// the array length, and for any other shape it is 0. Otherwise both sizes come from the
        /// uncompressed length. A compressed length always overrides ContentBytes last. Example: a
        /// 5000-byte body with a compressed length of 1200 gives ContentBytes 1200 and
        /// ContentBytesDecompressed 5000.
        /// </summary>
        private void MapResponseBody(SyntheticNodeWaterfallMetric destination, IReadOnlyDictionary<string, object> metricData)
        {
            bool hasUncompressedContent = AutoMapperUtility.TryGetIntFromMetricData(metricData, "common.results.waterfall.content-byte-len-uncompressed.number", out int contentBytesDecompressed);
            bool hasCompressedContent = AutoMapperUtility.TryGetIntFromMetricData(metricData, "common.results.waterfall.content-byte-len-compressed.number", out int contentBytes);

            if (metricData.TryGetValue("common.results.waterfall.content-type", out string contentType))
                destination.ContentType = contentType;

            // The file-path key is only consulted when the encoded-data key is absent.
            if (metricData.TryGetValue("common.results.waterfall.response.body.encoded-data", out object responseData) || metricData.TryGetValue("common.results.waterfall.response.body.encoded-data-filepath", out responseData)) {
                int cachedContentBytes = 0;

                if (responseData is EncodedDataBuffer encodedDataBuffer)
                {
                    destination.HttpResponseContent = EncodedDataBufferResolver.Resolve(encodedDataBuffer);
                    cachedContentBytes = destination.HttpResponseContent?.Length ?? 0;
                }
                else
                {
                    if (TryParseByteArray(responseData, out byte[] byteResult))
                    {
                        byte[] responseDataBytes = DataCacheUtility.GetDataFromCache(byteResult);
                        destination.HttpResponseContentBinary = responseDataBytes;
                        cachedContentBytes = responseDataBytes?.Length ?? 0;
                    }
                }

                destination.ContentBytes = cachedContentBytes;
                destination.ContentBytesDecompressed = cachedContentBytes;
            }
            else if (hasUncompressedContent)
            {
                destination.ContentBytes = contentBytesDecompressed;
                destination.ContentBytesDecompressed = contentBytesDecompressed;
            }

            if (hasCompressedContent)
            {
                destination.ContentBytes = contentBytes;
            }
        }

        private void MapSslCaptureData(SyntheticNodeWaterfallMetric destination, IReadOnlyDictionary<string, object> metricData, ResolutionContext context)
        {
            destination.SslCertificateData = SslCaptureDataResolver.Resolve(null, null, metricData, null, context);
        }

        private string RemoveAuthorizationRequestHeader(string requestHeaders)
        {
            if (string.IsNullOrWhiteSpace(requestHeaders))
                return requestHeaders;

            string[] splittedRequestHeaders = requestHeaders.Split(new string[] { CarriageReturn }, StringSplitOptions.None);

            // Drops every line that begins with "Authorization" in any letter case, including
            // longer names with that prefix, and rejoins the rest with CRLF.
            return string.Join(CarriageReturn, splittedRequestHeaders.Where(header => !header.StartsWith(AuthorizationHeaderKey, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Accepts a byte array as the same reference, or any read-only byte list copied into a new
        /// array. The array case comes first because an array also matches the list pattern. Any
        /// other value, including null, returns false with a null result.
        /// </summary>
        private bool TryParseByteArray(object responseData, out byte[] dataBytes)
        {
            dataBytes = null;

            switch (responseData)
            {
                case byte[] bytes:
                    {
                        dataBytes = bytes;
                        return true;
                    }
                case IReadOnlyList<byte> list:
                    {
                        dataBytes = list.ToArray();
                        return true;
                    }
            }

            return false;
        }
    }
}
