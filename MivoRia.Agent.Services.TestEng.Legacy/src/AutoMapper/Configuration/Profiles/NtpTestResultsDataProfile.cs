/*
 * Registers an AutoMapper profile that maps IStepResults to SyntheticNodeNtpTestResultsData. Each
 * destination is built with its constructor called with true. The remaining members use
 * AutoMapper's default name-based matching, and the profile is named after its class.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    public class NtpTestResultsDataProfile : Profile
    {
        public override string ProfileName => nameof(NtpTestResultsDataProfile);

        public NtpTestResultsDataProfile()
        {
            CreateMap<IStepResults, SyntheticNodeNtpTestResultsData>()
                .ConstructUsing(_ => new SyntheticNodeNtpTestResultsData(true));
        }
    }
}
