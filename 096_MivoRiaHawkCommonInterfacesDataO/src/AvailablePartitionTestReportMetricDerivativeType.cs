/*
 * Derivative transforms for a metric series, numbered 1 to 6; None (0) selects none.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public enum AvailablePartitionTestReportMetricDerivativeType
	{
		None = 0,
		MovingAverage = 1,
		MovingMedian = 2,
		ExponentialSmoothing = 3,
		RateOfChange = 4,
		TrendShift = 5,
		TrendShiftMedian = 6,
	}
}
