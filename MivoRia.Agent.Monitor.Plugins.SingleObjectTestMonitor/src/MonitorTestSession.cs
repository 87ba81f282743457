/*
 * Runs one monitored HTTP fetch per Get call as a table-driven state machine. Each pass starts at
 * Begin and goes through header-driven request, DNS and SNI overrides, an optional delay, the
 * request itself and the response checks, with every handler setting NextState until the pass ends
 * in Finish or Abort. Finish means a redirect was taken, so DoGet starts another pass with a new
 * metric; Abort ends the fetch. Handlers share the byte counters, the step cancellation source and
 * the current HttpClient, and they record failures as error codes on CurrentMetric, usually
 * followed by a TestErrorException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using ITestResults = MivoRia.Agent.Monitor.Domain.Entities.ITestResults;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor
{
    internal class MonitorTestSession : TestSessionBase
    {
        /// <summary>
        /// Static and set only by the first instance constructed, so every later session shares
        /// that logger.
        /// </summary>
        private static ILog _log;

        private long DownloadedBytesPerStep { get; set; }

        /// <summary>
        /// Accumulates across every Get of the session; unlike the per-step counters, it is reset
        /// only in the constructor.
        /// </summary>
        private long DownloadedBytesPerTest { get; set; }

        private int HeaderSizePerStep { get; set; }

        private HttpClient HttpClient { get; set; }

        private bool IsSecure { get; set; }

        /// <summary>
        /// True only on the first pass of a Get, before any redirect is followed; it is passed to
        /// every header and option lookup.
        /// </summary>
        private bool IsRootUrl { get; set; }

        private ProcessState NextState { get; set; }

        /// <summary>
        /// Maps each state to its handler. A handler must set NextState, otherwise DoGet runs the
        /// same state again. Finish and Abort have no entry because DoGet stops before looking them
        /// up. ResponseReceived branches to Authentication or Redirection.
        /// </summary>
        private static readonly IReadOnlyDictionary<ProcessState, Action<MonitorTestSession>> ProcessStatesTable = new Dictionary<ProcessState, Action<MonitorTestSession>>
        {
            { ProcessState.Begin,               HandleRequestOverride },
            { ProcessState.ConnectionReady,     SafeTimedResolveHost },
            { ProcessState.NameResolved,        HandleSniOverride },
            { ProcessState.SniOverrideDone,     HandleRequestDelay },
            { ProcessState.RequestReady,        SendRequest },
            { ProcessState.ResponseReceived,    VerifyResponse },
            { ProcessState.Authentication,      SetAuthenticationParameters },
            { ProcessState.Redirection,         HandleRedirection }
        };

        public MonitorTestSession(MonitorContext context, CancellationToken cancellationToken)
            : base(context, cancellationToken)
        {
            DownloadedBytesPerTest = 0;
            if (_log == null)
            {
                _log = context.LoggerServices.GetLogger(GetType());
            }
        }

        public override void BeginSession()
        {
            base.BeginSession();
        }

        public override ITestResults EndSession()
        {
            return base.EndSession();
        }

#pragma warning disable 0672
        public override void Get(Uri url)
        {
            Log.Info("MonitorTestSession.Get---------- SNO Monitor Started ----------");

            TimeFrame timing = TimeFrame.Invalid;

            // For a host flagged as a child of the root, only AddMetric is called and the current
            // step cancellation source is reused; otherwise a new step starts with its own
            // timeout.
            if (TestOptionCollection.GetIsChildFlag(HostLevel.Root, url.DnsSafeHost))
            {
                AddMetric();
            }
            else
            {
                AddStepMetric();
                DisposeStepCancellationTokenSource();
                // The value converted from Policy.MaxStepTime is multiplied by 1000 and used as
                // milliseconds, for example 30 gives a 30000 ms timeout.
                StepCancellationTokenSource = new CancellationTokenSource((int)(long)Policy.MaxStepTime * 1000);
                // The linked source cancels when either the step timeout or the session token
                // fires; CheckCancellationToken reads this source between states.
                StepCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(CancellationToken, StepCancellationTokenSource.Token);
            }

            Uri recoveredUri;
            try
            {
                recoveredUri = UriSchemeRecover(url);
            }
            catch (System.InvalidOperationException)
            {
                // An InvalidOperationException while rebuilding the URI is reported as an invalid
                // url argument.
                throw new InvalidArgumentException(string.Empty, "url");
            }
            
            timing = Context.TimingProvider.TimeExecution(delegate { DoGet(recoveredUri); });
            CurrentStep.StepTiming = timing;

            Log.Info("MonitorTestSession.Get---------- SNO Monitor Ended ----------");
        }

        /// <summary>
        /// Owns the HttpClient for the whole Get, and the handlers reach it through the HttpClient
        /// property. The property is cleared in finally, so no later call sees a disposed client.
        /// </summary>
        private void DoGet(Uri url)
        {
            try
            {
                using (HttpClient = new HttpClient(Policy, Context, CurrentStep, url, StepCancellationTokenSource.Token, HttpHeaderCollection, TestOptionCollection, Log))
                {
                    int redirectionCount = 0;
                    int maxRedirects = TestOptionCollection.GetMaxRedirectionsAllowed();

                    // Each iteration is one request chain through the state table, and
                    // redirectionCount counts the passes that ended in Finish. With maxRedirects
                    // set to 3, three Finish passes bring the count to 3, the loop stops and
                    // too-many-redirects is raised; a value of 0 or less raises it without sending
                    // any request.
                    while (redirectionCount < maxRedirects)
                    {
                        // The first pass uses the metric added in Get, and each redirect pass gets
                        // its own metric.
                        if (redirectionCount > 0)
                        {
                            AddMetric();
                        }

                        IsRootUrl = (redirectionCount == 0);

                        for (NextState = ProcessState.Begin; (NextState != ProcessState.Finish && NextState != ProcessState.Abort); )
                        {
                            // Cancellation is checked only between states, so a blocking handler
                            // such as the request delay runs to completion first.
                            CheckCancellationToken();
                            ProcessStatesTable[NextState](this);
                        }

                        if (NextState == ProcessState.Abort)
                        {
                            break;
                        }

                        ++redirectionCount;
                    }

                    // The count reaches the limit here only when the loop ran out; a break on
                    // Abort leaves it lower.
                    if (redirectionCount >= maxRedirects)
                    {
                        CurrentMetric.ErrorCode = "common.results.error.other.too-many-redirects";
                        ThrowTestErrorException("common.results.error.other.too-many-redirects", "Max redirections allowed = " + maxRedirects);
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                // A step timeout or session cancellation is recorded as too-much-time and is not
                // rethrown.
                CurrentMetric.ErrorCode = "common.results.error.other.too-much-time";
                Log.Info("MonitorTestSession.DoGet", ex);
            }
            catch (TestErrorException ex)
            {
                // Test errors, including the too-many-redirects error raised above, reach the
                // caller after logging.
                Log.Info("MonitorTestSession.DoGet", ex);
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a non-numeric Request-Delay value, is swallowed and
                // recorded as an unknown failure.
                CurrentMetric.ErrorCode = "common.results.error.unknown-failure";
                Log.Debug("MonitorTestSession.DoGet", ex);
            }
            finally
            {
                // The per-step counters reset after every Get, so the step byte and header limits
                // apply to each Get call, while DownloadedBytesPerTest keeps growing.
                HeaderSizePerStep = 0;
                DownloadedBytesPerStep = 0;
                ClearStepLevelData();
                HttpClient?.Dispose();
                HttpClient = null;
            }
        }

        #region Process State Handlers
        /// <summary>
        /// Produces the address to connect to, from a Dns-Override header, from a host that is
        /// already an IP literal, or from a timed DNS lookup, and stores it on the metric. Any path
        /// that ends without an address throws dns-resolution-failure.
        /// </summary>
        private static void SafeTimedResolveHost(MonitorTestSession monitor)
        {
            Sdk.DataTypes.DnsAddressSelectionStrategy dnsStrategyType = monitor.Policy.DnsAddressSelectionStrategy;

            IPAddress ip = null;
            string hostName = monitor.HttpClient.Url.DnsSafeHost;

            try
            {
                string newHost;

                // An IP override keeps the current host in a Host header and swaps the URL host
                // for the address. A host name override sets both the Host header and the URL host
                // to the new name, and that name is still resolved below. Neither override updates
                // the metric URL.
                newHost = monitor.HttpHeaderCollection.GetHeaderValue("Dns-Override", monitor.IsRootUrl, hostName);
                if (newHost != null)
                {
                    if (IPAddress.TryParse(newHost, out ip))
                    {
                        ((MetricItem)monitor.CurrentMetric).Address = ip;
                        monitor.HandleDnsOverride(ip);
                    }
                    else
                    {
                        hostName = newHost;
                        monitor.HandleDnsOverride(hostName);
                    }
                }
                else
                {
                    if (IPAddress.TryParse(hostName, out ip))
                    {
                        ((MetricItem)monitor.CurrentMetric).Address = ip;
                    }
                    else
                    {
                        monitor.CurrentMetric.Url = monitor.HttpClient.Url;
                    }
                }

                // Still null only when neither the override nor the URL host was an IP literal.
                if (ip == null)
                {
                    Timestamp start = monitor.Context.TimingProvider.GetTimestamp();
                    // Item2 of the provider's result is taken as the address, and DnsTiming spans
                    // the whole call as measured by the context's timing provider.
                    ip = monitor.Context.DnsProvider
                        .TimedResolveHost(hostName, dnsStrategyType).Item2;

                    ((MetricItem)monitor.CurrentMetric).Address = ip;
                    ((MetricItem)monitor.CurrentMetric).DnsTiming = new TimeFrame(start, monitor.Context.TimingProvider.GetTimestamp());
                }
            }
            catch (ArgumentNullException ex)
            {
                monitor.CurrentMetric.ErrorCode = "common.results.error.missing-host-name-or-address";
                monitor.Log.Debug("MonitorTestSession.SafeTimedResolveHost", ex);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                monitor.CurrentMetric.ErrorCode = "common.results.error.host-name-too-long";
                monitor.Log.Debug("MonitorTestSession.SafeTimedResolveHost", ex);
            }
            catch (ArgumentException ex)
            {
                // The more specific ArgumentNullException and ArgumentOutOfRangeException are
                // caught above, so this handler maps only the remaining argument errors.
                monitor.CurrentMetric.ErrorCode = "common.results.error.invalid-host-name";
                monitor.Log.Debug("MonitorTestSession.SafeTimedResolveHost", ex);
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                monitor.CurrentMetric.ErrorCode = "common.results.error.dns-resolution-failure";
                monitor.Log.Debug("MonitorTestSession.SafeTimedResolveHost", ex);
            }
            // Every catch leaves ip null, so a specific code already recorded is still followed by
            // a dns-resolution-failure exception. A lookup that returns a null address also ends
            // here.
            if (ip == null)
            {
                ThrowTestErrorException("common.results.error.dns-resolution-failure",
                    "Dns failure for: " + hostName);
            }

            monitor.NextState = ProcessState.NameResolved;
        }

        /// <summary>
        /// Defaults to the current URL host, so a caller must add the header before replacing that
        /// host. IsInternalHostHeader is set only when the collection reports that the header was
        /// added.
        /// </summary>
        private void AddHostHeader(string value = null)
        {
            if (value == null)
            {
                value = HttpClient.Url.DnsSafeHost;
            }

            if (HttpHeaderCollection.AddHostHeader(value))
            {
                HttpClient.IsInternalHostHeader = true;
            }
        }

        private void CheckCancellationToken()
        {
            if (StepCancellationTokenSource.IsCancellationRequested)
            {
                throw new OperationCanceledException(StepCancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Maps the response code to the next state. A code of 0 and the success codes end the
        /// chain with Abort, redirection codes and 401 go to their handlers, and any other code is
        /// a test error unless 4xx/5xx errors are ignored for this host.
        /// </summary>
        private static ProcessState GetNextState(MonitorTestSession monitor)
        {
            var statusCode = monitor.HttpClient.ResponseCode;
            if (statusCode == 0)
            {
                return ProcessState.Abort; // done
            }
            
            if (Constants.SuccessStatusCodes.Contains(statusCode))
            {
                return ProcessState.Abort; // done
            }

            if (Constants.RedirectionStatusCodes.Contains(statusCode))
            {
                return ProcessState.Redirection;
            }
            
            if (statusCode == HttpStatusCode.Unauthorized)
            {
                return ProcessState.Authentication;
            }

            return HandleTestError(monitor, "common.results.error.other.response-code-failure",
                "StatusCode = " + statusCode);
        }

        /// <summary>
        /// Follows a redirect only when neither a Request-Block header nor the ignore-redirection
        /// option applies. Finish here is what makes DoGet run another pass, while Abort ends the
        /// fetch at the redirect response.
        /// </summary>
        private static void HandleRedirection(MonitorTestSession monitor)
        {
            if (monitor.IsRequestBlockEnabled())
            {
                monitor.NextState = ProcessState.Abort;
                return;
            }

            if (monitor.TestOptionCollection.GetIgnoreRedirectionFlag(monitor.IsRootUrl, monitor.HttpClient.Url.DnsSafeHost))
            {
                monitor.NextState = ProcessState.Abort;
                return;
            }
            
            monitor.HttpClient.UseRedirectUrl(monitor.IsRootUrl);
            monitor.NextState = ProcessState.Finish;
        }

        /// <summary>
        /// The Host header keeps the name in use before the override, while the URL connects to the
        /// literal address; the metric URL is left unchanged.
        /// </summary>
        private void HandleDnsOverride(IPAddress address)
        {
            AddHostHeader();
            UpdateHttpClientUrl(address.ToString(), UpdateMetricUrl.No);
        }

        private void HandleDnsOverride(string newHostName)
        {
            AddHostHeader(newHostName);
            UpdateHttpClientUrl(newHostName, UpdateMetricUrl.No);
        }

        /// <summary>
        /// The Request-Delay value is parsed as an integer number of milliseconds and blocks this
        /// thread, and the wait ignores cancellation.
        /// </summary>
        private static void HandleRequestDelay(MonitorTestSession monitor)
        {
            string val = monitor.HttpClient.Url.DnsSafeHost;

            string delay = monitor.HttpHeaderCollection.GetHeaderValue("Request-Delay", monitor.IsRootUrl, val);
            if (delay != null)
            {
                Task.Delay(Convert.ToInt32(delay)).Wait();
            }

            monitor.NextState = ProcessState.RequestReady;
        }

        /// <summary>
        /// The Request-Override value replaces only the host of the current URL, and unlike the DNS
        /// overrides it also updates the metric URL.
        /// </summary>
        private static void HandleRequestOverride(MonitorTestSession monitor)
        {
            string val = monitor.HttpClient.Url.DnsSafeHost;


            string newUrl = monitor.HttpHeaderCollection.GetHeaderValue("Request-Override",
                monitor.IsRootUrl, val);
            if (newUrl != null)
            {
                monitor.UpdateHttpClientUrl(newUrl);
            }

            monitor.NextState = ProcessState.ConnectionReady;
        }

        private static void HandleSniOverride(MonitorTestSession monitor)
        {
            string val = monitor.HttpClient.Url.DnsSafeHost;

            string sniValue = monitor.HttpHeaderCollection.GetHeaderValue("Sni-Override", monitor.IsRootUrl, val);
            if (sniValue != null)
            {
                IPAddress ip;
                // A Host header is added only when the current host is a name; after an IP
                // Dns-Override, that header was already added.
                if (!IPAddress.TryParse(val, out ip))
                {
                    monitor.AddHostHeader();
                }

                // The address that SafeTimedResolveHost stored on the metric is passed along with
                // the SNI value.
                monitor.HttpClient.SetSniValues(sniValue, ((MetricItem)monitor.CurrentMetric).Address, monitor.IsRootUrl);
            }

            monitor.NextState = ProcessState.SniOverrideDone;
        }

        /// <summary>
        /// Returns Abort only when 4xx/5xx errors are ignored for the current host; otherwise the
        /// call throws and never returns.
        /// </summary>
        private static ProcessState HandleTestError(MonitorTestSession monitor, string errorCode, string errorDetails)
        {
            ProcessState next = ProcessState.Abort;

            if (!monitor.TestOptionCollection.GetIgnore4xx5xxErrorsFlag(monitor.IsRootUrl, monitor.HttpClient.Url.DnsSafeHost))
            {
                ThrowTestErrorException(errorCode, errorDetails);
            }

            return next;
        }

        private bool IsRequestBlockEnabled()
        {
            string val = HttpClient.Url.DnsSafeHost;

            // Any non-null value counts as a block, and its content is not examined.
            string blockInd = HttpHeaderCollection.GetHeaderValue("Request-Block", IsRootUrl, val);
            if (blockInd != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends the request again with credentials. The true flag makes a second 401 a test error
        /// instead of looping back to Authentication.
        /// </summary>
        private static void SetAuthenticationParameters(MonitorTestSession monitor)
        {
            monitor.HttpClient.SetAuthenticationParameters(monitor.IsRootUrl);
            SendRequest(monitor, true);
        }

        private static void SendRequest(MonitorTestSession monitor)
        {
            SendRequest(monitor, false);
        }

        private static void SendRequest(MonitorTestSession monitor, bool wasUnauthorized)
        {
            monitor.HttpClient.SendRequest();

            if (monitor.HttpClient.ResponseCode == HttpStatusCode.Unauthorized && wasUnauthorized)
            {
                monitor.NextState = HandleTestError(monitor, "common.results.error.other.response-code-failure", "Unauthorized");
            }
            else
            {
                monitor.NextState = ProcessState.ResponseReceived;
            }
        }

        private static void ThrowTestErrorException(string errorCode, string errorDetails)
        {
            throw new TestErrorException("Mivoria Single Object (SNO) Test Monitor", errorCode, errorDetails);
        }

        private void UpdateHttpClientUrl(string newHostNameOrAddress, UpdateMetricUrl isUpdateMetricUrl = UpdateMetricUrl.Yes)
        {
            var builder = new UriBuilder(HttpClient.Url);

            builder.Host = newHostNameOrAddress;
            HttpClient.SetUrl(builder.Uri, IsRootUrl, isUpdateMetricUrl);
        }

        private Uri UriSchemeRecover(Uri url)
        {
            var builder = new UriBuilder(url);

            switch (builder.Scheme)
            {
                case "cp-sno-http":
                    builder.Scheme = "http";
                    IsSecure = false;
                    break;
                case "cp-sno-https":
                    builder.Scheme = "https";
                    IsSecure = true;
                    break;
                case "https":
                    IsSecure = true;
                    break;
                default:
                    builder.Scheme = "http";
                    IsSecure = false;
                    break;
            }
            return builder.Uri;
        }

        private static void VerifyResponse(MonitorTestSession monitor)
        {
            monitor.VerifyDownloadedBytesLength();
            monitor.NextState = GetNextState(monitor);
        }
        #endregion

        #region Internal Verification Methods

        /// <summary>
        /// Order matters: the header check runs first, then the per-request and per-test byte
        /// checks, so the first limit exceeded decides the error code.
        /// </summary>
        private void VerifyDownloadedBytesLength()
        {
            VerifyResponseHeadersLengthPerRequest();
            VerifyDownloadedBytesLengthPerRequest();
            VerifyDownloadedBytesLengthPerTest();
        }

        private void VerifyDownloadedBytesLengthPerRequest()
        {
            // Header bytes count toward both byte totals as well as the header limit. For example,
            // a 1000-byte body with 200 bytes of headers adds 1200 to both the step total and the
            // test total.
            long sum = HttpClient.ResponseContentLength + HttpClient.ResponseHeaderSize;
            DownloadedBytesPerStep += sum;
            DownloadedBytesPerTest += sum;

            int maxBytesPerU = TestOptionCollection.GetMaxBytesPerUrl(IsRootUrl, HttpClient.Url.DnsSafeHost);

            if (DownloadedBytesPerStep > maxBytesPerU || DownloadedBytesPerStep > int.MaxValue)
            {
                string msg = string.Format("Downloaded bytes size ({0}) for the step exceeded system limit ({1}).",
                                DownloadedBytesPerStep, maxBytesPerU);
                Log.Info("MonitorTestSession.VerifyDownloadedBytesLengthPerRequest - " + msg);
                CurrentMetric.ErrorCode = "common.results.error.other.too-many-bytes-request";
                ThrowTestErrorException("common.results.error.other.too-many-bytes-request", msg);
            }
        }

        private void VerifyDownloadedBytesLengthPerTest()
        {
            // Compared against DownloadedBytesPerTest, which already includes this request's bytes
            // from the per-request check.
            int maxBytes = TestOptionCollection.GetMaxBytesPerTest(IsRootUrl, HttpClient.Url.DnsSafeHost);

            if (DownloadedBytesPerTest > maxBytes || DownloadedBytesPerTest > int.MaxValue)
            {
                string msg = string.Format("Total downloaded bytes size ({0}) for the test exceeded system limit ({1}).",
                                DownloadedBytesPerTest, maxBytes);
                Log.Info("MonitorTestSession.VerifyDownloadedBytesLengthPerTest - " + msg);
                CurrentMetric.ErrorCode = "common.results.error.other.too-many-bytes-test";
                ThrowTestErrorException("common.results.error.other.too-many-bytes-test", msg);
            }
        }

        private void VerifyResponseHeadersLengthPerRequest()
        {
            // Header sizes accumulate over every response in the Get, including redirects and the
            // authentication retry, before the total is compared with the limit.
            HeaderSizePerStep += HttpClient.ResponseHeaderSize;
            int maxResponseHeaderLength = TestOptionCollection.GetMaxResponseHeaderLengthAllowed(IsRootUrl, HttpClient.Url.DnsSafeHost);
            if (HeaderSizePerStep > maxResponseHeaderLength)
            {
                string msg = string.Format("Response headers size ({0}) for the step exceeded system limit ({1}).",
                                HeaderSizePerStep, maxResponseHeaderLength);
                Log.Info("MonitorTestSession.VerifyResponseHeadersLengthPerRequest - " + msg);
                CurrentMetric.ErrorCode = "common.results.error.other.too-many-bytes-header";
                ThrowTestErrorException("common.results.error.other.too-many-bytes-header", msg);
            }
        }
        #endregion
    }
}
