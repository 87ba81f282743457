namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Represents the way an alert threshold is evaluated.
    /// </summary>
    public enum AvailableAlertTriggerType : int
    {
        /// <summary>
        /// No trigger type.
        /// </summary>
        None = 0,

        /// <summary>
        /// Default trigger type.
        /// </summary>
        Default = 1,

        /// <summary>
        /// Percentage deviation from the average.
        /// </summary>
        PercentageDeviationFromAverage = 2,

        /// <summary>
        /// Other percentage based trigger.
        /// </summary>
        PercentageOther = 3,
        // members the BackEndDataObjects code (022/084) uses
        DeliquencyPercent = 4,
        Historical = 5,
        PerRun = 6,
        Percent = 7,
        Percentage = 8,
        Value = 9
    }
}
