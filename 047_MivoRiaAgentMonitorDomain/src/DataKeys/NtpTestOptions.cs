namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    /// <summary>
    /// Despite the class name, this holds the NTP error codes and result keys as well as the send
    /// and receive timeout option.
    /// </summary>
    public class NtpTestOptions {

        /// <summary>
        /// A "common.test." key, shared by name with any test that reads the same timeout.
        /// </summary>
        public const string NetworkSendAndRecvTimeout =
            "common.test.network-send-recv-timeout";

        /// <summary>
        /// Private, unlike the DNS prefixes, so only the full NTP error strings are visible outside
        /// this class.
        /// </summary>
        private const string ErrorPrefix =
            "cp-ntp.results.error.";

        /// <summary>
        /// Error code - DNS resolution of the host name failed.
        /// </summary>
        public const string ErrorDnsResolutionFailure =
            ErrorPrefix + "dns-resolution-failure";

        /// <summary>
        /// Error code - Host server name of the NTP server is too long.
        /// </summary>
        public const string ErrorHostNameTooLong =
            ErrorPrefix + "host-name-too-long";

        /// <summary>
        /// Error code - Invalid host address.
        /// </summary>
        public const string ErrorInvalidHostAddress =
            ErrorPrefix + "invalid-host-name";

        /// <summary>
        /// Error code - Invalid operating mode.
        /// </summary>
        public const string ErrorInvalidOperatingMode =
            ErrorPrefix + "invalid-operating-mode";

        /// <summary>
        /// Error code - A kiss of death (stratum zero) response was sent by the NTP server.
        /// </summary>
        public const string ErrorKissOfDeathReceived =
            ErrorPrefix + "kiss-of-death-code-received";

        /// <summary>
        /// Error code - The host name had not been specified.
        /// </summary>
        /// <remarks>
        /// This is always considered an error.
        /// </remarks>
        public const string ErrorMissingHostNameOrHostAddress =
            ErrorPrefix + "missing-host-name-or-address";

        /// <summary>
        /// Error code - An exception was caught while trying to open socket to host.
        /// </summary>
        public const string ErrorOtherSocketFailure =
            ErrorPrefix + "other-socket-failure";

        /// <summary>
        /// Error code - The operation took too much time.
        /// </summary>
        public const string ErrorOtherTooMuchTime =
            "common.results.error.other.too-much-time";

        /// <summary>
        /// Error code - Unknown failure.
        /// </summary>
        public const string ErrorOtherUnknownFailure =
            ErrorPrefix + "unknown-failure";

        /// <summary>
        /// Error code - Unknown internal failure.
        /// </summary>
        public const string ErrorUnknownInternalFailure =
            ErrorPrefix + "unknown-internal-failure";


        /// <summary>
        /// Private, and shown only through MetricsPrefix.
        /// </summary>
        private const string ResultsPrefix =
            "cp-ntp.results.";

        /// <summary>
        /// Gives keys such as "cp-ntp.results.metrics.time.root-delay".
        /// </summary>
        private const string MetricsPrefix =
            ResultsPrefix + "metrics.time.";

        /// <summary>
        /// Results - Common for all tests. The timeframe of the DNS name resolution
        /// </summary>
        public const string ResultsDnsTimeFrame =
            "common.results.metrics.timeframe.dns";

        /// <summary>
        /// Results - Common for all tests. The error code of the test
        /// </summary>
        public const string ResultsErrorCode =
            "common.results.error-code";


        /// <summary>
        /// Results - The IP address of the NTP server
        /// </summary>
        public const string ResultsHostAddress =
            "common.results.host.address";

        /// <summary>
        /// Results - The IP address and port of the NTP server
        /// </summary>
        public const string ResultsHostAddressPort =
            "common.results.host.address.port";

        /// <summary>
        /// Results - The host server name of the NTP server
        /// </summary>
        public const string ResultsHostName =
            "common.results.host.name";


        /// <summary>
        /// Results - Time in Seconds.ms how much the client's clock is offset from the transmit time on the NTP server. A positive value indicates the client is ahead of the NTP server's clock. A negative value indicates the client is behind the NTP server's clock
        /// </summary>
        public const string ResultsLocalClockOffset =
            MetricsPrefix + "local-clock-offset";

        /// <summary>
        /// Results - Common for all test monitors. Time frame related to the response from the NTP server
        /// </summary>
        public const string ResultsReceiveTimeFrame =
            "common.results.metrics.timeframe.receive";

        /// <summary>
        /// Results - Time in Seconds.ms latency from the primary NTP server when synchronizing with the target server
        /// </summary>
        public const string ResultsRootDelay =
            MetricsPrefix + "root-delay";

        /// <summary>
        /// Results - Time in Seconds.ms dispersion from the primary NTP server when synchronizing with the target server
        /// </summary>
        public const string ResultsRootDispersion =
            MetricsPrefix + "root-dispersion";

        /// <summary>
        /// Results - Time in Seconds.ms network latency delay between the client and server from last NTP synchronization.
        /// </summary>
        public const string ResultsRoundTripDelay =
            MetricsPrefix + "round-trip-delay";

        /// <summary>
        /// Results - Common for all tests. The timeframe for one step of the test monitor execution
        /// </summary>
        public const string ResultsStepTimeFrame =
            "common.results.metrics.timeframe.step";

        /// <summary>
        /// Results - The timeframe from when the test monitor request was initiated
        /// </summary>
        public const string ResultsTestTimeFrame =
            "common.results.metrics.timeframe.test";
    }
}
