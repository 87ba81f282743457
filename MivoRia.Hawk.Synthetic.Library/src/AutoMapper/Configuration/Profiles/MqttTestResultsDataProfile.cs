/*
 * Registers the same IStepResults to SyntheticNodeMqttTestResultsData map as MqttDataProfile, with
 * each destination built by the constructor taking true.
 */
using AutoMapper;

using System.Linq.Expressions;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

using IStepResults = MivoRia.Agent.Monitor.Domain.Entities.IStepResults;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
	public class MqttTestResultsDataProfile : Profile
	{
		/// <summary>
		/// Gets the name of the profile.
		/// </summary>
		/// <value>
		/// The name of the profile.
		/// </value>
		public override string ProfileName
		{
			get { return "MqttTestResultsDataProfile"; }
		}

		public MqttTestResultsDataProfile()
		{
			IMappingExpression<IStepResults, SyntheticNodeMqttTestResultsData> mappingExpression;
			mappingExpression = CreateMap<IStepResults, SyntheticNodeMqttTestResultsData>();
			// The factory ignores the source, so every destination starts from the same
			// constructor call before AutoMapper maps members onto it.
			mappingExpression.ConstructUsing(
					(_) => new SyntheticNodeMqttTestResultsData(true));
		}
	}
}
