/*
 * Serves a POST-only monitor that runs network reachability tests from this machine. A caller
 * posts a JSON list of endpoints; each one is resolved by DNS, then probed with a ping, a TCP
 * connect and/or an HTTP request to every resolved address. PostMonitorQueryAsync applies a
 * per-second request limit and a per-request test limit, parses the body and turns failures into
 * JSON error bodies with status 400, 429 or 500. Both limits are static values set through
 * AddParameters. GetConnectivityTestResponseAsync runs the tests one after another, with a test's
 * three probe kinds running concurrently. Each result records elapsed milliseconds and any
 * exception messages. Instance stays null until Init creates it.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Server.Connectivity
{
    /// <summary>
    /// This endpoint is used by others to test connectivity to other servers.
    /// The caller provides a list of remote endpoints (host/port) and this
    ///  endpoint uses ping, plain TCP, and/or HTTP requests to test connectivity to the remote endpoints.
    /// </summary>
    public class ConnectivityTestSingleton : IMonitorQuery, IMonitorQueryPostAsync
    {
        private const string ParameterMaxTestsPerRequest = "ConnectivityTestMaxTestsPerRequest";
        private const string ParameterMaxTestsPerRequestDescription = "Specifies the maximum number of tests that can be performed per connectivity-test request.";

        private const string ParameterMaxRequestsPerSec = "ConnectivityTestMaxRequestPerSec";
        private const string ParameterMaxRequestsPerSecDescription = "Specifies the maximum number of connectivity-test requests that can be served per second.";
        /// <summary>
        /// These limit objects supply the starting values of the two static fields below and are
        /// also handed to the config parameters registered in AddParameters.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxTestsPerRequestLimits = new ConfigParameterIntegerLimits(100L, 1L, 250L);
        private static readonly ConfigParameterIntegerLimits ParameterMaxRequestsPerSecLimits = new ConfigParameterIntegerLimits(1L, 1L, 100L);

        /// <summary>
        /// Also the numerator of the upload rate: 25 × 1024 × 1024 = 26,214,400 bytes, divided by
        /// seconds and then by 1,048,576 to give MiB/s.
        /// </summary>
        private const int HttpUploadTestSize = 25 * 1024 * 1024; // 25 MiB

        /// <summary>
        /// Static, so a value set by the config callback applies to the single instance; it is read
        /// without taking _rateLimitLock.
        /// </summary>
        private static int _maxTestsPerRequest = ParameterMaxTestsPerRequestLimits.DefaultInt;
        /// <summary>
        /// Start of the current one-second rate-limit window. MinValue makes the very first request
        /// open a new window.
        /// </summary>
        private DateTime _lastRequestTime = DateTime.MinValue;
        private static int _maxRequestsPerSec = ParameterMaxRequestsPerSecLimits.DefaultInt;
        
        private readonly ILogger _log;
        /// <summary>
        /// Used for HTTP tests that ask for TLS validation; both clients are shared by all requests
        /// and tests.
        /// </summary>
        private readonly HttpClient _secureHttpClient;
        /// <summary>
        /// Its certificate callback returns true for every certificate, so HTTPS tests with
        /// ValidateTls off still get to the HTTP exchange whatever certificate the server presents.
        /// </summary>
        private readonly HttpClient _insecureHttpClient;
        /// <summary>
        /// Requests counted in the current window; it is only changed inside the _rateLimitLock
        /// block.
        /// </summary>
        private long _countRequestThisSec;
        private readonly object _rateLimitLock = new object();
        
        public static ConnectivityTestSingleton Instance { get; private set; }

        /// <summary>
        /// The first call creates the instance and registers it as a monitor; later calls return
        /// that same instance and ignore their log argument.
        /// </summary>
        public static ConnectivityTestSingleton Init(ILogger log = null)
        {
            if (Instance == null)
            {
                Instance = new ConnectivityTestSingleton(log);
                // The ?. skips registration when the monitor registry has not been created yet.
                MonitorQuerySingleton.Instance?.Add(Instance);
            }

            return Instance;
        }

        /// <summary>
        /// Registers the two limits as integer config parameters; their callbacks write the static
        /// fields, so new values apply to the next request.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            parameters.Add(new IntConfigParameter(ParameterMaxTestsPerRequest, ParameterMaxTestsPerRequestDescription, ParameterMaxTestsPerRequestLimits,
                v => _maxTestsPerRequest = v));

            parameters.Add(new IntConfigParameter(ParameterMaxRequestsPerSec, ParameterMaxRequestsPerSecDescription, ParameterMaxRequestsPerSecLimits,
                v => _maxRequestsPerSec = v));
        }

        private static string GetJsonErrorString(string message) => $"{{\"error\": \"{message}\"}}";

        private static Stream GetUtf8Stream(string content) =>
            new MemoryStream(Encoding.UTF8.GetBytes(content));

        /// <summary>
        /// Collects every non-blank message so that a DNS, ping, TCP or HTTP failure reports its
        /// whole cause chain, not just the outer wrapper.
        /// </summary>
        private static string[] GetAllExceptionsMessages(Exception ex)
        {
            var errors = new List<string>();

            if (ex is AggregateException aggregateException)
                return aggregateException.Flatten().InnerExceptions.Select(e => e.Message).Where(msg => !string.IsNullOrWhiteSpace(msg)).ToArray();

            var layeredEx = ex;
            // Walks from the outer exception inward, so messages come out outermost first.
            do
            {
                var msg = layeredEx.Message;
                if (!string.IsNullOrWhiteSpace(msg))
                    errors.Add(layeredEx.Message);
                layeredEx = layeredEx.InnerException;
            } while (layeredEx != null);

            return errors.ToArray();
        }

        public string MonitorName => "connectivity-test";

        public string MonitorDescription => "POST only endpoint to tests network connectivity to other machines.";

        private ConnectivityTestSingleton(ILogger log = null)
        {
            _secureHttpClient = new HttpClient();
            _insecureHttpClient = new HttpClient(new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (e, __, ___, ____) => true,
            });
            _countRequestThisSec = 0;
            _log = log;
        }

        /// <summary>
        /// A GET is answered with 405 and a JSON error, because tests need a request body.
        /// </summary>
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            responseContext?.SetStatusCode(405);
            responseContext?.SetContentType("application/json", "utf-8");
            return GetJsonErrorString("This monitor only allows POST requests.");
        }

        public async Task<Stream> PostMonitorQueryAsync(IDictionary<string, string> parameters, Stream bodyStream, IMonitorQueryResponseContext responseContext)
        {
            // Captured before the lock, so time spent waiting for the lock doesn't shift this
            // request's window position.
            var rightNow = DateTime.UtcNow;
            responseContext?.SetContentType("application/json", "utf-8");

            lock (_rateLimitLock)
            {
                var spanSinceLastRequest = (rightNow - _lastRequestTime).TotalSeconds;
                // A window lasts one second from the request that opened it, not from the latest
                // request. The first request after that second starts a new window with a count of
                // 1.
                if (spanSinceLastRequest > 1.0)      // reset once the current one-second window has elapsed
                {
                    _lastRequestTime = rightNow;
                    Interlocked.Exchange(ref _countRequestThisSec, 1);
                }
                else
                {
                    // Inside a window the current count is compared with the configured limit
                    // before this request is counted. A rejected request is not counted and gets
                    // 429 with Retry-After of one second.
                    if (_countRequestThisSec > _maxRequestsPerSec)
                    {
                        responseContext?.SetStatusCode(429);
                        responseContext?.SetHeader("Retry-After", "1");
                        return GetUtf8Stream(GetJsonErrorString("Too many requests."));
                    }
                    Interlocked.Increment(ref _countRequestThisSec);
                }
            }

            ConnectivityTestRequest request;
            try
            {
                string bodyString;
                // Disposing the StreamReader also disposes bodyStream, so the body can't be read
                // again after this.
                using (var reader = new StreamReader(bodyStream, Encoding.UTF8))
                    bodyString = await reader.ReadToEndAsync();

                request = ConnectivityTestRequest.FromJson(bodyString);
                if (request == null)
                {
                    responseContext?.SetStatusCode(400);
                    return GetUtf8Stream(GetJsonErrorString("Could not parse request body."));
                }
            }
            catch
            {
                // Any failure while reading or deserializing the body gets the same 400 as a body
                // that parsed to null.
                responseContext?.SetStatusCode(400);
                return GetUtf8Stream(GetJsonErrorString("Could not parse request body."));
            }

            // A request with more tests than the configured maximum is refused whole, before any
            // probe runs.
            if (request.Tests.SafeCount() > _maxTestsPerRequest)
            {
                responseContext?.SetStatusCode(400);
                return GetUtf8Stream(GetJsonErrorString($"Too many tests. Request no more than {_maxTestsPerRequest} tests per request."));
            }

            ConnectivityTestResponse response;
            try
            {
                response = await GetConnectivityTestResponseAsync(request);
            }
            catch (Exception ex)
            {
                // ArgumentException comes from endpoint parsing or from a missing HTTP URL, so its
                // text is returned to the caller with 400. For example, "db01:abc" gives
                // "Malformed request. The port part specified in endpoint 'db01:abc' must be an
                // integer." Any other exception gives a generic 500.
                if (ex is ArgumentException argEx)
                {
                    responseContext?.SetStatusCode(400);
                    return GetUtf8Stream(GetJsonErrorString($"Malformed request. {argEx.Message}"));
                }
                responseContext?.SetStatusCode(500);
                return GetUtf8Stream(GetJsonErrorString("Error encountered while processing request."));
            }

            // On success no status code is set here, and the body is the serialized response.
            return GetUtf8Stream(response.ToJson(false));
        }

        /// <summary>
        /// Builds one ConnectivityTestResults per test, in request order. An exception from any
        /// test is rethrown, which ends the loop and discards the results gathered so far.
        /// </summary>
        public async Task<ConnectivityTestResponse> GetConnectivityTestResponseAsync(ConnectivityTestRequest request, CancellationToken cancellationToken = default)
        {
            var countTests = request.Tests.SafeCount();
            List<ConnectivityTestResults> results;
            // A request with no tests yields a null results list, not an empty one.
            if (countTests > 0)
            {
                results = new List<ConnectivityTestResults>(countTests);
                foreach (var test in request.Tests)
                {
                    string errorMessage = null;
                    var endpoint = test.Endpoint;
                    var httpParams = test.HttpTestParameters;
                    try
                    {
                        var (addressOrHost, port, url) = ParseEndpoint(endpoint);
                        var dnsResult = await DoDnsLookupAsync(addressOrHost);
                        var addresses = dnsResult.Addresses;
                        // Probes run only when DNS produced at least one address. A failed lookup
                        // still gives an entry that holds just the DNS result and its errors.
                        if (addresses.SafeCount() > 0)
                        {
                            // A probe that wasn't asked for becomes a completed task with a null
                            // result, so all three can be awaited together and stored without
                            // extra branches.
                            var pingTask = test.DoPingTest ? DoPingTestsAsync(addresses, addressOrHost, cancellationToken) : Task.FromResult((List<ConnectivityPingResult>)null);
                            var tcpTask = test.DoTcpTest ? DoTcpTestsAsync(addresses, addressOrHost, port, cancellationToken) : Task.FromResult((List<ConnectivityTcpResult>)null);
                            Task<List<ConnectivityHttpResult>> httpTask;
                            if (httpParams != null)
                            {
                                // This throws inside the try, so the whole request fails with 400,
                                // not only this test.
                                if (url == null)
                                    throw new ArgumentException("An HTTP connectivity test requires a URL.");

                                // ValidateTls picks the validating or the accept-all client for
                                // this test's HTTP probes.
                                var client = httpParams.ValidateTls ? _secureHttpClient : _insecureHttpClient;
                                httpTask = DoHttpTestsAsync(addresses, url, httpParams, client, cancellationToken);
                            }
                            else
                            {
                                httpTask = Task.FromResult((List<ConnectivityHttpResult>)null);
                            }

                            // The ping, TCP and HTTP probes of one test run concurrently. Once
                            // WhenAll finishes, reading .Result below doesn't block.
                            await Task.WhenAll(pingTask, tcpTask, httpTask);

                            var pingResults = pingTask.Result;
                            var tcpResults = tcpTask.Result;
                            var httpResults = httpTask.Result;
                            results.Add(new ConnectivityTestResults {  Endpoint = endpoint, DnsResults = dnsResult,
                                PingResults = pingResults, TcpResults = tcpResults,  HttpResults = httpResults });
                        }
                        else
                        {
                            results.Add(new ConnectivityTestResults {  Endpoint = endpoint, DnsResults = dnsResult,
                                PingResults = null, TcpResults = null,  HttpResults = null });
                        }
                    }
                    catch (Exception ex)
                    {
                        // The message is kept only so that the finally block can log it;
                        // rethrowing hands the failure to PostMonitorQueryAsync's error mapping.
                        errorMessage = ex.Message;
                        throw;
                    }
                    finally
                    {
                        // Each test logs exactly one line, success or failure, with the probe
                        // options it asked for.
                        if (_log != null)
                        {
                            var resultMessage = !string.IsNullOrEmpty(errorMessage) ? $"Failed: {errorMessage}" : "Succeeded.";
                            _log.Info($"Connectivity test to {endpoint}. {resultMessage} (DoPingTest={test.DoPingTest};" +
                                        $" DoTcpTest={test.DoTcpTest};" +
                                        $" HttpTest={httpParams?.ToString() ?? "none"})");
                        }
                    }
                }
            }
            else
            {
                results = null;
            }
            return new ConnectivityTestResponse { ConnectivityTestResults = results };
        }

        /// <summary>
        /// Split the formatted endpoint into host and port and, if HTTP is requested, the host and port and path and query.
        /// </summary>
        private (string addressOrHost, int port, Uri url) ParseEndpoint(string endpoint)
        {
            // If begins with http:// or https://, parse with Uri.
            var lower = endpoint.ToLowerInvariant();
            bool hasHttpsPrefix = lower.StartsWith("https://");
            bool hasHttpPrefix = !hasHttpsPrefix && lower.StartsWith("http://");
            // If the prefix is present but the string isn't a valid absolute URI, parsing falls
            // through to the host:port form below.
            if ((hasHttpsPrefix || hasHttpPrefix) && Uri.TryCreate(endpoint, UriKind.Absolute, out var url))
            {
                var port = url.Port;
                var host = url.Host;
                if (string.IsNullOrWhiteSpace(host))
                    throw new ArgumentException($"Endpoint '{endpoint}' does not have a host.");

                return (host, port, url);
            }

            // Split it up in the format "host-name-or-ip:port"
            var parts = endpoint.Trim().Split(':', StringSplitOptions.RemoveEmptyEntries);
            // Empty pieces are dropped and exactly two must remain. So "db01" and "db01:" are
            // rejected, and so is an IPv6 literal such as "fe80::1:443", which splits into three
            // parts.
            if (parts.SafeCount() != 2)
                throw new ArgumentException($"Could not parse endpoint '{endpoint}'. Too many colons.");

            // "db01:5432" yields ("db01", 5432, null); a null URL means only ping and TCP probes
            // can run for this endpoint.
            if (int.TryParse(parts[1], out var port2))
                return (parts[0], port2, null);

            throw new ArgumentException($"The port part specified in endpoint '{endpoint}' must be an integer.");
        }

        private async Task<ConnectivityDnsResult> DoDnsLookupAsync(string host)
        {
            // An IP literal skips DNS entirely and is reported as its own single address with a
            // span of 0 ms.
            if (IPAddress.TryParse(host, out var address))
            {
                return new ConnectivityDnsResult
                {
                    HostName = address.ToString(),
                    Addresses = new IPAddress[] { address },
                    SpanMs = 0
                };
            }

            string[] errors = null;
            IPAddress[] addresses = null;
            // -1.0 marks "not yet stopped"; it stays the failure-path sentinel until the catch
            // reads the stopwatch.
            double spanSec = -1.0;
            var sw = new StopWatch(true);
            try
            {
                addresses = await Dns.GetHostAddressesAsync(host);
                spanSec = sw.Stop(false);
            }
            catch (Exception ex)
            {
                // The stopwatch is only stopped here if the try block hadn't already stopped it.
                if (spanSec == -1.0) spanSec = sw.Stop(false);
                errors = GetAllExceptionsMessages(ex);
            }

            // After a failed lookup Addresses is null and Errors holds the messages; the caller
            // then skips all probes for this endpoint.
            return new ConnectivityDnsResult
            {
                HostName = host,
                Addresses = addresses,
                SpanMs = (int) Math.Round(spanSec * 1000.0),
                Errors = errors
            };
        }

        private async Task<List<ConnectivityPingResult>> DoPingTestsAsync(ICollection<IPAddress> adresses,
            string addressOrHost, CancellationToken cancellationToken)
        {
            // One Ping object serves all addresses; each send is awaited before the next, so at
            // most one ping is in flight.
            var results = new List<ConnectivityPingResult>(adresses.Count);
            using (var ping = new Ping())
            {
                foreach (var ip in adresses)
                {
                    // Cancellation is only checked between addresses, and the addresses tested so
                    // far are returned.
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    var spanMs = -1;
                    string[] errors = null;
                    IPStatus? status = null;
                    var sw = new StopWatch(true);
                    try
                    {
                        // A timeout or unreachable host comes back as a reply status rather than
                        // an exception, so such results carry a status and no errors.
                        var reply = await ping.SendPingAsync(ip);
                        spanMs = (int)reply.RoundtripTime;
                        status = reply.Status;
                    }
                    catch (Exception ex)
                    {
                        // With no reply there is no round-trip time, so the elapsed time comes
                        // from the stopwatch instead.
                        if (spanMs == -1) spanMs = (int)Math.Round(sw.Stop(true));
                        errors = GetAllExceptionsMessages(ex);
                    }
                    results.Add(new ConnectivityPingResult
                    {
                        Address = ip, StatusMessage = status?.ToString(), StatusCode = (int?)status,
                        HostName = addressOrHost, SpanMs = spanMs, Errors = errors
                    });
                }
            }
            return results;
        }

        private async Task<List<ConnectivityTcpResult>> DoTcpTestsAsync(ICollection<IPAddress> addresses, string host,
            int port, CancellationToken cancellationToken)
        {
            var results = new List<ConnectivityTcpResult>(addresses.Count);
            foreach (var addr in addresses)
            {
                if (cancellationToken.IsCancellationRequested)
                    break;

                double spanSec = -1.0;
                string[] errors = null;
                var sw = new StopWatch(true);
                try
                {
                    // The socket's address family matches the target, so IPv4 and IPv6 addresses
                    // each get a suitable socket.
                    using (var client = new TcpClient(addr.AddressFamily))
                    {
                        // Only the connect is timed; the connection is closed as soon as the using
                        // block ends. No token is passed, so an in-progress connect ends only when
                        // it succeeds or fails.
                        await client.ConnectAsync(addr, port);
                        spanSec = sw.Stop(false);
                    }
                }
                catch (Exception ex)
                {
                    if (spanSec == -1.0) spanSec = sw.Stop(false);
                    errors = GetAllExceptionsMessages(ex);
                }

                results.Add(new ConnectivityTcpResult
                {
                    Address = addr, Port = port, HostName = host, SpanMs = (int)Math.Round(spanSec * 1000.0), Errors = errors
                });
            }
            return results;
        }

        private async Task<List<ConnectivityHttpResult>> DoHttpTestsAsync(ICollection<IPAddress> addresses, Uri url,
            ConnectivityHttpTestParameters parameters, HttpClient client, CancellationToken cancellationToken)
        {
            var results = new List<ConnectivityHttpResult>(addresses.Count);

            foreach (var addr in addresses)
            {
                if (cancellationToken.IsCancellationRequested)
                    break;

                double spanSec = -1.0;
                string[] errors = null;
                int? statusCode = null;
                int? uploadMiBPerSec = null;
                RandomDataStream randomStream = null;
                var host = url.Host;
                // The URL's host is replaced with the resolved IP so that each address is tested
                // directly, not whichever one the client's own lookup would pick.
                var builder = new UriBuilder(url) {Host = addr.ToString() };

                var req = new HttpRequestMessage(parameters.HttpMethod, builder.Uri);
                // The original host name is sent in the Host header, so a server that routes by
                // host name still sees the name the caller gave.
                req.Headers.Add("Host", url.Host);

                // The upload test sends a 25 MiB body read from a random-data stream as the
                // request content.
                if (parameters.DoUploadTest)
                {
                    randomStream = new RandomDataStream(HttpUploadTestSize);
                    req.Content = new StreamContent(randomStream);
                }

                var totalBytesRead = 0;
                var sw = new StopWatch(true);
                try
                {
                    var resp = await client.SendAsync(req, cancellationToken);
                    var respStream = await resp.Content.ReadAsStreamAsync();

                    // Actually download the response body so that we know how long it takes
                    var countRead = 0;
                    var buffer = new byte[4096];
                    do
                    {
                        // The whole body is read, so the measured span covers the download as well
                        // as the response headers.
                        countRead = await respStream.ReadAsync(buffer, 0, 4096, cancellationToken);
                        totalBytesRead += countRead;
                    } while (countRead != 0);
                    spanSec = sw.Stop(false);

                    statusCode = (int)resp.StatusCode;
                }
                catch (Exception ex)
                {
                    if (spanSec == -1.0) spanSec = sw.Stop(false);
                    // An OperationCanceledException is recorded only when the caller's token was
                    // not cancelled, so a client timeout still shows up as an error.
                    if (!(ex is OperationCanceledException) || !cancellationToken.IsCancellationRequested)
                        errors = GetAllExceptionsMessages(ex);
                }

                if (randomStream != null)
                {
                    // The stream's WriteTimeSec is subtracted before computing the rate. For
                    // example, 25 MiB over 2.0 s gives 12.5, which Math.Round's round-half-to-even
                    // turns into 12.
                    spanSec -= randomStream.WriteTimeSec;
                    uploadMiBPerSec = (int)Math.Round(HttpUploadTestSize / spanSec / 1048576.0);
                }

                results.Add(new ConnectivityHttpResult
                {
                    Address = addr, Port = url.Port, StatusCode = statusCode, HostName = host, SpanMs = (int)Math.Round(spanSec * 1000.0), UploadMiBPerSec = uploadMiBPerSec, Errors = errors
                });
            }

            return results;
        }
    }
}
