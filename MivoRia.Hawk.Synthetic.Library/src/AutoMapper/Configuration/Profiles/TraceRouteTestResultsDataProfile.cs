/*
 * Registers an AutoMapper map from monitor test results to trace-route test result data. Each
 * target is built through its constructor with true. The class is marked Obsolete, with a message
 * asking for another target type or renamed classes.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using System;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    [Obsolete("Either find another target type for mapping or rename the exposed classes.")]
    public class TraceRouteTestResultsDataProfile : Profile
    {
        public override string ProfileName
        {
            get { return "TraceRouteTestResultsDataProfile"; }
        }

        public TraceRouteTestResultsDataProfile()
        {
            CreateMap<IMonitorTestResults, SyntheticNodeTraceRouteTestResultsData>()
              .ConstructUsing(_ => new SyntheticNodeTraceRouteTestResultsData(true));
        }
    }
}
