namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    /// <summary>
    /// Error codes reported in DNS test results. Most share the "cp-dns.results.error." prefix, so
    /// ErrorNone becomes "cp-dns.results.error.none". These strings are matched by value elsewhere,
    /// so renaming one changes the reported code.
    /// </summary>
    public class DnsTestErrors {
        /// <summary>
        /// Internal, so other assemblies see only the full key strings. Changing the prefix changes
        /// every error code that is built from it.
        /// </summary>
        internal const string ErrorPrefix =
            "cp-dns.results.error.";

        /// <summary>
        /// Error - If a direct query was attempted without specifying a host to query for.
        /// </summary>
        public const string ErrorDirectNoHostFailure =
            ErrorPrefix + "missing-host";

        /// <summary>
        /// Error - The answer did not include expected authentication signature.
        /// </summary>
        public const string ErrorDnssecAnswerUnsigned =
            ErrorPrefix + "dnssec-answer-unsigned";

        /// <summary>
        /// Error - The DNSSEC authentication failed to process.
        /// </summary>
        public const string ErrorDnssecResolutionFailure =
            ErrorPrefix + "dnssec-resolution-failure";

        /// <summary>
        /// Error - Fallback error when DNSSEC authentication failure is not known.
        /// </summary>
        public const string ErrorDnssecUnknown =
            ErrorPrefix + "dnssec-unknown";

        /// <summary>
        /// Error - If query string is not a valid host name.
        /// </summary>
        public const string ErrorInvalidHost =
            ErrorPrefix + "invalid-host";

        /// <summary>
        /// Error - If Url parameter is invalid.
        /// </summary>
        public const string ErrorInvalidUrl =
             "common.results.error.other.invalid-url";

        /// <summary>
        /// Error - Unable to resolve the IP address of the name server.
        /// </summary>
        public const string ErrorNameServerResolutionFailure =
            ErrorPrefix + "nameserver-resolution-failure";

        /// <summary>
        /// Error - Timeout while attempting to resolve the IP address of the name server.
        /// </summary>
        public const string ErrorNameServerResolutionTimeout =
            ErrorPrefix + "nameserver-resolution-timeout";

        /// <summary>
        /// Error - An error occurred while trying to contact the name server while recursing.
        /// </summary>
        public const string ErrorNameServerUnreachable =
            ErrorPrefix + "nameserver-unreachable";

        /// <summary>
        /// Error - No error.
        /// </summary>
        public const string ErrorNone =
            ErrorPrefix + "none";

        /// <summary>
        /// Error - There were no answers or authority records associated with the query.
        /// </summary>
        /// <remarks>This is always considered an error.</remarks>
        public const string ErrorNoAnswersOrAuthorities =
            ErrorPrefix + "no-answers-or-authorities";

        /// <summary>
        /// Error - The answer did not include any values for the given query record type.
        /// </summary>
        public const string ErrorNoValidAnswers =
            ErrorPrefix + "no-valid-answers";

        /// <summary>
        /// Error - Format error. The name server was unable to interpret the query.
        /// </summary>
        public const string ErrorReturnCodeFormErr =
            ErrorPrefix + "form-err";

        /// <summary>
        /// Error - Not authorized.
        /// </summary>
        public const string ErrorReturnCodeNotAuth =
            ErrorPrefix + "not-auth";

        /// <summary>
        /// Error - Not implemented. The name server does not support the requested query type.
        /// </summary>
        public const string ErrorReturnCodeNotImp =
            ErrorPrefix + "not-imp";

        /// <summary>
        /// Error - Not in zone.
        /// </summary>
        public const string ErrorReturnCodeNotZone =
            ErrorPrefix + "not-zone";

        /// <summary>
        /// Error - Name Error. The name referenced in the query does not exist.
        /// </summary>
        public const string ErrorReturnCodeNXDomain =
            ErrorPrefix + "nx-domain";

        /// <summary>
        /// Error - Name Error. The RRs referenced in the query does not exist.
        /// </summary>
        public const string ErrorReturnCodeNXRRSet =
            ErrorPrefix + "nxrr-set";

        /// <summary>
        /// Error - Refused. The name server refuses to perform the specified operation for policy reasons.
        /// </summary>
        public const string ErrorReturnCodeRefused =
            ErrorPrefix + "refused";

        /// <summary>
        /// Error - Server failure. The name server encountered an internal failure while processing this request.
        /// </summary>
        public const string ErrorReturnCodeServFail =
            ErrorPrefix + "serv-fail";

        /// <summary>
        /// Error - Name exists when it should not.
        /// </summary>
        public const string ErrorReturnCodeYXDomain =
            ErrorPrefix + "yx-domain";

        /// <summary>
        /// Error - Resource Record set exists when it should not.
        /// </summary>
        public const string ErrorReturnCodeYXRRSet =
            ErrorPrefix + "yxrr-set";

        /// <summary>
        /// Error - Timeout periond reached.
        /// </summary>
        public const string ErrorTimeout =
            ErrorPrefix + "timeout";

        /// <summary>
        /// Error - The number of iterations to follow a CNAME has been exceeded.
        /// </summary>
        public const string ErrorTooManyCnameTraversal =
            ErrorPrefix + "too-many-cname-traversal";

        /// <summary>
        /// Error - The number of iterations to resolve the query has been exceeded.
        /// </summary>
        public const string ErrorTooManyLevels =
            ErrorPrefix + "too-many-levels";

  }
}
