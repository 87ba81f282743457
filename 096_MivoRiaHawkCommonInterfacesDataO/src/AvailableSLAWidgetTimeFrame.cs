/*
 * SLA widget periods numbered 1 to 4; no member has 0, the uninitialised value.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableSLAWidgetTimeFrame
    {
        LastMonth = 1,
        MonthToDate = 2,
        QuarterToDate = 3,
        YearToDate = 4,
    }
}
