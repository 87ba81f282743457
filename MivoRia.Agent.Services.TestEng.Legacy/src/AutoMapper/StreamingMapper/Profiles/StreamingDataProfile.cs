/*
 * Registers one AutoMapper map from IStepResults to SyntheticNodeStreamingTestResultsData;
 * destination members are filled by AutoMapper's name-matching conventions.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.StreamingMapper.Profiles
{
    public class StreamingDataProfile: Profile
    {
        public override string ProfileName
        {
            get { return "StreamingDataProfile"; }
        }

        public StreamingDataProfile()
        {
            // Each mapped object starts from the constructor taking true, not a parameterless one.
            CreateMap<IStepResults, SyntheticNodeStreamingTestResultsData>().ConstructUsing(_ => new SyntheticNodeStreamingTestResultsData(true));
        }
    }
}
