/*
 * Registers an AutoMapper map from monitor test results to SyntheticNodeTraceRouteTestResultsData,
 * whose target is always constructed with true as its constructor argument.
 */
using System;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    [Obsolete]
    public class TraceRouteTestResultsDataProfile : Profile
    {
        public override string ProfileName => nameof(TraceRouteTestResultsDataProfile);

        public TraceRouteTestResultsDataProfile()
        {
            CreateMap<IMonitorTestResults, SyntheticNodeTraceRouteTestResultsData>()
                .ConstructUsing(_ => new SyntheticNodeTraceRouteTestResultsData(true));
        }
    }
}
