namespace MivoRia.Common.Interfaces.Orchestra
{
    using System;
    using System.Collections.Generic;

    using global::MivoRia.Common.Interfaces.Core;

    /// <summary>
    /// IOrchestraAggregator Interface
    /// </summary>
    public interface IOrchestraAggregator : IBinaryReaderWriter, ICloneable, IComparable
    {
        #region Public Properties

        /// <summary>
        /// Gets the counter Nullable.
        /// </summary>
        double CounterNonNullable { get; }

        /// <summary>
        /// Gets the counter nullable.
        /// </summary>
        double? CounterNullable { get; }

        /// <summary>
        /// Gets the default computation type.
        /// </summary>
        OrchestraMetricComputationType DefaultComputationType { get; }

        /// <summary>
        /// Gets a value indicating whether requirement for dimensions to be further aggregated.
        /// </summary>
        bool OnlyPermitDefaultComputationType { get; }

        /// <summary>
        /// Gets a value indicating whether requirement for dimensions to be further aggregated.
        /// </summary>
        bool RequiresDimensions { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds one observation to the running state. Implementations may ignore values that do not
        /// apply to their metric.
        /// </summary>
        void Aggregate(double value);

        /// <summary>
        /// The aggregate.
        /// </summary>
        /// <param name="value1">The value.</param>
        /// <param name="value2">The value.</param>
        void Aggregate(double value1, double value2);

        /// <summary>
        /// The aggregate.
        /// </summary>
        /// <param name="values">The values.</param>
        void Aggregate(double[] values);

        /// <summary>
        /// Receives non-numeric input, for example strings for distinct counts; the accepted
        /// runtime types depend on the implementation.
        /// </summary>
        void AggregateObject(object value);

        /// <summary>
        /// Adds to a counter rather than recording a new observation.
        /// </summary>
        void Increment(double incr);

        /// <summary>
        /// The generate metric.
        /// </summary>
        /// <param name="computation">
        /// The computation.
        /// </param>
        /// <returns></returns>
        object GenerateMetric(OrchestraMetricComputationType computation);

        /// <summary>
        /// Gets the list of computation types available.
        /// </summary>
        /// <returns></returns>
        HashSet<OrchestraMetricComputationType> GetComputationTypes();

        /// <summary>
        /// Receives the dimensions used for any further aggregation; it is relevant when
        /// RequiresDimensions is true and is expected before values are aggregated.
        /// </summary>
        void Prepare(IList<IOrchestraDimension> listDimensionsForAggregating);

        /// <summary>
        /// The reset.
        /// </summary>
        void Reset();

        #endregion
    }

    /// <summary>
    /// The OrchestraAggregatorApdex interface.
    /// </summary>
    public interface IOrchestraAggregatorApdex : IOrchestraAggregator
    {
        /// <summary>
        /// Satisfied and tolerating counts are kept separately so that GenerateScore can derive
        /// Score from them. For example, in the usual Apdex form (satisfied + tolerating / 2) /
        /// total, 60 satisfied and 20 tolerating out of 100 gives 0.7.
        /// </summary>
        long CounterSatisfied { get; set; }

        long CounterTolerating { get; set; }

        /// <summary>
        /// Threshold is the response-time boundary for satisfied; FrustrationRatio presumably
        /// scales it into the frustrated boundary, but only the implementation decides.
        /// </summary>
        float FrustrationRatio { get; set; }

        /// <summary>
        /// A byte, so the score is held as a value from 0 to 255 rather than as a fraction.
        /// </summary>
        byte Score { get; set; }

        float Threshold { get; set; }

        /// <summary>
        /// Recomputes Score from the counters; call it after aggregating and before reading Score.
        /// </summary>
        void GenerateScore();
    }

    /// <summary>
    /// The OrchestraAggregator interface.
    /// </summary>
    public interface IOrchestraAggregatorAverage : IOrchestraAggregator
    {
        /// <summary>
        /// Gets the average.  This is calculated if needed.
        /// </summary>
        double Average { get; }

