/*
 * Defines traceroute error keys under "cp-traceroute.results.error.", repeating every
 * PingTestErrors suffix except packet-loss-threshold-violation and adding fallback-forbidden and
 * too-many-hop-failures; the invalid-URL key uses the shared "common.results." path.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class TracerouteTestErrors
    {
        private const string ErrorPrefix = "cp-traceroute.results.error.";

        public const string ErrorAddressFailure =
            ErrorPrefix + "address-failure";

        public const string ErrorDestinationUnreachable =
            ErrorPrefix + "destination-unreachable";

        public const string ErrorDestinationUnrecognized =
            ErrorPrefix + "destination-unrecognized";

        public const string ErrorFallbackForbidden =
            ErrorPrefix + "fallback-forbidden";

        public const string ErrorHostNameTooLong =
            ErrorPrefix + "hostname-too-long";

        public const string ErrorInvalidHostAddress =
            ErrorPrefix + "invalid-host-address";

        /// <summary>
        /// Same text as PingTestErrors.ErrorInvalidUrl, so this key alone does not show which test
        /// reported it.
        /// </summary>
        public const string ErrorInvalidUrl =
            "common.results.error.other.invalid-url";

        public const string ErrorMissingHost =
            ErrorPrefix + "missing-host";

        public const string ErrorNetworkUnreachable =
            ErrorPrefix + "network-unreachable";

        public const string ErrorResolutionFailed =
            ErrorPrefix + "resolution-failed";

        public const string ErrorTimeout =
            ErrorPrefix + "timeout";

        public const string ErrorTooManyHops =
            ErrorPrefix + "too-many-hops";

        /// <summary>
        /// This key and "too-many-hops" above share the start "too-many-hop", so a prefix match on
        /// that text returns both.
        /// </summary>
        public const string ErrorTooManyHopFailures =
            ErrorPrefix + "too-many-hop-failures";

        public const string ErrorUnknown =
            ErrorPrefix + "unknown";
    }
}
