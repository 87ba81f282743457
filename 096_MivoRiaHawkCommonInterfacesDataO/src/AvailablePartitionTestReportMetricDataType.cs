namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	/// <summary>
	/// Statistics a report metric can be expressed as, numbered 0 to 28 without gaps, with Counter
	/// as the zero default.
	/// </summary>
	public enum AvailablePartitionTestReportMetricDataType
	{
		Counter = 0,
		Average = 1,
		Median  = 2,
		StandardDeviation = 3,
		Min = 4,
		Max = 5,
		GeometricMean = 6,
		Percentile95 = 7,
		Percentile85 = 8,
		Histogram = 9,
		BoxPlot = 10,
		Apdex = 11,
		WeightedCounter = 12,
		WeightedAverage = 13,
		InterQuartileRange = 14,
		Percentile75 = 15,
		Percentile99 = 16,
		GeometricStandardDeviation = 17,
		/// <summary>
		/// PercentileCustom sits among the fixed percentiles, whose numbers do not follow
		/// percentile order: 95 is 7, 85 is 8, 75 is 15, 99 is 16 and 25 is 19.
		/// </summary>
		PercentileCustom = 18,
		Percentile25 = 19,
		RateHistogram = 20,
        Total = 21,
        CumulativeDistributionFunction = 22,

        ApdexPercentileSatisfied = 23,
        ApdexPercentileTolerating = 24,
        ApdexPercentileFrustrated = 25,
        ApdexPercentileNotFrustrated = 26,

        TraceRouteGraph = 27,

        UniqueCounter = 28
	}
}
