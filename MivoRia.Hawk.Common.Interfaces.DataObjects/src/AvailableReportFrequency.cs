/*
 * Report frequencies with explicit values from 0 to 7.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableReportFrequency
    {
        Once = 0,
        Hour = 1,
        Day = 2,
        Week = 3,
        Month = 4,
        Quarter = 5,
        /// <summary>
        /// CurrentMonth is 7 even though it is listed before CurrentWeek at 6.
        /// </summary>
        CurrentMonth = 7,
        CurrentWeek = 6,
    }
}
