/*
 * AutoMapper profile mapping IStepResults to SyntheticNodePingTestResultsData; ConstructUsing
 * ignores the source and builds the destination through its constructor taking true rather than a
 * parameterless one.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using System;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    [Obsolete]
    public class PingTestResultsDataProfile : Profile
    {
        public override string ProfileName
        {
            get { return "PingTestResultsDataProfile"; }
        }

        public PingTestResultsDataProfile()
        {
            CreateMap<IStepResults, SyntheticNodePingTestResultsData>()
                .ConstructUsing(_ => new SyntheticNodePingTestResultsData(true));
        }
    }
}
