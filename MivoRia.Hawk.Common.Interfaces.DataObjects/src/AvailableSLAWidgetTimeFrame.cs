/*
 * SLA widget periods numbered from LastMonth = 1 to YearToDate = 4; 0 has no name.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableSLAWidgetTimeFrame
    {
        LastMonth = 1,
        MonthToDate,
        QuarterToDate,
        YearToDate,
    }
}
