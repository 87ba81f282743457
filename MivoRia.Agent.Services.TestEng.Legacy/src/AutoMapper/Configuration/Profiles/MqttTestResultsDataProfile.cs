/*
 * Registers an AutoMapper profile that maps IStepResults to SyntheticNodeMqttTestResultsData. Each
 * destination is built with its constructor called with true. The remaining members follow
 * AutoMapper's default name-based matching, and the profile is named after its class.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    public class MqttTestResultsDataProfile : Profile
    {
        public override string ProfileName => nameof(MqttTestResultsDataProfile);

        public MqttTestResultsDataProfile()
        {
            CreateMap<IStepResults, SyntheticNodeMqttTestResultsData>()
                .ConstructUsing(_ => new SyntheticNodeMqttTestResultsData(true));
        }
    }
}
