using System;

namespace MivoRia.Agent.Foundation.String
{
    /// <summary>
    /// Test-flag checks over a bit set whose flags are ordinal numbers (Hawk's convention): flag value
    /// n is set when bit n-1 of the set is 1; flag 0 (None) is never set.
    /// </summary>
    public static class EnumUtility
    {
        public static bool HasTestFlag<TEnum>(this TEnum testBitFlags, TEnum testFlag) where TEnum : struct, Enum
        {
            var flagOrdinal = Convert.ToUInt64(testFlag);
            return 0 < flagOrdinal && flagOrdinal <= 64 && 0 != (Convert.ToUInt64(testBitFlags) & (1UL << (int)(flagOrdinal - 1)));
        }
    }
}
