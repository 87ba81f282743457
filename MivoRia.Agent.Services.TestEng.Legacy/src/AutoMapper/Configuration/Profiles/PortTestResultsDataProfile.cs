/*
 * Registers the AutoMapper map from IStepResults to SyntheticNodePortTcpTestResultsData, building
 * each destination through the constructor that takes true.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
  public class PortTestResultsDataProfile : Profile
  {
    public override string ProfileName => nameof(PortTestResultsDataProfile);

    public PortTestResultsDataProfile()
    {
      CreateMap<IStepResults, SyntheticNodePortTcpTestResultsData>()
        .ConstructUsing(_ => new SyntheticNodePortTcpTestResultsData(true));
    }
  }
}
