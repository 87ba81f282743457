/*
 * Runs one HTTP test request, plus any redirects it follows, as a table-driven state machine. Run
 * builds a proxy provider and an HTTP client from the policy. For each hop it starts at Begin and
 * calls the handler registered for NextState until a handler sets Finish or Abort; the handlers
 * cover request override, DNS resolution, SNI override, sending, response check, and then proxy
 * authentication or redirection. Finish means a redirect URL was taken, so the next hop begins
 * with a new waterfall metric. Abort ends the run, whether the response succeeded or an ignored
 * error occurred. Handlers share the client, the current step's metric, the host level and a
 * resolved-address cache through the instance.
 */
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MetricItem = MivoRia.Agent.Monitor.Sdk.Entities.MetricItem;
using InternetPort = MivoRia.Agent.Domain.ValueTypes.Net.InternetPort;
using WaterfallMetricItem = MivoRia.Agent.Monitor.Sdk.Entities.WaterfallMetricItem;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal;
using MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Http;

internal class HttpStateMachine : IHttpStateMachine
{
    private const string DnsScheme = "dns://";

    /// <summary>
    /// Maps each working state to its handler, and every handler sets NextState before it returns.
    /// Finish and Abort have no entry, so the loop in Run has to stop on them rather than look them
    /// up.
    /// </summary>
    private static readonly IReadOnlyDictionary<ProcessState, Action<HttpStateMachine, ISnoMonitorTestSessionPolicy>>
        ProcessStatesTable =
            new Dictionary<ProcessState, Action<HttpStateMachine, ISnoMonitorTestSessionPolicy>>
            {
                { ProcessState.Begin, HandleRequestOverride },
                { ProcessState.ConnectionReady, SafeTimedResolveHost },
                { ProcessState.NameResolved, HandleSniOverride },
                { ProcessState.SniOverrideDone, SendRequest },
                { ProcessState.ResponseReceived, VerifyResponse },
                { ProcessState.ProxyAuthentication, SetProxyAuthenticationParameters },
                { ProcessState.Redirection, HandleRedirection }
            };

    private StepResults _currentStep;
    private CancellationToken _cancellationToken;
    private HostLevel _hostLevel;
    /// <summary>
    /// Cache from host name to address, filled by SafeTimedResolveHost. It is created once in the
    /// constructor and never cleared, so a hop to a host already resolved, even in a later Run on
    /// the same instance, skips DNS and records no new DNS timing.
    /// </summary>
    private IDictionary<string, IPAddress> _resolvedHosts;

    private SnoMonitorContext Context { get; set; }

    private WaterfallMetricItem CurrentMetric => (WaterfallMetricItem)_currentStep.CurrentMetric;

    private IHttpClient HttpClient { get; set; }

    private IHttpProxyProvider HttpProxyProvider { get; set; }

    private IHttpClientFactory HttpClientFactory { get; set; }

    private IHttpProxyProviderFactory HttpProxyProviderFactory { get; set; }

    /// <summary>
    /// Read from the client, so once a request override or DNS override rewrites the URL, later
    /// header lookups are keyed by the new host.
    /// </summary>
    private string Host => HttpClient.Host;

    private ILog Log { get; set; }

    /// <summary>
    /// Written by every handler and read by the loop in Run; it is the only way one state hands
    /// control to the next.
    /// </summary>
    private ProcessState NextState { get; set; }

    public HttpStateMachine(IMonitorContext context, IHttpClientFactory httpClientFactory,
        IHttpProxyProviderFactory httpProxyProviderFactory)
    {
        Context = (SnoMonitorContext)context;
        Log = context.LoggerServices.GetLogger(this.GetType());

        HttpClientFactory = httpClientFactory;
        HttpProxyProviderFactory = httpProxyProviderFactory;

        _resolvedHosts = new Dictionary<string, IPAddress>();
    }

