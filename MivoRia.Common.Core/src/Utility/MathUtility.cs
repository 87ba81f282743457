using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace MivoRia.Common.Core.Utility
{
    /// <summary>
    /// Utility class that provides mathematical utilities.
    /// </summary>
    public static class MathUtility
    {
        #region Validation

        /// <summary>
        /// Verifies that the specified minValue/maxValue pair is in the correct
        /// arrangement swapping the arguments if necessary.
        /// </summary>
        public static void VerifyRange<T>(ref T minValue, ref T maxValue)
            where T : IComparable<T>
        {
            // The pair is swapped only when minValue is strictly greater, so equal values stay as
            // they are.
            if (0 < minValue.CompareTo(maxValue))
            {
                T temp = maxValue;
                maxValue = minValue;
                minValue = temp;
            }
        }

        #endregion
        #region Statistics

        /// <summary>
        /// Gets the percentage of the numerator against the specified denominator.
        /// </summary>
        public static double GetPercentage(double numerator, double denominator)
        {
            return GetPercentage(numerator, denominator, 2);
        }

        /// <summary>
        /// Gets the percentage of the numerator against the specified denominator.
        /// </summary>
        public static double GetPercentage(double numerator, double denominator, int decimals)
        {
            double result = 0;
            // A zero or negative denominator yields 0 instead of dividing. For example, 1 / 3
            // gives 33.33 with 2 decimals.
            if (0 < denominator)
            {
                result = 100 * numerator / denominator;
            }
            // Math.Round with a digit count rounds halves to even.
            return Math.Round(result, decimals);
        }

        /// <summary>
        /// Gets the min, max and average of the values in the array.
        /// </summary>
        public static bool GetMinMaxAverage(double[] array, out double min, out double max, out double average)
        {
            double sum = 0.0;
            double value;
            // A null array is treated as empty, so the method returns false with min, max and
            // average all 0.
            int count = (null != array) ? array.Length : 0;
            bool hasValues = 0 < count;
            min = max = 0;
            if (hasValues)
            {
                for (int index = 0; index < count; index++)
                {
                    value = array[index];
                    sum += value;
                    if (0 < index)
                    {
                        if (value < min)
                        {
                            min = value;
                        }
                        if (value > max)
                        {
                            max = value;
                        }
                    }
                    else
                    {
                        // The first element seeds min and max. Starting them at 0 would give wrong
                        // results for arrays whose values are all positive or all negative.
                        min = max = value;
                    }
                }
                // For example, [2, 4, 9] gives min 2, max 9 and average 5.
                average = sum / count;
            }
            else
            {
                average = 0;
            }
            return hasValues;
        }

        /// <summary>
        /// Gets the median in the array; Optionally sorts the array prior to
        /// computing the median.
        /// </summary>
        public static double GetMedian(double[] array, bool doSort)
        {
            if (null == array)
            {
                throw new ArgumentNullException("array");
            }
            double result = 0;
            int count = array.Length;
            int n0 = 0, n1 = 0;
            if (0 < count)
            {
                if (doSort && 1 < count)
                {
                    // The sort happens in place, so the caller's array is reordered. When doSort
                    // is false, the array must already be sorted for the middle element to be the
                    // median.
                    Array.Sort(array);
                }
                if (0 == (count % 2))
                {
                    // For an even count, the median is the mean of the two middle items. With 4
                    // items, n0 = 1 and n1 = 2, so [1, 2, 4, 8] gives 3.
                    n1 = count / 2;
                    n0 = n1 - 1;
                    result = (array[n0] + array[n1]) / 2;
                }
                else
                {
                    // For an odd count, the median is the single middle item. With 5 items, this
                    // is index 2.
                    n0 = (count - 1) / 2;
                    result = array[n0];
                }
            }
            // An empty array returns 0 rather than throwing.
            return result;
        }

        /// <summary>
        /// Gets the standard deviation for the specified array.
        /// </summary>
        public static double GetStandardDeviation(double[] array)
        {
            if (null == array)
            {
                throw new ArgumentNullException("array");
            }
            double result = 0.0;
            double total = 0.0;
            double sum = 0.0;
            double average = 0.0;
            int count = array.Length;
            int n = 0;
            // With fewer than two values, the result stays 0.
            if (1 < count)
            {
                while (n < count)
                {
                    total += array[n];
                    n++;
                }
                average = total / count;
                n = 0;
                while (n < count)
                {
                    sum += Math.Pow(array[n] - average, 2);
                    n++;
                }
                // This divides by count, not count - 1, which gives the population deviation. For
                // example, [2, 4, 4, 4, 5, 5, 7, 9] has mean 5, variance 4 and result 2.
                sum /= count;
                result = Math.Sqrt(sum);
            }
            return result;
        }

        /// <summary>
        /// Gets the standard deviation for the specified array and average.
        /// </summary>
        public static double GetStandardDeviation(double[] array, double average)
        {
            if (null == array)
            {
                throw new ArgumentNullException("array");
            }
            double result = 0.0;
            double sum = 0.0;
            int count = array.Length;
            int n = 0;
            // The caller's average is used as given. It must be the mean of the same array for the
            // result to match the one-argument overload.
            if (1 < count)
            {
                while (n < count)
                {
                    sum += Math.Pow(array[n] - average, 2);
                    n++;
                }
                sum /= count;
                result = Math.Sqrt(sum);
            }
            return result;
        }

        /// <summary>
        /// Gets the geometric mean of the specified array.
        /// </summary>
        public static double GetGeometricMean(double[] array)
        {
            if (null == array)
            {
                throw new ArgumentNullException("array");
            }
            double total = 0.0;
            int count = array.Length;
            int n = 0;
            if (1 < count)
            {
                while (n < count)
                {
                    // Summing logarithms avoids overflowing a running product. A zero value makes
                    // the log negative infinity, so the result is 0. A negative value makes it
                    // NaN.
                    total += Math.Log(array[n]);
                    n++;
                }
                // For example, [2, 8] gives exp((ln 2 + ln 8) / 2) = 4.
                return Math.Exp((1.0 / count) * total);
            }
            // A single value is its own geometric mean and is returned unchanged.
            return (0 < count) ? array[0] : 0.0;
        }

        /// <summary>
        /// Gets the index for the given percentile based on the specified count.
        /// </summary>
        public static int GetPercentileIndex(double percentile, double count)
        {
            // Percentile positions are 1-based, and the result is a 0-based index. For example,
            // the 90th percentile of 10 items gives round(9) - 1 = 8. Math.Round rounds halves to
            // even, so the 50th of 5 gives round(2.5) = 2, which becomes index 1. The lower bound
            // of 0 covers small percentiles and a count of zero.
            return Math.Max(0, (int)Math.Round(percentile / 100 * count) - 1);
        }

        /// <summary>
        /// Gets the index for the given percentile based on the specified count.
        /// </summary>
        public static long GetPercentileIndexLong(double percentile, double count)
        {
            // This is the long twin of GetPercentileIndex, for counts that exceed int. The
            // rounding and the 0 floor are the same: the 95th of 1000 gives 950 - 1 = 949.
            return Math.Max(0L, (long)Math.Round(percentile / 100 * count) - 1L);
        }

        /// <summary>
        /// Gets the integer percent change between the current and previous numbers.
        /// </summary>
        public static int? GetPercentChange(long current, long previous)
        {
            // There is no base to compare against, so the change is undefined and null is returned
            // instead of dividing by zero.
            if (0 == previous)
            {
                return null;
            }
            else if (current == previous)
            {
                return 0;
            }

            // Casting before dividing avoids integer division, which would truncate 50 / 100 to 0.
            // For example, current 150 and previous 100 give 0.5, which becomes 50. A negative
            // previous flips the sign of the result.
            double value = (double)(current - previous) / (double)previous;
            return (int)Math.Round(value * 100);
        }

        /// <summary>
        /// Gets the integer percent change between the current and previous numbers.
        /// </summary>
        public static int? GetPercentChange(double current, double previous)
        {
            if (0 == previous)
            {
                return null;
            }
            else if (current == previous)
            {
                return 0;
            }

            // For example, current 75 and previous 100 give -0.25, which becomes -25. Rounding
            // halves to even means 0.125 becomes 12, not 13.
            double value = (current - previous) / previous;
            return (int)Math.Round(value * 100);
        }

        /// <summary>
        /// Gets the floating point percent change between the current and previous numbers.
        /// </summary>
        public static double? GetPercentChange(double current, double previous, int digits)
        {
            if (0 == previous)
            {
                return null;
            }
            else if (current == previous)
            {
                return 0.0;
            }

            double value = (current - previous) / previous;
            // For example, current 1 and previous 3 with 2 digits give -66.67.
            return Math.Round(value * 100, digits);
        }

        #endregion
        #region Validation

        /// <summary>
        /// Validates the value is within the specified range.
        /// </summary>
        public static byte ValidateByte(this long value, byte maxValue = byte.MaxValue, byte minValue = byte.MinValue)
        {
            // The clamp is done in long, so the cast to byte only sees a value inside the range
            // when min <= max. For example, 300 becomes 255 and -5 becomes 0. Because the minimum
            // is applied last, minValue wins if it is greater than maxValue.
            return (byte)Math.Max(minValue, Math.Min(maxValue, value));
        }

        /// <summary>
        /// Validates the value is within the specified range.
        /// </summary>
        public static byte? ValidateByteNullable(long? value, byte maxValue = byte.MaxValue, byte minValue = byte.MinValue)
        {
            // A null input stays null. Otherwise this clamps the same way as ValidateByte.
            return value.HasValue ?
                (byte)Math.Max(minValue, Math.Min(maxValue, value.Value)) :
                default(byte?);
        }

        /// <summary>
        /// Validates the value is within the specified range.
        /// </summary>
        public static sbyte ValidateSByte(long value, sbyte maxValue = sbyte.MaxValue, sbyte minValue = sbyte.MinValue)
        {
            // For example, 200 becomes 127 and -200 becomes -128 with the default bounds.
            return (sbyte)Math.Max(minValue, Math.Min(maxValue, value));
        }

        /// <summary>
        /// Validates the value is within the specified range.
        /// </summary>
        public static sbyte? ValidateSByteNullable(long? value, sbyte maxValue = sbyte.MaxValue, sbyte minValue = sbyte.MinValue)
        {
            return value.HasValue ?
                (sbyte)Math.Max(minValue, Math.Min(maxValue, value.Value)) :
                default(sbyte?);
        }

        /// <summary>
        /// Validates the value is within the specified range.
        /// </summary>
        public static short ValidateShort(this long value, short maxValue = short.MaxValue, short minValue = short.MinValue)
        {
            // For example, 40000 becomes 32767 with the default bounds.
            return (short)Math.Max(minValue, Math.Min(maxValue, value));
        }

        /// <summary>
        /// Validates the value is within the specified range.
        /// </summary>
        public static short? ValidateShortNullable(long? value, short maxValue = short.MaxValue, short minValue = short.MinValue)
        {
            return value.HasValue ?
                (short)Math.Max(minValue, Math.Min(maxValue, value.Value)) :
                default(short?);
        }

        /// <summary>
        /// Validates the value is within the specified range.
        /// </summary>
        public static ushort ValidateUShort(long value, ushort maxValue = ushort.MaxValue, ushort minValue = ushort.MinValue)
        {
            // For example, -1 becomes 0 and 70000 becomes 65535 with the default bounds.
            return (ushort)Math.Max(minValue, Math.Min(maxValue, value));
        }

        /// <summary>
        /// Validates the value is within the specified range.
        /// </summary>
        public static ushort? ValidateUShortNullable(long? value, ushort maxValue = ushort.MaxValue, ushort minValue = ushort.MinValue)
        {
            return value.HasValue ?
                (ushort)Math.Max(minValue, Math.Min(maxValue, value.Value)) :
                default(ushort?);
        }

        /// <summary>
        /// Validates the value is within the specified range.
        /// </summary>
        public static int ValidateInt(this long value, int maxValue = int.MaxValue, int minValue = int.MinValue)
        {
            // The input is a long, so values past int's range are clamped before the cast instead
            // of being truncated.
            return (int)Math.Max(minValue, Math.Min(maxValue, value));
        }

        /// <summary>
        /// Validates the value is within the specified range.
        /// </summary>
        public static int? ValidateIntNullable(long? value, int maxValue = int.MaxValue, int minValue = int.MinValue)
        {
            return value.HasValue ?
                (int)Math.Max(minValue, Math.Min(maxValue, value.Value)) :
                default(int?);
        }

        /// <summary>
        /// Validates the value is within the specified range.
        /// </summary>
        public static uint ValidateUInt(long value, uint maxValue = uint.MaxValue, uint minValue = uint.MinValue)
        {
            // For example, -1 becomes 0 and 5000000000 becomes uint.MaxValue.
            return (uint)Math.Max(minValue, Math.Min(maxValue, value));
        }

        /// <summary>
        /// Validates the value is within the specified range.
        /// </summary>
        public static uint? ValidateUIntNullable(long? value, uint maxValue = uint.MaxValue, uint minValue = uint.MinValue)
        {
            return value.HasValue ?
                (uint)Math.Max(minValue, Math.Min(maxValue, value.Value)) :
                default(uint?);
        }

        /// <summary>
        /// Validates the value is within the specified range.
        /// </summary>
        public static long ValidateLong(this long value, long maxValue = long.MaxValue, long minValue = long.MinValue)
        {
            return Math.Max(minValue, Math.Min(maxValue, value));
        }

        /// <summary>
        /// Validates the value is within the specified range.
        /// </summary>
        public static long? ValidateLongNullable(long? value, long maxValue = long.MaxValue, long minValue = long.MinValue)
        {
            return value.HasValue ?
                (long?)Math.Max(minValue, Math.Min(maxValue, value.Value)) :
                default(long?);
        }

        /// <summary>
        /// Validates the value is within the specified range.
        /// </summary>
        public static ulong ValidateULong(ulong value, ulong maxValue = ulong.MaxValue, ulong minValue = ulong.MinValue)
        {
            // The input is already a ulong, so no widening is needed. Only the bounds are applied.
            return Math.Max(minValue, Math.Min(maxValue, value));
        }

        /// <summary>
        /// Validates the value is within the specified range.
        /// </summary>
        public static ulong? ValidateULongNullable(ulong? value, ulong maxValue = ulong.MaxValue, ulong minValue = ulong.MinValue)
        {
            return value.HasValue ?
                (ulong?)Math.Max(minValue, Math.Min(maxValue, value.Value)) :
                default(ulong?);
        }

        /// <summary>
        /// Validates the value is within the specified range.
        /// </summary>
        public static float ValidateFloat(double value, float maxValue = float.MaxValue, float minValue = float.MinValue)
        {
            // The comparison with maxValue is done in double before narrowing. As a result, a
            // double larger than float.MaxValue clamps to it instead of becoming infinity when
            // cast.
            return Math.Max(minValue, (float)Math.Min(maxValue, value));
        }

        /// <summary>
        /// Validates the value is within the specified range.
        /// </summary>
        public static float? ValidateFloatNullable(double? value, float maxValue = float.MaxValue, float minValue = float.MinValue)
        {
            // A null input stays null. Otherwise this clamps the same way as ValidateFloat.
            return value.HasValue ?
                (float?)Math.Max(minValue, (float)Math.Min(maxValue, value.Value)):
                default(float?);
        }

        /// <summary>
        /// Validates the value is within the specified range.
        /// </summary>
        public static double ValidateDouble(double value, double maxValue = double.MaxValue, double minValue = double.MinValue)
        {
            return Math.Max(minValue, Math.Min(maxValue, value));
        }

        /// <summary>
        /// Validates the value is within the specified range.
        /// </summary>
        public static double? ValidateDoubleNullable(double? value, double maxValue = double.MaxValue, double minValue = double.MinValue)
        {
            return value.HasValue ?
                (double?)Math.Max(minValue, Math.Min(maxValue, value.Value)):
                default(double?);
        }

        /// <summary>
        /// Validates the value is within the specified range.
        /// </summary>
        public static bool ValueWithin(int value, int minValue, int maxValue)
        {
            // Both bounds are inclusive: 5 is within [5, 10], and so is 10.
            return (value >= minValue) && !(value > maxValue);
        }

        #endregion
        #region Parse With Defaults

        /// <summary>
        /// Parses the value defaulting to false if invalid.
        /// </summary>
        public static bool ParseBoolSafe(object value)
        {
            // Any input that is neither a bool nor a string yields false.
            bool result = false;
            if (value is bool)
            {
                result = (bool)value;
            }
            else if (value is string)
            {
                // On a failed parse, TryParse sets result to false. Only "true" and "false",
                // ignoring case and surrounding whitespace, parse.
                bool.TryParse((string)value ?? String.Empty, out result);
            }
            return result;
        }

        /// <summary>
        /// Parses the value defaulting to false if invalid.
        /// </summary>
        public static bool ParseBoolSafe(string value)
        {
            bool result;
            // A null or unparsable input yields false.
            bool.TryParse(value ?? String.Empty, out result);
            return result;
        }

        /// <summary>
        /// Parses the value defaulting to zero if invalid.
        /// </summary>
        public static byte ParseByteSafe(string value)
        {
            byte result;
            // An out-of-range value such as "300" fails to parse and gives 0.
            byte.TryParse(value ?? String.Empty, out result);
            return result;
        }

        /// <summary>
        /// Parses the value defaulting to zero if invalid.
        /// </summary>
        public static byte ParseByteSafe(object value, NumberStyles styles = NumberStyles.None)
        {
            // A failed or unsupported input gives 0, so 0 cannot be told apart from a failure. Use
            // the nullable overload for that.
            return ParseByteNullableSafe(value, styles).GetValueOrDefault(0);
        }

        /// <summary>
        /// Parses the value defaulting to null if invalid.
        /// </summary>
        public static byte? ParseByteNullableSafe(object value, NumberStyles styles = NumberStyles.None)
        {
            byte? result = null;
            // The boxed value must be exactly a byte. A boxed int 5, for example, is neither a
            // byte nor a string and yields null.
            if (value is byte)
            {
                byte temp = (byte)value;
                result = temp;
            }
            else if (value is string)
            {
                byte temp;
                // NumberStyles.None serves as the default here. It selects the plain TryParse,
                // which uses the current culture. Any other styles value parses with the invariant
                // culture, so "1,5" may read differently in the two paths.
                if (((NumberStyles.None == styles) ?
                    byte.TryParse((string)value ?? String.Empty, out temp) :
                    byte.TryParse((string)value ?? String.Empty, styles, CultureInfo.InvariantCulture, out temp)))
                {
                    result = temp;
                }
            }
            return result;
        }

        /// <summary>
        /// Parses the value defaulting to zero if invalid.
        /// </summary>
        public static sbyte ParseSByteSafe(string value)
        {
            sbyte result;
            sbyte.TryParse(value ?? String.Empty, out result);
            return result;
        }

        /// <summary>
        /// Parses the value defaulting to zero if invalid.
        /// </summary>
        public static sbyte ParseSByteSafe(object value, NumberStyles styles = NumberStyles.None)
        {
            return ParseSByteNullableSafe(value, styles).GetValueOrDefault(0);
        }

        /// <summary>
        /// Parses the value defaulting to null if invalid.
        /// </summary>
        public static sbyte? ParseSByteNullableSafe(object value, NumberStyles styles = NumberStyles.None)
        {
            sbyte? result = null;
            // Only a boxed sbyte is accepted directly. Other numeric types yield null.
            if (value is sbyte)
            {
                sbyte temp = (sbyte)value;
                result = temp;
            }
            else if (value is string)
            {
                sbyte temp;
                if (((NumberStyles.None == styles) ?
                    sbyte.TryParse((string)value ?? String.Empty, out temp) :
                    sbyte.TryParse((string)value ?? String.Empty, styles, CultureInfo.InvariantCulture, out temp)))
                {
                    result = temp;
                }
            }
            return result;
        }

        /// <summary>
        /// Parses the value defaulting to zero if invalid.
        /// </summary>
        public static short ParseShortSafe(string value)
        {
            short result;
            short.TryParse(value ?? String.Empty, out result);
            return result;
        }

        /// <summary>
        /// Parses the value defaulting to zero if invalid.
        /// </summary>
        public static short ParseShortSafe(object value, NumberStyles styles = NumberStyles.None)
        {
            return ParseShortNullableSafe(value, styles).GetValueOrDefault(0);
        }

        /// <summary>
        /// Parses the value defaulting to null if invalid.
        /// </summary>
        public static short? ParseShortNullableSafe(object value, NumberStyles styles = NumberStyles.None)
        {
            short? result = null;
            // Only a boxed short is accepted directly. A boxed int is not converted.
            if (value is short)
            {
                short temp = (short)value;
                result = temp;
            }
            else if (value is string)
            {
                short temp;
                if (((NumberStyles.None == styles) ?
                    short.TryParse((string)value ?? String.Empty, out temp) :
                    short.TryParse((string)value ?? String.Empty, styles, CultureInfo.InvariantCulture, out temp)))
                {
                    result = temp;
                }
            }
            return result;
        }

        /// <summary>
        /// Parses the value defaulting to zero if invalid.
        /// </summary>
        public static ushort ParseUShortSafe(string value)
        {
            ushort result;
            ushort.TryParse(value ?? String.Empty, out result);
            return result;
        }

        /// <summary>
        /// Parses the value defaulting to zero if invalid.
        /// </summary>
        public static ushort ParseUShortSafe(object value, NumberStyles styles = NumberStyles.None)
        {
            return ParseUShortNullableSafe(value, styles).GetValueOrDefault(0);
        }

        /// <summary>
        /// Parses the value defaulting to null if invalid.
        /// </summary>
        public static ushort? ParseUShortNullableSafe(object value, NumberStyles styles = NumberStyles.None)
        {
            ushort? result = null;
            // Only a boxed ushort is accepted directly. Other numeric types yield null.
            if (value is ushort)
            {
                ushort temp = (ushort)value;
                result = temp;
            }
            else if (value is string)
            {
                ushort temp;
                if (((NumberStyles.None == styles) ?
                    ushort.TryParse((string)value ?? String.Empty, out temp) :
                    ushort.TryParse((string)value ?? String.Empty, styles, CultureInfo.InvariantCulture, out temp)))
                {
                    result = temp;
                }
            }
            return result;
        }

        /// <summary>
        /// Parses the value defaulting to zero if invalid.
        /// </summary>
        public static int ParseIntSafe(string value)
        {
            int result;
            int.TryParse(value ?? String.Empty, out result);
            return result;
        }

        /// <summary>
        /// Parses the value defaulting to zero if invalid.
        /// </summary>
        public static int ParseIntSafe(object value, NumberStyles styles = NumberStyles.None)
        {
            return ParseIntNullableSafe(value, styles).GetValueOrDefault(0);
        }

        /// <summary>
        /// Parses the value defaulting to null if invalid.
        /// </summary>
        public static int? ParseIntNullableSafe(object value, NumberStyles styles = NumberStyles.None)
        {
            int? result = null;
            // Only a boxed int is accepted directly. A boxed long, for example, yields null.
            if (value is int)
            {
                int temp = (int)value;
                result = temp;
            }
            else if (value is string)
            {
                int temp;
                if (((NumberStyles.None == styles) ?
                    int.TryParse((string)value ?? String.Empty, out temp) :
                    int.TryParse((string)value ?? String.Empty, styles, CultureInfo.InvariantCulture, out temp)))
                {
                    result = temp;
                }
            }
            return result;
        }

        /// <summary>
        /// Parses the value defaulting to zero if invalid.
        /// </summary>
        public static uint ParseUIntSafe(string value)
        {
            uint result;
            uint.TryParse(value ?? String.Empty, out result);
            return result;
        }

        /// <summary>
        /// Parses the value defaulting to zero if invalid.
        /// </summary>
        public static uint ParseUIntSafe(object value, NumberStyles styles = NumberStyles.None)
        {
            return ParseUIntNullableSafe(value, styles).GetValueOrDefault(0);
        }

        /// <summary>
        /// Parses the value defaulting to null if invalid.
        /// </summary>
        public static uint? ParseUIntNullableSafe(object value, NumberStyles styles = NumberStyles.None)
        {
            uint? result = null;
            // Only a boxed uint is accepted directly. Other numeric types yield null.
            if (value is uint)
            {
                uint temp = (uint)value;
                result = temp;
            }
            else if (value is string)
            {
                uint temp;
                if (((NumberStyles.None == styles) ?
                    uint.TryParse((string)value ?? String.Empty, out temp) :
                    uint.TryParse((string)value ?? String.Empty, styles, CultureInfo.InvariantCulture, out temp)))
                {
                    result = temp;
                }
            }
            return result;
        }

        /// <summary>
        /// Parses the value defaulting to zero if invalid.
        /// </summary>
        public static long ParseLongSafe(string value)
        {
            long result;
            long.TryParse(value ?? String.Empty, out result);
            return result;
        }

        /// <summary>
        /// Parses the value defaulting to zero if invalid.
        /// </summary>
        public static long ParseLongSafe(object value, NumberStyles styles = NumberStyles.None)
        {
            return ParseLongNullableSafe(value, styles).GetValueOrDefault(0);
        }

        /// <summary>
        /// Parses the value defaulting to null if invalid.
        /// </summary>
        public static long? ParseLongNullableSafe(object value, NumberStyles styles = NumberStyles.None)
        {
            long? result = null;
            // Only a boxed long is accepted directly. A boxed int yields null.
            if (value is long)
            {
                long temp = (long)value;
                result = temp;
            }
            else if (value is string)
            {
                long temp;
                if (((NumberStyles.None == styles) ?
                    long.TryParse((string)value ?? String.Empty, out temp) :
                    long.TryParse((string)value ?? String.Empty, styles, CultureInfo.InvariantCulture, out temp)))
                {
                    result = temp;
                }
            }
            return result;
        }

        /// <summary>
        /// Parses the value defaulting to zero if invalid.
        /// </summary>
        public static ulong ParseULongSafe(string value)
        {
            ulong result;
            ulong.TryParse(value ?? String.Empty, out result);
            return result;
        }

        /// <summary>
        /// Parses the value defaulting to zero if invalid.
        /// </summary>
        public static ulong ParseULongSafe(object value, NumberStyles styles = NumberStyles.None)
        {
            return ParseULongNullableSafe(value, styles).GetValueOrDefault(0);
        }

        /// <summary>
        /// Parses the value defaulting to null if invalid.
        /// </summary>
        public static ulong? ParseULongNullableSafe(object value, NumberStyles styles = NumberStyles.None)
        {
            ulong? result = null;
            // Only a boxed ulong is accepted directly. Other numeric types yield null.
            if (value is ulong)
            {
                ulong temp = (ulong)value;
                result = temp;
            }
            else if (value is string)
            {
                ulong temp;
                if (((NumberStyles.None == styles) ?
                    ulong.TryParse((string)value ?? String.Empty, out temp) :
                    ulong.TryParse((string)value ?? String.Empty, styles, CultureInfo.InvariantCulture, out temp)))
                {
                    result = temp;
                }
            }
            return result;
        }

        /// <summary>
        /// Parses the value defaulting to zero if invalid.
        /// </summary>
        public static float ParseFloatSafe(string value)
        {
            float result;
            float.TryParse(value ?? String.Empty, out result);
            return result;
        }

        /// <summary>
        /// Parses the value defaulting to zero if invalid.
        /// </summary>
        public static float ParseFloatSafe(object value, NumberStyles styles = NumberStyles.None)
        {
            return ParseFloatNullableSafe(value, styles).GetValueOrDefault(0);
        }

        /// <summary>
        /// Parses the value defaulting to null if invalid.
        /// </summary>
        public static float? ParseFloatNullableSafe(object value, NumberStyles styles = NumberStyles.None)
        {
            float? result = null;
            // Only a boxed float is accepted directly. A boxed double yields null.
            if (value is float)
            {
                float temp = (float)value;
                result = temp;
            }
            else if (value is string)
            {
                float temp;
                if (((NumberStyles.None == styles) ?
                    float.TryParse((string)value ?? String.Empty, out temp) :
                    float.TryParse((string)value ?? String.Empty, styles, CultureInfo.InvariantCulture, out temp)))
                {
                    result = temp;
                }
            }
            return result;
        }

        /// <summary>
        /// Parses the value defaulting to zero if invalid.
        /// </summary>
        public static double ParseDoubleSafe(string value, bool doRegexStartsWithNumberCheck = false)
        {
            double result;
            // The leading-number fallback runs only when the full parse fails and the caller asks
            // for it. For example, "12.5ms" gives 12.5. Without the flag, it gives 0.
            if (!double.TryParse(value ?? String.Empty, out result) && doRegexStartsWithNumberCheck)
            {
                Match match = RegexStartsWithNumber.Match(value ?? String.Empty);
                double? parsedNumber;
                // Group 1 holds only the digits and at most one dot, with the leading whitespace
                // excluded.
                if (match.Success && TryParseDoubleNullableWithNumberStyles(match.Groups[1].ToString(), out parsedNumber, NumberStyles.None))
                {
                    result = parsedNumber.Value;
                }
            }
            return result;
        }

        /// <summary>
        /// Parses the value defaulting to zero if invalid.
        /// </summary>
        public static double ParseDoubleSafe(object value, NumberStyles styles = NumberStyles.None, bool doRegexStartsWithNumberCheck = false)
        {
            return ParseDoubleNullableSafe(value, styles, doRegexStartsWithNumberCheck).GetValueOrDefault(0);
        }

        /// <summary>
        /// Parses the value defaulting to null if invalid.
        /// </summary>
        public static double? ParseDoubleNullableSafe(object value, NumberStyles styles = NumberStyles.None, bool doRegexStartsWithNumberCheck = false)
        {
            // Only a boxed double is returned directly. A boxed int or float yields null.
            if (value is double)
            {
                double temp = (double)value;
                return temp;
            }

            if (value is string)
            {
                return ParseDoubleNullableSafe((string)value, styles, doRegexStartsWithNumberCheck);
            }

            return null;
        }

        /// <summary>
        /// Parses the value defaulting to null if invalid.
        /// </summary>
        public static double? ParseDoubleNullableSafe(string value, NumberStyles styles = NumberStyles.None, bool doRegexStartsWithNumberCheck = false)
        {
            // A null or empty string returns null without trying either parse.
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            double? result;
            if (!TryParseDoubleNullableWithNumberStyles(value, out result, styles) &&
                doRegexStartsWithNumberCheck)
            {
                // Attempt to parse the string through a regex matching any digit(s) followed by dot (to be safe), followed by digit(s)
                Match match = RegexStartsWithNumber.Match(value);
                if (match.Success)
                {
                    // The fallback reuses the caller's styles. If this parse also fails, result
                    // stays null.
                    TryParseDoubleNullableWithNumberStyles(match.Groups[1].ToString(), out result, styles);
                }
            }

            return result;
        }

        /// <summary>
        /// Helper method to parse the value with the specified styles; returns true if the value was parsed, false otherwise.
        /// </summary>
        public static bool TryParseDoubleNullableWithNumberStyles(string value, out double? parsedValue, NumberStyles styles = NumberStyles.None)
        {
            // This is reset first, so a failed parse always reports null rather than a stale
            // value.
            parsedValue = null;
            
            double temp;
            // As in the other parsers, None selects the current-culture overload and any other
            // styles value uses the invariant culture.
            if (((NumberStyles.None == styles) ?
                double.TryParse(value, out temp) :
                double.TryParse(value, styles, CultureInfo.InvariantCulture, out temp)))
            {
                parsedValue = temp;
            }
            
            return parsedValue.HasValue;
        }

        /// <summary>
        /// Parses the value defaulting to zero if invalid.
        /// </summary>
        public static decimal ParseDecimalSafe(string value)
        {
            decimal result;
            decimal.TryParse(value ?? String.Empty, out result);
            return result;
        }

        /// <summary>
        /// Parses the value defaulting to zero if invalid.
        /// </summary>
        public static decimal ParseDecimalSafe(object value, NumberStyles styles = NumberStyles.None)
        {
            return ParseDecimalNullableSafe(value, styles).GetValueOrDefault(0);
        }

        /// <summary>
        /// Parses the value defaulting to null if invalid.
        /// </summary>
        public static decimal? ParseDecimalNullableSafe(object value, NumberStyles styles = NumberStyles.None)
        {
            decimal? result = null;
            // Only a boxed decimal is accepted directly. A boxed double yields null.
            if (value is decimal)
            {
                decimal temp = (decimal)value;
                result = temp;
            }
            else if (value is string)
            {
                decimal temp;
                // None selects the current-culture parse. Any other styles value uses the
                // invariant culture.
                if (((NumberStyles.None == styles) ?
                    decimal.TryParse((string)value ?? String.Empty, out temp) :
                    decimal.TryParse((string)value ?? String.Empty, styles, CultureInfo.InvariantCulture, out temp)))
                {
                    result = temp;
                }
            }
            return result;
        }

        #endregion
        #region Isolated Helpers

        /// <summary>
        /// Adds the specified addendum to the existing value.
        /// </summary>
        public static void Add(ref byte? to, byte? from)
        {
            if (from.HasValue)
            {
                // Both operands are widened to long so that a sum past 255 (for example 200 + 100
                // = 300) is clamped to byte.MaxValue instead of wrapping. A null 'to' counts as 0.
                // A null 'from' leaves 'to' untouched, so it can stay null.
                to = unchecked((byte)Math.Min(byte.MaxValue, (long)(to ?? 0) + (long)(from ?? 0)));
            }
        }

        /// <summary>
        /// Adds the specified addendum to the existing value.
        /// </summary>
        public static void Add(ref sbyte? to, sbyte? from)
        {
            if (from.HasValue)
            {
                // This uses the same widen-then-clamp step as the byte overload, with
                // sbyte.MaxValue as the upper bound: 100 + 100 = 200 becomes 127. Only the upper
                // bound is applied here.
                to = unchecked((sbyte)Math.Min(sbyte.MaxValue, (long)(to ?? 0) + (long)(from ?? 0)));
            }
        }

        /// <summary>
        /// Adds the specified addendum to the existing value.
        /// </summary>
        public static void Add(ref int? to, int? from)
        {
            if (from.HasValue)
            {
                // The sum is taken in long, so int.MaxValue + 1 is clamped back to int.MaxValue
                // rather than wrapping. Only the upper bound is applied.
                to = unchecked((int)Math.Min(int.MaxValue, (long)(to ?? 0) + (long)(from ?? 0)));
            }
        }

        /// <summary>
        /// Adds the specified addendum to the existing value.
        /// </summary>
        public static void Add(ref uint? to, uint? from)
        {
            if (from.HasValue)
            {
                // The sum of two uints always fits in a long, so the clamp to uint.MaxValue before
                // the cast is exact.
                to = unchecked((uint)Math.Min(uint.MaxValue, (long)(to ?? 0) + (long)(from ?? 0)));
            }
        }

        /// <summary>
        /// Adds the specified addendum to the existing value.
        /// </summary>
        public static void Add(ref short? to, short? from)
        {
            if (from.HasValue)
            {
                // This is the same pattern as the int overload, with short.MaxValue as the upper
                // bound: 30000 + 10000 becomes 32767.
                to = unchecked((short)Math.Min(short.MaxValue, (long)(to ?? 0) + (long)(from ?? 0)));
            }
        }

        /// <summary>
        /// Adds the specified addendum to the existing value.
        /// </summary>
        public static void Add(ref ushort? to, ushort? from)
        {
            if (from.HasValue)
            {
                // This is the same pattern with ushort.MaxValue as the upper bound: 60000 + 10000
                // becomes 65535.
                to = unchecked((ushort)Math.Min(ushort.MaxValue, (long)(to ?? 0) + (long)(from ?? 0)));
            }
        }

        /// <summary>
        /// Adds the specified addendum to the existing value.
        /// </summary>
        public static void Add(ref long? to, long? from)
        {
            if (from.HasValue)
            {
                // No wider integer type exists here, so there is no clamp. The unchecked context
                // means a sum past long.MaxValue wraps instead of throwing.
                to = unchecked((long)((to ?? 0) + (from ?? 0)));
            }
        }

        /// <summary>
        /// Adds the specified addendum to the existing value.
        /// </summary>
        public static void Add(ref ulong? to, ulong? from)
        {
            if (from.HasValue)
            {
                // There is no clamp, as with the long overload. The unchecked context makes an
                // overflowing sum wrap.
                to = unchecked((ulong)((to ?? 0) + (from ?? 0)));
            }
        }

        /// <summary>
        /// Adds the specified addendum to the existing value.
        /// </summary>
        public static void Add(ref float? to, float? from)
        {
            if (from.HasValue)
            {
                // The two floats are added in double precision, and the sum is capped at
                // float.MaxValue before narrowing. Without the cap, an overflowing sum would
                // become positive infinity.
                to = unchecked((float)Math.Min(float.MaxValue, (double)(to ?? 0) + (double)(from ?? 0)));
            }
        }

        /// <summary>
        /// Adds the specified addendum to the existing value.
        /// </summary>
        public static void Add(ref double? to, double? from)
        {
            if (from.HasValue)
            {
                // Double addition never throws. An overflowing sum becomes infinity instead of
                // being clamped.
                to = unchecked((double)((to ?? 0) + (from ?? 0)));
            }
        }

        #endregion
        #region Extensions

        /// <summary>
        /// Verifies the value is within the specified range.
        /// </summary>
        public static bool Within(this int value, int minValue, int maxValue)
        {
            // This is an extension form of ValueWithin, with the same inclusive bounds.
            return ValueWithin(value, minValue, maxValue);
        }

        #endregion
        #region Data Members

        /// <summary>
        /// Regex used for finding a number at the beginning of a given string.
        /// </summary>
        private static readonly Regex RegexStartsWithNumber = new Regex(@"^\s*(\d+\.?\d*)", RegexOptions.Compiled);

        #endregion
    }
}
