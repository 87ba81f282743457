/*
 * Turns report times and measurements into report values. GetDateAggregationKey maps a time to a
 * string key for the chosen aggregation type, so that times in the same bucket give the same key.
 * GetMetricFromMeasurement reads or computes one statistic from a measurement, depending on the
 * requested metric type. Both methods are static and share no state, but the metric method calls
 * sort and update methods on the measurement it is given before reading values from it.
 */
using System;
using System.Globalization;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.CaptureServer.Library.DataContracts.PerfData;
using MivoRia.Hawk.Common.DataObjectsEF.App;
using MivoRia.Hawk.Common.EnumsAndConstants;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces.ReportingV2;
using MivoRia.Hawk.Common.Objects.DataObjects.HawkApp;
using MivoRia.Hawk.Common.Objects.DataObjects.Synthetic.Raw;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
	/// <summary>
	/// Stateless helper: both methods work only on their arguments.
	/// </summary>
	public static class ReportUtility
	{
		#region  ReportUtility

		/// <summary>
		/// Gets the date aggregation key for the given date aggregation type.
		/// </summary>
		/// <param name="dateAggregation">Date aggregation type.</param>
		/// <param name="reportInterval">Date for which the aggregation key needs to be computed.</param>
		/// <returns>Date aggregation key.</returns>
		public static string GetDateAggregationKey(AvailableDateAggregationType dateAggregation, DateTime reportInterval)
		{
			// Most cases floor the time to the start of its bucket and then format it. Cases with
			// no date part (day of week, hour of day, minute of hour, Minutes) give keys that
			// repeat across days, so times from different dates land in the same bucket.
			switch(dateAggregation)
			{
				// None gives an empty key, so every time falls into one single group.
				case AvailableDateAggregationType.None:
					return string.Empty;
				case AvailableDateAggregationType.AllData:
					return DateTimeUtility.GetString(reportInterval.Date, DateTimeUtility.Format.DayDate);
				// The DayOfWeek enum is cast to its number, with Sunday as 0, so any Wednesday
				// gives "3".
				case AvailableDateAggregationType.DayOfWeek:
					return ((int)reportInterval.DayOfWeek).ToString(CultureInfo.InvariantCulture);
                case AvailableDateAggregationType.DayOfWeekHour:
                    return string.Format(CultureInfo.InvariantCulture, "{0}-{1}", (int)reportInterval.DayOfWeek, reportInterval.Hour);
                // The minute is floored to a multiple of five and the hour is left out of the key.
                // For example, Tuesday 14:37 gives "2-35", the same key as Tuesday 09:38.
                case AvailableDateAggregationType.DayOfWeekFiveMinutes:
                    return string.Format(CultureInfo.InvariantCulture, "{0}-{1}", (int)reportInterval.DayOfWeek, 5 * (int)Math.Floor(reportInterval.Minute / 5.0));
				// Drops minutes and seconds by rebuilding the time from the date plus the whole
				// hour.
				case AvailableDateAggregationType.Hourly:
					var dateTime = reportInterval.Date;
					return DateTimeUtility.GetString(dateTime.AddHours(reportInterval.Hour), DateTimeUtility.Format.HourDate);
				case AvailableDateAggregationType.HourOfDay:
					return reportInterval.Hour.ToString(CultureInfo.InvariantCulture);
				// Hours 12 and later go to the noon bucket and earlier hours go to midnight, so
				// 15:20 becomes the date plus 12 hours.
				case AvailableDateAggregationType.Bidaily:
					dateTime = reportInterval.Date;
					return DateTimeUtility.GetString(dateTime.AddHours(reportInterval.Hour >= 12 ? 12 : 0), DateTimeUtility.Format.HourDate);
				// Floors the hour to a multiple of two: hour 7 gives floor(3.5) = 3, times 2 = 6,
				// so 07:45 falls in the 06:00 bucket. The three, four, six and eight hour cases
				// below follow the same steps with their own divisor.
				case AvailableDateAggregationType.TwoHour:
					dateTime = reportInterval.Date;
					return DateTimeUtility.GetString(dateTime.AddHours(2 * Math.Floor(reportInterval.Hour / 2.0)), DateTimeUtility.Format.HourDate);
				case AvailableDateAggregationType.ThreeHour:
					dateTime = reportInterval.Date;
					return DateTimeUtility.GetString(dateTime.AddHours(3 * Math.Floor(reportInterval.Hour / 3.0)), DateTimeUtility.Format.HourDate);
				case AvailableDateAggregationType.FourHour:
					dateTime = reportInterval.Date;
					return DateTimeUtility.GetString(dateTime.AddHours(4 * Math.Floor(reportInterval.Hour / 4.0)), DateTimeUtility.Format.HourDate);
				case AvailableDateAggregationType.SixHour:
					dateTime = reportInterval.Date;
					return DateTimeUtility.GetString(dateTime.AddHours(6 * Math.Floor(reportInterval.Hour / 6.0)), DateTimeUtility.Format.HourDate);
				case AvailableDateAggregationType.EightHour:
					dateTime = reportInterval.Date;
					return DateTimeUtility.GetString(dateTime.AddHours(8 * Math.Floor(reportInterval.Hour / 8.0)), DateTimeUtility.Format.HourDate);
                // The time is passed on unchanged, with no flooring in this method.
                case AvailableDateAggregationType.OneMinute:
                    return DateTimeUtility.GetString(reportInterval, DateTimeUtility.Format.MinuteDate);
                case AvailableDateAggregationType.OneSecond:
                    return DateTimeUtility.GetString(reportInterval, DateTimeUtility.Format.SecondDate);
				// Keeps only the five-minute slot within the hour, with no date or hour, so 10:37
				// and 22:39 both give "35".
				case AvailableDateAggregationType.Minutes:
					return string.Format(CultureInfo.InvariantCulture, "{0}", 5 * (int)Math.Floor(reportInterval.Minute / 5.0));
				case AvailableDateAggregationType.MinuteOfHour:
					return reportInterval.Minute.ToString(CultureInfo.InvariantCulture);
				// Monthly and BillingCycle share one branch, so both give the same key for a given
				// time.
				case AvailableDateAggregationType.Monthly:
				case AvailableDateAggregationType.BillingCycle:
					return DateTimeUtility.GetString(reportInterval, DateTimeUtility.Format.MonthDate);
				// Builds the start of the hour, then adds the minute floored to a multiple of
				// five, so 14:37 gives 14:35. The ten and fifteen minute cases use the same steps
				// with their own step size; 14:37 becomes 14:30 in both.
				case AvailableDateAggregationType.FiveMinute:
					dateTime = reportInterval.Date.AddHours(reportInterval.Hour);
					return DateTimeUtility.GetString(dateTime.AddMinutes(5.0 * Math.Floor(reportInterval.Minute / 5.0)), DateTimeUtility.Format.Minutedate);
				case AvailableDateAggregationType.TenMinutes:
					dateTime = reportInterval.Date.AddHours(reportInterval.Hour);
					return DateTimeUtility.GetString(dateTime.AddMinutes(10.0 * Math.Floor(reportInterval.Minute / 10.0)), DateTimeUtility.Format.Minutedate);
				case AvailableDateAggregationType.FifteenMinute:
					dateTime = reportInterval.Date.AddHours(reportInterval.Hour);
					return DateTimeUtility.GetString(dateTime.AddMinutes(15.0 * Math.Floor(reportInterval.Minute / 15.0)), DateTimeUtility.Format.Minutedate);
				// Minutes 30 and over go to the half hour, so 14:44 becomes 14:30 and 14:29
				// becomes 14:00.
				case AvailableDateAggregationType.HalfHour:
					dateTime = reportInterval.Date.AddHours(reportInterval.Hour);
					return DateTimeUtility.GetString(dateTime.AddMinutes(reportInterval.Minute >= 30 ? 30 : 0), DateTimeUtility.Format.Minutedate);
				// Subtracts the weekday number from the date, which moves back to the preceding
				// Sunday. A Wednesday goes back three days, and a Sunday keeps its own date.
				case AvailableDateAggregationType.Weekly:
					dateTime = reportInterval.Date;
					return DateTimeUtility.GetString(dateTime.AddDays(((int)reportInterval.DayOfWeek) * -1), DateTimeUtility.Format.DayDate);
				case AvailableDateAggregationType.Quarterly:
					return DateTimeUtility.GetString(reportInterval, DateTimeUtility.Format.YearQuarter);
				// Any type without its own case falls back to the five-minute bucket, using the
				// same steps as FiveMinute.
				default:
					dateTime = reportInterval.Date;
					dateTime = dateTime.AddHours(reportInterval.Hour);
					return DateTimeUtility.GetString(dateTime.AddMinutes(5.0 * Math.Floor(reportInterval.Minute / 5.0)), DateTimeUtility.Format.Minutedate);
			}
		}
		#endregion ReportUtility

		/// <summary>
		/// Returns a boxed value whose type depends on dataType: a nullable number for most types,
		/// or a histogram or box plot object. The histogram arguments are used only by the
		/// Histogram, CDF and WideHistogram cases. Returns null for a null measurement, for a type
		/// with no case, or when the measurement lacks the interface its case needs.
		/// </summary>
		public static object GetMetricFromMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricDataType dataType, int histogramIntervals = 10, int histogramIntervalSize = 0, double? histogramDataMax = null)
		{
			object metric = null;

			if (measurement == null)
			{
				return metric;
			}

			// This is null when the measurement does not implement IAverageMeasurement. In that
			// case every branch except Counter and WeightedCounter leaves the metric null.
			var averageMeasurement = measurement as IAverageMeasurement;

			switch (dataType)
			{
				case AvailablePartitionTestReportMetricDataType.Counter:
					metric = measurement.CounterNullable;
					break;
				case AvailablePartitionTestReportMetricDataType.Average:
                    if (averageMeasurement != null)
                    {
                        metric = averageMeasurement.AverageNullable;
                    }
					break;
				case AvailablePartitionTestReportMetricDataType.Maximum:
                    if (averageMeasurement != null)
                    {
                        metric = averageMeasurement.MaxNullable;
                    }
					break;
				case AvailablePartitionTestReportMetricDataType.Minimum:
                    if (averageMeasurement != null)
                    {
                        metric = averageMeasurement.MinNullable;
                    }
					break;
				// The statistic cases cast further to IThinMedianMeasurement and call an update or
				// Sort method on the given measurement before reading the value. The measurement
				// passed in is therefore changed as a side effect.
				case AvailablePartitionTestReportMetricDataType.Median:
					if (averageMeasurement != null)
					{
						var medianMeasurement = averageMeasurement as IThinMedianMeasurement;
					    if (medianMeasurement != null)
					    {
					        medianMeasurement.UpdateMedian();
					        metric = medianMeasurement.MedianNullable;
					    }
					}
					break;
				case AvailablePartitionTestReportMetricDataType.StandardDeviation:
					if (averageMeasurement != null)
					{
						var medianMeasurement = averageMeasurement as IThinMedianMeasurement;
						if (medianMeasurement != null)
						{
							medianMeasurement.UpdateStandardDeviation();
							metric = medianMeasurement.StandardDeviationNullable;
						}
					}
					break;
				// UpdateGeometricMean is called with false here. The GeometricStd case calls it
				// with true and then reads the geometric standard deviation instead.
				case AvailablePartitionTestReportMetricDataType.GeometricMean:
					if (averageMeasurement != null)
					{
						var medianMeasurement = averageMeasurement as IThinMedianMeasurement;
						if (medianMeasurement != null)
						{
							medianMeasurement.UpdateGeometricMean(false);
							metric = medianMeasurement.GeometricMeanNullable;
						}
					}
					break;
				// Percentile cases sort the samples first and then ask for the percentile. P25,
				// P75, P95 and P99 below repeat this with their own percentile.
				case AvailablePartitionTestReportMetricDataType.P85:
					if (averageMeasurement != null)
					{
						var medianMeasurement = averageMeasurement as IThinMedianMeasurement;
					    if (medianMeasurement != null)
					    {
					        medianMeasurement.Sort();
					        metric = medianMeasurement.GetPercentileNullable(85.0);
					    }
					}
					break;
				case AvailablePartitionTestReportMetricDataType.P95:
					if (averageMeasurement != null)
					{
						var medianMeasurement = averageMeasurement as IThinMedianMeasurement;
					    if (medianMeasurement != null)
					    {
					        medianMeasurement.Sort();
					        metric = medianMeasurement.GetPercentileNullable(95.0);
					    }
					}
					break;
				case AvailablePartitionTestReportMetricDataType.Histogram:
				case AvailablePartitionTestReportMetricDataType.CDF:
					if (averageMeasurement != null)
					{
						// The same flag is passed into histogram generation and also decides
						// whether the result is converted afterwards.
						var cdf = dataType == AvailablePartitionTestReportMetricDataType.CDF;
                        var medianMeasurement = averageMeasurement as IThinMedianMeasurement;
                        if (medianMeasurement != null)
                        {
                            // HistogramData is tested before WideHistogramData, so a type matching
                            // both takes this branch. The wide branch passes an extra argument of
                            // 0.
                            if (medianMeasurement is HistogramData histogramData)
                            {
                                metric = histogramData.GenerateHistogram(histogramIntervals, false, histogramIntervalSize, histogramDataMax, null, false, false, cdf, false, 1);
                            }
                            else
                            {
                                if (averageMeasurement is WideHistogramData wideHistogramData)
                                {
                                    metric = wideHistogramData.GenerateHistogram(histogramIntervals, false, histogramIntervalSize, histogramDataMax, null, false, false, cdf, 0, false, 1);
                                }
                                else
                                {
                                    metric = medianMeasurement.GenerateHistogram(histogramIntervals, false, histogramIntervalSize, histogramDataMax, null, false, false, cdf, false, 1);
                                }
                            }

                            // For CDF, only a HistogramData result is converted in place. A result
                            // of any other type is returned without that conversion.
                            if (metric != null && cdf && metric is HistogramData hg)
                            {
                                hg.ConvertToCDF();
                            }
                        }
					}
					break;
				// Box plot and interquartile range are computed by BoxPlotData from the
				// measurement rather than read from a property.
				case AvailablePartitionTestReportMetricDataType.BoxPlot:
					if (averageMeasurement != null)
					{
						var medianMeasurement = averageMeasurement as IThinMedianMeasurement;
					    if (medianMeasurement != null) metric = BoxPlotData.GenerateBoxPlot(medianMeasurement);
					}
					break;
				// WeightedAverage and Total read directly from IAverageMeasurement, with no
				// further cast.
				case AvailablePartitionTestReportMetricDataType.WeightedAverage:
					if (averageMeasurement != null)
						metric = averageMeasurement.WeightedAverageNullable;
					break;
				// Like Counter, this reads from the base measurement, so it works without
				// IAverageMeasurement.
				case AvailablePartitionTestReportMetricDataType.WeightedCounter:
					metric = measurement.WeightedCounterNullable;
					break;
				case AvailablePartitionTestReportMetricDataType.InterQuartileRange:
					if (averageMeasurement != null)
					{
						var medianMeasurement = averageMeasurement as IThinMedianMeasurement;
					    if (medianMeasurement != null)
							metric = BoxPlotData.GenerateInterQuartileRange(medianMeasurement);
					}
					break;
				case AvailablePartitionTestReportMetricDataType.P75:
					if (averageMeasurement != null)
					{
						var medianMeasurement = averageMeasurement as IThinMedianMeasurement;
					    if (medianMeasurement != null)
					    {
					        medianMeasurement.Sort();
					        metric = medianMeasurement.GetPercentileNullable(75.0);
					    }
					}
					break;
				case AvailablePartitionTestReportMetricDataType.P99:
					if (averageMeasurement != null)
					{
						var medianMeasurement = averageMeasurement as IThinMedianMeasurement;
					    if (medianMeasurement != null)
					    {
					        medianMeasurement.Sort();
					        metric = medianMeasurement.GetPercentileNullable(99.0);
					    }
					}
					break;
                    case AvailablePartitionTestReportMetricDataType.GeometricStd:
                        if (averageMeasurement != null)
                        {
                            var gmMeasurement = averageMeasurement as IThinMedianMeasurement;
                            if (gmMeasurement != null)
                            {
                                gmMeasurement.UpdateGeometricMean(true);
                                metric = gmMeasurement.GeometricStandardDeviationNullable;
                            }
                        }
					break;
				case AvailablePartitionTestReportMetricDataType.P25:
					if (averageMeasurement != null)
					{
						var medianMeasurement = averageMeasurement as IThinMedianMeasurement;
					    if (medianMeasurement != null)
					    {
					        medianMeasurement.Sort();
					        metric = medianMeasurement.GetPercentileNullable(25.0);
					    }
					}
					break;
				case AvailablePartitionTestReportMetricDataType.Total:
				    if (averageMeasurement != null)
				        metric = averageMeasurement.TotalDoubleNullable;
				    break;
				// Only WideHistogramData produces a wide histogram; any other measurement leaves
				// the metric null.
				case AvailablePartitionTestReportMetricDataType.WideHistogram:
				    if (averageMeasurement != null)
				    {
				        if (averageMeasurement is WideHistogramData wideHistogramData)
				        {
				            metric = wideHistogramData.GenerateWideHistogram(histogramIntervals, false, histogramIntervalSize, histogramDataMax, null, false, false, 0, 1);
				        }
				    }

				    break;
			}

			return metric;
		}
	}
}