    /// <summary>
    /// The proxy provider and client are rebuilt from the policy on every call. At most
    /// MaxRedirectionsAllowed + 1 hops run. For example, with 2 allowed, hops 0, 1 and 2 run; if
    /// hop 2 also ends in Finish, the counter reaches 3 and the too-many-redirects error is
    /// recorded and thrown. With 0 allowed, one hop runs and any redirect that is followed becomes
    /// that error.
    /// </summary>
    public void Run(Uri url, ISnoMonitorTestSessionPolicy policy, CancellationToken cancellationToken,
        StepResults stepResults)
    {
        _currentStep = stepResults;
        _cancellationToken = cancellationToken;

        this.HttpProxyProvider = this.HttpProxyProviderFactory.Create(
            policy.PacUrl
            , policy.FixedProxyHttps
            , policy.FixedProxyHttp
            , policy.BypassList
            , this.Context.PacServicesProvider.CreatePacProcessor()
            , policy.BypassRegexTimeout
            , this.Log
            , cancellationToken);

        HttpClient = HttpClientFactory.Create(url, policy, Context, _currentStep, this.HttpProxyProvider, cancellationToken);

        var redirectCount = 0;

        var maxRedirectionsAllowed = policy.MaxRedirectionsAllowed;
        for (; redirectCount <= maxRedirectionsAllowed; redirectCount++)
        {
            // The first hop uses the metric already in the step; each followed redirect gets its
            // own waterfall entry for the new URL.
            if (redirectCount > 0)
            {
                AddMetric(HttpClient.Url);
            }

            // Only the first hop of a request that is not a child request counts as Primary.
            // Redirect hops and child requests look up override headers at the Secondary level.
            _hostLevel = redirectCount == 0 && !policy.IsChildRequest ? HostLevel.Primary : HostLevel.Secondary;

            NextState = ProcessState.Begin;

            while (NextState != ProcessState.Finish && NextState != ProcessState.Abort)
            {
                ProcessStatesTable[NextState](this, policy);
            }

            // Abort stops all hops, including after a 2xx response; only Finish from
            // HandleRedirection continues to another hop.
            if (NextState == ProcessState.Abort)
            {
                break;
            }
        }

        // Reached only when every hop ended in Finish, meaning the last allowed hop was still
        // redirecting.
        if (redirectCount > maxRedirectionsAllowed)
        {
            CurrentMetric.ErrorCode = "common.results.error.other.too-many-redirects";
            ThrowTestErrorException("common.results.error.other.too-many-redirects",
                $"Max redirections allowed = {maxRedirectionsAllowed.ToString()}");
        }
    }

    /// <summary>
    /// A Request-Block header for the current host, or the IgnoreRedirections policy, stops at the
    /// 3xx response without following it. Otherwise the client switches to its redirect URL. A true
    /// result sends Run into another hop, and a false result ends the run.
    /// </summary>
    private static void HandleRedirection(HttpStateMachine stateMachine, ISnoMonitorTestSessionPolicy policy)
    {
        if (stateMachine.IsRequestBlockEnabled(policy))
        {
            stateMachine.NextState = ProcessState.Abort;
            return;
        }

        if (policy.IgnoreRedirections)
        {
            stateMachine.NextState = ProcessState.Abort;
            return;
        }

        stateMachine.NextState = stateMachine.HttpClient.UseRedirectUrl()
            ? ProcessState.Finish
            : ProcessState.Abort;
    }

    /// <summary>
    /// A non-blank Request-Override replaces the URL host before anything else runs, and the metric
    /// URL is updated too. DNS, SNI and later header lookups then all see the overridden host.
    /// </summary>
    private static void HandleRequestOverride(HttpStateMachine stateMachine, ISnoMonitorTestSessionPolicy policy)
    {
        var requestOverride = policy.GetHeaderValue("Request-Override", stateMachine._hostLevel, stateMachine.Host);
        if (!string.IsNullOrWhiteSpace(requestOverride))
        {
            stateMachine.UpdateHttpClientUrl(requestOverride,
                MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal.UpdateMetricUrl.Yes);
        }

        stateMachine.NextState = ProcessState.ConnectionReady;
    }

