/*
 * Wraps one curl-based HTTP request for a single-object test step: the constructor builds and
 * initializes the request, SetUrl and its callers re-target it, and SendRequest fetches a
 * response. Each response is written into the step's current waterfall metric, first as timing
 * phases (blocked, DNS, connect, TLS, send, receive) laid end to end, then as URL, address,
 * connection index, headers, body and certificate data. After each request the step's end
 * timestamp is moved forward, so a later request in the same step starts where the previous one
 * ended. Every URL given to the request first passes through the HSTS upgrade in GetHstsUrl.
 */
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using TestPassword = MivoRia.Agent.Domain.ValueTypes.Tests.TestPassword;
using TestUserName = MivoRia.Agent.Domain.ValueTypes.Tests.TestUserName;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Factories;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Http
{
    internal class HttpClient : IHttpClient, IDisposable
    {
        #region Constants

        private const string CharSetHeaderKey = "charset";
        private const string ContentTypeJson = "application/json";
        private const string ContentTypeText = "text/";
        private const string Utf8EncodingText = "utf-8";

        #endregion

        #region Data Members

        /// <summary>
        /// Maps the local port of each response's connection to its waterfall connection index, so
        /// requests that reuse one socket share an index for as long as this client lives.
        /// </summary>
        private IDictionary<int, short> _portToConnectionIdTable = new Dictionary<int, short>();
        private IHttpRequest _request;
        private ITimingConverter _timingUtility;

        #endregion

        #region Properties

        private CancellationToken CancellationToken { get; set; }

        private SnoMonitorContext Context { get; set; }

        private StepResults CurrentStep { get; set; }

        private ILog Log { get; set; }

        private IHttpProxyProvider HttpProxyProvider { get; set; }

        private ISnoMonitorTestSessionPolicy Policy { get; set; }

        /// <summary>
        /// Redirect target reported by the last response, read by UseRedirectUrl.
        /// </summary>
        private string RedirectUrl { get; set; }

        #endregion

        /// <summary>
        /// The null-conditional calls let Dispose run more than once without throwing.
        /// </summary>
        public void Dispose()
        {
            _request?.Dispose();
            _request = null;
            _timingUtility?.Dispose();
            _timingUtility = null;
            _portToConnectionIdTable = null;
        }

        #region Public Methods

        public string Host
        {
            // DnsSafeHost drops the brackets of an IPv6 literal, so the value can go straight to
            // name resolution.
            get { return Url.DnsSafeHost; }
        }

        /// <summary>
        /// When set, the policy's Host header is removed after the next response that isn't 401
        /// Unauthorized, and SendRequest then clears this flag.
        /// </summary>
        public bool IsInternalHostHeader { get; set; }

        public HttpStatusCode ResponseCode { get; private set; }

        public long ResponseContentLength { get; private set; }

        public int ResponseHeaderSize { get; private set; }

        public Uri Url { get; private set; }

        /// <summary>
        /// Timing is assigned before results because AssignTimeMetrics may overwrite
        /// response.ErrorCode for connect or TLS timeouts, and AssignTestResults then copies that
        /// code to the metric; the response is disposed even if either step throws.
        /// </summary>
        public void SendRequest()
        {
            IHttpResponse response = null;
            try
            {
                response = (IHttpResponse)_request.GetResponse();
                AssignTimeMetrics(response);
                AssignTestResults(response);

                // Check if an internal Host header needs to be removed based on the status code of the response
                if (IsInternalHostHeader && ResponseCode != HttpStatusCode.Unauthorized)
                {
                    Policy.RemoveHostHeader();
                    IsInternalHostHeader = false;
                }
            }
            finally
            {
                response?.Dispose();
                response = null;
            }
        }

        /// <summary>
        /// An Invalid user name or password is passed as null, so the request receives no value for
        /// that part.
        /// </summary>
        public void SetProxyAuthenticationParameters()
        {
            TestUserName proxyUser = Policy.ProxyUserName;
            TestPassword proxyPassword = Policy.ProxyPassword;
            string proxyDomain = Policy.Domain;

            string proxyUserName = proxyUser == TestUserName.Invalid ? null : proxyUser.ToString();
            string proxyPasswordText = proxyPassword == TestPassword.Invalid ? null : proxyPassword.ToString();

            _request.SetProxyAuthenticationParameters(proxyDomain, proxyUserName, proxyPasswordText);
        }

        public void SetResolvedIpAddress(IPAddress address)
        {
            _request.SetResolvedIpAddress(address.ToString());
        }

        /// <summary>
        /// Points the request at sniHost while sending to sniAddress, but passes
        /// UpdateMetricUrl.No, so Url and the metrics keep the original host; for example, host A
        /// with sniHost B gives the request a URL with host B while Host still returns A.
        /// </summary>
        public void SetSniValues(string sniHost, IPAddress sniAddress)
        {
            var uriBuilder = new UriBuilder(Url) { Host = sniHost };
            
            _request.SetSniValue(sniAddress.ToString());
            SetUrl(uriBuilder.Uri, UpdateMetricUrl.No);
        }

        /// <summary>
        /// The proxy is looked up for the HSTS-upgraded URL rather than the one passed in, and the
        /// policy headers are refreshed only after the request has its new URL.
        /// </summary>
        public void SetUrl(Uri url, UpdateMetricUrl isUpdateMetricUrl = UpdateMetricUrl.Yes)
        {
            Uri uri = GetHstsUrl(url);

            _request.SetUrl(uri, Policy, HttpProxyProvider.GetProxy(uri));

            if (isUpdateMetricUrl == UpdateMetricUrl.Yes)
            {
                Url = uri;
            }

            _request.UpdateHeaders(Policy);
        }

        /// <summary>
        /// Returns false and leaves the request unchanged when the last response reported no
        /// redirect. The trimmed text must be an absolute URI, because new Uri throws
        /// UriFormatException on relative or malformed text.
        /// </summary>
        public bool UseRedirectUrl()
        {
            if (string.IsNullOrWhiteSpace(RedirectUrl))
            {
                return false;
            }

            Uri newUrl = new Uri(RedirectUrl.Trim());
            SetUrl(newUrl, UpdateMetricUrl.Yes);

            return true;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Context and step results are cast to their concrete types, so any other implementation
        /// throws InvalidCastException here. Every property is assigned before CreateRequest
        /// because that call reads Policy, Context, HttpProxyProvider and CancellationToken.
        /// </summary>
        public HttpClient(ISnoMonitorTestSessionPolicy policy, IMonitorContext context, IStepResults stepResults,
            Uri url, IHttpProxyProvider httpProxyProvider, CancellationToken cancellationToken)
        {
            _timingUtility = TimingConverterFactory.Create(context.TimingProvider);
            Policy = policy;
            Context = (SnoMonitorContext)context;
            CurrentStep = (StepResults)stepResults;
            CancellationToken = cancellationToken;
            Log = context.LoggerServices.GetLogger(GetType());
            HttpProxyProvider = httpProxyProvider;
            CreateRequest(url);
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Used when the connection never completed: the whole curl time is charged to the connect
        /// phase, which starts after DNS, or after the blocked phase when DNS timing is invalid.
        /// For example, blocked ending at 10 ms with no DNS and 3000 ms of total curl time gives a
        /// connect phase from 10 to 3010 ms, and the step end moves to 3010.
        /// </summary>
        private void AssignConnectTimeoutMetrics(IHttpResponse response)
        {
            WaterfallMetricItem metric = (WaterfallMetricItem)CurrentStep.CurrentMetric;
            Timestamp metricStartTimestamp = metric.DnsTiming.IsInvalid ? metric.BlockedTiming.End : metric.DnsTiming.End;
            Milliseconds connectTime = _timingUtility.ToMilliseconds(response.TotalCurlTime);
            metric.ConnectTiming = _timingUtility.ToTimeFrame(metricStartTimestamp, connectTime);
            CurrentStep.StepTiming = new TimeFrame(CurrentStep.StepTiming.Begin, metric.ConnectTiming.End);
        }

        /// <summary>
        /// A body is recorded only when response headers are present. It is stored as raw bytes
        /// when no charset can be determined, and otherwise as an encoded buffer tagged with that
        /// charset.
        /// </summary>
        private void AssignResponseData(IHttpResponse response, WaterfallMetricItem metric)
        {
            if (response.ResponseHeaders?.Count > 0)
            {
                metric.ResponseHeaderDataEncoded = new EncodedDataBuffer(response.ResponseHeaders);

                if (response.ResponseData?.Count > 0)
                {
                    string encoding = GetContentEncoding(response.ContentType);

                    if (string.IsNullOrEmpty(encoding))
                    {
                        metric.ResponseBodyRaw = response.ResponseData.ToList();
                        return;
                    }

                    metric.ResponseBodyEncoded = new EncodedDataBuffer(response.ResponseData) { EncodingWebName = encoding };
                }
            }
        }

        private void AssignResponseStatus(IHttpResponse response, WaterfallMetricItem metric)
        {
            if (response.ResponseStatus == null)
            {
                return;
            }

            metric.ProtocolVersion = response.ResponseStatus.ProtocolVersion;
            metric.ProtocolStatusText = response.ResponseStatus.StatusText;
        }

        /// <summary>
        /// A chain or handshake text overwrites the metric only when it is non-empty; otherwise the
        /// metric keeps its previous value.
        /// </summary>
        private void AssignSslCertificateData(IHttpResponse response, WaterfallMetricItem metric)
        {
            if (response.SslCertificateChain?.Any() == true)
            {
                metric.SslCertificateChain = response.SslCertificateChain;
            }

            if (!string.IsNullOrWhiteSpace(response.SslHandshakeData))
            {
                metric.SslHandshakeData = response.SslHandshakeData;
            }
        }

        /// <summary>
        /// Used when the TLS handshake didn't finish: connect timing is kept, the TLS phase runs
        /// from connect end for the rest of curl's total time, and the step end moves to TLS end.
        /// </summary>
        private void AssignSslTimeoutMetrics(IHttpResponse response)
        {
            WaterfallMetricItem metric = (WaterfallMetricItem)CurrentStep.CurrentMetric;
            // The TLS phase starts at curl's cumulative connect time, which already includes DNS,
            // measured from curl's start. For example, 50 ms connect and 500 ms total give a 450 ms
            // TLS phase.
            TimeFrame sendTimeFrame = _timingUtility.ToTimeFrame(response.TotalCurlTime.Begin, new Milliseconds((int)response.ConnectTime));
            var sendFromConnectEnd = new TimeFrame(sendTimeFrame.End, response.TotalCurlTime.End);
            var sendTime = _timingUtility.ToMilliseconds(sendFromConnectEnd);
            metric.SslTiming = _timingUtility.ToTimeFrame(metric.ConnectTiming.End, sendTime);
            // Overwrites any curl error code, so AssignTestResults records a TLS handshake timeout
            // instead.
            response.ErrorCode = "common.results.error.other.tls-handshake-timeout";
            CurrentStep.StepTiming = new TimeFrame(CurrentStep.StepTiming.Begin, metric.SslTiming.End);
        }

        /// <summary>
        /// ResponseCode is set here, and SendRequest reads it right afterwards to decide whether to
        /// drop the Host header.
        /// </summary>
        private void AssignTestResults(IHttpResponse response)
        {
            WaterfallMetricItem metric = (WaterfallMetricItem)CurrentStep.CurrentMetric;
            metric.Url = Url;
            metric.Port = new InternetPort(Url.Port);
            metric.HostName = Url.DnsSafeHost;
            metric.ProtocolStatusCode = ResponseCode = (HttpStatusCode)response.ResponseCode;

            // Through a proxy, port and address describe the proxy. Curl's primary IP is used when
            // it parses; otherwise the proxy host is used only if no connection time was recorded,
            // and a bad IP after a connection is only logged.
            if (HttpProxyProvider.IsProxyConfigured(Url))
            {
                metric.Port = new InternetPort(response.ProxyPort);

                if (IPAddress.TryParse(response.PrimaryIpAddress, out IPAddress ipAddress))
                {
                    metric.Address = ipAddress;
                }
                else
                {
                    if ((int)response.ConnectTime == 0)
                    {
                        var proxyUrl = HttpProxyProvider.GetProxy(Url);

                        if (IPAddress.TryParse(proxyUrl.DnsSafeHost, out ipAddress))
                        {
                            metric.Address = ipAddress;
                        }
                        else
                        {
                            Log.Warn($"[{Policy.UniqueId}]Error: Invalid IP Address ({proxyUrl.DnsSafeHost}) found in proxy configuration.");
                        }
                    }
                    else
                    {
                        Log.Info($"[{Policy.UniqueId}]Error: Malformed IP Address ({response.PrimaryIpAddress}) received for Url: {Url}");
                    }
                }
            }

            // A local port seen before reuses its index. A new port gets one more than the highest
            // index among the step's metrics, so indexes 0 and 1 lead to 2.
            if (_portToConnectionIdTable.TryGetValue(response.LocalPort, out short connectionIndex))
            {
                metric.ConnectionIndex = new ConnectionId(connectionIndex);
            }
            else
            {
                short nextAvailableIndex = CurrentStep.Metrics.Max(metricItem => (short)((WaterfallMetricItem)metricItem).ConnectionIndex);
                nextAvailableIndex++;
                metric.ConnectionIndex = new ConnectionId(nextAvailableIndex);
                _portToConnectionIdTable.Add(response.LocalPort, nextAvailableIndex);
            }

            // Initiator and parent both point to index Count − 2, for example 1 when the step
            // holds three metrics.
            if (CurrentStep.Metrics.Count > 1)
            {
                metric.InitiatorIndex = (ushort)(CurrentStep.Metrics.Count - 2);
                metric.ParentIndex = metric.InitiatorIndex;
            }

            // When more bytes were received than the declared content length, that length is taken
            // as the compressed size, capped at int.MaxValue to fit the int field.
            if (response.ResponseDataActualSize > response.ContentLength)
            {
                metric.ContentByteLengthCompressed = response.ContentLength > int.MaxValue ? int.MaxValue : (int)response.ContentLength;
            }

            metric.ContentIsCached = false;
            metric.ProtocolMethod = new System.Net.Http.HttpMethod(_request.Easy.CustomRequest);
            RedirectUrl = response.RedirectUrl;
            ResponseContentLength = response.ContentLength;
            ResponseHeaderSize = response.HeaderSize;
            AssignResponseStatus(response, metric);
            AssignRequestData(response, metric);
            AssignResponseData(response, metric);
            AssignSslCertificateData(response, metric);
            
            // Default to the response error code.
            if (!string.IsNullOrEmpty(response.ErrorCode))
            {
                metric.ErrorCode = response.ErrorCode;
            }
        }

        /// <summary>
        /// Lays the phases end to end: blocked from the metric start, then DNS, connect, TLS for
        /// https, send, the wait, and receive. Curl's cumulative times become phase lengths by
        /// subtraction. A connect or TLS timeout uses a shorter layout and returns early.
        /// </summary>
        private void AssignTimeMetrics(IHttpResponse response)
        {
            WaterfallMetricItem metric = (WaterfallMetricItem)CurrentStep.CurrentMetric;

            Milliseconds blockedTime = GetBlockedTime(response);
            // The first metric of a step starts at the step's begin; later metrics start at the
            // step's current end, which earlier requests have already advanced.
            metric.StartTimestamp = CurrentStep.Metrics.Count == 1 ? CurrentStep.StepTiming.Begin : CurrentStep.StepTiming.End;
            metric.BlockedTiming = _timingUtility.ToTimeFrame(metric.StartTimestamp, blockedTime);
            metric.DnsTiming = _timingUtility.ToTimeFrame(metric.BlockedTiming.End, metric.DnsTiming);
            Timestamp metricStartTimestamp = metric.DnsTiming.IsInvalid ? metric.BlockedTiming.End : metric.DnsTiming.End;

            if (IsConnectTimeout(response))
            {
                AssignConnectTimeoutMetrics(response);

                // When cancellation was requested, curl's own error code stays in place of the
                // connection-failure code.
                if (!CancellationToken.IsCancellationRequested)
                {
                    response.ErrorCode = "common.results.error.other.connection-failure";
                }

                return;
            }

            // Curl's connect time includes DNS, so DNS is subtracted: 30 ms DNS and 80 ms connect
            // give a 50 ms connect phase.
            metric.ConnectTiming = _timingUtility.ToTimeFrame(metricStartTimestamp, new Milliseconds((long)response.ConnectTime - (long)response.DnsTime));
            Timestamp previousStepEnd = metric.ConnectTiming.End;

            if (Url.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.InvariantCultureIgnoreCase))
            {
                if (IsSslTimeout(response))
                {
                    AssignSslTimeoutMetrics(response);
                    return;
                }

                // SslTime is also cumulative from the start, so connect time is subtracted: 80 ms
                // connect and TLS done at 200 ms give a 120 ms TLS phase.
                var sslTime = new Milliseconds((long)response.SslTime - (long)response.ConnectTime);
                metric.SslTiming = _timingUtility.ToTimeFrame(metric.ConnectTiming.End, sslTime);

                previousStepEnd = metric.SslTiming.End;
            }

            // sendTime holds the gap from the end of sending to the start of receiving. Send is
            // placed after connect or TLS, then this gap, then receive; for example, send 2 ms,
            // gap 40 ms and receive 5 ms after a TLS end at 200 give send 200–202 and receive
            // 242–247.
            var sendTimeFrame = new TimeFrame(response.SendTime.End, response.ReceiveTime.Begin);
            var sendTime = _timingUtility.ToMilliseconds(sendTimeFrame);
            metric.SendTiming = _timingUtility.ToTimeFrame(previousStepEnd, _timingUtility.ToMilliseconds(response.SendTime));

            var receiveTimeFrame = _timingUtility.ToTimeFrame(metric.SendTiming.End, sendTime);
            metric.ReceiveTiming = _timingUtility.ToTimeFrame(receiveTimeFrame.End, _timingUtility.ToMilliseconds(response.ReceiveTime));
            // The next request's metric starts at this new step end.
            CurrentStep.StepTiming = new TimeFrame(CurrentStep.StepTiming.Begin, metric.ReceiveTiming.End);
        }

        /// <summary>
        /// Url is HSTS-upgraded before the provider creates the request, and InitializeRequest
        /// looks up the proxy for that upgraded URL.
        /// </summary>
        private void CreateRequest(Uri url)
        {
            Url = GetHstsUrl(url);
            _request = (IHttpRequest)Context.HttpProvider.CreateWebRequest(Url);
            InitializeRequest();
        }

        /// <summary>
        /// Blocked time runs from the metric's StartTimestamp to the DNS begin, or to curl's start
        /// when DNS timing is invalid.
        /// </summary>
        private Milliseconds GetBlockedTime(IHttpResponse response)
        {
            WaterfallMetricItem metric = (WaterfallMetricItem)CurrentStep.CurrentMetric;

            var blockedTime = new TimeFrame(metric.StartTimestamp, metric.DnsTiming.IsInvalid ? response.TotalCurlTime.Begin : metric.DnsTiming.Begin);

            return _timingUtility.ToMilliseconds(blockedTime);
        }

        /// <summary>
        /// With HSTS on, a non-https URL is rewritten to https and the InternetPort.Http port
        /// becomes InternetPort.Https; any other explicit port is kept. The ordinal scheme check
        /// works because Uri stores schemes in lower case.
        /// </summary>
        private Uri GetHstsUrl(Uri uri)
        {
            if (Policy.UseStrictTransportSecurity && !uri.Scheme.Equals(Uri.UriSchemeHttps))
            {
                var uriBuilder = new UriBuilder(uri) { Scheme = Uri.UriSchemeHttps };

                if (uriBuilder.Port == (int)InternetPort.Http)
                {
                    uriBuilder.Port = (int)InternetPort.Https;
                }

                return uriBuilder.Uri;
            }

            return uri;
        }

        private void InitializeRequest()
        {
            _request.Initialize(Policy, Context, HttpProxyProvider.GetProxy(Url), CancellationToken);
        }

        /// <summary>
        /// All three conditions must hold: zero connect time, no send phase, and a
        /// could-not-connect, timeout or callback-abort error code.
        /// </summary>
        private bool IsConnectTimeout(IHttpResponse response)
        {
            return (int)response.ConnectTime == 0
                && response.SendTime == TimeFrame.Invalid
                && (response.ErrorCode?.Equals("results.error.curl.could-not-connect") == true
                    || response.ErrorCode?.Equals("results.error.curl.operation-timed-out") == true
                    || response.ErrorCode?.Equals("results.error.curl.aborted-by-callback") == true);
        }

        /// <summary>
        /// Same test for the TLS stage with zero TLS time; could-not-connect is not among the
        /// accepted codes here.
        /// </summary>
        private bool IsSslTimeout(IHttpResponse response)
        {
            return (int)response.SslTime == 0
                && response.SendTime == TimeFrame.Invalid
                && (response.ErrorCode?.Equals("results.error.curl.operation-timed-out") == true
                    || response.ErrorCode?.Equals("results.error.curl.aborted-by-callback") == true);
        }

        /// <summary>
        /// Headers and body are checked separately; a null or empty collection leaves that metric
        /// field unset.
        /// </summary>
        private static void AssignRequestData(IHttpResponse response, WaterfallMetricItem metric)
        {
            if (response.RequestHeaders?.Count > 0)
            {
                metric.RequestHeaderDataEncoded = new EncodedDataBuffer(response.RequestHeaders);
            }

            if (response.RequestBody?.Count > 0)
            {
                metric.RequestBodyEncoded = new EncodedDataBuffer(response.RequestBody);
            }
        }

        /// <summary>
        /// An explicit charset parameter wins; otherwise JSON types and text types default to
        /// utf-8, and anything else returns null so the body is stored raw. For example,
        /// "text/html; charset=ISO-8859-1" gives ISO-8859-1, "application/problem+json" gives
        /// utf-8, and "image/png" gives null.
        /// </summary>
        private static string GetContentEncoding(string contentType)
        {
            if (string.IsNullOrWhiteSpace(contentType))
            {
                return null;
            }

            string charset = ExtractCharset(contentType);
            if (!string.IsNullOrEmpty(charset))
            {
                return charset;
            }

            if (IsJsonMediaType(contentType) || IsTextMediaType(contentType))
            {
                return Utf8EncodingText;
            }

            return null;
        }

        /// <summary>
        /// Surrounding whitespace and quotes are stripped from the value, so charset="utf-8" yields
        /// utf-8; a Content-Type that doesn't parse yields null.
        /// </summary>
        private static string ExtractCharset(string contentType)
        {
            if (!MediaTypeHeaderValue.TryParse(contentType, out MediaTypeHeaderValue parsedContentType))
            {
                return null;
            }

            foreach (var parameter in parsedContentType.Parameters)
            {
                if (parameter.Name.Equals(CharSetHeaderKey, StringComparison.OrdinalIgnoreCase))
                {
                    return parameter.Value?.Trim().Trim('"');
                }
            }

            return null;
        }

        private static bool IsJsonMediaType(string contentType)
        {
            string mediaType = GetMediaType(contentType);

            if (string.IsNullOrEmpty(mediaType))
            {
                return false;
            }

            return mediaType.Equals(ContentTypeJson, StringComparison.OrdinalIgnoreCase)
                || mediaType.EndsWith("+json", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsTextMediaType(string contentType)
        {
            string mediaType = GetMediaType(contentType);

            if (string.IsNullOrEmpty(mediaType))
            {
                return false;
            }

            return mediaType.StartsWith(ContentTypeText, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A malformed Content-Type fails TryParse and returns null, so it counts as neither JSON
        /// nor text.
        /// </summary>
        private static string GetMediaType(string contentType)
        {
            if (!MediaTypeHeaderValue.TryParse(contentType, out MediaTypeHeaderValue parsedContentType))
            {
                return null;
            }

            return parsedContentType.MediaType;
        }

        #endregion
    }
}
