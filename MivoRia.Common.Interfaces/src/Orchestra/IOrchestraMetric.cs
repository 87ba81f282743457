namespace MivoRia.Common.Interfaces.Orchestra
{
    /// <summary>
    /// The primary Orchestra Metric interface.
    /// </summary>
    public interface IOrchestraMetric : IOrchestraExtractor, IOrchestraExtractorFlyweight
    {
        /// <summary>
        /// Gets or sets the aggregator.
        /// </summary>
        IOrchestraAggregator Aggregator { get; set; }

        /// <summary>
        /// Gets or sets the computation type.
        /// </summary>
        OrchestraMetricComputationType ComputationType { get; set; }

        /// <summary>
        /// Gets or sets the sampling multiplier.
        /// </summary>
        double SamplingMultiplier { get; set; }
    }
}
