/*
 * Copies page timing metrics from a browser page result onto a result object and converts
 * fractional millisecond values to whole integers. It also attaches a script error dictionary
 * built by the injected mapper. MapInto writes into an existing object, which lets a step mapper
 * fill its own destination in place, while Map creates a new one.
 */
using MivoRia.Agent.Domain.Models.Results;
using MivoRia.Agent.Foundation.Mapping.Interfaces;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.Mappers
{
	/// <summary>
	/// Maps browser page result fields to SyntheticNode page-level BEDO fields.
	/// </summary>
	internal sealed class BrowserPageResultsMapper : IMapper<BrowserPageResultModel, SyntheticNodeTestResultsData>
	{
		private readonly IMapper<IReadOnlyList<BrowserScriptErrorResultModel>, SyntheticNodeScriptErrorDictionary> _scriptErrorMapper;

		/// <summary>
		/// Initializes a new instance of the <see cref="BrowserPageResultsMapper"/> class.
		/// </summary>
		/// <param name="scriptErrorMapper">The script error mapper.</param>
		public BrowserPageResultsMapper(IMapper<IReadOnlyList<BrowserScriptErrorResultModel>, SyntheticNodeScriptErrorDictionary> scriptErrorMapper)
		{
			_scriptErrorMapper = scriptErrorMapper ?? throw new ArgumentNullException(nameof(scriptErrorMapper));
		}

		/// <summary>
		/// Maps a page result model.
		/// </summary>
		/// <param name="source">The source model.</param>
		/// <returns>The populated BEDO object.</returns>
		public SyntheticNodeTestResultsData Map(BrowserPageResultModel source)
		{
			ArgumentNullException.ThrowIfNull(source);
			var destination = new SyntheticNodeTestResultsData();
			MapInto(source, destination);
			return destination;
		}

		/// <summary>
		/// Maps into an existing BEDO object.
		/// </summary>
		/// <param name="source">The source model.</param>
		/// <param name="destination">The destination BEDO object.</param>
		public void MapInto(BrowserPageResultModel source, SyntheticNodeTestResultsData destination)
		{
			ArgumentNullException.ThrowIfNull(source);
			ArgumentNullException.ThrowIfNull(destination);

			// Nullable timings stay null when the source has no value, so "not measured" is not
			// confused with zero.
			destination.AboveTheFoldTimeMSec = ToNullableMilliseconds(source.AboveTheFoldTimeMSec);
			destination.AverageFramesPerSecond = source.AverageFramesPerSecond;
			// Cumulative layout shift is narrowed from double to float, and a missing value passes
			// through as null.
			destination.CumulativeLayoutShift = source.CumulativeLayoutShift.HasValue
				? (float)source.CumulativeLayoutShift.Value
				: null;
			// Document complete, DOM and title times are non-nullable on the destination, so a
			// missing source value becomes 0 through ToMilliseconds.
			destination.DocumentCompleteTimeMSec = ToMilliseconds(source.DocumentCompleteTimeMSec);
			destination.DomContentLoadedEventTimeMSec = ToNullableMilliseconds(source.DomContentLoadedEventTimeMSec);
			destination.DomInteractiveTimeMSec = ToNullableMilliseconds(source.DomInteractiveTimeMSec);
			destination.DomTimeMSec = ToMilliseconds(source.DomTimeMSec);
			destination.FirstContentfulPaintTimeMSec = ToNullableMilliseconds(source.FirstContentfulPaintTimeMSec);
			destination.FirstPaintTimeMSec = ToNullableMilliseconds(source.FirstPaintTimeMSec);
			destination.LargestContentfulPaintTimeMSec = ToNullableMilliseconds(source.LargestContentfulPaintTimeMSec);
			destination.TimeToInteractiveMSec = ToNullableMilliseconds(source.TimeToInteractiveMSec);
			destination.TitleTimeMSec = ToMilliseconds(source.TitleTimeMSec);
			destination.TotalBlockingTimeMSec = ToNullableMilliseconds(source.TotalBlockingTimeMSec);
			destination.VisuallyCompleteTimeMSec = ToNullableMilliseconds(source.VisuallyCompleteTimeMSec);
			// Each call replaces the destination's dictionary instead of merging it with earlier
			// errors.
			destination.ScriptErrorDictionary = _scriptErrorMapper.Map(source.ScriptErrors);
		}

		/// <summary>
		/// A null input gives 0, and any other value is rounded the same way as the nullable
		/// fields.
		/// </summary>
		private static int ToMilliseconds(double? value) => ToNullableMilliseconds(value) ?? 0;

		/// <summary>
		/// Rounds half away from zero: 12.5 becomes 13, -12.5 becomes -13, and 12.4 becomes 12. The
		/// checked cast throws OverflowException for NaN or for values outside the int range.
		/// </summary>
		private static int? ToNullableMilliseconds(double? value)
			=> value.HasValue ? checked((int)Math.Round(value.Value, MidpointRounding.AwayFromZero)) : null;
	}
}
