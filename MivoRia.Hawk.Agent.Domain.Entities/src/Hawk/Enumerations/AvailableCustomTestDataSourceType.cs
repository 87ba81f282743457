namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    /// <summary>
    /// Values must never repeat in new releases; values which no longer have a purpose must remain unused.
    /// </summary>
    public enum AvailableCustomTestDataSourceType
    {
        /// <summary>
        /// HttpHeader is zero, so an unset source reads as a header source, not as an absent one.
        /// </summary>
        HttpHeader = 0,
        HttpContent = 1,
        PerformanceMark = 2
    }
}
