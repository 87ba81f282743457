/*
 * Provides the WinHttp-based job base class and the common proxy and gateway configuration.
 * BaseWinHttpJob owns one WinHttp instance per job, numbers each job process-wide for its URL
 * worker pool, and offers virtual hooks whose defaults do nothing or return null, false or true,
 * so a job driving URL workers overrides them. Its static conversion routines copy a finished
 * WinHttp exchange into a SyntheticNodeWaterfallMetric, recursing down the redirect chain to build
 * linked child metrics with shifted start offsets. CommonConfiguration registers the gateway URL
 * parameter, whose setter validates and stores the URL. InitGatewayServerOverrides stores the
 * logger and redirects the capture server to the gateway, and SetOverrideProxySettings turns
 * IProxySettings into WinHttp's static proxy override, logging through that stored logger.
 */
using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;

namespace MivoRia.Hawk.Synthetic.Library
{
    public abstract class BaseWinHttpJob : BaseJob
    {
        /// <summary>
        /// The base returns null; derived jobs override this to supply their own User-Agent value.
        /// </summary>
        internal virtual string UserAgentHeader
        {
            get => null;
        }

        protected const string RequestHeaderConnectionClose = "Connection: Close";

        /// <summary>
        /// Each job has its own instance: Initialize gives it the job's logger, and Close closes
        /// and then clears it.
        /// </summary>
        protected WinHttp _winHttp = new WinHttp();

        /// <summary>
        /// Shared by every job in the process and only changed through Interlocked, so the counter
        /// never hands out the same number twice.
        /// </summary>
        private static int _poolIndexNext;

        protected BaseWinHttpJob()
        {
            // The atomic increment gives concurrently constructed jobs distinct indexes; the first
            // job gets 1.
            PoolIndex = System.Threading.Interlocked.Increment(ref _poolIndexNext);
        }

        /// <summary>
        /// Process-wide number of this job, used to name its URL worker pool.
        /// </summary>
        public int PoolIndex { get; }

        #region Hooks used by the URL workers (EmulatedUrlWinHttpJob) and WinHttpHostData

        /// <summary>
        /// The default of null means the base job has no connection to hand out.
        /// </summary>
        internal virtual WinHttpConnectionData GetNextConnection()
        {
            return null;
        }

        /// <summary>
        /// Gets the host data of the host, creating it when the job keeps hosts. Returns false when none is available.
        /// </summary>
        internal virtual bool GetHostData(string host, out WinHttpHostData hostData)
        {
            hostData = null;
            return false;
        }

        /// <summary>
        /// The default reports success and does nothing.
        /// </summary>
        internal virtual bool HandleManagedRedirection(SyntheticNodeWaterfallMetric metricParent, WinHttpConnectionData connectionData,
            WinHttpHostData hostData, SyntheticNodeTest test, int startTimeOffsetMSec, bool isRootRequest)
        {
            return true;
        }

        /// <summary>
        /// Builds the metric of a request that never got a connection: an invalid URL (no host) or an unresolved host.
        /// </summary>
        internal virtual SyntheticNodeWaterfallMetric HandleHostConnectionFailure(string url, string host, WinHttpHostData hostData, int startTimeOffsetMSec)
        {
            // A null host marks the URL as invalid; any non-null host is reported as not resolved.
            // The start offset is still set so the failed request keeps its place in the
            // waterfall.
            return new SyntheticNodeWaterfallMetric(url)
            {
                StartTimeMSec = startTimeOffsetMSec,
                ErrorCode = (ushort)(host == null ? WinHttpErrorCode.WinHttpInvalidUrl : WinHttpErrorCode.WinHttpNameNotResolved)
            };
        }

        /// <summary>
        /// Hands the next child URL of the page to a worker, or null when there is none (left).
        /// </summary>
        internal virtual ParsedUrlData GetNextAvailableUrl(EmulatedUrlWinHttpJob emulatedUrlWinHttpJob)
        {
            return null;
        }

        /// <summary>
        /// The default is a no-op; jobs that track per-URL progress override it.
        /// </summary>
        internal virtual void SignalCompletion(ParsedUrlData urlData, string url, string host, SyntheticNodeWaterfallMetric metric, WinHttpConnectionData connectionData)
        {
        }

