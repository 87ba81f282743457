/*
 * Defines SSH result keys, each written as Prefix plus a "metrics." path, so all of them land
 * under "cp-ssh.results.metrics.".
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class SshTestResults
    {
        /// <summary>
        /// MetricPrefix and CommandExecutionPrefix hold the same leading text that the public keys
        /// spell out from Prefix; CommandExecutionPrefix is
        /// "cp-ssh.results.metrics.command-execution.", which begins SshResult, SshResultByteCount
        /// and ReturnCode.
        /// </summary>
        internal const string Prefix = "cp-ssh.results.";
        internal const string MetricPrefix = "cp-ssh.results.metrics.";
        internal const string CommandExecutionPrefix =
            MetricPrefix + "command-execution.";

        // Authentication Metric
        public const string AuthenticationDuration =
            Prefix + "metrics.authentication.ms";

        // Banner Exchange Metric
        public const string BannerExchangeDuration =
            Prefix + "metrics.banner-exchange.ms";

        // Key Exchange Metric
        public const string KeyExchangeDuration =
            Prefix + "metrics.key-exchange.ms";

        public const string HostKeyFingerprint =
            Prefix + "metrics.host-fingerprint.hex-encoded";

        // Service Request
        public const string ServiceRequestExchangeDuration =
            Prefix + "metrics.service-request-exchange.ms";

        // Command Execution Metric
        public const string CommandExecutionDuration =
            Prefix + "metrics.command-execution.ms";

        public const string SshResult =
            Prefix + "metrics.command-execution.result";

        /// <summary>
        /// The ".number" ending is part of the key: the byte count sits under
        /// "cp-ssh.results.metrics.command-execution.result-size.number".
        /// </summary>
        public const string SshResultByteCount =
            Prefix + "metrics.command-execution.result-size.number";

        public const string ReturnCode =
            Prefix + "metrics.command-execution.return-code.number";
    }
}
