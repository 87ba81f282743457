using System;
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

        public Logger Log { get; set; }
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

        public WinHttpErrorCode ErrorCode { get; private set; }
        public int LastError { get; private set; }
        public string LastErrorMethod { get; private set; }
        public ushort ReturnCode { get; private set; }
        public string ResponseHeaders { get; private set; }
        public byte[] ResponseData { get; private set; }
        public byte[] ResponseDataDecompressed { get; private set; }
        public string ResponseString => null == ResponseDataDecompressed ? null : Encoding.UTF8.GetString(ResponseDataDecompressed);
        public string RemoteIPAddress { get; private set; }

        /// <summary>Timings of the last request in milliseconds.</summary>
        public double ResolveTime { get; private set; }
        public double ConnectTime { get; private set; }
        public double SslTime { get; private set; }
        public double FirstByteTime { get; private set; }
        public double TotalTime { get; private set; }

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
            try
            {
                using var handler = CreateHandler(IgnoreSslFailures, sslAuthCert, sslAuthCertChain, certPath, scheme, userName, password);
                using var client = new HttpClient(handler) { Timeout = TimeSpan.FromMilliseconds(Math.Max(1, TimeoutMSec)) };
                using var request = new HttpRequestMessage(new HttpMethod(method ?? (null != postData ? "POST" : "GET")), url);
                request.Headers.TryAddWithoutValidation("User-Agent", UserAgent);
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
                    if (!request.Headers.TryAddWithoutValidation(name, value) && null != content)
                    {
                        content.Headers.TryAddWithoutValidation(name, value);
                    }
                }
                using HttpResponseMessage response = client.Send(request, HttpCompletionOption.ResponseHeadersRead);
                FirstByteTime = total.Elapsed.TotalMilliseconds;
                ReturnCode = (ushort)response.StatusCode;
                ResponseHeaders = string.Join("\r\n", response.Headers.Concat(response.Content.Headers)
                    .Select(h => h.Key + ": " + string.Join(", ", h.Value)));
                using var body = new MemoryStream();
                response.Content.ReadAsStream().CopyTo(body);
                ResponseData = body.ToArray();
                OnReadData?.Invoke(this, new WinHttpReadDataEventArgs(0, ResponseData.Length));
                ResponseDataDecompressed = Decompress(ResponseData, response.Content.Headers.ContentEncoding.FirstOrDefault());
                ErrorCode = WinHttpErrorCode.ERROR_SUCCESS;
                return true;
            }
            catch (Exception e)
            {
                SetError(e);
                Log?.Warn("WinHttp - {0} {1}: {2} ({3})", method ?? "GET", url, ErrorCode, e.Message);
                return false;
            }
            finally
            {
                TotalTime = total.Elapsed.TotalMilliseconds;
            }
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
            ErrorCode = WinHttpErrorCode.None;
            LastError = 0;
            LastErrorMethod = null;
            ReturnCode = 0;
            ResponseHeaders = null;
            ResponseData = ResponseDataDecompressed = null;
            RemoteIPAddress = null;
            ResolveTime = ConnectTime = SslTime = FirstByteTime = TotalTime = 0;
        }

        private SocketsHttpHandler CreateHandler(bool ignoreSslErrors, X509Certificate2 clientCert, X509Certificate2Collection clientCertChain,
            string certPath, WinHttpAuthScheme scheme, string userName, string password)
        {
            var handler = new SocketsHttpHandler
            {
                AllowAutoRedirect = AllowAutoRedirect,
                AutomaticDecompression = DecompressionMethods.None,
                UseCookies = false,
                ConnectCallback = ConnectAsync,
            };
            var clientCertificates = new X509CertificateCollection();
            if (null != clientCert)
            {
                clientCertificates.Add(clientCert);
            }
            if (null != clientCertChain)
            {
                clientCertificates.AddRange(clientCertChain);
            }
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
                handler.PreAuthenticate = WinHttpAuthScheme.Basic == scheme;
            }
            return handler;
        }

        /// <summary>
        /// Resolves (timed, reported through OnResolve, which may override the address) and connects.
        /// </summary>
        private async ValueTask<Stream> ConnectAsync(SocketsHttpConnectionContext context, CancellationToken token)
        {
            string host = context.DnsEndPoint.Host;
            var watch = Stopwatch.StartNew();
            var resolve = new WinHttpResolveEventArgs(host);
            OnResolve?.Invoke(this, resolve);
            IPAddress address;
            if (!resolve.IsOverride || !IPAddress.TryParse(resolve.IPAddress, out address))
            {
                if (!IPAddress.TryParse(host, out address))
                {
                    IPAddress[] addresses = await Dns.GetHostAddressesAsync(host, token).ConfigureAwait(false);
                    address = addresses.FirstOrDefault() ?? throw new SocketException((int)SocketError.HostNotFound);
                }
                resolve.IPAddress = address.ToString();
            }
            ResolveTime = watch.Elapsed.TotalMilliseconds;
            resolve.ResolveTime = ResolveTime;
            var socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            try
            {
                await socket.ConnectAsync(new IPEndPoint(address, context.DnsEndPoint.Port), token).ConfigureAwait(false);
            }
            catch
            {
                socket.Dispose();
                throw;
            }
            ConnectTime = watch.Elapsed.TotalMilliseconds - ResolveTime;
            RemoteIPAddress = address.ToString();
            return new NetworkStream(socket, true);
        }

        private void SetError(Exception e)
        {
            Exception inner = e;
            while (null != inner.InnerException && !(inner is SocketException) && !(inner is AuthenticationException))
            {
                inner = inner.InnerException;
            }
            LastErrorMethod = "Run";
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
                return data;
            }
            Stream decoder;
            var input = new MemoryStream(data);
            switch (contentEncoding.ToLowerInvariant())
            {
                case "gzip": decoder = new GZipStream(input, CompressionMode.Decompress); break;
                case "deflate": decoder = new ZLibStream(input, CompressionMode.Decompress); break;
                case "br": decoder = new BrotliStream(input, CompressionMode.Decompress); break;
                default: return data;
            }
            using (decoder)
            using (var output = new MemoryStream())
            {
                decoder.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
