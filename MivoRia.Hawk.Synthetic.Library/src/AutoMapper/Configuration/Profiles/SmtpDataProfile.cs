/*
 * AutoMapper profile mapping IStepResults to SyntheticNodeSmtpTestResultsData, building each
 * destination through its constructor taking true regardless of the source.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    public class SmtpDataProfile : Profile
    {
        public override string ProfileName => "SmtpDataProfile";

        public SmtpDataProfile()
        {
            CreateMap<IStepResults, SyntheticNodeSmtpTestResultsData>()
                .ConstructUsing(_ => new SyntheticNodeSmtpTestResultsData(true));
        }
    }
}
