/*
 * Maps step results to MQTT test results data by building the target with its true-argument
 * constructor, with other members left to AutoMapper.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    public class MqttDataProfile : Profile
    {
        public override string ProfileName => "MqttDataProfile";

        public MqttDataProfile()
        {
            CreateMap<IStepResults, SyntheticNodeMqttTestResultsData>()
                .ConstructUsing(_ => new SyntheticNodeMqttTestResultsData(true));
        }
    }
}
