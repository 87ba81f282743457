/*
 * Extends the extractor registry with metric settings: an aggregator, a computation type and a
 * sampling multiplier. The constructors mirror the base ones and default the computation type to
 * Average, and the copy constructor fills the copy's aggregator from the source's Clone result.
 */
namespace MivoRia.Common.Interfaces.Orchestra
{
    public class OrchestraMetricRegistry : OrchestraExtractorRegistry, IOrchestraMetricRegistry
    {
        public IOrchestraAggregator Aggregator
        {
            get;
            set;
        }

        public OrchestraMetricComputationType ComputationType
        {
            get;
            set;
        }

        public double SamplingMultiplier
        {
            get;
            set;
        }

        /// <summary>
        /// Leaves every property at its type default, so ComputationType is not set to Average
        /// here.
        /// </summary>
        public OrchestraMetricRegistry()
        {
        }

        public OrchestraMetricRegistry(
            System.Enum lookup,
            OrchestraMetricComputationType computationType = OrchestraMetricComputationType.Average,
            string description = null,
            bool isReserved = false)
            : base(lookup, description, isReserved)
        {
            ComputationType = computationType;
        }

        public OrchestraMetricRegistry(
            int lookupId,
            OrchestraMetricComputationType computationType = OrchestraMetricComputationType.Average,
            string name = null,
            string description = null,
            bool isReserved = false)
            : base(lookupId, name, description, isReserved)
        {
            ComputationType = computationType;
        }

        public OrchestraMetricRegistry(
            string lookupKey,
            OrchestraMetricComputationType computationType = OrchestraMetricComputationType.Average,
            string name = null,
            string description = null,
            bool isReserved = false)
            : base(lookupKey, name, description, isReserved)
        {
            ComputationType = computationType;
        }

        public OrchestraMetricRegistry(OrchestraMetricRegistry copyFrom)
            : base(copyFrom)
        {
            // A null aggregator stays null in the copy, and a Clone result that is not an
            // IOrchestraAggregator also yields null because of the as cast.
            if (null != copyFrom.Aggregator)
            {
                Aggregator = copyFrom.Aggregator.Clone() as IOrchestraAggregator;
            }
            ComputationType = copyFrom.ComputationType;
        }
    }
}
