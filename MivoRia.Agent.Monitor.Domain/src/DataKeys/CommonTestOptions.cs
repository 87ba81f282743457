/*
 * Defines the option keys a test is configured with and the result keys it reports for host and
 * status data. CommonTestOptions mixes two roots: keys built from TestCommonPrefix resolve to
 * "test.common.", while the literal ones start with "common.test.". The root must therefore be
 * read from each line rather than assumed. CommonTestResults builds its keys from
 * "common.results." plus "host." and "waterfall." segments.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class CommonTestOptions
    {
        #region Constants

        internal const string TestPrefix = "test.";

        /// <summary>
        /// Joins "test." and "common." into "test.common.", the base for every option below that
        /// references it.
        /// </summary>
        internal const string TestCommonPrefix = TestPrefix + "common.";
        
        #endregion

        #region Fields

        public const string ActualRuntime = TestCommonPrefix + "actual-runtime";

        /// <summary>
        /// A literal key with the reversed "common.test." root. The authentication keys alternate
        /// between the two roots: AuthenticationPassword is "common.test.auth-password", but
        /// AuthenticationCredentials is "test.common.auth-credentials".
        /// </summary>
        public const string AuthenticationCertificates = "common.test.auth-certificates";
        public const string AuthenticationCredentials = TestCommonPrefix + "auth-credentials";
        public const string AuthenticationMethod = TestCommonPrefix + "authentication-method";
        public const string AuthenticationPassword = "common.test.auth-password";
        public const string AuthenticationTokens = TestCommonPrefix + "auth-tokens";
        public const string AuthenticationUserName = "common.test.auth-username";
        
        public const string CertificatePassphrase = TestCommonPrefix + "certificate-pass-phrase";
        
        public const string DnsAddressSelectionStrategy = "common.test.dns-addr-select-strategy";

        public const string MaxDownloadBytes = "common.test.max-downloads-bytes";

        public const string MaxStepTime = "common.test.max-step-time";
        /// <summary>
        /// Resolves to "test.common.monitor.state". CommonTestResults.TestMonitorState is a
        /// separate result key, "common.results.monitor.state".
        /// </summary>
        public const string MonitorState = TestCommonPrefix + "monitor.state";

        public const string MultiTestNodeId = TestCommonPrefix + "multi-test-node-id";

        public const string NetworkPort = "common.test.network-port";

        public const string SendDataBytes = "common.test.send-data-bytes";

        public const string TestId = "common.test.test-id";
        public const string TestUrl = TestCommonPrefix + "url";

        public const string TransactionScript = TestCommonPrefix + "transaction-script";

        public const string UseIPv6 = TestCommonPrefix + "use-ipv6";
        public const string KeepAliveFD = TestCommonPrefix + "keep-alive-fd";
        #endregion
    }


    public static class CommonTestResults
    {
        #region Constants

        internal const string Host = "host.";
        
        internal const string Waterfall = "waterfall.";

        internal const string CommonResultsPrefix = "common.results.";
        internal const string CommonResultsWaterfallPrefix = CommonResultsPrefix + Waterfall;

        #endregion

        #region Fields

        public const string ResultsErrorCode = CommonResultsPrefix + "error-code";
        public const string ResultsHostAddress = CommonResultsPrefix + Host + "address";
        public const string ResultsHostName = CommonResultsPrefix + Host + "name";
        /// <summary>
        /// The port key extends the address key: "common.results." + "host." + "address.port" gives
        /// "common.results.host.address.port".
        /// </summary>
        public const string ResultsHostPort = CommonResultsPrefix + Host + "address.port";

        /// <summary>
        /// Gives "common.results.waterfall.error-code", which is distinct from ResultsErrorCode,
        /// "common.results.error-code".
        /// </summary>
        public const string ResultsWaterfallErrorCode = CommonResultsWaterfallPrefix + "error-code";
        public const string TestBeginDateTime = CommonResultsPrefix + "test-begin.datetime";

        public const string TestMonitorState = CommonResultsPrefix + "monitor.state";
        #endregion
    }
}
