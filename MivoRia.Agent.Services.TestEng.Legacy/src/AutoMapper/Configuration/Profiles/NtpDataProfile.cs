/*
 * Registers an AutoMapper profile that maps IStepResults to SyntheticNodeNtpTestResultsData. Each
 * destination is built with its constructor called with true, and other members use default
 * matching. NtpTestResultsDataProfile declares the same map.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    public class NtpDataProfile : Profile
    {
        public override string ProfileName => nameof(NtpDataProfile);

        public NtpDataProfile()
        {
            CreateMap<IStepResults, SyntheticNodeNtpTestResultsData>()
                .ConstructUsing(_ => new SyntheticNodeNtpTestResultsData(true));
        }
    }
}
