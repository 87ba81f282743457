/*
 * Registers an AutoMapper map from IStepResults to SyntheticNodeSmtpTestResultsData;
 * ConstructUsing makes AutoMapper create each destination with isFrameworkData set to true.
 */
using AutoMapper;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
    using MivoRia.Agent.Monitor.Domain.Entities;
    using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

    public class SmtpTestResultsDataProfile : Profile
    {
        public override string ProfileName => "SmtpTestResultsDataProfile";

        public SmtpTestResultsDataProfile()
        {
            CreateMap<IStepResults, SyntheticNodeSmtpTestResultsData>()
                .ConstructUsing(_ => new SyntheticNodeSmtpTestResultsData(isFrameworkData: true));
        }
    }
}
