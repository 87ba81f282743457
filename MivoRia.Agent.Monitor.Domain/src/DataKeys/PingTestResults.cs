/*
 * Defines the keys for ping results, mostly "cp-ping.results." plus a suffix, with a nested
 * "mpls." group and several "common.results." keys written as literals. Those literals hold the
 * same strings as the matching fields in TraceRouteResults, so both classes resolve error code,
 * host, time frame and waterfall URL to one shared key each.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class PingTestResults
    {
        /// <summary>
        /// Internal rather than private, so other code in this assembly can build further ping
        /// result keys from it; outside callers see only the finished constants.
        /// </summary>
        internal const string ResultsPrefix = "cp-ping.results.";

        /// <summary>
        /// Nesting gives keys such as ResultsMplsTimetoLive = "cp-ping.results.mpls.ttl";
        /// ResultsMpls below is "cp-ping.results.mpls" with no trailing dot, a separate key that is
        /// a text prefix of these.
        /// </summary>
        private const string ResultsMplsPrefix =
            ResultsPrefix + "mpls.";

        public const string ResultsAsn =
            ResultsPrefix + "asn";
        public const string ResultsAvgRtt =
            ResultsPrefix + "avg-rtt";
        public const string ResultsBufferSize =
            ResultsPrefix + "buffer-size";
        /// <summary>
        /// The ".number" ending is part of the key string itself, as are ".ms" and ".boolean" on
        /// other fields, so a lookup must include it: the DSCP key is
        /// "cp-ping.results.dscp.number", not "cp-ping.results.dscp".
        /// </summary>
        public const string ResultsDscp =
            ResultsPrefix + "dscp.number";
        public const string ResultsDuration =
            ResultsPrefix + "duration.ms";
        public const string ResultsEcn =
            ResultsPrefix + "ecn.number";
        public const string ResultsErrorCode =
            "common.results.error-code";
        public const string ResultsErrorDetails =
            "common.results.error-details";
        public const string ResultsFailedPackets =
            ResultsPrefix + "failed-packets";
        public const string ResultsFailureStatus =
            ResultsPrefix + "failure-status";
        public const string ResultsHostAddress =
            "common.results.host.address";
        public const string ResultsHostName =
            "common.results.host.name";
        public const string ResultsIsDestinationPing =
            ResultsPrefix + "is-destination-ping";
        public const string ResultsIsPacketLossThresholdViolated =
            ResultsPrefix + "is-packet-loss-threshold-violated.boolean";
        public const string ResultsJitter =
            ResultsPrefix + "jitter";
        public const string ResultsMaxRtt =
            ResultsPrefix + "max-rtt";
        public const string ResultsMinRtt =
            ResultsPrefix + "min-rtt";
        public const string ResultsMpls =
            ResultsPrefix + "mpls";
        public const string ResultsMplsLabel =
            ResultsMplsPrefix + "label";
        public const string ResultsMplsQualityOfService =
            ResultsMplsPrefix + "qos";
        public const string ResultsMplsStack =
            ResultsMplsPrefix + "stack";
        public const string ResultsMplsTimetoLive =
            ResultsMplsPrefix + "ttl";
        public const string ResultsMtuBottleneck =
            ResultsPrefix + "mtu-bottleneck";
        public const string ResultsPathMss =
            ResultsPrefix + "path-mss";
        public const string ResultsPathMtu =
            ResultsPrefix + "path-mtu";
        /// <summary>
        /// The three QUIC ECN counters differ only in their middle word (ecn-ce, ect0, ect1).
        /// </summary>
        public const string ResultsQuicEcnCeCount =
            ResultsPrefix + "quic-ecn-ce-count.number";
        public const string ResultsQuicEct0Count =
            ResultsPrefix + "quic-ect0-count.number";
        public const string ResultsQuicEct1Count =
            ResultsPrefix + "quic-ect1-count.number";
        public const string ResultsRoundTripTimes =
            ResultsPrefix + "round-trip-times";
        public const string ResultsRtt =
            ResultsPrefix + "rtt";
        public const string ResultsStepTimeFrame =
            "common.results.metrics.timeframe.step";
        public const string ResultsTcpFlags =
            ResultsPrefix + "tcp-flags.number";
        public const string ResultsTestTimeFrame =
            "common.results.metrics.timeframe.test";
        public const string ResultsTimestamp =
            ResultsPrefix + "timestamp";
        public const string ResultsTotalPacketsSent =
            ResultsPrefix + "total-packets-sent";
        public const string ResultsUrl =
            "common.results.waterfall.url";
        public const string ResultsVersion =
            ResultsPrefix + "version";
    }
}
