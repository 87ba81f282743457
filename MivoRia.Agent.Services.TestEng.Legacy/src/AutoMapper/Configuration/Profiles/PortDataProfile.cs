/*
 * AutoMapper profile that maps IStepResults to SyntheticNodePortTcpTestResultsData; ConstructUsing
 * builds each destination with the constructor argument true before the members are mapped.
 */
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
	public class PortDataProfile: Profile
	{
		public override string ProfileName => nameof(PortDataProfile);

		public PortDataProfile()
		{
			CreateMap<IStepResults, SyntheticNodePortTcpTestResultsData>()
				.ConstructUsing(_ => new SyntheticNodePortTcpTestResultsData(true))
				;
		}
	}
}
