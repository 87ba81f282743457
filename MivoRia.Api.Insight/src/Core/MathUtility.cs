/*
 * Stateless numeric helpers for ordering a range and summarizing samples held in double arrays.
 * The array methods reject null with ArgumentNullException and return 0 when there is too little
 * data rather than throwing.
 */
namespace MivoRia.Api.Insight.Core {
    using System;
    using System.Linq;
    using System.Linq.Expressions;

    public static class MathUtility {
        /// <summary>
        /// Swaps the arguments in place when minValue sorts after maxValue, so (9, 3) becomes (3,
        /// 9); equal values stay as they are.
        /// </summary>
        public static void VerifyRange<T>(ref T minValue, ref T maxValue)
            where T : IComparable<T> {
            if (minValue.CompareTo(maxValue) > 0) {
                T temp = maxValue;
                maxValue = minValue;
                minValue = temp;
            }
        }

        public static double GetPercentage(double numerator, double denominator) { return GetPercentage(numerator, denominator, 2); }
        public static double GetPercentage(double numerator, double denominator, int decimals) {
            double percentage = 0;
            // A zero or negative denominator gives 0; 1 of 3 gives 33.33 with the default two
            // decimals.
            if (denominator > 0) {
                percentage = (100 * numerator) / denominator;
            }
            return Math.Round(percentage, decimals);
        }

        public static double GetMedian(double[] array, bool doSort) {
            if (array == null) {
                throw new ArgumentNullException("array");
            }
            double median = 0;
            int length = array.Length;
            int offset = 0;
            int halfOffset = 0;
            if (length > 0) {
                // Sorts in place, reordering the caller's array; with doSort false the array must
                // already be sorted for the result to be a median.
                if (doSort  && (length > 1)) {
                    Array.Sort(array);
                }
                // Even length averages the two middle items: [1, 3, 5, 7] uses indexes 1 and 2,
                // giving (3 + 5) / 2 = 4; odd length takes the single middle one.
                if ((length & 1) == 0) {
                    halfOffset = length >> 1;
                    offset = halfOffset - 1;
                    median = (array[offset] + array[halfOffset]) / 2;
                }
                else {
                    offset = (length - 1) >> 1;
                    median = array[offset];
                }
            }
            return median;
        }

        public static double GetStandardDeviation(double[] array) {
            if (array == null) {
                throw new ArgumentNullException("array");
            }
            double deviation = 0; 
            double diffAccumulator = 0;
            double diffSqrAccumulator = 0;
            double average = 0;
            int length = array.Length;
            int index = 0;
            // Population deviation, dividing by length rather than length - 1; fewer than two
            // elements give 0. Example [2, 4]: average 3, squares 1 + 1 = 2, 2 / 2 = 1, root 1.
            if (length > 1) {
                for (; index < length; index++) {
                    diffAccumulator += array[index];
                }
                average = diffAccumulator / length;
                for (index = 0; index < length; index++) {
                    diffSqrAccumulator += Math.Pow(array[index] - average, 2);
                }
                diffSqrAccumulator = diffSqrAccumulator / length;
                deviation = Math.Sqrt(diffSqrAccumulator);
            }
            return deviation;
        }

        /// <summary>
        /// Uses the supplied average instead of computing it, so it must be the array's mean for
        /// the result to be its deviation.
        /// </summary>
        public static double GetStandardDeviation(double[] array, double average) {
            if (array == null) {
                throw new ArgumentNullException("array");
            }
            double deviation = 0;
            double diffSqrAccumulator = 0;
            int length = array.Length;
            int index = 0;
            if (length > 1) {
                for (; index < length; index++) {
                    diffSqrAccumulator += Math.Pow(array[index] - average, 2);
                }
                diffSqrAccumulator = diffSqrAccumulator / length;
                deviation = Math.Sqrt(diffSqrAccumulator);
            }
            return deviation;
        }

        public static double GetGeometricMean(double[] array) {
            if (array == null) {
                throw new ArgumentNullException("array");
            }
            double mean = 0;
            double logAccumulator = 0;
            int length = array.Length;
            int index = 0;
            // Averages natural logs, then exponentiates: [2, 8] gives (ln 2 + ln 8) / 2 = ln 4, so
            // 4. A zero element makes the result 0, a negative one NaN.
            if (length > 1) {
                for (; index < length; index++) {
                    logAccumulator += Math.Log(array[index]);
                }
                mean = Math.Exp((1.0 / length) * logAccumulator);
            }
            else if (length == 1) {
                // A single value is its own geometric mean; an empty array keeps 0.
                mean = array[0];
            }
            return mean;
        }

        /// <summary>
        /// Zero-based index of a percentile in count sorted items: 90 of 10 gives round(9) - 1 = 8;
        /// banker's rounding makes 50 of 5 round(2.5) = 2, index 1, and results below 0 become 0.
        /// </summary>
        public static int GetPercentileIndex(double percentile, double count) { return Math.Max(0, (int)Math.Round(((double)percentile / 100) * count) - 1); }
    }
}
