/*
 * Registers an AutoMapper map from IStepResults to SyntheticNodeWifiTestResultsData. The
 * destination is always created through the constructor taking true, and its other members are
 * filled by AutoMapper's name-based conventions.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper
{
    public class WifiTestResultsDataProfile : Profile
    {
        public override string ProfileName => nameof(WifiTestResultsDataProfile);

        public WifiTestResultsDataProfile()
        {
            CreateMap<IStepResults, SyntheticNodeWifiTestResultsData>()
                .ConstructUsing(_ => new SyntheticNodeWifiTestResultsData(true));
        }
    }
}
