/*
 * Registers an AutoMapper map from step results to single-object test result data, so this profile
 * must be added to the mapper configuration before such results are mapped.
 */
#region Using Directives

using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

#endregion

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    public class SnoTestResultsDataProfile
        : Profile
    {
        /// <summary>
        /// The profile is identified by this fixed string, which matches the class name.
        /// </summary>
        public override string ProfileName => "SnoTestResultsDataProfile";

        public SnoTestResultsDataProfile()
        {
            // Single-object results need only the constructor taking true; no members are mapped
            // explicitly.
            CreateMap<IStepResults, SyntheticNodeSingleObjectTestResultsData>()
                .ConstructUsing(_ => new SyntheticNodeSingleObjectTestResultsData(true));
        }
    }
}