    /// <summary>
    /// Runs after resolution, so CurrentMetric.Address holds whatever SafeTimedResolveHost
    /// assigned. For a host name, as opposed to an IP literal, the Host header is added before the
    /// client receives the override value and the address.
    /// </summary>
    private static void HandleSniOverride(HttpStateMachine stateMachine, ISnoMonitorTestSessionPolicy policy)
    {
        var sniOverride = policy.GetHeaderValue("Sni-Override", stateMachine._hostLevel, stateMachine.Host);
        if (!string.IsNullOrWhiteSpace(sniOverride))
        {
            if (!IPAddress.TryParse(stateMachine.Host, out _))
            {
                stateMachine.AddHostHeader(policy);
            }

            stateMachine.HttpClient.SetSniValues(sniOverride, stateMachine.CurrentMetric.Address);
        }

        stateMachine.NextState = ProcessState.SniOverrideDone;
    }

    /// <summary>
    /// When Ignore4xx5xxErrors is set, an HTTP-level failure becomes a quiet Abort that keeps the
    /// response as the result; otherwise it throws a TestErrorException.
    /// </summary>
    private static ProcessState HandleTestError(ISnoMonitorTestSessionPolicy policy, string errorCode,
        string errorDetails)
    {
        var nextState = ProcessState.Abort;

        if (!policy.Ignore4xx5xxErrors)
        {
            ThrowTestErrorException(errorCode, errorDetails);
        }

        return nextState;
    }

