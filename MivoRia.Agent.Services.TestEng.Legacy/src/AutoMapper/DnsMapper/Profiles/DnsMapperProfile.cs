/*
 * Registers the AutoMapper conversions that turn monitor and step results into DNS trace types and
 * turn a DNS trace into a synthetic node result. Most maps hand the whole conversion to a
 * dedicated ITypeConverter class. The final map is written inline.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.DnsMapper.TypeConverters;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace  MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.DnsMapper.Profiles
{
    class DnsMapperProfile : Profile
    {
        public override string ProfileName
        {
            get { return "DnsMapperProfile"; }
        }

        public DnsMapperProfile()
        {
            CreateMap<IMonitorTestResults, DnsTraceData>().ConvertUsing<MonitorTestResultsToDnsDataConverter>();
            // A whole list of step results becomes one DnsTraceData, while a single step result
            // becomes a DnsTraceResponseData through the map below.
            CreateMap<IReadOnlyList<IStepResults>, DnsTraceData>().ConvertUsing<StepResultsListToDnsDataConverter>();
            CreateMap<IStepResults, DnsTraceResponseData>().ConvertUsing<StepResultsToDnsResponseDataConverter>();
            CreateMap<IReadOnlyDictionary<string, object>, DnsTraceDataLevelGroupStats>().ConvertUsing<DataDictionaryToDnsDataLevelGroupStatsConverter>();
            CreateMap<IReadOnlyDictionary<string, object>, PingData>().ConvertUsing<DnsPingsToPingDataConverter>();
            CreateMap<Tuple<IMetricItem, int>, string>().ConvertUsing <DnsDataMetricToDnssecDataConverter>();

            CreateMap<DnsTraceData, SyntheticNodeDnsTraceTestResultsData>()
                .ConvertUsing((source, destination) =>
                {
                    // Reuses the destination when mapping into an existing object, otherwise
                    // creates a new one. Only TotalTimeMSec is set, so any other member of a
                    // reused destination keeps its value.
                    destination = destination ?? new SyntheticNodeDnsTraceTestResultsData();
                    // Negative or zero spans clamp to zero. For example, SpanMSec of -5 gives 0
                    // and SpanMSec of 120 gives 120.
                    destination.TotalTimeMSec = source.SpanMSec > 0 ? source.SpanMSec : 0;
                    return destination;
                });
        }
    }
}
