/*
 * Lookback intervals numbered by position, from None at 0 to CurrentQuarter at 8.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableLightCustomReportLookbackIntervalType {
        None,
        Hour,
        Day,
        Week,
        Month,
        Quarter,
        CurrentWeek,
        CurrentMonth,
        CurrentQuarter,
    }
}
