/*
 * Copies the error details and a multi-test node id from a monitor result's OtherData into the
 * traceroute results DTO, creating the DTO when AutoMapper supplies none.
 */
using AutoMapper;

using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;

using System;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.TracerouteMapper.TypeConverters
{
    /// <summary>
    /// Defines type converter for the <see cref="IMonitorTestResults" /> to <see cref="SyntheticNodeTraceRouteTestResultsData" />.
    /// </summary>
    internal class MonitorResultsToTraceRouteTestResultsDataConverter : ITypeConverter<IMonitorTestResults, SyntheticNodeTraceRouteTestResultsData>
    {
        public SyntheticNodeTraceRouteTestResultsData Convert(
            IMonitorTestResults source, 
            SyntheticNodeTraceRouteTestResultsData destination, 
            ResolutionContext context)
        {
            // When there is no source or no OtherData, the destination is returned exactly as
            // given, which may be null.
            if (source == null || source.OtherData == null)
            {
                return destination;
            }

            if (destination == null)
            {
                destination = new SyntheticNodeTraceRouteTestResultsData(true);
            }

            if (source.OtherData.TryGetValue("common.results.error-details", out string errorMessage))
            {
                destination.ErrorMessage = errorMessage;
            }

            if (source.OtherData.TryGetValue(
                "test.common.multi-test-node-id",
                out object multiTestLocationIdAsObject))
            {
                // Convert.ToInt32 accepts a boxed long 42 or the string "42" and returns 42. A
                // null object gives 0, and non-numeric or out-of-range values throw.
                var multiTestLocationId = System.Convert.ToInt32(multiTestLocationIdAsObject);

                // An id of zero or less is treated as absent, and any existing
                // SyntheticLocationDestinationId is kept.
                if (multiTestLocationId > 0)
                {
                    destination.SyntheticLocationDestinationId = multiTestLocationId;
                }
            }

            return destination;
        }
    }
}
