namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    using System;

    /// <summary>
    /// Combinable option bits on an application. Each value is a distinct power of two: 1, 2 and 4.
    /// </summary>
    [Flags]
    public enum AvailableApplicationCheck
    {
        None = 0,

        /// <summary>
        /// Treat "NoData" like any other State(Critical, Warning, Information)
        /// </summary>
        CheckOnNoData = 1 << 0,

        /// <summary>
        /// Putting an observation to "Not Configured" if it in a previous state and a newer execution has improved performance
        /// </summary>
        WaitForImprovement = 1 << 1,

        /// <summary>
        /// Aggregation combines observations into simple observations as a curve
        /// </summary>
        CanAggregateObservations = 1 << 2,
    }
}
