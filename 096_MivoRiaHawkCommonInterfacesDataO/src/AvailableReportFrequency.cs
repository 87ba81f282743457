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
        /// Declared before CurrentWeek but given the value 7; Enum.GetValues returns members sorted
        /// by value, so it lists 6 before 7.
        /// </summary>
        CurrentMonth = 7,
        CurrentWeek = 6,
    }
}
