using MivoRia.Agent.Domain.Models.Results;
using MivoRia.Agent.Foundation.Mapping.Interfaces;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.Mappers
{
	/// <summary>
	/// Maps browser script error result models to SyntheticNode script error dictionaries.
	/// </summary>
	internal sealed class BrowserScriptErrorResultsMapper : IMapper<IReadOnlyList<BrowserScriptErrorResultModel>, SyntheticNodeScriptErrorDictionary>
	{
		/// <summary>
		/// Maps script error result models.
		/// </summary>
		/// <param name="source">The source script error results.</param>
		/// <returns>The populated script error dictionary, or <c>null</c> when no errors exist.</returns>
		public SyntheticNodeScriptErrorDictionary? Map(IReadOnlyList<BrowserScriptErrorResultModel>? source)
		{
			// Null is returned instead of an empty dictionary, so callers treat no errors as null.
			if (source is null || source.Count == 0)
				return null;

			var destination = new SyntheticNodeScriptErrorDictionary();
			MapInto(source, destination);
			return destination.DictionaryScriptErrors.Count > 0 ? destination : null;
		}

		/// <summary>
		/// Maps script error result models into an existing dictionary.
		/// </summary>
		/// <param name="source">The source script error results.</param>
		/// <param name="destination">The destination script error dictionary.</param>
		public void MapInto(IReadOnlyList<BrowserScriptErrorResultModel> source, SyntheticNodeScriptErrorDictionary destination)
		{
			ArgumentNullException.ThrowIfNull(source);
			ArgumentNullException.ThrowIfNull(destination);

			foreach (var error in source)
			{
				// CountRepeats is a byte, so values above 255 are capped at 255.
				var metric = new SyntheticNodeScriptErrorMetric(error.LineNumber, error.ErrorCode, error.Message, error.Url)
				{
					CountRepeats = (byte)Math.Min(255, error.CountRepeats)
				};

				// Errors with an equal key are merged into one entry. Each duplicate adds its own
				// repeats plus one for the occurrence itself. For example, an existing 0 plus a
				// duplicate with 2 gives 3, capped at 255.
				var key = metric.Key.ToString();
				if (destination.DictionaryScriptErrors.TryGetValue(key, out var existing))
				{
					existing.CountRepeats = (byte)Math.Min(255, existing.CountRepeats + metric.CountRepeats + 1);
				}
				else
				{
					destination.DictionaryScriptErrors[key] = metric;
				}
			}
		}
	}
}
