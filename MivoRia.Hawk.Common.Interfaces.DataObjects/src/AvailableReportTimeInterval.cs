/*
 * Time steps numbered 0 to 4 with None = 0; the values are indexes, not durations.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableReportTimeInterval
    {
        None = 0,
        Minutes5 = 1,
        Hour = 2,
        Day = 3,
        Month = 4,
    }
}
