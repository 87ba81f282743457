/*
 * Registers the DNS trace maps: five source shapes are each handed whole to a dedicated type
 * converter. A final map then turns a finished DnsTraceData into the backend test-results object
 * with just its total time configured.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.DnsMapper.TypeConverters;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.DnsMapper.Profiles
{
    internal class DnsMapperProfile : Profile
    {
        public override string ProfileName
        {
            get
            {
                return "DnsMapperProfile";
            }
        }

        public DnsMapperProfile()
        {
            // ConvertUsing gives the whole conversion to the named converter type, so these maps
            // configure no members of their own.
            this.CreateMap<IMonitorTestResults, DnsTraceData>().ConvertUsing<MonitorTestResultsToDnsDataConverter>();
            this.CreateMap<IReadOnlyList<IStepResults>, DnsTraceData>().ConvertUsing<StepResultsListToDnsDataConverter>();
            this.CreateMap<IStepResults, DnsTraceResponseData>().ConvertUsing<StepResultsToDnsResponseDataConverter>();
            this.CreateMap<Tuple<IMetricItem, int>, string>().ConvertUsing<DnsDataMetricToDnssecDataConverter>();
            this.CreateMap<IReadOnlyDictionary<string, object>, DnsTraceDataLevelGroupStats>().ConvertUsing<DataDictionaryToDnsDataLevelGroupStatsConverter>();
            
            // TotalTimeMSec is the one member configured here, and it is clamped at zero. A
            // SpanMSec of 120 gives 120, while -5 or 0 gives 0.
            this.
                CreateMap<DnsTraceData, SyntheticNodeDnsTraceTestResultsData>().
                IgnoreAllMembers().
                ForMember(dst => dst.TotalTimeMSec,
                    opt => opt.MapFrom(src => src.SpanMSec > 0 ? src.SpanMSec : 0));
        }
    }
}
