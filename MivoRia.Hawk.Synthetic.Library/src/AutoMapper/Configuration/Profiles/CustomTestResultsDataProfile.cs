/*
 * Registers an IStepResults to SyntheticNodeSshTestResultsData map whose target is built with the
 * constructor argument true, after which AutoMapper fills members by its usual name matching.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using AutoMapper;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{

	public class CustomTestResultsDataProfile : Profile
	{
		public override string ProfileName
		{
			get { return "CustomTestResultsDataProfile"; }
		}

		public CustomTestResultsDataProfile()
		{
			CreateMap<IStepResults, SyntheticNodeSshTestResultsData>()
				.ConstructUsing(_ => new SyntheticNodeSshTestResultsData(true));
		}
	}
}
