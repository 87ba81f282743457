/*
 * Maps a synthetic node test's DSCP and ECN values onto trace-route data, and converts monitor
 * test results into trace-route data. Convert reads keyed values from the results' OtherData bag.
 * It turns string codes into enum values through three lookup tables. It then walks the step
 * results as hops, converting each one with PingDataMetricConverter and setting the destination
 * ping apart. Order matters in Convert: an invalid-url error on the first step returns early,
 * before any other field is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    [Obsolete("Either find another target type for mapping or rename the exposed classes.")]
    public class TraceRouteDataProfile : Profile
    {
        public override string ProfileName
        {
            get { return "TraceRouteDataProfile"; }
        }

        public TraceRouteDataProfile()
        {
            // A DscpValue of 255 becomes null, so 255 maps to null and 46 maps to 46. EcnValue is
            // passed through, with null staying null.
            CreateMap<SyntheticNodeTest, TraceRouteData>()
              .IgnoreAllMembers()
              .ForMember(dst => dst.DscpValue, opt => { opt.MapFrom(src => (src.DscpValue == 255) ? (byte?)null : src.DscpValue); })
              .ForMember(dst => dst.EcnValue, opt => opt.MapFrom(src => (src.EcnValue == null) ? null : src.EcnValue));
        }
    }

    [Obsolete("Either find another target type for mapping or rename the exposed classes.")]
    class TraceRouteDataMetricConverter
    {

        /// <summary>
        /// Several source strings collapse onto one code; for example, address-failure and
        /// network-unreachable both become DestinationUnreachable. A string missing from this table
        /// leaves ErrorCode at Unknown in Convert.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, AvailableTraceRouteErrorCode> TraceRouteErrorsTable =
            new Dictionary<string, AvailableTraceRouteErrorCode>
            {
                { "cp-traceroute.results.error.address-failure", AvailableTraceRouteErrorCode.DestinationUnreachable },
                { "cp-traceroute.results.error.destination-unreachable", AvailableTraceRouteErrorCode.DestinationUnreachable },
                { "cp-traceroute.results.error.network-unreachable", AvailableTraceRouteErrorCode.DestinationUnreachable },
                { "cp-traceroute.results.error.destination-unrecognized", AvailableTraceRouteErrorCode.DestinationUnreachable },
                { "cp-traceroute.results.error.fallback-forbidden", AvailableTraceRouteErrorCode.FallbackForbidden },
                { "cp-traceroute.results.error.missing-host", AvailableTraceRouteErrorCode.MissingHost },
                { "cp-traceroute.results.error.hostname-too-long", AvailableTraceRouteErrorCode.InvalidHost },
                { "cp-traceroute.results.error.invalid-host-address", AvailableTraceRouteErrorCode.InvalidHost },
                { "cp-traceroute.results.error.resolution-failed", AvailableTraceRouteErrorCode.InvalidHost },
                { "cp-traceroute.results.error.too-many-hops", AvailableTraceRouteErrorCode.TooManyHops },
                { "cp-traceroute.results.error.too-many-hop-failures", AvailableTraceRouteErrorCode.TooManyHopFailures },
                { "cp-traceroute.results.error.timeout", AvailableTraceRouteErrorCode.Timeout },
                { "cp-traceroute.results.error.unknown", AvailableTraceRouteErrorCode.Unknown},
            };

        /// <summary>
        /// A reported reason that is not in this table leaves FallbackReason at UnknownCode in
        /// Convert.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, TraceRouteData.TraceRouteFallbackReason> TraceRouteFallbackReasonsTable =
            new Dictionary<string, TraceRouteData.TraceRouteFallbackReason>
            {
                { "cp-traceroute.results.fall-back-reason.cannot-complete-initial-tcp-handshake", TraceRouteData.TraceRouteFallbackReason.CannotCompleteInitialTcpHandshakeCode },
                { "cp-traceroute.results.fall-back-reason.malformed-sack-option", TraceRouteData.TraceRouteFallbackReason.MalformedSackOptionCode },
                { "cp-traceroute.results.fall-back-reason.missing-sack-option", TraceRouteData.TraceRouteFallbackReason.MissingSackOptionCode },
                { "cp-traceroute.results.fall-back-reason.tcp-sack-not-permitted", TraceRouteData.TraceRouteFallbackReason.TcpSackNotPermittedCode },
                { "cp-traceroute.results.fall-back-reason.unexpected-overlap-of-sack-intervals", TraceRouteData.TraceRouteFallbackReason.UnexpectedOverlapOfSackIntervalsCode },
                { "cp-traceroute.results.fall-back-reason.unknown", TraceRouteData.TraceRouteFallbackReason.UnknownCode },
            };

        /// <summary>
        /// A matched summary code is stored as its byte cast in TransportLayerEcnId. An unmatched
        /// code leaves that field unchanged.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, AvailableTransportEcn> TraceRouteTransportLayerEcnSummaryCodeTable =
            new Dictionary<string, AvailableTransportEcn>
            {
                { "cp-traceroute.results.transport-layer.ecn-code.not-supported", AvailableTransportEcn.NotSupported },
                { "cp-traceroute.results.transport-layer.ecn-code.supported", AvailableTransportEcn.Supported },
                { "cp-traceroute.results.transport-layer.ecn-code.acc-ecn-supported", AvailableTransportEcn.AccECN },
                { "cp-traceroute.results.transport-layer.ecn-code.acc-ecn-bleaching-detected", AvailableTransportEcn.AccBleachingDetected },
                { "cp-traceroute.results.transport-layer.ecn-code.acc-ecn-congestion-detected", AvailableTransportEcn.AccCongestionDetected },
                { "cp-traceroute.results.transport-layer.ecn-code.congestion-detected", AvailableTransportEcn.CongestionDetected },
                { "cp-traceroute.results.transport-layer.ecn-code.quic-version-not-supported", AvailableTransportEcn.QuicVersionNotSupported },
                { "cp-traceroute.results.transport-layer.ecn-code.bleached-path", AvailableTransportEcn.BleachedPath },
                { "cp-traceroute.results.transport-layer.ecn-code.acc-ecn-bleached-path", AvailableTransportEcn.AccBleachedPath },
            };


        /// <summary>
        /// Returns null only when the results or their OtherData are null; otherwise it returns a
        /// new object. Each field below is set only when its key is present, so absent keys leave
        /// the TraceRouteData defaults in place.
        /// </summary>
        public static TraceRouteData Convert(IMonitorTestResults monitorTestResults, bool isTcpInsessionRequested)
        {
            if (monitorTestResults == null || monitorTestResults.OtherData == null)
            {
                return null;
            }

            TraceRouteData result = new TraceRouteData();
            // The first step stands for the destination, but only for the invalid-url check below.
            IStepResults destintation = monitorTestResults.StepResults.FirstOrDefault();

            // IsSackUsed starts as the requested flag and is cleared below if the results report a
            // fallback.
            result.IsSackUsed = isTcpInsessionRequested;

            string valueString;
            if (destintation != null)
            {
                // An invalid-url error on the first step short-circuits the method. The result
                // carries only IsSackUsed and ErrorCode, with no host, timing or hops.
                if (destintation.OtherData.TryGetValue<string>("common.results.error-code", out valueString))
                {
                    if (valueString.Equals("common.results.error.other.invalid-url"))
                    {
                        result.ErrorCode = AvailableTraceRouteErrorCode.InvalidHost;
                        return result;
                    }
                }
            }

            // The fallback reason is only examined when TCP in-session was requested. Any reported
            // reason, even an unrecognized one, clears IsSackUsed and starts at UnknownCode before
            // the table lookup.
            if (isTcpInsessionRequested &&
                monitorTestResults.OtherData.TryGetValue<string>("cp-traceroute.results.fall-back-reason", out valueString))
            {
                result.IsSackUsed = false;
                result.FallbackReason = TraceRouteData.TraceRouteFallbackReason.UnknownCode;
                TraceRouteData.TraceRouteFallbackReason key;
                if (TraceRouteFallbackReasonsTable.TryGetValue(valueString, out key))
                {
                    result.FallbackReason = key;
                }
            }

            // The mere presence of an error-code key sets ErrorCode to Unknown, and the table
            // lookup then refines it. For example, "cp-traceroute.results.error.timeout" gives
            // Timeout, and an unlisted string stays Unknown.
            if (monitorTestResults.OtherData.TryGetValue<string>("common.results.error-code", out valueString))
            {
                result.ErrorCode = AvailableTraceRouteErrorCode.Unknown;
                AvailableTraceRouteErrorCode errorCode;
                if (TraceRouteErrorsTable.TryGetValue(valueString, out errorCode))
                {
                    result.ErrorCode = errorCode;
                }
            }

            if (monitorTestResults.OtherData.TryGetValue<string>("common.results.host.name", out valueString))
            {
                result.Host = valueString;
            }

            if (monitorTestResults.OtherData.TryGetValue<IPAddress>("common.results.host.address", out IPAddress address))
            {
                result.Address = address;
            }

            // The Milliseconds value is cast to int for SpanMSec.
            if (monitorTestResults.OtherData.TryGetValue<Milliseconds>("cp-traceroute.results.duration.ms", out Milliseconds value))
            {
                result.SpanMSec = (int)value;
            }

            // DateTime.MinValue is skipped, so a stored default timestamp leaves TimestampUtc
            // untouched.
            if (monitorTestResults.OtherData.TryGetValue<DateTime>(
                    "cp-traceroute.results.timestamp", out DateTime dateTime) 
                && dateTime!= DateTime.MinValue)
            {
                result.TimestampUtc = dateTime;
            }

            // The value is read as object and converted, so any numeric type that System.Convert
            // accepts will work. ToUInt16 throws OverflowException outside 0..65535. The System
            // prefix is required because the class's own Convert method hides the type name.
            if (monitorTestResults.OtherData.TryGetValue("cp-traceroute.results.path-mss", out object maxSegmentSize))
            {
                result.MaxSegmentSize = System.Convert.ToUInt16(maxSegmentSize);
            }

            if (monitorTestResults.OtherData.TryGetValue("cp-traceroute.results.path-mtu", out object pathMtu))
            {
                // ToInt32 converts likewise and throws OverflowException for values outside the
                // int range.
                result.PathMtu = System.Convert.ToInt32(pathMtu);
            }

            if (monitorTestResults.OtherData.TryGetValue<bool>("cp-traceroute.results.path-mtu-reliability", out bool mtuReliability))
            {
                result.IsMtuReliable = mtuReliability;
            }

            // Null, empty or whitespace codes are skipped. So are codes missing from the table,
            // and in both cases TransportLayerEcnId keeps its prior value.
            if (monitorTestResults.OtherData.TryGetValue<string>("cp-traceroute.results.transport-layer.ecn-summary-code", out string ecnCode)
                && !string.IsNullOrWhiteSpace(ecnCode))
            {
                if (TraceRouteTransportLayerEcnSummaryCodeTable.TryGetValue(ecnCode, out AvailableTransportEcn availableTransportEcn))
                {
                    result.TransportLayerEcnId = (byte)availableTransportEcn;
                }
            }

            // The result is passed in so that GetPingData can set DestinationPing on it while it
            // builds the hop list.
            result.ListPingReplyData = GetPingData(monitorTestResults.StepResults, result);

            return result;
        }

        /// <summary>
        /// Converts every step in order. Steps flagged as the destination ping go to
        /// destination.DestinationPing; if several are flagged, the last one wins. All other steps
        /// go into the list. For example, three steps with only the last flagged give a two-item
        /// list plus DestinationPing.
        /// </summary>
        private static List<PingData> GetPingData(IReadOnlyList<IStepResults> hops, TraceRouteData destination)
        {
            List<PingData> result = new List<PingData>();

            foreach (IStepResults hop in hops)
            {
                bool isDestinationPing = false;
                // A null OtherData or a missing key leaves the flag false, so the step counts as
                // an ordinary hop. The null-conditional call avoids a throw when OtherData is
                // null.
                hop.OtherData?.TryGetValue<bool>("cp-traceroute.results.is-destination-ping", out isDestinationPing);
                PingData pingData = PingDataMetricConverter.Convert(hop, isDestinationPing);
                if (isDestinationPing)
                {
                    destination.DestinationPing = pingData;
                }
                else
                {
                    result.Add(pingData);
                }
            }
            // Returns null rather than an empty list. For example, a single step that is flagged
            // as the destination ping yields null.
            return result.Count > 0 ? result : null;
        }


    }
}
