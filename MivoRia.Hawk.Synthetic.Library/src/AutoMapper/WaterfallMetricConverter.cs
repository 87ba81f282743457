/*
 * Turns one agent metric item, whose data is a string-keyed dictionary, into a
 * SyntheticNodeWaterfallMetric that describes a single request of a page waterfall. Convert copies
 * the URI, address, indexes, method, status, version and error code. It calls
 * CalculateWaterfallTimings to chain the phase durations from the step's begin timestamp. It then
 * resolves request and response headers and the body through the static resolvers. After each
 * header set is stored, ExtractValueFromHeader scans the text for content type, encoding,
 * keep-alive, cookies and blocked time. The caller must place the step TimeFrame in context.Items
 * under "common.results.metrics.timeframe.step".
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper
{
    /// <summary>
    /// Converts one agent metric item into a waterfall record. It returns null when the item has no
    /// metric data, or when its URI is absent, null or names apple-app-site-association.
    /// </summary>
    public class WaterfallMetricConverter : ITypeConverter<IMetricItem, SyntheticNodeWaterfallMetric>
    {
        #region Members
        /// <summary>
        /// These resolvers are single static instances shared by every converter instance and every
        /// call.
        /// </summary>
        private static readonly EncodedDataBufferResolver DataBufferResolver = new EncodedDataBufferResolver();
        private static readonly HeaderValueResolver HeaderResolver = new HeaderValueResolver();
        private static readonly TimeFrameResolver TimingResolver = new TimeFrameResolver();

        /// <summary>
        /// This two-second match limit applies to each regex built with it. A timeout throws
        /// RegexMatchTimeoutException, which ExtractValueFromHeader catches for each line
        /// separately.
        /// </summary>
        private static readonly TimeSpan RegexTimeOut = TimeSpan.FromSeconds(2);
        private static readonly Regex RegexAborted = new Regex(@"^\s*abort", RegexOptions.IgnoreCase | RegexOptions.Compiled, RegexTimeOut);
        /// <summary>
        /// This pattern is case-sensitive, unlike the header patterns. It needs a decimal point:
        /// "block: 12.5" captures "12.5", but "block: 12" does not match.
        /// </summary>
        private static readonly Regex RegexBlockedTime = new Regex(@"^\s*block:\s*(\d+\.\d+)", RegexOptions.Compiled, RegexTimeOut);
        private static readonly Regex RegexCacheHit = new Regex(@"^\s*cache_hit", RegexOptions.IgnoreCase | RegexOptions.Compiled, RegexTimeOut);
        private static readonly Regex RegexCode = new Regex(@"^\s*code:\s+(\d{3})", RegexOptions.IgnoreCase | RegexOptions.Compiled, RegexTimeOut);
        private static readonly Regex RegexConnection = new Regex(@"^\s*connection:\s*(keep-alive|close)", RegexOptions.IgnoreCase | RegexOptions.Compiled, RegexTimeOut);
        private static readonly Regex RegexConnectFail = new Regex(@"^\s*connect_fail", RegexOptions.IgnoreCase | RegexOptions.Compiled, RegexTimeOut);
        private static readonly Regex RegexConnectTime = new Regex(@"^\s*conn:\s*(\d+\.\d+)", RegexOptions.Compiled);
        /// <summary>
        /// The capture starts with a non-space character followed by at least one more character,
        /// so a one-character value does not match.
        /// </summary>
        private static readonly Regex RegexContentEncoding = new Regex(@"^\s*content-encoding:\s*(\S.+)", RegexOptions.IgnoreCase | RegexOptions.Compiled, RegexTimeOut);
        private static readonly Regex RegexContentLength = new Regex(@"^\s*content-length:\s*(\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled, RegexTimeOut);
        private static readonly Regex RegexContentType = new Regex(@"^\s*content-type:\s*(\S.+)", RegexOptions.IgnoreCase | RegexOptions.Compiled, RegexTimeOut);
        /// <summary>
        /// A request cookie line must carry a name=value pair. For example, "Cookie: a=1; b=2"
        /// captures "a=1; b=2".
        /// </summary>
        private static readonly Regex RegexCookie = new Regex(@"^\s*cookie:\s*(\S+=.+)", RegexOptions.IgnoreCase | RegexOptions.Compiled, RegexTimeOut);
        /// <summary>
        /// Optional digits after the name let numbered variants such as "set-cookie2:" match as
        /// well.
        /// </summary>
        private static readonly Regex RegexSetCookie = new Regex(@"^\s*set-cookie\d*:\s*(\S+=.+)", RegexOptions.IgnoreCase | RegexOptions.Compiled, RegexTimeOut);
        #endregion

        #region Properties
        /// <summary>
        /// Both properties read the container on every access, so the logger and timing provider
        /// are fetched only when they are used.
        /// </summary>
        private ILoggerServices _LoggingProvider
        {
            get { return TemporaryManualContainerSingleton.Instance.LoggerServices; }
        }
        private ITimingProvider _TimingProvider
        {
            get { return TemporaryManualContainerSingleton.Instance.TimingProvider; }
        }
        #endregion

        #region Type Conversion
        public SyntheticNodeWaterfallMetric Convert(IMetricItem source, SyntheticNodeWaterfallMetric destination, ResolutionContext context)
        {
            // Null metric data returns null, so the item maps to no record rather than to an empty
            // one.
            var sourceMember = source.MetricData;
            if (sourceMember == null)
                return null;
            Uri uri; if (sourceMember.TryGetValue<Uri>("common.results.waterfall.uri", out uri))
            {
                if (uri != null)
                {
                    // The check is a case-sensitive substring test on the absolute URI. Any match
                    // drops the item by returning null.
                    if (uri.AbsoluteUri.Contains("apple-app-site-association"))
                    {
                        return null;
                    }
                }
                else
                    return null;
            }
            else
                return null;
            // The incoming destination is discarded, and a fresh record is built every time.
            destination = new SyntheticNodeWaterfallMetric();
            destination.Name = uri.ToString();
            IPAddress address; if (sourceMember.TryGetValue<IPAddress>("common.results.host.address", out address))
                destination.Address = address;
            // The step frame must already be in context.Items. Neither the indexer nor the cast
            // has a fallback here.
            var stepTiming = (TimeFrame)context.Items["common.results.metrics.timeframe.step"];
            CalculateWaterfallTimings(sourceMember, destination, stepTiming);
            short connectionIndex; if (sourceMember.TryGetValue<short>("common.results.waterfall.connection-index", out connectionIndex))
                destination.ConnectionIndex = connectionIndex;
            bool isCached; if (sourceMember.TryGetValue<bool>("common.results.waterfall.flag.content-is-cached", out isCached))
                destination.IsCached = isCached;
            UInt16 initiatorIndex; if (sourceMember.TryGetValue<UInt16>("common.results.waterfall.initiator-index", out initiatorIndex))
                destination.WaterfallIndexInitiator = initiatorIndex;
            UInt16 parentIndex; if (sourceMember.TryGetValue<UInt16>("common.results.waterfall.parent-index", out parentIndex))
                destination.WaterfallIndexParent = parentIndex;

            // The raw method, defaulting to Get, is kept only to pass to the request header
            // resolver. MethodType comes from HttpMethodResolver, which applies the same default.
            HttpMethod method;
            if (!sourceMember.TryGetValue<HttpMethod>("common.results.waterfall.protocol.method", out method))
                method = HttpMethod.Get;
            var methodResolver = new HttpMethodResolver();
            destination.MethodType = methodResolver.Resolve(sourceMember);

            HttpStatusCode httpStatusCode; if (sourceMember.TryGetValue<HttpStatusCode>("common.results.waterfall.protocol.status-code", out httpStatusCode))
                destination.ReturnCode = (ushort)httpStatusCode;
            // When the version is absent, or is neither 1.1 nor 2, both version flags keep their
            // initial values.
            HttpProtocolVersion httpVersion; if (sourceMember.TryGetValue<HttpProtocolVersion>("common.results.waterfall.protocol.version", out httpVersion))
            {
                if (httpVersion == HttpProtocolVersion.HTTP_1_1)
                    destination.IsHttpVersion1Point1 = true;
                else
                if (httpVersion == HttpProtocolVersion.HTTP_2)
                    destination.IsHttpVersion2 = true;
            }
            int contentBytes; if (sourceMember.TryGetValue<int>("common.results.waterfall.content-byte-len-compressed", out contentBytes))
                destination.ContentBytes = contentBytes;
            // The error-code string is converted by AutoMapperUtility and then cast to UInt16 for
            // storage.
            string winHttpErrorCode; if (sourceMember.TryGetValue<string>("common.results.waterfall.error-code", out winHttpErrorCode))
                destination.ErrorCode = (UInt16)AutoMapperUtility.GetWinHttpErrorCode(winHttpErrorCode);
            string httpStatusText; if (!sourceMember.TryGetValue<string>("common.results.waterfall.protocol.status-text", out httpStatusText))
                httpStatusText = null;

            #region Header and Content
            // The headers may arrive as a list of name/value pairs or as an EncodedDataBuffer. A
            // value of any other type leaves the header text unset, and the extraction below then
            // returns early.
            object httpRequestHeaders; if (sourceMember.TryGetValue("common.results.waterfall.request.headers", out httpRequestHeaders) == true)
            {
                if (httpRequestHeaders is IList<KeyValuePair<string, string>> keyValuePairList)
                {
                    // These entries are written into the shared context just before the call. They
                    // hand the header type, method, version, path and status to the header
                    // resolver, and they stay in context.Items afterward.
                    context.Items["http-header-type"] = HeaderValueResolver.HeaderType.Request;
                    context.Items["http-method"] = method;
                    context.Items["http-version"] = httpVersion;
                    context.Items["http-uri-path"] = destination.UrlCompactObject.PathAndQuery;
                    context.Items["http-status-code"] = httpStatusCode;
                    context.Items["http-status-text"] = httpStatusText;
                    destination.HttpRequestHeaders = HeaderResolver.Resolve(null, null, (IReadOnlyList<KeyValuePair<string, string>>)keyValuePairList, null, context);
                }
                else if (httpRequestHeaders is EncodedDataBuffer encodedDataBufferHeader)
                {
                    destination.HttpRequestHeaders = DataBufferResolver.Resolve(encodedDataBufferHeader);
                }
                // Extraction must follow the assignment above, because it reads the header text
                // back from the destination.
                ExtractValueFromHeader(destination, isResponse: false);
            }

            object httpResponseHeaders; if (sourceMember.TryGetValue("common.results.waterfall.response.headers", out httpResponseHeaders) == true)
            {
                if (httpResponseHeaders is IList<KeyValuePair<string, string>> keyValuePairList)
                {
                    context.Items["http-header-type"] = HeaderValueResolver.HeaderType.Response;
                    destination.HttpResponseHeaders = HeaderResolver.Resolve(null, null, (IReadOnlyList<KeyValuePair<string, string>>)keyValuePairList, null, context);
                    // HeaderBytes is a short, so the UTF-8 byte count is capped. For example,
                    // 40,000 bytes is stored as 32767.
                    destination.HeaderBytes = (short)Clamp(Encoding.UTF8.GetByteCount(destination.HttpResponseHeaders), short.MinValue,
                        short.MaxValue);
                }
                else if (httpResponseHeaders is EncodedDataBuffer encodedDataBufferHeader)
                {
                    destination.HttpResponseHeaders = DataBufferResolver.Resolve(encodedDataBufferHeader);
                    destination.HeaderBytes = (short)Clamp(encodedDataBufferHeader.Data.Count, short.MinValue,
                        short.MaxValue);
                }
                ExtractValueFromHeader(destination, isResponse: true);
            }
            // An explicit header length, when present, overwrites the HeaderBytes computed from
            // the headers above, so this step must come after them.
            ushort? responseHeadersLength; if (sourceMember.TryGetValue<ushort?>("common.results.waterfall.response.headers.length", out responseHeadersLength) &&
                    responseHeadersLength.HasValue)
            {
                destination.HeaderBytes = (short)Clamp(responseHeadersLength.Value, short.MinValue, short.MaxValue);
            }

            // A body buffer or byte array replaces the ContentBytes taken earlier from the
            // compressed-length key with the body's actual size.
            object httpResponseContent; if (sourceMember.TryGetValue("common.results.waterfall.response.body", out httpResponseContent))
            {
                if (httpResponseContent is EncodedDataBuffer encodedDataBufferContent)
                {
                    destination.HttpResponseContent = DataBufferResolver.Resolve(encodedDataBufferContent);
                    destination.ContentBytes = encodedDataBufferContent.Data.Count;
                }
                else if (httpResponseContent is byte[] respContentBinary)
                {
                    destination.HttpResponseContentBinary = respContentBinary;
                    destination.ContentBytes = respContentBinary.Length;
                }
            }

            #endregion

            return destination;
        }

        /// <summary>
        /// Builds back-to-back phase durations. Each present phase starts where the previous
        /// present phase ended and ends at its own End. Absent phases are skipped, and the chain
        /// continues from the last end. For example, with a start of 100, a blocked end of 110, a
        /// DNS end of 130, no connect, and a send end of 135: blocked spans 100–110, DNS spans
        /// 110–130, and send spans 130–135.
        /// </summary>
        private void CalculateWaterfallTimings(IReadOnlyDictionary<string, object> metricData, SyntheticNodeWaterfallMetric
            snMetric, TimeFrame stepTiming)
        {
            // StartedDateTime is the wall-clock start. StartTimeMSec is the offset of the start
            // timestamp from the step's begin.
            Timestamp startTimestamp; if (metricData.TryGetValue<Timestamp>("common.results.waterfall.start.timestamp", out startTimestamp))
            {
                snMetric.StartedDateTime = _TimingProvider.ToDateTime(startTimestamp);
                var startedTiming = new TimeFrame(stepTiming.Begin, startTimestamp);
                snMetric.StartTimeMSec = TimingResolver.Resolve(startedTiming);
            }

            var blockedFrame = TimeFrame.Invalid;
            var dnsFrame = TimeFrame.Invalid;
            var connectFrame = TimeFrame.Invalid;
            var sslFrame = TimeFrame.Invalid;
            var sendFrame = TimeFrame.Invalid;
            var receiveFrame = TimeFrame.Invalid;
            metricData.TryGetValue<TimeFrame>("common.results.waterfall.common.results.metrics.timeframe.blocked", out blockedFrame);
            metricData.TryGetValue<TimeFrame>("common.results.metrics.timeframe.dns", out dnsFrame);
            metricData.TryGetValue<TimeFrame>("common.results.metrics.timeframe.connect", out connectFrame);
            metricData.TryGetValue<TimeFrame>("common.results.metrics.timeframe.ssl", out sslFrame);
            metricData.TryGetValue<TimeFrame>("common.results.metrics.timeframe.send", out sendFrame);
            metricData.TryGetValue<TimeFrame>("common.results.metrics.timeframe.receive", out receiveFrame);

            //If no timestamp for the start timestamp.
            var lastTimestamp = startTimestamp != Timestamp.Invalid ? startTimestamp : stepTiming.Begin;
            var nextStartTimestamp = lastTimestamp;
            if (blockedFrame != TimeFrame.Invalid)
            {
                var blockFrameResult = new TimeFrame(lastTimestamp, blockedFrame.End);
                snMetric.BlockedTimeMSec = TimingResolver.Resolve(blockFrameResult);
                nextStartTimestamp = blockFrameResult.End;
            }
            var nextStartTimestamp2 = nextStartTimestamp;
            if (dnsFrame != TimeFrame.Invalid)
            {
                var dnsFrameResult = new TimeFrame(nextStartTimestamp, dnsFrame.End);
                snMetric.DnsTimeMSec = TimingResolver.Resolve(dnsFrameResult);
                nextStartTimestamp2 = dnsFrameResult.End;
            }
            var nextStartTimestamp3 = nextStartTimestamp2;
            if (connectFrame != TimeFrame.Invalid)
            {
                var connectFrameResult = new TimeFrame(nextStartTimestamp2, connectFrame.End);
                snMetric.ConnectTimeMSec = TimingResolver.Resolve(connectFrameResult);
                nextStartTimestamp3 = connectFrameResult.End;
            }
            var nextStartTimestamp4 = nextStartTimestamp3;
            if (sslFrame != TimeFrame.Invalid)
            {
                var sslFrameResult = new TimeFrame(nextStartTimestamp3, sslFrame.End);
                snMetric.SslTimeMSec = TimingResolver.Resolve(sslFrameResult);
                nextStartTimestamp4 = sslFrameResult.End;
            }
            var nextStartTimestamp5 = nextStartTimestamp4;
            if (sendFrame != TimeFrame.Invalid)
            {
                var sendFrameResult = new TimeFrame(nextStartTimestamp4, sendFrame.End);
                snMetric.SendTimeMSec = TimingResolver.Resolve(sendFrameResult);
                nextStartTimestamp5 = sendFrameResult.End;
            }
            if (receiveFrame != TimeFrame.Invalid)
            {
                // Wait covers the gap from the end of the last present phase to the start of
                // receive. Receive keeps its own begin and end.
                var waitFrameResult = new TimeFrame(nextStartTimestamp5, receiveFrame.Begin);
                snMetric.WaitTimeMSec = TimingResolver.Resolve(waitFrameResult);
                snMetric.ReceiveTimeMSec = TimingResolver.Resolve(receiveFrame);
            }
        }

        /// <summary>
        /// Scans header text line by line. Splitting on '\n' and trimming also removes any trailing
        /// '\r'. For each line, the tests run in a fixed order, and the first match skips the rest
        /// through continue.
        /// </summary>
        private void ExtractValueFromHeader(SyntheticNodeWaterfallMetric metric, bool isResponse)
        {
            if (metric == null)
                return;
            string value = isResponse
                ? metric.HttpResponseHeaders
                : metric.HttpRequestHeaders;
            if (string.IsNullOrEmpty(value))
                return;
            Match match;
            var headerLines = value.Split('\n');
            for (var x = 0; x < headerLines.Length; ++x)
            {
                try
                {
                    string headerLine = headerLines[x].Trim();
                    if (headerLine.Length == 0)
                        continue;
                    // Only the first Content-Type line is taken; later ones fall through to the
                    // other tests.
                    if (metric.ContentType == null)
                    {
                        match = RegexContentType.Match(headerLine);
                        if (match.Success)
                        {
                            metric.ContentType = match.Groups[1].ToString();
                            continue;
                        }
                    }

                    // Encoding lines are examined until gzip or deflate is found. A line such as
                    // "br" matches but sets neither flag, so later encoding lines are still
                    // checked.
                    if (!metric.IsGzipped && !metric.IsDeflated)
                    {
                        match = RegexContentEncoding.Match(headerLine);
                        if (match.Success)
                        {
                            string headerValue = match.Groups[1].ToString();
                            if (0 <= headerValue.IndexOf("gzip", StringComparison.OrdinalIgnoreCase))
                                metric.IsGzipped = true;
                            else
                            if (0 <= headerValue.IndexOf("deflate", StringComparison.OrdinalIgnoreCase))
                                metric.IsDeflated = true;
                            continue;
                        }
                    }

                    match = RegexConnection.Match(headerLine);
                    if (match.Success)
                    {
                        // A "close" line turns keep-alive off, and a "keep-alive" line turns it
                        // on. Across the request and response passes, the last Connection line
                        // seen decides the value.
                        if (metric.IsKeepAlive)
                        {
                            if (match.Groups[1].ToString().ToLowerInvariant().Equals("close"))
                                metric.IsKeepAlive = false;
                        }
                        else
                        if (match.Groups[1].ToString().ToLowerInvariant().Equals("keep-alive"))
                            metric.IsKeepAlive = true;

                        continue;
                    }

                    // Response headers are searched for Set-Cookie and request headers for Cookie,
                    // and each goes to its own collection on the metric.
                    if (isResponse)
                    {
                        match = RegexSetCookie.Match(headerLine);
                        if (match.Success)
                        {
                            string headerValue = match.Groups[1].ToString();
                            metric.AddCookie(headerValue, trimTrailingNameValueSeparator: true);
                            continue;
                        }
                    }
                    else
                    {
                        match = RegexCookie.Match(headerLine);
                        if (match.Success)
                        {
                            metric.AddCookieRequest(match.Groups[1].ToString(), trimTrailingNameValueSeparator: true);
                            continue;
                        }
                    }

                    // A "block:" header line overwrites the BlockedTimeMSec computed by
                    // CalculateWaterfallTimings, because this scan runs after the timings are set.
                    match = RegexBlockedTime.Match(headerLine);
                    if (match.Success)
                    {
                        metric.BlockedTimeMSec = BaseWaterfallMetric.GetTimingMSec(match.Groups[1].ToString());
                        continue;
                    }
                }
                catch (RegexMatchTimeoutException ex)
                {
                    // A timeout only skips the current line. It is logged at debug level, and the
                    // loop moves on to the next line.
                    var logger = _LoggingProvider.GetLogger(GetType());
                    logger?.Debug($"Regex timed out with source: {ex.Source}, pattern: {ex.Pattern}", ex);
                }
            }
        }

        /// <summary>
        /// Bounds value to the inclusive range. For example, Clamp(40000, -32768, 32767) returns
        /// 32767.
        /// </summary>
        private static int Clamp(int value, int lowValue, int highValue)
        {
            if (value < lowValue)
                return lowValue;
            if (value > highValue)
                return highValue;
            return value;
        }
        #endregion
    }
}
