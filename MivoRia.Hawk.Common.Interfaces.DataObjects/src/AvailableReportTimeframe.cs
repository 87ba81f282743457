/*
 * Preset report timeframes with explicit values written in order and without gaps, from LastHour =
 * 0 to CurrentMonth = 17.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableReportTimeframe
    {
        LastHour = 0,
        Last3Hours = 1,
        Last6Hours = 2,
        Last12Hours = 3,
        Last24Hours = 4,
        Yesterday = 5,
        Last3Days = 6,
        Last7Days = 7,
        Last14Days = 8,
        Last30Days = 9,
        LastWeek = 10,
        Last2Weeks = 11,
        Last4Weeks = 12,
        LastMonth = 13,
        Last3Month = 14,
        LastQuarter = 15,
        CurrentWeek = 16,
        CurrentMonth = 17
    }
}
