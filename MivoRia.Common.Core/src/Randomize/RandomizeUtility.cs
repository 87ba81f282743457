using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using MivoRia.Common.Core;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;

namespace MivoRia.Common.Core.Randomize
{
   /// <summary>
   /// 	Static random generators for numerics
   /// </summary>
   public static class RandomizeUtility
   {
      /// <summary>
      /// The class name
      /// </summary>
      public const string ClassName = "RandomizeUtility";

      /// <summary>
      /// A full-range parameter from byte.MinValue to byte.MaxValue, used to fill RandomBinary
      /// data.
      /// </summary>
      private static readonly RandomizeParameter RandomizeByte1 = new RandomizeParameter(RandomizeByte1Key, (long)byte.MinValue, (long)byte.MaxValue);
      /// <summary>
      /// The randomize byte 1 key
      /// </summary>
      public const string RandomizeByte1Key = ClassName + ".Byte1";

      private static bool _isDoingUnitTest;
      /// <summary>
      /// Gets or sets a value indicating whether this instance is doing unit test.
      /// </summary>
      [Obfuscation(Feature = ObfuscationConstants.PerMethodRenaming)]
      public static bool IsDoingUnitTest
      {
         set { _isDoingUnitTest = value; }
         [MethodImpl(MethodImplOptions.AggressiveInlining)]
         get 
         { 
				return _isDoingUnitTest; 
			}
      }

      #region GetVersionParameters

      /// <summary>
      /// Gets the version parameters.
      /// </summary>
      /// <param name="version">The version.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="currentVersionValue">The current version value.</param>
      /// <param name="randomizeVersionKey">The randomize version key.</param>
      /// <returns>IDictionary{System.StringRandomizeParameter}.</returns>
      public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters, byte currentVersionValue, string randomizeVersionKey)
      {
         // A null dictionary is replaced by a new one, so the caller always gets a dictionary
         // back, though not the one passed in.
         IDictionary<string, RandomizeParameter> dictRandomizeParameters = parameters ?? new Dictionary<string, RandomizeParameter>();

         // Version
         if (version == 0 || version > currentVersionValue)
         {
            version = currentVersionValue;
         }

         // With no key the version is validated but not stored, and the dictionary comes back
         // unchanged.
         if (randomizeVersionKey != null)
         {
            // The indexer overwrites any existing entry for the key instead of throwing on a
            // duplicate.
            dictRandomizeParameters[randomizeVersionKey] = new RandomizeParameter(randomizeVersionKey, version);
         }

         return dictRandomizeParameters;
      }

      #endregion

      #region Randomize value generators #1


      #region Bool

      /// <summary>
      /// Randoms the boolean.
      /// </summary>
      /// <param name="percentTrue">The percent true.</param>
      /// <returns>A random <c>true</c> or <c>false</c>.</returns>
      public static bool RandomBoolean(int percentTrue = 50)
      {
         // Draws from 1 to 100 inclusive, so percentTrue is the number of winning draws out of
         // 100. For example, 30 gives true on 1 through 30. A value of 0 or less is never true,
         // and 100 or more is always true.
         return RandomInt(1, 100, true) <= percentTrue;
      }

      /// <summary>
      /// Randoms the boolean.
      /// </summary>
      /// <param name="parameter">The parameter.</param>
      /// <returns>A random <c>true</c> or <c>false</c>.</returns>
      /// <exception cref="System.ArgumentNullException"></exception>
      public static bool RandomBoolean(RandomizeParameter parameter)
      {
         if (parameter == null)
            throw new ArgumentNullException(nameof(parameter));

         // With no range or array, the value is fixed: it is true only when the range end equals
         // the "one" constant.
         if (!parameter.HasNumericRangeOrArray)
         {
            return (RandomizeBooleanConstants.ValueOneLong == parameter.NumericRangeEndLong);
         }
         else
         {
            // A BooleanRandomizeParameter supplies its own random result. Ranges and arrays are
            // only used when that gives null.
            bool? value = (parameter as BooleanRandomizeParameter)?.RandomBoolean();
            if (value != null)
            {
               return (bool)value;
            }

            if (parameter.HasNumericRange)
            {
               // The flag is true when the drawn byte is above the "zero" constant, so a wider
               // range tilts the odds toward true.
               return (RandomizeBooleanConstants.ValueZero <
                  RandomInt(parameter.NumericRangeStartByte, parameter.NumericRangeEndByte, true));
            }

            //Numeric array
            return (RandomizeBooleanConstants.ValueZero <
               RandomLongByNumericRange(parameter));
         }

      }

      /// <summary>
      /// Randoms the boolean.
      /// </summary>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>A random <c>true</c> or <c>false</c>.</returns>
      public static bool RandomBoolean(this IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomBoolean(TryGetValue(parameters, defaultParameter));
      }

      /// <summary>
      /// Randoms the boolean.
      /// </summary>
      /// <param name="key">The key.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>A random <c>true</c> or <c>false</c>.</returns>
      public static bool RandomBoolean(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomBoolean(TryGetValue(key, parameters, defaultParameter));
      }

      #endregion


      #region Byte

      /// <summary>
      /// Randoms the byte.
      /// </summary>
      /// <param name="parameter">The parameter.</param>
      /// <returns>System.Byte.</returns>
      /// <exception cref="System.ArgumentNullException"></exception>
      /// <exception cref="System.ArgumentException">The 'RandomizeParameter' is not setup for randomizing numerics.</exception>
      public static byte RandomByte(RandomizeParameter parameter)
      {
         if (parameter == null)
            throw new ArgumentNullException(nameof(parameter));

         // Every numeric generator first requires a range, a fixed value or an array, and checks
         // them in that order: range, then fixed value, then array.
         if (!parameter.HasNumericRangeFixedRangeOrArray)
            throw new ArgumentException("The 'RandomizeParameter' is not setup for randomizing numerics.");

         if (parameter.HasNumericRange)
         {
            // The range bounds are read in byte form and drawn inclusively. The result fits a byte
            // when the bounds do.
            return (byte)RandomInt(parameter.NumericRangeStartByte, parameter.NumericRangeEndByte, true);
         }
         else if (parameter.HasNumericRangeFixed)
         {
            // A fixed setting always returns the start value. The end is ignored.
            return parameter.NumericRangeStartByte;
         }

         //Numeric array
         return (byte)RandomLongByNumericRange(parameter);

      }

      /// <summary>
      /// Randoms the byte.
      /// </summary>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.Byte.</returns>
      public static byte RandomByte(this IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomByte(TryGetValue(parameters, defaultParameter));
      }

      /// <summary>
      /// Randoms the byte.
      /// </summary>
      /// <param name="key">The key.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.Byte.</returns>
      [Obfuscation(Feature = ObfuscationConstants.PerMethodRenaming)]
      public static byte RandomByte(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomByte(TryGetValue(key, parameters, defaultParameter));
      }

      #endregion


      #region SByte

      /// <summary>
      /// Randoms the signed byte.
      /// </summary>
      /// <param name="parameter">The parameter.</param>
      /// <returns>System.SByte.</returns>
      /// <exception cref="System.ArgumentNullException"></exception>
      /// <exception cref="System.ArgumentException">The 'RandomizeParameter' is not setup for randomizing numerics.</exception>
      public static sbyte RandomSByte(RandomizeParameter parameter)
      {
         if (parameter == null)
            throw new ArgumentNullException(nameof(parameter));

         if (!parameter.HasNumericRangeFixedRangeOrArray)
            throw new ArgumentException("The 'RandomizeParameter' is not setup for randomizing numerics.");

         if (parameter.HasNumericRange)
         {
            // Signed bounds are passed as int, so negative ranges draw correctly before narrowing
            // to sbyte.
            return (sbyte)RandomInt(parameter.NumericRangeStartSByte, parameter.NumericRangeEndSByte, true);
         }
         else if (parameter.HasNumericRangeFixed)
         {
            return parameter.NumericRangeStartSByte;
         }

         //numeric array
         return (sbyte)RandomLongByNumericRange(parameter);

      }

      /// <summary>
      /// Randoms the sbyte.
      /// </summary>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.SByte.</returns>
      public static sbyte RandomSByte(IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomSByte(TryGetValue(parameters, defaultParameter));
      }

      /// <summary>
      /// Randoms the sbyte.
      /// </summary>
      /// <param name="key">The key.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.SByte.</returns>
      public static sbyte RandomSByte(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomSByte(TryGetValue(key, parameters, defaultParameter));
      }

      #endregion


      #region Short

      /// <summary>
      /// Randoms the short.
      /// </summary>
      /// <param name="parameter">The parameter.</param>
      /// <returns>System.Int16.</returns>
      /// <exception cref="System.ArgumentNullException"></exception>
      /// <exception cref="System.ArgumentException">The 'RandomizeParameter' is not setup for randomizing numerics.</exception>
      public static short RandomShort(RandomizeParameter parameter)
      {
         if (parameter == null)
            throw new ArgumentNullException(nameof(parameter));

         if (!parameter.HasNumericRangeFixedRangeOrArray)
            throw new ArgumentException("The 'RandomizeParameter' is not setup for randomizing numerics.");

         if (parameter.HasNumericRange)
         {
            return (short)RandomInt(parameter.NumericRangeStartShort, parameter.NumericRangeEndShort, true);
         }
         else if (parameter.HasNumericRangeFixed)
         {
            return parameter.NumericRangeStartShort;
         }

         //Numeric array
         return (short)RandomLongByNumericRange(parameter);

      }

      /// <summary>
      /// Randoms the short.
      /// </summary>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.Int16.</returns>
      public static short RandomShort(this IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomShort(TryGetValue(parameters, defaultParameter));
      }
      /// <summary>
      /// Randoms the short.
      /// </summary>
      /// <param name="key">The key.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.Int16.</returns>
      public static short RandomShort(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomShort(TryGetValue(key, parameters, defaultParameter));
      }

