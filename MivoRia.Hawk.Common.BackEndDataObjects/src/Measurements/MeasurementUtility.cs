using System;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// MeasurementUtility to compute median, standard deviation, percentiles, etc..
    /// </summary>
    public static class MeasurementUtility
    {
        /// <summary>
        /// GetPercentileNullable passed percentile using Nearest Rank method
        /// </summary>
        /// <param name="medianMeasurement">IThinMedianMeasurement</param>
        /// <param name="percentile">Value to check, Only works from 1 to 99</param>
        /// <returns>Percentile value if it exists</returns>
        public static double? GetPercentileNullable(IThinMedianMeasurement medianMeasurement,  double percentile)
        {
            double? returnValue = null;

            var counterMedian = medianMeasurement.CounterMedian;
            if (0 < counterMedian)
            {
                // The index from MathUtility is bounds-checked before use, so a percentile outside
                // the working range yields null instead of an exception.
                var index = MathUtility.GetPercentileIndex(percentile, counterMedian);
                if (0 <= index && index < counterMedian)
                {
                    returnValue = medianMeasurement.GetValue(index);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// UpdateMedian of IThinMedianMeasurement
        /// </summary>
        /// <param name="medianMeasurement">IThinMedianMeasurement</param>
        /// <param name="median">median</param>
        public static void UpdateMedian(IThinMedianMeasurement medianMeasurement, out double median)
        {
            // The median is taken over CounterMedian retained values, which may differ from the
            // total Counter.
            var counterMedian = medianMeasurement.CounterMedian;
            var left = 0;
            var right = 0;
            if (0 < counterMedian)
            {
                // Sort values by amount. (double)
                medianMeasurement.Sort();

                // Check for even version
                if (0 == (counterMedian % 2))
                {
                    // For an even count the median is the mean of the two middle values. Example:
                    // 4 values use indices 1 and 2.
                    right = counterMedian / 2;
                    left = right - 1;
                    median = (medianMeasurement.GetValue(left) + medianMeasurement.GetValue(right)) / 2.0;
                }
                else // Odd measurement, take middle
                {
                    // For an odd count the median is the middle value. Example: 5 values use index
                    // 2.
                    left = (counterMedian - 1) / 2;
                    median = medianMeasurement.GetValue(left);
                }
            }
            else
            {
                // An empty measurement reports a median of 0 rather than null.
                median = 0.0;
            }
        }

        /// <summary>
        /// UpdateStandardDeviation the passed Measurements
        /// </summary>
        /// <param name="medianMeasurement">IThinMedianMeasurement</param>
        /// <param name="standardDeviation">standardDeviation</param>
        public static void UpdateStandardDeviation(IThinMedianMeasurement medianMeasurement, out double standardDeviation)
        {
            var counterMedian = medianMeasurement.CounterMedian;
            var average = medianMeasurement.AverageNullable ?? 0.0;
            var variance = 0.0;
            // With zero or one value the deviation is reported as 0.
            if (1 < counterMedian)
            {
                for (int i = 0; i < counterMedian; ++i)
                {
                    var value = (double)medianMeasurement.GetValue(i);
                    variance += Math.Pow(value - average, 2);
                }
                // This is the population variance, divided by n rather than n - 1. Example: values
                // 2 and 4 with average 3 give variance 1 and deviation 1.
                variance /= counterMedian;
                standardDeviation = Math.Sqrt(variance);
            }
            else
            {
                standardDeviation = 0.0;
            }
        }

        /// <summary>
        /// UpdateStandardDeviationAndGeometricMean the passed Measurements
        /// </summary>
        /// <param name="medianMeasurement">IThinMedianMeasurement</param>
        /// <param name="standardDeviation">standardDeviation</param>
        /// <param name="geometricMean">geometricMean</param>
        /// <param name="geometricStandardDeviation">geometricStandardDeviation</param>
        public static void UpdateStandardDeviationAndGeometricMean(IThinMedianMeasurement medianMeasurement, bool updateGeometricStandardDeviation, out double standardDeviation, out double geometricMean, out double geometricStandardDeviation)
        {
            var counterMedian = medianMeasurement.CounterMedian;
            var novelty = counterMedian;
            var average = medianMeasurement.AverageNullable ?? 0.0;
            var variance = 0.0;
            var product = 0.0;
            standardDeviation = 0.0;
            // Defaults: when no positive value exists, the geometric mean falls back to the
            // arithmetic average.
            geometricMean = average;
            geometricStandardDeviation = 0.0;
            if (1 < counterMedian)
            {
                for (int i = 0; i < counterMedian; ++i)
                {
                    var value = (double)medianMeasurement.GetValue(i);
                    variance += Math.Pow(value - average, 2);
                    // Log is undefined for values of zero or below, so those values are skipped
                    // and removed from the divisor. Example: for 1, 4 and 0 the log sum is ln 4
                    // over 2, giving a geometric mean of 2.
                    if (value > 0)
                    {
                        product += Math.Log(value);
                    }
                    else
                    {
                        --novelty;
                    }
                }

                variance /= counterMedian;
                standardDeviation = Math.Sqrt(variance);

                // If every value is zero or negative, the geometric mean keeps its default of the
                // arithmetic average.
                if (0 < novelty)
                {
                    var log = product / novelty;
                    geometricMean = Math.Exp(log);
                    if (updateGeometricStandardDeviation)
                    {
                        product = 0.0;
                        for (int i = 0; i < counterMedian; ++i)
                        {
                            var value = (double)medianMeasurement.GetValue(i);
                            if (value > 0)
                            {
                                product += Math.Pow(Math.Log(value) - log, 2);
                            }
                        }
                        // The geometric standard deviation is exp of the root mean square of log
                        // deviations, counting positive values only.
                        geometricStandardDeviation = Math.Exp(Math.Sqrt(product / novelty));
                    }
                }
            }
        }

        /// <summary>
        /// UpdateGeometricMean the passed Measurements
        /// </summary>
        /// <param name="medianMeasurement">IThinMedianMeasurement</param>
        /// <param name="geometricMean">geometricMean</param>
        /// <param name="geometricStandardDeviation">geometricStandardDeviation</param>
        public static void UpdateGeometricMean(IThinMedianMeasurement medianMeasurement, bool updateGeometricStandardDeviation, out double geometricMean, out double geometricStandardDeviation)
        {
            var product = 0.0;
            var number = 0.0;
            var counterMedian = medianMeasurement.CounterMedian;
            var novelty = counterMedian;
            geometricStandardDeviation = 0.0;
            if (0 < counterMedian)
            {
                for (int i = 0; i < counterMedian; ++i)
                {
                    number = medianMeasurement.GetValue(i);
                    if (number > 0)
                    {
                        product += Math.Log(number);
                    }
                    else
                    {
                        --novelty;
                    }
                }
            }
            // This check also covers an empty measurement, because novelty starts at
            // CounterMedian, which is then 0.
            if (0 < novelty)
            {
                var log = product / novelty;
                geometricMean = Math.Exp(log);
                if (updateGeometricStandardDeviation)
                {
                    product = 0.0;
                    for (int i = 0; i < counterMedian; ++i)
                    {
                        number = medianMeasurement.GetValue(i);
                        if (number > 0)
                        {
                            product += Math.Pow(Math.Log(number) - log, 2);
                        }
                    }
                    geometricStandardDeviation = Math.Exp(Math.Sqrt(product / novelty));
                }
            }
            else
            {
                // Falls back to the arithmetic average, or 0 when there is none.
                geometricMean = medianMeasurement.AverageNullable ?? 0.0;
            }
        }
        /// <summary>
        /// GenerateHistogram, uses the MedianMeasurement to generate a Histogram.  Also computes the Percentiles.
        /// </summary>
        /// <param name="medianMeasurement">IThinMedianMeasurement to use where IntervalName is like NETWORK : DNS : 200 : 99</param>
        /// <param name="intervals">number of intervals</param>
        /// <param name="isLogarithmic">is the Histogram logarithmic</param>
        /// <param name="intervalSize">size of each interval.  
        /// Not used if isLogarithmic, use value 0.  Set number of 0 for logarithmic intervals where 0 is special interval, useful for Collection Exit counting.</param>
        /// <param name="dataMax">pass it the max, or null to use the data.</param>
        /// <param name="dataMin">pass it the min, or null to use the data</param>
        /// <param name="useMinOfZero">should the histogram use 0 as the base value</param>
        /// <param name="allowExtraIntervalBeyondMax">Setting to true allows histogram data that exceeds the "max" value configured. Commonly used for the agent tests</param>
        /// <param name="useIntervalsForPercentiles">use percentile values as the interval boundaries</param>
        /// <param name="isStutteredLogarithmic">Set stuttered logarithmic histogram, only valid with isLogarithmic for now.</param>
        /// <param name="stutteredHistogramBase10Multiple">Base10 multiple factor for stutter at 10, 100, 1000, etc.</param>
        /// <returns>new HistogramData</returns>
        public static HistogramData GenerateHistogram(IThinMedianMeasurement medianMeasurement, int intervals, bool isLogarithmic, int intervalSize, double? dataMax, double? dataMin, bool useMinOfZero, bool allowExtraIntervalBeyondMax, bool useIntervalsForPercentiles, bool isStutteredLogarithmic = false, byte stutteredHistogramBase10Multiple = 1)
        {
            var counterMedian = medianMeasurement.CounterMedian;
            // An empty measurement produces no histogram.
            if (0 == counterMedian)
            {
                return null;
            }
            // Safe to unwrap here only because a non-zero CounterMedian is expected to come with
            // Min and Max values.
            var localMax = medianMeasurement.MaxNullable.Value;
            var max = dataMax ?? localMax;
            var localMin = medianMeasurement.MinNullable.Value;
            // Reads as useMinOfZero ? 0 : (dataMin ?? localMin). The zero base takes priority over
            // a passed minimum.
            var min = useMinOfZero ? 0 : dataMin ?? localMin;
            var localTotal = medianMeasurement.TotalDouble;
            // Create Histogram from data
            var localIntervals = counterMedian;
            var localPosition = 0;
            var number = 0;
            var useSampledData = medianMeasurement is ThinDoubleMedianSampledMeasurement;
            var localWeight = 1L;
            // Turn this off for percentile only.  Longs use these so we don't want to have confusion with the interval boundaries
            if (useIntervalsForPercentiles)
            {
                // Percentile mode forces linear, non-zero-based intervals, so the boundaries come
                // only from the percentile values.
                intervalSize = 0;
                isLogarithmic = false;
                useMinOfZero = false;
            }
            // Create a Histogram, with memory that is number of intervals requested
            var histogramDataReturn = new HistogramData(intervals, isLogarithmic, intervalSize, max, min, allowExtraIntervalBeyondMax, useMinOfZero, isStutteredLogarithmic, null, stutteredHistogramBase10Multiple);
            // Re-assign max, min, and total in the event we are dealing with a logarithmic measurement where additional CollectionExit timings have been added
            histogramDataReturn.SetMinMaxTotal(localMin, localMax, localTotal);
            // Values must be sorted before percentiles are read and before values are added in
            // ascending order.
            medianMeasurement.Sort();
            double localIntermediateMax = 0;
            if (useIntervalsForPercentiles)
            {
                intervals = histogramDataReturn.Intervals;
                var listIntervalMax = new double[intervals];
                // Example: 4 intervals give percentile steps of 25, so the boundaries are the
                // 25th, 50th, 75th and 100th percentiles.
                var percentile = 100.0 / intervals;
                for (localPosition = 0; localPosition < intervals; localPosition++)
                {
                    listIntervalMax[localPosition] = medianMeasurement.GetPercentileNullable(percentile * (localPosition + 1)) ?? 0;
                }
                histogramDataReturn.ListIntervalMax = listIntervalMax;
                localPosition = 0;
            }
            // Get Histogram value from each rendered Median value and add to the HistogramData, 
            // sampled and weighted values are handled here
            while (0 < localIntervals)
            {
                // Get the new Interval
                if (useSampledData)
                {
                    // Gets the multiplier and round it to an integer (its' value is the same in thinMeasurement.Sorted -- 
                    // -- and what we need in this histogramData.Add() call which expects an integer)
                    localWeight = (long)Math.Round(((ThinDoubleMedianSampledMeasurement)medianMeasurement).GetSamplingMultiplier(localPosition));
                }
                localIntermediateMax = medianMeasurement.GetValue(localPosition++);
                // The count of values still to come is passed to Add after this decrement.
                localIntervals--;

                if (!histogramDataReturn.Add(localIntermediateMax, ref number, localIntervals, localWeight))
                {
                    // Stops adding as soon as the histogram refuses a value.
                    break;
                }
            }
            return histogramDataReturn;
        }

        /// <summary>
        /// GenerateApdex, uses the MedianMeasurement to generate a Percentage.
        /// </summary>
        /// <param name="medianMeasurement">IThinMedianMeasurement to use where IntervalName is like NETWORK : DNS : 200 : 99</param>
        /// <param name="threshold">threshold</param>
        /// <param name="frustrationRatio">frustrationRatio</param>
        /// <returns>new ApdexData</returns>
        public static ApdexData GenerateApdex(IThinMedianMeasurement medianMeasurement, float threshold, float frustrationRatio)
        {
            // Apdex iterates over CounterMedian, so it reads one value per retained
            // sample.
            var localIntervals = medianMeasurement.CounterMedian;
            if (0 == localIntervals)
            {
                // An empty measurement produces no Apdex data.
                return null;
            }
            var apdexDataReturn = new ApdexData(threshold, frustrationRatio, localIntervals);
            for (int i = 0; i < localIntervals; i++)
            {
                apdexDataReturn.CheckTolerance(medianMeasurement.GetValue(i));
            }
            // The score is generated only after every value has been checked against the
            // tolerance.
            apdexDataReturn.GenerateScore();
            return apdexDataReturn;
        }
    }
}
