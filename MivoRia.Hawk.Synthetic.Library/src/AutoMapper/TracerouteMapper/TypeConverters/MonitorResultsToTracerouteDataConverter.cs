/*
 * Fills a TraceRouteData from a monitor's test results by reading typed entries from OtherData. It
 * translates error, fallback and ECN strings through TracerouteMapperConstants, then maps the step
 * list onto the same object to add hop and destination pings. An invalid-url error on the first
 * step ends the conversion early with HostNameTooLong. The SACK branch reads IsSackUsed from the
 * incoming destination, so that object has to be populated beforehand.
 */
using AutoMapper;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;

using System;
using System.Linq;
using System.Net;

using static MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.TraceRouteData;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.TracerouteMapper.TypeConverters
{
    /// <summary>
    /// Defines type converter for the <see cref="IMonitorTestResults" /> to TrecerouteData.
    /// </summary>
    internal class MonitorResultsToTracerouteDataConverter : ITypeConverter<IMonitorTestResults, TraceRouteData>
    {
        public TraceRouteData Convert(
            IMonitorTestResults source,
            TraceRouteData destination,
            ResolutionContext context)
        {
            // Unlike the results DTO converter, this one returns null here even if a destination
            // was passed in.
            if (source == null || source.OtherData == null)
            {
                return null;
            }

            if (destination == null)
            {
                destination = new TraceRouteData();
            }

            // FirstOrDefault gives null for an empty step list, which skips the invalid-url check.
            var stepResults = source.StepResults.FirstOrDefault();

            if (stepResults != null
                && stepResults.OtherData.TryGetValue(
                    "common.results.error-code",
                    out string errorCode)
                && errorCode.Equals("common.results.error.other.invalid-url"))
            {
                destination.ErrorCode = AvailableTraceRouteErrorCode.HostNameTooLong;
                // This early return skips every later field and the step mapping, so the host,
                // timings and pings stay as they were.
                return destination;
            }

            if (destination.IsSackUsed
                && source.OtherData.TryGetValue(
                    "cp-traceroute.results.fall-back-reason",
                    out string fallbackReason))
            {
                // A reported fallback means SACK was not in effect after all. The reason starts as
                // Unknown and changes only when the table knows the string.
                destination.IsSackUsed = false;
                destination.FallbackReason = TraceRouteFallbackReason.Unknown;
                if (TracerouteMapperConstants.TraceRouteFallbackReasonsTable.TryGetValue(
                    fallbackReason,
                    out TraceRouteFallbackReason tableFallbackReason))
                {
                    destination.FallbackReason = tableFallbackReason;
                }                
            }

            if (source.OtherData.TryGetValue("common.results.error-code", out string errorCodeOld))
            {
                // Any error code marks the result as failed. A code the table lacks stays
                // CannotBeParsed, while a known one such as "cp-traceroute.results.error.timeout"
                // becomes TracerouteTimeOut.
                destination.ErrorCode = AvailableTraceRouteErrorCode.CannotBeParsed;
                if (TracerouteMapperConstants.TraceRouteErrorsTable.TryGetValue(
                    errorCodeOld,
                    out AvailableTraceRouteErrorCode tableErrorCode))
                {
                    destination.ErrorCode = tableErrorCode;
                }
            }

            if (source.OtherData.TryGetValue("common.results.host.name", out string host))
            {
                destination.Host = host;
            }

            if (source.OtherData.TryGetValue("common.results.host.address", out IPAddress address))
            {
                destination.Address = address;
            }

            if (source.OtherData.TryGetValue("cp-traceroute.results.duration.ms", out Milliseconds spanMSec))
            {
                destination.SpanMSec = (int)spanMSec;
            }

            // DateTime.MinValue is treated as "no timestamp", and the existing TimestampUtc is
            // kept.
            if (source.OtherData.TryGetValue("cp-traceroute.results.timestamp", out DateTime timestamp)
                && timestamp != DateTime.MinValue)
            {
                destination.TimestampUtc = timestamp;
            }

            if (source.OtherData.TryGetValue("cp-traceroute.results.path-mss", out object maximumSegmentSize))
            {
                // ToUInt16 throws OverflowException outside 0 to 65535, for example for a negative
                // MSS.
                destination.MaxSegmentSize = System.Convert.ToUInt16(maximumSegmentSize);
            }

            if (source.OtherData.TryGetValue("cp-traceroute.results.path-mtu", out object pathMtu))
            {
                destination.PathMtu = System.Convert.ToInt32(pathMtu);
            }

            if (source.OtherData.TryGetValue("cp-traceroute.results.path-mtu-reliability", out bool isMtuReliable))
            {
                destination.IsMtuReliable = isMtuReliable;
            }

            // Blank codes are skipped before the lookup. Codes not in the table leave
            // TransportLayerEcnId untouched.
            if (source.OtherData.TryGetValue(
                "cp-traceroute.results.transport-layer.ecn-summary-code",
                out string ecnSummaryCodeString)
                && !string.IsNullOrWhiteSpace(ecnSummaryCodeString)
                && TracerouteMapperConstants.TraceRouteTransportLayerEcnSummaryCodeTable
                    .TryGetValue(ecnSummaryCodeString, out var transportLayerEcnSummaryCode))
            {
                destination.TransportLayerEcnId = (byte)transportLayerEcnSummaryCode;
            }

            // Runs last so that the step list converter adds DestinationPing and ListPingReplyData
            // to this same object after the top-level fields are set.
            context.Mapper.Map(source.StepResults, destination);

            return destination;
        }
    }
}
