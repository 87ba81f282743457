namespace MivoRia.Common.Interfaces.Orchestra
{
    /// <summary>
    /// The OrchestraExtractorRegistry interface.
    /// </summary>
    public interface IOrchestraExtractorRegistry : IOrchestraExtractor, IOrchestraExtractorFlyweight
    {
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        string Name { get; set; }
    }
}
