/*
 * Registers one AutoMapper map, IMetricItem to SshData, and hands that whole conversion to
 * CustomDataMetricConverter; the profile name is fixed to the class name.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.TypeConverter;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
    public class CustomDataProfile: Profile
    {
        public override string ProfileName => nameof(CustomDataProfile);

        public CustomDataProfile()
        {
            CreateMap<IMetricItem, SshData>().ConvertUsing<CustomDataMetricConverter>();
        }
    }
}