    /// <summary>
    /// Resolution runs in this order. A Dns-Override that is an IP literal is used directly, while
    /// one that is a name replaces the host and is resolved below. A host that is already an IP
    /// literal needs no lookup, and a proxy configured for the URL is left to resolve it. Only
    /// after these checks is DNS queried, through the cache, a Dns-Resolver-Override server, or the
    /// default resolver.
    /// </summary>
    private static void SafeTimedResolveHost(HttpStateMachine stateMachine, ISnoMonitorTestSessionPolicy policy)
    {
        IPAddress ipAddress = null;
        var hostName = stateMachine.Host;

        // Argument and socket exceptions raised here are converted to DnsException result codes.
        // That covers errors from validating a resolver override and errors rethrown from the
        // resolver. ArgumentNullException and ArgumentOutOfRangeException derive from
        // ArgumentException, so they are caught ahead of it to keep their own codes.
        try
        {
            var dnsOverride = policy.GetHeaderValue("Dns-Override", stateMachine._hostLevel, hostName);
            if (!string.IsNullOrWhiteSpace(dnsOverride))
            {
                // The URL host becomes the literal address while the metric URL keeps the original
                // name. HandleDnsOverride adds the Host header first, so the header carries the
                // name.
                if (IPAddress.TryParse(dnsOverride, out ipAddress))
                {
                    stateMachine.CurrentMetric.Address = ipAddress;
                    stateMachine.HandleDnsOverride(policy, ipAddress);
                    stateMachine.NextState = ProcessState.NameResolved;
                    return;
                }

                // From here on hostName is the override name, so the cache, the resolver override
                // lookup and any error URL all use it instead of the request host.
                hostName = dnsOverride;
                stateMachine.HandleDnsOverride(policy, hostName);
            }
            else if (IPAddress.TryParse(hostName, out ipAddress))
            {
                stateMachine.CurrentMetric.Address = ipAddress;
                stateMachine.NextState = ProcessState.NameResolved;
                return;
            }

            if (stateMachine.HttpProxyProvider.IsProxyConfigured(stateMachine.HttpClient.Url))
            {
                stateMachine.NextState = ProcessState.NameResolved;
                return; // the proxy resolves the host name
            }

            // A DNS provider without IDnsResolverProvider3 is treated as an internal failure, not
            // as a DNS error.
            var resolverProvider = stateMachine.Context.DnsProvider as IDnsResolverProvider3;
            if (resolverProvider == null)
            {
                throw new NotImplementedException(
                    "INTERNAL INTEGRITY FAILURE! IDnsResolverProvider3 is not supported by the DnsProvider object and is required!");
            }

            TimeFrame dnsTiming;

            Uri uri;
            if (Uri.TryCreate(hostName, UriKind.Absolute, out uri))
            {
                hostName = uri.Host;
            }

            if (!stateMachine._resolvedHosts.TryGetValue(hostName, out ipAddress))
            {
                Exception ex;
                var dnsResolverOverride = policy.GetHeaderValue("Dns-Resolver-Override", stateMachine._hostLevel, hostName);
                // A server given here is validated into an endpoint, and validation failures land
                // in the catches below. The address family follows UseIpv6, and only this path
                // passes the cancellation token to the resolver.
                if (!string.IsNullOrWhiteSpace(dnsResolverOverride))
                {
                    var dnsServerEndPoint = stateMachine.ValidateDnsServerAndConvertToEndPoint(dnsResolverOverride);
                    var dnsAddressFamily = policy.UseIpv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;

                    stateMachine.Log.Debug(
                        $"[{policy.UniqueId}]{nameof(HttpStateMachine)}.{nameof(SafeTimedResolveHost)}: Resolving DNS for {hostName} using DNS Server {dnsServerEndPoint}");
                    (dnsTiming, ipAddress, ex) = resolverProvider.SafeTimedResolveHostUsingDnsServer(dnsServerEndPoint,
                        hostName, dnsAddressFamily, policy.DnsAddressSelectionStrategy, stateMachine._cancellationToken);
                }
                else
                {
                    stateMachine.Log.Debug(
                        $"[{policy.UniqueId}]{nameof(HttpStateMachine)}.{nameof(SafeTimedResolveHost)}: Resolving DNS for {hostName}");
                    (dnsTiming, ipAddress, ex) = resolverProvider.SafeTimedResolveHost(hostName,
                        policy.DnsAddressSelectionStrategy);
                }

                // Timing is stored even when the lookup failed, so the waterfall shows how long
                // the failed attempt took.
                stateMachine.CurrentMetric.DnsTiming = dnsTiming;
                if (ex != null)
                {
                    stateMachine.Log.Debug(
                        $"[{policy.UniqueId}]{nameof(HttpStateMachine)}.{nameof(SafeTimedResolveHost)}: Error {ex.GetType()} while resolving DNS for {hostName}");
                    // The metric URL is rewritten to show the name that failed, which differs from
                    // the request host after a name-valued Dns-Override.
                    stateMachine.CurrentMetric.Url =
                        GetDebugOnErrorUrlonDnsError(stateMachine.HttpClient.Url, hostName);
                    throw ex;
                }

                stateMachine.Log.Debug(
                    $"[{policy.UniqueId}]{nameof(HttpStateMachine)}.{nameof(SafeTimedResolveHost)}: Resolved DNS for {hostName} to {ipAddress}");
            }
            else
            {
                stateMachine.Log.Debug(
                    $"[{policy.UniqueId}]{nameof(HttpStateMachine)}.{nameof(SafeTimedResolveHost)}: Found cached DNS address ({ipAddress}) for {hostName}");
            }

            // A lookup that returned neither an address nor an exception counts as a DNS failure.
            // The address is cached under the name actually resolved and handed to the client.
            stateMachine.CurrentMetric.Address = ipAddress ??
                                                 throw new DnsException("common.results.error.other.dns-failure");
            stateMachine._resolvedHosts[hostName] = ipAddress;
            stateMachine.HttpClient.SetResolvedIpAddress(ipAddress);
        }
        catch (ArgumentNullException)
        {
            throw new DnsException("common.results.error.missing-host-name-or-address");
        }
        catch (ArgumentOutOfRangeException)
        {
            throw new DnsException("common.results.error.host-name-too-long");
        }
        catch (ArgumentException)
        {
            throw new DnsException("common.results.error.invalid-host-name");
        }
        catch (SocketException)
        {
            throw new DnsException("common.results.error.other.dns-failure");
        }

        if (ipAddress == null)
        {
            throw new DnsException("common.results.error.other.dns-failure");
        }

        stateMachine.NextState = ProcessState.NameResolved;
    }

