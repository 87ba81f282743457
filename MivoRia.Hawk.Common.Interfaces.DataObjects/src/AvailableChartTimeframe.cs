namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the Chart Timeframes.  Note: If you add a new lookback to this chart, you must also add the time
/// to the FilterChartGranularityBasedOnDateRangeWithOneResult method in the ChartWrapper.
/// </summary>
public enum AvailableChartTimeframe
{
/// <summary>
/// Implicit numbering in declaration order, so new timeframes go at the end; Today is 16.
/// </summary>
LastHour,
Last3Hours,
Last6Hours,
Last12Hours,
Last24Hours,
Yesterday,
Last3Days,
Last7Days,
CurrentWeek,
LastWeek,
Last30Days,
CurrentMonth,
LastMonth,
Last48Hours,
Last30Minutes,
Last5Minutes,
Today
}
}
