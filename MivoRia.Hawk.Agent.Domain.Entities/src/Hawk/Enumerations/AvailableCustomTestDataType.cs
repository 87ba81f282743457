namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    /// <summary>
    /// Values must never repeat in new releases; values which no longer have a purpose must remain unused.
    /// </summary>
    public enum AvailableCustomTestDataType
    {
        /// <summary>
        /// Dimension is zero and is therefore the default for an unset data type.
        /// </summary>
        Dimension = 0,
        Metric = 1
    }
}
