/*
 * Maps step results onto the emulated test results object. Members come from AutoMapper's name
 * matching, and afterwards the step name is read from the source's extra-data bag under a fixed
 * key.
 */
#region Using Directives

using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

#endregion

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    public class SneTestResultsDataProfile
        : Profile
    {
        public override string ProfileName => "SneTestResultsDataProfile";

        public SneTestResultsDataProfile()
        {
            CreateMap<IStepResults, SyntheticNodeEmulatedTestResultsData>()
                .ConstructUsing(_ => new SyntheticNodeEmulatedTestResultsData(true))
                .AfterMap(
                    (src_, dst_) =>
                    {
                        // AfterMap runs after convention mapping, so this assignment wins over
                        // anything matched by name. A missing key sets StepName to null rather
                        // than leaving an earlier value.
                        dst_.StepName = src_.OtherData.TryGetValue("common.results.tx.step-name", out string stepName)
                                ? stepName
                                : null;
                    }
                );
        }
    }
}
