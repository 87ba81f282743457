/*
 * Registers the AutoMapper map from IStepResults to SyntheticNodeSmtpTestResultsData, building
 * each destination through the constructor that takes true.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
  public class SmtpDataProfile : Profile
  {
    public override string ProfileName => nameof(SmtpDataProfile);

    public SmtpDataProfile()
    {
      CreateMap<IStepResults, SyntheticNodeSmtpTestResultsData>()
        .ConstructUsing(_ => new SyntheticNodeSmtpTestResultsData(true));
    }
  }
}
