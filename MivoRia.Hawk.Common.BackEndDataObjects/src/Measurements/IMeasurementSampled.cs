/*
 * Sampled counterpart of the measurement calls: every update takes a sample multiplier, and
 * average, counter and total come back as SampledData, optionally rounded to integers.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	public interface IMeasurementSampled
	{
		SampledData GetAverageMetric(bool roundToInteger);
		SampledData GetCounterMetric(bool roundToInteger);
		SampledData GetTotalMetric(bool roundToInteger);
		void DecrementCounter(double sampleMultiplier);
		void IncrementCounter(double sampleMultiplier, long incr);
		void Aggregate(double value, double sampleMultiplier);
	}
}
