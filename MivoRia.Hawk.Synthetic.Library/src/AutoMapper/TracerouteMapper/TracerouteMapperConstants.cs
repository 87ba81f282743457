/*
 * Provides three read-only lookup tables that MonitorResultsToTracerouteDataConverter uses to turn
 * traceroute result strings into enum values: error codes, SACK fallback reasons and
 * transport-layer ECN summary codes. Lookups use the Dictionary default comparer, which is
 * case-sensitive and ordinal. When a string is missing, the converter decides the outcome. An
 * error falls back to CannotBeParsed, a fallback reason falls back to Unknown, and an unknown ECN
 * code leaves its field unchanged.
 */
using System.Collections.Generic;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using static MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.TraceRouteData;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.TracerouteMapper
{
    /// <summary>
    /// Defines constants for the Traceroute mapper.
    /// </summary>
    internal static class TracerouteMapperConstants
    {
        /// <summary>
        /// The mapping is many-to-one. Four reachability failures collapse into
        /// CannotConnectToRemote, and invalid-host-address and resolution-failed share
        /// HostNameTooLong with hostname-too-long. The "unknown" entry maps to CannotBeParsed,
        /// which is also what the converter assigns to any unlisted code, so the two cannot be told
        /// apart afterwards. The generic invalid-url code is absent here because the converter
        /// checks it separately on the first step's data.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, AvailableTraceRouteErrorCode> TraceRouteErrorsTable =
            new Dictionary<string, AvailableTraceRouteErrorCode>
            {
                { "cp-traceroute.results.error.address-failure", AvailableTraceRouteErrorCode.CannotConnectToRemote },
                { "cp-traceroute.results.error.destination-unreachable", AvailableTraceRouteErrorCode.CannotConnectToRemote },
                { "cp-traceroute.results.error.network-unreachable", AvailableTraceRouteErrorCode.CannotConnectToRemote },
                { "cp-traceroute.results.error.destination-unrecognized", AvailableTraceRouteErrorCode.CannotConnectToRemote },
                { "cp-traceroute.results.error.fallback-forbidden", AvailableTraceRouteErrorCode.FallbackIsForbidden },
                { "cp-traceroute.results.error.missing-host", AvailableTraceRouteErrorCode.MissingHost },
                { "cp-traceroute.results.error.hostname-too-long", AvailableTraceRouteErrorCode.HostNameTooLong },
                { "cp-traceroute.results.error.invalid-host-address", AvailableTraceRouteErrorCode.HostNameTooLong },
                { "cp-traceroute.results.error.resolution-failed", AvailableTraceRouteErrorCode.HostNameTooLong },
                { "cp-traceroute.results.error.too-many-hops", AvailableTraceRouteErrorCode.TracerouteTooManyHops },
                { "cp-traceroute.results.error.too-many-hop-failures", AvailableTraceRouteErrorCode.TracerouteTooManyFailures },
                { "cp-traceroute.results.error.timeout", AvailableTraceRouteErrorCode.TracerouteTimeOut },
                { "cp-traceroute.results.error.unknown", AvailableTraceRouteErrorCode.CannotBeParsed }
            };

        /// <summary>
        /// Consulted only when SACK was requested and a fall-back reason string is present. The
        /// converter presets Unknown, so both the explicit "unknown" entry and any unlisted reason
        /// end up as Unknown.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, TraceRouteFallbackReason> TraceRouteFallbackReasonsTable =
            new Dictionary<string, TraceRouteFallbackReason>
            {
                { "cp-traceroute.results.fall-back-reason.cannot-complete-initial-tcp-handshake", TraceRouteFallbackReason.TcpHandshakeError},
                { "cp-traceroute.results.fall-back-reason.malformed-sack-option", TraceRouteFallbackReason.MalformedSackOption},
                { "cp-traceroute.results.fall-back-reason.missing-sack-option", TraceRouteFallbackReason.MissingSackOption},
                { "cp-traceroute.results.fall-back-reason.tcp-sack-not-permitted", TraceRouteFallbackReason.SackNotPermitted},
                { "cp-traceroute.results.fall-back-reason.unexpected-overlap-of-sack-intervals", TraceRouteFallbackReason.OverlapOfSackIntervals},
                { "cp-traceroute.results.fall-back-reason.unknown", TraceRouteFallbackReason.Unknown}
            };

        /// <summary>
        /// The converter casts the matched value to byte for TransportLayerEcnId, so each member
        /// used here has to fit in 0 to 255, or the cast wraps it. The "supported" code maps to
        /// PassedTheEcnTest, not to a member with the same name. Blank and unlisted codes leave
        /// TransportLayerEcnId unchanged.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, AvailableTransportEcn> TraceRouteTransportLayerEcnSummaryCodeTable =
            new Dictionary<string, AvailableTransportEcn>
            {
                { "cp-traceroute.results.transport-layer.ecn-code.acc-ecn-bleached-path", AvailableTransportEcn.AccEcnBleachedPath },
                { "cp-traceroute.results.transport-layer.ecn-code.acc-ecn-bleaching-detected", AvailableTransportEcn.AccEcnBleachingDetected },
                { "cp-traceroute.results.transport-layer.ecn-code.acc-ecn-congestion-detected", AvailableTransportEcn.AccEcnCongestionDetected },
                { "cp-traceroute.results.transport-layer.ecn-code.acc-ecn-supported", AvailableTransportEcn.AccEcnSupported },
                { "cp-traceroute.results.transport-layer.ecn-code.bleached-path", AvailableTransportEcn.BleachedPath },
                { "cp-traceroute.results.transport-layer.ecn-code.congestion-detected", AvailableTransportEcn.CongestionDetected },
                { "cp-traceroute.results.transport-layer.ecn-code.not-supported", AvailableTransportEcn.NotSupported },
                { "cp-traceroute.results.transport-layer.ecn-code.quic-version-not-supported", AvailableTransportEcn.QuicVersionNotSupported },
                { "cp-traceroute.results.transport-layer.ecn-code.supported", AvailableTransportEcn.PassedTheEcnTest }
            };
    }
}
