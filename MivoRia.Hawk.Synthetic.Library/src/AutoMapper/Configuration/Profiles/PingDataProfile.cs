/*
 * Registers the map from IStepResults to SyntheticNodePingTestResultsData, whose destinations are
 * created through the constructor taking true.
 */
using AutoMapper;

using System.Linq.Expressions;

using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

using IStepResults = MivoRia.Agent.Monitor.Domain.Entities.IStepResults;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles
{
	/// <summary>
	/// The Obsolete attribute without a message makes the compiler warn wherever this profile is
	/// referenced, though it still registers its map.
	/// </summary>
	[System.Obsolete]
	public class PingDataProfile : Profile
	{
		/// <summary>
		/// Gets the name of the profile.
		/// </summary>
		/// <value>
		/// The name of the profile.
		/// </value>
		public override string ProfileName
		{
			get { return "PingDataProfile"; }
		}

		public PingDataProfile()
		{
			IMappingExpression<IStepResults, SyntheticNodePingTestResultsData> mappingExpression;
			mappingExpression = CreateMap<IStepResults, SyntheticNodePingTestResultsData>();
			mappingExpression.ConstructUsing(
				_ => new SyntheticNodePingTestResultsData(true));
		}

	}
}
