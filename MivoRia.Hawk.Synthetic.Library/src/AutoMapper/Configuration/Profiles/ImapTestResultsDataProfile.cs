/*
 * Registers an AutoMapper map from IStepResults to SyntheticNodeIMapTestResultsData, creating each
 * destination through its constructor taking true. ImapDataProfile registers the same type pair in
 * the same way.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    public class ImapTestResultsDataProfile : Profile
    {
        public override string ProfileName => "ImapTestResultsDataProfile";

        public ImapTestResultsDataProfile()
        {
            this.CreateMap<IStepResults, SyntheticNodeIMapTestResultsData>().ConstructUsing(_ => new SyntheticNodeIMapTestResultsData(true));
        }
    }
}
