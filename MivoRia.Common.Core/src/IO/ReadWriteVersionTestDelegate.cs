/*
 * Declares a callback taking a version byte and named RandomizeParameter values.
 */
using System.Collections.Generic;

using MivoRia.Common.Core.Randomize;

namespace MivoRia.Common.Core.IO
{
	public delegate void ReadWriteVersionTestDelegate(byte version, IDictionary<string, RandomizeParameter> parameters);
}
