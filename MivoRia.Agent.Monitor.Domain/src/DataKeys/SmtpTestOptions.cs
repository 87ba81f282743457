/*
 * Defines the SMTP test keys in three groups: options directly under "cp-smtp.", errors under
 * "cp-smtp.results.error.", and results under "cp-smtp.results.". The error group pairs a
 * command-failure key with a command-timeout key for each protocol step, then adds connection and
 * SSL keys.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class SmtpTestOptions
    {
        /// <summary>
        /// Options sit straight under this prefix with no "test." segment, so the auth option is
        /// "cp-smtp.auth-type", unlike option keys such as "cp-ping.test.continuous-ping-spacing".
        /// </summary>
        private const string TestPrefix = "cp-smtp.";

        public const string AuthenticationTypeId =
            TestPrefix + "auth-type";

        public const string BlockSize =
            TestPrefix + "block-size";

        public const string MailFrom =
            TestPrefix + "mail-from";

        public const string MailMessage =
            TestPrefix + "mail-message";

        public const string MailRecipients =
            TestPrefix + "mail-recipients";

        public const string ReceiveBufferSize =
            TestPrefix + "receive-buffer-size";

        public const string ReceiveTimeout =
            TestPrefix + "receive-timeout";

        public const string SendTimeout =
            TestPrefix + "send-timeout";

        /// <summary>
        /// Member name and value differ: the stored key is "cp-smtp.overall-timeout".
        /// </summary>
        public const string TimeoutTimeMSecOverride =
            TestPrefix + "overall-timeout";

        /// <summary>
        /// Built from TestPrefix, so it expands to "cp-smtp.results.error." and lies under the same
        /// text as ResultsPrefix below; a prefix scan of "cp-smtp.results." returns error keys as
        /// well as result keys.
        /// </summary>
        private const string ErrorPrefix =
            TestPrefix + "results.error.";

        /// <summary>
        /// Each SMTP step has a failure key here and a timeout key further down with the same tail;
        /// the tails spell out words that differ from the field names, e.g. Auth becomes
        /// "authentication" and RcptTo becomes "recipients-to".
        /// </summary>
        public const string ErrorCommandFailureAuth =
            ErrorPrefix + "command-failure-authentication";

        public const string ErrorCommandFailureData =
            ErrorPrefix + "command-failure-data";

        public const string ErrorCommandFailureEhlo =
            ErrorPrefix + "command-failure-ehlo";

        public const string ErrorCommandFailureEhloSsl =
            ErrorPrefix + "command-failure-ehlo-ssl";

        public const string ErrorCommandFailureHelo =
            ErrorPrefix + "command-failure-helo";

        public const string ErrorCommandFailureHeloSsl =
            ErrorPrefix + "command-failure-helo-ssl";

        public const string ErrorCommandFailureMailFrom =
            ErrorPrefix + "command-failure-mail-from";

        public const string ErrorCommandFailureMessage =
            ErrorPrefix + "command-failure-message";

        public const string ErrorCommandFailureQuit =
            ErrorPrefix + "command-failure-quit";

        public const string ErrorCommandFailureRcptTo =
            ErrorPrefix + "command-failure-recipients-to";

        public const string ErrorCommandFailureStartTls =
            ErrorPrefix + "command-failure-start-tls";

        public const string ErrorCommandTimeoutAuth =
            ErrorPrefix + "command-timeout-authentication";

        public const string ErrorCommandTimeoutData =
            ErrorPrefix + "command-timeout-data";

        public const string ErrorCommandTimeoutEhlo =
            ErrorPrefix + "command-timeout-ehlo";

        public const string ErrorCommandTimeoutEhloSsl =
            ErrorPrefix + "command-timeout-ehlo-ssl";

        public const string ErrorCommandTimeoutHelo =
            ErrorPrefix + "command-timeout-helo";

        public const string ErrorCommandTimeoutHeloSsl =
            ErrorPrefix + "command-timeout-helo-ssl";

        public const string ErrorCommandTimeoutMailFrom =
            ErrorPrefix + "command-timeout-mail-from";

        public const string ErrorCommandTimeoutMessage =
            ErrorPrefix + "command-timeout-message";

        public const string ErrorCommandTimeoutQuit =
            ErrorPrefix + "command-timeout-quit";

        public const string ErrorCommandTimeoutRcptTo =
            ErrorPrefix + "command-timeout-recipients-to";

        public const string ErrorCommandTimeoutStartTls =
            ErrorPrefix + "command-timeout-start-tls";

        /// <summary>
        /// The "Post" in the name does not appear in the value; the key is
        /// "cp-smtp.results.error.connection-failure", and the timeout key below follows the same
        /// pattern.
        /// </summary>
        public const string ErrorPostConnectionFailure =
            ErrorPrefix + "connection-failure";

        public const string ErrorPostConnectionTimeout =
            ErrorPrefix + "connection-timeout";

        public const string ErrorSslFailure =
            ErrorPrefix + "ssl-failure";

        /// <summary>
        /// Written as a literal rather than from TestPrefix, yet it starts with the same "cp-smtp."
        /// text as the other groups.
        /// </summary>
        private const string ResultsPrefix =
            "cp-smtp.results.";

        /// <summary>
        /// The TimeFrame fields store under "-time" suffixes, e.g.
        /// "cp-smtp.results.mail-auth-time".
        /// </summary>
        public const string ResultsMailAuthTimeFrame =
            ResultsPrefix + "mail-auth-time";

        public const string ResultsMailBytes =
            ResultsPrefix + "mail-bytes";

        public const string ResultsMailGreetingTimeFrame =
            ResultsPrefix + "mail-greeting-time";

        public const string ResultsMailHeloTimeFrame =
            ResultsPrefix + "mail-helo-time";

        public const string ResultsServerData =
            ResultsPrefix + "server-data";

        public const string ResultsTransactionData =
            ResultsPrefix + "transaction-data";
    }
}