        /// <summary>
        /// Gets the average.  This property returns null if the average was not calculated previously.
        /// </summary>
        double? AverageNullable { get; }

        /// <summary>
        /// Gets or sets the max.
        /// </summary>
        double Max { get; set; }

        /// <summary>
        /// Gets the max nullable.
        /// </summary>
        double? MaxNullable { get; }

        /// <summary>
        /// Gets or sets the min.
        /// </summary>
        double Min { get; set; }

        /// <summary>
        /// Gets the min nullable.
        /// </summary>
        double? MinNullable { get; }

        /// <summary>
        /// Gets the total.
        /// </summary>
        double Total { get; }

        /// <summary>
        /// Gets the total.
        /// </summary>
        double? TotalNullable { get; }
    }

    /// <summary>
    /// The OrchestraAggregatorAverageSampled interface.
    /// </summary>
    public interface IOrchestraAggregatorAverageSampled : IOrchestraAggregatorAverage, IOrchestraAggregatorSampled
    {
        /// <summary>
        /// Sampled totals are kept apart from the plain ones. SumSquared together with the sums
        /// allows a variance to be estimated for the standard error.
        /// </summary>
        double SampledCounter { get; }

        double SampledSum { get; }

        double SumSquared { get; }
    }

    /// <summary>
    /// The OrchestraAggregatorBoxPlot interface.
    /// </summary>
    public interface IOrchestraAggregatorBoxPlot : IOrchestraAggregatorAverage
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the lower quartile.
        /// </summary>
        double LowerQuartile { get; set; }

        /// <summary>
        /// Gets or sets the median.
        /// </summary>
        double Median { get; set; }

        /// <summary>
        /// Gets or sets the percentile 85.
        /// </summary>
        double Percentile85 { get; set; }

        /// <summary>
        /// Gets the percentile 95.
        /// </summary>
        double Percentile95 { get; }

        /// <summary>
        /// Gets or sets the upper quartile.
        /// </summary>
        double UpperQuartile { get; set; }

        #endregion
    }

    /// <summary>
    /// The OrchestraAggregatorHistogram interface.
    /// </summary>
    public interface IOrchestraAggregatorHistogram : IOrchestraAggregatorAverage
    {
        /// <summary>
        /// Gets the bit flags value.
        /// </summary>
        int BitFlagsValue { get; }

        /// <summary>
        /// Gets the count intervals.
        /// </summary>
        int CountIntervals { get; }

        /// <summary>
        /// Gets the data max.
        /// </summary>
        double DataMax { get; }

        /// <summary>
        /// Gets the data min.
        /// </summary>
        double DataMin { get; }

        /// <summary>
        /// Gets the interval size.
        /// </summary>
        double IntervalSizeValue { get; }

        /// <summary>
        /// Gets the stuttered logarithmic histogram base 10 multiple.
        /// </summary>
        byte StutteredLogarithmicHistogramBase10Multiple { get; }

        /// <summary>
        /// Returns one histogram bucket by index: its upper bound and its count. Index must be in
        /// the range 0 to CountIntervals - 1.
        /// </summary>
        void GetIntervalMaxAndCounter(int index, out double max, out double count);

        /// <summary>
        /// The get list interval max values.
        /// </summary>
        /// <returns>
        /// The System.Double[][].
        /// </returns>
        double[] GetListIntervalMaxValues();
    }

    /// <summary>
    /// Distinct counting: small sets are kept exact in a hash set, and large ones in an approximate
    /// HyperLogLog sketch.
    /// </summary>
    public interface IOrchestraAggregatorHyperLogLog : IOrchestraAggregator
    {
        /// <summary>
        /// Counter and total of sample multipliers, used to scale the distinct estimate when input
        /// was sampled.
        /// </summary>
        long SampleRateCounter { get; }

        double SampleRateTotal { get; }

