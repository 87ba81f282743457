namespace MivoRia.Common.Interfaces.Orchestra
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The OrchestraQueryable interface.
    /// </summary>
    public interface IOrchestraQueryable : ICloneable
    {
        /// <summary>
        /// Gets the list of registered dimensions.
        /// </summary>
        IList<IOrchestraDimensionRegistry> ListRegisteredDimensions { get; }

        /// <summary>
        /// Gets the list registered metrics.
        /// </summary>
        IList<IOrchestraMetricRegistry> ListRegisteredMetrics { get; }

        /// <summary>
        /// Gets the timestamp for the object.
        /// </summary>
        DateTime Timestamp { get; }

        /// <summary>
        /// The aggregate.
        /// </summary>
        /// <param name="metric">
        /// The metric.
        /// </param>
        /// <param name="aggregator">
        /// The aggregator.
        /// </param>
        void Aggregate(IOrchestraMetric metric, IOrchestraAggregator aggregator);

        /// <summary>
        /// The get dimension value.
        /// </summary>
        /// <param name="dimension">
        /// The dimension.
        /// </param>
        /// <returns>
        /// The dimension value.
        /// </returns>
        object GetDimension(IOrchestraDimension dimension);

        /// <summary>
        /// The get metric value.
        /// </summary>
        /// <param name="metric">
        /// The metric.
        /// </param>
        /// <returns>
        /// The metric value.
        /// </returns>
        double? GetMetric(IOrchestraMetric metric);

        /// <summary>
        /// The get records.
        /// </summary>
        /// <param name="subQuery">
        /// The subquery.
        /// </param>
        /// <returns>
        /// The IQueryable[T -&gt; System.ValueTuple`2[T1 -&gt; MivoRia.Common.Interfaces.Orchestra.IQLDimensionValue,T2 -&gt; System.Double]].
        /// </returns>
        object GetRecords(IOrchestraSubQuery subQuery);
    }
}