    private static void SendRequest(HttpStateMachine stateMachine, ISnoMonitorTestSessionPolicy policy)
    {
        SendRequest(stateMachine, policy, PreviousHttpError.None);
    }

    /// <summary>
    /// Byte limits are checked right after sending, before the status is examined. A response code
    /// of 0 throws with whatever error code is already on the metric. previousHttpError marks a
    /// send that already carried proxy credentials, so a second 407 in a row becomes a test error
    /// instead of another authentication round.
    /// </summary>
    private static void SendRequest(HttpStateMachine stateMachine, ISnoMonitorTestSessionPolicy policy,
        PreviousHttpError previousHttpError)
    {
        stateMachine.HttpClient.SendRequest();
        VerifySystemLimits(stateMachine, policy);

        var httpResponseCode = stateMachine.HttpClient.ResponseCode;
        if (httpResponseCode == 0)
        {
            ThrowTestErrorException(stateMachine.CurrentMetric.ErrorCode, string.Empty);
        }

        if (httpResponseCode == HttpStatusCode.ProxyAuthenticationRequired &&
            previousHttpError == PreviousHttpError.ProxyAuthenticationRequired)
        {
            stateMachine.NextState = HandleTestError(policy, "common.results.error.other.response-code-failure",
                "ProxyAuthenticationRequired");
        }
        else
        {
            stateMachine.NextState = ProcessState.ResponseReceived;
        }
    }

    /// <summary>
    /// Reached from a 407 response. The client is given proxy credentials and the request is resent
    /// once, flagged so that a repeated 407 goes to HandleTestError.
    /// </summary>
    private static void SetProxyAuthenticationParameters(HttpStateMachine stateMachine,
        ISnoMonitorTestSessionPolicy policy)
    {
        stateMachine.HttpClient.SetProxyAuthenticationParameters();
        SendRequest(stateMachine, policy, PreviousHttpError.ProxyAuthenticationRequired);
    }

    private static void ThrowTestErrorException(string errorCode, string errorDetails)
    {
        throw new TestErrorException("Mivoria Single Object (SNO) Test Monitor", errorCode, errorDetails);
    }

    private static void VerifyResponse(HttpStateMachine stateMachine, ISnoMonitorTestSessionPolicy policy)
    {
        stateMachine.NextState = GetNextState(stateMachine.HttpClient.ResponseCode, policy);
    }

