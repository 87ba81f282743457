using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Web
{
    /// <summary>
    /// The HTTP client of the jobs (the WinHTTP wrapper's surface), on HttpClient/SocketsHttpHandler.
    /// Run sends one request and keeps status, headers, body (decompressed) and timings; failures are
    /// reported through ErrorCode/LastError instead of exceptions. OnResolve and OnConnected report the
    /// name resolution and connection of each request.
    /// </summary>
    public class WinHttp : IDisposable
    {
        public const int DefaultTimeoutMSec = 30000;

        public event EventHandler<WinHttpResolveEventArgs> OnResolve;
        public event EventHandler<WinHttpReadDataEventArgs> OnReadData;
        /// <summary>Raised before a host name is resolved: a handler may supply the address (IsOverride, or its own lookup
        /// in IPAddress and ResolveTime); OnResolve then reports the address used.</summary>
        public event EventHandler<WinHttpResolveEventArgs> OnPreResolve;
        /// <summary>Raised for each new connection; the handler numbers it (ConnectionIndex).</summary>
        public event EventHandler<WinHttpConnectionEventArgs> OnConnection;
        /// <summary>Raised when the request is ready, right before it is sent (callers delay requests here).</summary>
        public event EventHandler<EventArgs> OnPreWait;

        /// <summary>Redirects followed within one request (WinHTTP's default).</summary>
        public static int MaxRedirects { get; set; } = 10;
        /// <summary>Callers write request details to their debug log when set.</summary>
        public static bool LogDetails { get; set; }
        /// <summary>Each finished request is logged (status, bytes, time) when set.</summary>
        public static bool LogCompletion { get; set; }
        /// <summary>Log of instances that have none of their own (set by Init).</summary>
        public static ILogger DefaultLog { get; private set; }

        /// <summary>
        /// Sets the log of instances without one. maxInstances (the WinHTTP session handles to reserve) needs no
        /// reservation here: each request opens its own connection.
        /// </summary>
        public static void Init(ILogger log, int maxInstances)
        {
            DefaultLog = log;
        }
        /// <summary>Longest time of one URL (callers end steps after it) and most bytes of one response, unless an instance overrides them.</summary>
        public static int MaxUrlTimeSecStatic { get; set; } = 60;
        /// <summary>
        /// 64 * 1024 * 1024 = 67,108,864 bytes.
        /// </summary>
        public static int MaxBytesPerUrlStatic { get; set; } = 64 * 1024 * 1024;
        public int MaxUrlTimeSecOverride { get; set; }
        public int MaxBytesPerUrlOverride { get; set; }
        /// <summary>
        /// An override of 0 or less falls back to the static value.
        /// </summary>
        public int MaxUrlTimeSec => 0 < MaxUrlTimeSecOverride ? MaxUrlTimeSecOverride : MaxUrlTimeSecStatic;
        public int MaxBytesPerUrl => 0 < MaxBytesPerUrlOverride ? MaxBytesPerUrlOverride : MaxBytesPerUrlStatic;
        public int ConnectTimeoutMSecOverride { get; set; }
        public int ReceiveTimeoutMSecOverride { get; set; }
        /// <summary>null: AllowAutoRedirect decides.</summary>
        public bool? AllowRedirectsOverride { get; set; }
        /// <summary>Cookies received are sent again on later requests of this instance unless set.</summary>
        public bool DisableCookies { get; set; }
        /// <summary>The caller's data for this instance (its connection data).</summary>
        public object AssociatedObject { get; set; }
        /// <summary>Callers hold it while they run a request on this instance.</summary>
        public object LockObject { get; } = new object();

        private readonly CookieContainer _cookies = new CookieContainer();
        private CancellationTokenSource _cancel;
        private bool _isCanceled;
        private bool _proxyInUse;
        private string _sentRequestHeaders;

        public Logger Log { get; set; }
        /// <summary>
        /// The configured value is read when the instance is constructed; later changes reach only
        /// new instances.
        /// </summary>
        public int TimeoutMSec { get; set; } = ConfiguredTimeoutMSec;

        public const string ParameterTimeoutMSec = "WinHttpTimeoutMSec";
        public static readonly MivoRia.Common.Core.Configuration.ConfigParameterIntegerLimits TimeoutMSecLimits =
            new MivoRia.Common.Core.Configuration.ConfigParameterIntegerLimits(DefaultTimeoutMSec, 1000, 600000);

        /// <summary>Request timeout of new instances, from the WinHttpTimeoutMSec parameter.</summary>
        public static int ConfiguredTimeoutMSec { get; private set; } = DefaultTimeoutMSec;

        /// <summary>
        /// Adds the WinHttpTimeoutMSec parameter. isInteractive (command-line tools) offers it on the command line too;
        /// services read it from their configuration.
        /// </summary>
        public static void AddParameters(MivoRia.Common.Core.Configuration.ConfigParameterContainer parameters, bool isInteractive)
        {
            // A parameter already in the container is left as is, so repeated calls add it once.
            if (null == parameters || null != parameters[ParameterTimeoutMSec])
            {
                return;
            }
            var inputTypes = isInteractive
                ? MivoRia.Common.Core.Configuration.ConfigParameter.InputTypes.All
                : MivoRia.Common.Core.Configuration.ConfigParameter.InputTypes.EnvironmentNameValueCollection;
            parameters.Add(new MivoRia.Common.Core.Configuration.IntConfigParameter(ParameterTimeoutMSec, "Timeout of HTTP requests (milliseconds).",
                TimeoutMSecLimits, inputTypes, value => ConfiguredTimeoutMSec = value));
        }
        public bool AllowAutoRedirect { get; set; } = true;
        public string UserAgent { get; set; } = "MivoRia-Agent";

        public WinHttpErrorCode ErrorCode { get; set; }
        public bool HasNoErrorCode => WinHttpErrorCode.None == ErrorCode;
        public int LastError { get; private set; }
        public string LastErrorMethod { get; private set; }
        public ushort ReturnCode { get; private set; }
        public string ResponseHeaders { get; private set; }
        public byte[] ResponseData { get; private set; }
        public byte[] ResponseDataDecompressed { get; private set; }
        /// <summary>
        /// The body is always decoded as UTF-8, whatever charset the response declares.
        /// </summary>
        public string ResponseString => null == ResponseDataDecompressed ? null : Encoding.UTF8.GetString(ResponseDataDecompressed);
        public string RemoteIPAddress { get; private set; }

        /// <summary>Timings of the last request in milliseconds.</summary>
        public double ResolveTime { get; private set; }
        public double ConnectTime { get; private set; }
        public double SslTime { get; private set; }
        public double FirstByteTime { get; private set; }
        public double TotalTime { get; private set; }

        /// <summary>The last request and response as the waterfall metrics read them (times in seconds).</summary>
        public string Url { get; private set; }
        public WinHttpMethod HttpMethod { get; private set; }
        public string HttpMethodString { get; private set; }
        /// <summary>Host of the current request.</summary>
        public string ServerName => Uri.TryCreate(Url, UriKind.Absolute, out Uri uri) ? uri.Host : null;
        /// <summary>Absolute target of a redirect response that was not followed, or null.</summary>
        public string RedirectLocation { get; private set; }
        public string RequestHeaders { get; private set; }
        public byte[] PostData { get; private set; }
        public string ContentType { get; private set; }
        public int HttpVersion { get; private set; }
        public bool IsChunked { get; private set; }
        public bool IsKeepAlive { get; private set; }
        public bool IsGzipped { get; private set; }
        public bool IsDeflated { get; private set; }
        public IList<string> ListCookies { get; private set; }
        public IList<string> ListCookiesRequest { get; private set; }
        public short ConnectionIndex { get; private set; }
        public byte RedirectLevel => 0;
        /// <summary>Redirects are followed inside one request, so there is no separate redirect request.</summary>
        public WinHttp RedirectWinHttp => null;
        public string IpAddress => RemoteIPAddress;
        public int ResponseHeadersLength => ResponseHeaders?.Length ?? 0;
        public int ResponseDataLength => ResponseData?.Length ?? 0;
        public int ResponseDataDecompressedLength => ResponseDataDecompressed?.Length ?? 0;
        public int ContentLengthDecompressed => ResponseDataDecompressedLength;
        public double TimeBlocked => 0;
        public double TimeDns => ResolveTime / 1000;
        public double TimeConnection => ConnectTime / 1000;
        public double TimeSsl => SslTime / 1000;
        public double TimeSend => 0;
        /// <summary>
        /// Example: FirstByteTime 250, ResolveTime 20, ConnectTime 30 and SslTime 0 give 0.2 s. On
        /// a reused connection the parts are 0 and all of it counts as wait.
        /// </summary>
        public double TimeWait => Math.Max(0, FirstByteTime - ResolveTime - ConnectTime - SslTime) / 1000;
        public double TimeReceive => Math.Max(0, TotalTime - FirstByteTime) / 1000;

        /// <summary>The response header line "Name: value" of the given name ("Name" or "Name:"), or null.</summary>
        public string GetResponseHeader(string name)
        {
            return FindHeader(ResponseHeaders, name);
        }

        /// <summary>The header line "Name: value" that the last request sent (Host and User-Agent included), or null.</summary>
        public string GetRequestHeader(string name)
        {
            return FindHeader(_sentRequestHeaders, name);
        }

        private static string FindHeader(string headers, string name)
        {
            // Both "Name" and "Name:" match; the colon is appended, so "Host" never matches
            // "Hostname:". The whole line is returned.
            return (headers ?? string.Empty).Split("\r\n").FirstOrDefault(h => h.StartsWith(name.TrimEnd(':') + ":", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Redirects are followed within a request, so this instance holds the final response.</summary>
        public WinHttp GetFinalWinHttp()
        {
            return this;
        }

        /// <summary>The instance that started the request chain: this one (no separate redirect requests).</summary>
        public WinHttp GetTopWinHttp()
        {
            return this;
        }

        public void SetTimeoutsOverrideToAll(int mSec)
        {
            ConnectTimeoutMSecOverride = ReceiveTimeoutMSecOverride = mSec;
        }

        /// <summary>Aborts the request in progress (from another thread); it ends with WinHttpOperationCanceled.</summary>
        public void Cancel()
        {
            // The flag is set before the token trips, so SetError can tell a Cancel from a
            // timeout; both trip the same token.
            _isCanceled = true;
            try
            {
                // The request may end and dispose its token source between the null check and
                // Cancel.
                _cancel?.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>Forgets the last request and response.</summary>
        public void Clear()
        {
            Reset();
        }

        public static WinHttpMethod StringToWinHttpMethod(string method)
        {
            // Unknown names become Get. HttpMethodString still keeps the text as sent.
            return Enum.TryParse(method, true, out WinHttpMethod result) ? result : WinHttpMethod.Get;
        }

        public static string WinHttpMethodToString(WinHttpMethod method)
        {
            return method.ToString().ToUpperInvariant();
        }

        public bool Run(string url, string headers, string postData)
        {
            return Run(url, headers, null, ToBytes(postData));
        }

        public bool Run(string url, string headers, byte[] postData)
        {
            return Run(url, headers, null, postData);
        }

        public bool Run(string url, string headers, string postData, bool ignoreSslErrors)
        {
            return Run(url, headers, null, ToBytes(postData), IgnoreSslFailures: ignoreSslErrors);
        }

        public bool Run(string url, string headers, string method, string postData, WinHttpAuthScheme scheme = WinHttpAuthScheme.None,
            string userName = null, string password = null, bool isAsync = false, bool ignoreSslErrors = false, bool retrySslUnknownError = false)
        {
            return Run(url, headers, method, ToBytes(postData), scheme, userName, password, isAsync, ignoreSslErrors, retrySslUnknownError);
        }

        public bool Run(string url, string headers, string method, byte[] postData, WinHttpAuthScheme scheme, string userName, string password,
            bool isAsync, bool ignoreSslErrors, X509Certificate2Collection sslAuthCerts)
        {
            return Run(url, headers, method, postData, scheme, userName, password, isAsync, ignoreSslErrors, false, null, sslAuthCerts);
        }

        public bool Run(string url, string headers, string method, byte[] postData, WinHttpAuthScheme scheme, string userName, string password,
            bool isAsync, bool ignoreSslErrors, string certPath)
        {
            return Run(url, headers, method, postData, scheme, userName, password, isAsync, ignoreSslErrors, false, null, null, certPath);
        }

        /// <summary>
        /// Sends the request (GET, or POST when there is post data and no method) and reads the whole response.
        /// headers are "Name: value" lines. Returns true when a response arrived (any status: see ReturnCode).
        /// </summary>
        public bool Run(string url, string headers = null, string method = null, byte[] postData = null,
            WinHttpAuthScheme scheme = WinHttpAuthScheme.None, string userName = null, string password = null, bool isAsync = false,
            bool IgnoreSslFailures = false, bool retrySslUnknownError = false, X509Certificate2 sslAuthCert = null,
            X509Certificate2Collection sslAuthCertChain = null, string certPath = null)
        {
            Reset();
            var total = Stopwatch.StartNew();
            // The receive override replaces TimeoutMSec, and MaxUrlTimeSecOverride can only
            // shorten it: 30000 ms with 10 s gives 10000 ms. The static MaxUrlTimeSec is not
            // applied here.
            int timeoutMSec = 0 < ReceiveTimeoutMSecOverride ? ReceiveTimeoutMSecOverride : TimeoutMSec;
            if (0 < MaxUrlTimeSecOverride)
            {
                timeoutMSec = Math.Min(timeoutMSec, 1000 * MaxUrlTimeSecOverride);
            }
            _isCanceled = false;
            // One token covers send and body read. Math.Max keeps the delay positive, because -1
            // would mean no timeout and other negatives throw.
            using var cancel = _cancel = new CancellationTokenSource(Math.Max(1, timeoutMSec));
            try
            {
                // Handler and client are new for each Run, so connections are never reused across
                // requests; cookies persist through _cookies. A malformed URL throws here, before
                // Url is set, and ends as WinHttpInvalidUrl.
                using var handler = CreateHandler(new Uri(url), IgnoreSslFailures, sslAuthCert, sslAuthCertChain, certPath, scheme, userName, password);
                // HttpClient's own timeout (100 s by default) is switched off so that only the
                // cancel token governs.
                using var client = new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
                Url = url;
                PostData = postData;
                RequestHeaders = headers;
                // POST is chosen whenever postData is non-null, even an empty array. The request
                // itself uses method as given, not upper-cased.
                HttpMethodString = (method ?? (null != postData ? "POST" : "GET")).ToUpperInvariant();
                HttpMethod = StringToWinHttpMethod(HttpMethodString);
                // The lines are split on '\n' only; Trim removes the trailing '\r'. Substring(7)
                // skips "Cookie:".
                ListCookiesRequest = (headers ?? string.Empty).Split('\n').Where(h => h.StartsWith("Cookie:", StringComparison.OrdinalIgnoreCase)).Select(h => h.Substring(7).Trim()).ToList();
                using var request = new HttpRequestMessage(new System.Net.Http.HttpMethod(method ?? (null != postData ? "POST" : "GET")), url);
                HttpContent content = null != postData ? new ByteArrayContent(postData) : null;
                request.Content = content;
                foreach (string line in (headers ?? string.Empty).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int colon = line.IndexOf(':');
                    if (colon <= 0)
                    {
                        continue;
                    }
                    string name = line.Substring(0, colon).Trim(), value = line.Substring(colon + 1).Trim();
                    // Headers the request collection rejects (Content-Type, for example) go to the
                    // content. Without a body they are dropped.
                    if (!request.Headers.TryAddWithoutValidation(name, value) && null != content)
                    {
                        content.Headers.TryAddWithoutValidation(name, value);
                    }
                }
                // A User-Agent from the caller's headers wins over UserAgent.
                if (!request.Headers.Contains("User-Agent"))
                {
                    request.Headers.TryAddWithoutValidation("User-Agent", UserAgent);
                }
                // Host is added from the URL when the caller gave none, as the handler sends it.
                // Headers the handler adds later (cookies from the container, credentials) are not
                // in this record.
                _sentRequestHeaders = string.Join("\r\n", (null == request.Headers.Host ? new[] { "Host: " + request.RequestUri.Authority } : new string[0])
                    .Concat(request.Headers.Concat(content?.Headers ?? Enumerable.Empty<KeyValuePair<string, IEnumerable<string>>>())
                    .Select(h => h.Key + ": " + string.Join(", ", h.Value))));
                // total is already running, so a delay in this handler counts into FirstByteTime,
                // TimeWait and TotalTime.
                OnPreWait?.Invoke(this, EventArgs.Empty);
                using HttpResponseMessage response = client.Send(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                using var abortRead = cancel.Token.Register(response.Dispose);
                FirstByteTime = total.Elapsed.TotalMilliseconds;
                ReturnCode = (ushort)response.StatusCode;
                // With redirects followed, this is the final response; Location is kept only for a
                // 3xx that was not followed.
                if (null != response.Headers.Location && 300 <= ReturnCode && 400 > ReturnCode)
                {
                    RedirectLocation = new Uri(request.RequestUri, response.Headers.Location).AbsoluteUri;
                }
                ContentType = response.Content.Headers.ContentType?.ToString();
                HttpVersion = response.Version.Major;
                IsChunked = true == response.Headers.TransferEncodingChunked;
                IsKeepAlive = true != response.Headers.ConnectionClose;
                IsGzipped = response.Content.Headers.ContentEncoding.Contains("gzip");
                IsDeflated = response.Content.Headers.ContentEncoding.Contains("deflate");
                ListCookies = response.Headers.TryGetValues("Set-Cookie", out var cookies) ? cookies.ToList() : new List<string>();
                ResponseHeaders = string.Join("\r\n", response.Headers.Concat(response.Content.Headers)
                    .Select(h => h.Key + ": " + string.Join(", ", h.Value)));
                using var body = new MemoryStream();
                // No automatic decompression, so the limit counts the encoded bytes as received.
                bool isTooLarge = CopyLimited(response.Content.ReadAsStream(), body, MaxBytesPerUrl);
                ResponseData = body.ToArray();
                OnReadData?.Invoke(this, new WinHttpReadDataEventArgs(0, ResponseData.Length));
                if (isTooLarge)
                {
                    // The kept body is cut at MaxBytesPerUrl bytes and left undecoded; ReturnCode
                    // and headers are still set although Run returns false.
                    ResponseDataDecompressed = ResponseData;
                    ErrorCode = WinHttpErrorCode.OtherTooManyBytesUrl;
                    LastError = (int)ErrorCode;
                    Log?.Warn("WinHttp - {0} {1}: response larger than {2} bytes", HttpMethodString, url, MaxBytesPerUrl);
                    return false;
                }
                // Only the first listed content encoding is decoded. Corrupt data throws
                // InvalidDataException, which ends as WinHttpInternalError.
                ResponseDataDecompressed = Decompress(ResponseData, response.Content.Headers.ContentEncoding.FirstOrDefault());
                // Success means a response arrived; 4xx and 5xx statuses land here too.
                ErrorCode = WinHttpErrorCode.ERROR_SUCCESS;
                if (LogCompletion)
                {
                    ((ILogger)Log ?? DefaultLog)?.Info("WinHttp - {0} {1}: {2}, {3} bytes, {4:F0} msec", HttpMethodString, url, ReturnCode,
                        ResponseData.Length, total.Elapsed.TotalMilliseconds);
                }
                return true;
            }
            catch (Exception e)
            {
                // SetError must run before the log line, which prints ErrorCode.
                SetError(e);
                ((ILogger)Log ?? DefaultLog)?.Warn("WinHttp - {0} {1}: {2} ({3})", method ?? "GET", url, ErrorCode, e.Message);
                return false;
            }
            finally
            {
                TotalTime = total.Elapsed.TotalMilliseconds;
                // catch has already read _cancel in SetError. Clearing it here means a later
                // Cancel does not reach the source disposed on leaving Run.
                _cancel = null;
            }
        }

        /// <summary>Copies at most limit bytes; true when the source held more.</summary>
        private static bool CopyLimited(Stream source, Stream target, int limit)
        {
            var buffer = new byte[81920];
            long count = 0;
            int read;
            while (0 < (read = source.Read(buffer, 0, buffer.Length)))
            {
                // keep stops the copy at exactly limit bytes. With limit 100000 and two reads of
                // 81920, the second keeps 18080, count becomes 163840, and the result is true. A
                // body of exactly limit bytes gives false.
                int keep = (int)Math.Min(read, Math.Max(0, limit - count));
                target.Write(buffer, 0, keep);
                count += read;
                if (count > limit)
                {
                    return true;
                }
            }
            return false;
        }

        public void Close()
        {
            Reset();
        }

        public void Dispose()
        {
            Close();
        }

        private void Reset()
        {
            // Only the results of the last request are cleared; cookies, events and overrides
            // stay.
            ErrorCode = WinHttpErrorCode.None;
            LastError = 0;
            LastErrorMethod = null;
            ReturnCode = 0;
            ResponseHeaders = null;
            ResponseData = ResponseDataDecompressed = null;
            Url = RequestHeaders = ContentType = null;
            PostData = null;
            ListCookies = new List<string>(); ListCookiesRequest = new List<string>();
            HttpMethodString = RedirectLocation = _sentRequestHeaders = null;
            ConnectionIndex = 0;
            HttpVersion = 0;
            IsChunked = IsKeepAlive = IsGzipped = IsDeflated = false;
            RemoteIPAddress = null;
            ResolveTime = ConnectTime = SslTime = FirstByteTime = TotalTime = 0;
        }

        private SocketsHttpHandler CreateHandler(Uri uri, bool ignoreSslErrors, X509Certificate2 clientCert, X509Certificate2Collection clientCertChain,
            string certPath, WinHttpAuthScheme scheme, string userName, string password)
        {
            var handler = new SocketsHttpHandler
            {
                AllowAutoRedirect = AllowRedirectsOverride ?? AllowAutoRedirect,
                MaxAutomaticRedirections = Math.Max(1, MaxRedirects),
                AutomaticDecompression = DecompressionMethods.None,
                UseCookies = !DisableCookies,
                CookieContainer = _cookies,
                ConnectCallback = ConnectAsync,
            };
            if (0 < ConnectTimeoutMSecOverride)
            {
                handler.ConnectTimeout = TimeSpan.FromMilliseconds(ConnectTimeoutMSecOverride);
            }
            IWebProxy proxy = GetOverrideProxy(uri);
            // ConnectAsync reads this to flag the resolve as the proxy's.
            _proxyInUse = null != proxy;
            if (_proxyInUse)
            {
                handler.Proxy = proxy;
                handler.UseProxy = true;
            }
            var clientCertificates = new X509CertificateCollection();
            if (null != clientCert)
            {
                clientCertificates.Add(clientCert);
            }
            if (null != clientCertChain)
            {
                clientCertificates.AddRange(clientCertChain);
            }
            // A path that does not exist is skipped without error.
            if (!string.IsNullOrEmpty(certPath) && File.Exists(certPath))
            {
                clientCertificates.Add(X509CertificateLoader.LoadCertificateFromFile(certPath));
            }
            handler.SslOptions = new SslClientAuthenticationOptions
            {
                ClientCertificates = clientCertificates,
                RemoteCertificateValidationCallback = ignoreSslErrors ? (_, _, _, _) => true : null,
            };
            if (WinHttpAuthScheme.None != scheme && null != userName)
            {
                handler.Credentials = new NetworkCredential(userName, password);
                // Basic sends the credentials with the first request; other schemes send them only
                // after the server's challenge. Without a userName no credentials are set,
                // whatever the scheme.
                handler.PreAuthenticate = WinHttpAuthScheme.Basic == scheme;
            }
            return handler;
        }

        /// <summary>
        /// Resolves (timed; OnPreResolve may supply the address, OnResolve reports it), connects and reports the
        /// connection through OnConnection.
        /// </summary>
        private async ValueTask<Stream> ConnectAsync(SocketsHttpConnectionContext context, CancellationToken token)
        {
            string host = context.DnsEndPoint.Host;
            var watch = Stopwatch.StartNew();
            var resolve = new WinHttpResolveEventArgs(host) { ProxyInUse = _proxyInUse };
            OnPreResolve?.Invoke(this, resolve);
            IPAddress address;
            // An address from OnPreResolve is used as is, together with its ResolveTime (null
            // falls back to the elapsed time). A host that is an IP literal skips DNS.
            if (!IPAddress.TryParse(resolve.IPAddress, out address))
            {
                if (!IPAddress.TryParse(host, out address))
                {
                    IPAddress[] addresses = await Dns.GetHostAddressesAsync(host, token).ConfigureAwait(false);
                    // The first address of either family is used. An empty list becomes
                    // HostNotFound, which SetError reports as WinHttpNameNotResolved.
                    address = addresses.FirstOrDefault() ?? throw new SocketException((int)SocketError.HostNotFound);
                }
                resolve.IPAddress = address.ToString();
                resolve.ResolveTime = watch.Elapsed.TotalMilliseconds;
            }
            ResolveTime = resolve.ResolveTime ?? watch.Elapsed.TotalMilliseconds;
            OnResolve?.Invoke(this, resolve);
            var socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            try
            {
                await socket.ConnectAsync(new IPEndPoint(address, context.DnsEndPoint.Port), token).ConfigureAwait(false);
            }
            catch
            {
                // The socket is closed here because the NetworkStream that would own it does not
                // exist yet.
                socket.Dispose();
                throw;
            }
            // Time spent in the OnResolve handler counts toward ConnectTime.
            ConnectTime = watch.Elapsed.TotalMilliseconds - ResolveTime;
            RemoteIPAddress = address.ToString();
            var connection = new WinHttpConnectionEventArgs();
            OnConnection?.Invoke(this, connection);
            // Without an OnConnection handler this is whatever WinHttpConnectionEventArgs starts
            // with.
            ConnectionIndex = connection.ConnectionIndex;
            // ownsSocket is true, so closing the stream closes the socket.
            return new NetworkStream(socket, true);
        }

        #region Proxy override

        private static string _proxyServer;
        private static string _proxyBypassList;
        private static NetworkCredential _proxyCredentials;

        /// <summary>Decides per URL whether the proxy is bypassed (set by the proxy configuration); null: the bypass list decides.</summary>
        public static Func<Uri, bool> IsBypassedFunctor { get; set; }

        /// <summary>The proxy of a URL: "host:port" or "scheme=host:port;..." and the bypass list.</summary>
        public class ProxyServerInfo
        {
            public string Address { get; set; }
            public string Bypass { get; set; }
        }

        /// <summary>
        /// Sends the requests of all instances through the given proxy (null/empty: none). proxyServer is "host",
        /// "host:port" or "scheme=host:port;scheme=host:port"; bypassList holds host patterns ('*' wildcard, "&lt;local&gt;")
        /// separated by ';' or ','. Proxy auto-detection and PAC scripts are not evaluated.
        /// </summary>
        public static void SetOverrideProxySettings(ILogger log, string proxyServer, ushort? port = null, string password = null,
            string username = null, string bypassList = null, bool autoDetect = false, string pacUrl = null)
        {
            _proxyServer = string.IsNullOrWhiteSpace(proxyServer) ? null
                : null != port && !proxyServer.Contains('=') ? proxyServer.Trim() + ":" + port : proxyServer.Trim();
            _proxyBypassList = bypassList;
            // Without a username the proxy gets no credentials, and password is ignored.
            _proxyCredentials = string.IsNullOrEmpty(username) ? null : new NetworkCredential(username, password);
            if (autoDetect || !string.IsNullOrEmpty(pacUrl))
            {
                log?.Warn("WinHttp.SetOverrideProxySettings - proxy auto-detection/PAC ({0}) is not evaluated; fixed proxy: {1}", pacUrl, _proxyServer ?? "none");
            }
            log?.Info("WinHttp.SetOverrideProxySettings - proxy={0}, user={1}, bypass={2}", _proxyServer ?? "none", username, bypassList);
        }

        /// <summary>The proxy that requests to url use, or null when they go direct.</summary>
        public ProxyServerInfo GetProxyServerInfoForUrl(string url)
        {
            // null when no proxy is set, the URL is not absolute, or its host is bypassed.
            return null == _proxyServer || !Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || null == GetOverrideProxy(uri)
                ? null : new ProxyServerInfo { Address = _proxyServer, Bypass = _proxyBypassList };
        }

        private static IWebProxy GetOverrideProxy(Uri uri)
        {
            string address = null;
            // The first part that has no "=" or whose scheme matches wins, so order matters: with
            // "p:80;https=s:443", https requests also go to p:80.
            foreach (string part in (_proxyServer ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = part.IndexOf('=');
                if (0 > equals || part.Substring(0, equals).Trim().Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
                {
                    address = part.Substring(equals + 1).Trim();
                    break;
                }
            }
            // IsBypassedFunctor, when set, replaces the bypass list entirely.
            bool isBypassed = null != IsBypassedFunctor ? IsBypassedFunctor(uri)
                : (_proxyBypassList ?? string.Empty).Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Any(entry => "<local>" == entry
                    ? !uri.Host.Contains('.') : Regex.IsMatch(uri.Host, "^" + Regex.Escape(entry).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase));
            return string.IsNullOrEmpty(address) || isBypassed ? null
                : new WebProxy(address.Contains("://") ? address : "http://" + address) { Credentials = _proxyCredentials };
        }

        #endregion Proxy override

        private void SetError(Exception e)
        {
            Exception inner = e;
            // Unwrapping stops at the first SocketException or AuthenticationException, else at
            // the innermost exception.
            while (null != inner.InnerException && !(inner is SocketException) && !(inner is AuthenticationException))
            {
                inner = inner.InnerException;
            }
            LastErrorMethod = "Run";
            // A tripped token is checked before the exception type, because a timeout or Cancel
            // surfaces in various types, including errors from the disposed response.
            if (true == _cancel?.IsCancellationRequested)
            {
                ErrorCode = _isCanceled ? WinHttpErrorCode.WinHttpOperationCanceled : WinHttpErrorCode.WinHttpTimeout;
                LastError = (int)ErrorCode;
                return;
            }
            switch (inner)
            {
                case SocketException se when se.SocketErrorCode == SocketError.HostNotFound || se.SocketErrorCode == SocketError.NoData || se.SocketErrorCode == SocketError.TryAgain:
                    ErrorCode = WinHttpErrorCode.WinHttpNameNotResolved;
                    LastError = (int)se.SocketErrorCode;
                    break;
                case SocketException se when se.SocketErrorCode == SocketError.ConnectionReset:
                    ErrorCode = WinHttpErrorCode.ErrorInternetConnectionReset;
                    LastError = (int)se.SocketErrorCode;
                    break;
                case SocketException se:
                    ErrorCode = WinHttpErrorCode.WinHttpCannotConnect;
                    LastError = (int)se.SocketErrorCode;
                    break;
                case AuthenticationException:
                    ErrorCode = WinHttpErrorCode.WinHttpSecureFailure;
                    break;
                case TaskCanceledException:
                case TimeoutException:
                    ErrorCode = WinHttpErrorCode.WinHttpTimeout;
                    break;
                case UriFormatException:
                case InvalidOperationException:
                    ErrorCode = WinHttpErrorCode.WinHttpInvalidUrl;
                    break;
                case HttpRequestException:
                    ErrorCode = WinHttpErrorCode.WinHttpInvalidServerResponse;
                    break;
                default:
                    ErrorCode = WinHttpErrorCode.WinHttpInternalError;
                    break;
            }
            // Errors that carry no socket code report the ErrorCode as LastError.
            if (0 == LastError)
            {
                LastError = (int)ErrorCode;
            }
        }

        private static byte[] ToBytes(string data)
        {
            return null == data ? null : Encoding.UTF8.GetBytes(data);
        }

        private static byte[] Decompress(byte[] data, string contentEncoding)
        {
            if (null == data || 0 == data.Length || string.IsNullOrEmpty(contentEncoding))
            {
                // Responses that are empty or carry no encoding are returned as is; an unknown
                // encoding is returned undecoded as well.
                return data;
            }
            Stream decoder;
            var input = new MemoryStream(data);
            switch (contentEncoding.ToLowerInvariant())
            {
                case "gzip": decoder = new GZipStream(input, CompressionMode.Decompress); break;
                // HTTP "deflate" is the zlib-wrapped format, which is why ZLibStream is used
                // rather than DeflateStream.
                case "deflate": decoder = new ZLibStream(input, CompressionMode.Decompress); break;
                case "br": decoder = new BrotliStream(input, CompressionMode.Decompress); break;
                default: return data;
            }
            // Disposing the decoder also disposes input, since it was created without leaveOpen.
            using (decoder)
            using (var output = new MemoryStream())
            {
                decoder.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