        /// <summary>
        /// The default discards the metric.
        /// </summary>
        internal virtual void AddMetric(SyntheticNodeWaterfallMetric metric)
        {
        }

        /// <summary>
        /// A null delegate means the base job does not hand parsed URIs to anyone.
        /// </summary>
        internal virtual UrlUtility.HandleParsedUriDelegate GetParsedUriDelegate()
        {
            return null;
        }

        #endregion

        /// <summary>
        /// The client certificates of the test, or null when it has none or they cannot be read.
        /// </summary>
        internal static X509Certificate2Collection GetAuthenticationCertificatesFromTest(SyntheticNodeTest test, ILogger log)
        {
            try
            {
                // A null test, or one without certificate data, returns null without attempting
                // decryption. Only members of a non-null test run inside the try, so the catch can
                // read test.TestKey; read failures become a warning and a null result.
                return test != null && test.HasCertificateData ? test.DecryptCertificateData() : null;
            }
            catch (Exception ex)
            {
                log?.Warn(ex, "test_id=" + test.TestKey + " : the client certificate could not be read.");
                return null;
            }
        }

        /// <summary>
        /// Gives every step of the results the tracing id the test sends in its trace header.
        /// </summary>
        protected void AssignTracingIdToAllSteps(PrimaryBaseSyntheticNodeTestResultsData resultsData)
        {
            // Null results skip the provider lookup, and a missing singleton or provider yields
            // null through the ?. chain; either case ends the method unchanged.
            string tracingId = resultsData == null ? null : TemporaryManualContainerSingleton.Instance?.TraceHeaderProvider?.ExtractTraceIdFromHeader(_test);
            if (string.IsNullOrEmpty(tracingId))
                return;
            resultsData.TracingId = tracingId;
            // The walk starts at resultsData itself when it is an emulated result and follows
            // NextStep to the end; any other result type only gets the top-level TracingId.
            for (var step = resultsData as SyntheticNodeEmulatedTestResultsData; step != null; step = step.NextStep)
                step.TracingId = tracingId;
        }

        public static WinHttpAuthScheme GetAuthenticationScheme(AvailableAuthenticationMethodType authenticationMethodType)
        {
            // Any authentication type not matched below maps to the enum's default value.
            WinHttpAuthScheme authScheme = default(WinHttpAuthScheme);
            switch (authenticationMethodType)
            {
                case AvailableAuthenticationMethodType.Basic:
                    authScheme = WinHttpAuthScheme.Basic;
                    break;
                case AvailableAuthenticationMethodType.Digest:
                    authScheme = WinHttpAuthScheme.Digest;
                    break;
                case AvailableAuthenticationMethodType.NTLM:
                    authScheme = WinHttpAuthScheme.Ntlm;
                    break;
                case AvailableAuthenticationMethodType.Kerberos:
                    // Kerberos is carried over WinHttp's Negotiate scheme.
                    authScheme = WinHttpAuthScheme.Negotiate;
                    break;
                default: // i.e. for all other enum field values
                    authScheme = default(WinHttpAuthScheme);
                    break;
            }

            return authScheme;
        }

        internal static SyntheticNodeWaterfallMetric GetMetricFromWinHttp(WinHttp winHttp)
        {
            // This overload starts at offset 0 and neither collects cookies nor stores the
            // response body.
            SyntheticNodeWaterfallMetric metric = new SyntheticNodeWaterfallMetric(winHttp.Url);

            ConvertWinHttpToSyntheticNodeWaterfallMetric(winHttp, metric, 0, false, false);

            return metric;
        }

