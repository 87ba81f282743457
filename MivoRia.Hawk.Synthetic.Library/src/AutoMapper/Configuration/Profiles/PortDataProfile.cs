/*
 * Registers an AutoMapper map from IStepResults to SyntheticNodePortTcpTestResultsData, building
 * each destination through its constructor with isFrameworkData set to true.
 */
using AutoMapper;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    using MivoRia.Agent.Monitor.Domain.Entities;
    using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

    public class PortDataProfile : Profile
    {
        public override string ProfileName => "PortDataProfile";

        public PortDataProfile()
        {
            CreateMap<IStepResults, SyntheticNodePortTcpTestResultsData>()
                .ConstructUsing(_ => new SyntheticNodePortTcpTestResultsData(isFrameworkData: true));
        }
    }
}
