/*
 * Registers an AutoMapper map from IStepResults to SyntheticNodeFtpTestResultsData, with each
 * destination created through its constructor taking true instead of a parameterless one.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    public class FtpTestResultsDataProfile : Profile
    {
        public override string ProfileName => "FtpTestResultsDataProfile";

        public FtpTestResultsDataProfile()
        {
            this.CreateMap<IStepResults, SyntheticNodeFtpTestResultsData>().ConstructUsing(_ => new SyntheticNodeFtpTestResultsData(true));
        }
    }
}
