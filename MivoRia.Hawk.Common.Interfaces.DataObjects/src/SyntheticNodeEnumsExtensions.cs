/*
 * Bitwise helpers for the waterfall metric flags enum: one tests a group of bits, the other sets
 * or clears it.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public static class SyntheticNodeEnumsExtensions
    {
        public static bool IsFlagSet(this AvailableSyntheticNodeTagWaterfallMetricFlags flags, AvailableSyntheticNodeTagWaterfallMetricFlags flagsToTest)
        {
            // This is true only when every bit of flagsToTest is set. For example, 0b101 tested
            // against 0b100 is true, but against 0b110 it is false. A zero mask always gives true.
            return (flags & flagsToTest) == flagsToTest;
        }

        public static AvailableSyntheticNodeTagWaterfallMetricFlags ChangeFlags(this AvailableSyntheticNodeTagWaterfallMetricFlags flags, AvailableSyntheticNodeTagWaterfallMetricFlags flagsToChange, bool setFlags)
        {
            // Clearing works by ANDing with the complement, so bits outside flagsToChange are kept
            // either way.
            return setFlags ? (flags | flagsToChange) : (flags & ~flagsToChange);
        }
    }
}
