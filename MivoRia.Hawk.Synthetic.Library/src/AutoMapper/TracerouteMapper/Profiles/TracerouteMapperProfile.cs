/*
 * Registers the AutoMapper maps that build TraceRouteData and the traceroute results DTO. Test
 * settings seed a TraceRouteData with DSCP, ECN and the SACK flag.
 * MonitorResultsToTracerouteDataConverter then layers monitor results onto that object and maps
 * the step list onto it through the list converter. Finally, TraceRouteData is projected into
 * SyntheticNodeTraceRouteTestResultsData, and a separate converter fills error and location
 * fields. The monitor converter only handles a SACK fallback when IsSackUsed is already true, so
 * the test map has to reach the destination first.
 */
using AutoMapper;

using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.TracerouteMapper.TypeConverters;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;

using System.Collections.Generic;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.TracerouteMapper.Profiles
{
    /// <summary>
    /// Defines the traceroute mapper profile.
    /// </summary>
    internal class TracerouteMapperProfile : Profile
    {
        /// <summary>
        /// The name comes from nameof, so renaming the class also renames the profile.
        /// </summary>
        public override string ProfileName => nameof(TracerouteMapperProfile);

        /// <summary>
        /// A DSCP of 255 becomes null and any other byte is kept, so 46 stays 46. IsSackUsed is
        /// true only for the SACK traceroute monitor type id. TotalTimeMSec clamps negative spans
        /// to zero, so a SpanMSec of -5 gives 0 and 120 gives 120.
        /// </summary>
        public TracerouteMapperProfile()
        {
            // map test object to data object
            CreateMap<SyntheticNodeTest, TraceRouteData>()
                .IgnoreAllMembers()
                .ForMember(dst => dst.DscpValue, opt => opt.MapFrom(src => src.DscpValue == 255 ? null : (byte?)src.DscpValue))
                .ForMember(dst => dst.EcnValue, opt => opt.MapFrom(src => src.EcnValue ?? null))
                .ForMember(dst => dst.IsSackUsed, opt => opt.MapFrom(src => src.MonitorTypeId == (byte)MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableMonitorType.SyntheticNodeTraceRouteSack));

            // map monitor to data object
            CreateMap<IMonitorTestResults, TraceRouteData>()
                .ConvertUsing<MonitorResultsToTracerouteDataConverter>();

            // map data object to dto
            CreateMap<TraceRouteData, SyntheticNodeTraceRouteTestResultsData>()
                .IgnoreAllMembers()
                .ForMember(dst => dst.TotalTimeMSec, opt => opt.MapFrom(src => src.SpanMSec > 0 ? src.SpanMSec : 0));

            // This path fills only what MonitorResultsToTraceRouteTestResultsDataConverter writes:
            // the error message and the destination location id.
            CreateMap<IMonitorTestResults, SyntheticNodeTraceRouteTestResultsData>()
                .ConvertUsing<MonitorResultsToTraceRouteTestResultsDataConverter>();

            // Reached from the monitor converter's context.Mapper.Map(source.StepResults,
            // destination) when the step list has this type, so the pings are written into the
            // same TraceRouteData.
            CreateMap<IReadOnlyList<IStepResults>, TraceRouteData>()
                .ConvertUsing<StepResultsListToTraceRouteDataConverter>();
        }
    }
}
