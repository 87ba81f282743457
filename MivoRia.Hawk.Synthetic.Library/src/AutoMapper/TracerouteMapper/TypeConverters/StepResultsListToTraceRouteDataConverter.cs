/*
 * Splits a list of step results into the destination ping and the ordinary hop pings of a
 * TraceRouteData. Each step is turned into PingData through the configured mapper.
 */
using AutoMapper;

using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;

using System.Collections.Generic;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.TracerouteMapper.TypeConverters
{
    /// <summary>
    /// Defines type converter for the <see cref="IReadOnlyList{IStepResults}" /> to <see cref="TraceRouteData"/>.
    /// </summary>
    internal class StepResultsListToTraceRouteDataConverter :
        ITypeConverter<IReadOnlyList<IStepResults>, TraceRouteData>
    {
        public TraceRouteData Convert(
            IReadOnlyList<IStepResults> source, 
            TraceRouteData destination, 
            ResolutionContext context)
        {
            // A null or empty list returns the destination unchanged, possibly null, and existing
            // ping fields are not touched.
            if (source == null || source.Count == 0)
            {
                return destination;
            }

            if (destination == null)
            {
                destination = new TraceRouteData();
            }

            var pings = new List<PingData>();

            foreach (var step in source)
            {
                // The lookup result is ignored, so a step counts as a hop unless the out value
                // comes back true.
                step.OtherData.TryGetValue(
                    "cp-traceroute.results.is-destination-ping",
                    out bool isDestinationPing);

                var pingData = context.Mapper.Map<IStepResults, PingData>(step);

                if (isDestinationPing)
                {
                    // If several steps carry the flag, the last one processed wins.
                    destination.DestinationPing = pingData;
                }
                else
                {
                    pings.Add(pingData);
                }
            }

            // When there are no hop pings the list is null, not empty. Hops keep the order of the
            // source list.
            destination.ListPingReplyData = pings.Count > 0 ? pings : null;
            return destination;
        }
    }
}