      #endregion


      #region UShort

      /// <summary>
      /// Randoms the unsigned short.
      /// </summary>
      /// <param name="parameter">The parameter.</param>
      /// <returns>System.UInt16.</returns>
      /// <exception cref="System.ArgumentNullException"></exception>
      /// <exception cref="System.ArgumentException">The 'RandomizeParameter' is not setup for randomizing numerics.</exception>
      public static ushort RandomUShort(RandomizeParameter parameter)
      {
         if (parameter == null)
            throw new ArgumentNullException(nameof(parameter));

         if (!parameter.HasNumericRangeFixedRangeOrArray)
            throw new ArgumentException("The 'RandomizeParameter' is not setup for randomizing numerics.");

         if (parameter.HasNumericRange)
         {
            return (ushort)RandomInt(parameter.NumericRangeStartUShort, parameter.NumericRangeEndUShort, true);
         }
         else if (parameter.HasNumericRangeFixed)
         {
            return parameter.NumericRangeStartUShort;
         }

         //numeric array
         return (ushort)RandomLongByNumericRange(parameter);

      }

      /// <summary>
      /// Randoms the ushort.
      /// </summary>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.UInt16.</returns>
      public static ushort RandomUShort(this IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomUShort(TryGetValue(parameters, defaultParameter));
      }

      /// <summary>
      /// Randoms the ushort.
      /// </summary>
      /// <param name="key">The key.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.UInt16.</returns>
      public static ushort RandomUShort(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomUShort(TryGetValue(key, parameters, defaultParameter));
      }

      #endregion

      #region RandomIPAddress

      /// <summary>
      /// Generate a random IP address.
      /// </summary>
      /// <returns>A random IP address.</returns>
      public static string RandomIPv4Address()
      {
         int maxValue = 256;
         // The upper bound of 256 is exclusive, so each of the four dotted parts stays at most
         // 255.
         return string.Join(RandomConstants.StringPeriod,
                            RandomInt(RandomConstants.MinVal, maxValue, RandomizeRangeConstants.ValueNo),
                            RandomInt(RandomConstants.MinVal, maxValue, RandomizeRangeConstants.ValueNo),
                            RandomInt(RandomConstants.MinVal, maxValue, RandomizeRangeConstants.ValueNo),
                            RandomInt(RandomConstants.MinVal, maxValue, RandomizeRangeConstants.ValueNo));
      }
      /// <summary>
      /// Generate a random IP address.
      /// </summary>
      /// <returns>A random IP address.</returns>
      public static IPAddress RandomIPAddress(bool isIPv6 = false)
      {
         // The byte count picks the address family: 4 bytes give IPv4 and 16 give IPv6, which is
         // what the IPAddress constructor accepts.
         byte addressBytes = isIPv6 ? RandomConstants.IPv6Bytes : RandomConstants.IPv4Bytes;
         byte[] randomIP = new byte[addressBytes];

         for (byte idx = RandomConstants.MinVal; idx < addressBytes; idx++)
         {
            // The same per-byte bound is used for IPv6 bytes as for IPv4 octets.
            randomIP[idx] = (byte)RandomInt(RandomConstants.MinVal, RandomConstants.IPv4OctetMax, true);
         }
         return new IPAddress(randomIP);
      }

      /// <summary>
      /// Generate a random IP address.
      /// </summary>
      /// <param name="isIPv6"></param>
      /// <returns>A random IP address.</returns>
      public static IPAddressStruct RandomIPAddressStruct(bool isIPv6 = false)
      {
         byte addressBytes = isIPv6 ? RandomConstants.IPv6Bytes : RandomConstants.IPv4Bytes;
         byte[] randomIP = new byte[addressBytes];

         for (byte idx = RandomConstants.MinVal; idx < addressBytes; idx++)
         {
            // Filled in the same way as RandomIPAddress, but wrapped in IPAddressStruct.
            randomIP[idx] = (byte)RandomInt(RandomConstants.MinVal, RandomConstants.IPv4OctetMax, true);
         }
         return new IPAddressStruct(randomIP);
      }
      #endregion RandomIPAddress

      #region Int

      /// <summary>
      /// Randoms the int.
      /// </summary>
      /// <param name="parameter">The parameter.</param>
      /// <returns>System.Int32.</returns>
      /// <exception cref="System.ArgumentNullException"></exception>
      /// <exception cref="System.ArgumentException">The 'RandomizeParameter' is not setup for randomizing numerics.</exception>
      public static int RandomInt(RandomizeParameter parameter)
      {
         if (parameter == null)
            throw new ArgumentNullException(nameof(parameter));

         if (!parameter.HasNumericRangeFixedRangeOrArray)
            throw new ArgumentException("The 'RandomizeParameter' is not setup for randomizing numerics.");


         if (parameter.HasNumericRange)
         {
            return RandomInt(parameter.NumericRangeStartInt,
                             parameter.NumericRangeEndInt, true); 
         }

         if (parameter.HasNumericRangeFixed)
         {
            return parameter.NumericRangeStartInt; 
         }

         //Numeric array
         return (int)RandomLongByNumericRange(parameter);

      }

      /// <summary>
      /// Randoms the int.
      /// </summary>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.Int32.</returns>
      public static int RandomInt(this IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomInt(TryGetValue(parameters, defaultParameter));
      }

      /// <summary>
      /// Randoms the int.
      /// </summary>
      /// <param name="key">The key.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.Int32.</returns>
      public static int RandomInt(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomInt(TryGetValue(key, parameters, defaultParameter));
      }

		#endregion


		#region DateTime

		/// <summary>
		/// Randoms the date time.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		/// <returns>System.DateTime.</returns>
		/// <exception cref="System.ArgumentNullException"></exception>
		/// <exception cref="System.ArgumentException">The 'RandomizeParameter' is not setup for randomizing numerics.</exception>
		public static DateTime RandomDateTime(RandomizeParameter parameter)
		{
			if (parameter == null)
				throw new ArgumentNullException(nameof(parameter));

			if (!parameter.HasNumericRangeFixedRangeOrArray)
			{
				throw new ArgumentException("The 'RandomizeParameter' is not setup for randomizing numerics.");
			}

			DateTime now = DateTime.UtcNow;
			int random;

			// The base time is the current UTC time with seconds and below dropped, so results
			// always fall on whole minutes.
			DateTime baseDate = now.Date.AddHours(now.Hour).AddMinutes(now.Minute);

			if (parameter.HasNumericRange)
			{
				random = RandomInt(parameter.NumericRangeStartInt, parameter.NumericRangeEndInt, true);
			}
			else if (parameter.HasNumericRangeFixed)
			{
				random = parameter.NumericRangeStartInt;
			}
			else //numeric array
			{
				random = (int)RandomLongByNumericRange(parameter);
			}


			// The drawn number is subtracted as hours, so positive values land in the past and
			// negative values in the future. For example, 24 means the same minute yesterday.
			return baseDate.AddHours(-random);

		}

      /// <summary>
      /// Randoms the date time.
      /// </summary>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.DateTime.</returns>
      public static DateTime RandomDateTime(this IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomDateTime(TryGetValue(parameters, defaultParameter));
      }

      /// <summary>
      /// Randoms the date time.
      /// </summary>
      /// <param name="key">The key.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.DateTime.</returns>
      public static DateTime RandomDateTime(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomDateTime(TryGetValue(key, parameters, defaultParameter));
      }

		#endregion


		#region TimeSpan

		/// <summary>
		/// Randoms the time span.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		/// <returns>TimeSpan.</returns>
		/// <exception cref="System.ArgumentNullException"></exception>
		/// <exception cref="System.ArgumentException">The 'RandomizeParameter' is not setup for randomizing numerics.</exception>
		public static TimeSpan RandomTimeSpan(RandomizeParameter parameter)
		{
			if (parameter == null)
				throw new ArgumentNullException(nameof(parameter));

			if (!parameter.HasNumericRangeFixedRangeOrArray)
				throw new ArgumentException("The 'RandomizeParameter' is not setup for randomizing numerics.");

			int seconds;


			if (parameter.HasNumericRange)
			{
				seconds = RandomInt(parameter.NumericRangeStartInt, parameter.NumericRangeEndInt, true);
			}
			else if (parameter.HasNumericRangeFixed)
			{
				seconds = parameter.NumericRangeStartInt;
			}
			else //numeric array
			{
				seconds = (int)RandomLongByNumericRange(parameter);
			}

			// The drawn number is read as whole seconds. For example, 90 gives 00:01:30, and
			// negative values give negative spans.
			TimeSpan timeSpan = new TimeSpan(0, 0, seconds);

			return timeSpan;
		}

		/// <summary>
		/// Randoms the time span m sec.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		/// <returns>TimeSpan.</returns>
		/// <exception cref="System.ArgumentNullException"></exception>
		/// <exception cref="System.ArgumentException">The 'RandomizeParameter' is not setup for randomizing numerics.</exception>
		public static TimeSpan RandomTimeSpanMSec(RandomizeParameter parameter)
		{
			if (parameter == null)
				throw new ArgumentNullException(nameof(parameter));

			if (!parameter.HasNumericRangeFixedRangeOrArray)
				throw new ArgumentException("The 'RandomizeParameter' is not setup for randomizing numerics.");

			int mSeconds;


			if (parameter.HasNumericRange)
			{
				mSeconds = RandomInt(parameter.NumericRangeStartInt, parameter.NumericRangeEndInt, true);
			}
			else if (parameter.HasNumericRangeFixed)
			{
				mSeconds = parameter.NumericRangeStartInt;
			}
			else //numeric array
			{
				mSeconds = (int)RandomLongByNumericRange(parameter);
			}

			// The drawn number is read as milliseconds. For example, 1500 gives 1.5 seconds.
			TimeSpan timeSpan = new TimeSpan(0, 0, 0, 0, mSeconds);

			return timeSpan;
		}


