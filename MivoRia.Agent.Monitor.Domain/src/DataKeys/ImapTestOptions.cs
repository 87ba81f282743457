/*
 * Gathers the keys used by IMAP tests. Error keys sit under "cp-imap.results.error.",
 * scheme-specific result keys under "cp-imap.results.", and several literal keys reuse "common."
 * roots. The DNS selection option and the three host keys match the text of CommonTestOptions and
 * CommonTestResults exactly. Values written under them therefore land on the common names, not on
 * IMAP-specific ones.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class ImapTestOptions
    {
        #region Constants
        
        /// <summary>
        /// Both the error and result prefixes begin with "cp-imap", the IMAP scheme id in
        /// MonitorSchemeIds.
        /// </summary>
        private const string ErrorPrefix = "cp-imap.results.error.";
        private const string ResultsPrefix = "cp-imap.results.";
        private const string TestPrefix = "cp-imap.";

        #endregion

        #region Fields

        /// <summary>
        /// Identical text to CommonTestOptions.DnsAddressSelectionStrategy.
        /// </summary>
        public const string DnsAddressSelectionStrategy = "common.test.dns-addr-select-strategy";

        public const string SentFolder = "cp-mqtt.sent-folder";

        public const string ErrorAuthenticationFailure = ErrorPrefix + "authentication-failure";
        public const string ErrorConnectionFailure = ErrorPrefix + "connection-failure";
        public const string ErrorConnectionResetByRemoteHost = ErrorPrefix + "connection-reset-by-remote-host";
        public const string ErrorDnsResolutionFailure = ErrorPrefix + "dns-resolution-failure";
        public const string ErrorFetchFailure = ErrorPrefix + "fetch-failure";
        public const string ErrorHostNameTooLong = ErrorPrefix + "host-name-too-long";
        public const string ErrorInvalidHostAddress = ErrorPrefix + "invalid-host-name";
        public const string ErrorMailBoxNotFound = ErrorPrefix + "mailbox-not-found";
        public const string ErrorMessageNotFound = ErrorPrefix + "message-not-found";
        public const string ErrorOperationNotSupport = ErrorPrefix + "operation-not-supported";
        public const string ErrorOperationTimeOutFailure = ErrorPrefix + "operation-timeout-failure";
        public const string ErrorOtherUnknownFailure = ErrorPrefix + "unknown-failure";
        public const string ErrorSearchFailure = ErrorPrefix + "search-failure";
        public const string ErrorSendEmailFailure = ErrorPrefix + "send-email-failure";

        /// <summary>
        /// Full value is "cp-imap.results.error.unknown-internal-failure". ErrorOtherUnknownFailure
        /// above is a separate key, "unknown-failure".
        /// </summary>
        public const string ErrorUnknownInternalFailure = ErrorPrefix + "unknown-internal-failure";

        public const string ResultsAuthenticationTime = ResultsPrefix + "authentication-time";

        public const string ResultsConnectTime = ResultsPrefix + "connect-time";
        public const string ResultsDNSResolution = ResultsPrefix + "dns-resolution";
        /// <summary>
        /// A per-scheme error-code key, "cp-imap.results.error-code", distinct from the common
        /// "common.results.error-code".
        /// </summary>
        public const string ResultsErrorCode = ResultsPrefix + "error-code";
        public const string ResultsFetchTime = ResultsPrefix + "fetch-time";
        public const string ResultsListTime = ResultsPrefix + "list-time";
        public const string ResultsLogOutTime = ResultsPrefix + "log-out-time";
        public const string ResultsMessageSize = ResultsPrefix + "message-size";
        public const string ResultsResponseText = ResultsPrefix + "response-text";
        public const string ResultsSearchTime = ResultsPrefix + "search-time";
        public const string ResultsSendTime = ResultsPrefix + "send-time";
        public const string ResultsWaitingTime = ResultsPrefix + "waiting-time";
        /// <summary>
        /// These three match the CommonTestResults host keys character for character. The port key
        /// extends the address key as "common.results.host.address.port".
        /// </summary>
        public const string ResultsHostAddress = "common.results.host.address";
        public const string ResultsHostAddressPort = "common.results.host.address.port";
        public const string ResultsHostName = "common.results.host.name";
        /// <summary>
        /// The timeframe keys use the "common.results.metrics.timeframe." root, a different branch
        /// from the ".ms" keys in CommonTestMetricsResults.
        /// </summary>
        public const string ResultsDnsTimeFrame = "common.results.metrics.timeframe.dns";
        public const string ResultsStepTimeFrame = "common.results.metrics.timeframe.step";

        #endregion
    }
}
