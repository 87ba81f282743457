using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Ordinal form of the BitWise enum below. Ordinal n corresponds to bit 1 &lt;&lt; (n - 1); for
    /// example, SortByAscending is ordinal 4 and bit 8. DisplayAsFullText has no ordinal here.
    /// </summary>
    public enum AvailableLightCustomReportNonDateKeyFlags
    {
        /// <summary>
        /// Default, no flags.
        /// </summary>
        None=0,

        /// <summary>
        /// Suppress the summary record for given key.
        /// </summary>
        SuppressSummary,

        /// <summary>
        /// FilterBy supports name based filtering in the query.
        /// It also helps us to avoids hadinling large results.
        /// </summary>
        FilterBy,

        /// <summary>
        /// Apply top non date keys filter.
        /// </summary>
        ApplyTopNonDateKeys,

        /// <summary>
        /// Sort By ASC.
        /// </summary>
        SortByAscending,

        /// <summary>
        /// SortBy DESC.
        /// </summary>
        SortByDescending,
    }

    /// <summary>
    /// Flags representing the selection for non date keys.
    /// </summary>
    [Flags]
    public enum AvailableLightCustomReportNonDateKeyFlagsBitWise
    {
        /// <summary>
        /// Default, no flags.
        /// </summary>
        None=0,

        /// <summary>
        /// Suppress the summary record for given key.
        /// </summary>
        SuppressSummary=1,

        /// <summary>
        /// FilterBy supports name based filtering in the query.
        /// It also helps us to avoids hadinling large results.
        /// </summary>
        FilterBy=2,

        /// <summary>
        /// Apply top non date keys filter.
        /// </summary>
        ApplyTopNonDateKeys=4,

        /// <summary>
        /// Sort By ASC.
        /// </summary>
        SortByAscending=8,

        /// <summary>
        /// SortBy DESC.
        /// </summary>
        SortByDescending=16,

        /// <summary>
        /// Display as full text.
        /// </summary>
        DisplayAsFullText=32,
        // members the BackEndDataObjects code (022/084) uses
        ApplyTopDimensions = 64,
        FilterByValue = 128,
        SortByValueAscending = 256,
        SortByValueDescending = 512
    }
}
