using System.Collections.Generic;
using System.Net;
using System.Net.Http;

using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Http;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Common.Shared.SafeRegex;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    /// <summary>
    /// Provides access to test session policy. 
    /// However implementations should be stateful, because of advanced login that causes adding header options on-the-fly.
    /// Attension: Always returns non-null values.
    /// </summary>
    interface ISnoMonitorTestSessionPolicy : ISessionPolicy
    {
        /// <summary>
        /// Values are read-only here; they change only through the header and option methods
        /// further down.
        /// </summary>
        AuthenticationSchemes AuthenticationSchemes { get; }

        /// <summary>
        /// Gets client certificates contents.
        /// </summary>
        IReadOnlyList<byte> ClientCertificates { get; }

        TestPassword CertificatesPassphrase { get; }
        DnsAddressSelectionStrategy DnsAddressSelectionStrategy { get; }
        /// <summary>
        /// Per-step and per-test byte counters, checked against MaxBytesPerUrl and MaxBytesPerTest
        /// by the Verify methods.
        /// </summary>
        long DownloadedBytesPerStep { get; }
        long DownloadedBytesPerTest { get; }

        /// <summary>
        /// gets header size downloaded in the step
        /// </summary>
        int DownloadedHeaderSizePerStep { get; }

        bool IgnoreRedirections { get; }
        bool Ignore4xx5xxErrors { get; }
        bool IgnoreSslErrors { get; }
        bool UseIpv6 { get; }
        /// <summary>
        /// A child request comes from a parent step; ITestOptionCollection can clear this flag once
        /// it has been read.
        /// </summary>
        bool IsChildRequest { get; }
        TestPassword Password { get; }
        TestPassword ProxyPassword { get; }
        /// <summary>
        /// Gets the fixed HTTP proxy attribute value.
        /// </summary>
        System.Uri FixedProxyHttp { get; }
        System.Uri FixedProxyHttps { get; }
        System.Uri PacUrl { get; }
        bool UseStrictTransportSecurity { get; }
        int MaxRedirectionsAllowed { get; }
        /// <summary>
        /// The header size limit is kept apart from the body limits and is checked by
        /// VerifyDownloadedHeaderBytesLimit.
        /// </summary>
        int MaxResponseHeaderLengthAllowed { get; }
        int MaxBytesPerUrl { get; }
        int MaxBytesPerTest { get; }
        int MaxLogDumpLength { get; }
        int MaxLogLength { get; }
        Seconds MaxStepTime { get; }
        Milliseconds ConnectTimeout { get; }
        /// <summary>
        /// Time limit for matching bypass list patterns, so a costly pattern cannot stall a step.
        /// </summary>
        Milliseconds BypassRegexTimeout { get; }
        string UserAgent { get; }
        string Domain { get; }
        HttpMethod HttpMethod { get; }
        HttpProtocolVersion HttpVersion { get; }
        
        /// <summary>
        /// Gets the request body's content.
        /// </summary>
        byte[] SendData { get; }

        /// <summary>
        /// Gets the cookie file location.
        /// </summary>
        string CookieFilePath { get; }

        bool IsKerberosEnabled { get; }
        string KerberosTempPath { get; }

        TestUserName UserName { get; }
        TestUserName ProxyUserName { get; }

        IReadOnlyList<string> BypassList { get; }

        /// <summary>
        /// Values to hide when request and response data are written to logs.
        /// </summary>
        IReadOnlyList<string> SecretsList { get; }

        /// <summary>
        /// Gets the current test's ID.
        /// </summary>
        TestId TestId { get; }

        /// <summary>
        /// Gets the unique Id.
        /// </summary>
        string UniqueId { get; }

        /// <summary>
        /// Adds the host header.
        /// </summary>
        /// <param name="value">The value.</param>
        bool AddHostHeader(string value);

        /// <summary>
        /// Clears the specified options.
        /// </summary>
        void ClearPreviousStepData();
        /// <summary>
        /// Step data is cleared per step and transaction data per transaction; step level settings
        /// do not outlive their step.
        /// </summary>
        void ClearStepLevelData();

        void ClearTransactionLevelData();

        /// <summary>
        /// Removes the specified header from the header options of this policy.
        /// </summary>
        bool RemoveHostHeader();

        /// <summary>
        /// Sets the URL header.
        /// </summary>
        void SetHeader(string optionName, string optionValue, Regex regEx);

        /// <summary>
        /// Sets the header all.
        /// </summary>
        void SetHeaderAll(string optionName, string optionValue, Regex regEx);

        /// <summary>
        /// Sets the option all.
        /// </summary>
        void SetOptionAll(string optionName, string optionValue, Regex regEx);

        void SetOption(string optionName, object optionValue, Regex regEx = null);

        /// <summary>
        /// Gets the value of the specified header.
        /// </summary>
        /// <param name="headerName">The header name.</param>
        /// <returns>The value.</returns>
        string GetHeaderValue(string headerName, HostLevel hostLevel = HostLevel.Target, string hostNameOrAddress = null);

        /// <summary>
        /// Gets the cookie values.
        /// </summary>
        /// <param name="hostNameOrAddress">The host name or ip address to get cookies from. Default is current target host.</param>
        string GetCookie(string hostNameOrAddress = null);

        /// <summary>
        /// Gets the headers.
        /// </summary>
        HttpHeader[] GetAllHttpHeaders(HostLevel hostLevel = HostLevel.Target);

        /// <summary>
        /// Same as GetAllHttpHeaders but leaves out Cookie, which GetCookie supplies on its own.
        /// </summary>
        HttpHeader[] GetAllHttpHeadersExceptCookie(HostLevel hostLevel = HostLevel.Target);

        /// <summary>
        /// Gets all the headers.
        /// </summary>
        HttpHeader[] GetAllHeaders(HostLevel hostLevel = HostLevel.Target);

        /// <summary>
        /// Merges the step level data gathered so far into the session settings before the next
        /// request.
        /// </summary>
        void ConsolidateStepLevelData();

        /// <summary>
        /// Verifies that the selected number of downloaded bytes not exceeds the limits.
        /// </summary>
        void VerifyDownloadedContentBytesLimit(int responseContentLength);

        void VerifyDownloadedHeaderBytesLimit(int headerLength);
    }
}
