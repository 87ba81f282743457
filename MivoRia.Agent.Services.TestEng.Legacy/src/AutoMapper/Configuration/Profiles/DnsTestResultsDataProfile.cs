/*
 * Configures AutoMapper to map DNS monitor test results to SyntheticNodeDnsTraceTestResultsData,
 * building each destination with the true argument; other members follow AutoMapper's name
 * conventions.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using AutoMapper;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    public class DnsTestResultsDataProfile : global::AutoMapper.Profile
    {
        public override string ProfileName => nameof(DnsTestResultsDataProfile);

        public DnsTestResultsDataProfile()
        {
            CreateMap<IMonitorTestResults, SyntheticNodeDnsTraceTestResultsData>()
                .ConstructUsing(_ => new SyntheticNodeDnsTraceTestResultsData(true));
        }
    }
}
