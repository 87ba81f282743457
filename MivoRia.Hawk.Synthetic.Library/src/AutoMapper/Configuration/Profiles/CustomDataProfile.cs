/*
 * Registers the single IMetricItem to SshData map for this profile and routes every such
 * conversion through CustomDataMetricConverter instead of member matching.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using AutoMapper;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{

	public class CustomDataProfile : Profile
	{
		public override string ProfileName
		{
			get { return "CustomDataProfile"; }
		}

		public CustomDataProfile()
		{
			CreateMap<IMetricItem, SshData>().ConvertUsing<CustomDataMetricConverter>();
		}
	}
}
