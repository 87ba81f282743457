namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableReminderFrequency
    {
        None = 0, // legacy - prior reminder will still be valid
        Minutes1 = 1,
        Minutes5 = 5,
        Minutes10 = 10,
        Minutes15 = 15,
        Minutes30 = 30,
        Minutes60 = 60,
        /// <summary>
        /// Values are minutes, so Daily is 24 × 60 = 1440.
        /// </summary>
        Daily = 1440,
    }
}
