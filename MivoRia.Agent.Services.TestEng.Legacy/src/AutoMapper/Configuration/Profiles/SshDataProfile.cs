/*
 * Connects metric items to SSH result objects by handing the whole conversion to the SSH metric
 * converter. No member-by-member mapping is configured.
 */
#region Using Directives

using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

#endregion

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    public class SshDataProfile
        : Profile
    {
        public override string ProfileName => "SshDataProfile";

        public SshDataProfile()
        {
            // ConvertUsing makes the converter's Convert the only mapping logic for this type
            // pair, including its null result when metric data is missing.
            this
                .CreateMap<IMetricItem, SshData>()
                .ConvertUsing<SshDataMetricConverter>();
        }
    }
}