    /// <summary>
    /// Passing 0 adds no new bytes, so each call checks only the header, step and test totals the
    /// policy has already counted. Each limit exception becomes the metric's error code, is logged
    /// at Info with the size and limit, and is rethrown as TestErrorException.
    /// </summary>
    private static void VerifySystemLimits(HttpStateMachine stateMachine, ISnoMonitorTestSessionPolicy policy)
    {
        try
        {
            policy.VerifyDownloadedHeaderBytesLimit(0);
            policy.VerifyDownloadedContentBytesLimit(0);
        }
        catch (TooManyBytesHeaderException)
        {
            var errorDetails =
                $"Response headers size ({policy.DownloadedHeaderSizePerStep}) for the step exceeded system limit ({policy.MaxResponseHeaderLengthAllowed}).";
            stateMachine.CurrentMetric.ErrorCode = "common.results.error.other.too-many-bytes-header";
            stateMachine.Log.Info(
                $"[{policy.UniqueId}]{nameof(HttpStateMachine)}.{nameof(VerifySystemLimits)} - {errorDetails}");
            throw new TestErrorException("Mivoria Single Object (SNO) Test Monitor",
                "common.results.error.other.too-many-bytes-header", errorDetails);
        }
        catch (TooManyBytesRequestException)
        {
            var errorDetails =
                $"Downloaded bytes size ({policy.DownloadedBytesPerStep}) for the step exceeded system limit ({policy.MaxBytesPerUrl}).";
            stateMachine.CurrentMetric.ErrorCode = "common.results.error.other.too-many-bytes-request";
            stateMachine.Log.Info(
                $"[{policy.UniqueId}]{nameof(HttpStateMachine)}.{nameof(VerifySystemLimits)} - {errorDetails}");
            throw new TestErrorException("Mivoria Single Object (SNO) Test Monitor",
                "common.results.error.other.too-many-bytes-request", errorDetails);
        }
        catch (TooManyBytesTestException)
        {
            var errorDetails =
                $"Total downloaded bytes size ({policy.DownloadedBytesPerTest}) for the test exceeded system limit ({policy.MaxBytesPerTest}).";
            stateMachine.CurrentMetric.ErrorCode = "common.results.error.other.too-many-bytes-test";
            stateMachine.Log.Info(
                $"[{policy.UniqueId}]{nameof(HttpStateMachine)}.{nameof(VerifySystemLimits)} - {errorDetails}");
            throw new TestErrorException("Mivoria Single Object (SNO) Test Monitor",
                "common.results.error.other.too-many-bytes-test", errorDetails);
        }
    }

    private static Uri GetDebugOnErrorUrlonDnsError(Uri requestUrl, string hostName)
    {
        var uriBuilder = new UriBuilder(requestUrl)
        {
            Host = hostName
        };
        return uriBuilder.Uri;
    }

    /// <summary>
    /// Must run before the URL host is rewritten, since Host still returns the original name at
    /// that point. The client is flagged only when the policy reports that it added the header.
    /// </summary>
    private void AddHostHeader(ISnoMonitorTestSessionPolicy policy)
    {
        if (policy.AddHostHeader(Host))
        {
            HttpClient.IsInternalHostHeader = true;
        }
    }

    /// <summary>
    /// Each followed redirect gets its own entry, stamped with a start time from the timing
    /// provider and appended to the current step.
    /// </summary>
    private void AddMetric(Uri url)
    {
        var metric = new WaterfallMetricItem { Url = url };
        metric.StartTimestamp = Context.TimingProvider.GetTimestamp();
        var currentMetric = metric;
        _currentStep.AppendMetric(currentMetric);
    }

    /// <summary>
    /// Adds the Host header while the URL still holds the original name, then swaps the URL host
    /// without changing the metric URL, so results still show the requested name.
    /// </summary>
    private void HandleDnsOverride(ISnoMonitorTestSessionPolicy policy, IPAddress address)
    {
        AddHostHeader(policy);
        UpdateHttpClientUrl(address.ToString(), MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal.UpdateMetricUrl.No);
    }

    private void HandleDnsOverride(ISnoMonitorTestSessionPolicy policy, string newHostName)
    {
        AddHostHeader(policy);
        UpdateHttpClientUrl(newHostName, MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal.UpdateMetricUrl.No);
    }

