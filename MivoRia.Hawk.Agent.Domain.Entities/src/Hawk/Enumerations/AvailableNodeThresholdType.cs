namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    /// <summary>
    /// Values must never repeat in new releases; values which no longer have a purpose must remain unused.
    /// </summary>
    public enum AvailableNodeThresholdType
    {
        /// <summary>
        /// NodeAgainstTotalAverage is zero and is therefore what an unset threshold type falls back
        /// to.
        /// </summary>
        NodeAgainstTotalAverage = 0,
        AverageAcrossNodes = 1,
        NodeAgainstNodeAverage = 2
    }
}
