/*
 * Defines traceroute result keys in three groups: fall-back reason codes, result fields under
 * "cp-traceroute.results." with an "mpls." subgroup, and transport-layer ECN codes. Several result
 * keys are "common.results." literals equal to the matching fields in PingTestResults, so both
 * classes resolve those fields to the same keys.
 */
namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    public static class TraceRouteResults
    {
        /// <summary>
        /// Written as a literal, yet its text equals ResultsInSessionFallBackReason plus a dot, so
        /// each reason code lies under that key, e.g. FallbackReasonUnknown =
        /// "cp-traceroute.results.fall-back-reason.unknown".
        /// </summary>
        private const string FallbackReasonPrefix =
            "cp-traceroute.results.fall-back-reason.";

        public const string FallbackReasonCannotCompleteInitialTcpHandshake =
            FallbackReasonPrefix + "cannot-complete-initial-tcp-handshake";

        public const string FallbackReasonMalformedSackOption =
            FallbackReasonPrefix + "malformed-sack-option";

        public const string FallbackReasonMissingSackOption =
            FallbackReasonPrefix + "missing-sack-option";

        public const string FallbackReasonTcpSackNotPermitted =
            FallbackReasonPrefix + "tcp-sack-not-permitted";

        public const string FallbackReasonUnexpectedOverlapOfSackIntervals =
            FallbackReasonPrefix + "unexpected-overlap-of-sack-intervals";

        public const string FallbackReasonUnknown =
            FallbackReasonPrefix + "unknown";

        /// <summary>
        /// Internal, so other code in this assembly can build traceroute result keys from it; the
        /// fall-back reason prefix spells out the same leading text itself.
        /// </summary>
        internal const string ResultsPrefix =
            "cp-traceroute.results.";

        /// <summary>
        /// Gives e.g. ResultsMplsLabel = "cp-traceroute.results.mpls.label"; unlike PingTestResults
        /// this class has no bare "mpls" key.
        /// </summary>
        private const string ResultsMplsPrefix =
            ResultsPrefix + "mpls.";

        public const string ResultsAsn =
            ResultsPrefix + "asn";
        public const string ResultsAvgRtt =
            ResultsPrefix + "avg-rtt";
        public const string ResultsBufferSize =
            ResultsPrefix + "buffer-size";
        public const string ResultsDuration =
            ResultsPrefix + "duration.ms";
        /// <summary>
        /// Identical text to PingTestResults.ResultsErrorCode, as are the other "common.results."
        /// literals below, so the two classes resolve to one shared key for each.
        /// </summary>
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
        public const string ResultsInSessionFallBackReason =
            ResultsPrefix + "fall-back-reason";
        public const string ResultsIsDestinationPing =
            ResultsPrefix + "is-destination-ping";
        public const string ResultsJitter =
            ResultsPrefix + "jitter";
        public const string ResultsMaxRtt =
            ResultsPrefix + "max-rtt";
        public const string ResultsMinRtt =
            ResultsPrefix + "min-rtt";
        public const string ResultsMplsLabel =
            ResultsMplsPrefix + "label";
        public const string ResultsMplsQualityOfService =
            ResultsMplsPrefix + "qos";
        public const string ResultsMplsStack =
            ResultsMplsPrefix + "stack";
        public const string ResultsMplsTimetoLive =
            ResultsMplsPrefix + "ttl";
        public const string ResultsPathMss =
            ResultsPrefix + "path-mss";
        public const string ResultsPathMtu =
            ResultsPrefix + "path-mtu";
        /// <summary>
        /// Has no counterpart in PingTestResults.
        /// </summary>
        public const string ResultsPathMtuReliability =
            ResultsPrefix + "path-mtu-reliability";
        public const string ResultsRoundTripTimes =
            ResultsPrefix + "round-trip-times";
        public const string ResultsStepTimeFrame =
            "common.results.metrics.timeframe.step";
        public const string ResultsTestTimeFrame =
            "common.results.metrics.timeframe.test";
        public const string ResultsTimestamp =
            ResultsPrefix + "timestamp";
        public const string ResultsTotalPacketsSent =
            ResultsPrefix + "total-packets-sent";
        /// <summary>
        /// Kept with the other result fields, but its text
        /// "cp-traceroute.results.transport-layer.ecn-summary-code" shares the "transport-layer."
        /// segment of the ECN code group below, whose keys sit under "ecn-code." instead.
        /// </summary>
        public const string ResultsTransportLayerEcnSummaryCode =
            ResultsPrefix + "transport-layer.ecn-summary-code";
        public const string ResultsUrl =
            "common.results.waterfall.url";
        public const string ResultsVersion =
            ResultsPrefix + "version";

        private const string TransportLayerEcnPrefix =
            ResultsPrefix + "transport-layer.";

        /// <summary>
        /// Two-level nesting: e.g. TransportLayerEcnSupported resolves to
        /// "cp-traceroute.results.transport-layer.ecn-code.supported".
        /// </summary>
        private const string TransportLayerEcnCodePrefix =
            TransportLayerEcnPrefix + "ecn-code.";

        /// <summary>
        /// The four Accurate ECN codes put "acc-ecn-" right after "ecn-code.", which sets them
        /// apart from the plain codes below; three share a tail with a plain code, e.g.
        /// "acc-ecn-supported" and "supported".
        /// </summary>
        public const string TransportLayerAccurateEcnBleachedPath =
            TransportLayerEcnCodePrefix + "acc-ecn-bleached-path";

        public const string TransportLayerAccurateEcnBleachingDetected =
            TransportLayerEcnCodePrefix + "acc-ecn-bleaching-detected";

        public const string TransportLayerAccurateEcnCongestionDetected =
            TransportLayerEcnCodePrefix + "acc-ecn-congestion-detected";

        public const string TransportLayerAccurateEcnSupported =
            TransportLayerEcnCodePrefix + "acc-ecn-supported";

        public const string TransportLayerEcnBleachedPath =
            TransportLayerEcnCodePrefix + "bleached-path";

        public const string TransportLayerEcnCongestionDetected =
            TransportLayerEcnCodePrefix + "congestion-detected";

        public const string TransportLayerEcnNotSupported =
            TransportLayerEcnCodePrefix + "not-supported";

        /// <summary>
        /// Its tail also ends in "not-supported", like TransportLayerEcnNotSupported, so a suffix
        /// check must compare the whole tail after "ecn-code.".
        /// </summary>
        public const string TransportLayerEcnQuicVersionNotSupported =
            TransportLayerEcnCodePrefix + "quic-version-not-supported";

        public const string TransportLayerEcnSupported =
            TransportLayerEcnCodePrefix + "supported";
    }
}
