namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    /// <summary>
    /// Provides host CPU information useful to CommEng runtime policy selection.
    /// </summary>
    internal interface IHostCpuInfoProvider
    {
        /// <summary>
        /// Gets the total host processor count.
        /// </summary>
        /// <returns>The total host processor count, or <c>null</c> if the count could not be determined.</returns>
        int? GetTotalHostProcessorCount();
    }
}
