/*
 * Generates random test values from RandomizeParameter settings: booleans, integers of several
 * widths, floating-point numbers, date-times, time spans and strings, plus whole objects and
 * collections, lists and dictionaries filled with freshly randomized items. The generators that
 * take a parameter reject null, then either draw within the parameter's numeric range or pick an
 * element from its numeric, double, character or string array through the private implementers at
 * the end. The dictionary-based overloads resolve a parameter by key through TryGetValue, falling
 * back to a default. The container methods clear their target and refill it to a chosen size,
 * retrying draws where values or IKey keys must stay unique. All draws share one static Random
 * instance.
 */
namespace MivoRia.Api.Insight.Core
{
    // Using
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Holds no per-call state beyond the shared generator and the test flag, and every member is
    /// static.
    /// </summary>
    public static class RandomizeUtility
    {
        /// <summary>
        /// Important flag to package this logic. A test can be put in place to fail if this library is given to api.
        /// </summary>
        public static bool IsDoingUnitTest
        {
            get
            {
                return _isDoingUnitTest;
            }

            set
            {
                _isDoingUnitTest = value;
            }
        }
        /// <summary>
        /// Backing field for IsDoingUnitTest; because it is static, every caller in the process
        /// sees the same value.
        /// </summary>
        private static bool _isDoingUnitTest;

        /// <summary>
        /// Returns the given dictionary with a version entry set in place, or a new dictionary when
        /// none is given, so a caller's parameter set is modified rather than copied. A version of
        /// 0 or above currentVersionValue is clamped to currentVersionValue: version 7 with current
        /// 3 gives 3. The version goes into a new RandomizeParameter as a one-element long array,
        /// replacing any entry under randomizeVersionKey. A null key adds nothing and returns the
        /// dictionary unchanged.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters, byte currentVersionValue, string randomizeVersionKey)
        {
            IDictionary<string, RandomizeParameter> result = parameters;
            if (result == null)
            {
                result = new Dictionary<string, RandomizeParameter>();
            }
            if (version == 0 || version > currentVersionValue)
            {
                version = currentVersionValue;
            }

            if (randomizeVersionKey != null)
            {
                result[randomizeVersionKey] = new RandomizeParameter(randomizeVersionKey, new long[] { version });
            }

            return result;
        }

        #region Randomized Number Generation

        /// <summary>
        /// Every method here draws from this one generator, so all calls advance the same sequence.
        /// It is created without a seed, so sequences differ between runs.
        /// </summary>
        private static readonly Random _random = new Random();

        /// <summary>
        /// Draws a boolean from the parameter. A BooleanRandomizeParameter decides for itself.
        /// Otherwise a range draw or an array pick counts as true when it is greater than zero, so
        /// a range of 0 to 1 gives true about half the time.
        /// </summary>
        public static bool RandomBoolean(RandomizeParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            if (!parameter.HasNumericRangeOrArray)
            {
                // A parameter not set up for numbers gives a fixed answer rather than an
                // exception: true only when NumericRangeEndLong equals 1, false for any other end
                // value.
                return (1 == parameter.NumericRangeEndLong);
            }
            
            //-------------------------
            bool result = false;

            if (parameter is BooleanRandomizeParameter blParam)
            {
                // The subclass test runs before the range test, so the subclass's own rule applies
                // even when a numeric range is also set.
                result = blParam.RandomBoolean();
            }
            else if (parameter.HasNumericRange)
            {
                // The byte bounds are widened to int and drawn inclusively: with a range of 0 to
                // 3, three of the four outcomes are true.
                result = (0 < RandomInt(parameter.NumericRangeStartByte, parameter.NumericRangeEndByte, true));
            }
            else
            {
                // Array case: one element of the numeric or double array is picked, and a picked 0
                // or negative value gives false.
                result = (0L < RandomLongByNumericRange(parameter));
            }

            return result;
        }

