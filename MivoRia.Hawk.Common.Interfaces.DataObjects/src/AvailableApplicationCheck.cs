using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// This enum represents data model for all the following enums: 
    /// AvailableSyntheticPageCheck
    /// </summary>
    [Flags]
    public enum AvailableApplicationCheck : int
    {
        /// <summary>
        /// Indicates no check.
        /// </summary>
        None = 0,

        /// <summary>
        /// Check a specific notification on no data situation.
        /// </summary>
        CheckOnNoData = 1 << 0,

        /// <summary>
        /// Check a specific notification when wait for improvement e-2-e.
        /// </summary>
        WaitForImprovement = 1 << 1,

        /// <summary>
        /// Check a specific notification on necessity to aggregate observations after they're recalculated.
        /// </summary>
        CanAggregateObservations = 1 << 2,
        // members the BackEndDataObjects code (022/084) uses
        DoNotCheckOnNoData = 8,
        DoNotWaitForImprovement = 16,
        DoObservationAggregation = 32
    }
}
