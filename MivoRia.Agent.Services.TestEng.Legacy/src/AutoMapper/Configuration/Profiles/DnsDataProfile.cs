using AutoMapper;

using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Agent.Services.TestEng.Legacy.Internal;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    using Monitor.Domain.Entities;

    /// <summary>
    /// Represents an AutoMapper <see cref="Profile"/> for the transformation of DNS monitor data to <see cref="SyntheticNodeDnsTraceTestResultsData"/>.
    /// </summary>
    public class DnsDataProfile : Profile
    {
        /// <inheritdoc />
        public override string ProfileName => "DnsDataProfile";

        /// <summary>
        /// Creates an instance of the <see cref="DnsDataProfile"/> type.
        /// </summary>
        public DnsDataProfile()
        {
            // DNS trace results are always built through the constructor that takes true. Beyond
            // construction, members are filled by AutoMapper's default name matching, so renamed
            // members on either side silently stop being copied.
            CreateMap<IMonitorTestResults, SyntheticNodeDnsTraceTestResultsData>().ConstructUsing(_ => new SyntheticNodeDnsTraceTestResultsData(true));
        }
    }
}
