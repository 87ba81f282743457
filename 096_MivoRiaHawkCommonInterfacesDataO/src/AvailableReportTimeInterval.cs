/*
 * Time buckets from five minutes to a month, numbered 1 to 4; None is 0.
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