    /// <summary>
    /// Any non-blank Request-Block value for the current host and level blocks the redirect; the
    /// value itself is not examined.
    /// </summary>
    private bool IsRequestBlockEnabled(ISnoMonitorTestSessionPolicy policy)
    {
        if (!string.IsNullOrWhiteSpace(policy.GetHeaderValue("Request-Block", _hostLevel, Host)))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Setting the property to null makes a repeated Dispose do nothing; the proxy provider and
    /// address cache are left as they are.
    /// </summary>
    public void Dispose()
    {
        HttpClient?.Dispose();
        HttpClient = null;
    }

    /// <summary>
    /// Status ranges work as follows: 0 and 200–299 end the hop with Abort, 300–399 go to
    /// Redirection, and 407 goes to ProxyAuthentication. Everything else, including 1xx, other 4xx
    /// and 5xx, goes through HandleTestError; for example, 404 gives the details "404 - NotFound".
    /// </summary>
    private static ProcessState GetNextState(HttpStatusCode statusCode, ISnoMonitorTestSessionPolicy policy)
    {
        if (statusCode == 0)
        {
            return ProcessState.Abort;
        }
        if (statusCode >= HttpStatusCode.OK && statusCode < HttpStatusCode.Ambiguous)
        {
            return ProcessState.Abort;
        }

        if (statusCode >= HttpStatusCode.Ambiguous && statusCode < HttpStatusCode.BadRequest)
        {
            return ProcessState.Redirection;
        }

        if (statusCode == HttpStatusCode.ProxyAuthenticationRequired)
        {
            return ProcessState.ProxyAuthentication;
        }

        return HandleTestError(policy, "common.results.error.other.response-code-failure",
            $"{statusCode:d} - {statusCode}");
    }

    private void UpdateHttpClientUrl(string newHostNameOrAddress,
        UpdateMetricUrl isUpdateMetricUrl = UpdateMetricUrl.Yes)
    {
        var addrWithoutScheme = newHostNameOrAddress;
        Uri uri;
        if (Uri.TryCreate(newHostNameOrAddress, UriKind.Absolute, out uri))
        {
            addrWithoutScheme = uri.Host;
        }

        var uriBuilder = new UriBuilder(HttpClient.Url)
        {
            Host = addrWithoutScheme
        };

        // Don't need to set host, since our DNS override should have already resolved it TCP client will use the IP address if set
        HttpClient.SetUrl(uriBuilder.Uri, isUpdateMetricUrl);
    }

    private IPEndPoint ValidateDnsServerAndConvertToEndPoint(string dnsServerAddress)
    {
        if (dnsServerAddress == null)
        {
            throw new ArgumentNullException(nameof(dnsServerAddress));
        }

        if (String.IsNullOrWhiteSpace(dnsServerAddress))
        {
            throw new ArgumentOutOfRangeException(nameof(dnsServerAddress),
                "Cannot be an empty or all-whitespace string");
        }

        if (dnsServerAddress.Length > 255)
        {
            // DNS hostname limit is from the RFC specifications
            throw new ArgumentOutOfRangeException(nameof(dnsServerAddress));
        }

        if (!Uri.TryCreate(DnsScheme + dnsServerAddress, UriKind.Absolute, out var tempUri))
        {
            throw new ArgumentException(nameof(dnsServerAddress));
        }

        if (!IPAddress.TryParse(tempUri.DnsSafeHost, out var ipAddress))
        {
            throw new ArgumentException(
                nameof(dnsServerAddress));
        }

        if (ipAddress.Equals(IPAddress.Any) ||
            ipAddress.Equals(IPAddress.Broadcast) ||
            ipAddress.Equals(IPAddress.IPv6Any) ||
            ipAddress.Equals(IPAddress.IPv6Loopback) ||
            ipAddress.Equals(IPAddress.IPv6None) ||
            ipAddress.Equals(IPAddress.Loopback) ||
            ipAddress.Equals(IPAddress.None))
        {
            throw new ArgumentOutOfRangeException(nameof(dnsServerAddress),
                $"The IPAddress {ipAddress} " +
                $"cannot be any of the reserved IP addresses defined in " +
                $"https://docs.microsoft.com/en-us/dotnet/api/system.net.ipaddress?view=netcore-3.1#fields");
        }

        // When no port is written, Uri reports zero or below for a scheme without a default, so
        // the standard DNS port is used.
        var port = tempUri.Port;
        if (port <= 0 || port > 65535)
        {
            // Indicates an invalid or unparseable port value
            port = (int)InternetPort.Dns;
        }


        return new IPEndPoint(ipAddress, port);
    }
}
