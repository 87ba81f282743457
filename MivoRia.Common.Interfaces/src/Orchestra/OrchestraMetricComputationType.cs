/*
 * Enumerates metric computation methods as short codes, covering counts, averages, percentiles,
 * Apdex variants, uniqueness estimates and sampled forms.
 */
namespace MivoRia.Common.Interfaces.Orchestra
{
	/// <summary>
	/// Backed by short, so every value fits in two bytes, and any custom method code must stay
	/// within the short range of up to 32767.
	/// </summary>
	public enum OrchestraMetricComputationType : short
	{
		None									= 0,

		Counter									= 1,
		Average									= 2,
		Median									= 3,
		StandardDeviation						= 4,
		Min										= 5,
		Max										= 6,
		GeometricMean							= 7,
		Percentile95							= 8,
		Percentile85							= 9,
		Histogram								= 10,
		BoxPlot									= 11,
		Apdex									= 12,
		MultiHistogram							= 13,
		InterQuartileRange						= 14,
		Percentile75							= 15,
		Percentile99							= 16,
		GeometricStandardDeviation				= 17,
		PercentileCustom						= 18,
		Percentile25							= 19,
		/// <summary>
		/// Codes skip 20 and 29, and also 35 to 40 before the sampled block, so the values are not
		/// contiguous and cannot serve as gap-free array indexes.
		/// </summary>
		Total									= 21,
		CumulativeDistributionFunction			= 22,
		ApdexPercentileSatisfied				= 23,
		ApdexPercentileTolerating				= 24,
		ApdexPercentileFrustrated				= 25,
		ApdexPercentileNotFrustrated			= 26,
		HyperLogLog								= 27,
		UniqueNumeric							= 28,
		Ratio									= 30,
		Percentage								= 31,
		UniqueString							= 32,
		UniqueStringSampled						= 33,
		UniqueStringDenominatorRatio			= 34,

		// These are special sampled versions of some methods above.
		// Typically operating on up-sampled values.
		CounterSampled							= 41,
		AverageSampled							= 42,
		TotalSampled							= 43,
		RatioSampled							= 44,
		PercentageSampled						= 45,
		MedianSampled							= 46,
		MostRecentValue							= 47,
		LeastRecentValue						= 48,
		Correlation								= 49,
        ChangeDetection                         = 50,
        SampledComplete                         = 51,


        ApdexAll                                = 52,

        UniqueConsecutiveObject                 = 53,

		/// <summary>
		/// Built-in codes end at 53, which leaves the range up to this marker unused.
		/// </summary>
		CustomizedStart							= 256,	// Any plugged in methods must be higher than 256
	}
}