        /// <summary>
        /// Returned as object so that this interface does not depend on the concrete set type.
        /// </summary>
        object GetLowVolumeHashSet();

        /// <summary>
        /// Returned as object so that this interface does not depend on the concrete sketch type.
        /// </summary>
        object GetHighVolumeHyperLogLog();
    }

    /// <summary>
    /// The OrchestraAggregatorMedian interface.
    /// </summary>
    public interface IOrchestraAggregatorMedian : IOrchestraAggregatorAverage
    {
        /// <summary>
        /// Gets the counter median.
        /// </summary>
        int CounterMedian { get; }

        /// <summary>
        /// Null when no median has been computed yet; see UpdateMedian.
        /// </summary>
        double? MedianNullable { get; }

        /// <summary>
        /// Gets the enumerable.
        /// </summary>
        /// <returns>
        /// enumerable.
        /// </returns>
        IEnumerable<double> GetEnumerable();

        /// <summary>
        /// Null when there are no values. The percentile scale, 0 to 1 or 0 to 100, is set by the
        /// implementation.
        /// </summary>
        double? GetPercentileNullable(double percentile);

        /// <summary>
        /// Gets the value for the relative index.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The value.
        /// </returns>
        double GetValue(int index);

        /// <summary>
        /// GetValue and the percentile lookups rely on sorted order, so Sort must run after the
        /// last aggregation.
        /// </summary>
        void Sort();

        /// <summary>
        /// Recomputes the median from the current values, which are expected to be sorted first.
        /// </summary>
        void UpdateMedian();
    }

    /// <summary>
    /// The OrchestraAggregatorMedianSampled interface.
    /// </summary>
    public interface IOrchestraAggregatorMedianSampled : IOrchestraAggregatorMedian, IOrchestraAggregatorSampled
    {
        /// <summary>
        /// Gets the enumerable.
        /// </summary>
        /// <returns>The System.Collections.Generic.IEnumerable`1[T -&gt; System.Double].</returns>
        IEnumerable<(double, double)> GetEnumerableSampled();

        /// <summary>
        /// Gets the value for the relative index.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The value.
        /// </returns>
        (double, double) GetValueSampled(int index);
    }

    /// <summary>
    /// The OrchestraAggregatorMultiHistogram interface.
    /// </summary>
    public interface IOrchestraAggregatorMultiHistogram : IOrchestraAggregatorHistogram
    {
        /// <summary>
        /// Gets the counter multi.
        /// </summary>
        IOrchestraAggregatorMultiHistogramData CounterMulti { get; }

        /// <summary>
        /// Gets the dimensions.
        /// </summary>
        byte Dimensions { get; }

        /// <summary>
        /// Gets the max multi.
        /// </summary>
        IOrchestraAggregatorMultiHistogramData MaxMulti { get; }

        /// <summary>
        /// Gets the min multi.
        /// </summary>
        IOrchestraAggregatorMultiHistogramData MinMulti { get; }

        /// <summary>
        /// Gets the total multi.
        /// </summary>
        IOrchestraAggregatorMultiHistogramData TotalMulti { get; }

        /// <summary>
        /// The get interval max and counter.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <param name="max">
        /// The max.
        /// </param>
        /// <param name="count">
        /// The count.
        /// </param>
        void GetIntervalMaxAndCounter(int index, out double max, out IOrchestraAggregatorMultiHistogramData count);
    }

    /// <summary>
    /// The OrchestraAggregatorMultiHistogramData interface.
    /// </summary>
    public interface IOrchestraAggregatorMultiHistogramData
    {
        /// <summary>
        /// Gets the number of elements in the multi histogram data.
        /// </summary>
        int DataLength { get; }

        /// <summary>
        /// Aggregates the value.
        /// </summary>
        /// <param name="other">The other.</param>
        void Add(IOrchestraAggregatorMultiHistogramData other);

        /// <summary>
        /// The get value.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The double.
        /// </returns>
        double GetValue(int index);

