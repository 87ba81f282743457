/*
 * Declares each report-key flag twice. The first enum numbers the flags 1 to 5, and the [Flags]
 * twin turns ordinal n into the bit 1 << (n - 1), so several flags fit in one value.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableLightCustomReportNonDateKeyFlags {
        None = 0,
        SuppressSummary = 1,
        FilterBy = 2,
        ApplyTopNonDateKeys = 3,
        SortByAscending = 4,
        SortByDescending = 5,
    }

    [Flags()]
    public enum AvailableLightCustomReportNonDateKeyFlagsBitWise {
        None = 0,
        SuppressSummary = 1 << ((int)AvailableLightCustomReportNonDateKeyFlags.SuppressSummary - 1),
        FilterBy = 1 << ((int)AvailableLightCustomReportNonDateKeyFlags.FilterBy - 1),
        /// <summary>
        /// ApplyTopNonDateKeys is 3 in the ordinal enum, so its bit is 1 &lt;&lt; 2 = 4.
        /// </summary>
        ApplyTopNonDateKeys = 1 << ((int)AvailableLightCustomReportNonDateKeyFlags.ApplyTopNonDateKeys - 1),
        SortByAscending = 1 << ((int)AvailableLightCustomReportNonDateKeyFlags.SortByAscending - 1),
        SortByDescending = 1 << ((int)AvailableLightCustomReportNonDateKeyFlags.SortByDescending - 1)
    }
}
