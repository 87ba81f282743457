/*
 * Generic callback that receives an Int32 counter and an array of T values.
 */
using System;

namespace MivoRia.Common.Core.Utility
{
    public delegate void PermutationsCallback<T>(Int32 counter, T[] values);
}
