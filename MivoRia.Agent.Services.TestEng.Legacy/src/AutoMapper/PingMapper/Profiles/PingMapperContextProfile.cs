/*
 * Registers an AutoMapper self-map for IStepResults that copies no members and only sets an
 * IsPingMonitor flag in the mapping context before mapping.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.PingMapper.Profiles
{
	class PingMapperContextProfile : Profile
	{
		public override string ProfileName
		{
			get { return "PingMapperContextProfile"; }
		}

		public PingMapperContextProfile()
		{
			CreateMap<IStepResults, IStepResults>().BeforeMap((src, dst, cxt) =>
			{
				// Items belongs to the current Map call, so the flag is visible only to other code
				// running within that same mapping operation.
				cxt.Items["IsPingMonitor"] = true;
			}).ForAllMembers(opt => opt.Ignore());
		}
	}
}
