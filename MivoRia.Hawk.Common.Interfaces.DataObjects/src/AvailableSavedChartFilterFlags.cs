using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Bit 0 is unused and there is no None member, so the lowest flag is 2.
    /// </summary>
    [Flags]
    public enum AvailableSavedChartFilterFlags
    {
        /// <summary>
        /// StartsWith, Contains, Regex and ExactMatch use separate bits and can be combined with
        /// IsGroup and HideQueryString.
        /// </summary>
        StartsWith = 1 << 1,
        Contains = 1 << 2,
        Regex = 1 << 3,
        ExactMatch = 1 << 4,
        /// <summary>
        /// When this is set the filter could result in returning true in multiple timeslots
        /// This results in changing the legend to be a statistical breakdown instead of
        /// just name of filter
        /// </summary>
        IsGroup = 1 << 5,
        /// <summary>
        /// When adding filters for certain entities including glimpse/mobile it may be impossible to know
        /// at the time of input if the url includes a ? character
        /// </summary>
        HideQueryString = 1 << 6,
    }
}