        internal static void ConvertWinHttpToSyntheticNodeWaterfallMetric(WinHttp winHttp,
            SyntheticNodeWaterfallMetric metric, int startTimeOffsetMSec, bool doCollectCookies,
            bool storeResponseContent)
        {
            int headerBytes = winHttp.ResponseHeadersLength;
            IList<string> listCookiesResponse = winHttp.ListCookies;
            IList<string> listCookiesRequest = winHttp.ListCookiesRequest;
            int countCookiesResponse = listCookiesResponse.Count;
            int countCookiesRequest = listCookiesRequest.Count;
            System.Net.IPAddress ipAddress;
            // A null or unparseable IP string leaves metric.Address as it was.
            if (winHttp.IpAddress != null && System.Net.IPAddress.TryParse(winHttp.IpAddress, out ipAddress))
            {
                metric.Address = ipAddress;
            }
            metric.ConnectionIndex = winHttp.ConnectionIndex;
            metric.ContentType = winHttp.ContentType;
            metric.ContentBytes = winHttp.ResponseDataLength;
            // Zero means there was no decompression: a 5000-byte body read as 5000 bytes stores 0,
            // while 2000 gzip bytes expanding to 8000 stores 8000.
            metric.ContentBytesDecompressed = (winHttp.ResponseDataDecompressedLength != winHttp.ResponseDataLength)
                ? winHttp.ResponseDataDecompressedLength : 0;
            metric.ErrorCode = (ushort)winHttp.ErrorCode;
            // Clamps to short.MaxValue, since HeaderBytes is a short: 40000 header bytes are
            // stored as 32767.
            metric.HeaderBytes = (0x7fff >= headerBytes) ? (short)headerBytes : (Int16)0x7fff;
            metric.MethodType = winHttp.HttpMethod;
            metric.IsChunked = winHttp.IsChunked;
            metric.IsDeflated = winHttp.IsDeflated;
            metric.IsGzipped = winHttp.IsGzipped;
            // Only versions 1, 2 and 3 set a flag; any other value leaves all three flags false.
            metric.IsHttpVersion1Point1 = 1 == winHttp.HttpVersion;
            metric.IsHttpVersion2 = 2 == winHttp.HttpVersion;
            metric.IsHttpVersion3 = 3 == winHttp.HttpVersion;
            metric.IsKeepAlive = winHttp.IsKeepAlive;
            metric.StartTimeMSec = startTimeOffsetMSec;
            metric.BlockedTimeMSec = SyntheticNodeWaterfallMetric.GetTimingMSec(winHttp.TimeBlocked);
            metric.ConnectTimeMSec = SyntheticNodeWaterfallMetric.GetTimingMSec(winHttp.TimeConnection);
            metric.DnsTimeMSec = SyntheticNodeWaterfallMetric.GetTimingMSec(winHttp.TimeDns);
            metric.ReceiveTimeMSec = SyntheticNodeWaterfallMetric.GetTimingMSec(winHttp.TimeReceive);
            metric.RedirectLevel = winHttp.RedirectLevel;
            metric.ReturnCode = winHttp.ReturnCode;
            metric.SendTimeMSec = SyntheticNodeWaterfallMetric.GetTimingMSec(winHttp.TimeSend);
            metric.SslTimeMSec = SyntheticNodeWaterfallMetric.GetTimingMSec(winHttp.TimeSsl);
            metric.WaitTimeMSec = SyntheticNodeWaterfallMetric.GetTimingMSec(winHttp.TimeWait);
            metric.HttpRequestHeaders = winHttp.RequestHeaders;
            metric.HttpResponseHeaders = winHttp.ResponseHeaders;
            metric.PostData = winHttp.PostData;
            // The body is kept only when the caller asks for it; otherwise the field is cleared to
            // null.
            metric.HttpResponseContentBinary = storeResponseContent ? winHttp.ResponseDataDecompressed : null;

            // Add the Cookies if 1+ Cookie(s) exist...
            { 
                // Both cookie lists are copied in order, with doCollectCookies passed through to
                // each add.
                if (0 < countCookiesResponse)
                {
                    for (int index = 0; index < countCookiesResponse; ++index)
                    {
                        metric.AddCookie(listCookiesResponse[index], doCollectCookies);
                    }
                }
                if (0 < countCookiesRequest)
                {
                    for (int index = 0; index < countCookiesRequest; ++index)
                    {
                        metric.AddCookieRequest(listCookiesRequest[index], doCollectCookies);
                    }
                }
            }

            /*
             * Add the Redirect informationt to the kid (if exists...)
             */
            {
                WinHttp winHttpRedirect = winHttp.RedirectWinHttp;
                if (null != winHttpRedirect)
                {
                    // The child starts where this request's phases end: with an offset of 100 and
                    // phases adding up to 250, the redirect starts at 350.
                    startTimeOffsetMSec += SyntheticNodeWaterfallMetric.GetTimingMSec(winHttp.TimeBlocked
                        + winHttp.TimeDns + winHttp.TimeConnection + winHttp.TimeSsl + winHttp.TimeSend
                        + winHttp.TimeWait + winHttp.TimeReceive);
                    int metricTimingDuration = metric.TotalTimeMSec;
                    // The start is also pushed to at least the metric's TotalTimeMSec, so the
                    // child never begins before its parent finishes.
                    if (startTimeOffsetMSec < metricTimingDuration) startTimeOffsetMSec = metricTimingDuration;
                    SyntheticNodeWaterfallMetric metricRedirect = new SyntheticNodeWaterfallMetric(winHttpRedirect.Url);
                    // Links both ways, so the chain can be walked from a parent or from a
                    // redirect.
                    metricRedirect.MetricParent = metric;
                    metric.MetricRedirect = metricRedirect;
                    // The recursion ends at the first WinHttp without a RedirectWinHttp, yielding
                    // one linked metric per hop.
                    ConvertWinHttpToSyntheticNodeWaterfallMetric(winHttpRedirect, metricRedirect,
                        startTimeOffsetMSec, doCollectCookies, storeResponseContent);
                }
            }
        }

