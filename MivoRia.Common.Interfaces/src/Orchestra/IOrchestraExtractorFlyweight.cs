namespace MivoRia.Common.Interfaces.Orchestra
{
    /// <summary>
    /// The OrchestraExtractorFlyweight interface.
    /// </summary>
    public interface IOrchestraExtractorFlyweight
    {
        /// <summary>
        /// Gets or sets the formula.
        /// </summary>
        string Formula { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether can be sorted ascending or descending.
        /// </summary>
        bool? IsSortableAscending { get; set; }
    }
}
