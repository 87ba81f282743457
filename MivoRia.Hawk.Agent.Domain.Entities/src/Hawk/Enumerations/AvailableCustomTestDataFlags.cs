namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    /// <summary>
    /// Values must never repeat in new releases; values which no longer have a purpose must remain unused.
    /// </summary>
    public enum AvailableCustomTestDataFlags
    {
        /// <summary>
        /// Despite the name these are sequential values, not bits, so they must not be combined
        /// with bitwise or. For example, 1 | 2 gives 3, which reads as ChildrenChecking.
        /// </summary>
        None = 0,
        FormatHttpHeaderKey = 1,
        MetricCounter = 2,
        ChildrenChecking = 3,
        MetricTimingSeconds = 4,
        MetricTimingMicroSeconds = 5,
        ForGlimpseFlex = 6,
        FormatJson = 7
    }
}
