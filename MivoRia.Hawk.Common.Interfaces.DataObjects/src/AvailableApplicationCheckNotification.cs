using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Represents a collection of checks using the Flags paradigm.
    /// A Check must be satisfied (i.e. sufficient percentage of test nodes check the test site) before
    /// notifying the relevant system of the state of the check.
    /// </summary>
    [Flags]
    public enum AvailableApplicationCheckNotification : int
    {
        /// <summary>
        /// Represents no known check.
        /// </summary>
        None = 0,

        /// <summary>
        /// Indicates notification by e-mail.
        /// </summary>
        Email = 1 << 0,

        /// <summary>
        /// Indicates notification by API.
        /// </summary>
        Api = 1 << 1,
        // members the BackEndDataObjects code (022/084) uses
        HawkMonitorNotificationApi = 4
    }
}
