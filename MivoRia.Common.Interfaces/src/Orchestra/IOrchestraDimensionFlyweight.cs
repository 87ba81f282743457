namespace MivoRia.Common.Interfaces.Orchestra
{
    /// <summary>
    /// The OrchestraDimensionFlyweight interface.
    /// </summary>
    public interface IOrchestraDimensionFlyweight : IOrchestraExtractorFlyweight
    {
        /// <summary>
        /// Gets the associated id mapping.
        /// </summary>
        int? AssociatedId { get; }

        /// <summary>
        /// Get a flag indicating if the dimension will be combined with another, based on the multi-value features.
        /// </summary>
        /// <returns></returns>
        bool CombineMultiValue { get; }

        /// <summary>
        /// Gets a flag indicating if the dimension will be displayed as full text.
        /// </summary>
        bool DisplayAsFullText { get; }

        /// <summary>
        /// Get a flag indicating that the dimension will not be aggregated, essentially relegated to be solely used to page data.
        /// </summary>
        /// <returns></returns>
        bool PageBy { get; }

        /// <summary>
        /// Gets a value indicating whether to suppress summary.
        /// </summary>
        bool SuppressSummary { get; }
    }
}
