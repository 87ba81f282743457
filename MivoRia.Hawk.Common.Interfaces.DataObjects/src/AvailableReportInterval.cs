/*
 * Values are indexes 0 to 7, not minutes: Minutes5 is 1 and Hours24 is 7.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableReportInterval
    {
        Minutes1 = 0,
        Minutes5 = 1,
        Minutes10 = 2,
        Minutes15 = 3,
        Minutes20 = 4,
        Minutes30 = 5,
        Minutes60 = 6,
        Hours24 = 7,
    }
}
