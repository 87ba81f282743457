/*
 * Shared delegate fields for small numeric conversions: packet-loss percentages, a cookie size
 * count, clamping and remapping of integers, and a two-way mapping between unsigned flags and
 * signed storage values.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.Calculations
{
    public static class Formulas
    {
        /// <summary>
        /// Zero total yields 0; for example, 3 of 4 successful gives 100*1/4 = 25.
        /// </summary>
        public static Func<byte, byte, double> PacketLossPercentage = (successful, total) => total > 0 ? 100d * (total - successful) / total : 0;
        public static Func<ushort, ushort, double> PacketLossPercentageUShort = (successful, total) => total > 0 ? 100d * (total - successful) / total : 0;
        public static Func<string, string, int> CookieByteCount = (key, value) =>
        {
            return 1 + key.Length + (value?.Length ?? 0);
        };
        public static Func<int, int> NoNegativeNumbers = (val) =>
        {
            return val < 0 ? 0 : val;
        };
        public static Func<int, int> ZeroAsNegativeOne = (val) =>
        {
            // Zero maps to -1 and negatives clamp to 0, so 0 and -5 stay distinguishable.
            return val == 0 ? -1 : val < 0 ? 0 : val;
        };
        public static Func<int, int> NoInvalidResponseCodes = (val) =>
        {
            return val == 0 ? 299 : val;
        };

        public static Func<ulong, long> ConvertToLong = (metricFlag) =>
        {
            // Values above long.MaxValue become negative; for example, long.MaxValue+1 maps to -1.
            return (long)(metricFlag > long.MaxValue ? (ulong)(-(long)(metricFlag - long.MaxValue)) : metricFlag);
        };

        public static Func<long, ulong> ConvertToULong = (dbFlag) =>
        {
            // Reverses ConvertToLong through unchecked wraparound: -1 becomes long.MaxValue+1.
            return (ulong)(dbFlag < 0 ? -dbFlag + long.MaxValue : dbFlag);
        };
    }
}
