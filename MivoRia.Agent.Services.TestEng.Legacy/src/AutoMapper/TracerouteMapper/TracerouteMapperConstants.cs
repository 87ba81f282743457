/*
 * Holds three fixed lookup tables that turn traceroute result keys (strings under the
 * "cp-traceroute.results." prefix) into the enum values used by the result data objects: error
 * codes, TCP fallback reasons and the transport-layer ECN summary. Each table is filled once by
 * the static initializer and exposed as IReadOnlyDictionary. Lookups therefore match the exact
 * key, using the default case-sensitive string comparison. A key that is not listed has no entry,
 * so the indexer throws KeyNotFoundException while TryGetValue returns false.
 */
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.TracerouteMapper
{
    /// <summary>
    /// A namespace-level class with no access modifier is internal, so these shared tables are
    /// reachable only from within this assembly.
    /// </summary>
    static class TracerouteMapperConstants
    {
        /// <summary>
        /// Several keys map to the same code: the four address and reachability keys all yield
        /// ProtocolNotSupported, and hostname-too-long, invalid-host-address and resolution-failed
        /// all yield ConnectionFailed. A code therefore cannot be traced back to a single key; for
        /// example, "cp-traceroute.results.error.network-unreachable" gives ProtocolNotSupported,
        /// the same as "address-failure". All 13 keys must stay distinct, because a duplicate in
        /// the initializer throws ArgumentException when the type initializes.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, AvailableTraceRouteErrorCode> TraceRouteErrorsTable = new Dictionary<string, AvailableTraceRouteErrorCode>
        {
            { "cp-traceroute.results.error.address-failure", AvailableTraceRouteErrorCode.ProtocolNotSupported },
            { "cp-traceroute.results.error.destination-unreachable", AvailableTraceRouteErrorCode.ProtocolNotSupported },
            { "cp-traceroute.results.error.network-unreachable", AvailableTraceRouteErrorCode.ProtocolNotSupported },
            { "cp-traceroute.results.error.destination-unrecognized", AvailableTraceRouteErrorCode.ProtocolNotSupported },
            { "cp-traceroute.results.error.fallback-forbidden", AvailableTraceRouteErrorCode.FallbackRequiredButDisabled },
            { "cp-traceroute.results.error.missing-host", AvailableTraceRouteErrorCode.DomainNotFound },
            { "cp-traceroute.results.error.hostname-too-long", AvailableTraceRouteErrorCode.ConnectionFailed },
            { "cp-traceroute.results.error.invalid-host-address", AvailableTraceRouteErrorCode.ConnectionFailed },
            { "cp-traceroute.results.error.resolution-failed", AvailableTraceRouteErrorCode.ConnectionFailed },
            { "cp-traceroute.results.error.too-many-hops", AvailableTraceRouteErrorCode.TooManyHopsUsed },
            { "cp-traceroute.results.error.too-many-hop-failures", AvailableTraceRouteErrorCode.TooManyHopTimedOut },
            { "cp-traceroute.results.error.timeout", AvailableTraceRouteErrorCode.TimeOut },
            { "cp-traceroute.results.error.unknown", AvailableTraceRouteErrorCode.UnknownError }
        };

        /// <summary>
        /// Six keys under the fall-back-reason segment, including an explicit "unknown" key mapped
        /// to Unknown; a reason key absent from the table is not turned into Unknown by the table
        /// itself.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, TraceRouteData.TraceRouteFallbackReason> TraceRouteFallbackReasonsTable = new Dictionary<string, TraceRouteData.TraceRouteFallbackReason>()
        {
            { "cp-traceroute.results.fall-back-reason.cannot-complete-initial-tcp-handshake", TraceRouteData.TraceRouteFallbackReason.CannotCompleteHandshake },
            { "cp-traceroute.results.fall-back-reason.malformed-sack-option", TraceRouteData.TraceRouteFallbackReason.MalformedSackOption },
            { "cp-traceroute.results.fall-back-reason.missing-sack-option", TraceRouteData.TraceRouteFallbackReason.MissingSackOption },
            { "cp-traceroute.results.fall-back-reason.tcp-sack-not-permitted", TraceRouteData.TraceRouteFallbackReason.SackNotPermitted },
            { "cp-traceroute.results.fall-back-reason.unexpected-overlap-of-sack-intervals", TraceRouteData.TraceRouteFallbackReason.UnexpectedIntervalOverlap },
            { "cp-traceroute.results.fall-back-reason.unknown", TraceRouteData.TraceRouteFallbackReason.Unknown }
        };

        /// <summary>
        /// Each of the nine ECN summary keys maps to its own value, and the acc-ecn variants are
        /// separate keys. For example, "...ecn-code.supported" gives Supported while
        /// "...ecn-code.acc-ecn-supported" gives AccEcnSupported, so matching must use the whole
        /// key and never a suffix.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, AvailableTransportEcn> TraceRouteTransportLayerEcnSummaryCodeTable = new Dictionary<string, AvailableTransportEcn>
        {
            { "cp-traceroute.results.transport-layer.ecn-code.acc-ecn-bleached-path", AvailableTransportEcn.AccEcnBleachedPath },
            { "cp-traceroute.results.transport-layer.ecn-code.acc-ecn-bleaching-detected", AvailableTransportEcn.AccEcnBleaching },
            { "cp-traceroute.results.transport-layer.ecn-code.acc-ecn-congestion-detected", AvailableTransportEcn.AccEcnCongestionDetected },
            { "cp-traceroute.results.transport-layer.ecn-code.acc-ecn-supported", AvailableTransportEcn.AccEcnSupported },
            { "cp-traceroute.results.transport-layer.ecn-code.bleached-path", AvailableTransportEcn.BleachedPath },
            { "cp-traceroute.results.transport-layer.ecn-code.congestion-detected", AvailableTransportEcn.CongestionDetected },
            { "cp-traceroute.results.transport-layer.ecn-code.not-supported", AvailableTransportEcn.NotSupported },
            { "cp-traceroute.results.transport-layer.ecn-code.quic-version-not-supported", AvailableTransportEcn.QuicVersionNotSupported },
            { "cp-traceroute.results.transport-layer.ecn-code.supported", AvailableTransportEcn.Supported }
        };
    }
}
