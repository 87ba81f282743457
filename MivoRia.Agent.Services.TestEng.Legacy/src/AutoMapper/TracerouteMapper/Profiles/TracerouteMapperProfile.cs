/*
 * Registers the traceroute mappings: test settings and monitor results go into a TraceRouteData,
 * monitor results and a TraceRouteData go into a SyntheticNodeTraceRouteTestResultsData, and a
 * list of step results fills a TraceRouteData's ping data.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.TracerouteMapper.TypeConverters;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.TracerouteMapper.Profiles
{
    internal class TracerouteMapperProfile : Profile
    {
        private const int TracerouteTcpSackMonitorTypeId = 35;

        public override string ProfileName => nameof(TracerouteMapperProfile);

        public TracerouteMapperProfile()
        {
            CreateMap<SyntheticNodeTest, TraceRouteData>().ConvertUsing((source, destination) =>
            {
                // 0xFF marks a DSCP value as not set and becomes null, while any other value is
                // copied. The IsSackUsed value set here is what the monitor results converter
                // checks before it applies a SACK fallback.
                destination.DscpValue = 0xFF == source.DscpValue ? null : source.DscpValue;
                destination.EcnValue = source.EcnValue ?? null;
                destination.IsSackUsed = source.MonitorTypeId == TracerouteTcpSackMonitorTypeId;

                return destination;
            });

            CreateMap<IMonitorTestResults, TraceRouteData>().ConvertUsing<MonitorResultsToTracerouteDataConverter>();

            CreateMap<TraceRouteData, SyntheticNodeTraceRouteTestResultsData>().ConvertUsing((source, destination) =>
            {
                // Only the total time is copied; a zero or negative span is stored as 0.
                destination.TotalTimeMSec = source.SpanMSec > 0 ? source.SpanMSec : 0;
                return destination;
            });

            CreateMap<IMonitorTestResults, SyntheticNodeTraceRouteTestResultsData>().ConvertUsing<MonitorResultsToTraceRouteTestResultsDataConverter>();

            CreateMap<System.Collections.Generic.IReadOnlyList<IStepResults>, TraceRouteData>().ConvertUsing<StepResultsListToTraceRouteDataConverter>();
        }
    }
}
