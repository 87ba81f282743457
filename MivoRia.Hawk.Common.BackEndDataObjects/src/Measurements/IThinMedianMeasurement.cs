/*
 * Median-capable average measurement: it holds values readable by index and reports a median
 * count, median, percentiles, standard deviation, geometric mean and geometric standard deviation,
 * and builds histograms and Apdex data. Sort and the Update calls are separate from the nullable
 * getters; Update and the geometric-mean updates take a flag choosing whether the geometric
 * standard deviation is computed too.
 */
using MivoRia.Common.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    public interface IThinMedianMeasurement : IAverageMeasurement
    {
        int CounterMedian { get; }
        double? GeometricMeanNullable { get; }
        double? GeometricStandardDeviationNullable { get; }
        double? MedianNullable { get; }
        double? StandardDeviationNullable { get; }

        double? GetPercentileNullable(double percentile);

        double GetValue(int index);

        void Sort();

        void Update(bool updateGeometricStandardDeviation);

        void UpdateMedian();

        void UpdateStandardDeviation();

        void UpdateStandardDeviationAndGeometricMean(bool updateGeometricStandardDeviation);

        void UpdateGeometricMean(bool updateGeometricStandardDeviation);

        HistogramData GenerateHistogram(int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool allowExtraIntervalBeyondMax, bool useIntervalsForPercentiles, bool isStutteredLogarithmic, byte stutteredHistogramBase10Multiple);

        ApdexData GenerateApdex(float threshold, float frustrationRatio);
    }
}
