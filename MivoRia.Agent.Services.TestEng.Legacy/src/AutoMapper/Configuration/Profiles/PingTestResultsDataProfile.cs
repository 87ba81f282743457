/*
 * Obsolete AutoMapper profile that maps IStepResults to SyntheticNodePingTestResultsData, building
 * each destination through its bool constructor with true.
 */
using System;
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.Profiles
{
	[Obsolete]
	public class PingTestResultsDataProfile : Profile
	{
		public override string ProfileName => nameof(PingTestResultsDataProfile);

		public PingTestResultsDataProfile()
		{
			// ConstructUsing only supplies the instance; members are then filled by AutoMapper's
			// usual name-based matching.
			CreateMap<IStepResults, SyntheticNodePingTestResultsData>()
				.ConstructUsing(_ => new SyntheticNodePingTestResultsData(true))
				;
		}
	}
}
