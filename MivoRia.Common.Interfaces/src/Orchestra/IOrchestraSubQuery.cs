/*
 * Declares read-only sub-query settings for totals, summaries, paging, timestamp localization,
 * record window and histogram intervals, plus a named subset with a settable helper object.
 */
namespace MivoRia.Common.Interfaces.Orchestra
{
    public interface IOrchestraSubQuery : IOrchestraSubQueryFlyweight
    {
        string ReportSubsetName { get; }

        /// <summary>
        /// This is the only settable member across both interfaces.
        /// </summary>
        object HelperObject { get; set; }
    }

    public interface IOrchestraSubQueryFlyweight
    {
        bool IsTimeAggregationLocalizable { get; }
        bool IsTimeAggregationTotal { get; }
        bool ApplyTotalSummaryRecord { get; }
        bool ApplyDimensionSummaryRecords { get; }

        bool IsPagingTypeDefault { get; }
        bool PreventTimestampLocalization { get; }
        int RecordIndexStart { get; }
        int MaxRecords { get; }
        int HistogramIntervals { get; }
    }
}
