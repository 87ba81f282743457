/*
 * Two enums: MeasurementClassType, which IMeasurement.MeasurementClass returns, and
 * MeasurementType, a coarse grouping into average, counter, histogram, percentage and ratio.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	/// <summary>
	/// Values are explicit and run without gaps from 0 to 49, alphabetical except UniqueLong and
	/// UniqueLongSampled at 46 and 47; give new members new numbers, since any value kept as a
	/// number would otherwise read back as a different member.
	/// </summary>
	public enum MeasurementClassType
	{
		Apdex = 0,
		BoxPlot = 1,
		ByteAverage = 2,
		ByteMedian = 3,
		ChangeDetection = 4,
		Correlation = 5,
		Counter = 6,
		DoubleAverage = 7,
		DoubleAverageSampled = 8,
		DoubleMedian = 9,
		DoubleMedianSampled = 10,
		FloatAverage = 11,
		FloatMedian = 12,
		GlimpseComplex = 13,
		GlimpseSimple = 14,
		GlimpseSimpleDouble = 15,
		GlimpseUniqueUser = 16,
		Histogram = 17,
		HistogramSampled = 18,
		HyperLogLog = 19,
		IntAverage = 20,
		IntMedian = 21,
		IntSignedAverage = 22,
		IntSignedMedian = 23,
		LeastRecentValue = 24,
		LongAverage = 25,
		LongMedian = 26,
		MostRecentValue = 27,
		Percentage = 28,
		PercentageDouble = 29,
		PercentageSampled = 30,
		Prediction = 31,
		Ratio = 32,
		RatioDouble = 33,
		RatioSampled = 34,
		ShortAverage = 35,
		ShortMedian = 36,
		TestReportQueryCorrelatedMetricContainer = 37,
		TraceRouteGraph = 38,
		UniqueConsecutiveObject = 39,
		UniqueInt = 40,
		UniqueIntSampled = 41,
		UniqueShort = 42,
		UniqueString = 43,
		UniqueStringDenominatorRatio = 44,
		UniqueStringSampled = 45,
		UniqueLong = 46,
		UniqueLongSampled = 47,
		WideHistogram = 48,
		WideHistogramSampled = 49,
	}

	/// <summary>
	/// Shares names such as Counter, Histogram, Percentage and Ratio with MeasurementClassType but
	/// not their numbers: Counter is 1 here and 6 there.
	/// </summary>
	public enum MeasurementType
	{
		Average = 0,
		Counter = 1,
		Histogram = 2,
		Percentage = 3,
		Ratio = 4,
	}
}
