/*
 * Declares a contract for randomizing an object from named randomize parameters.
 */
using System.Collections.Generic;

namespace MivoRia.Api.Insight.Core
{
	public interface IRandomize
	{
		void Randomize(IDictionary<string, RandomizeParameter> parameters);
	}
}
