/*
 * Defines error keys for the ping test, all under "cp-ping.results.error." except the invalid-URL
 * key, which uses a shared common path.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class PingTestErrors
    {
        private const string ErrorPrefix = "cp-ping.results.error.";

        public const string ErrorAddressFailure =
            ErrorPrefix + "address-failure";

        public const string ErrorDestinationUnreachable =
            ErrorPrefix + "destination-unreachable";

        public const string ErrorDestinationUnrecognized =
            ErrorPrefix + "destination-unrecognized";

        public const string ErrorHostNameTooLong =
            ErrorPrefix + "hostname-too-long";

        public const string ErrorInvalidHostAddress =
            ErrorPrefix + "invalid-host-address";

        /// <summary>
        /// Written as a full literal rather than from ErrorPrefix, so its value equals
        /// TracerouteTestErrors.ErrorInvalidUrl, and the key alone does not show which of the two
        /// tests it came from.
        /// </summary>
        public const string ErrorInvalidUrl =
            "common.results.error.other.invalid-url";

        public const string ErrorMissingHost =
            ErrorPrefix + "missing-host";

        public const string ErrorNetworkUnreachable =
            ErrorPrefix + "network-unreachable";

        /// <summary>
        /// Resolves to "cp-ping.results.error.packet-loss-threshold-violation";
        /// TracerouteTestErrors has no key with this suffix.
        /// </summary>
        public const string ErrorPacketLossThresholdViolation =
            ErrorPrefix + "packet-loss-threshold-violation";

        public const string ErrorResolutionFailed =
            ErrorPrefix + "resolution-failed";

        public const string ErrorTimeout =
            ErrorPrefix + "timeout";

        public const string ErrorTooManyHops =
            ErrorPrefix + "too-many-hops";

        public const string ErrorUnknown =
            ErrorPrefix + "unknown";
    }
}
