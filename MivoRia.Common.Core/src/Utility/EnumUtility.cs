/*
 * Formats and parses enum values, mostly for bit-flag diagnostics. Every GetBitFlagsString
 * overload funnels into the last one, which prints the flags as hex and then lists the names of
 * matching enum members. The remaining methods parse names or numbers, list all values of an enum
 * as text, and test a number against the union of an enum's values, which is cached per type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MivoRia.Common.Core.Utility
{
	[Obsolete("Replaced by \"MivoRia.Common.Interfaces.Core.EnumerationUtility\"")]
	public static class EnumUtility
	{
		public const string DefaultSep = ", ";
		public const string Elipsis = "...";

		/// <summary>
		/// For each enum type, holds the OR of all its values, filled lazily by IsValidEnumFlags.
		/// </summary>
		private static ConcurrentDictionary<Type, long> _dictionaryValidEnumBits = new ConcurrentDictionary<Type, long>();

		public static string GetBitFlagsString<T>(long bitFlags)
		{
			return GetBitFlagsString<T>(bitFlags, false, false, DefaultSep, null);
		}

		public static string GetBitFlagsString<T>(long bitFlags, bool startFromZero)
		{
			return GetBitFlagsString<T>(bitFlags, startFromZero, false, DefaultSep, null);
		}

		public static string GetBitFlagsString<T>(long bitFlags, bool startFromZero, bool doesEnumHaveFlagsAttribute)
		{
			return GetBitFlagsString<T>(bitFlags, startFromZero, doesEnumHaveFlagsAttribute, DefaultSep, null);
		}

		public static string GetBitFlagsString<T>(long bitFlags, ConvertEnumValueDelegate<T> delConvertEnumValue)
		{
			return GetBitFlagsString<T>(bitFlags, false, false, DefaultSep, delConvertEnumValue);
		}

		public static string GetBitFlagsString<T>(long bitFlags, bool startFromZero, ConvertEnumValueDelegate<T> delConvertEnumValue)
		{
			return GetBitFlagsString<T>(bitFlags, startFromZero, false, DefaultSep, delConvertEnumValue);
		}

		public static string GetBitFlagsString<T>(long bitFlags, bool startFromZero, string sep, ConvertEnumValueDelegate<T> delConvertEnumValue)
		{
			return GetBitFlagsString<T>(bitFlags, startFromZero, false, sep, delConvertEnumValue);
		}

		public static string GetBitFlagsString<T>(long bitFlags, bool startFromZero, bool doesEnumHaveFlagsAttribute, ConvertEnumValueDelegate<T> delConvertEnumValue)
		{
			return GetBitFlagsString<T>(bitFlags, startFromZero, doesEnumHaveFlagsAttribute, DefaultSep, delConvertEnumValue);
		}

		public static string GetBitFlagsString<T>(long bitFlags, bool startFromZero, bool doesEnumHaveFlagsAttribute, string sep, ConvertEnumValueDelegate<T> delConvertEnumValue)
		{
			return GetBitFlagsString<T>(bitFlags, startFromZero, doesEnumHaveFlagsAttribute, sep, delConvertEnumValue, 0);
		}

		/// <summary>
		/// Output is the hex value followed, when anything matches, by member names in parentheses,
		/// e.g. "0x6 (B, C)". maxMatches of 0 or less means no limit. Otherwise, once that many
		/// names are written, the next match adds a separator and "..." and stops, e.g. "0x7 (A, B,
		/// ...)".
		/// </summary>
		public static string GetBitFlagsString<T>(long bitFlags, bool startFromZero, bool doesEnumHaveFlagsAttribute, string sep, ConvertEnumValueDelegate<T> delConvertEnumValue, int maxMatches)
		{
			var sb = new StringBuilder();
			long checkFlagsValue = 0;
			int numOfMatches = 0;
			int nCount = 0;
			var values = Enum.GetValues(typeof(T));

			sb.AppendFormat(CultureInfo.InvariantCulture, "0x{0:x}", bitFlags);
			foreach (var value in values)
			{
				if (doesEnumHaveFlagsAttribute == false)
				{
					//only enums from 0 to 63 can be supported
					checkFlagsValue = Convert.ToInt64(value);
					// Outside Flags mode each member value is treated as a bit position: with
					// startFromZero false, value 3 maps to bit 2 (mask 4), and with it true, to
					// bit 3 (mask 8). Adjusted numbers outside 0 to 63 are used as a mask
					// unchanged.
					if (startFromZero == false)
					{
						checkFlagsValue--;
					}
					if (0 <= checkFlagsValue && checkFlagsValue < 64)
					{
						checkFlagsValue = 1L << (byte)checkFlagsValue;
					}
				}
				else
				{
					// In Flags mode the member value is the mask itself, so a combined member
					// matches when any one of its bits is set in bitFlags.
					checkFlagsValue = Convert.ToInt64(value);
				}

				// Zero and negative masks are skipped, so a member with value 0 is never listed.
				if (0 < checkFlagsValue && 0 < (bitFlags & checkFlagsValue))
				{
					if (0 < nCount++)
					{
						sb.Append(sep);
					}
					else
					{
						sb.Append(" (");
					}
					if (0 >= maxMatches || numOfMatches < maxMatches)
					{
						numOfMatches++;
						if (delConvertEnumValue == null)
						{
							sb.Append(value);
						}
						else
						{
							sb.Append(delConvertEnumValue((T)value));
						}
					}
					else
					{
						sb.Append(Elipsis);
						break;
					}
				}
			}

			if (0 < nCount)
			{
				sb.Append(")");
			}

			return sb.ToString();
		}

		public static bool TryParse<TEnum>(string value, ref TEnum result) where TEnum : struct
		{
			var retVal = false;
			try
			{
				// Enum.Parse here takes names, comma-separated names or numeric text,
				// case-sensitively. Any exception yields false and leaves result unchanged.
				result = (TEnum)Enum.Parse(typeof(TEnum), value);
				retVal = true;
			}
			catch (Exception)
			{
			}
			return retVal;
		}

		public static bool TryParse<TEnum>(long value, ref TEnum result) where TEnum : struct
		{
			Type enumType = typeof(TEnum);
			TEnum temp = (TEnum)Enum.ToObject(enumType, value);
			// Enum.IsDefined accepts only declared values, so 3 built from flags 1 and 2 returns
			// false unless 3 is itself a member.
			bool isDefined = Enum.IsDefined(enumType, temp);
			if (isDefined)
				result = temp;
			return isDefined;
		}

		public static string GetValuesString<T>(Func<T, bool> delValidate = null, Func<T, string> delName = null, bool sortByEnumIntegerValue = false, string separator = "\r\n", string prefix = "")
		{
			var sb = new StringBuilder();
			var values = Enum.GetValues(typeof(T));
			int count = values.Length;
			var collection = new List<T>(count);
			foreach (T value in values)
			{
				collection.Add(value);
			}
			if (!sortByEnumIntegerValue)
			{
				// Sorts by display name (delName when given, else the member name) with
				// culture-sensitive string.Compare. When ordering by value is requested, the
				// enum's default comparer sorts by underlying value instead.
				collection.Sort((x, y) => (delName != null) ? string.Compare(delName(x), delName(y)) : string.Compare(x.ToString(), y.ToString()));
			}
			else
			{
				collection.Sort();
			}
			var dictionary = new Dictionary<string, string>(1 + (2 * count));
			bool isValidateDefined = (delValidate != null);
			foreach (var value in collection)
			{
				if (!isValidateDefined || delValidate(value))
				{
					if (0 < sb.Length)
					{
						sb.Append(separator);
					}
					// Each entry reads prefix, the value with the current culture's group
					// separators, " = " and the name, e.g. "1,000 = Large" in an English culture.
					// Entries rejected by delValidate are left out entirely.
					sb.Append(prefix).Append(Convert.ToInt64(value).ToString("n0")).Append(" = ").Append(delName?.Invoke(value) ?? value.ToString());
				}
			}
			return sb.ToString();
		}

		public static bool IsValidEnumFlags(Type type, long x)
		{
			// The union is computed once per type: for members 1, 2 and 4 it is 7, so x = 5 passes
			// and x = 8 fails because bit 3 lies outside.
			long validEnumBits = _dictionaryValidEnumBits.GetOrAdd(type, (Type t) =>
			{
				long bits = 0;
				foreach (var value in Enum.GetValues(t))
				{
					var y = Convert.ToInt64(value);
					bits |= y;
				}

				return bits;
			});

			return (x & ~validEnumBits) == 0;
		}

		// Allows a translation from enum value to display value or any other string
		public delegate string ConvertEnumValueDelegate<T>(T value);
	}
}
