/*
 * Extension methods on time series: moving-window statistics that hand a window calculator to
 * MovingWindow, a Pearson correlation over paired values, and resampling whose point values come
 * from linear interpolation or averaging.
 */
using System;
using System.Linq;

namespace MivoRia.Common.Core.TimeSeries
{
    public static class TimeSeriesExtension
    {

        public static TimeSeries<double> MovingAverage(this TimeSeries<double> timeSeries, int length, int minDataPoints = 0, int startIndex = 0, int endIndex = int.MaxValue) => timeSeries.MovingWindow<double>(length, new MovingAverage(), minDataPoints, startIndex, endIndex);
        public static TimeSeries<double> MovingSum(this TimeSeries<double> timeSeries, int length, int minDataPoints = 0, int startIndex = 0, int endIndex = int.MaxValue) => timeSeries.MovingWindow<double>(length, new MovingSum(), minDataPoints, startIndex, endIndex);
        public static TimeSeries<double> MovingSum(this TimeSeries<long> timeSeries, int length, int minDataPoints = 0, int startIndex = 0, int endIndex = int.MaxValue) => timeSeries.MovingWindow<double, double>(length, new MovingSum(), (x) => x, minDataPoints, startIndex, endIndex);
        public static TimeSeries<double> MovingVariance(this TimeSeries<double> timeSeries, int length, int minDataPoints = 0, int startIndex = 0, int endIndex = int.MaxValue) => timeSeries.MovingWindow<double>(length, new MovingVariance(), minDataPoints, startIndex, endIndex);


        /// <summary>
        /// Pairs in which either side is null are skipped. Fewer than two complete pairs, or a zero
        /// denominator such as one side being constant, yields null. For example, (1,2), (2,4) and
        /// (3,6) give n=3, numerator 3*28-6*12=12 and denominator sqrt(6*24)=12, so the result is
        /// 1.
        /// </summary>
        public static double? CorrelationCoefficient(this TimeSeries<(double? X, double? Y)> timeSeries)
        {
            if (timeSeries.Count <= 1)
                return null;
            int n = 0;
            double sumX = 0;
            double sumY = 0;
            double sumXY = 0;
            double sumX2 = 0;
            double sumY2 = 0;
            foreach ((_, (var x, var y)) in timeSeries)
            {
                if (x is null || y is null)
                {
                    continue;
                }
                var xv = x.Value;
                var yv = y.Value;
                n++;
                sumX += xv;
                sumY += yv;
                sumXY += (xv * yv);
                sumX2 += (xv * xv);
                sumY2 += (yv * yv);
            }
            if (n <= 1)
                return null;
            double numerator = (n * sumXY - sumX * sumY);
            //use double to avoid overflow in computing the denominator
            var denominator = Math.Sqrt((n * sumX2 - sumX * sumX) * (n * sumY2 - sumY * sumY));
            return (denominator == 0) ? null : (numerator / denominator);
        }

        public static TimeSeries<double?> ResampleWithInterpolation(this TimeSeries<double?> timeSeries, TimeSpan timeSpan)
        {
            // InterpolateOrAverage is passed to Resample to compute each resampled point.
            return timeSeries.Resample(timeSpan, InterpolateOrAverage);
        }

        /// <summary>
        /// A single source value is returned as it is. When upsampling, the value at dateTime is
        /// interpolated linearly between the first two entries, falling back to whichever value is
        /// present. For example, with ticks 0 and 10, values 2 and 6 and dateTime at tick 5, the
        /// result is 2+4*5/10=4.
        /// </summary>
        private static double? InterpolateOrAverage(DateTime dateTime, bool isUpsampling, System.Collections.Generic.List<(DateTime DateTime, double? Value)> list)
        {
            var n = list.Count;
            if (n == 1)
            {
                return list[0].Value;
            }

            if (isUpsampling)
            {
                var v1 = list[0].Value;
                var v2 = list[1].Value;
                if (v1.HasValue && v2.HasValue)
                {
                    var t1 = list[0].DateTime.Ticks;
                    var t2 = list[1].DateTime.Ticks;
                    var midDateTicks = dateTime.Ticks;
                    var y1 = v1.Value;
                    var y2 = v2.Value;
                    return y1 + (y2 - y1) * (midDateTicks - t1) / (t2 - t1);
                }
                else if (v1.HasValue)
                {
                    return v1;
                }
                else if (v2.HasValue)
                {
                    return v2;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // The average of a nullable sequence ignores nulls and is null when every value is
                // null.
                return list.Average(d => d.Value);
            }
        }
    }
}
