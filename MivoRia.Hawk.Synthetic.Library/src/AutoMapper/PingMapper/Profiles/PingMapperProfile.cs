/*
 * Registers the ping test maps. Step results, metric item lists and test settings are turned into
 * ping data, probe failure lists and test results, mostly through dedicated type converters. A
 * self-map on SyntheticNodePingTestResultsData fills only TotalTimeMSec, taken from the nested
 * Ping span.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.PingMapper.TypeConverters;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using System.Collections.Generic;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.PingMapper.Profiles
{
    internal class PingMapperProfile : Profile
    {
        public override string ProfileName
        {
            get
            {
                return "PingMapperProfile";
            }
        }

        public PingMapperProfile()
        {
            // ContinuousFrequencyMSec is the one member configured from the test settings.
            this.
                CreateMap<SyntheticNodeTest, PingData>().
                IgnoreAllMembers().
                ForMember(dest => dest.ContinuousFrequencyMSec,
                    opt => opt.MapFrom(src => src.ContinuousFrequencyMSec));

            this.
                CreateMap<IStepResults, PingData>().
                ConvertUsing<StepResultsToPingDataConverter>();

            this.
                CreateMap<IStepResults, List<PingProbeFailureData>>().
                ConvertUsing<MetricItemsToPingProbeFailuresConverter>();

            // The condition keeps MapFrom from reading Ping when it is null; in that case
            // TotalTimeMSec keeps its existing value. A Ping.SpanMSec of 250 gives 250, and unlike
            // the DNS map, negative values are copied unchanged.
            this.
                CreateMap<SyntheticNodePingTestResultsData, SyntheticNodePingTestResultsData>().
                IgnoreAllMembers().
                ForMember(dest => dest.TotalTimeMSec,
                opt =>
                {
                    opt.Condition(src => src.Ping != null);
                    opt.MapFrom(src => src.Ping.SpanMSec);
                });

            this
                .CreateMap<IStepResults, SyntheticNodePingTestResultsData>()
                .ConvertUsing<StepResultsToPingTestResultsDataConverter>();

            // A list of metric items maps to PingData through the probe-groups converter, separate
            // from the IStepResults map above.
            this.
                CreateMap<System.Collections.Generic.IReadOnlyList<IMetricItem>, PingData>().
                ConvertUsing<MetricItemsToPingProbeGroupsConverter>();
        }
    }
}
