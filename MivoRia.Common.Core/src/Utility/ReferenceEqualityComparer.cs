/*
 * Compares objects by identity alone, so distinct instances with equal values stay apart; hashes
 * use the runtime identity hash, and null hashes to 0.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MivoRia.Common.Core.Utility
{
    public class ReferenceEqualityComparer : IEqualityComparer<object>
    {
        public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer ();

        private ReferenceEqualityComparer(){}

        public bool Equals (object? x, object? y) => ReferenceEquals (x, y);

        public int GetHashCode (object? obj) =>
            obj == null ? 0 : RuntimeHelpers.GetHashCode (obj);
    }
}
