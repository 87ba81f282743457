namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public static class SyntheticNodeEnumsExtensions
	{
		// true if flags contains the flagsToTest
		public static bool IsFlagSet(this AvailableSyntheticNodeTagWaterfallMetricFlags flags, AvailableSyntheticNodeTagWaterfallMetricFlags flagsToTest)
		{
			// An empty flagsToTest always gives true; with several bits, every one must be set,
			// not just any.
			return (flags & flagsToTest) == flagsToTest;
		}

		/// <summary>
		/// Returns the changed value; the caller must assign it, since the enum argument is passed
		/// by value.
		/// </summary>
		public static AvailableSyntheticNodeTagWaterfallMetricFlags ChangeFlags(this AvailableSyntheticNodeTagWaterfallMetricFlags flags, AvailableSyntheticNodeTagWaterfallMetricFlags flagsToChange, bool setFlags)
		{
			// if we are removing the flagsToChange from flags, we clear them (flags = 0101 and toRemove = 0100, this will result in 0001
			// we do this by inverting the flagsToChange object and then doing an AND with flags
			if (setFlags == false)
			{
				flagsToChange = (AvailableSyntheticNodeTagWaterfallMetricFlags)(~(int)flagsToChange);
				return (flags & flagsToChange);
			}

			// if we are setting the flags, we will just do a bitwise OR of the two, since the bits to change are the ones we will want to set anyway
			return (flags | flagsToChange);
		}
	}
}
