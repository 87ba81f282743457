using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// For Maintenance Windows, available values for the WeekOfMonths setting.
    /// </summary>
    [Flags]
    public enum AvailableWeekOfMonths
    {
        /// <summary>
        /// Flags, so weeks combine: First and Third give 5. A value of 0 selects no week.
        /// </summary>
        First = 1 << 0,
        Second = 1 << 1,
        Third = 1 << 2,
        Fourth = 1 << 3,
        Fifth = 1 << 4
    }
}
