/*
 * Registers an AutoMapper map from step results to Wi-Fi test result data. Each target is created
 * through its constructor with true before AutoMapper fills its members.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    public class WifiDataProfile : Profile
    {
        public override string ProfileName
        {
            get { return "WifiDataProfile"; }
        }

        public WifiDataProfile()
        {
            CreateMap<IStepResults, SyntheticNodeWifiTestResultsData>()
              .ConstructUsing(_ => new SyntheticNodeWifiTestResultsData(true));
        }
    }
}
