using System;

using MivoRia.Common.Core.Utility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// Utility class related to measurement manipulation
    /// </summary>
    public static class MeasurementUtility
    {
        /// <summary>
        /// Return a nullable of the order statistic for the given percentile.
        /// </summary>
        /// <param name="medianMeasurement">Median measurement</param>
        /// <param name="percentile">0-99.99, where 50.0 would be the 50th percentile or median</param>
        /// <returns>Result</returns>
        public static double? GetPercentileNullable(IThinMedianMeasurement medianMeasurement, double percentile)
        {
            double? percentileValue = null;

            int counter = medianMeasurement.CounterMedian;

            if (0 < counter)
            {
                // The index comes from the median counter, which is the number of stored values
                // and may differ from Counter.
                int percentileIndex = MathUtility.GetPercentileIndex(percentile, (double)counter);

                // An index outside the stored values yields null instead of a read past the end.
                if (0 <= percentileIndex && percentileIndex < counter)
                {
                    percentileValue = medianMeasurement.GetValue(percentileIndex);
                }
            }

            return percentileValue;
        }

        /// <summary>
        /// Update median based on current values.
        /// Do not use. for testing only
        /// </summary>
        /// <param name="medianMeasurement">Median measurement</param>
        /// <param name="median">Returned median value.</param>
        public static void UpdateMedian(IThinMedianMeasurement medianMeasurement, out double median)
        {
            int counter = medianMeasurement.CounterMedian;
            int index1 = 0;
            int index2 = 0;

            if (0 < counter)
            {
                // The values must be sorted before the middle items are taken as the median.
                medianMeasurement.Sort();

                // With an even count the median is the mean of the two middle values: for 1, 3, 5,
                // 7 it uses indexes 1 and 2, giving (3 + 5) / 2 = 4.
                if (counter % 2 == 0)
                {
                    index2 = counter / 2;
                    index1 = index2 - 1;
                    median = (medianMeasurement.GetValue(index1) + medianMeasurement.GetValue(index2)) / 2d;
                }
                else
                {
                    index1 = (counter - 1) / 2;
                    median = medianMeasurement.GetValue(index1);
                }
            }
            else
            {
                median = 0d;
            }
        }

        /// <summary>
        /// update standard median deviation
        /// </summary>
        /// <param name="medianMeasurement">Median measurement</param>
        /// <param name="standardDeviation">Returned value of standard deviation</param>
        public static void UpdateStandardDeviation(IThinMedianMeasurement medianMeasurement, out double standardDeviation)
        {
            int counter = medianMeasurement.CounterMedian;
            // The stored average is used as the mean, and an empty average becomes 0.
            double countd = medianMeasurement.AverageNullable.GetValueOrDefault();
            double total = 0d;

            // With fewer than two values the deviation is reported as 0.
            if (1 < counter)
            {
                // SquaredDeviationsTotal = sum  ( Ai  - Average) ^ 2
                for (int index = 0; index < counter; index++)
                {
                    total += Math.Pow(medianMeasurement.GetValue(index) - countd, 2);
                }
                // Divides by n, not n - 1, so this is the population standard deviation. For 2 and
                // 4 with a mean of 3 it is sqrt((1 + 1) / 2) = 1.
                total /= counter;

                standardDeviation = Math.Sqrt(total);
            }
            else
            {
                standardDeviation = 0;
            }
        }

        /// <summary>
        /// Update both standard and geometric mean deviation
        /// </summary>
        /// <param name="medianMeasurement">Median measurement</param>
        /// <param name="updateGeometricStandardDeviation">Whether to update standard deviation</param>
        /// <param name="standardDeviation">Returned standard deviation</param>
        /// <param name="geometricMean">Returned geometric mean</param>
        /// <param name="geometricStandardDeviation">Returned geometric standard deviation</param>
        public static void UpdateStandardDeviationAndGeometricMean(IThinMedianMeasurement medianMeasurement, bool updateGeometricStandardDeviation, out double standardDeviation, out double geometricMean, out double geometricStandardDeviation)
        {
            int counter = medianMeasurement.CounterMedian;
            int counterLog = counter;
            double countd = medianMeasurement.AverageNullable.GetValueOrDefault();
            double deviation = 0d;
            double log = 0d;
            standardDeviation = 0;
            // If every value is zero or negative, the arithmetic average stands in for the
            // geometric mean.
            geometricMean = countd;
            geometricStandardDeviation = 0d;

            double value;

            if (1 < counter)
            {
                // SquaredDeviationsTotal = sum  ( Ai  - Average) ^ 2
                // Log01 = Sum (Log01Ai)
                for (int index = 0; index < counter; index++)
                {
                    value = (double)medianMeasurement.GetValue(index);

                    deviation += Math.Pow(value - countd, 2);

                    // A logarithm only exists for positive values, so zeros and negatives are left
                    // out and also removed from the log count.
                    if (value > 0)
                        log += Math.Log(value);
                    else
                        counterLog--;
                }

                // deviation
                deviation /= counter;
                standardDeviation = Math.Sqrt(deviation);

                // mean
                if (0 < counterLog)
                {
                    double logAverage = log / counterLog;
                    geometricMean = Math.Exp(logAverage);

                    // standard deviation
                    if (updateGeometricStandardDeviation)
                    {
                        log = 0d;   // reset it

                        for (int index = 0; index < counter; index++)
                        {
                            value = (double)medianMeasurement.GetValue(index);

                            if (value > 0)
                                log += Math.Pow(Math.Log(value) - logAverage, 2);
                        }

                        // Only positive values contribute, divided by their own count; for 1 and
                        // 100 the log mean is ln 10, and the result is exp(ln 10) = 10.
                        geometricStandardDeviation = Math.Exp(Math.Sqrt(log / counterLog));
                    }
                }
            }
        }

        /// <summary>
        /// Update geometric mean
        /// </summary>
        /// <param name="medianMeasurement">Median measurement</param>
        /// <param name="updateGeometricStandardDeviation">Whether to calculate the geometric standard deviation</param>
        /// <param name="geometricMean">Geometric mean to update</param>
        /// <param name="geometricStandardDeviation">Geometric mean standard deviation to update</param>
        public static void UpdateGeometricMean(IThinMedianMeasurement medianMeasurement, bool updateGeometricStandardDeviation, out double geometricMean, out double geometricStandardDeviation)
        {
            double log = 0d;
            double value;

            int counter = medianMeasurement.CounterMedian;
            int counterLog = counter;

            geometricStandardDeviation = 0d;

            // Every stored value is visited, so a single positive value is its own geometric mean.
            if (0 < counter)
            {
                for (int index = 0; index < counter; index++)
                {
                    value = medianMeasurement.GetValue(index);

                    if (value > 0)
                        log += Math.Log(value);
                    else
                        counterLog--;
                }
            }

            if (0 < counterLog)
            {
                double logAverage = log / counterLog;
                geometricMean = Math.Exp(logAverage);

                // standard deviation
                if (updateGeometricStandardDeviation)
                {
                    log = 0d;   // reset it

                    for (int index = 0; index < counter; index++)
                    {
                        value = medianMeasurement.GetValue(index);

                        if (value > 0)
                            log += Math.Pow(Math.Log(value) - logAverage, 2);
                    }

                    geometricStandardDeviation = Math.Exp(Math.Sqrt(log / counterLog));
                }
            }
            else
            {
                // When no positive values exist, the arithmetic average is reported instead.
                geometricMean = medianMeasurement.AverageNullable.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Generate a histogram from a measurement object
        /// </summary>
        /// <param name="medianMeasurement">Median measurement</param>
        /// <param name="intervals">Intervals to generate histogram</param>
        /// <param name="isLogarithmic">If it is a logarithmic scale, otherwise uses an interval size.</param>
        /// <param name="intervalSize">Size of interval, used when static interval size is used, ignored when logarithmic.</param>
        /// <param name="dataMax">Explicit max for interval, if null default to max in measurement values, overrides max in measurement</param>
        /// <param name="dataMin">Explicit min for interval, if null default to min in measurement values, overrides min in measurement</param>
        /// <param name="useMinOfZero">If true, min will be set to zero, even if explicit datamin has been set.</param>
        /// <param name="allowExtraIntervalBeyondMax">
        /// For logarithmic where max is not defined, allow an additional interval to up to even number. So, a max of 1003 will be 1003, a max of 1000 would be 1000, 2000.
        /// </param>
        /// <param name="useIntervalsForPercentiles">
        /// In a perfect world, we'd rather count percentiles, and they should not be calculated different if during aggregation on the measurement itself or on the histogram.
        /// When this is set to true, we do not calculate percentiles, the value of Intervals is used to indicate how many percentiles to count.    
        /// FOR COMPARISON PURPOSES ONLY - for consumers that only want percentiles, not histogram.
        /// </param>
        /// <param name="isStutteredLogarithmic">A special case. The code takes advantage of the fact that HistogramData is inherently a logarithmic and added unwork to support a stuttered logarithmic where values are 
        /// at 10,20,30,40,50,60,70,80,90,100,200,300,400,500 ... or 1-10,10-20,20-30 ... when this is true stutteredHistogramBase10Multiple must also be set to 1. Note this is only usable if intervals is at 19 (9 at prev 10 factor and 9 for this from 10, -10 and the final data point at 10).</param>
        /// <param name="stutteredHistogramBase10Multiple">This parameter is only used in conjunction with isStutteredLogarithmic and only valid if it is set to one.</param>
        /// <returns>a newly generated histogram - or null if no samples exist</returns>
        public static HistogramData GenerateHistogram(IThinMedianMeasurement medianMeasurement,
            int intervals,
            bool isLogarithmic,
            int intervalSize,
            double? dataMax,
            double? dataMin,
            bool useMinOfZero,
            bool allowExtraIntervalBeyondMax,
            bool useIntervalsForPercentiles,
            bool isStutteredLogarithmic = false,
            byte stutteredHistogramBase10Multiple = 1)
        {
            int counter = medianMeasurement.CounterMedian;

            if (0 == counter)
                return null;

            // These casts assume the counter is non-zero, which the early return for zero
            // guarantees for the base Min and Max properties.
            double max = (double)medianMeasurement.MaxNullable;
            double dmax = dataMax == null ? max : dataMax.Value;
            double min = (double)medianMeasurement.MinNullable;
            // useMinOfZero takes precedence over an explicit dataMin.
            double dmin = useMinOfZero ? 0 : dataMin == null ? min : dataMin.Value;
            double total = medianMeasurement.TotalDouble;
            int i = counter;
            int count = 0;
            int index = 0;

            ThinDoubleMedianSampledMeasurement y = medianMeasurement as ThinDoubleMedianSampledMeasurement;

            bool isSampled = y != null;
            long sampling = 1;

            // Percentile mode turns off interval size, logarithmic scale and the zero minimum
            // before the histogram is built.
            if (useIntervalsForPercentiles)
            {
                intervalSize = 0;
                isLogarithmic = false;
                useMinOfZero = false;
            }

            var histogram = new HistogramData
            (
            intervals,
            isLogarithmic,
            intervalSize,
            dmax,
            dmin,
            allowExtraIntervalBeyondMax,
            useMinOfZero,
            isStutteredLogarithmic,
            stutteredHistogramBase10Multiple: stutteredHistogramBase10Multiple
            );

            histogram.SetMinMaxTotal(min, max, total);

            // Sorting must happen before the percentile lookups and before values are added in
            // order.
            medianMeasurement.Sort();

            if (useIntervalsForPercentiles)
            {
                intervals = histogram.Intervals;
                double[] percentileIntervals = new double[intervals];
                const int percentileNumber = 100;
                // Intervals are spread evenly over 100 percent; with 4 intervals the bounds are
                // the 25th, 50th, 75th and 100th percentiles.
                double percentileStep = (double)percentileNumber / (double)intervals;

                for (index = 0; index < intervals; index++)
                {
                    percentileIntervals[index] = medianMeasurement.GetPercentileNullable(percentileStep * (index + 1)).GetValueOrDefault();
                }

                histogram.ListIntervalMax = percentileIntervals;

                index = 0;
            }

            while (0 < i)
            {
                if (isSampled)
                    sampling = (long)Math.Round(y.GetSamplingMultiplier(index));

                // The remaining-item count is passed so the histogram can stop early; a false
                // return ends the loop.
                if (!histogram.Add(medianMeasurement.GetValue(index++), ref count, i--, sampling))
                    break;
            }

            return histogram;
        }

        /// <summary>
        /// Generate a ApdexData
        /// </summary>
        /// <param name="medianMeasurement">Median measurement</param>
        /// <param name="threshold">Threshold with a reasonable expectation of the speed of the item.</param>
        /// <param name="frustrationRatio">Multiplier for threshold to determine the boundary of frustration.</param>
        /// <returns>a newly generated Apdex data - or null if no samples exist</returns>
        public static ApdexData GenerateApdex(IThinMedianMeasurement medianMeasurement, float threshold, float frustrationRatio)
        {
            // This uses CounterMedian, so it reads one value per retained sample.
            int counter = medianMeasurement.CounterMedian;

            if (0 == counter)
                return null;

            ApdexData apdex = new ApdexData(threshold, frustrationRatio, counter);

            for (int index = 0; index < counter; index++)
            {
                apdex.CheckTolerance(medianMeasurement.GetValue(index));
            }

            // The score is computed only after every value has been classified.
            apdex.GenerateScore();

            return apdex;
        }
    }
}
