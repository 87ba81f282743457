namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Represents the severity level at which an alert is triggered.
    /// </summary>
    public enum AvailableAlertTriggerLevel : int
    {
        /// <summary>
        /// Warning level.
        /// </summary>
        Warning = 0,

        /// <summary>
        /// Critical level.
        /// </summary>
        Critical = 1,

        /// <summary>
        /// Information level.
        /// </summary>
        Information = 2,
        // members the BackEndDataObjects code (022/084) uses
        Range = 3
    }
}
