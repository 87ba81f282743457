/*
 * Builds a read-only set of test limits and flags for one session from the capability dictionary
 * of an ITestMonitorCapabilities. Each property starts from a constant default or its type's
 * default. The constructor then looks up one key per property and assigns the value only when it
 * is present and already of the expected type; nothing is converted from strings or other numeric
 * types. Each key sets its own property, so the order of the lookups does not matter. No range
 * checks are applied, so a value such as a negative limit is kept as given. After construction
 * only MaxStepTime can still be changed.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using DnsAddressSelectionStrategy = MivoRia.Agent.Monitor.Sdk.DataTypes.DnsAddressSelectionStrategy;
using MivoRia.Agent.Monitor.Sdk.Support;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor
{
    /// <summary>
    /// Reads test settings from the capability dictionary. A key that is missing or holds the wrong
    /// type leaves the default.
    /// </summary>
    internal class MonitorTestSessionPolicy
    {
        /// <summary>
        /// Seconds and HttpMethod are not constant types, so these two defaults are static readonly
        /// fields instead of const.
        /// </summary>
        private static readonly Seconds DefaultMaxStepTime = new Seconds(30);

        private static readonly HttpMethod DefaultHttpMethod = HttpMethod.Get;

        private const DnsAddressSelectionStrategy DefaultDnsAddressSelectionStrategy = DnsAddressSelectionStrategy.Default;

        private const EncryptionPolicy DefaultEncryptionPolicySetting = EncryptionPolicy.RequireEncryption;

        /// <summary>
        /// Certificate revocation checking is on unless the
        /// common.test.network-check-cert-revocation capability holds false.
        /// </summary>
        private const bool DefaultSecureCheckCertificateRevocationSetting = true;

        private const bool DefaultIgnoreSslErrorsSetting = false;

        /// <summary>
        /// TLS 1.1 and 1.2 are allowed unless a capability overrides them.
        /// </summary>
        private const SslProtocols DefaultSecureProtocolsSetting = SslProtocols.Tls11 | SslProtocols.Tls12;

        private const AuthenticationMethodType DefaultAuthenticationType = AuthenticationMethodType.None;

        /// <summary>
        /// DoGet fails with too-many-redirects when this many passes all end in a redirect.
        /// </summary>
        private const int DefaultMaxRedirections = 50;

        /// <summary>
        /// 128 KiB, that is 131072 bytes, summed over all responses in one step.
        /// </summary>
        private const int DefaultMaxResponseHeaderLength = 128 * 1024;

        /// <summary>
        /// Decimal megabytes: 15,000,000 bytes, headers included, per step.
        /// </summary>
        private const int DefaultMaxBytesPerUrlLimit = 15 * 1000 * 1000;

        /// <summary>
        /// The same 15,000,000 limit is applied to the running total for the whole test.
        /// </summary>
        private const int DefaultMaxDownloadedBytes = 15 * 1000 * 1000;

        /// <summary>
        /// Starting value of MaxLogDumpLength; the key that overrides it is spelled
        /// max-log-dump-Length, with a capital L.
        /// </summary>
        private const int DefaultMaxLogDumpLength = 5000;

        /// <summary>
        /// Starting value of UserAgent; any string from common.test.web.user-agent replaces it,
        /// including an empty one.
        /// </summary>
        private const string DefaultUserAgent = "Mozilla/4.0 (compatible; Mivoria)";

        #region Properties
        /// <summary>
        /// Null unless common.test.auth-certificates holds an X509Certificate2Collection; the
        /// collection object from the dictionary is stored as is.
        /// </summary>
        public X509Certificate2Collection ClientCertificates { get; private set; }

        /// <summary>
        /// No initializer, so unless set from capabilities this is the enum's zero value, not the
        /// RequireEncryption constant above.
        /// </summary>
        public EncryptionPolicy DefaultEncryptionPolicy { get; private set; }

        public bool DefaultSecureCheckCertificateRevocation { get; private set; } = DefaultSecureCheckCertificateRevocationSetting;

        public SslProtocols DefaultSecureProtocols { get; private set; } = DefaultSecureProtocolsSetting;

        /// <summary>
        /// Starts false, the bool default, which equals DefaultIgnoreSslErrorsSetting; only a bool
        /// under common.test.flag.ignore-ssl-errors changes it.
        /// </summary>
        public bool IgnoreSslErrors { get; private set; }

        /// <summary>
        /// Left at the enum's zero value unless the capability is given, because the default
        /// constant above is never assigned.
        /// </summary>
        public DnsAddressSelectionStrategy DnsAddressSelectionStrategy { get; private set; }

        /// <summary>
        /// The redirect and byte limits below start at the constants above and are replaced by any
        /// int found, including zero or negative values.
        /// </summary>
        public int MaxRedirectionsAllowed { get; private set; } = DefaultMaxRedirections;

        public int MaxResponseHeaderLengthAllowed { get; private set; } = DefaultMaxResponseHeaderLength;

        public int MaxBytesPerUrl { get; private set; } = DefaultMaxBytesPerUrlLimit;

        public int MaxDownloadedBytes { get; private set; } = DefaultMaxDownloadedBytes;
        public int MaxLogDumpLength { get; private set; } = DefaultMaxLogDumpLength;

        /// <summary>
        /// The only public setter, so a caller can change the step timeout after construction.
        /// </summary>
        public Seconds MaxStepTime { get; set; } = DefaultMaxStepTime;

        /// <summary>
        /// UserName and Password keep their types' defaults unless typed TestUserName and
        /// TestPassword values are supplied.
        /// </summary>
        public TestUserName UserName { get; private set; }

        public TestPassword Password { get; private set; }

        /// <summary>
        /// Set from common.test.flag.allow-test-size-override, a key whose name differs from this
        /// property's.
        /// </summary>
        public bool IgnoreFileSizeLimits { get; private set; }

        public bool UseStrictTransportSecurity { get; private set; }

        public string UserAgent { get; private set; } = DefaultUserAgent;

        /// <summary>
        /// This flag and Ignore4xx5xxErrors use keys under test.web.flags, without the common.
        /// prefix that the other keys have.
        /// </summary>
        public bool IgnoreRedirections { get; private set; }

        public bool Ignore4xx5xxErrors { get; private set; }

        public HttpMethod HttpMethod { get; private set; } = DefaultHttpMethod;

        /// <summary>
        /// Not assigned in this class, so it is false for every policy this constructor builds.
        /// </summary>
        public bool IsChild { get; private set; }

        /// <summary>
        /// Null unless common.test.send-data-bytes holds a byte array; the same array object is
        /// kept.
        /// </summary>
        public byte[] SendData { get; private set; }
        #endregion

        public MonitorTestSessionPolicy(ITestMonitorCapabilities desiredCapabilities)
        {
            // The dictionary is read once; a key absent from it leaves the matching property
            // untouched.
            IReadOnlyDictionary<string, object> capabilities = desiredCapabilities.Capabilities;

            object obj;
            // A null value fails the type test as well, so a key mapped to null also keeps the
            // default.
            if (capabilities.TryGetValue("common.test.auth-certificates", out obj) && (obj is X509Certificate2Collection))
            {
                ClientCertificates = (X509Certificate2Collection)obj;
            }

            if (capabilities.TryGetValue("common.test.dns-addr-select-strategy", out obj) && obj is DnsAddressSelectionStrategy)
            {
                DnsAddressSelectionStrategy = (DnsAddressSelectionStrategy)obj;
            }

            // The value must already be a Seconds; a plain number such as 30 under this key does
            // not pass the type test and is ignored.
            if (capabilities.TryGetValue("common.test.max-step-time", out obj) && obj is Seconds)
            {
                MaxStepTime = (Seconds)obj;
            }

            if (capabilities.TryGetValue("common.test.network-check-cert-revocation", out obj) && obj is bool)
            {
                DefaultSecureCheckCertificateRevocation = (bool)obj;
            }

            if (capabilities.TryGetValue("common.test.network-encryption-policy", out obj) && obj is EncryptionPolicy)
            {
                DefaultEncryptionPolicy = (EncryptionPolicy)obj;
            }

            if (capabilities.TryGetValue("common.test.network-secure-protocols", out obj) && obj is SslProtocols)
            {
                DefaultSecureProtocols = (SslProtocols)obj;
            }

            if (capabilities.TryGetValue("common.test.auth-username", out obj) && obj is TestUserName)
            {
                UserName = (TestUserName)obj;
            }

            if (capabilities.TryGetValue("common.test.auth-password", out obj) && obj is TestPassword)
            {
                Password = (TestPassword)obj;
            }

            if (capabilities.TryGetValue("common.test.flag.ignore-ssl-errors", out obj) && obj is bool)
            {
                IgnoreSslErrors = (bool)obj;
            }

            if (capabilities.TryGetValue("common.test.flag.allow-test-size-override", out obj) && obj is bool)
            {
                IgnoreFileSizeLimits = (bool)obj;
            }

            if (capabilities.TryGetValue("common.test.web.enforce-hsts", out obj) && obj is bool)
            {
                UseStrictTransportSecurity = (bool)obj;
            }

            if (capabilities.TryGetValue("test.web.flags.ignore-redirections", out obj) && obj is bool)
            {
                IgnoreRedirections = (bool)obj;
            }

            if (capabilities.TryGetValue("test.web.flags.ignore-response-code-failures", out obj) && obj is bool)
            {
                Ignore4xx5xxErrors = (bool)obj;
            }

            // Only a boxed int passes; the same number boxed as a long, or a string such as "10",
            // is ignored, and the limit stays at 50.
            if (capabilities.TryGetValue("common.test.web.max-redirections-allowed", out obj) && obj is int)
            {
                MaxRedirectionsAllowed = (int)obj;
            }

            if (capabilities.TryGetValue("common.test.web.max-response-header-length", out obj) && obj is int)
            {
                MaxResponseHeaderLengthAllowed = (int)obj;
            }

            if (capabilities.TryGetValue("common.test.max-bytes-request", out obj) && obj is int)
            {
                MaxBytesPerUrl = (int)obj;
            }

            // This limit comes as a Bytes value and is cast to int, while the per-request limit is
            // a plain int.
            if (capabilities.TryGetValue("common.test.max-downloads-bytes", out obj) && obj is Bytes)
            {
                // Relies on an explicit conversion from Bytes to int defined by the Bytes type.
                MaxDownloadedBytes = (int)(Bytes)obj;
            }

            if (capabilities.TryGetValue("common.test.web.user-agent", out obj) && obj is string)
            {
                UserAgent = (string)obj;
            }

            // HttpMethod is matched by type, so a method name given as a string such as "POST"
            // leaves the GET default.
            if (capabilities.TryGetValue("common.test.web.http-request-method", out obj) && obj is HttpMethod)
            {
                HttpMethod = (HttpMethod)obj;
            }

            if (capabilities.TryGetValue("common.test.send-data-bytes", out obj) && obj is byte[])
            {
                SendData = (byte[])obj;
            }

            if (capabilities.TryGetValue("common.test.max-log-dump-Length", out obj) && obj is int)
            {
                MaxLogDumpLength = (int)obj;
            }
        }
    }
}
