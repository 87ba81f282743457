/*
 * Each value equals its count of minutes, so Daily is 1440 (24 × 60) and None is 0.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableReminderFrequency
    {
        None = 0,
        Minutes1 = 1,
        Minutes5 = 5,
        Minutes10 = 10,
        Minutes15 = 15,
        Minutes30 = 30,
        Minutes60 = 60,
        Daily = 1440
    }


}
