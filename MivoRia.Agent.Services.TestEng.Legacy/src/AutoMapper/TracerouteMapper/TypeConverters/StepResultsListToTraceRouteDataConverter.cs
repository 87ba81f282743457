using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.TracerouteMapper.TypeConverters
{
    /// <summary>
    /// Splits step results into ordinary hops and the single destination ping, using the per-step
    /// flag rather than position.
    /// </summary>
    internal class StepResultsListToTraceRouteDataConverter : ITypeConverter<IReadOnlyList<IStepResults>, TraceRouteData>
    {
        /// <summary>
        /// Convert the list of step results objects to a trace route object.
        /// Assuming the last step is the destination ping, so, the destination EF will be updated with the destination ping obj.
        /// </summary>
        /// <param name="source">A list of IStepResults objects</param>
        /// <param name="destination">Destination object. In this case it should be null, as the mapper will create a new object.</param>
        /// <param name="context">Mapper context</param>
        /// <returns>A TraceRouteData object </returns>
        public TraceRouteData Convert(IReadOnlyList<IStepResults> source, TraceRouteData destination, ResolutionContext context)
        {
            if (source == null || source.Count == 0)
                return destination;

            if (destination == null)
                destination = new TraceRouteData();

            var listPingReplyData = new List<PingData>();
            foreach (var stepRes in source)
            {
                // A missing flag leaves isDestPing false, so the step is treated as a hop.
                stepRes.OtherData.TryGetValue("cp-traceroute.results.is-destination-ping", out bool isDestPing);

                var pingData = context.Mapper.Map<IStepResults, PingData>(stepRes);
                if (isDestPing)
                    destination.DestinationPing = pingData;
                else
                    listPingReplyData.Add(pingData);
            }

            // An empty hop list is sent as null rather than as an empty list.
            destination.ListPingReplyData = listPingReplyData.Count > 0 ? listPingReplyData : null;
            return destination;
        }
    }
}
