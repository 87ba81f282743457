using MivoRia.Agent.Domain.Models.Results;
using MivoRia.Agent.Foundation.Mapping.Interfaces;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Agent.Services.TestEng.Legacy.Mappers
{
	/// <summary>
	/// Maps synthetic agent result models to the Core results request model.
	/// </summary>
	internal sealed class ResultsModelToResultsMapper : IMapper<ResultsModel, Results>
	{
		private readonly IMapper<BrowserMonitorTestResultsModel, MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTestResultsData> _browserMapper;

		/// <summary>
		/// Initializes a new instance of the <see cref="ResultsModelToResultsMapper"/> class.
		/// </summary>
		/// <param name="browserMapper">The browser results mapper.</param>
		public ResultsModelToResultsMapper(IMapper<BrowserMonitorTestResultsModel, MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTestResultsData> browserMapper)
		{
			_browserMapper = browserMapper ?? throw new ArgumentNullException(nameof(browserMapper));
		}

		/// <summary>
		/// Maps a synthetic results aggregate.
		/// </summary>
		/// <param name="source">The source model.</param>
		/// <returns>The populated Core results model.</returns>
		public Results Map(ResultsModel source)
		{
			ArgumentNullException.ThrowIfNull(source);
			var destination = new Results();
			MapInto(source, destination);
			return destination;
		}

		/// <summary>
		/// Maps a synthetic results aggregate into an existing Core results model.
		/// </summary>
		/// <param name="source">The source model.</param>
		/// <param name="destination">The destination Core results model.</param>
		public void MapInto(ResultsModel source, Results destination)
		{
			ArgumentNullException.ThrowIfNull(source);
			ArgumentNullException.ThrowIfNull(destination);

			// Other monitor result types are ignored. No browser result throws
			// NotSupportedException. More than one makes SingleOrDefault throw
			// InvalidOperationException.
			var browserResult = source.MonitorResults.OfType<BrowserMonitorTestResultsModel>().SingleOrDefault()
				?? throw new NotSupportedException("BEDO mapping currently supports exactly one browser monitor result.");

			destination.ResultsData = _browserMapper.Map(browserResult);
			destination.MonitorTypeValue = ConvertMonitorType(browserResult.MonitorType);

			// Scheduled tests get InstantaneousId 0 and leave DivisionId untouched. On-demand runs
			// use the same id for ResultsId and InstantaneousId, and copy the division.
			switch (source.TestId.IdType)
			{
				case Domain.ValueTypes.Tests.TestIdType.Test:
					destination.ResultsId = (long)source.TestId;
					destination.InstantaneousId = 0;
					destination.IsInstantaneous = false;
					break;
				case Domain.ValueTypes.Tests.TestIdType.Instantaneous:
					destination.ResultsId = (long)source.TestId;
					destination.InstantaneousId = (long)source.TestId;
					destination.DivisionId = source.DivisionId;
					destination.IsInstantaneous = true;
					break;
				// If this throws, destination already holds ResultsData and MonitorTypeValue.
				default:
					throw new NotSupportedException($"Test ID type {source.TestId.IdType} is not supported for Core results upload.");
			}
		}

		/// <summary>
		/// The int is read as the flags enum and mapped by member name into AvailableMonitorType.
		/// Enum.GetName returns null for combined or undefined flag values, which is rejected here.
		/// A name with no matching AvailableMonitorType member makes Enum.Parse throw
		/// ArgumentException.
		/// </summary>
		private static Hawk.Common.Interfaces.DataObjects.AvailableMonitorType ConvertMonitorType(int monitorType)
		{
			var flags = (Hawk.Common.Interfaces.DataObjects.AvailableMonitorTypeFlags)monitorType;
			var name = Enum.GetName(flags) ?? throw new NotSupportedException($"Unknown monitor type flags value: {monitorType}.");
			return Enum.Parse<Hawk.Common.Interfaces.DataObjects.AvailableMonitorType>(name);
		}
	}
}
