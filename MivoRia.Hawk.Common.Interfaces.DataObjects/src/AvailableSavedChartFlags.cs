using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Each option has its own bit from 0 to 24, so any set of options packs into one int.
    /// </summary>
    [Flags]
    public enum AvailableSavedChartFlags
    {
        None = 0,
        DisableTooltips = 1 << 0,
        UseYAxis = 1 << 1,
        /// <summary>
        /// OnlySuccesses and OnlyFailures use separate bits, so both can be set together.
        /// </summary>
        OnlySuccesses = 1 << 2,
        OnlyFailures = 1 << 3,
        StatisticalChart = 1 << 4,
        ScatterplotChart = 1 << 5,
        DefaultBreakdowns = 1 << 6,
        UseLogarithmic = 1 << 7,
        HistogramChart = 1 << 8,
        OnlyContentFailures = 1 << 9,
        OnlyJsFailures = 1 << 10,
        SLA = 1 << 11,
        UsePercentUnit = 1 << 12,
        ExcludeErrors = 1 << 13,
        CumulativeChart = 1 << 14,
        HeatMap = 1 << 15,
        Raw = 1 << 16,
        TableView = 1 << 17,
        EngagementChart = 1 << 18,
        Visualization = 1 << 19,
        DataView = 1 << 20,
        /// <summary>
        /// Only included in SLA charts on SmartBoard for failed runs that were accepted.
        /// </summary>
        SLAAccepted = 1 << 21,
        /// <summary>
        /// Only included in SLA charts on SmartBoard for failed runs that were purged.
        /// </summary>
        SLAPurged = 1 << 22,
        /// <summary>
        /// Only shows RUM results
        /// </summary>
        RUMSmartboard = 1 << 23,
        /// <summary>
        /// Only shows synthetic results
        /// </summary>
        SyntheticSmartboard = 1 << 24,
    }
}
