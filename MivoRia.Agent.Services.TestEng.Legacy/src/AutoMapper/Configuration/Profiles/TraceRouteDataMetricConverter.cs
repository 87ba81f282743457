/*
 * Builds a TraceRouteData from traceroute monitor results by reading keyed entries from OtherData
 * and translating driver code strings into agent enums through lookup tables. Convert returns null
 * when the results or their OtherData are null. It returns early, carrying only INVALID_URL, when
 * the first step result reports an invalid URL. Otherwise it fills the fallback, error, host,
 * address, duration, timestamp, MSS and MTU fields from whichever entries are present, leaving
 * absent ones at their defaults. Finally it hands every step result to GetPingData, which turns
 * each into PingData and separates the destination ping from the per-hop list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    [Obsolete]
    internal class TraceRouteDataMetricConverter
    {
        /// <summary>
        /// Several driver errors share one agent code; for example, address-failure and
        /// network-unreachable both give UNKNOWN_DNS_ERROR. Codes not listed here end up as
        /// UNKNOWN_ERROR in Convert.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, AvailableTraceRouteErrorCode> TraceRouteErrorsTable =
            new Dictionary<string, AvailableTraceRouteErrorCode>
            {
                {"cp-traceroute.results.error.address-failure", AvailableTraceRouteErrorCode.UNKNOWN_DNS_ERROR},
                {"cp-traceroute.results.error.destination-unreachable", AvailableTraceRouteErrorCode.UNKNOWN_DNS_ERROR},
                {"cp-traceroute.results.error.network-unreachable", AvailableTraceRouteErrorCode.UNKNOWN_DNS_ERROR},
                {"cp-traceroute.results.error.destination-unrecognized", AvailableTraceRouteErrorCode.UNKNOWN_DNS_ERROR},
                {"cp-traceroute.results.error.fallback-forbidden", AvailableTraceRouteErrorCode.SACK_TRACEROUTE_NOT_LOADED},
                {"cp-traceroute.results.error.missing-host", AvailableTraceRouteErrorCode.INVALID_INPUT},
                {"cp-traceroute.results.error.hostname-too-long", AvailableTraceRouteErrorCode.INVALID_URL},
                {"cp-traceroute.results.error.invalid-host-address", AvailableTraceRouteErrorCode.INVALID_URL},
                {"cp-traceroute.results.error.resolution-failed", AvailableTraceRouteErrorCode.INVALID_URL},
                {"cp-traceroute.results.error.too-many-hops", AvailableTraceRouteErrorCode.MAX_HOP},
                {"cp-traceroute.results.error.too-many-hop-failures", AvailableTraceRouteErrorCode.MAX_FAILED_HOPS},
                {"cp-traceroute.results.error.timeout", AvailableTraceRouteErrorCode.TIMEOUT},
                {"cp-traceroute.results.error.unknown", AvailableTraceRouteErrorCode.UNKNOWN_ERROR},
            };

        /// <summary>
        /// Fallback reason strings not listed here are reported as Unknown.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, TraceRouteData.TraceRouteFallbackReason> TraceRouteFallbackReasonsTable =
            new Dictionary<string, TraceRouteData.TraceRouteFallbackReason>
            {
                {"cp-traceroute.results.fall-back-reason.cannot-complete-initial-tcp-handshake", TraceRouteData.TraceRouteFallbackReason.CannotCompleteHandshake},
                {"cp-traceroute.results.fall-back-reason.malformed-sack-option", TraceRouteData.TraceRouteFallbackReason.MalformedSackOption},
                {"cp-traceroute.results.fall-back-reason.missing-sack-option", TraceRouteData.TraceRouteFallbackReason.MissingSackOption},
                {"cp-traceroute.results.fall-back-reason.tcp-sack-not-permitted", TraceRouteData.TraceRouteFallbackReason.SackNotPermitted },
                {"cp-traceroute.results.fall-back-reason.unexpected-overlap-of-sack-intervals", TraceRouteData.TraceRouteFallbackReason.UnexpectedIntervalOverlap },
                {"cp-traceroute.results.fall-back-reason.unknown", TraceRouteData.TraceRouteFallbackReason.Unknown },
            };

        private static readonly IReadOnlyDictionary<string, AvailableTransportEcn> TraceRouteTransportLayerEcnSummaryCodeTable =
            new Dictionary<string, AvailableTransportEcn>
            {
                {"cp-traceroute.results.transport-layer.ecn-code.acc-ecn-bleached-path", AvailableTransportEcn.ASSUMED_ACC_ECN_PATH_BLEACHING},
                {"cp-traceroute.results.transport-layer.ecn-code.acc-ecn-bleaching-detected", AvailableTransportEcn.PATH_BLEACHING},
                {"cp-traceroute.results.transport-layer.ecn-code.acc-ecn-congestion-detected", AvailableTransportEcn.END_TO_END_CONGESTION},
                {"cp-traceroute.results.transport-layer.ecn-code.acc-ecn-supported", AvailableTransportEcn.ACC_ECN_SUPPORTED},
                {"cp-traceroute.results.transport-layer.ecn-code.bleached-path", AvailableTransportEcn.ASSUMED_PATH_BLEACHING},
                {"cp-traceroute.results.transport-layer.ecn-code.congestion-detected", AvailableTransportEcn.ASSUMED_CONGESTION},
                {"cp-traceroute.results.transport-layer.ecn-code.not-supported", AvailableTransportEcn.UNSUPPORTED},
                {"cp-traceroute.results.transport-layer.ecn-code.quic-version-not-supported", AvailableTransportEcn.QUIC_VERSION_NOT_SUPPORTED},
                {"cp-traceroute.results.transport-layer.ecn-code.supported", AvailableTransportEcn.SUPPORTED},
            };

        /// <summary>
        /// isTcpInsessionRequested sets IsSackUsed at the start and turns on fallback handling. A
        /// recorded fallback reason later clears IsSackUsed.
        /// </summary>
        public static TraceRouteData Convert(IMonitorTestResults monitorTestResults, bool isTcpInsessionRequested)
        {
            if (monitorTestResults == null ||
                monitorTestResults.OtherData == null)
            {
                return null;
            }

            var destinationTraceRoute = new TraceRouteData();

            // Takes the first step result, or null when there are none. It is only checked for the
            // invalid-URL error code.
            var lastStepResults = monitorTestResults.StepResults.FirstOrDefault();
            
            destinationTraceRoute.IsSackUsed = isTcpInsessionRequested;

            // An invalid URL ends conversion here. The result carries only the error code and
            // IsSackUsed, with no host, timing or ping data.
            if (lastStepResults?.OtherData != null && 
                lastStepResults.OtherData.TryGetValue("common.results.error-code", out string driverNativeError) &&
                driverNativeError.Equals("common.results.error.other.invalid-url"))
            {
                destinationTraceRoute.ErrorCode = AvailableTraceRouteErrorCode.INVALID_URL;

                return destinationTraceRoute;
            }

            // Any fallback entry means SACK was not used in the end. The reason defaults to
            // Unknown and is replaced when the table knows the string.
            if (isTcpInsessionRequested &&
                monitorTestResults.OtherData.TryGetValue("cp-traceroute.results.fall-back-reason", out string fallbackReason))
            {
                destinationTraceRoute.IsSackUsed = false;
                destinationTraceRoute.FallbackReason = TraceRouteData.TraceRouteFallbackReason.Unknown;

                if (TraceRouteFallbackReasonsTable.TryGetValue(fallbackReason, out var converted))
                {
                    destinationTraceRoute.FallbackReason = converted;
                }
            }

            // Any error-code entry marks the result as failed. For example,
            // cp-traceroute.results.error.timeout becomes TIMEOUT, and an unlisted code becomes
            // UNKNOWN_ERROR.
            if (monitorTestResults.OtherData.TryGetValue("common.results.error-code", out string driverNativeTracerouteError))
            {
                destinationTraceRoute.ErrorCode = AvailableTraceRouteErrorCode.UNKNOWN_ERROR;

                if (TraceRouteErrorsTable.TryGetValue(driverNativeTracerouteError, out var agentTracerouteError))
                {
                    destinationTraceRoute.ErrorCode = agentTracerouteError;
                }
            }

            if (monitorTestResults.OtherData.TryGetValue("common.results.host.name", out string host))
            {
                destinationTraceRoute.Host = host;
            }

            if (monitorTestResults.OtherData.TryGetValue("common.results.host.address", out System.Net.IPAddress address))
            {
                destinationTraceRoute.Address = address;
            }

            if (monitorTestResults.OtherData.TryGetValue("cp-traceroute.results.duration.ms", out Agent.Domain.ValueTypes.Time.Milliseconds spanMSec))
            {
                destinationTraceRoute.SpanMSec = (int)spanMSec;
            }

            // DateTime.MinValue counts as no timestamp, so TimestampUtc keeps its default.
            if (monitorTestResults.OtherData.TryGetValue("cp-traceroute.results.timestamp", out DateTime timestamp) &&
                timestamp != DateTime.MinValue)
            {
                destinationTraceRoute.TimestampUtc = timestamp;
            }

            // The value arrives untyped. Convert.ToUInt16 accepts any convertible number or
            // numeric string and throws if the value does not fit 0 to 65535.
            if (monitorTestResults.OtherData.TryGetValue("cp-traceroute.results.path-mss", out object pathMss))
            {
                destinationTraceRoute.MaxSegmentSize = System.Convert.ToUInt16(pathMss);
            }

            // The MTU value is also untyped and is converted to int, which throws for values
            // outside the Int32 range.
            if (monitorTestResults.OtherData.TryGetValue("cp-traceroute.results.path-mtu", out object pathMtu))
            {
                destinationTraceRoute.PathMtu = System.Convert.ToInt32(pathMtu);
            }

            if (monitorTestResults.OtherData.TryGetValue("cp-traceroute.results.path-mtu-reliability", out bool isMtuReliable))
            {
                destinationTraceRoute.IsMtuReliable = isMtuReliable;
            }

            if (monitorTestResults.OtherData.TryGetValue("cp-traceroute.results.transport-layer.ecn-summary-code", out string ecnSummaryCode))
            {
                if (!string.IsNullOrWhiteSpace(ecnSummaryCode) &&
                    TraceRouteTransportLayerEcnSummaryCodeTable.TryGetValue(ecnSummaryCode, out var convertedEcnSummaryCode))
                {
                    // THIS IS NOT GOING TO LEGACY ERRORS CODE
                }
            }

            // Runs even when an error code was set above, and it also sets DestinationPing on the
            // result.
            destinationTraceRoute.ListPingReplyData = GetPingData(monitorTestResults.StepResults, destinationTraceRoute);

            return destinationTraceRoute;
        }

        /// <summary>
        /// Treats each step result as one hop. Hops flagged as the destination ping go to
        /// destination.DestinationPing, with a later one overwriting an earlier one, and all others
        /// are kept in order. Returns null instead of an empty list when there are no ordinary
        /// hops.
        /// </summary>
        private static List<PingData>? GetPingData(IReadOnlyList<IStepResults> hops, TraceRouteData destination)
        {
            var pingDataPerHop = new List<PingData>();

            foreach (var hop in hops)
            {
                bool isDestinationPing = false;
                // With no OtherData, the lookup is skipped and the hop counts as not the
                // destination.
                hop.OtherData?.TryGetValue("cp-traceroute.results.is-destination-ping", out isDestinationPing);

                var pingData = PingDataMetricConverter.Convert(hop, isDestinationPing);

                if (isDestinationPing)
                {
                    destination.DestinationPing = pingData;
                }
                else
                {
                    pingDataPerHop.Add(pingData);
                }
            }

            return pingDataPerHop.Count > 0 ? pingDataPerHop : null;
        }
    }
}