        //-------------------------
        public static bool RandomBoolean(IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
        {
            // Looks the parameter up by defaultParameter.Name and falls back to defaultParameter
            // when the key is missing or the dictionary is null.
            return RandomBoolean(TryGetValue(parameters, defaultParameter));
        }

        /// <summary>
        /// Same lookup with an explicit key; a null key makes TryGetValue throw
        /// ArgumentNullException.
        /// </summary>
        public static bool RandomBoolean(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
        {
            return RandomBoolean(TryGetValue(key, parameters, defaultParameter));
        }

        //========================

        public static byte RandomByte(RandomizeParameter parameter)
        {
            // RandomByte, RandomShort and RandomInt share one pattern. A null parameter throws
            // ArgumentNullException, and a parameter with neither range nor array throws
            // ArgumentException. A range is drawn inclusively at the target width, and an array is
            // sampled by a random index.
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            if (!parameter.HasNumericRangeOrArray)
            {
                throw new ArgumentException("The 'RandomizeParameter' is not setup for randomizing numerics.");
            }

            //-------------------------
            byte result = 0;

            if (parameter.HasNumericRange)
            {
                // The result lies between the two byte bounds, so a range of 10 to 20 can return
                // 20, and the cast back to byte loses nothing.
                result = (byte)RandomInt(parameter.NumericRangeStartByte, parameter.NumericRangeEndByte, true);
            }
            else
            {
                // Array values are long, so this cast keeps only the low eight bits unless
                // overflow checking is on: 300 becomes 44.
                result = (byte)RandomLongByNumericRange(parameter);
            }

            return result;
        }

        //-------------------------
        public static byte RandomByte(IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
        {
            return RandomByte(TryGetValue(parameters, defaultParameter));
        }

        public static byte RandomByte(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
        {
            return RandomByte(TryGetValue(key, parameters, defaultParameter));
        }

        //========================
        public static short RandomShort(RandomizeParameter parameter)
        {
            // Short version of RandomByte; the range path widens the short bounds to int for
            // RandomInt.
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            if (!parameter.HasNumericRangeOrArray)
            {
                throw new ArgumentException("The 'RandomizeParameter' is not setup for randomizing numerics.");
            }

            //-------------------------
            short result = 0;

            if (parameter.HasNumericRange)
            {
                // The draw stays between the two short bounds, so narrowing it back to short is
                // exact.
                result = (short)RandomInt(parameter.NumericRangeStartShort, parameter.NumericRangeEndShort, true);
            }
            else
            {
                // Array values outside the short range wrap when cast unless overflow checking is
                // on: 40000 becomes -25536.
                result = (short)RandomLongByNumericRange(parameter);
            }

            return result;
        }

        //-------------------------
        public static short RandomShort(IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
        {
            return RandomShort(TryGetValue(parameters, defaultParameter));
        }

        public static short RandomShort(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
        {
            return RandomShort(TryGetValue(key, parameters, defaultParameter));
        }

        //========================
        public static int RandomInt(RandomizeParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            if (!parameter.HasNumericRangeOrArray)
            {
                throw new ArgumentException("The 'RandomizeParameter' is not setup for randomizing numerics.");
            }

            //-------------------------
            int result = 0;

            if (parameter.HasNumericRange)
            {
                // The int bounds are drawn inclusively, except an end of int.MaxValue, which
                // RandomInt treats as exclusive.
                result = RandomInt(parameter.NumericRangeStartInt, parameter.NumericRangeEndInt, true);
            }
            else
            {
                // Long array values beyond the int range wrap when cast, as with the narrower
                // types.
                result = (int)RandomLongByNumericRange(parameter);
            }

            return result;
        }

        //-------------------------
        public static int RandomInt(IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
        {
            return RandomInt(TryGetValue(parameters, defaultParameter));
        }

        public static int RandomInt(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
        {
            return RandomInt(TryGetValue(key, parameters, defaultParameter));
        }

        //========================
        public static DateTime RandomDateTime(RandomizeParameter parameter)
        {
            // Returns the current UTC time, with seconds and smaller parts cleared, minus a drawn
            // number of hours. Calls within the same minute that draw the same value therefore
            // give equal results.
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            if (!parameter.HasNumericRangeOrArray)
            {
                throw new ArgumentException("The 'RandomizeParameter' is not setup for randomizing numerics.");
            }

            //-------------------------
            DateTime result = DateTime.UtcNow;
            // Truncates the current UTC time to the whole minute by rebuilding it from its date,
            // hour and minute: 10:37:52.123 becomes 10:37:00.
            DateTime current = result;
            DateTime currentDate = current.Date;
            currentDate = currentDate.AddHours(current.Hour);
            result = currentDate.AddMinutes(current.Minute);

            int daysInPast = 0;

            if (parameter.HasNumericRange)
            {
                daysInPast = RandomInt(parameter.NumericRangeStartInt, parameter.NumericRangeEndInt, true);
            }
            else
            {
                daysInPast = (int)RandomLongByNumericRange(parameter);
            }

            // The drawn value is subtracted as hours: a draw of 5 from 10:37:00 gives 05:37:00,
            // and a negative draw moves the result later than now.
            result = result.AddHours(-daysInPast);

            return result;
        }

        //-------------------------
        public static DateTime RandomDateTime(IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
        {
            return RandomDateTime(TryGetValue(parameters, defaultParameter));
        }

        public static DateTime RandomDateTime(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
        {
            return RandomDateTime(TryGetValue(key, parameters, defaultParameter));
        }

        //========================
        public static TimeSpan RandomTimeSpan(RandomizeParameter parameter)
        {
            // Builds a TimeSpan of a drawn number of seconds. The seconds constructor accepts
            // values above 59, so 90 gives 00:01:30, and a negative draw gives a negative span.
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            if (!parameter.HasNumericRangeOrArray)
            {
                throw new ArgumentException("The 'RandomizeParameter' is not setup for randomizing numerics.");
            }

            //-------------------------
            int seconds = 0;

            if (parameter.HasNumericRange)
            {
                seconds = RandomInt(parameter.NumericRangeStartInt, parameter.NumericRangeEndInt, true);
            }
            else
            {
                seconds = (int)RandomLongByNumericRange(parameter);
            }

            return new TimeSpan(0, 0, seconds);
        }

        //-------------------------
        public static TimeSpan RandomTimeSpan(IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
        {
            return RandomTimeSpan(TryGetValue(parameters, defaultParameter));
        }

        public static TimeSpan RandomTimeSpan(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
        {
            return RandomTimeSpan(TryGetValue(key, parameters, defaultParameter));
        }

        //========================
        public static int RandomInt(int minValue, int maxValue, bool isMaxInclusive)
        {
            // Reversed bounds are swapped first, so (3, 1, true) becomes a draw from 1 to 3.
            if (maxValue < minValue)
            {
                int swap = maxValue;
                maxValue = minValue;
                minValue = swap;
            }

            // Random.Next excludes its upper bound, so an inclusive request adds one: (1, 3, true)
            // calls Next(1, 4). At int.MaxValue adding one would overflow, so that end stays
            // exclusive and int.MaxValue itself is not returned. Equal bounds return that value,
            // since Next(a, a) returns a.
            return _random.Next(minValue, (isMaxInclusive && maxValue < int.MaxValue) ? maxValue + 1 : maxValue);
        }

        //========================
        public static long RandomLong(RandomizeParameter parameter)
        {
            // The long range path does not use RandomInt, whose int bounds cannot hold every long
            // range; instead it scales the spread by a random fraction.
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            if (!parameter.HasNumericRangeOrArray)
            {
                throw new ArgumentException("The 'RandomizeParameter' is not setup for randomizing numerics.");
            }

            //-------------------------
            long result = 0L;

            if (parameter.HasNumericRange)
            {
                // NextDouble lies in [0, 1), and rounding to the nearest whole number lets the end
                // of the range be reached: start 10, spread 4 and a fraction of 0.9 give 10 +
                // Round(3.6) = 14.
                result = parameter.NumericRangeStartLong + (long)Math.Round(parameter.NumericRangeSpreadLong * _random.NextDouble(), 0);
            }
            else
            {
                result = RandomLongByNumericRange(parameter);
            }

            return result;
        }

        //-------------------------
        public static long RandomLong(IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
        {
            return RandomLong(TryGetValue(parameters, defaultParameter));
        }

        public static long RandomLong(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
        {
            return RandomLong(TryGetValue(key, parameters, defaultParameter));
        }

        //========================
        public static float RandomFloat(RandomizeParameter parameter)
        {
            // Draws start plus spread times a fraction in [0, 1), so results approach the end of
            // the range from below. The product is computed in double before it is narrowed to
            // float.
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            if (!parameter.HasNumericRangeOrArray)
            {
                throw new ArgumentException("The 'RandomizeParameter' is not setup for randomizing numerics.");
            }

            //-------------------------
            float result = 0f;

            if (parameter.HasNumericRange)
            {
                result = parameter.NumericRangeStartFloat + (float)(parameter.NumericRangeSpreadFloat * _random.NextDouble());
            }
            else
            {
                // The array path picks from the numeric or double array as a double and then
                // narrows it to float, which can drop precision for large long values.
                result = (float)RandomDoubleByNumericRange(parameter);
            }

            return result;
        }

        //-------------------------
        public static float RandomFloat(IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
        {
            return RandomFloat(TryGetValue(parameters, defaultParameter));
        }

        public static float RandomFloat(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
        {
            return RandomFloat(TryGetValue(key, parameters, defaultParameter));
        }

        //========================
        public static double RandomDouble(RandomizeParameter parameter)
        {
            // Same arithmetic as RandomFloat at double precision: start 1.5 and spread 2 with a
            // fraction of 0.25 give 2.0.
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            if (!parameter.HasNumericRangeOrArray)
            {
                throw new ArgumentException("The 'RandomizeParameter' is not setup for randomizing numerics.");
            }

            //-------------------------
            double result = 0;

            if (parameter.HasNumericRange)
            {
                result = parameter.NumericRangeStartDouble + (parameter.NumericRangeSpreadDouble * _random.NextDouble());
            }
            else
            {
                result = RandomDoubleByNumericRange(parameter);
            }

            return result;
        }

        //-------------------------
        public static double RandomDouble(IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
        {
            return RandomDouble(TryGetValue(parameters, defaultParameter));
        }

        public static double RandomDouble(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
        {
            return RandomDouble(TryGetValue(key, parameters, defaultParameter));
        }

        //========================
        public static double RandomDouble(double minValue, double maxValue)
        {
            // The order of the arguments does not matter: (5, 2) gives absDiff 3 and a start of 2,
            // so results fall in [2, 5). Equal arguments always return that value.
            double absDiff = Math.Abs(maxValue - minValue);
            return Math.Min(minValue, maxValue) + (_random.NextDouble() * absDiff);
        }

        #region Randomize String Generator

        /// <summary>
        /// Picks how to build a string from the parameter's setup. A character-length range takes
        /// priority, and within it a character range wins over a character array. Otherwise a whole
        /// string is taken from the string array. A string parameter with none of these returns
        /// null.
        /// </summary>
        public static string RandomString(RandomizeParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            // Throws InvalidOperationException rather than the ArgumentException used by the
            // numeric generators, so callers that catch one kind must also handle the other.
            if (!parameter.IsStringParameter)
            {
                throw new InvalidOperationException("The 'RandomizeParameter' is not setup for randomizing strings.");
            }

            //-------------------------
            string result = null;

            if (parameter.HasCharStringLengthRange)
            {
                if (parameter.HasCharRange)
                {
                    result = RandomStringByCharRange(parameter);
                }
                else
                {
                    result = RandomStringByCharArray(parameter);
                }
            }
            else if (parameter.HasStringArray)
            {
                result = RandomStringByStringArray(parameter);
            }
            
            return result;
        }

        //-------------------------
        public static string RandomString(IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
        {
            return RandomString(TryGetValue(parameters, defaultParameter));
        }

        public static string RandomString(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
        {
            return RandomString(TryGetValue(key, parameters, defaultParameter));
        }
        #endregion

        //========================
        public static T RandomNumeric<T>(RandomizeParameter parameter) where T : struct
        {
            // Dispatches on the lowercased CLR type name, so Int64 matches "int64". The
            // (T)(object) box-and-unbox returns a concrete value as the generic T, and the unbox
            // succeeds only when the boxed type is exactly T.
            T result = default(T);

            switch (typeof(T).Name.ToLowerInvariant())
            {
                case "int64":
                    result = (T)(object)RandomLong(parameter);
                    break;
                case "uint64":
                    // Unsigned targets reuse the signed generator and reinterpret its bits: a long
                    // of -1 becomes ulong 18446744073709551615.
                    result = (T)(object)unchecked((ulong)RandomLong(parameter));
                    break;
                case "int16":
                    result = (T)(object)RandomShort(parameter);
                    break;
                case "uint16":
                    // The RandomShort result is reinterpreted, so -1 becomes 65535.
                    result = (T)(object)unchecked((ushort)RandomShort(parameter));
                    break;
                case "byte":
                    result = (T)(object)RandomByte(parameter);
                    break;
                case "sbyte":
                    // The byte is reinterpreted as sbyte, so 200 becomes -56.
                    result = (T)(object)unchecked((sbyte)RandomByte(parameter));
                    break;
                case "double":
                    result = (T)(object)RandomDouble(parameter);
                    break;
                case "single":
                    result = (T)(object)RandomFloat(parameter);
                    break;
                case "boolean":
                    result = (T)(object)RandomBoolean(parameter);
                    break;
                case "uint32":
                    result = (T)(object)unchecked((uint)RandomInt(parameter));
                    break;
                // The default branch covers int32 and every unlisted struct. For a T that is not
                // int, such as decimal or char, unboxing the int throws InvalidCastException.
                default:
                    result = (T)(object)RandomInt(parameter);
                    break;
            }

            return result;
        }

        #endregion

        #region Randomize Object, Collection and Dictionary

        //====================
        public static void RandomizeCollection<T>(ICollection<T> collection, RandomizeParameter parameter) where T : class, IRandomize, new()
        {
            // Uses the parameter only for its int range, which sets the item count; each item is
            // randomized with a null parameter dictionary.
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            RandomizeCollection<T>(collection, null, parameter.NumericRangeStartInt, parameter.NumericRangeEndInt);
        }

        /// <summary>
        /// Same count rule, but the given dictionary is passed to each item's Randomize.
        /// </summary>
        public static void RandomizeCollection<T>(ICollection<T> collection, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter parameter) where T : class, IRandomize, new()
        {
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            RandomizeCollection<T>(collection, parameters, parameter.NumericRangeStartInt, parameter.NumericRangeEndInt);
        }

        /// <summary>
        /// Passing the same value as both bounds gives exactly that many items.
        /// </summary>
        public static void RandomizeCollection<T>(ICollection<T> collection, int fixedSize) where T : class, IRandomize, new()
        {
            RandomizeCollection<T>(collection, null, fixedSize, fixedSize);
        }

        public static void RandomizeCollection<T>(ICollection<T> collection, int sizeMin, int sizeMax) where T : class, IRandomize, new()
        {
            RandomizeCollection<T>(collection, null, sizeMin, sizeMax);
        }

        public static void RandomizeCollection<T>(ICollection<T> collection, IDictionary<string, RandomizeParameter> parameters, int fixedSize) where T : class, IRandomize, new()
        {
            RandomizeCollection<T>(collection, parameters, fixedSize, fixedSize);
        }

        /// <summary>
        /// Core collection filler. The bounds pass through MathUtility.VerifyRange by reference.
        /// When they then differ, the count is drawn inclusively, otherwise it is sizeMax: bounds
        /// of 2 and 4 give a count of 2, 3 or 4, and 5 and 5 give 5.
        /// </summary>
        public static void RandomizeCollection<T>(ICollection<T> collection, IDictionary<string, RandomizeParameter> parameters, int sizeMin, int sizeMax) where T : class, IRandomize, new()
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            MathUtility.VerifyRange<int>(ref sizeMin, ref sizeMax);
            int count = (sizeMin < sizeMax) ? RandomInt(sizeMin, sizeMax, true) : sizeMax;
            int index = 0;
            T item = default(T);
            IDictionary<object, bool> keys = null;

            // The collection is emptied before the count check, so a zero or negative count leaves
            // it empty.
            collection.Clear();

            if (0 < count)
            {
                // Keys are tracked only when T implements IKey; a capacity of 1 + count avoids
                // resizing while keys are added.
                keys = typeof(IKey).IsAssignableFrom(typeof(T)) ? new Dictionary<object, bool>(1 + count) : null;

                if (keys == null)
                {
                    for (; index < count; index++)
                    {
                        item = new T();
                        item.Randomize(parameters);
                        collection.Add(item);
                    }
                }
                else
                {
                    object key = null;
                    for (; index < count; index++)
                    {
                        item = new T();
                        // A keyed item is re-randomized in place until its Key is not yet taken.
                        // The parameters must allow at least count distinct keys, or this loop
                        // keeps drawing.
                        do
                        {
                            item.Randomize(parameters);
                            key = ((IKey)item).Key;
                        }
                        while (keys.ContainsKey(key));

                        // The key is recorded only after the retry loop, so each added item's key
                        // differs from every earlier one.
                        keys.Add(key, true);
                        collection.Add(item);
                    }
                }
            }
        }

        //-------------------------
        public static void RandomizeNumericCollection<T>(ICollection<T> collection, RandomizeParameter valueParameter, RandomizeParameter countParameter) where T : struct
        {
            // Keeps values unique by default.
            RandomizeNumericCollection<T>(collection, valueParameter, countParameter, true);
        }

        public static void RandomizeNumericCollection<T>(ICollection<T> collection, RandomizeParameter valueParameter, RandomizeParameter countParameter, bool makeValuesUnique) where T : struct
        {
            // The count comes from RandomInt on the count parameter, so a null countParameter
            // throws before the collection is cleared.
            int count = RandomInt(countParameter);
            T value;
            IDictionary<T, bool> values = null;

            collection.Clear();

            if (0 < count)
            {
                if (makeValuesUnique)
                {
                    values = new Dictionary<T, bool>(1 + count);
                }

                for (int index = 0; index < count; index++)
                {
                    // With uniqueness off, values stays null and the short-circuit && keeps it
                    // from being read, so duplicates are allowed. With uniqueness on, the value
                    // parameter must allow at least count distinct values, or the loop keeps
                    // drawing.
                    do
                    {
                        value = RandomNumeric<T>(valueParameter);
                    }
                    while (makeValuesUnique && values.ContainsKey(value));

                    if (values != null)
                    {
                        values.Add(value, true);
                    }
                    collection.Add(value);
                }
            }
        }

        //-------------------------
        public static void RandomizeStringCollection(ICollection<string> collection, RandomizeParameter valueParameter, RandomizeParameter countParameter)
        {
            // Strings are always kept unique, with no flag to turn this off.
            int count = RandomInt(countParameter);
            string value;
            IDictionary<string, bool> values = null;

            collection.Clear();

            if (0 < count)
            {
                values = new Dictionary<string, bool>(1 + count);

                for (int index = 0; index < count; index++)
                {
                    // A null from RandomString, such as one built at length 0, makes ContainsKey
                    // on this Dictionary throw ArgumentNullException.
                    do
                    {
                        value = RandomString(valueParameter);
                    }
                    while (values.ContainsKey(value));

                    values.Add(value, true);
                    collection.Add(value);
                }
            }
        }

        //====================
        public static void RandomizeList<T>(ref List<T> list, RandomizeParameter parameter) where T : class, IRandomize, new()
        {
            // Unlike the matching RandomizeCollection overload, this one passes
            // parameter.DictionarySubParameters to each item instead of null.
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            RandomizeList<T>(ref list, parameter.DictionarySubParameters, parameter.NumericRangeStartInt, parameter.NumericRangeEndInt);
        }

        public static void RandomizeList<T>(ref List<T> list, int fixedSize) where T : class, IRandomize, new()
        {
            RandomizeList<T>(ref list, null, fixedSize, fixedSize);
        }

        public static void RandomizeList<T>(ref List<T> list, int sizeMin, int sizeMax) where T : class, IRandomize, new()
        {
            RandomizeList<T>(ref list, null, sizeMin, sizeMax);
        }

        public static void RandomizeList<T>(ref List<T> list, IDictionary<string, RandomizeParameter> parameters, int fixedSize) where T : class, IRandomize, new()
        {
            RandomizeList<T>(ref list, parameters, fixedSize, fixedSize);
        }

        /// <summary>
        /// Uses the same count and key rules as the collection filler, but the list is passed by
        /// reference. An existing list is cleared. A null list is created with capacity count only
        /// when count is positive, so it stays null for a zero count.
        /// </summary>
        public static void RandomizeList<T>(ref List<T> list, IDictionary<string, RandomizeParameter> parameters, int sizeMin, int sizeMax) where T : class, IRandomize, new()
        {
            MathUtility.VerifyRange<int>(ref sizeMin, ref sizeMax);
            int count = (sizeMin < sizeMax) ? RandomInt(sizeMin, sizeMax, true) : sizeMax;
            int index = 0;
            T item = default(T);
            IDictionary<object, bool> keys = null;

            if (list != null)
            {
                list.Clear();
            }

            if (0 < count)
            {
                keys = typeof(IKey).IsAssignableFrom(typeof(T)) ? new Dictionary<object, bool>(1 + count) : null;

                if (list == null)
                {
                    list = new List<T>(count);
                }

                if (keys == null)
                {
                    for (; index < count; index++)
                    {
                        item = new T();
                        item.Randomize(parameters);
                        list.Add(item);
                    }
                }
                else
                {
                    object key = null;
                    for (; index < count; index++)
                    {
                        item = new T();
                        // Same retry as in RandomizeCollection: one instance is re-randomized
                        // until its key is new.
                        do
                        {
                            item.Randomize(parameters);
                            key = ((IKey)item).Key;
                        }
                        while (keys.ContainsKey(key));

                        keys.Add(key, true);
                        list.Add(item);
                    }
                }
            }
        }

        //-------------------------
        public static void RandomizeNumericList<T>(ref List<T> list, RandomizeParameter valueParameter, RandomizeParameter countParameter) where T : struct
        {
            // Keeps values unique by default.
            RandomizeNumericList<T>(ref list, valueParameter, countParameter, true);
        }

        /// <summary>
        /// Follows RandomizeNumericCollection, except that the list is created when it is null and
        /// count is positive.
        /// </summary>
        public static void RandomizeNumericList<T>(ref List<T> list, RandomizeParameter valueParameter, RandomizeParameter countParameter, bool makeValuesUnique) where T : struct
        {
            int count = RandomInt(countParameter);
            T value;
            IDictionary<T, bool> values = null;

            if (list != null)
            {
                list.Clear();
            }

            if (0 < count)
            {
                if (makeValuesUnique)
                {
                    values = new Dictionary<T, bool>(1 + count);
                }

                if (list == null)
                {
                    list = new List<T>(count);
                }

                for (int index = 0; index < count; index++)
                {
                    do
                    {
                        value = RandomNumeric<T>(valueParameter);
                    }
                    while (makeValuesUnique && values.ContainsKey(value));

                    if (values != null)
                    {
                        values.Add(value, true);
                    }
                    list.Add(value);
                }
            }
        }

        //-------------------------
        public static void RandomizeStringList(ref List<string> list, RandomizeParameter valueParameter, RandomizeParameter countParameter)
        {
            // Values are always unique, as in RandomizeStringCollection, and a null list stays
            // null when the count is zero or below.
            int count = RandomInt(countParameter);
            string value;
            IDictionary<string, bool> values = null;

            if (list != null)
            {
                list.Clear();
            }

            if (0 < count)
            {
                values = new Dictionary<string, bool>(1 + count);

                if (list == null)
                {
                    list = new List<string>(count);
                }

                for (int index = 0; index < count; index++)
                {
                    do
                    {
                        value = RandomString(valueParameter);
                    }
                    while (values.ContainsKey(value));

                    values.Add(value, true);
                    list.Add(value);
                }
            }
        }

        //====================
        public static void RandomizeDictionary<TKey, TValue>(IDictionary<TKey, TValue> dictionary, RandomizeParameter parameter) where TValue : class, IRandomize, IKey, new()
        {
            // Takes the count from the parameter's int range and passes DictionarySubParameters to
            // each value's Randomize.
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            RandomizeDictionary<TKey, TValue>(dictionary, parameter.DictionarySubParameters, parameter.NumericRangeStartInt, parameter.NumericRangeEndInt);
        }

        public static void RandomizeDictionary<TKey, TValue>(IDictionary<TKey, TValue> dictionary, int fixedSize) where TValue : class, IRandomize, IKey, new()
        {
            RandomizeDictionary<TKey, TValue>(dictionary, null, fixedSize, fixedSize);
        }

        public static void RandomizeDictionary<TKey, TValue>(IDictionary<TKey, TValue> dictionary, IDictionary<string, RandomizeParameter> parameters, int fixedSize) where TValue : class, IRandomize, IKey, new()
        {
            RandomizeDictionary<TKey, TValue>(dictionary, parameters, fixedSize, fixedSize);
        }

        public static void RandomizeDictionary<TKey, TValue>(IDictionary<TKey, TValue> dictionary, int sizeMin, int sizeMax) where TValue : class, IRandomize, IKey, new()
        {
            RandomizeDictionary<TKey, TValue>(dictionary, null, sizeMin, sizeMax);
        }

        /// <summary>
        /// Fills until the dictionary holds count entries, creating a fresh TValue on each try and
        /// keying it by its Key cast to TKey. A value whose key is already present is dropped
        /// rather than re-randomized. A zero or negative count skips the loop after the clear, and
        /// the parameters must allow at least count distinct keys for the loop to end.
        /// </summary>
        public static void RandomizeDictionary<TKey, TValue>(IDictionary<TKey, TValue> dictionary, IDictionary<string, RandomizeParameter> parameters, int sizeMin, int sizeMax) where TValue : class, IRandomize, IKey, new()
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            MathUtility.VerifyRange<int>(ref sizeMin, ref sizeMax);
            int count = (sizeMin < sizeMax) ? RandomInt(sizeMin, sizeMax, true) : sizeMax;
            TValue value = default(TValue);

            dictionary.Clear();

            while (dictionary.Count < count)
            {
                value = new TValue();
                value.Randomize(parameters);
                TKey key = (TKey)value.Key;
                if (!dictionary.ContainsKey(key))
                {
                    dictionary.Add(key, value);
                }
            }
        }

        //-------------------------
        public static void RandomizeNumericDictionary<T>(IDictionary<T, bool> dictionary, RandomizeParameter valueParameter, RandomizeParameter countParameter) where T : struct
        {
            // Fills a set-like dictionary whose keys are distinct random values, all mapped to
            // true; duplicates are skipped and the Count-based loop draws again.
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            int count = RandomInt(countParameter);

            dictionary.Clear();

            while (dictionary.Count < count)
            {
                T value = RandomNumeric<T>(valueParameter);
                if (!dictionary.ContainsKey(value))
                {
                    dictionary.Add(value, true);
                }
            }
        }

        //-------------------------
        public static void RandomizeStringDictionary(IDictionary<string, bool> dictionary, RandomizeParameter valueParameter, RandomizeParameter countParameter)
        {
            // String version of the numeric fill, with the same Count-based retry.
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            int count = RandomInt(countParameter);

            dictionary.Clear();

            while (dictionary.Count < count)
            {
                string value = RandomString(valueParameter);
                if (!dictionary.ContainsKey(value))
                {
                    dictionary.Add(value, true);
                }
            }
        }

        //====================
        public static void RandomizeDictionary<TKey, TValue>(ref Dictionary<TKey, TValue> dictionary, RandomizeParameter parameter) where TValue : class, IRandomize, IKey, new()
        {
            // By-reference version that can create the dictionary; it reads the count and
            // sub-parameters from the parameter as the IDictionary overload does.
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            RandomizeDictionary<TKey, TValue>(ref dictionary, parameter.DictionarySubParameters, parameter.NumericRangeStartInt, parameter.NumericRangeEndInt);
        }

        public static void RandomizeDictionary<TKey, TValue>(ref Dictionary<TKey, TValue> dictionary, int fixedSize) where TValue : class, IRandomize, IKey, new()
        {
            RandomizeDictionary<TKey, TValue>(ref dictionary, null, fixedSize, fixedSize);
        }

        public static void RandomizeDictionary<TKey, TValue>(ref Dictionary<TKey, TValue> dictionary, IDictionary<string, RandomizeParameter> parameters, int fixedSize) where TValue : class, IRandomize, IKey, new()
        {
            RandomizeDictionary<TKey, TValue>(ref dictionary, parameters, fixedSize, fixedSize);
        }

        public static void RandomizeDictionary<TKey, TValue>(ref Dictionary<TKey, TValue> dictionary, int sizeMin, int sizeMax) where TValue : class, IRandomize, IKey, new()
        {
            RandomizeDictionary<TKey, TValue>(ref dictionary, null, sizeMin, sizeMax);
        }

        /// <summary>
        /// Works like the IDictionary version, but a null dictionary is created with capacity 1 +
        /// count only when count is positive; otherwise it stays null or is only cleared.
        /// </summary>
        public static void RandomizeDictionary<TKey, TValue>(ref Dictionary<TKey, TValue> dictionary, IDictionary<string, RandomizeParameter> parameters, int sizeMin, int sizeMax) where TValue : class, IRandomize, IKey, new()
        {
            MathUtility.VerifyRange<int>(ref sizeMin, ref sizeMax);
            int count = (sizeMin < sizeMax) ? RandomInt(sizeMin, sizeMax, true) : sizeMax;
            TValue value = default(TValue);

            if (dictionary != null)
            {
                dictionary.Clear();
            }

            if (0 < count)
            {
                if (dictionary == null)
                {
                    dictionary = new Dictionary<TKey, TValue>(1 + count);
                }

                while (dictionary.Count < count)
                {
                    value = new TValue();
                    value.Randomize(parameters);
                    TKey key = (TKey)value.Key;
                    if (!dictionary.ContainsKey(key))
                    {
                        dictionary.Add(key, value);
                    }
                }
            }
        }

        //-------------------------
        public static void RandomizeNumericDictionary<T>(ref Dictionary<T, bool> dictionary, RandomizeParameter valueParameter, RandomizeParameter countParameter) where T : struct
        {
            // Same create-on-demand rule for numeric keys. The count parameter is read first, so a
            // null one throws before the dictionary is cleared.
            int count = RandomInt(countParameter);

            if (dictionary != null)
            {
                dictionary.Clear();
            }

            if (0 < count)
            {
                if (dictionary == null)
                {
                    dictionary = new Dictionary<T, bool>(1 + count);
                }

                while (dictionary.Count < count)
                {
                    T value = RandomNumeric<T>(valueParameter);
                    if (!dictionary.ContainsKey(value))
                    {
                        dictionary.Add(value, true);
                    }
                }
            }
        }

        /// <summary>
        /// Sorted variant: enumeration returns keys in ascending order. SortedDictionary takes no
        /// capacity, so it is created empty.
        /// </summary>
        public static void RandomizeNumericDictionary<T>(ref SortedDictionary<T, bool> dictionary, RandomizeParameter valueParameter, RandomizeParameter countParameter) where T : struct
        {
            int count = RandomInt(countParameter);

            if (dictionary != null)
            {
                dictionary.Clear();
            }

            if (0 < count)
            {
                if (dictionary == null)
                {
                    dictionary = new SortedDictionary<T, bool>();
                }

                while (dictionary.Count < count)
                {
                    T value = RandomNumeric<T>(valueParameter);
                    if (!dictionary.ContainsKey(value))
                    {
                        dictionary.Add(value, true);
                    }
                }
            }
        }

        //-------------------------
        public static void RandomizeStringDictionary(ref Dictionary<string, bool> dictionary, RandomizeParameter valueParameter, RandomizeParameter countParameter)
        {
            // String keys, with the same create-on-demand rule and Count-based fill as the numeric
            // version.
            int count = RandomInt(countParameter);

            if (dictionary != null)
            {
                dictionary.Clear();
            }

            if (0 < count)
            {
                if (dictionary == null)
                {
                    dictionary = new Dictionary<string, bool>(1 + count);
                }

                while (dictionary.Count < count)
                {
                    string value = RandomString(valueParameter);
                    if (!dictionary.ContainsKey(value))
                    {
                        dictionary.Add(value, true);
                    }
                }
            }
        }

        //====================
        /// <summary>
        /// Creates and randomizes a new object without any parameters.
        /// </summary>
        /// <typeparam name="T">The type of the object that implements <see cref="IRandomize"/>.</typeparam>
        public static T RandomizeObject<T>() where T : class, IRandomize, new()
        {
            // Passes null parameters, so the new object's Randomize receives null.
            return RandomizeObject<T>(null);
        }

        //-------------------------
        /// <summary>
        /// Creates and randomizes a new object based on the provided <paramref name="parameters"/>.
        /// </summary>
        /// <typeparam name="T">The type of the object that implements <see cref="IRandomize"/>.</typeparam>
        public static T RandomizeObject<T>(IDictionary<string, RandomizeParameter> parameters) where T : class, IRandomize, new()
        {
            // The parameters are handed to Randomize as given, including null.
            T val = new T();
            val.Randomize(parameters);

            return val;
        }

        #endregion

        #region Utility Methods

        /// <summary>
        /// Uses defaultParameter.Name as the key, so defaultParameter must not be null even when
        /// the dictionary holds the key.
        /// </summary>
        public static RandomizeParameter TryGetValue(IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
        {
            return TryGetValue(defaultParameter.Name, parameters, defaultParameter);
        }

        /// <summary>
        /// Returns the dictionary's entry for key, or defaultParameter when the dictionary is null
        /// or lacks the key. A stored null entry is returned as null rather than replaced by the
        /// default, and the generators then throw ArgumentNullException.
        /// </summary>
        public static RandomizeParameter TryGetValue(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            RandomizeParameter value = null;
            if (parameters == null || !parameters.TryGetValue(key, out value))
            {
                value = defaultParameter;
            }

            return value;
        }
        #endregion

        #region Randomize Implementers (Non Public)

        #region Randomize Numeric Implementers

        /// <summary>
        /// Samples one element of the parameter's numeric array, or of its double array when the
        /// numeric array is null; the numeric array wins when both are set.
        /// </summary>
        private static long RandomLongByNumericRange(RandomizeParameter parameter)
        {
            long[] array = parameter.NumericArray;
            double[] doubleArray = (array == null) ? parameter.DoubleArray : null;

            //------------
            int count = (array != null) ? array.Length : doubleArray.Length;

            //-----------
            int index = RandomInt(0, count, false);
            
            // The exclusive upper bound keeps the index inside the array. Double elements are
            // truncated toward zero by the cast, so 2.9 gives 2 and -2.9 gives -2. The chosen
            // array must be non-empty, because index 0 of an empty array throws
            // IndexOutOfRangeException.
            return (array != null) ? array[index] : (long)doubleArray[index];
        }

        /// <summary>
        /// Same selection as RandomLongByNumericRange, but long elements are widened to double and
        /// double elements are returned unchanged.
        /// </summary>
        private static double RandomDoubleByNumericRange(RandomizeParameter parameter)
        {
            long[] array = parameter.NumericArray;
            double[] doubleArray = (array == null) ? parameter.DoubleArray : null;

            //------------
            int count = (array != null) ? array.Length : doubleArray.Length;

            //-----------
            int index = RandomInt(0, count, false);

            return (array != null) ? array[index] : doubleArray[index];
        }
        #endregion
        #region Randomize String Implementers (Private)

        /// <summary>
        /// The length comes from the parameter's numeric setup: NumericRangeStartInt when the range
        /// is fixed, otherwise a RandomInt draw over its range or array. A length of 0 returns null
        /// rather than an empty string, while a negative length skips the loop and returns an empty
        /// string.
        /// </summary>
        private static string RandomStringByCharRange(RandomizeParameter parameter)
        {
            int stringLength = (parameter.HasNumericRangeFixed) ? parameter.NumericRangeStartInt : RandomInt(parameter);
            if (stringLength == 0)
            {
                return null;
            }

            StringBuilder stringBuilder = new StringBuilder();
            char ch = '\0';
            char startChar = parameter.CharRangeStart;
            // Offsets run from 0 to range inclusive, so the end character is included: 'a' to 'c'
            // gives range 2 and offsets 0, 1 and 2. For a reversed range, RandomInt swaps the
            // bounds, so the characters still fall between the two ends.
            int range = parameter.CharRangeEnd - startChar;

            for (int i = 0; i < stringLength; i++)
            {
                ch = (char)(startChar + RandomInt(0, range, true));
                stringBuilder.Append(ch);
            }

            return stringBuilder.ToString();
        }

        //-------------------------
        private static string RandomStringByCharArray(RandomizeParameter parameter)
        {
            // Same length rule as the character-range builder, including null for a length of 0.
            int stringLength = (parameter.HasNumericRangeFixed) ? parameter.NumericRangeStartInt : RandomInt(parameter);
            if (stringLength == 0)
            {
                return null;
            }

            StringBuilder stringBuilder = new StringBuilder();
            char ch = '\0';
            char[] chars = parameter.CharArray;
            int count = chars.Length;

            for (int i = 0; i < stringLength; i++)
            {
                // The exclusive upper bound gives a valid index with equal odds per slot, so a
                // character that appears twice in the array is picked twice as often.
                ch = chars[RandomInt(0, count, false)];
                stringBuilder.Append(ch);
            }

            return stringBuilder.ToString();
        }

        //-------------------------
        private static string RandomStringByStringArray(RandomizeParameter parameter)
        {
            // Picks one whole string with equal odds per slot and returns it as stored, so a null
            // element yields null.
            string[] array = parameter.StringArray;
            int index = RandomInt(0, array.Length, false);

            return array[index];
        }
        #endregion
        #endregion
    }
}
