/*
 * Compares two arrays element by element with the default equality comparer. The same reference,
 * or both null, counts as equal; one null or a length mismatch does not.
 */
using System.Collections.Generic;

namespace Mivoria.Hawk.Agent.Common.Utility
{
    public static class AgentComparisonUtility
    {
        public static bool ArraysEqual<T>(T[] a1, T[] a2)
        {
            if (ReferenceEquals(a1, a2))
                return true;
            if (a1 == null || a2 == null)
                return false;
            if (a1.Length != a2.Length)
                return false;

            var comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < a1.Length; i++)
            {
                if (!comparer.Equals(a1[i], a2[i])) return false;
            }

            return true;
        }
    }
}
