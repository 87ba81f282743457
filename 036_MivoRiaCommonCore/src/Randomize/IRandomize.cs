/*
 * Single-method contract that takes named RandomizeParameter settings to randomize with.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Common.Core.Randomize
{
    public interface IRandomize
    {
        void Randomize(IDictionary<String, RandomizeParameter> parameters);
    }
}
