/*
 * Registers the map from step results to the SSH test results object. Instances come from the
 * constructor taking true, and the remaining members are filled by AutoMapper's name matching.
 */
#region Using Directives

using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

#endregion

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    public class SshTestResultsDataProfile
        : Profile
    {
        public override string ProfileName => "SshTestResultsDataProfile";

        public SshTestResultsDataProfile()
        {
            CreateMap<IStepResults, SyntheticNodeSshTestResultsData>()
                .ConstructUsing(_ => new SyntheticNodeSshTestResultsData(true));
        }
    }
}
