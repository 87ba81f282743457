/*
 * Declares one method that randomizes the implementer from named RandomizeParameter settings.
 */
using System.Collections.Generic;

namespace MivoRia.Common.Core.Randomize
{
	public interface IRandomize
	{
		void Randomize(IDictionary<string, RandomizeParameter> parameters);
	}
}
