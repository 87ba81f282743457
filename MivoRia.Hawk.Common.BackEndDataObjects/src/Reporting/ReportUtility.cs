/*
 * Turns raw report data into grouping keys and metric values. GetDateAggregationKey maps a
 * timestamp to a string key for the chosen date aggregation, so intervals that share a key fall
 * into the same report bucket. GetMetricFromMeasurement reads or computes one metric from a
 * measurement and returns it boxed as object, or null when the measurement lacks the needed
 * capability. The two methods share no state and can be called in any order. The metric method
 * does call Sort or Update methods on the measurement it is given before reading values from it.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;

    /// <summary>
    /// Defines helpers used for report data generation.
    /// </summary>
    public static class ReportUtility
    {
        /// <summary>
        /// Gets the date aggregation key.
        /// </summary>
        /// <param name="dateAggregation">The date aggregation type.</param>
        /// <param name="reportInterval">The report interval.</param>
        /// <returns>The data aggregation key.</returns>
        public static string GetDateAggregationKey(AvailableDateAggregationType dateAggregation, DateTime reportInterval)
        {
            // The key keeps only the parts of reportInterval that the aggregation groups by, and
            // finer parts are truncated or floored, so all timestamps in one bucket give equal
            // strings. Date-based keys go through DateTimeUtility.GetString with a named format.
            // Purely numeric keys use the invariant culture, so they do not change with the
            // current thread culture.
            switch (dateAggregation)
            {
                // Every interval gets the same empty key here, which puts all data into a single
                // group.
                case AvailableDateAggregationType.None:
                    return string.Empty;
                case AvailableDateAggregationType.ByDate:
                    return DateTimeUtility.GetString(reportInterval.Date, DateTimeUtility.Format.ShortDate);
                case AvailableDateAggregationType.ByDayOfWeek:
                    // Casting DayOfWeek to int gives 0 for Sunday through 6 for Saturday, so the
                    // key is one digit and ignores the date and time of day.
                    return ((int)reportInterval.DayOfWeek).ToString(CultureInfo.InvariantCulture);
                case AvailableDateAggregationType.ByDayOfWeekAndHourOfDay:
                    // For example, a Tuesday at 14:50 gives "2-14", and every Tuesday at that hour
                    // shares the key whatever its date.
                    return string.Format(CultureInfo.InvariantCulture, "{0}-{1}", (int)reportInterval.DayOfWeek, (int)reportInterval.Hour);
                case AvailableDateAggregationType.ByDayOfWeekAndFiveMinutesOfHour:
                    // Minutes are floored to a multiple of 5. Minute 37 gives 37/5.0 = 7.4, floor
                    // 7, times 5 = 35, so Wednesday at 10:37 yields "3-35". The hour is dropped,
                    // so all hours of that weekday share the same minute buckets.
                    return string.Format(CultureInfo.InvariantCulture, "{0}-{1}", (int)reportInterval.DayOfWeek, (5 * (int)Math.Floor(reportInterval.Minute / 5.0)));
                case AvailableDateAggregationType.ByDateAndHour:
                    // Rebuilding the value from Date plus Hour truncates to the start of the hour,
                    // dropping minutes and seconds.
                    return DateTimeUtility.GetString(reportInterval.Date.AddHours(reportInterval.Hour), DateTimeUtility.Format.MediumDateTime);
                case AvailableDateAggregationType.ByHourOfDay:
                    // Hour only, 0 to 23, so the same hour on different dates shares one key.
                    return ((int)reportInterval.Hour).ToString(CultureInfo.InvariantCulture);
                case AvailableDateAggregationType.ByAM_PM:
                    // Hours 0 to 11 map to midnight and hours 12 to 23 map to noon of the same
                    // date. For example, 14:20 becomes 12:00.
                    return DateTimeUtility.GetString(reportInterval.Date.AddHours(reportInterval.Hour >= 12 ? 12 : 0), DateTimeUtility.Format.MediumDateTime);
                case AvailableDateAggregationType.ByTwoHours:
                    // Floors the hour to a multiple of two: hour 13 gives 13/2.0 = 6.5, floor 6,
                    // times 2 = 12:00. The three-, four-, six- and eight-hour cases below work the
                    // same way with their own step. For example, hour 17 with the eight-hour step
                    // gives floor(2.125) = 2, which is 16:00.
                    return DateTimeUtility.GetString(reportInterval.Date.AddHours(2.0 * Math.Floor(reportInterval.Hour / 2.0)), DateTimeUtility.Format.MediumDateTime);
                case AvailableDateAggregationType.ByThreeHours:
                    return DateTimeUtility.GetString(reportInterval.Date.AddHours(3.0 * Math.Floor(reportInterval.Hour / 3.0)), DateTimeUtility.Format.MediumDateTime);
                case AvailableDateAggregationType.ByFourHours:
                    return DateTimeUtility.GetString(reportInterval.Date.AddHours(4.0 * Math.Floor(reportInterval.Hour / 4.0)), DateTimeUtility.Format.MediumDateTime);
                case AvailableDateAggregationType.BySixHours:
                    return DateTimeUtility.GetString(reportInterval.Date.AddHours(6.0 * Math.Floor(reportInterval.Hour / 6.0)), DateTimeUtility.Format.MediumDateTime);
                case AvailableDateAggregationType.ByEightHours:
                    return DateTimeUtility.GetString(reportInterval.Date.AddHours(8.0 * Math.Floor(reportInterval.Hour / 8.0)), DateTimeUtility.Format.MediumDateTime);
                case AvailableDateAggregationType.ByDateAndHourAndFiveMinutes:
                    // The timestamp is passed unchanged, with no rounding, so any grouping comes
                    // only from the format chosen. The fifteen-minute case below does the same.
                    return DateTimeUtility.GetString(reportInterval, DateTimeUtility.Format.MediumDateTimeWithSeconds);
                case AvailableDateAggregationType.ByDateAndHourAndFifteenMinutes:
                    return DateTimeUtility.GetString(reportInterval, DateTimeUtility.Format.MediumDateTimeWithMS);
                case AvailableDateAggregationType.ByFiveMinutesOfHour:
                    // Minute of the hour only, floored to a multiple of 5. Minute 59 gives "55",
                    // and the date and hour are ignored.
                    return string.Format(CultureInfo.InvariantCulture, "{0}", 5 * (int)Math.Floor(reportInterval.Minute / 5.0));
                case AvailableDateAggregationType.ByMinutesOfHour:
                    // The raw minute, 0 to 59, with no date or hour.
                    return ((int)reportInterval.Minute).ToString(CultureInfo.InvariantCulture);
                case AvailableDateAggregationType.ByDateAndHourAndTenMinutes:
                    // Again the timestamp is passed unchanged, so the format alone decides the
                    // grouping.
                    return DateTimeUtility.GetString(reportInterval, DateTimeUtility.Format.MediumDateTimeWithHours);
                case AvailableDateAggregationType.ByDateAndHourAndSixMinutes:
                    // The hour is kept and the minute is floored to a multiple of 10, so 10:47
                    // becomes 10:40.
                    return DateTimeUtility.GetString(reportInterval.Date.AddHours(reportInterval.Hour).AddMinutes(10.0 * Math.Floor(reportInterval.Minute / 10.0)), DateTimeUtility.Format.MediumDateTimeWithHours);
                case AvailableDateAggregationType.ByDateAndHourAndFourMinutes:
                    // The hour is kept and the minute is floored to a multiple of 15, so 10:47
                    // becomes 10:45.
                    return DateTimeUtility.GetString(reportInterval.Date.AddHours(reportInterval.Hour).AddMinutes(15.0 * Math.Floor(reportInterval.Minute / 15.0)), DateTimeUtility.Format.MediumDateTimeWithHours);
                case AvailableDateAggregationType.ByDateAndHalfHour:
                    // Minutes 30 to 59 map to :30 and minutes 0 to 29 map to :00 of the same hour.
                    return DateTimeUtility.GetString(reportInterval.Date.AddHours(reportInterval.Hour).AddMinutes(reportInterval.Minute >= 30 ? 30 : 0), DateTimeUtility.Format.MediumDateTimeWithHours);
                // C# matches cases by value, not by position, so this default still handles only
                // values not listed anywhere in the switch. It floors minutes to a multiple of 5
                // within the hour, so 10:37 becomes 10:35.
                default:
                    return DateTimeUtility.GetString(reportInterval.Date.AddHours(reportInterval.Hour).AddMinutes(5.0 * Math.Floor(reportInterval.Minute / 5.0)), DateTimeUtility.Format.MediumDateTimeWithHours);
                case AvailableDateAggregationType.ByDateTimeHourWithMaxDate:
                    // Subtracting the day-of-week number moves every day back to the Sunday that
                    // starts its week. A Wednesday (3) goes back three days and a Sunday (0)
                    // stays, and Date drops the time of day, so a whole week shares one key.
                    DateTime adjustedDate = reportInterval.Date.AddDays(-1 * (int)reportInterval.DayOfWeek);
                    return DateTimeUtility.GetString(adjustedDate, DateTimeUtility.Format.ShortDate);
                case AvailableDateAggregationType.ByDateHourAndMinutes:
                    // The timestamp is passed unchanged, and only the format decides the grouping.
                    return DateTimeUtility.GetString(reportInterval, DateTimeUtility.Format.ShortDateTimeHourMinute);
            }
        }

        /// <summary>
        /// Gets the measurement data of the specified metric type from the data element(s).
        /// </summary>
        /// <param name="measurement">The measurement from which to get the metric from.</param>
        /// <param name="dataType">The metric to get from the data element(s).</param>
        /// <param name="histogramIntervals">The number of intervals in the histogram.</param>
        /// <param name="histogramIntervalSize">The size of the intervals in the histogram.</param>
        /// <param name="histogramDataMax">The maximum value of the data in the histogram.</param>
        /// <returns>The metric value, or null when it is not available.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Multiple metrics are calculated in this method.")]
        public static object GetMetricFromMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricDataType dataType, int histogramIntervals = 10, int histogramIntervalSize = 0, double? histogramDataMax = null)
        {
            // null is both the empty result and the "not available" signal, so callers must handle
            // null for every metric type.
            object retVal = null;
            // A null measurement returns null before dataType is looked at.
            if (measurement == null)
            {
                return retVal;
            }

            // Computed once and null when the measurement is not an IAverageMeasurement. In that
            // case every case except Count and WeightedCount leaves retVal null.
            IAverageMeasurement avgMeasurement = measurement as IAverageMeasurement;

            // Each case assigns retVal at most once. Cases that need order statistics also require
            // IThinMedianMeasurement, and they call Update or Sort on the measurement itself
            // before reading its value.
            switch (dataType)
            {
                case AvailablePartitionTestReportMetricDataType.Count:
                    // Count needs only the base IMeasurement, so it works for any non-null
                    // measurement.
                    retVal = measurement.CounterNullable;
                    break;
                case AvailablePartitionTestReportMetricDataType.Average:
                    if (avgMeasurement != null)
                    {
                        retVal = avgMeasurement.AverageNullable;
                    }

                    break;
                case AvailablePartitionTestReportMetricDataType.Maximum:
                    if (avgMeasurement != null)
                    {
                        retVal = avgMeasurement.MaxNullable;
                    }

                    break;
                case AvailablePartitionTestReportMetricDataType.Minimum:
                    if (avgMeasurement != null)
                    {
                        retVal = avgMeasurement.MinNullable;
                    }

                    break;
                case AvailablePartitionTestReportMetricDataType.MedianStatistic:
                    if (avgMeasurement != null)
                    {
                        var avgMeasurementWithMedian = avgMeasurement as IThinMedianMeasurement;
                        if (avgMeasurementWithMedian != null)
                        {
                            // UpdateMedian is called just before MedianNullable is read, and that
                            // property is what this case returns. The standard deviation and
                            // geometric cases below use the same update-then-read pairing.
                            avgMeasurementWithMedian.UpdateMedian();
                            retVal = avgMeasurementWithMedian.MedianNullable;
                        }
                    }

                    break;
                case AvailablePartitionTestReportMetricDataType.StandardDeviation:
                    if (avgMeasurement != null)
                    {
                        var avgMeasurementWithMedian = avgMeasurement as IThinMedianMeasurement;
                        if (avgMeasurementWithMedian != null)
                        {
                            avgMeasurementWithMedian.UpdateStandardDeviation();
                            retVal = avgMeasurementWithMedian.StandardDeviationNullable;
                        }
                    }

                    break;
                case AvailablePartitionTestReportMetricDataType.GeometricMean:
                    if (avgMeasurement != null)
                    {
                        var avgMeasurementWithMedian = avgMeasurement as IThinMedianMeasurement;
                        if (avgMeasurementWithMedian != null)
                        {
                            // UpdateGeometricMean is passed false here. The
                            // GeometricStandardDeviation case passes true and then reads
                            // GeometricStandardDeviationNullable.
                            avgMeasurementWithMedian.UpdateGeometricMean(false);
                            retVal = avgMeasurementWithMedian.GeometricMeanNullable;
                        }
                    }

                    break;
                case AvailablePartitionTestReportMetricDataType.Percentile85:
                    if (avgMeasurement != null)
                    {
                        var avgMeasurementWithMedian = avgMeasurement as IThinMedianMeasurement;
                        if (avgMeasurementWithMedian != null)
                        {
                            // Sort is called before every GetPercentileNullable call in this
                            // method. The percentile cases (25, 75, 85, 95 and 99) differ only in
                            // the value passed.
                            avgMeasurementWithMedian.Sort();
                            retVal = avgMeasurementWithMedian.GetPercentileNullable(85.0);
                        }
                    }

                    break;
                case AvailablePartitionTestReportMetricDataType.Percentile95:
                    if (avgMeasurement != null)
                    {
                        var avgMeasurementWithMedian = avgMeasurement as IThinMedianMeasurement;
                        if (avgMeasurementWithMedian != null)
                        {
                            avgMeasurementWithMedian.Sort();
                            retVal = avgMeasurementWithMedian.GetPercentileNullable(95.0);
                        }
                    }

                    break;
                case AvailablePartitionTestReportMetricDataType.HistogramData:
                case AvailablePartitionTestReportMetricDataType.CDFHistogramData:
                    if (avgMeasurement != null)
                    {
                        // Both histogram types share this path. isCDF is passed into the generator
                        // and also decides the conversion step after it.
                        bool isCDF = (dataType == AvailablePartitionTestReportMetricDataType.CDFHistogramData);

                        var avgMeasurementWithMedian = avgMeasurement as IThinMedianMeasurement;
                        if (avgMeasurementWithMedian != null)
                        {
                            // Picks the most specific GenerateHistogram available: the
                            // HistogramData one first, then WideHistogramData, whose overload
                            // takes an extra argument (0 here) before the trailing flags, and
                            // otherwise the interface method. The caller's histogram arguments
                            // pass through unchanged, defaulting to 10 intervals, size 0 and no
                            // maximum.
                            HistogramData avgmeasurementHistogramData = avgMeasurementWithMedian as HistogramData;
                            if (avgmeasurementHistogramData == null)
                            {
                                WideHistogramData avgmeasurementWideHistogramData = avgMeasurementWithMedian as WideHistogramData;
                                if (avgmeasurementWideHistogramData == null)
                                {
                                    retVal = avgMeasurementWithMedian.GenerateHistogram(histogramIntervals, false, histogramIntervalSize, histogramDataMax, null, false, false, isCDF, false, 1);
                                }
                                else
                                {
                                    retVal = avgmeasurementWideHistogramData.GenerateHistogram(histogramIntervals, false, histogramIntervalSize, histogramDataMax, null, false, false, isCDF, 0, false, 1);
                                }
                            }
                            else
                            {
                                retVal = avgmeasurementHistogramData.GenerateHistogram(histogramIntervals, false, histogramIntervalSize, histogramDataMax, null, false, false, isCDF, false, 1);
                            }

                            // For a CDF request, the generated result also gets ConvertToCDF when
                            // it is a HistogramData. Results of any other type are returned as
                            // generated. The variable avgmeasurementHistogramData is reused here
                            // to hold the result, not the measurement.
                            if (retVal != null && isCDF)
                            {
                                avgmeasurementHistogramData = retVal as HistogramData;
                                if (avgmeasurementHistogramData != null)
                                {
                                    avgmeasurementHistogramData.ConvertToCDF();
                                }
                            }
                        }
                    }

                    break;
                case AvailablePartitionTestReportMetricDataType.BoxPlot:
                    if (avgMeasurement != null)
                    {
                        var avgMeasurementWithMedian = avgMeasurement as IThinMedianMeasurement;
                        if (avgMeasurementWithMedian != null)
                        {
                            // BoxPlotData builds the box plot straight from the measurement, and
                            // nothing is sorted or updated here first.
                            retVal = BoxPlotData.GenerateBoxPlot(avgMeasurementWithMedian);
                        }
                    }

                    break;
                case AvailablePartitionTestReportMetricDataType.WeightedAverage:
                    if (avgMeasurement != null)
                    {
                        // Only the IAverageMeasurement check is needed here, with no
                        // IThinMedianMeasurement step.
                        retVal = avgMeasurement.WeightedAverageNullable;
                    }

                    break;
                case AvailablePartitionTestReportMetricDataType.WeightedCount:
                    // Like Count, this reads from the base measurement and does not need
                    // IAverageMeasurement.
                    retVal = measurement.WeightedCounterNullable;
                    break;
                case AvailablePartitionTestReportMetricDataType.InterQuartileRange:
                    if (avgMeasurement != null)
                    {
                        var avgMeasurementWithMedian = avgMeasurement as IThinMedianMeasurement;
                        if (avgMeasurementWithMedian != null)
                        {
                            // The interquartile range is delegated to BoxPlotData with the same
                            // measurement, again with no Sort call first.
                            retVal = BoxPlotData.GenerateInterQuartileRange(avgMeasurementWithMedian);
                        }
                    }

                    break;
                case AvailablePartitionTestReportMetricDataType.Percentile75:
                    if (avgMeasurement != null)
                    {
                        var avgMeasurementWithMedian = avgMeasurement as IThinMedianMeasurement;
                        if (avgMeasurementWithMedian != null)
                        {
                            avgMeasurementWithMedian.Sort();
                            retVal = avgMeasurementWithMedian.GetPercentileNullable(75.0);
                        }
                    }

                    break;
                case AvailablePartitionTestReportMetricDataType.Percentile99:
                    if (avgMeasurement != null)
                    {
                        var avgMeasurementWithMedian = avgMeasurement as IThinMedianMeasurement;
                        if (avgMeasurementWithMedian != null)
                        {
                            avgMeasurementWithMedian.Sort();
                            retVal = avgMeasurementWithMedian.GetPercentileNullable(99.0);
                        }
                    }

                    break;
                case AvailablePartitionTestReportMetricDataType.GeometricStandardDeviation:
                    if (avgMeasurement != null)
                    {
                        var avgMeasurementWithMedian = avgMeasurement as IThinMedianMeasurement;
                        if (avgMeasurementWithMedian != null)
                        {
                            avgMeasurementWithMedian.UpdateGeometricMean(true);
                            retVal = avgMeasurementWithMedian.GeometricStandardDeviationNullable;
                        }
                    }

                    break;
                case AvailablePartitionTestReportMetricDataType.Percentile25:
                    if (avgMeasurement != null)
                    {
                        var avgMeasurementWithMedian = avgMeasurement as IThinMedianMeasurement;
                        if (avgMeasurementWithMedian != null)
                        {
                            avgMeasurementWithMedian.Sort();
                            retVal = avgMeasurementWithMedian.GetPercentileNullable(25.0);
                        }
                    }

                    break;
                case AvailablePartitionTestReportMetricDataType.TotalSum:
                    if (avgMeasurement != null)
                    {
                        // The running total is read directly, with no update call before it.
                        retVal = avgMeasurement.TotalDoubleNullable;
                    }

                    break;
                case AvailablePartitionTestReportMetricDataType.WideHistogramData:
                    if (avgMeasurement != null)
                    {
                        // Only a measurement that is a WideHistogramData produces a result here,
                        // despite the variable's name. Other average measurements leave retVal
                        // null.
                        var avgMeasurementWithMedian = avgMeasurement as WideHistogramData;

                        if (avgMeasurementWithMedian != null)
                        {
                            // Uses the same caller histogram arguments as the histogram cases,
                            // with fixed trailing arguments 0 and 1 and no CDF flag.
                            retVal = avgMeasurementWithMedian.GenerateWideHistogram(histogramIntervals, false, histogramIntervalSize, histogramDataMax, null, false, false, 0, 1);
                        }
                    }

                    break;
                default:
                    // Any dataType not handled above falls through to here and returns null.
                    break;
            }

            // Results come back boxed. Where a property is a Nullable<T> without a value it boxes
            // to null, so null also covers a present measurement whose metric has no value.
            return retVal;
        }
    }
}