		/// <summary>
		/// Randoms the time span.
		/// </summary>
		/// <param name="parameters">The parameters.</param>
		/// <param name="defaultParameter">The default parameter.</param>
		/// <returns>TimeSpan.</returns>
		public static TimeSpan RandomTimeSpan(IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
		{
			return RandomTimeSpan(TryGetValue(parameters, defaultParameter));
		}

		/// <summary>
		/// Randoms the time span.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="parameters">The parameters.</param>
		/// <param name="defaultParameter">The default parameter.</param>
		/// <returns>TimeSpan.</returns>
		public static TimeSpan RandomTimeSpan(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
		{
			return RandomTimeSpan(TryGetValue(key, parameters, defaultParameter));
		}

		/// <summary>
		/// Randoms the time span m sec.
		/// </summary>
		/// <param name="parameters">The parameters.</param>
		/// <param name="defaultParameter">The default parameter.</param>
		/// <returns>TimeSpan.</returns>
		public static TimeSpan RandomTimeSpanMSec(IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
		{
			return RandomTimeSpanMSec(TryGetValue(parameters, defaultParameter));
		}

		/// <summary>
		/// Randoms the time span m sec.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="parameters">The parameters.</param>
		/// <param name="defaultParameter">The default parameter.</param>
		/// <returns>TimeSpan.</returns>
		public static TimeSpan RandomTimeSpanMSec(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
		{
			return RandomTimeSpanMSec(TryGetValue(key, parameters, defaultParameter));
		}

		#endregion


		/// <summary>
		/// Randoms the int.
		/// </summary>
		/// <param name="minValue">The min value.</param>
		/// <param name="maxValue">The max value.</param>
		/// <param name="isMaxInclusive">if set to <c>true</c> [is max inclusive].</param>
		/// <returns>System.Int32.</returns>
		public static int RandomInt(int minValue, int maxValue, bool isMaxInclusive = false)
      {
         // Bounds given in the wrong order are swapped rather than rejected, so RandomInt(10, 3,
         // true) draws from 3 to 10.
         if (maxValue < minValue)
         {
            int tempMax = maxValue;
            maxValue = minValue;
            minValue = tempMax;
         }

         Random random = ThreadSafeRandom.Instance;

         // Random.Next treats its upper bound as exclusive, so one is added to make the maximum
         // reachable. For example, RandomInt(1, 100, true) becomes Next(1, 101) and can return
         // 100. When the maximum is already int.MaxValue nothing can be added, so in that case the
         // maximum itself is never returned even when isMaxInclusive is true.
         return random.Next(minValue, ((isMaxInclusive && maxValue < RandomConstants.IntMaxValue) ? (maxValue + RandomConstants.OneInt) : maxValue));
      }

      /// <summary>
      /// Randoms the long.
      /// </summary>
      /// <param name="minValue">The min value.</param>
      /// <param name="maxValue">The max value.</param>
      /// <param name="isMaxInclusive">if set to <c>true</c> [is max inclusive].</param>
      /// <returns>System.Int64.</returns>
      public static long RandomLong(long minValue, long maxValue, bool isMaxInclusive = false)
      {
         if (maxValue < minValue)
         {
            long tempMax = maxValue;
            maxValue = minValue;
            minValue = tempMax;
         }

         //Exclusive flag
         if (!isMaxInclusive && (maxValue > RandomConstants.LongMinValue && maxValue > minValue))
            maxValue--;

         // The span is worked out in double so that max - min cannot overflow long. For example,
         // min 5 and max 9 give a span of 5. NextDouble is below 1, so the floored offset runs
         // from 0 to 4 and the result from 5 to 9.
         double toRange = ((double)maxValue - (double)minValue) + RandomConstants.OneDouble;

         // Near the ends of the long range a double cannot hold every integer, so very wide ranges
         // are only approximately uniform.
         long rand = minValue + (long)Math.Floor(ThreadSafeRandom.NextDouble() * toRange);

         return rand;
      }

      #endregion

      #region Randomize value generators #2

      #region UInt

      /// <summary>
      /// Randoms the unsigned int.
      /// </summary>
      /// <param name="parameter">The parameter.</param>
      /// <returns>System.UInt32.</returns>
      /// <exception cref="System.ArgumentNullException"></exception>
      /// <exception cref="System.ArgumentException">The 'RandomizeParameter' is not setup for randomizing numerics.</exception>
      public static uint RandomUInt(RandomizeParameter parameter)
      {
         if (parameter == null)
            throw new ArgumentNullException(nameof(parameter));

         if (!parameter.HasNumericRangeFixedRangeOrArray)
            throw new ArgumentException("The 'RandomizeParameter' is not setup for randomizing numerics.");

         if (parameter.HasNumericRange)
         {
            double rand = ThreadSafeRandom.NextDouble();

            // The spread plus one, times a draw below 1, is floored, so the start plus the spread
            // is the largest reachable value. For example, start 10 and spread 4 give 10 to 14.
            uint uuint = parameter.NumericRangeStartUInt + (uint)Math.Floor((parameter.NumericRangeSpreadUInt + RandomizeRangeConstants.ValueOne) * rand);

            return uuint;
         }
         else if (parameter.HasNumericRangeFixed)
         {
            return parameter.NumericRangeStartUInt;
         }

         //Numeric array
         return (uint)RandomLongByNumericRange(parameter);

      }

      /// <summary>
      /// Randoms the uint.
      /// </summary>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.UInt32.</returns>
      public static uint RandomUInt(IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomUInt(TryGetValue(parameters, defaultParameter));
      }

      /// <summary>
      /// Randoms the uint.
      /// </summary>
      /// <param name="key">The key.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.UInt32.</returns>
      public static uint RandomUInt(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomUInt(TryGetValue(key, parameters, defaultParameter));
      }

      #endregion


      #region Long

      /// <summary>
      /// Randoms the long.
      /// </summary>
      /// <param name="parameter">The parameter.</param>
      /// <returns>System.Int64.</returns>
      /// <exception cref="System.ArgumentNullException"></exception>
      /// <exception cref="System.ArgumentException">The 'RandomizeParameter' is not setup for randomizing numerics.</exception>
      public static long RandomLong(RandomizeParameter parameter)
      {
         if (parameter == null)
            throw new ArgumentNullException(nameof(parameter));

         if (!parameter.HasNumericRangeFixedRangeOrArray)
            throw new ArgumentException("The 'RandomizeParameter' is not setup for randomizing numerics.");

         if (parameter.HasNumericRange)
         {
            double rand = ThreadSafeRandom.NextDouble();

            // The same scheme for long, using the unsigned spread so that a span wider than
            // long.MaxValue is still counted.
            long longValue = parameter.NumericRangeStartLong + (long)Math.Floor((parameter.NumericRangeSpreadULong + RandomizeRangeConstants.ValueOne) * rand);

            return longValue;
         }
         else if (parameter.HasNumericRangeFixed)
         {
            return parameter.NumericRangeStartLong;
         }

         //Numeric array
         return RandomLongByNumericRange(parameter);

      }

      /// <summary>
      /// Randoms the long.
      /// </summary>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.Int64.</returns>
      public static long RandomLong(this IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomLong(TryGetValue(parameters, defaultParameter));
      }

      /// <summary>
      /// Randoms the long.
      /// </summary>
      /// <param name="key">The key.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.Int64.</returns>
      public static long RandomLong(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomLong(TryGetValue(key, parameters, defaultParameter));
      }

      #endregion


      #region ULong

      /// <summary>
      /// Randoms the unsigned long.
      /// </summary>
      /// <param name="parameter">The parameter.</param>
      /// <returns>System.UInt64.</returns>
      /// <exception cref="System.ArgumentNullException"></exception>
      /// <exception cref="System.ArgumentException">The 'RandomizeParameter' is not setup for randomizing numerics.</exception>
      public static ulong RandomULong(RandomizeParameter parameter)
      {
         if (parameter == null)
            throw new ArgumentNullException(nameof(parameter));

         if (!parameter.HasNumericRangeFixedRangeOrArray)
            throw new ArgumentException("The 'RandomizeParameter' is not setup for randomizing numerics.");

         if (parameter.HasNumericRange)
         {
            double rand = ThreadSafeRandom.NextDouble();

            // ULong uses the same spread-plus-one floor, so the end is inclusive.
            ulong ulongValue = parameter.NumericRangeStartULong + (ulong)Math.Floor((parameter.NumericRangeSpreadULong + RandomizeRangeConstants.ValueOne) * rand);

            return ulongValue;
         }
         else if (parameter.HasNumericRangeFixed)
         {
            return parameter.NumericRangeStartULong;
         }

         //Numeric array
         return (ulong)RandomLongByNumericRange(parameter);

      }

      /// <summary>
      /// Randoms the ulong.
      /// </summary>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.UInt64.</returns>
      public static ulong RandomULong(this IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomULong(TryGetValue(parameters, defaultParameter));
      }

      /// <summary>
      /// Randoms the ulong.
      /// </summary>
      /// <param name="key">The key.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.UInt64.</returns>
      public static ulong RandomULong(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomULong(TryGetValue(key, parameters, defaultParameter));
      }

      #endregion


      #region Float

      /// <summary>
      /// Randoms the float.
      /// </summary>
      /// <param name="parameter">The parameter.</param>
      /// <returns>System.Single.</returns>
      /// <exception cref="System.ArgumentNullException"></exception>
      /// <exception cref="System.ArgumentException">The 'RandomizeParameter' is not setup for randomizing numerics.</exception>
      public static float RandomFloat(RandomizeParameter parameter)
      {
         if (parameter == null)
            throw new ArgumentNullException(nameof(parameter));

         if (!parameter.HasNumericRangeFixedRangeOrArray)
            throw new ArgumentException("The 'RandomizeParameter' is not setup for randomizing numerics.");

         if (parameter.HasNumericRange)
         {
            double rand = ThreadSafeRandom.NextDouble();

            // Float and double ranges are continuous and drawn as start plus spread times a draw
            // below 1, so the end value itself is practically never returned.
            float ufloat = parameter.NumericRangeStartFloat + (float)(parameter.NumericRangeSpreadDouble * rand);

            return ufloat;
         }
         else if (parameter.HasNumericRangeFixed)
         {
            return parameter.NumericRangeStartFloat;
         }

         //Numeric array
         return (float)RandomDoubleByNumericRange(parameter);
      }

      /// <summary>
      /// Randoms the float.
      /// </summary>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.Single.</returns>
      public static float RandomFloat(this IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomFloat(TryGetValue(parameters, defaultParameter));
      }

      /// <summary>
      /// Randoms the float.
      /// </summary>
      /// <param name="key">The key.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.Single.</returns>
      public static float RandomFloat(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomFloat(TryGetValue(key, parameters, defaultParameter));
      }

      #endregion


      #region Double

      /// <summary>
      /// Randoms the double.
      /// </summary>
      /// <param name="parameter">The parameter.</param>
      /// <returns>System.Double.</returns>
      /// <exception cref="System.ArgumentNullException"></exception>
      /// <exception cref="System.ArgumentException">The 'RandomizeParameter' is not setup for randomizing numerics.</exception>
      public static double RandomDouble(RandomizeParameter parameter)
      {
         if (parameter == null)
            throw new ArgumentNullException(nameof(parameter));

         if (!parameter.HasNumericRangeFixedRangeOrArray)
            throw new ArgumentException("The 'RandomizeParameter' is not setup for randomizing numerics.");

         if (parameter.HasNumericRange)
         {
            double rand = ThreadSafeRandom.NextDouble();

            double udouble = parameter.NumericRangeStartDouble + (parameter.NumericRangeSpreadDouble * rand);

            return udouble;
         }
         else if (parameter.HasNumericRangeFixed)
         {
            return parameter.NumericRangeStartDouble;
         }

         // Double arrays keep their fractional values here, unlike the long path, which truncates
         // them.
         return RandomDoubleByNumericRange(parameter);

      }

      /// <summary>
      /// Randoms the double.
      /// </summary>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.Double.</returns>
      public static double RandomDouble(this IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomDouble(TryGetValue(parameters, defaultParameter));
      }

      /// <summary>
      /// Randoms the double.
      /// </summary>
      /// <param name="key">The key.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.Double.</returns>
      public static double RandomDouble(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomDouble(TryGetValue(key, parameters, defaultParameter));
      }

      /// <summary>
      /// Randoms the double.
      /// </summary>
      /// <param name="minValue">The min value.</param>
      /// <param name="maxValue">The max value.</param>
      /// <returns>System.Double.</returns>
      public static double RandomDouble(double minValue, double maxValue)
      {
         double range = Math.Abs(maxValue - minValue);
         // Using Min and Abs makes the order of the arguments irrelevant. For example, (5, 2) and
         // (2, 5) both draw from 2 up to just under 5.
         double rand = Math.Min(minValue, maxValue) + ThreadSafeRandom.NextDouble() * range;
         return rand;
      }

      #endregion


      #region String

      /// <summary>
      /// Randoms the string.
      /// </summary>
      /// <param name="parameter">The parameter.</param>
      /// <returns>System.String.</returns>
      /// <exception cref="System.ArgumentNullException"></exception>
      /// <exception cref="System.InvalidOperationException">The 'RandomizeParameter' is not setup for randomizing strings.</exception>
      public static string RandomString(RandomizeParameter parameter)
      {
         if (parameter == null)
            throw new ArgumentNullException(nameof(parameter));

         if (!parameter.IsStringParameter)
            throw new InvalidOperationException("The 'RandomizeParameter' is not setup for randomizing strings.");

         string randomString = null;

         // A length range takes priority over a string array. Within it, a character range is
         // preferred over a character array.
         if (parameter.HasCharStringLengthRange)
         {
            if (parameter.HasCharRange)
            {
               randomString = RandomStringByCharRange(parameter);
            }
               // Use the character array instead.
            else
            {
               randomString = RandomStringByCharArray(parameter);
            }
         }
         else if (parameter.HasStringArray)
         {
            randomString = RandomStringByStringArray(parameter);
         }

         // Returns null when the parameter has neither a length range nor a string array.
         return randomString;
      }

      /// <summary>
      /// Randoms the string.
      /// </summary>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.String.</returns>
      public static string RandomString(this IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomString(TryGetValue(parameters, defaultParameter));
      }

      /// <summary>
      /// Randoms the string.
      /// </summary>
      /// <param name="key">The key.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.String.</returns>
      public static string RandomString(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomString(TryGetValue(key, parameters, defaultParameter));
      }

      /// <summary>
      /// Randoms the URL string.
      /// </summary>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.String.</returns>
      public static string RandomUrlString(IDictionary<string, RandomizeParameter> parameters, UrlStringRandomizeParameter defaultParameter)
      {
         string key = defaultParameter.Name;
         RandomizeParameter parameter;

         // A value stored under the key is only used when it is a UrlStringRandomizeParameter. Any
         // other parameter type falls back to the default.
         if (parameters == null || !parameters.TryGetValue(key, out parameter) || !(parameter is UrlStringRandomizeParameter))
         {
            parameter = defaultParameter;
         }

         return RandomUrlString(key, parameters, (UrlStringRandomizeParameter)parameter);
      }

      /// <summary>
      /// Randoms the URL string.
      /// </summary>
      /// <param name="key">The key.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.String.</returns>
      /// <exception cref="System.ArgumentNullException"></exception>
      public static string RandomUrlString(string key, IDictionary<string, RandomizeParameter> parameters, UrlStringRandomizeParameter defaultParameter)
      {
         if (defaultParameter == null)
            throw new ArgumentNullException(nameof(defaultParameter));

         // The same type check applied again for the key given by the caller.
         UrlStringRandomizeParameter parameter = TryGetValue(key, parameters, defaultParameter) as UrlStringRandomizeParameter ??
                                                 defaultParameter;

         // When RandomizeIsSecure is set, each URL picks http or https on a 50/50 draw. Otherwise
         // IsSecure decides.
         bool isSecure = (parameter.RandomizeIsSecure) ? RandomBoolean() : parameter.IsSecure;


         // The format is filled with "s" or nothing for the scheme, then a lowercased random
         // string, then a second random string. Both strings are drawn with the same parameter.
         string randomUrl = string.Format(CultureInfo.InvariantCulture, UrlStringRandomizeParameter.UrlFormat,
                                          (isSecure) ? "s" : string.Empty,
                                          RandomString(parameters, parameter).ToLowerInvariant(),
                                          RandomString(parameters, parameter));

         return randomUrl;
      }


      #endregion


      #region Byte[]

      /// <summary>
      /// Randoms the binary.
      /// </summary>
      /// <param name="parameter">The parameter.</param>
      /// <returns>System.Byte[].</returns>
      /// <exception cref="System.ArgumentNullException"></exception>
      public static byte[] RandomBinary(RandomizeParameter parameter)
      {
         if (parameter == null)
            throw new ArgumentNullException(nameof(parameter));

         int size = RandomizeIntegralConstants.Zero;

         // The size comes from the short-typed range or from the array. A fixed-only setting is
         // not read here.
         if (parameter.HasNumericRange)
         {
            // The cast to short truncates larger sizes, and a negative size makes the array
            // allocation throw.
            size = (short)RandomInt(parameter.NumericRangeStartShort, parameter.NumericRangeEndShort, true);
         }
         else
         {
            // Without a range, the size is taken from the numeric array.
            size = (short)RandomLongByNumericRange(parameter);
         }

         byte[] data = new byte[size];

         for (int idx = RandomizeIntegralConstants.Zero; idx < size; idx++)
         {
            //we random just for the fun of it
            //we could just fill in the array with a value, but that defeats the whole point
            data[idx] = RandomByte(RandomizeByte1);
         }

         return data;

      }

      /// <summary>
      /// Randoms the binary.
      /// </summary>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.Byte[].</returns>
      public static byte[] RandomBinary(IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomBinary(TryGetValue(parameters, defaultParameter));
      }

      /// <summary>
      /// Randoms the binary.
      /// </summary>
      /// <param name="key">The key.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>System.Byte[].</returns>
      public static byte[] RandomBinary(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         return RandomBinary(TryGetValue(key, parameters, defaultParameter));
      }

      #endregion


      #region Enum

      /// <summary>
      /// Randoms the numeric.
      /// </summary>
      /// <typeparam name="T">The type of the t.</typeparam>
      /// <param name="parameter">The parameter.</param>
      /// <returns>T.</returns>
      public static T RandomNumeric<T>(RandomizeParameter parameter)
          where T : struct, IConvertible
      {
         // The type code picks the generator. Any code not listed, such as Int32, falls through to
         // RandomInt. An enum's type code is that of its underlying type.
         switch (Type.GetTypeCode(typeof(T)))
         {
            case TypeCode.UInt32:
               return (T)(object)RandomUInt(parameter);
            case TypeCode.Int64:
               return (T)(object)RandomLong(parameter);
            case TypeCode.UInt64:
               return (T)(object)RandomULong(parameter);
            case TypeCode.Int16:
               return (T)(object)RandomShort(parameter);
            case TypeCode.UInt16:
               return (T)(object)RandomUShort(parameter);
            case TypeCode.Byte:
               return (T)(object)RandomByte(parameter);
            case TypeCode.SByte:
               return (T)(object)RandomSByte(parameter);
            case TypeCode.Double:
               return (T)(object)RandomDouble(parameter);
            case TypeCode.Single:
               return (T)(object)RandomFloat(parameter);
            case TypeCode.Boolean:
               return (T)(object)RandomBoolean(parameter);
            default:
               // Unboxing with (T)(object) only succeeds when T is exactly int. Other unlisted
               // types throw InvalidCastException.
               return (T)(object)RandomInt(parameter);
         }
      }

      #endregion

      #endregion


      #region Collections

      #region ICollection

      /// <summary>
      /// Randomizes the collection.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="collection">The collection.</param>
      /// <param name="parameter">The parameter.</param>
      /// <exception cref="System.ArgumentNullException">
      /// collection
      /// or
      /// parameter
      /// </exception>
      public static void RandomizeCollection<T>(ICollection<T> collection, RandomizeParameter parameter)
         where T : class, IRandomize, new()
      {
         if (parameter == null)
            throw new ArgumentNullException(nameof(parameter));

         // The count comes from the byte-typed range or from the array, so a range count is
         // limited to byte values.
         int size = (parameter.HasNumericRange) ?
            RandomInt(parameter.NumericRangeStartByte, parameter.NumericRangeEndByte, true) :
             (int)RandomLongByNumericRange(parameter);


         // The same size is used as both bounds, so the count is exact before duplicate keys are
         // dropped.
         RandomizeCollection<T>(collection, null, size);

      }

      /// <summary>
      /// Randomizes the collection.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="collection">The collection.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="parameter">The parameter.</param>
      /// <exception cref="System.ArgumentNullException">
      /// collection
      /// or
      /// parameter
      /// </exception>
      public static void RandomizeCollection<T>(ICollection<T> collection, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter parameter)
         where T : class, IRandomize, new()
      {
         if (parameter == null)
            throw new ArgumentNullException(nameof(parameter));

         int size = RandomInt(parameters, parameter);
         // The size is drawn once and then passed as both minimum and maximum, so it becomes a
         // fixed count.
         RandomizeCollection<T>(collection, parameters, size, size);
      }

      /// <summary>
      /// Randomizes the collection.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="collection">The collection.</param>
      /// <param name="fixedSize">Size of the fixed.</param>
      public static void RandomizeCollection<T>(ICollection<T> collection, int fixedSize)
         where T : class, IRandomize, new()
      {
         RandomizeCollection<T>(collection, null, fixedSize, fixedSize);
      }

      /// <summary>
      /// Randomizes the collection.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="collection">The collection.</param>
      /// <param name="sizeMin">The size min.</param>
      /// <param name="sizeMax">The size max.</param>
      /// <exception cref="System.ArgumentNullException">collection cannot be null.</exception>
      public static void RandomizeCollection<T>(ICollection<T> collection, int sizeMin, int sizeMax)
         where T : class, IRandomize, new()
      {
         RandomizeCollection<T>(collection, null, sizeMin, sizeMax);
      }

      /// <summary>
      /// Randomizes the collection.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="collection">The collection.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="fixedSize">Size of the fixed.</param>
      public static void RandomizeCollection<T>(ICollection<T> collection, IDictionary<string, RandomizeParameter> parameters, int fixedSize)
         where T : class, IRandomize, new()
      {
         RandomizeCollection<T>(collection, parameters, fixedSize, fixedSize);
      }

      /// <summary>
      /// Randomizes the collection.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="collection">The collection.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="sizeMin">The size min.</param>
      /// <param name="sizeMax">The size max.</param>
      /// <exception cref="System.ArgumentNullException">collection cannot be null.</exception>
      public static void RandomizeCollection<T>(ICollection<T> collection, IDictionary<string, RandomizeParameter> parameters, int sizeMin, int sizeMax)
         where T : class, IRandomize, new()
      {
         CheckCollection(collection);

         // The bounds are put in order first, because the comparison below expects min <= max.
         MathUtility.VerifyRange(ref sizeMin, ref sizeMax);

         // When the bounds are equal, no draw is made. For example, (5, 5) always gives 5 items,
         // subject to duplicate keys being dropped.
         int count = sizeMin < sizeMax ? RandomInt(sizeMin, sizeMax, true) : sizeMax;

         int idx = 0;
         object key;
         T val = default(T);

         // The collection is emptied first, so a count of zero or less leaves it empty rather than
         // unchanged.
         collection.Clear();

         if (0 < count)
         {
            // Only IKey types are checked for duplicates. A duplicate key here is dropped without
            // a retry, so the collection can hold fewer than count items.
            IDictionary<object, bool> objKeys = typeof(IKey).IsAssignableFrom(typeof(T)) ? 
               new Dictionary<object, bool>(RandomizeIntegralConstants.One + count) : 
               null;

            if (objKeys == null)
            {
               while (idx++ < count)
               {
                  val = new T();
                  val.Randomize(parameters);
                  collection.Add(val);
               }
            }
            else
            {
               while (idx++ < count)
               {
                  val = new T();
                  val.Randomize(parameters);

                  // Keys are compared as objects, so value-type keys are matched by Equals on
                  // their boxed values.
                  key = ((IKey)val).Key;

                  bool testKeys;
                  if (!objKeys.TryGetValue(key, out testKeys))
                  {
                     objKeys.Add(key, RandomizeBooleanConstants.ValueTrue);
                     collection.Add(val);
                  }
               }
            }
         }

      }


      #region Random Number Collections

      /// <summary>
      /// Randomizes the numeric collection.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="collection">The collection.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="valueParameter">The value parameter.</param>
      /// <param name="countParameter">The count parameter.</param>
      /// <param name="makeValuesUnique">if set to <c>true</c> [make values unique].</param>
      public static void RandomizeNumericCollection<T>(ICollection<T> collection, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter valueParameter, RandomizeParameter countParameter, bool makeValuesUnique = true)
         where T : struct, IConvertible
      {
         RandomizeNumericCollection<T>(collection,
                                       TryGetValue(parameters, valueParameter),
                                       TryGetValue(parameters, countParameter),
                                       makeValuesUnique);
      }

      /// <summary>
      /// Randomizes the numeric collection.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="collection">The collection.</param>
      /// <param name="valueParameter">The value parameter.</param>
      /// <param name="countParameter">The count parameter.</param>
      public static void RandomizeNumericCollection<T>(ICollection<T> collection, RandomizeParameter valueParameter, RandomizeParameter countParameter)
         where T : struct, IConvertible
      {
         RandomizeNumericCollection<T>(collection, valueParameter, countParameter, true);
      }

      /// <summary>
      /// Randomizes the numeric collection.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="collection">The collection.</param>
      /// <param name="valueParameter">The value parameter.</param>
      /// <param name="countParameter">The count parameter.</param>
      /// <param name="makeValuesUnique">if set to <c>true</c> [make values unique].</param>
      public static void RandomizeNumericCollection<T>(ICollection<T> collection, RandomizeParameter valueParameter, RandomizeParameter countParameter, bool makeValuesUnique)
         where T : struct, IConvertible
      {
         // The count parameter goes through RandomInt(RandomizeParameter), so a null or
         // non-numeric count parameter throws before the collection is touched.
         int count = RandomInt(countParameter);

         int idx = RandomizeRangeConstants.ValueZero;
         T val;
         IDictionary<T, bool> lookup = null;

         collection.Clear();

         if (0 < count)
         {
            if (makeValuesUnique)
            {
               // Capacity is count + 1, enough for every value without rehashing.
               lookup = new Dictionary<T, bool>(RandomizeIntegralConstants.One + count);
            }

            while (idx++ < count)
            {
               val = RandomNumeric<T>(valueParameter);

               bool testVal;
               // The || short-circuits, so lookup is only read when uniqueness is on. That is also
               // the only case in which lookup was created.
               if (!makeValuesUnique || !lookup.TryGetValue(val, out testVal))
               {
                  // When values are not unique, lookup is null and the ?. skips the bookkeeping.
                  lookup?.Add(val, RandomizeBooleanConstants.ValueTrue);
                  collection.Add(val);
               }
            }
         }

      }

      /// <summary>
      /// Randomizes the string collection.
      /// </summary>
      /// <param name="collection">The collection.</param>
      /// <param name="valueParameter">The value parameter.</param>
      /// <param name="countParameter">The count parameter.</param>
      public static void RandomizeStringCollection(ICollection<string> collection, RandomizeParameter valueParameter, RandomizeParameter countParameter)
      {
         int count = RandomInt(countParameter);

         int idx = RandomizeRangeConstants.ValueZero;
         string val;
         IDictionary<string, bool> lookup = null;

         collection.Clear();

         if (0 < count)
         {
            lookup = new Dictionary<string, bool>(RandomizeIntegralConstants.One + count);

            while (idx++ < count)
            {
               val = RandomString(valueParameter);

               bool testVal;
               // Strings are always made unique here. Repeated draws are dropped, so the
               // collection can be shorter than count.
               if (!lookup.TryGetValue(val, out testVal))
               {
                  lookup.Add(val, RandomizeBooleanConstants.ValueTrue);
                  collection.Add(val);
               }
            }
         }

      }

      #endregion Random Number Collections

      #endregion ICollection


      #region List

      /// <summary>
      /// Randomizes the list.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="list">The list.</param>
      /// <param name="parameter">The parameter.</param>
      /// <exception cref="System.ArgumentNullException">parameter</exception>
      public static void RandomizeList<T>(ref List<T> list, RandomizeParameter parameter)
         where T : class, IRandomize, new()
      {
         if (parameter == null)
            throw new ArgumentNullException(nameof(parameter));

         // The parameter's range is passed as the size bounds, and its sub-parameters are passed
         // on to each item's Randomize.
         RandomizeList<T>(ref list, parameter.DictionarySubParameters, parameter.NumericRangeStartInt, parameter.NumericRangeEndInt, true);

      }

      /// <summary>
      /// Randomizes the list.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="list">The list.</param>
      /// <param name="fixedSize">Size of the fixed.</param>
      /// <param name="randomizeUniqueKeys">if set to <c>true</c> [randomize unique keys].</param>
      public static void RandomizeList<T>(ref List<T> list, int fixedSize, bool randomizeUniqueKeys = true)
         where T : class, IRandomize, new()
      {
         RandomizeList<T>(ref list, null, fixedSize, fixedSize, randomizeUniqueKeys);
      }

      /// <summary>
      /// Randomizes the list.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="list">The list.</param>
      /// <param name="sizeMin">The size min.</param>
      /// <param name="sizeMax">The size max.</param>
      /// <param name="randomizeUniqueKeys">if set to <c>true</c> [randomize unique keys].</param>
      public static void RandomizeList<T>(ref List<T> list, int sizeMin, int sizeMax, bool randomizeUniqueKeys = true)
         where T : class, IRandomize, new()
      {
         RandomizeList<T>(ref list, null, sizeMin, sizeMax, randomizeUniqueKeys);
      }

      /// <summary>
      /// Randomizes the list.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="list">The list.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="fixedSize">Size of the fixed.</param>
      /// <param name="randomizeUniqueKeys">if set to <c>true</c> [randomize unique keys].</param>
      public static void RandomizeList<T>(ref List<T> list, IDictionary<string, RandomizeParameter> parameters, int fixedSize, bool randomizeUniqueKeys = true)
         where T : class, IRandomize, new()
      {
         RandomizeList<T>(ref list, parameters, fixedSize, fixedSize, randomizeUniqueKeys);
      }

      /// <summary>
      /// Randomizes the list.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="list">The list.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="sizeMin">The size min.</param>
      /// <param name="sizeMax">The size max.</param>
      /// <param name="randomizeUniqueKeys">if set to <c>true</c> [randomize unique keys].</param>
      public static void RandomizeList<T>(ref List<T> list, IDictionary<string, RandomizeParameter> parameters, int sizeMin, int sizeMax, bool randomizeUniqueKeys = true)
         where T : class, IRandomize, new()
      {
         MathUtility.VerifyRange(ref sizeMin, ref sizeMax);

         int count = sizeMin < sizeMax ? RandomInt(sizeMin, sizeMax, true) : sizeMax;

         int idx = 0;
         object key;
         T val = default(T);

         // A null list stays null when count is zero or less. A new list is only allocated when
         // there is something to add.
         list?.Clear();

         if (0 < count)
         {
            // Key checking only happens when it is asked for and T implements IKey. Otherwise
            // duplicates are added as they come.
            IDictionary<object, bool> objKeys = (randomizeUniqueKeys && typeof(IKey).IsAssignableFrom(typeof(T))) ?
               new Dictionary<object, bool>(RandomizeIntegralConstants.One + count) : 
               null;

            // Capacity is set to the target count, since at most count items are added.
            if (list == null)
               list = new List<T>(count);

            if (objKeys == null)
            {
               while (idx++ < count)
               {
                  val = new T();
                  val.Randomize(parameters);
                  list.Add(val);
               }
            }
            else
            {
               bool foundValue;
               int maxIdx = 0;

               while (idx++ < count)
               {
                  foundValue = false;

                  // Unlike RandomizeCollection, this retries a slot when it draws a duplicate key,
                  // so a list with unique keys more often reaches the requested count.
                  do
                  {
                     val = new T();
                     val.Randomize(parameters);

                     key = ((IKey)val).Key;

                     bool testKeys;
                     if (!objKeys.TryGetValue(key, out testKeys))
                     {
                        objKeys.Add(key, RandomizeBooleanConstants.ValueTrue);
                        list.Add(val);

                        foundValue = true;
                     }
                     else if (maxIdx++ > count)
                     {
                        break;
                     }
                  }
                  while (!foundValue);
               }
            }
         }

      }

      #region Random Number Lists

      /// <summary>
      /// Randomizes the numeric list.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="list">The list.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="valueParameter">The value parameter.</param>
      /// <param name="countParameter">The count parameter.</param>
      /// <param name="makeValuesUnique">if set to <c>true</c> [make values unique].</param>
      public static void RandomizeNumericList<T>(ref List<T> list, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter valueParameter, RandomizeParameter countParameter, bool makeValuesUnique = true)
         where T : struct, IConvertible
      {
         RandomizeNumericList<T>(ref list,
                                 TryGetValue(parameters, valueParameter),
                                 TryGetValue(parameters, countParameter),
                                 makeValuesUnique);
      }

      /// <summary>
      /// Randomizes the numeric list.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="list">The list.</param>
      /// <param name="valueParameter">The value parameter.</param>
      /// <param name="countParameter">The count parameter.</param>
      public static void RandomizeNumericList<T>(ref List<T> list, RandomizeParameter valueParameter, RandomizeParameter countParameter)
         where T : struct, IConvertible
      {
         RandomizeNumericList<T>(ref list, valueParameter, countParameter, true);
      }

      /// <summary>
      /// Randomizes the numeric list.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="list">The list.</param>
      /// <param name="valueParameter">The value parameter.</param>
      /// <param name="countParameter">The count parameter.</param>
      /// <param name="makeValuesUnique">if set to <c>true</c> [make values unique].</param>
      public static void RandomizeNumericList<T>(ref List<T> list, RandomizeParameter valueParameter, RandomizeParameter countParameter, bool makeValuesUnique)
         where T : struct, IConvertible
      {
         bool testVal;
         int count = RandomInt(countParameter);

         int idx = RandomizeRangeConstants.ValueZero;
         T val;
         IDictionary<T, bool> lookup = null;

         list?.Clear();

         if (0 < count)
         {
            if (makeValuesUnique)
            {
               lookup = new Dictionary<T, bool>(RandomizeIntegralConstants.One + count);
            }

            if (list == null)
               list = new List<T>(count);

            while (idx++ < count)
            {
               val = RandomNumeric<T>(valueParameter);

               // The same short-circuit as in the collection version: lookup exists only when
               // makeValuesUnique is true.
               if (!makeValuesUnique || !lookup.TryGetValue(val, out testVal))
               {
                  lookup?.Add(val, RandomizeBooleanConstants.ValueTrue);
                  list.Add(val);
               }
            }
         }

      }

      /// <summary>
      /// Randomizes the string list.
      /// </summary>
      /// <param name="list">The list.</param>
      /// <param name="valueParameter">The value parameter.</param>
      /// <param name="countParameter">The count parameter.</param>
      public static void RandomizeStringList(ref List<string> list, RandomizeParameter valueParameter, RandomizeParameter countParameter)
      {
         int count = RandomInt(countParameter);

         int idx = RandomizeRangeConstants.ValueZero;
         string val;
         IDictionary<string, bool> lookup = null;

         list?.Clear();

         if (0 < count)
         {
            lookup = new Dictionary<string, bool>(RandomizeIntegralConstants.One + count);
            if (list == null)
               list = new List<string>(count);

            while (idx++ < count)
            {
               val = RandomString(valueParameter);

               bool testVal;
               // Always unique as well. A null from RandomString would make Dictionary lookups
               // throw ArgumentNullException.
               if (!lookup.TryGetValue(val, out testVal))
               {
                  lookup.Add(val, RandomizeBooleanConstants.ValueTrue);
                  list.Add(val);
               }
            }
         }

      }

      #endregion Random Number Lists

      #endregion List


      #region Dictionary


      #region IDictionary

      /// <summary>
      /// Randomizes the dictionary.
      /// </summary>
      /// <typeparam name="TKey"></typeparam>
      /// <typeparam name="TValue"></typeparam>
      /// <param name="dictionary">The dictionary.</param>
      /// <param name="parameter">The parameter.</param>
      /// <exception cref="System.ArgumentNullException">
      /// dictionary
      /// or
      /// parameter
      /// </exception>
      public static void RandomizeDictionary<TKey, TValue>(IDictionary<TKey, TValue> dictionary, RandomizeParameter parameter)
         where TValue : class, IRandomize, IKey, new()
      {
         if (parameter == null)
            throw new ArgumentNullException(nameof(parameter));

         RandomizeDictionary<TKey, TValue>(dictionary, parameter.DictionarySubParameters, parameter.NumericRangeStartInt, parameter.NumericRangeEndInt);

      }

      /// <summary>
      /// Randomizes the dictionary.
      /// </summary>
      /// <typeparam name="TKey"></typeparam>
      /// <typeparam name="TValue"></typeparam>
      /// <param name="dictionary">The dictionary.</param>
      /// <param name="fixedSize">Size of the fixed.</param>
      public static void RandomizeDictionary<TKey, TValue>(IDictionary<TKey, TValue> dictionary, int fixedSize)
         where TValue : class, IRandomize, IKey, new()
      {
         RandomizeDictionary<TKey, TValue>(dictionary, null, fixedSize, fixedSize);
      }

      /// <summary>
      /// Randomizes the dictionary.
      /// </summary>
      /// <typeparam name="TKey"></typeparam>
      /// <typeparam name="TValue"></typeparam>
      /// <param name="dictionary">The dictionary.</param>
      /// <param name="sizeMin">The size min.</param>
      /// <param name="sizeMax">The size max.</param>
      public static void RandomizeDictionary<TKey, TValue>(IDictionary<TKey, TValue> dictionary, int sizeMin, int sizeMax)
         where TValue : class, IRandomize, IKey, new()
      {
         RandomizeDictionary<TKey, TValue>(dictionary, null, sizeMin, sizeMax);
      }

      /// <summary>
      /// Randomizes the dictionary.
      /// </summary>
      /// <typeparam name="TKey"></typeparam>
      /// <typeparam name="TValue"></typeparam>
      /// <param name="dictionary">The dictionary.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="fixedSize">Size of the fixed.</param>
      public static void RandomizeDictionary<TKey, TValue>(IDictionary<TKey, TValue> dictionary, IDictionary<string, RandomizeParameter> parameters, int fixedSize)
         where TValue : class, IRandomize, IKey, new()
      {
         RandomizeDictionary<TKey, TValue>(dictionary, parameters, fixedSize, fixedSize);
      }

      /// <summary>
      /// Randomizes the dictionary.
      /// </summary>
      /// <typeparam name="TKey"></typeparam>
      /// <typeparam name="TValue"></typeparam>
      /// <param name="dictionary">The dictionary.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="sizeMin">The size min.</param>
      /// <param name="sizeMax">The size max.</param>
      /// <exception cref="System.ArgumentNullException">dictionary</exception>
      public static void RandomizeDictionary<TKey, TValue>(IDictionary<TKey, TValue> dictionary, IDictionary<string, RandomizeParameter> parameters, int sizeMin, int sizeMax)
         where TValue : class, IRandomize, IKey, new()
      {
         if (dictionary == null)
            throw new ArgumentNullException(nameof(dictionary));

         MathUtility.VerifyRange(ref sizeMin, ref sizeMax);

         int count = sizeMin < sizeMax ? RandomInt(sizeMin, sizeMax, true) : sizeMax;

         int idx = 0;
         TValue val = default(TValue);

         dictionary.Clear();

         if (0 < count)
         {
            while (idx++ < count)
            {
               val = new TValue();
               val.Randomize(parameters);

               // Key is an object, so the cast to TKey throws InvalidCastException if the item's
               // key has a different type.
               TKey key = (TKey)val.Key;
               // Items with duplicate keys are skipped without a retry, so the dictionary may hold
               // fewer than count entries.
               if (!dictionary.ContainsKey(key))
               {
                  dictionary.Add(key, val);
               }
            }
         }

      }

      #region Random Number Dictionaries

      /// <summary>
      /// Randomizes the numeric dictionary.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="dictionary">The dictionary.</param>
      /// <param name="valueParameter">The value parameter.</param>
      /// <param name="countParameter">The count parameter.</param>
      /// <exception cref="System.ArgumentNullException">dictionary</exception>
      public static void RandomizeNumericDictionary<T>(IDictionary<T, bool> dictionary, RandomizeParameter valueParameter, RandomizeParameter countParameter) where T : struct, IConvertible
      {
         if (dictionary == null)
            throw new ArgumentNullException(nameof(dictionary));

         int count = RandomInt(countParameter);

         int idx = 0;
         T val;

         dictionary.Clear();

         if (0 < count)
         {
            while (idx++ < count)
            {
               val = RandomNumeric<T>(valueParameter);

               // Values drawn twice are kept only once, so the key count can fall below count when
               // the value range is narrow.
               if (!dictionary.ContainsKey(val))
               {
                  dictionary.Add(val, RandomizeBooleanConstants.ValueTrue);
               }
            }
         }

      }


      /// <summary>
      /// Randomizes the string dictionary.
      /// </summary>
      /// <param name="dictionary">The dictionary.</param>
      /// <param name="valueParameter">The value parameter.</param>
      /// <param name="countParameter">The count parameter.</param>
      /// <exception cref="System.ArgumentNullException">dictionary</exception>
      public static void RandomizeStringDictionary(IDictionary<string, bool> dictionary, RandomizeParameter valueParameter, RandomizeParameter countParameter)
      {
         if (dictionary == null)
            throw new ArgumentNullException(nameof(dictionary));

         int count = RandomInt(countParameter);

         int idx = 0;
         string val;

         dictionary.Clear();

         if (0 < count)
         {
            while (idx++ < count)
            {
               val = RandomString(valueParameter);

               // RandomString can return null, and a null key makes ContainsKey throw
               // ArgumentNullException.
               if (!dictionary.ContainsKey(val))
               {
                  dictionary.Add(val, RandomizeBooleanConstants.ValueTrue);
               }
            }
         }

      }

      #endregion Random Number Dictionaries

      #endregion IDictionary


      #region Dictionary

      /// <summary>
      /// Randomizes the dictionary.
      /// </summary>
      /// <typeparam name="TKey"></typeparam>
      /// <typeparam name="TValue"></typeparam>
      /// <param name="dictionary">The dictionary.</param>
      /// <param name="parameter">The parameter.</param>
      /// <exception cref="System.ArgumentNullException">parameter</exception>
      public static void RandomizeDictionary<TKey, TValue>(ref Dictionary<TKey, TValue> dictionary, RandomizeParameter parameter)
         where TValue : class, IRandomize, IKey, new()
      {
         if (parameter == null)
            throw new ArgumentNullException(nameof(parameter));

         RandomizeDictionary<TKey, TValue>(ref dictionary, parameter.DictionarySubParameters, parameter.NumericRangeStartInt, parameter.NumericRangeEndInt);
      }


      /// <summary>
      /// Randomizes the dictionary.
      /// </summary>
      /// <typeparam name="TKey"></typeparam>
      /// <typeparam name="TValue"></typeparam>
      /// <param name="dictionary">The dictionary.</param>
      /// <param name="fixedSize">Size of the fixed.</param>
      public static void RandomizeDictionary<TKey, TValue>(ref Dictionary<TKey, TValue> dictionary, int fixedSize)
         where TValue : class, IRandomize, IKey, new()
      {
         RandomizeDictionary<TKey, TValue>(ref dictionary, null, fixedSize, fixedSize);
      }


      /// <summary>
      /// Randomizes the dictionary.
      /// </summary>
      /// <typeparam name="TKey"></typeparam>
      /// <typeparam name="TValue"></typeparam>
      /// <param name="dictionary">The dictionary.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="fixedSize">Size of the fixed.</param>
      public static void RandomizeDictionary<TKey, TValue>(ref Dictionary<TKey, TValue> dictionary, IDictionary<string, RandomizeParameter> parameters, int fixedSize)
         where TValue : class, IRandomize, IKey, new()
      {
         RandomizeDictionary<TKey, TValue>(ref dictionary, parameters, fixedSize, fixedSize);
      }

      /// <summary>
      /// Randomizes the dictionary.
      /// </summary>
      /// <typeparam name="TKey"></typeparam>
      /// <typeparam name="TValue"></typeparam>
      /// <param name="dictionary">The dictionary.</param>
      /// <param name="sizeMin">The size min.</param>
      /// <param name="sizeMax">The size max.</param>
      public static void RandomizeDictionary<TKey, TValue>(ref Dictionary<TKey, TValue> dictionary, int sizeMin, int sizeMax)
         where TValue : class, IRandomize, IKey, new()
      {
         RandomizeDictionary<TKey, TValue>(ref dictionary, null, sizeMin, sizeMax);
      }

      /// <summary>
      /// Randomizes the dictionary.
      /// </summary>
      /// <typeparam name="TKey"></typeparam>
      /// <typeparam name="TValue"></typeparam>
      /// <param name="dictionary">The dictionary.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="sizeMin">The size min.</param>
      /// <param name="sizeMax">The size max.</param>
      public static void RandomizeDictionary<TKey, TValue>(ref Dictionary<TKey, TValue> dictionary, IDictionary<string, RandomizeParameter> parameters, int sizeMin, int sizeMax)
         where TValue : class, IRandomize, IKey, new()
      {
         MathUtility.VerifyRange(ref sizeMin, ref sizeMax);

         int count = sizeMin < sizeMax ? RandomInt(sizeMin, sizeMax, true) : sizeMax;

         int idx = 0;
         TValue val = default(TValue);

         // A null dictionary is only created when count is positive. Otherwise the reference stays
         // null.
         dictionary?.Clear();

         if (0 < count)
         {
            if (dictionary == null)
            {
               dictionary = new Dictionary<TKey, TValue>(1 + count);
            }

            while (idx++ < count)
            {
               val = new TValue();
               val.Randomize(parameters);

               TKey key = (TKey) val.Key;
               if (!dictionary.ContainsKey(key))
               {
                  dictionary.Add(key, val);
               }
            }
         }

      }

      #region Random Number Dictionaries

      /// <summary>
      /// Randomizes the numeric dictionary.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="dictionary">The dictionary.</param>
      /// <param name="valueParameter">The value parameter.</param>
      /// <param name="countParameter">The count parameter.</param>
      public static void RandomizeNumericDictionary<T>(ref Dictionary<T, bool> dictionary, RandomizeParameter valueParameter, RandomizeParameter countParameter) where T : struct, IConvertible
      {
         int count = RandomInt(countParameter);

         int idx = 0;
         T val;

         dictionary?.Clear();

         if (0 < count)
         {
            if (dictionary == null)
               dictionary = new Dictionary<T, bool>(1 + count);

            while (idx++ < count)
            {
               val = RandomNumeric<T>(valueParameter);

               if (!dictionary.ContainsKey(val))
               {
                  dictionary.Add(val, RandomizeBooleanConstants.ValueTrue);
               }
            }
         }

      }

      /// <summary>
      /// Randomizes the numeric dictionary.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="dictionary">The dictionary.</param>
      /// <param name="valueParameter">The value parameter.</param>
      /// <param name="countParameter">The count parameter.</param>
      public static void RandomizeNumericDictionary<T>(ref SortedDictionary<T, bool> dictionary, RandomizeParameter valueParameter, RandomizeParameter countParameter) where T : struct, IConvertible
      {
         int count = RandomInt(countParameter);

         int idx = 0;
         T val;

         dictionary?.Clear();

         if (0 < count)
         {
            // SortedDictionary takes no capacity, so it is created empty. The keys stay ordered by
            // T's default comparer.
            if (dictionary == null)
               dictionary = new SortedDictionary<T, bool>();

            while (idx++ < count)
            {
               val = RandomNumeric<T>(valueParameter);

               if (!dictionary.ContainsKey(val))
               {
                  dictionary.Add(val, RandomizeBooleanConstants.ValueTrue);
               }
            }
         }

      }

      /// <summary>
      /// Randomizes the string dictionary.
      /// </summary>
      /// <param name="dictionary">The dictionary.</param>
      /// <param name="valueParameter">The value parameter.</param>
      /// <param name="countParameter">The count parameter.</param>
      public static void RandomizeStringDictionary(ref Dictionary<string, bool> dictionary, RandomizeParameter valueParameter, RandomizeParameter countParameter)
      {
         int count = RandomInt(countParameter);

         int idx = 0;
         string val;

         dictionary?.Clear();

         if (0 < count)
         {
            if (dictionary == null)
               dictionary = new Dictionary<string, bool>(1 + count);

            while (idx++ < count)
            {
               val = RandomString(valueParameter);

               if (!dictionary.ContainsKey(val))
               {
                  dictionary.Add(val, RandomizeBooleanConstants.ValueTrue);
               }
            }
         }

      }

      #endregion Random Number Dictionaries

      #endregion Dictionary

      #endregion

      #endregion

      #region Objects


      /// <summary>
      /// Randomizes the object.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <returns>T.</returns>
      public static T RandomizeObject<T>()
         where T : class, IRandomize, new()
      {
         // Passing null means each member uses its own defaults.
         return RandomizeObject<T>(null);

      }

      /// <summary>
      /// Randomizes the object.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="parameters">The parameters.</param>
      /// <returns>T.</returns>
      public static T RandomizeObject<T>(IDictionary<string, RandomizeParameter> parameters)
         where T : class, IRandomize, new()
      {

         T instance = new T();

         instance.Randomize(parameters);

         return instance;

      }

      #endregion Objects


      #region TryGetValue

      /// <summary>
      /// Tries the get value.
      /// </summary>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>RandomizeParameter.</returns>
      public static RandomizeParameter TryGetValue(IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         // The default parameter's Name is used as the lookup key, so defaultParameter must not be
         // null.
         return TryGetValue(defaultParameter.Name, parameters, defaultParameter);
      }

      /// <summary>
      /// Tries the get value.
      /// </summary>
      /// <param name="key">The key.</param>
      /// <param name="parameters">The parameters.</param>
      /// <param name="defaultParameter">The default parameter.</param>
      /// <returns>RandomizeParameter.</returns>
      /// <exception cref="System.ArgumentNullException"></exception>
      public static RandomizeParameter TryGetValue(string key, IDictionary<string, RandomizeParameter> parameters, RandomizeParameter defaultParameter)
      {
         if (key == null)
            throw new ArgumentNullException(nameof(key));

         RandomizeParameter parameter = null;

         // The default is used when the dictionary is null or the key is missing. If the key is
         // present with a null value, that null is returned, and the typed generators then throw
         // ArgumentNullException.
         if (parameters == null || !parameters.TryGetValue(key, out parameter))
         {
            parameter = defaultParameter;
         }

         return parameter;
      }

      #endregion TryGetValue

      #region LongByNumericRange

      /// <summary>
      /// Randoms the int by numeric range.
      /// </summary>
      /// <param name="parameter">The parameter.</param>
      /// <returns>System.Int64.</returns>
      private static long RandomLongByNumericRange(RandomizeParameter parameter)
      {
         long[] numericArray = parameter.NumericArray;

         // The long array wins when both arrays are set. The double array is only read when
         // NumericArray is null.
         double[] doubleArray = (numericArray == null) ? parameter.DoubleArray : null;

         int length = (numericArray != null) ? numericArray.Length : doubleArray.Length;
         // The index upper bound is exclusive, so 0 to length - 1 are possible. An empty array
         // makes the indexing throw.
         int index = RandomInt(RandomizeRangeConstants.ValueZero, length, RandomizeRangeConstants.ValueNo);

         // Double entries are truncated toward zero when read as long. For example, 2.9 gives 2
         // and -2.9 gives -2.
         long value = (numericArray != null) ? numericArray[index] : (long)doubleArray[index];

         return value;
      }

      #endregion

      #region DoubleByNumericRange

      /// <summary>
      /// Randoms the double by numeric range.
      /// </summary>
      /// <param name="parameter">The parameter.</param>
      /// <returns>System.Double.</returns>
      private static double RandomDoubleByNumericRange(RandomizeParameter parameter)
      {
         long[] numericArray = parameter.NumericArray;

         double[] doubleArray = (numericArray == null) ? parameter.DoubleArray : null;

         int length = (numericArray != null) ? numericArray.Length : doubleArray.Length;
         int index = RandomInt(RandomizeRangeConstants.ValueZero, length, RandomizeRangeConstants.ValueNo);

         // Long entries widen to double, which keeps them exact up to 2^53.
         double value = (numericArray != null) ? numericArray[index] : doubleArray[index];

         return value;
      }

      #endregion

      #region StringByCharRange

      /// <summary>
      /// Randoms the string by character range.
      /// </summary>
      /// <param name="parameter">The parameter.</param>
      /// <returns>System.String.</returns>
      private static string RandomStringByCharRange(RandomizeParameter parameter)
      {
         // A fixed setting gives an exact length. Otherwise the length is drawn from the same
         // parameter's numeric settings.
         int charCount = (parameter.HasNumericRangeFixed) ? parameter.NumericRangeStartInt : RandomInt(parameter);
         // A length of zero gives null, not an empty string.
         if (charCount == RandomizeIntegralConstants.Zero)
            return null;

         StringBuilder sbStr = new StringBuilder();

         char c = RandomizeRangeConstants.CharInvalid;

         char rangeStart = parameter.CharRangeStart;
         // The character range is inclusive at both ends. For example, 'a' to 'z' gives charRange
         // 25, and the draw from 0 to 25 includes 'z'.
         int charRange = parameter.CharRangeEnd - rangeStart;

         int charIndex = RandomizeRangeConstants.ValueZero;
         while (charIndex++ < charCount)
         {
            c = (char)(rangeStart + RandomInt(RandomizeRangeConstants.ValueZero, charRange, RandomizeRangeConstants.ValueYes));

            sbStr.Append(c);
         }

         return sbStr.ToString();
      }

      #endregion

      #region StringByCharArray

      /// <summary>
      /// Randoms the string by character array.
      /// </summary>
      /// <param name="parameter">The parameter.</param>
      /// <returns>System.String.</returns>
      private static string RandomStringByCharArray(RandomizeParameter parameter)
      {
         int charCount = (parameter.HasNumericRangeFixed) ? parameter.NumericRangeStartInt : RandomInt(parameter);
         if (charCount == RandomizeIntegralConstants.Zero)
            return null;

         StringBuilder sbStr = new StringBuilder();

         char c = RandomizeRangeConstants.CharInvalid;

         char[] charArray = parameter.CharArray;
         int charLength = charArray.Length;

         int charIndex = RandomizeRangeConstants.ValueZero;
         while (charIndex++ < charCount)
         {
            // The index is drawn from 0 to Length - 1, so every listed character can appear.
            // Repeated entries raise their chance.
            c = charArray[RandomInt(RandomizeRangeConstants.ValueZero, charLength, RandomizeRangeConstants.ValueNo)];

            sbStr.Append(c);
         }

         return sbStr.ToString();
      }

      #endregion

      #region StringByStringArray

      /// <summary>
      /// Randoms the string by string array.
      /// </summary>
      /// <param name="parameter">The parameter.</param>
      /// <returns>System.String.</returns>
      private static string RandomStringByStringArray(RandomizeParameter parameter)
      {
         string[] list = parameter.StringArray;

         // Each entry has an equal chance. An empty array makes the indexing throw.
         int idx = RandomInt(RandomizeRangeConstants.ValueZero, list.Length, RandomizeRangeConstants.ValueNo);

         return list[idx];
      }
      #endregion

      #region CheckCollection

      /// <summary>
      /// Checks the collection.
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="collection">The collection.</param>
      /// <exception cref="System.ArgumentNullException">collection</exception>
      private static void CheckCollection<T>(ICollection<T> collection)
      {
         if (collection == null)
            throw new ArgumentNullException(nameof(collection));
      }

      #endregion

      #region ThreadSafeRandom

      /// <summary>
      /// Per-thread random generators seeded from a shared generator.
      /// </summary>
      public static class ThreadSafeRandom
      {
         private static readonly Random _global = new Random();
         private static object _lockObject = new object();

         /// <summary>
         /// ThreadStatic gives each thread its own generator, so no lock is needed when drawing
         /// numbers. System.Random is not thread-safe, and sharing one instance across threads
         /// could corrupt its state.
         /// </summary>
         [ThreadStatic] private static Random _local;

         public static Random Instance
         {
            get
            {
               // Each thread gets its own instance since _local is ThreadStatic;
               // only the seeding from the shared generator needs the lock.
               if (_local == null)
               {
                  int seed;
                  // The shared generator is only used to hand out seeds, and only this call needs
                  // the lock. Without it, two threads starting together could read _global at the
                  // same moment.
                  lock (_lockObject)
                  {
                     seed = _global.Next();
                  }
                  // Seeding from the shared generator, instead of the default time-based seed,
                  // keeps threads that start at the same moment from producing identical
                  // sequences.
                  _local = new Random(seed);
               }

               return _local;
            }
         }

         public static int Next()
         {
            Random random = Instance;

            return random.Next();
         }

         public static double NextDouble()
         {
            Random random = Instance;

            return random.NextDouble();
         }

      }



      #endregion ThreadSafeRandom

   }
}
