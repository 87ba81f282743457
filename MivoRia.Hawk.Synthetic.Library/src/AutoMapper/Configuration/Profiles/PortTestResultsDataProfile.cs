/*
 * Registers an AutoMapper map from step results to TCP port test result data. Each target object
 * is built through its constructor with true, and AutoMapper then fills its members.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    public class PortTestResultsDataProfile : Profile
    {
        public override string ProfileName
        {
            get { return "PortTestResultsDataProfile"; }
        }

        public PortTestResultsDataProfile()
        {
            CreateMap<IStepResults, SyntheticNodePortTcpTestResultsData>()
              .ConstructUsing(_ => new SyntheticNodePortTcpTestResultsData(true));
        }
    }
}
