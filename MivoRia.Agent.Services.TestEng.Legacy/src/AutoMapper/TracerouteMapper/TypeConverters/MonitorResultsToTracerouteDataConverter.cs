/*
 * Turns one monitor run's results into a TraceRouteData. It reads typed values out of the run's
 * OtherData and maps textual codes through the TracerouteMapperConstants tables. It then hands the
 * step results to the mapper, which fills the destination ping and the list of ping replies on the
 * same object. A first step reporting an invalid URL ends the conversion early with only the error
 * code set. Each optional key is assigned only when present, so values already on a passed-in
 * destination survive when a key is missing.
 */
using System;
using System.Linq;
using System.Net;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.TracerouteMapper.TypeConverters
{
    internal class MonitorResultsToTracerouteDataConverter : ITypeConverter<IMonitorTestResults, TraceRouteData>
    {
        /// <summary>
        /// Convert the IMonitorTestResults object to a TraceRouteData object. Also map the step results into the TraceRouteData's ping reply data.
        /// </summary>
        /// <param name="source">MonitoringResults object</param>
        /// <param name="destination">Destination object. In this case it should be null, as the mapper will create a new object.</param>
        /// <param name="context">Mapper context</param>
        /// <returns>The tracerouteData result</returns>
        public TraceRouteData Convert(IMonitorTestResults source, TraceRouteData destination,
            ResolutionContext context)
        {
            // Unlike the other converters, this returns null rather than the destination when the
            // source has no OtherData.
            if (source == null || source.OtherData == null)
                return null;

            if (destination == null)
                destination = new TraceRouteData();

            var stepResult = source.StepResults?.FirstOrDefault();
            // An invalid-URL error on the first step takes precedence: ProxyInvalidUrl is set, and
            // the method returns before any other field or the step results are mapped.
            if (stepResult != null && stepResult.OtherData.TryGetValue(Common.Core.Monitors.MonitorResultsDataKeys.Common.CommonErrorCodeAttribute, out string errorCode) &&
                errorCode.Equals(Common.Core.Monitors.MonitorResultsDataKeys.Common.CommonErrorInvalidUrl))
            {
                destination.ErrorCode = Hawk.Common.Interfaces.DataObjects.AvailableTraceRouteErrorCode.ProxyInvalidUrl;
                return destination;
            }

            // The fallback applies only when the destination arrived with IsSackUsed already true,
            // for example from the SyntheticNodeTest map. SACK is then switched off and the reason
            // is looked up, with unknown text left as Unknown.
            if (destination.IsSackUsed &&
                source.OtherData.TryGetValue(Common.Core.Monitors.MonitorResultsDataKeys.TracerouteCmd.TraceRouteCmdFallBackReason, out string traceRouteCmdFallBackReason))
            {
                destination.IsSackUsed = false;
                destination.FallbackReason = TraceRouteData.TraceRouteFallbackReason.Unknown;
                if (TracerouteMapperConstants.TraceRouteFallbackReasonsTable.TryGetValue(traceRouteCmdFallBackReason, out var fallbackReason))
                    destination.FallbackReason = fallbackReason;
            }

            // Any test-level error code marks an error, and codes absent from the table become
            // OtherError.
            if (source.OtherData.TryGetValue(Common.Core.Monitors.MonitorResultsDataKeys.Common.CommonErrorCodeAttribute, out string commonErrorCode))
            {
                destination.ErrorCode = Hawk.Common.Interfaces.DataObjects.AvailableTraceRouteErrorCode.OtherError;
                if (TracerouteMapperConstants.TraceRouteErrorsTable.TryGetValue(commonErrorCode, out var availableTracerouteErrorCode))
                    destination.ErrorCode = availableTracerouteErrorCode;
            }

            if (source.OtherData.TryGetValue(Common.Core.Monitors.MonitorResultsDataKeys.Common.CommonHostName,
                out string hostname))
            {
                destination.Host = hostname;
            }

            if (source.OtherData.TryGetValue(Common.Core.Monitors.MonitorResultsDataKeys.Common.CommonHostAddress, out IPAddress address))
            {
                destination.Address = address;
            }

            if (source.OtherData.TryGetValue(Common.Core.Monitors.MonitorResultsDataKeys.TracerouteCmd.TraceRouteCmdDuaration,
                out Agent.Domain.ValueTypes.Time.Milliseconds durationMs))
            {
                destination.SpanMSec = (int)durationMs;
            }

            // DateTime.MinValue is treated as no timestamp and leaves TimestampUtc unchanged.
            if (source.OtherData.TryGetValue(Common.Core.Monitors.MonitorResultsDataKeys.TracerouteCmd.TraceRouteCmdDateTime,
                out DateTime timestampUtc) && timestampUtc != DateTime.MinValue)
            {
                destination.TimestampUtc = timestampUtc;
            }

            if (source.OtherData.TryGetValue(Common.Core.Monitors.MonitorResultsDataKeys.TracerouteCmd.TraceRouteCmdMaxSegmentSize, out var maxSegmentSize))
            {
                // Convert.ToUInt16 throws OverflowException for values outside 0 to 65535, so a
                // stored 70000 makes the conversion fail instead of being clipped.
                destination.MaxSegmentSize = System.Convert.ToUInt16(maxSegmentSize);
            }

            if (source.OtherData.TryGetValue(Common.Core.Monitors.MonitorResultsDataKeys.TracerouteCmd.TraceRouteCmdPathMtu, out var pathMtu))
            {
                destination.PathMtu = System.Convert.ToInt32(pathMtu);
            }

            if (source.OtherData.TryGetValue(Common.Core.Monitors.MonitorResultsDataKeys.TracerouteCmd.TraceRouteCmdIsReliablePathMtu, out bool isMtuReliable))
            {
                destination.IsMtuReliable = isMtuReliable;
            }

            // A blank summary code is skipped, and a code missing from the table leaves
            // TransportLayerEcnId as it was.
            if (source.OtherData.TryGetValue(Common.Core.Monitors.MonitorResultsDataKeys.TracerouteCmd.TraceRouteCmdTransportLayerEcnId, out string transportLayerEcnSummaryCode) && !string.IsNullOrWhiteSpace(transportLayerEcnSummaryCode))
            {
                if (TracerouteMapperConstants.TraceRouteTransportLayerEcnSummaryCodeTable.TryGetValue(transportLayerEcnSummaryCode, out var transportEcn))
                {
                    destination.TransportLayerEcnId = (byte)transportEcn;
                }
            }

            // Runs last and writes onto the same object; the step-list converter changes only
            // DestinationPing and ListPingReplyData, and leaves the destination untouched when
            // there are no steps.
            context.Mapper.Map(source.StepResults, destination);

            return destination;
        }
    }
}
