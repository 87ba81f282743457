/*
 * Maps one metric item, a dictionary of keyed values describing a single HTTP request, onto a
 * waterfall metric as an AutoMapper type converter. Convert needs the request URL and returns null
 * without it; otherwise it copies address, step-relative timings, connection, cache, index,
 * method, status, version and error fields, then headers, bodies and SSL data. Header text, once
 * stored, is scanned line by line to set encoding, keep-alive, content type, cookie and
 * blocked-time values. The order of steps matters: ReturnCode must be set before header scanning
 * and body mapping read it, and later steps overwrite some values set by earlier ones. The
 * ResolutionContext carries the step time frame in and passes request details to the header
 * resolver through its Items.
 */
namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.TypeConverter
{
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Agent.Domain.ValueTypes.Tests;
    using MivoRia.Agent.Domain.ValueTypes.Time;
    using MivoRia.Agent.Monitor.Domain.DataTypes;
    using MivoRia.Agent.Monitor.Domain.Entities;
    using MivoRia.Agent.Monitor.Sdk.DataTypes;
    using MivoRia.Agent.Monitor.Sdk.Interfaces;
    using MivoRia.Hawk.Common.BackEndDataObjects.Common;
    using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
    using MivoRia.Hawk.Synthetic.Library.AutoMapper.Interfaces;
    using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
    using global::AutoMapper;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Convert fills the destination it is given rather than creating one, reading each entry
    /// through typed TryGetValue calls on the metric dictionary.
    /// </summary>
    public class WaterfallMetricConverter: ITypeConverter<IMetricItem, SyntheticNodeWaterfallMetric>
    {
        /// <summary>
        /// Used both as the split separator and as the join separator in
        /// RemoveAuthorizationRequestHeader, so lines separated by a bare '\n' stay joined there.
        /// </summary>
        private static readonly string CarriageReturn = "\r\n";
        /// <summary>
        /// Compared case-insensitively as a line prefix, so "authorization: x" lines are dropped as
        /// well.
        /// </summary>
        private static readonly string AuthorizationHeaderKey = "Authorization";

        /// <summary>
        /// Caps each match at two seconds; a timeout throws RegexMatchTimeoutException, which
        /// ExtractValueFromHeader catches per line.
        /// </summary>
        private static readonly TimeSpan RegexTimeOut = TimeSpan.FromSeconds(2);
        private static readonly Regex RegexAborted = new Regex(@"^\s*abort", RegexOptions.IgnoreCase | RegexOptions.Compiled, RegexTimeOut);
        /// <summary>
        /// Requires a decimal point and has no IgnoreCase: "block: 12.5" matches, while "block: 12"
        /// and "Block: 12.5" do not.
        /// </summary>
        private static readonly Regex RegexBlockedTime = new Regex(@"^\s*block:\s*(\d+\.\d+)", RegexOptions.Compiled, RegexTimeOut);
        private static readonly Regex RegexCacheHit = new Regex(@"^\s*cache_hit", RegexOptions.IgnoreCase | RegexOptions.Compiled, RegexTimeOut);
        private static readonly Regex RegexCode = new Regex(@"^\s*code:\s+(\d{3})", RegexOptions.IgnoreCase | RegexOptions.Compiled, RegexTimeOut);
        private static readonly Regex RegexConnection = new Regex(@"^\s*connection:\s*(keep-alive|close)", RegexOptions.IgnoreCase | RegexOptions.Compiled, RegexTimeOut);
        private static readonly Regex RegexConnectFail = new Regex(@"^\s*connect_fail", RegexOptions.IgnoreCase | RegexOptions.Compiled, RegexTimeOut);
        private static readonly Regex RegexConnectTime = new Regex(@"^\s*conn:\s*(\d+\.\d+)", RegexOptions.Compiled);
        /// <summary>
        /// The capture runs from the first non-space character to the line end, and "\S.+" needs at
        /// least two characters, so a one-character value does not match.
        /// </summary>
        private static readonly Regex RegexContentEncoding = new Regex(@"^\s*content-encoding:\s*(\S.+)", RegexOptions.IgnoreCase | RegexOptions.Compiled, RegexTimeOut);
        private static readonly Regex RegexContentLength = new Regex(@"^\s*content-length:\s*(\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled, RegexTimeOut);
        private static readonly Regex RegexContentType = new Regex(@"^\s*content-type:\s*(\S.+)", RegexOptions.IgnoreCase | RegexOptions.Compiled, RegexTimeOut);
        /// <summary>
        /// Captures everything after the header name from the first name=value token, e.g. "Cookie:
        /// a=1; b=2" captures "a=1; b=2".
        /// </summary>
        private static readonly Regex RegexCookie = new Regex(@"^\s*cookie:\s*(\S+=.+)", RegexOptions.IgnoreCase | RegexOptions.Compiled, RegexTimeOut);
        /// <summary>
        /// Digits are allowed after the name, so "Set-Cookie2: x=y" matches too and captures "x=y".
        /// </summary>
        private static readonly Regex RegexSetCookie = new Regex(@"^\s*set-cookie\d*:\s*(\S+=.+)", RegexOptions.IgnoreCase | RegexOptions.Compiled, RegexTimeOut);

        /// <summary>
        /// Stores each dependency with no null checks, so a null argument surfaces only when it is
        /// first used.
        /// </summary>
        public WaterfallMetricConverter(ISyntheticNodeWaterfallMetricFactory waterfallMetricFactory,
                                        ILoggerServices loggingProvider,
                                        ITimingProvider timeConversionProvider,
                                        IDataCacheUtility dataCacheUtility,
                                        EncodedDataBufferResolver encodedDataBufferResolver,
                                        HeaderValueResolver headerValueResolver,
                                        SslCaptureDataResolver sslCaptureDataResolver,
                                        TimeFrameResolver timeFrameResolver)
        {
            this.DataCacheUtility       = dataCacheUtility;
            this.LoggingProvider        = loggingProvider;
            this.TimeConversionProvider = timeConversionProvider;
            this.WaterfallMetricFactory = waterfallMetricFactory;

            EncodedDataBufferResolver = encodedDataBufferResolver;
            HeaderValueResolver       = headerValueResolver;
            SslCaptureDataResolver    = sslCaptureDataResolver;
            TimeFrameResolver         = timeFrameResolver;
        }

        /// <summary>
        /// Protected and get-only, so a subclass overriding the virtual Convert can use the same
        /// services.
        /// </summary>
        protected IDataCacheUtility DataCacheUtility { get; }
        protected ILoggerServices LoggingProvider { get; }
        protected ITimingProvider TimeConversionProvider { get; }
        protected ISyntheticNodeWaterfallMetricFactory WaterfallMetricFactory { get; }

        protected EncodedDataBufferResolver EncodedDataBufferResolver { get; }
        protected HeaderValueResolver HeaderValueResolver { get; }
        protected SslCaptureDataResolver SslCaptureDataResolver { get; }
        protected TimeFrameResolver TimeFrameResolver { get; }

        /// <summary>
        /// Reads the step TimeFrame from context.Items and writes several "http-*" entries into
        /// context.Items, which remain there after the call returns.
        /// </summary>
        public virtual SyntheticNodeWaterfallMetric Convert(IMetricItem source,
                                                            SyntheticNodeWaterfallMetric destination,
                                                            ResolutionContext context)
        {
            IReadOnlyDictionary<string, object> metricData = source.MetricData;

            // The URL is the one required entry; when it is missing or null nothing else is read
            // and the mapping yields null.
            if((!metricData.TryGetValue("common.results.waterfall.url", out Uri uri)) || (null == uri))
            {
                return null;
            }

            destination.Name = uri.ToString();

            if(metricData.TryGetValue("common.results.host.address", out IPAddress hostAddress))
            {
                destination.Address = hostAddress;
            }

            // The step frame comes from the mapping context, not the metric; without it no timing
            // fields, not even StartedDateTime, are set. A value that is not a TimeFrame makes the
            // cast throw.
            if(context.Items.TryGetValue("common.results.metrics.timeframe.step", out object temp))
            {
                var stepTiming = (TimeFrame)temp;

                this.CalculateWaterfallTimings(metricData, destination, stepTiming);
            }

            if(metricData.TryGetValue("common.results.waterfall.connection-id", out ConnectionId connectionId))
            {
                destination.ConnectionIndex = (short)connectionId;
            }

            if(metricData.TryGetValue("common.results.waterfall.flag.content-is-cached.boolean", out bool isCached))
            {
                destination.IsCached = isCached;
            }

            if(metricData.TryGetValue("common.results.waterfall.initiator-index.number", out long initiatorIndex))
            {
                destination.WaterfallIndexInitiator = (ushort)initiatorIndex;
            }

            if(metricData.TryGetValue("common.results.waterfall.parent-index.number", out long parentIndex))
            {
                destination.WaterfallIndexParent = (ushort)parentIndex;
            }

            // When no method is recorded, only this local falls back to GET for the header
            // resolver below; destination.MethodType is left as it was.
            HttpMethod method;
            if(metricData.TryGetValue("common.results.waterfall.protocol.http-method", out method) && method != null)
            {
                destination.MethodType = context.Mapper.Map<WinHttpMethod>(method);
            }
            else
            {
                //Default to GET
                method = HttpMethod.Get;
            }

            // When absent, returnCode keeps its default of 0, which is still passed in
            // context.Items and makes CanHaveContent return true.
            if (metricData.TryGetValue("common.results.waterfall.protocol.http-status-code", out HttpStatusCode returnCode))
            {
                destination.ReturnCode = (UInt16)returnCode;
            }

            // At most one version flag is set, and only to true; versions other than 1.1, 2 and 3
            // set none.
            if (metricData.TryGetValue("common.results.waterfall.protocol.http-version", out HttpProtocolVersion httpprot))
            {
                if (httpprot == HttpProtocolVersion.Version11)
                {
                    destination.IsHttpVersion1Point1 = true;
                }
                else if (httpprot == HttpProtocolVersion.Version20)
                {
                    destination.IsHttpVersion2 = true;
                }
                else if (httpprot == HttpProtocolVersion.Version30)
                {
                    destination.IsHttpVersion3 = true;
                }
            }

            // The string is turned into a WinHttpErrorCode by AutoMapperUtility; the detail text
            // is copied only for the invalid-certificate code.
            if (metricData.TryGetValue("common.results.waterfall.error-code", out string errorCode))
            {
                WinHttpErrorCode errorCodeNumber = AutoMapperUtility.GetWinHttpErrorCode(errorCode);
                destination.ErrorCode = (ushort)errorCodeNumber;

                if (errorCodeNumber == WinHttpErrorCode.ERROR_WINHTTP_SECURE_INVALID_CERT
                    && metricData.TryGetValue("common.results.waterfall.error-details", out string errorDetails))
                {
                    destination.BrowserErrorString = errorDetails;
                }
            }

            // Makes statusText null when the key is absent, whatever the out value was.
            if (!metricData.TryGetValue("common.results.waterfall.protocol.status-text", out string statusText))
                statusText = null;

            // Request headers arrive either as a key/value list, formatted by HeaderValueResolver,
            // or as an EncodedDataBuffer; only the buffer form goes through
            // RemoveAuthorizationRequestHeader.
            if (metricData.TryGetValue("common.results.waterfall.request.headers.encoded-data", out object requestHeaders))
            {
                if (requestHeaders is IList<KeyValuePair<string, string>> headers)
                {
                    // These entries are set just before Resolve so the resolver receives the
                    // request details through the context; the response branch later overwrites
                    // only http-header-type.
                    context.Items["http-header-type"] = HeaderValueResolver.HeaderType.Request;
                    context.Items["http-method"] = method;
                    context.Items["http-version"] = httpprot;
                    context.Items["http-uri-path"] = destination.UrlCompactObject.PathAndQuery;
                    context.Items["http-status-code"] = returnCode;
                    context.Items["http-status-text"] = statusText;
                    // The explicit cast succeeds for List<T> and arrays, which implement both
                    // interfaces, and throws for an IList that does not implement IReadOnlyList.
                    destination.HttpRequestHeaders = HeaderValueResolver.Resolve(null, null, (IReadOnlyList<KeyValuePair<string, string>>)headers, null, context);
                }
                else if (requestHeaders is EncodedDataBuffer encodedDataBuffer)
                {
                    destination.HttpRequestHeaders = RemoveAuthorizationRequestHeader(EncodedDataBufferResolver.Resolve(encodedDataBuffer));
                }

                // Runs after ReturnCode is set; if neither branch stored text, the header is empty
                // and the scan returns at once.
                this.ExtractValueFromHeader(destination, false);
            }
            // An empty buffer (HasData false) leaves PostData unset, and a value that is neither a
            // buffer nor bytes is ignored.
            if(metricData.TryGetValue("common.results.waterfall.request.body.encoded-data", out object requestBody))
            {
                if(requestBody is EncodedDataBuffer encodedDataBuffer)
                {
                    if(encodedDataBuffer.HasData)
                    {
                        // The bytes pass through DataCacheUtility, and its result is what PostData
                        // holds.
                        destination.PostData = this.DataCacheUtility.GetDataFromCache(encodedDataBuffer.Data.ToArray());
                    }
                }
                else
                {
                    if (this.TryParseByteArray(requestBody, out byte[] requestBodyBytes))
                    {
                        destination.PostData = this.DataCacheUtility.GetDataFromCache(requestBodyBytes);
                    }
                }
            }
            // HeaderBytes is derived from the form received: the UTF-8 byte count of the formatted
            // text for a list, or the raw buffer length for a buffer, clamped to short, e.g. 40000
            // becomes 32767.
            if(metricData.TryGetValue("common.results.waterfall.response.headers.encoded-data", out object responseHeaders))
            {
                if (responseHeaders is IList<KeyValuePair<string, string>> headers)
                {
                    context.Items["http-header-type"] = HeaderValueResolver.HeaderType.Response;
                    destination.HttpResponseHeaders = HeaderValueResolver.Resolve(null, null, (IReadOnlyList<KeyValuePair<string, string>>)headers, null, context);
                    destination.HeaderBytes = (short)Clamp(Encoding.UTF8.GetByteCount(destination.HttpResponseHeaders), short.MinValue, short.MaxValue);
                }
                else if (responseHeaders is EncodedDataBuffer encodedDataBuffer)
                {
                    destination.HttpResponseHeaders = EncodedDataBufferResolver.Resolve(encodedDataBuffer);
                    destination.HeaderBytes = (short)Clamp(encodedDataBuffer.Data.Count, short.MinValue, short.MaxValue);
                }

                // Runs after the request scan, so a Connection header here overrides the
                // keep-alive value taken from the request.
                this.ExtractValueFromHeader(destination, true);
            }
            // An explicit length runs after the header branches, so it replaces the HeaderBytes
            // computed there.
            if(metricData.TryGetValue("common.results.waterfall.response.headers.length.number", out long responseHeaderLength))
            {
                destination.HeaderBytes = (short)Clamp((int)responseHeaderLength, short.MinValue, short.MaxValue);
            }

            // Runs after the response header scan, so a content-type entry in the metric replaces
            // one taken from the headers.
            if(this.CanHaveContent(destination))
            {
                this.MapResponseBody(destination, metricData);
            }

            // Runs for every mapped item; the resolver receives the whole metric dictionary.
            this.MapSslCaptureData(destination, metricData,context);

            return destination;
        }

        /// <summary>
        /// Bounds are inclusive: Clamp(40000, -32768, 32767) gives 32767, and Clamp(100, -32768,
        /// 32767) gives 100.
        /// </summary>
        private static int Clamp(int value, int lowValue, int highValue)
        {
            if(value < lowValue)
            {
                return lowValue;
            }

            if(value > highValue)
            {
                return highValue;
            }

            return value;
        }

        /// <summary>
        /// Phases are chained: each one runs from the end of the last present phase to its own
        /// recorded End, so its recorded Begin is ignored and any gap falls into the later phase.
        /// With start at 100, blocked ending at 110, no DNS and connect ending at 150, Blocked is
        /// 100 to 110 and Connect is 110 to 150.
        /// </summary>
        private void CalculateWaterfallTimings(IReadOnlyDictionary<string, object> metricData,
                                               SyntheticNodeWaterfallMetric snMetric,
                                               TimeFrame stepTiming)
        {
            // StartTimeMSec is the offset from the step's Begin to this request's start.
            if(metricData.TryGetValue("common.results.waterfall.start.timestamp", out Timestamp begin))
            {
                snMetric.StartedDateTime = this.TimeConversionProvider.ToDateTime(begin);
                var timestampRelative = new TimeFrame(stepTiming.Begin, begin);
                snMetric.StartTimeMSec = this.TimeFrameResolver.Resolve(timestampRelative);
            }

            // The comparisons below treat TimeFrame.Invalid as a phase that was not recorded.
            var blocked    = TimeFrame.Invalid;
            var dns        = TimeFrame.Invalid;
            var connect    = TimeFrame.Invalid;
            var tls        = TimeFrame.Invalid;
            var send       = TimeFrame.Invalid;
            var serverBusy = TimeFrame.Invalid;

            metricData.TryGetValue("common.results.waterfall.common.results.metrics.timeframe.blocked", out blocked);
            metricData.TryGetValue("common.results.metrics.timeframe.dns", out dns);
            metricData.TryGetValue("common.results.metrics.timeframe.connect", out connect);
            metricData.TryGetValue("common.results.metrics.timeframe.ssl", out tls);
            metricData.TryGetValue("common.results.metrics.timeframe.send", out send);
            // The receive frame is held in serverBusy; its Begin marks the end of the wait.
            metricData.TryGetValue("common.results.metrics.timeframe.receive", out serverBusy);

            // The chain starts at the request start when valid, otherwise at the step start.
            Timestamp stepStart = (begin != Timestamp.Invalid) ? begin : stepTiming.Begin;
            var timestamp = stepStart;

            if(blocked != TimeFrame.Invalid)
            {
                TimeFrame timeFrame = new TimeFrame(stepStart, blocked.End);
                snMetric.BlockedTimeMSec = this.TimeFrameResolver.Resolve(timeFrame);

                timestamp = timeFrame.End;
            }

            var timestamp2 = timestamp;

            if(dns != TimeFrame.Invalid)
            {
                TimeFrame timeFrame = new TimeFrame(timestamp, dns.End);
                snMetric.DnsTimeMSec = this.TimeFrameResolver.Resolve(timeFrame);

                timestamp2 = timeFrame.End;
            }

            var timestamp3 = timestamp2;

            if(connect != TimeFrame.Invalid)
            {
                TimeFrame timeFrame = new TimeFrame(timestamp2, connect.End);
                snMetric.ConnectTimeMSec = this.TimeFrameResolver.Resolve(timeFrame);

                timestamp3 = timeFrame.End;
            }

            var timestamp4 = timestamp3;

            if(tls != TimeFrame.Invalid)
            {
                TimeFrame timeFrame = new TimeFrame(timestamp3, tls.End);
                snMetric.SslTimeMSec = this.TimeFrameResolver.Resolve(timeFrame);

                timestamp4 = timeFrame.End;
            }

            // Wait and receive are computed only when a send phase exists. With send ending at 200
            // and receive from 260 to 300, Wait is 200 to 260 and Receive is 260 to 300; without a
            // receive frame, Wait runs to the step's End.
            if(send != TimeFrame.Invalid)
            {
                TimeFrame timeFrame = new TimeFrame(timestamp4, send.End);
                snMetric.SendTimeMSec = this.TimeFrameResolver.Resolve(timeFrame);

                Timestamp sendEnd = timeFrame.End;
                Timestamp serverBusyBegin = stepTiming.End;

                if(serverBusy != TimeFrame.Invalid)
                {
                    serverBusyBegin = serverBusy.Begin;
                    snMetric.ReceiveTimeMSec = this.TimeFrameResolver.Resolve(serverBusy);
                }

                TimeFrame timeFrame3 = new TimeFrame(sendEnd, serverBusyBegin);
                snMetric.WaitTimeMSec = this.TimeFrameResolver.Resolve(timeFrame3);
            }
        }

        /// <summary>
        /// 204 and 304 responses carry no body under HTTP, so body mapping and content-type
        /// extraction are skipped for them; every other code, including 0, returns true.
        /// </summary>
        private bool CanHaveContent(SyntheticNodeWaterfallMetric metric)
        {
            switch(metric.ReturnCode)
            {
                case 204:
                case 304:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Splits on '\n' and trims each line, which also removes a trailing '\r'. Each line is
        /// tested against the patterns in a fixed order and the first match ends its processing
        /// through continue.
        /// </summary>
        private void ExtractValueFromHeader(SyntheticNodeWaterfallMetric metric, Boolean isResponse)
        {
            if (null == metric)
                return;

            string header = isResponse ? metric.HttpResponseHeaders : metric.HttpRequestHeaders;

            if (string.IsNullOrEmpty(header))
                return;

            Match match;
            string[] headerLines = header.Split(new char[] { '\n' });
            foreach (string line in headerLines)
            {
                try
                {
                    var trimmedText = line.Trim();
                    if(trimmedText.Length == 0)
                    {
                        continue;
                    }

                    // if already extracted the above boolean - skip
                    if (!metric.IsGzipped && !metric.IsDeflated)
                    {
                        match = RegexContentEncoding.Match(trimmedText);
                        if (match.Success)
                        {
                            var encoding = match.Groups[1].ToString();
                            if (encoding.IndexOf("gzip", StringComparison.OrdinalIgnoreCase) >= 0)
                                metric.IsGzipped = true;
                            else if (encoding.IndexOf("deflate", StringComparison.OrdinalIgnoreCase) >= 0)
                                metric.IsDeflated = true;

                            continue;
                        }
                    }

                    // Keep-alive state carries across lines and across both calls, so the last
                    // Connection line seen sets the result: "keep-alive" in the request and
                    // "close" in the response leaves IsKeepAlive false.
                    match = RegexConnection.Match(trimmedText);
                    if (match.Success)
                    {
                        if (metric.IsKeepAlive == true)
                        {
                            if (match.Groups[1].ToString().ToLowerInvariant().Equals("close"))
                                metric.IsKeepAlive = false;
                        }
                        else
                        {
                            if (match.Groups[1].ToString().ToLowerInvariant().Equals("keep-alive"))
                                metric.IsKeepAlive = true;
                        }

                        continue;
                    }

                    // Content type is taken only from response headers, only once, and only when
                    // the status allows content.
                    if (isResponse)
                    {
                        // if already extracted the above boolean - skip
                        if ((null == metric.ContentType) && this.CanHaveContent(metric))
                        {
                            match = RegexContentType.Match(trimmedText);
                            if (match.Success)
                            {
                                metric.ContentType = match.Groups[1].ToString();
                                continue;
                            }
                        }

                        match = RegexSetCookie.Match(trimmedText);
                        if (match.Success)
                        {
                            string cookieValue = match.Groups[1].ToString();
                            metric.AddCookie(cookieValue, true);
                            continue;
                        }
                    }
                    else
                    {
                        // Request lines are tested for Cookie, response lines for Set-Cookie, so
                        // each side fills its own cookie collection.
                        match = RegexCookie.Match(trimmedText);
                        if (match.Success)
                        {
                            metric.AddCookieRequest(match.Groups[1].ToString(), true);
                            continue;
                        }
                    }


                    // Runs after CalculateWaterfallTimings, so a matching line replaces the
                    // BlockedTimeMSec computed from the time frames.
                    match = RegexBlockedTime.Match(trimmedText);
                    if (match.Success)
                    {
                        metric.BlockedTimeMSec = BaseWaterfallMetric.GetTimingMSec(match.Groups[1].ToString());
                        continue;
                    }
                }
                catch (RegexMatchTimeoutException e)
                {
                    // A timeout only skips the rest of that line; the remaining lines are still
                    // scanned, and nothing is logged when no logger is returned.
                    var log = this.LoggingProvider.GetLogger(this.GetType());
                    log?.Debug("Regex timed out with source: " + e.Source + ", pattern: " + e.Pattern, e);
                }
            }
        }

        /// <summary>
        /// A body takes precedence: when present, both counts become its length; otherwise the
        /// uncompressed length sets both; a compressed length then overrides ContentBytes. A
        /// 5000-long body with a compressed length of 1200 gives ContentBytes 1200 and
        /// ContentBytesDecompressed 5000.
        /// </summary>
        private void MapResponseBody(SyntheticNodeWaterfallMetric destination,
                                     IReadOnlyDictionary<string, object> metricData)
        {
            bool hasUncompressedContentBytes = AutoMapperUtility.TryGetIntFromMetricData(metricData,
                                                          "common.results.waterfall.content-byte-len-uncompressed.number",
                                                          out int contentBytesDecompressed);

            bool hasCompressedContentBytes = AutoMapperUtility.TryGetIntFromMetricData(metricData,
                                                            "common.results.waterfall.content-byte-len-compressed.number",
                                                            out int contentBytes);

            if (metricData.TryGetValue("common.results.waterfall.content-type", out string contentType))
            {
                destination.ContentType = contentType;
            }

            // The file-path key is tried only when the inline key is absent; values of any type
            // other than a buffer or bytes leave both counts at 0.
            if (metricData.TryGetValue("common.results.waterfall.response.body.encoded-data", out object responseBody) || metricData.TryGetValue("common.results.waterfall.response.body.encoded-data-filepath",out responseBody))
            {
                var tempBuffer = 0;

                if (responseBody is EncodedDataBuffer encodedDataBuffer)
                {
                    destination.HttpResponseContent = this.EncodedDataBufferResolver.Resolve(encodedDataBuffer);
                    // For a buffer the count is the length of the resolved text in characters, not
                    // its byte length.
                    tempBuffer = destination.HttpResponseContent?.Length ?? 0;
                }
                else
                {
                    if (this.TryParseByteArray(responseBody, out byte[] responseBodyBytes))
                    {
                        byte[] data = this.DataCacheUtility.GetDataFromCache(responseBodyBytes);
                        destination.HttpResponseContentBinary = data;
                        tempBuffer = data?.Length ?? 0;
                    }
                }

                destination.ContentBytes = tempBuffer;
                destination.ContentBytesDecompressed = tempBuffer;
            }
            else if( hasUncompressedContentBytes )
            {
                destination.ContentBytes = contentBytesDecompressed;
                destination.ContentBytesDecompressed = contentBytesDecompressed;
            }

            if(hasCompressedContentBytes)
            {
                destination.ContentBytes = contentBytes;
            }

        }

        /// <summary>
        /// The resolver receives the whole metric dictionary rather than a single entry.
        /// </summary>
        private void MapSslCaptureData(SyntheticNodeWaterfallMetric destination,
                                       IReadOnlyDictionary<string, object> metricData,
                                       ResolutionContext context)
        {
            destination.SslCertificateData = this.SslCaptureDataResolver.Resolve(null, null, metricData, null, context);
        }

        /// <summary>
        /// Splits on CRLF only, and the key match is case-insensitive and by prefix, so any line
        /// beginning with Authorization is removed. Null or whitespace input is returned unchanged.
        /// </summary>
        private string RemoveAuthorizationRequestHeader(string requestHeaders)
        {
            if (string.IsNullOrWhiteSpace(requestHeaders))
                return requestHeaders;

            IEnumerable<string> headerSplit = requestHeaders.Split(new string[] { WaterfallMetricConverter.CarriageReturn }, StringSplitOptions.None);
            // Empty lines are kept, so "Host: h\r\nAuthorization: x\r\n\r\n" becomes "Host:
            // h\r\n\r\n" with its closing blank line intact.
            return string.Join(WaterfallMetricConverter.CarriageReturn, headerSplit.Where(header => !header.StartsWith(WaterfallMetricConverter.AuthorizationHeaderKey, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// A byte[] is returned as the same instance, while any other IReadOnlyList&lt;byte&gt; is
        /// copied with ToArray; byte[] is tested first because it also implements
        /// IReadOnlyList&lt;byte&gt;. Null or other types give false with null bytes.
        /// </summary>
        private bool TryParseByteArray(object responseData, out byte[] dataBytes)
        {
            dataBytes = null;

            if (responseData is byte[] responseDataBytes)
            {
                dataBytes = responseDataBytes;
                return true;
            }

            if (responseData is IReadOnlyList<byte> responseBodyByteList)
            {
                dataBytes = responseBodyByteList.ToArray();
                return true;
            }

            return false;
        }
    }
}
