/*
 * Fills the error message and the destination location id of a traceroute results object from the
 * monitor results' OtherData, creating that object when none is passed in.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.TracerouteMapper.TypeConverters
{
    internal class MonitorResultsToTraceRouteTestResultsDataConverter : ITypeConverter<IMonitorTestResults, SyntheticNodeTraceRouteTestResultsData>
    {
        public SyntheticNodeTraceRouteTestResultsData Convert(IMonitorTestResults source, SyntheticNodeTraceRouteTestResultsData destination, ResolutionContext context)
        {
            // With no source data, the given destination is returned unchanged, which may be null.
            if (source == null || source.OtherData == null)
                return destination;

            if (destination == null)
                destination = new SyntheticNodeTraceRouteTestResultsData(true);

            if (source.OtherData.TryGetValue("common.results.error-details", out string errorDetails))
            {
                destination.ErrorMessage = errorDetails;
            }

            if (source.OtherData.TryGetValue("test.common.multi-test-node-id", out object multiTestNodeId))
            {
                var destId = System.Convert.ToInt32(multiTestNodeId);
                // Only positive ids are kept, so 0 or a negative id leaves
                // SyntheticLocationDestinationId as it was.
                if (destId > 0) destination.SyntheticLocationDestinationId = destId;
            }

            return destination;
        }
    }
}
