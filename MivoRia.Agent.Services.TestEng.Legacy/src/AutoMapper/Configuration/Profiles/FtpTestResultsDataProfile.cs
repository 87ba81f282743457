/*
 * Maps step results to FTP test results data by building the target with its true-argument
 * constructor and leaving the rest to AutoMapper's member mapping.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    public class FtpTestResultsDataProfile : Profile
    {
        public override string ProfileName => "FtpTestResultsDataProfile";

        public FtpTestResultsDataProfile()
        {
            CreateMap<IStepResults, SyntheticNodeFtpTestResultsData>()
                .ConstructUsing(_ => new SyntheticNodeFtpTestResultsData(true));
        }
    }
}
