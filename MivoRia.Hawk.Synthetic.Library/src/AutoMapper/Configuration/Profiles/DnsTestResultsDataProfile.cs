/*
 * Registers an AutoMapper map from IMonitorTestResults to SyntheticNodeDnsTraceTestResultsData,
 * with each destination created through its constructor taking true before AutoMapper fills
 * matching members by name.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    public class DnsTestResultsDataProfile : Profile
    {
        public override string ProfileName => "DnsTestResultsDataProfile";

        public DnsTestResultsDataProfile()
        {
            this.CreateMap<IMonitorTestResults, SyntheticNodeDnsTraceTestResultsData>().ConstructUsing(_ => new SyntheticNodeDnsTraceTestResultsData(true));
        }
    }
}
