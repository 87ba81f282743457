/*
 * Defines the error-code strings that test results report. Each is a compile-time join of internal
 * prefixes, so every key in a family shares one dotted root. CommonTestErrors covers connection,
 * DNS, authentication, size and timing failures under "common.results.error.", plus one
 * transaction step key. CommonTransactionTestErrors holds keys under
 * "transaction.results.error.other.". All are const, so callers in other assemblies keep the
 * literal value from compile time, and changing a prefix means rebuilding those callers too.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class CommonTestErrors
    {
        #region Constants

        internal const string CommonResultsErrorPrefix = "common.results.error.";
        /// <summary>
        /// Nests under the main prefix to give "common.results.error.other.". Only the
        /// too-much-time and invalid-url keys below build on it.
        /// </summary>
        internal const string CommonErrorOtherPrefix = CommonResultsErrorPrefix + "other.";

        internal const string Error = "error.";

        internal const string Transaction = "tx.";
        
        /// <summary>
        /// Built from three pieces: "common.results." + "tx." + "error." yields
        /// "common.results.tx.error.". It differs from CommonResultsErrorPrefix only by the
        /// inserted "tx." segment.
        /// </summary>
        internal const string CommonResultsTransactionErrorPrefix = "common.results." + Transaction + Error;

        #endregion

        #region Fields

        public const string CommonResultsErrorCannotConnect = CommonResultsErrorPrefix + "cannot-connect";
        public const string CommonResultsErrorConnectTimeout = CommonResultsErrorPrefix + "connect-timeout";
        public const string CommonResultsErrorSecureAuthenticationFailure = CommonResultsErrorPrefix + "secure-authentication-failure";
        public const string CommonResultsErrorOtherConnectFailure = CommonResultsErrorPrefix + "unknown-connect-failure";
        /// <summary>
        /// Resolves to "common.results.error.other.too-much-time".
        /// CommonResultsErrorOtherConnectFailure, despite "Other" in its name, sits directly under
        /// the main prefix.
        /// </summary>
        public const string CommonResultsErrorOtherTooMuchTime = CommonErrorOtherPrefix + "too-much-time";
        public const string CommonResultsErrorDnsResolutionFailure = CommonResultsErrorPrefix + "dns-resolution-failure";
        public const string CommonResultsErrorTooMuchTimeRequest = CommonResultsErrorPrefix + "too-much-time-request";
        public const string CommonResultsErrorKerberosConnection = CommonResultsErrorPrefix + "kerberos-connection";
        public const string CommonResultsErrorKerberosAuthentication = CommonResultsErrorPrefix + "kerberos-authentication";
        public const string CommonResultsErrorMaxDownloadLimitExceeded = CommonResultsErrorPrefix + "max-download-limit-exceeded";
        public const string CommonResultsErrorHostNameTooLong = CommonResultsErrorPrefix + "host-name-too-long";
        public const string CommonResultsErrorInvalidHostAddress = CommonResultsErrorPrefix + "invalid-host-name";
        public const string CommonResultsErrorMissingHostNameOrHostAddress = CommonResultsErrorPrefix + "missing-host-name-or-address";
        public const string CommonResultsErrorUnknownFailure = CommonResultsErrorPrefix + "unknown-failure";
        public const string CommonResultsErrorUnknownInternalFailure = CommonResultsErrorPrefix + "unknown-internal-failure";
        public const string CommonResultsErrorOtherInvalidUrl = CommonErrorOtherPrefix + "invalid-url";


        /// <summary>
        /// Full value is "common.results.tx.error.step-item-failure".
        /// </summary>
        public const string TransactionErrorStepItemFailure = CommonResultsTransactionErrorPrefix + "step-item-failure";

        #endregion
    }


    public static class CommonTransactionTestErrors
    {
        #region Constants

        /// <summary>
        /// A root separate from the common keys. With "other." appended below,
        /// "transaction.results.error.other." is the base of both members in this class.
        /// </summary>
        internal const string TransactionResultsErrorPrefix = "transaction.results.error.";
        internal const string TransactionErrorOtherPrefix = TransactionResultsErrorPrefix + "other.";


        #endregion

        #region Fields

        public const string OtherExpectedNextTransactionStep = TransactionErrorOtherPrefix + "next-transaction-step";
        public const string OtherTooManySteps = TransactionErrorOtherPrefix + "too-many-steps";

        #endregion
    }
}