        protected override void Initialize()
        {
            // The as-cast gives WinHttp a null logger when Log is not that Logger type. It is set
            // before base.Initialize runs so that WinHttp already has it during base
            // initialization.
            this._winHttp.Log = this.Log as MivoRia.Common.Core.Log.Logger;
            base.Initialize();
        }

        internal override void Close()
        {
            // Closes the connection, then resets the instance's state.
            this._winHttp.Close();
            this._winHttp.Clear();
        }

        /// <summary>
        /// The test's flags decide cookie collection and body storage.
        /// </summary>
        protected static SyntheticNodeWaterfallMetric GetMetricFromWinHttp(WinHttp winHttp,
            int startTimeOffsetMSec, SyntheticNodeTest test)
        {
            SyntheticNodeWaterfallMetric metric = new SyntheticNodeWaterfallMetric(winHttp.Url);

            ConvertWinHttpToSyntheticNodeWaterfallMetric(winHttp, metric, startTimeOffsetMSec, test);

            return metric;
        }

        protected static void ConvertWinHttpToSyntheticNodeWaterfallMetric(WinHttp winHttp,
            SyntheticNodeWaterfallMetric metric, int startTimeOffsetMSec, SyntheticNodeTest test)
        {
            // The response body is stored when the test is transactional or needs the content to
            // analyse either outcome; test must not be null, since it is read without a check.
            bool storeResponseContent = test.IsTransactionalTest ||
                test.NeedsResponseContentForAnalysisNonError ||
                test.NeedsResponseContentForAnalysisError;

            ConvertWinHttpToSyntheticNodeWaterfallMetric(winHttp, metric, startTimeOffsetMSec,
                test.DoCollectCookies, storeResponseContent);
        }
    }
}
namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Text.RegularExpressions;
    using MivoRia.Agent.Domain.ValueTypes.Tests;
    using MivoRia.Agent.Monitor.Sdk.Interfaces;
    using MivoRia.Common.Core.Configuration;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.CaptureServer.Library;

    /// <summary>
    /// Static holder for the gateway URL setting and the proxy override applied to WinHttp.
    /// </summary>
    public static class CommonConfiguration
    {
        private const string BypassListSeparator = ",";
        private const string ClassName = @"CommonConfiguration";
        private const string ProxyHostsDelimiter = ";";

        /// <summary>
        /// Set only by InitGatewayServerOverrides; until that runs, the logging in
        /// SetOverrideProxySettings is skipped through the ?. calls.
        /// </summary>
        private static ILogger _logger;

        #region Common Config Parameterization

        /// <summary>
        /// Root parameter (folder/section name) for this module's parameters
        /// </summary>
        private const string ParamRootName = @"Common";

        /// <summary>
        /// Assigned by the parameter's OnSetValue handler; null until a value is set.
        /// </summary>
        public static Uri GatewayServerBaseUrl { get; private set; }

        public static bool GatewayServerBaseUrlSupplied
        {
            get => null != GatewayServerBaseUrl;
        }

        public static void AddParameters(ConfigParameterContainer parameters)
        {
            ConfigParameter parameter = new ConfigParameter(ParameterGatewayServerBaseUrl,
                ParameterGatewayServerBaseUrlDescription, ParameterGatewayServerBaseUrlDefault,
                ConfigParameter.InputTypes.AllowEmpty | ConfigParameter.InputTypes.AllowDefaultWithName
                | ConfigParameter.InputTypes.AllowEnvironmentVariableWithName
                | ConfigParameter.InputTypes.AllowCommandLineNameValue);
            // Every value set is validated, and an empty or non-absolute value throws
            // ArgumentException out of this handler instead of being stored.
            parameter.OnSetValue += (sender_, e_) => GatewayServerBaseUrl =
                ValidateGatewayServerBaseUrl(((ConfigParameter)sender_).ValueString, ((ConfigParameter)sender_).Name);
            parameters.Add(parameter);
        }

        #endregion // Common Config Parameterization

        public static void SetOverrideProxySettings(IProxySettings proxySettings)
        {
            // Without settings nothing changes, and WinHttp keeps its current proxy behaviour.
            if (null == proxySettings) return;

            /*
             * Determine proxy-server host(s), username, and password
             */
            string proxyServerHosts = GetProxyServerHosts(proxySettings);
            TestUserName username = proxySettings.Username;
            string password = null;
            string proxyUsername = null;
            // A user name is built, and a password read, only when the user name is valid; a
            // password on its own is ignored. With domain "CORP" and user "svc" the name becomes
            // "CORP\svc".
            if (username != TestUserName.Invalid)
            {
                string proxyDomain = proxySettings.Domain;
                proxyUsername = String.IsNullOrWhiteSpace(proxyDomain)
                    ? username.ToString() : proxyDomain + @"\" + username;

                password = proxySettings.Password != TestPassword.Invalid
                    ? proxySettings.Password.ToString() : null;
            }

            // bypass hosts as comma separated list
            string proxyBypassList = proxySettings.BypassList != null
                ? string.Join(CommonConfiguration.BypassListSeparator,
                proxySettings.BypassList) : null;

            // An absent PAC URL gives null here. A bypass list of "a" and "b" is joined above as
            // "a,b". After the override, WinHttp.IsBypassedFunctor returns false for every URL.
            string pacUrl = proxySettings.PacUrl?.AbsoluteUri;

            // user info (user and optional password) of the proxy urls is kept out of the log
            string proxyServerHostsForLog = Regex.Replace(proxyServerHosts, "=[^=;]*@", "=");

            // The logged proxy string drops everything from "=" up to "@", so
            // "http=user@proxy:8080" is logged as "http=proxy:8080".
            _logger?.Allow(LoggerLevel.Debug)?.Info("Setting Proxy details: " +
                $"proxy={proxyServerHostsForLog}, user={proxyUsername}, bypass={proxyBypassList}, pacUrl={pacUrl}");

            // Note that we still supply the username and password even if they're empty
            WinHttp.SetOverrideProxySettings(_logger, proxyServerHosts, password: password,
                username: proxyUsername, bypassList: proxyBypassList, pacUrl: pacUrl);

            // disable bypass
            WinHttp.IsBypassedFunctor = (url) => false;
        }

        #region Core server override overloads

        /// <summary>
        /// Initializes the Gateway Server override(s) if GatewayServerBaseUrlSupplied is true; this is implemented
        /// by calling the CaptureServerUtility.UpdateCaptureServerUrlOverride(url, false, false) on the
        /// GatewayServerBaseUrl Uri
        /// </summary>
        /// <param name="log">
        /// Logger object on which any diagnostic and error output is to be written, if not null.
        /// </param>
        public static void InitGatewayServerOverrides(ILogger log)
        {
            // The logger is stored even when no gateway URL was supplied, so later proxy logging
            // still works.
            _logger = log;
            if (GatewayServerBaseUrlSupplied)
            {
                Uri gatewayUrl = GatewayServerBaseUrl;
                _logger?.Info($"{ClassName}.{nameof(InitGatewayServerOverrides)} - gateway override URL specified, " +
                    $"all Core servers will be overridden to the gateway, gateway url='{gatewayUrl}'");
                // The override is applied without saving it to the configuration.
                CaptureServerUtility.UpdateCaptureServerUrlOverride(gatewayUrl.AbsoluteUri,
                    saveConfiguration: false);
                _logger?.Info($"{ClassName}.{nameof(InitGatewayServerOverrides)} - capture server URL overridden to " +
                    $"'{CaptureServerUtility.UploadUrl}'");
            }
        }

        #endregion // Core server override overloads

        #region Private methods

        /// <summary>
        /// Builds WinHttp's per-scheme proxy string, for example
        /// "http=proxy:8080;https=proxy:8443"; with neither proxy set the result is empty.
        /// </summary>
        private static string GetProxyServerHosts(IProxySettings proxySettings)
        {
            StringBuilder proxyServerHosts = new StringBuilder();
            string httpsUrlWithoutHttpScheme;

            if (proxySettings.FixedProxyHttp != null)
                proxyServerHosts.Append(
                    $"{Uri.UriSchemeHttp}={GetUrlWithoutScheme(proxySettings.FixedProxyHttp)}");

            if (proxySettings.FixedProxyHttps != null)
            {
                // The delimiter is added only when an http entry already exists, so an https-only
                // setup has no leading ";".
                if (0 < proxyServerHosts.Length) proxyServerHosts.Append(ProxyHostsDelimiter);

                httpsUrlWithoutHttpScheme = GetUrlWithoutScheme(proxySettings.FixedProxyHttps);
                proxyServerHosts.Append($"{Uri.UriSchemeHttps}={httpsUrlWithoutHttpScheme}");
            }

            return proxyServerHosts.ToString();
        }

        private static string GetUrlWithoutScheme(Uri url)
        {
            // Build url without the HTTP scheme (the port is optional) preceded by the username info (i.e.
            // user and optional password), if any.
            return url.GetComponents(UriComponents.UserInfo | UriComponents.Host | UriComponents.Port |
                UriComponents.Path | UriComponents.Query | UriComponents.Fragment, UriFormat.UriEscaped);
        }

        /// <summary>
        /// Utility method for checking if a string properly "parses" as an absolute URI; throws appropriate
        /// exceptions if not
        /// </summary>
        /// <param name="baseUrlString">
        ///     The URL (expected to be an absolute URL) to validate as parseable
        /// </param>
        /// <param name="paramName">The parameter name (for exceptions)</param>
        /// <returns>The parsed absolute <see cref="Uri" /></returns>
        /// <exception cref="ArgumentException">Thrown if the string is empty</exception>
        /// <exception cref="ArgumentException">
        /// Thrown if the string does not parse as an absolute URI
        /// </exception>
        private static Uri ValidateGatewayServerBaseUrl(string baseUrlString, string paramName)
        {
            // Null is rejected just like an empty string.
            if (String.IsNullOrEmpty(baseUrlString))
                throw new ArgumentException($"parameter {paramName} cannot be an empty string", nameof(baseUrlString));
            Uri baseUrl = null;
            // Relative input such as "gateway/api" fails TryCreate and throws.
            if (!Uri.TryCreate(baseUrlString, UriKind.Absolute, out baseUrl))
                throw new ArgumentException($"parameter {paramName} is not a valid URL", nameof(baseUrlString));
            return baseUrl;
        }

        #endregion Private methods

        #region Common Config Parameterization

        /// <summary>
        /// The name under which the gateway URL is registered by AddParameters.
        /// </summary>
        private const string ParameterGatewayServerBaseUrl = "CommonGatewayServerBaseUrl";

        private const string ParameterGatewayServerBaseUrlDescription = "If specified, this is the base URL (i.e. " +
            "without path or query string) to the Mivoria Agent 2.0 Communications Engine acting as a Gateway " +
            "Server for all internal communications traffic to Mivoria's Core servers. All Core server URLs " +
            "will be rewritten using this Gateway Server base URL. Note that overriding of the Core servers via " +
            "the dynamic config data will be disabled when this setting is enabled. Also note that this config " +
            "setting can be also supplied as an environment variable or registry value to enable persistent between " +
            "Agent software updates.";

        /// <summary>
        /// A null default leaves GatewayServerBaseUrl unset unless a value is supplied.
        /// </summary>
        private const string ParameterGatewayServerBaseUrlDefault = null;

        private static readonly Uri ParameterGatewayServerBaseUrlDefaultUrl = null;

        #endregion // Common Config Parameterization
    }
}
