/*
 * Callback signature that receives a version byte and named RandomizeParameter entries.
 */
using System.Collections.Generic;

using MivoRia.Common.Core.Randomize;

namespace MivoRia.Common.Core.IO
{
    public delegate void ReadWriteVersionTestDelegate(byte version, IDictionary<string, RandomizeParameter> parameters);
}
