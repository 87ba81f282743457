/*
 * Resolves each test setting by looking first in the step-scoped options, then in the
 * transaction-scoped options, and finally falling back to the session policy. The two lists are
 * cleared separately, so a step value overrides a transaction value only until the step data is
 * cleared. Host-aware getters pass a host level and host name: root-URL lookups match only options
 * without a pattern, and redirection lookups match only options whose pattern matches the host.
 * The overloads that take a bool only map true to the root-URL level and false to the redirection
 * level.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor
{
    internal class TestOptionCollection
    {
        /// <summary>
        /// Options for the current step only. The lookups search this list before
        /// TransactionTestOptions, so a step value takes precedence.
        /// </summary>
        public List<TestOption> StepTestOptions { get; set; } = new List<TestOption>();
        /// <summary>
        /// Options that last for the whole transaction. They are consulted only when no step option
        /// with the same name and a fitting scope exists.
        /// </summary>
        public List<TestOption> TransactionTestOptions { get; set; } = new List<TestOption>();

        /// <summary>
        /// Supplies the fallback value whenever neither list holds the option.
        /// </summary>
        private MonitorTestSessionPolicy _policy;

        public TestOptionCollection(MonitorTestSessionPolicy policy)
        {
            _policy = policy;
        }

        /// <summary>
        /// Uses Convert.ToBoolean, so a stored value must read "true" or "false" in any case, or a
        /// FormatException is thrown. List.Find returns the first match, so a duplicate added later
        /// in the same list is never seen.
        /// </summary>
        private bool GetBooleanValue(string optionName, HostLevel hostLevel, string hostNameOrAddress,
            bool defaultValue)
        {
            var result = StepTestOptions.GetOptionValue(optionName, hostLevel, hostNameOrAddress);

            if (result != null)
            {
                return Convert.ToBoolean(result);
            }

            result = TransactionTestOptions.GetOptionValue(optionName, hostLevel, hostNameOrAddress);

            if (result != null)
            {
                return Convert.ToBoolean(result);
            }

            return defaultValue;
        }

        /// <summary>
        /// Matches by name only, so an option that carries a host pattern counts here as well. A
        /// non-numeric value makes Convert.ToInt32 throw.
        /// </summary>
        private int GetIntegerValue(string optionName, int defaultValue)
        {
            var result = StepTestOptions.GetOptionValue(optionName);

            if (result != null)
            {
                return Convert.ToInt32(result);
            }

            result = TransactionTestOptions.GetOptionValue(optionName);

            if (result != null)
            {
                return Convert.ToInt32(result);
            }

            return defaultValue;
        }

        /// <summary>
        /// Follows the same step, then transaction, then default order as GetBooleanValue, but only
        /// options whose scope fits the host level can match.
        /// </summary>
        private int GetIntegerValue(string optionName, HostLevel hostLevel, string hostNameOrAddress, int defaultValue)
        {
            var result = StepTestOptions.GetOptionValue(optionName, hostLevel, hostNameOrAddress);

            if (result != null)
            {
                return Convert.ToInt32(result);
            }

            result = TransactionTestOptions.GetOptionValue(optionName, hostLevel, hostNameOrAddress);

            if (result != null)
            {
                return Convert.ToInt32(result);
            }

            return defaultValue;
        }

        /// <summary>
        /// Drops only the step-scoped options; transaction options and the policy fallback stay in
        /// effect.
        /// </summary>
        public void ClearStepLevelData()
        {
            StepTestOptions.Clear();
        }

        public void ClearTransactionLevelData()
        {
            TransactionTestOptions.Clear();
        }


        /// <summary>
        /// For example, on a redirect to a host that matches an option's pattern, passing false
        /// selects RedirectionUrlHost and picks up that option's value.
        /// </summary>
        public bool GetIgnore4xx5xxErrorsFlag(bool isRootUrl, string hostNameOrAddress)
        {
            return GetIgnore4xx5xxErrorsFlag(isRootUrl ? HostLevel.RootUrlHost : HostLevel.RedirectionUrlHost, hostNameOrAddress);
        }

        public bool GetIgnore4xx5xxErrorsFlag(HostLevel hostLevel, string hostNameOrAddress)
        {
            return GetBooleanValue("test.web.flags.ignore-response-code-failures", hostLevel, hostNameOrAddress,
                _policy.Ignore4xx5xxErrors);
        }

        public bool GetCheckCertificateRevocationFlag(HostLevel hostLevel, string hostNameOrAddress)
        {
            return GetBooleanValue("common.test.network-check-cert-revocation", hostLevel, hostNameOrAddress,
                _policy.DefaultSecureCheckCertificateRevocation);
        }

        /// <summary>
        /// Options cannot override this; the value comes straight from the policy.
        /// </summary>
        public X509Certificate2Collection GetClientCertificates()
        {
            return _policy.ClientCertificates;
        }

        public bool GetHstsFlag(HostLevel hostLevel, string hostNameOrAddress)
        {
            return GetBooleanValue("common.test.web.enforce-hsts", hostLevel, hostNameOrAddress,
                _policy.UseStrictTransportSecurity);
        }

        public string GetHttpMethod(HostLevel hostLevel, string hostNameOrAddress)
        {
            // Option values are returned exactly as stored. Only the policy fallback is
            // upper-cased, so a method rendered as "Post" becomes "POST".
            return StepTestOptions.GetOptionValue("common.test.web.http-request-method", hostLevel, hostNameOrAddress) ??
                   TransactionTestOptions.GetOptionValue("common.test.web.http-request-method", hostLevel,
                       hostNameOrAddress) ?? _policy.HttpMethod.ToString().ToUpper();
        }

        public bool GetIgnoreFileSizeLimitsFlag(HostLevel hostLevel, string hostNameOrAddress)
        {
            return GetBooleanValue("common.test.flag.allow-test-size-override", hostLevel, hostNameOrAddress,
                _policy.IgnoreFileSizeLimits);
        }

        public bool GetIgnoreRedirectionFlag(HostLevel hostLevel, string hostNameOrAddress)
        {
            return GetBooleanValue("test.web.flags.ignore-redirections", hostLevel, hostNameOrAddress,
                _policy.IgnoreRedirections);
        }

        public bool GetIgnoreRedirectionFlag(bool isRootUrl, string hostNameOrAddress)
        {
            return GetIgnoreRedirectionFlag(isRootUrl ? HostLevel.RootUrlHost : HostLevel.RedirectionUrlHost,
                hostNameOrAddress);
        }

        public bool GetIgnoreSslErrorsFlag(HostLevel hostLevel, string hostNameOrAddress)
        {
            return GetBooleanValue("common.test.flag.ignore-ssl-errors",
                hostLevel, hostNameOrAddress, _policy.IgnoreSslErrors);
        }

        public bool GetIsChildFlag(HostLevel hostLevel, string hostNameOrAddress)
        {
            return GetBooleanValue("common.test.flag.get-child",
                hostLevel, hostNameOrAddress, _policy.IsChild);
        }

        public int GetMaxBytesPerTest(bool isRootUrl, string hostNameOrAddress)
        {
            return GetMaxBytesPerTest(isRootUrl ? HostLevel.RootUrlHost : HostLevel.RedirectionUrlHost, hostNameOrAddress);
        }

        public int GetMaxBytesPerTest(HostLevel hostLevel, string hostNameOrAddress)
        {
            // When the size-limit override flag resolves to true for this host, the default
            // becomes int.MaxValue. An explicit common.test.max-downloads-bytes option still wins
            // over either default.
            var defaultLimit = GetIgnoreFileSizeLimitsFlag(hostLevel, hostNameOrAddress)
                ? int.MaxValue
                : _policy.MaxDownloadedBytes;

            return GetIntegerValue("common.test.max-downloads-bytes", hostLevel, hostNameOrAddress, defaultLimit);
        }

        public int GetMaxBytesPerUrl(bool isRootUrl, string hostNameOrAddress)
        {
            return GetMaxBytesPerUrl(isRootUrl ? HostLevel.RootUrlHost : HostLevel.RedirectionUrlHost, hostNameOrAddress);
        }

        public int GetMaxBytesPerUrl(HostLevel hostLevel, string hostNameOrAddress)
        {
            // Applies the same override-flag default as GetMaxBytesPerTest, here to the
            // per-request byte limit.
            var defaultLimit = GetIgnoreFileSizeLimitsFlag(hostLevel, hostNameOrAddress)
                ? int.MaxValue
                : _policy.MaxBytesPerUrl;

            return GetIntegerValue("common.test.max-bytes-request", hostLevel, hostNameOrAddress, defaultLimit);
        }

        public int GetMaxLogDumpLength()
        {
            // The lookup ignores host scope, and names compare case-insensitively, so the
            // mixed-case option name matches any casing a caller used.
            return GetIntegerValue("common.test.max-log-dump-Length", _policy.MaxLogDumpLength);
        }

        public int GetMaxRedirectionsAllowed()
        {
            return GetIntegerValue("common.test.web.max-redirections-allowed", _policy.MaxRedirectionsAllowed);
        }

        public int GetMaxResponseHeaderLengthAllowed(bool isRootUrl, string hostNameOrAddress)
        {
            return GetMaxResponseHeaderLengthAllowed(isRootUrl ? HostLevel.RootUrlHost : HostLevel.RedirectionUrlHost, hostNameOrAddress);
        }

        public int GetMaxResponseHeaderLengthAllowed(HostLevel hostLevel, string hostNameOrAddress)
        {
            return GetIntegerValue("common.test.web.max-response-header-length", hostLevel, hostNameOrAddress,
                _policy.MaxResponseHeaderLengthAllowed);
        }

        public string GetPassword(HostLevel hostLevel, string hostNameOrAddress)
        {
            return StepTestOptions.GetOptionValue("common.test.auth-password", hostLevel, hostNameOrAddress) ??
                   TransactionTestOptions.GetOptionValue("common.test.auth-password", hostLevel,
                       hostNameOrAddress) ?? _policy.Password.ToString();
        }

        /// <summary>
        /// Option values hold Base64 text that is decoded to bytes; malformed text makes
        /// Convert.FromBase64String throw a FormatException. Only when neither list holds the
        /// option is the policy's SendData used.
        /// </summary>
        public byte[] GetPostData(HostLevel hostLevel, string hostNameOrAddress)
        {
            var data = default(string);

            data = StepTestOptions.GetOptionValue("common.test.send-data-bytes", hostLevel, hostNameOrAddress);

            if (data != null)
            {
                return Convert.FromBase64String(data);
            }

            data = TransactionTestOptions.GetOptionValue("common.test.send-data-bytes", hostLevel, hostNameOrAddress);

            if (data != null)
            {
                return Convert.FromBase64String(data);
            }

            return _policy.SendData;
        }

        public string GetUserAgent(HostLevel hostLevel, string hostNameOrAddress)
        {
            return StepTestOptions.GetOptionValue("common.test.web.user-agent", hostLevel, hostNameOrAddress) ??
                   TransactionTestOptions.GetOptionValue("common.test.web.user-agent", hostLevel, hostNameOrAddress) ??
                   _policy.UserAgent.ToString();
        }

        public string GetUserName(HostLevel hostLevel, string hostNameOrAddress)
        {
            return StepTestOptions.GetOptionValue("common.test.auth-username", hostLevel, hostNameOrAddress)?? 
                   TransactionTestOptions.GetOptionValue("common.test.auth-username", hostLevel, hostNameOrAddress) ??
                   _policy.UserName.ToString();
        }
    }
}
