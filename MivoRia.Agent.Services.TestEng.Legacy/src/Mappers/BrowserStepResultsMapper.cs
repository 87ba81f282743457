using MivoRia.Agent.Domain.Models.Results;
using MivoRia.Agent.Foundation.Mapping.Interfaces;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.Mappers
{
	/// <summary>
	/// Maps browser step result fields to SyntheticNode step-level BEDO fields.
	/// </summary>
	internal sealed class BrowserStepResultsMapper : IMapper<BrowserStepResultsModel, SyntheticNodeTestResultsData>
	{
		private readonly IMapper<BrowserPageResultModel, SyntheticNodeTestResultsData> _pageMapper;
		private readonly IMapper<WaterfallRequestResultModel, SyntheticNodeWaterfallMetric> _waterfallMapper;

		/// <summary>
		/// Initializes a new instance of the <see cref="BrowserStepResultsMapper"/> class.
		/// </summary>
		/// <param name="pageMapper">The page result mapper.</param>
		/// <param name="waterfallMapper">The waterfall request mapper.</param>
		public BrowserStepResultsMapper(
			IMapper<BrowserPageResultModel, SyntheticNodeTestResultsData> pageMapper,
			IMapper<WaterfallRequestResultModel, SyntheticNodeWaterfallMetric> waterfallMapper)
		{
			_pageMapper = pageMapper ?? throw new ArgumentNullException(nameof(pageMapper));
			_waterfallMapper = waterfallMapper ?? throw new ArgumentNullException(nameof(waterfallMapper));
		}

		/// <summary>
		/// Maps a browser step result.
		/// </summary>
		/// <param name="source">The source model.</param>
		/// <returns>The populated BEDO object for the step.</returns>
		public SyntheticNodeTestResultsData Map(BrowserStepResultsModel source)
		{
			ArgumentNullException.ThrowIfNull(source);
			var destination = new SyntheticNodeTestResultsData();
			MapInto(source, destination);
			return destination;
		}

		/// <summary>
		/// Maps a browser step result into an existing BEDO object.
		/// </summary>
		/// <param name="source">The source model.</param>
		/// <param name="destination">The destination BEDO object.</param>
		public void MapInto(BrowserStepResultsModel source, SyntheticNodeTestResultsData destination)
		{
			ArgumentNullException.ThrowIfNull(source);
			ArgumentNullException.ThrowIfNull(destination);

			destination.StepName = source.Name;
			destination.TransactionCommandFailure = source.ErrorMessage;
			// The runtime is only set when the step has one, which leaves the default for the
			// monitor mapper to fill.
			if (source.ActualRuntime.HasValue)
				destination.ActualRuntime = source.ActualRuntime.Value;

			// Page timings are written onto the same step object, not a separate one.
			if (source.PageResult is not null)
				_pageMapper.MapInto(source.PageResult, destination);

			// The list is materialized so the same metric instances are linked and wrapped below.
			var waterfalls = source.WaterfallRequestResults.Select(_waterfallMapper.Map).ToList();
			if (waterfalls.Count == 0)
				return;

			// The first request is treated as the page itself. Steps with no requests return here,
			// so they get no PageMetric, no waterfall dictionary and no UpdateTotalTime call.
			destination.PageMetric = waterfalls[0];
			// Every metric, the page metric included, points back to this step.
			foreach (var metric in waterfalls)
				metric.ResultsData = destination;

			LinkWaterfallInitiators(waterfalls);

			// All requests after the first are grouped under the page metric's compact URL,
			// whatever their own URLs. This replaces any existing dictionary.
			destination.DictionaryDomainWaterfalls = new Dictionary<UrlCompact, TestWaterfall>
			{
				[destination.PageMetric.UrlCompactObject] = new TestWaterfall
				{
					ListWaterfallItems = waterfalls.Skip(1)
						.Select(metric => new TestWaterfallItem(metric))
						.ToList()
				}
			};

			destination.UpdateTotalTime();
		}

		private static void LinkWaterfallInitiators(IReadOnlyList<SyntheticNodeWaterfallMetric> metrics)
		{
			// ToDictionary throws ArgumentException if two requests share a WaterfallIndex.
			var metricsByIndex = metrics.ToDictionary(metric => metric.WaterfallIndex);
			foreach (var metric in metrics)
			{
				if (!metric.WaterfallIndexInitiator.HasValue)
					continue;

				var initiatorIndex = metric.WaterfallIndexInitiator.Value;
				// Initiators only resolve within this step's requests. An index outside them
				// throws.
				if (!metricsByIndex.TryGetValue(initiatorIndex, out var initiatorMetric))
				{
					throw new ArgumentOutOfRangeException(
						nameof(metrics),
						initiatorIndex,
						$"The initiator index for waterfall metric {metric.WaterfallIndex} does not identify a mapped metric.");
				}

				metric.MetricInitiator = initiatorMetric;
				// A parent index of ushort.MaxValue marks no parent. In that case the initiator is
				// also used as the parent.
				if (metric.WaterfallIndexParent == ushort.MaxValue)
					metric.MetricParent = initiatorMetric;
			}
		}
	}
}
