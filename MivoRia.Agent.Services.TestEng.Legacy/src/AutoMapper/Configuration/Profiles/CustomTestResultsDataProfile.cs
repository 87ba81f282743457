using AutoMapper;

using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Agent.Services.TestEng.Legacy.Internal;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    using Monitor.Domain.Entities;

    /// <summary>
    /// Represents an AutoMapper <see cref="Profile"/> for the transformation of Custom monitor data to <see cref="SyntheticNodeSshTestResultsData"/>.
    /// </summary>
    public class CustomTestResultsDataProfile : Profile
    {
        /// <inheritdoc />
        public override string ProfileName => "CustomTestResultsDataProfile";

        /// <summary>
        /// Creates an instance of the <see cref="CustomTestResultsDataProfile"/> type.
        /// </summary>
        public CustomTestResultsDataProfile()
        {
            // Step results are always built through the constructor that takes true instead of the
            // parameterless one. Only construction is configured here, so the rest of the
            // destination is filled by AutoMapper's default member matching. Changing the flag
            // changes every mapped SSH step result.
            CreateMap<IStepResults, SyntheticNodeSshTestResultsData>().ConstructUsing(_ => new SyntheticNodeSshTestResultsData(true));
        }
    }
}
