namespace MivoRia.Common.Interfaces.Orchestra
{
    /// <summary>
    /// Registry entries as listed by IOrchestraQueryable: a dimension or a metric with its registry identity.
    /// </summary>
    public interface IOrchestraDimensionRegistry : IOrchestraDimension, IOrchestraExtractorRegistry
    {
    }

    public interface IOrchestraMetricRegistry : IOrchestraMetric, IOrchestraExtractorRegistry
    {
    }
}