        /// <summary>
        /// maximum of specified item in this, and other.
        /// </summary>
        /// <param name="other">The other.</param>
        void Max(IOrchestraAggregatorMultiHistogramData other);

        /// <summary>
        /// minimum of specified item in this, and other.
        /// </summary>
        /// <param name="other">The other.</param>
        void Min(IOrchestraAggregatorMultiHistogramData other);
    }

    /// <summary>
    /// The OrchestraAggregatorRatio interface.
    /// </summary>
    public interface IOrchestraAggregatorRatio : IOrchestraAggregator
    {
        /// <summary>
        /// Gets the numerator.
        /// </summary>
        double Numerator { get; }
    }

    /// <summary>
    /// The OrchestraAggregatorRatioSampled interface.
    /// </summary>
    public interface IOrchestraAggregatorRatioSampled : IOrchestraAggregatorRatio, IOrchestraAggregatorSampled
    {
        /// <summary>
        /// With the sampled totals, this allows a standard error of the ratio to be estimated.
        /// </summary>
        double NumeratorSquared { get; }

        double SampledDenominator { get; }

        double SampledNumerator { get; }
    }

    /// <summary>
    /// The OrchestraAggregatorSampled interface.
    /// </summary>
    public interface IOrchestraAggregatorSampled : IOrchestraAggregator
    {
        /// <summary>
        /// Each method mirrors its unsampled counterpart, with sampleMultiplier weighting the
        /// input. For example, a 10% sample passes 10, so one observation counts as ten.
        /// </summary>
        void IncrementSampled(double sampleMultiplier, double incr);

        void AggregateSampled(double sampleMultiplier, double value);

        void AggregateSampled(double sampleMultiplier, double value1, double value2);

        void AggregateSampled(double sampleMultiplier, double[] values);

        void AggregateObjectSampled(double sampleMultiplier, object value);
    }

    /// <summary>
    /// The OrchestraAggregatorSampledData interface.
    /// </summary>
    public interface IOrchestraAggregatorSampledData : IOrchestraAggregator
    {
        /// <summary>
        /// Gets or sets the Standard Error.
        /// </summary>
        double? StandardError { get; set; }

        /// <summary>
        /// Gets or sets the aggregated value.
        /// </summary>
        double Value { get; set; }

        /// <summary>
        /// Gets or sets the aggregated value.
        /// </summary>
        double? ValueNonSampled { get; set; }
    }

    /// <summary>
    /// The OrchestraAggregatorUniqueNumeric interface.
    /// </summary>
    public interface IOrchestraAggregatorUniqueNumeric : IOrchestraAggregator
    {
        /// <summary>
        /// Yields each distinct number once; the order is not defined here.
        /// </summary>
        IEnumerable<double> GetEnumerable();
    }

    /// <summary>
    /// The OrchestraAggregatorUniqueString interface.
    /// </summary>
    public interface IOrchestraAggregatorUniqueString : IOrchestraAggregator
    {
        /// <summary>
        /// Gets the enumerable.
        /// </summary>
        /// <returns>
        /// enumerable.
        /// </returns>
        IEnumerable<string> GetEnumerable();
    }

    /// <summary>
    /// The OrchestraAggregatorUniqueStringDenominatorRatio interface.
    /// </summary>
    public interface IOrchestraAggregatorUniqueStringDenominatorRatio : IOrchestraAggregatorUniqueString
    {
        /// <summary>
        /// Gets the numerator.
        /// </summary>
        long Numerator { get; }
    }

    /// <summary>
    /// The OrchestraAggregatorUniqueStringSampled interface.
    /// </summary>
    public interface IOrchestraAggregatorUniqueStringSampled : IOrchestraAggregatorUniqueString
    {
        /// <summary>
        /// Counter is the raw number of inputs; SampledCounter is the same number weighted by the
        /// sample multipliers.
        /// </summary>
        long Counter { get; }

        double SampledCounter { get; }
    }
}
