/*
 * Turns enum types into readable text and checks raw numbers against them. Every GetBitFlagsString
 * overload funnels into the six-argument version, filling in defaults: one-based bit numbering, no
 * Flags treatment, ", " as separator, no name converter and no match limit. TryParse wraps parsing
 * in a bool result, GetValuesString lists the members with their numbers, and IsValidEnumFlags
 * tests a value against a per-type mask cached in a shared ConcurrentDictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace MivoRia.Common.Interfaces.Core
{
    public static class EnumerationUtility
    {
        public const String DefaultSep = ", ";
        public const String Elipsis = "...";

        /// <summary>
        /// Caches the OR of all member values per enum type; entries are added once and never
        /// removed.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, long> _dictionaryValidEnumBits = new ConcurrentDictionary<Type, long>();

        public static String GetBitFlagsString<T>(
            long bitFlags)
        {
            return (GetBitFlagsString<T>(bitFlags, false, false));
        }

        /// <summary>The names of the flags set in an enum value of a [Flags]-style enum.</summary>
        public static String GetBitFlagsString<T>(T bitFlags) where T : struct, Enum
        {
            return GetBitFlagsString<T>(Convert.ToInt64(bitFlags), false, false);
        }

        public static String GetBitFlagsString<T>(
                    long bitFlags,
                    bool startFromZero)
        {
            return (GetBitFlagsString<T>(bitFlags, startFromZero, false));
        }

        public static String GetBitFlagsString<T>(
            long bitFlags,
            bool startFromZero,
            bool doesEnumHaveFlagsAttribute)
        {
            return (GetBitFlagsString<T>(bitFlags, startFromZero, doesEnumHaveFlagsAttribute, DefaultSep, null, 0));
        }

        public static String GetBitFlagsString<T>(
            long bitFlags,
            ConvertEnumValueDelegate<T> delConvertEnumValue)
        {
            return (GetBitFlagsString<T>(bitFlags, false, false, DefaultSep, delConvertEnumValue, 0));
        }

        public static String GetBitFlagsString<T>(
            long bitFlags,
            bool startFromZero,
            ConvertEnumValueDelegate<T> delConvertEnumValue)
        {
            return (GetBitFlagsString<T>(bitFlags, startFromZero, false, DefaultSep, delConvertEnumValue, 0));
        }

        public static String GetBitFlagsString<T>(
            long bitFlags,
            Boolean startFromZero,
            String sep,
            ConvertEnumValueDelegate<T> delConvertEnumValue)
        {
            return (GetBitFlagsString<T>(bitFlags, startFromZero, false, sep, delConvertEnumValue, 0));
        }

        public static String GetBitFlagsString<T>(
            long bitFlags,
            bool startFromZero,
            bool doesEnumHaveFlagsAttribute,
            ConvertEnumValueDelegate<T> delConvertEnumValue)
        {
            return (GetBitFlagsString<T>(bitFlags, startFromZero, doesEnumHaveFlagsAttribute, DefaultSep, delConvertEnumValue, 0));
        }

        public static String GetBitFlagsString<T>(
            long bitFlags,
            bool startFromZero,
            bool doesEnumHaveFlagsAttribute,
            String sep,
            ConvertEnumValueDelegate<T> delConvertEnumValue)
        {
            return (GetBitFlagsString<T>(bitFlags, startFromZero, doesEnumHaveFlagsAttribute, sep, delConvertEnumValue, 0));
        }

        /// <summary>
        /// Writes "0x" plus bitFlags in lower-case hex, then the matched members in parentheses in
        /// Enum.GetValues order. Without Flags treatment a member value n stands for bit n-1, or
        /// bit n when startFromZero is true. Example: members A=1, B=2, C=3 map to masks 1, 2, 4,
        /// so bitFlags 5 matches A and C and gives "0x5 (A, C)"; with no match the text is just
        /// "0x5".
        /// </summary>
        public static String GetBitFlagsString<T>(
            long bitFlags,
            bool startFromZero,
            bool doesEnumHaveFlagsAttribute,
            String sep,
            ConvertEnumValueDelegate<T> delConvertEnumValue,
            int maxMatches)
        {
            StringBuilder sb = new StringBuilder();
            long val;
            int matched = 0;
            int matched2 = 0;
            Array values = Enum.GetValues(typeof(T));

            sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "0x{0:x}", bitFlags);
            
            foreach (var enumValue in values)
            {
                if (!doesEnumHaveFlagsAttribute)
                {
                    // this really will never work for bit-flags that not not have the Flags attribute because we
                    // don't know how many bits were value from the bitFlags when the
                    // stored value for Value1 is 1, Value 2 is 2, and Value 3 is 4 and Value4 = 8 but there is
                    // nothing to prevent from the data not being enumerated.
                    
                    // In any case it's potentially useful to have values of 1, 2, 3, .., 64 be BitFlag indicators
                    // even if there values are 0, 1, 2,  ..., 63 or prehaps even 4, 5, 6, ..., 67

                    val = Convert.ToInt64(enumValue);
                    if (!startFromZero)
                        val--;
                    // Only positions 0 to 63 are shifted; member 0 with startFromZero false
                    // becomes -1 and is skipped below, while 100 becomes 99 and is tested as a raw
                    // mask.
                    if (0 <= val && val < 64)
                        val = (1L << (byte)val);
                }
                else
                {
                    // Here the member value is itself the mask, so a combined member matches when
                    // it shares any one bit with bitFlags.
                    val = Convert.ToInt64(enumValue);
                }

                if ((0 < val) && (0 < (bitFlags & val)))
                {
                    // The first match opens the parenthesis; each later one is preceded by the
                    // separator.
                    if (0 < matched++)
                        sb.Append(sep);
                    else
                        sb.Append(" (");
                    // maxMatches of 0 or less means no limit. With 2 and three matches, A and B
                    // are written, then the third writes the separator and the ellipsis and stops,
                    // giving "0x7 (A, B, ...)".
                    if (maxMatches <= 0 || matched2 < maxMatches)
                    {
                        matched2++;
                        if (null == delConvertEnumValue)
                            sb.Append(enumValue);
                        else
                            sb.Append(delConvertEnumValue((T)enumValue));
                    }
                    else
                    {
                        sb.Append(Elipsis);
                        break;
                    }
                }
            }
            if (0 < matched)
                sb.Append(")");
            return (sb.ToString());
        }

        /// <summary>
        /// Enum.Parse throws on null, empty or unknown text and every exception is swallowed;
        /// result is written only on success, so a failed call leaves the caller's value unchanged.
        /// A numeric string parses even when no member has that number.
        /// </summary>
        public static bool TryParse<TEnum>(string value, ref TEnum result)
            where TEnum : struct
        {
            bool success = false;
            try
            {
                result = ((TEnum)Enum.Parse(typeof(TEnum), value));
                success = true;
            }
            catch
            {
                // just ignore and return whether we could convert
            }
            return (success);
        }

        /// <summary>
        /// Unlike the string overload this checks Enum.IsDefined, so a number counts only if it
        /// equals a member's value; with members 1 and 2, the value 3 returns false.
        /// </summary>
        public static bool TryParse<TEnum>(long value, ref TEnum result)
            where TEnum : struct
        {
            Type enumType = typeof(TEnum);
            TEnum convertedEnum = (TEnum)Enum.ToObject(enumType, value);
            bool isValid = Enum.IsDefined(enumType, convertedEnum);
            if (isValid)
                result = convertedEnum;
            return (isValid);
        }

        /// <summary>
        /// Lists each member as prefix, number in "n0" format, " = ", then name, joined by
        /// separator; 1234 named Big in a comma-grouping culture gives "1,234 = Big". Members
        /// failing delValidate are left out, and an enum with no members yields an empty string.
        /// </summary>
        public static string GetValuesString<T>(Func<T, bool> delValidate = null, Func<T, string> delName = null, bool sortByEnumIntegerValue = false, string separator = "\r\n", string prefix = "")
        {
            Array values = Enum.GetValues(typeof(T));
            int valuesLength = values.Length;
            StringBuilder sb = new StringBuilder();
            List<T> list = new List<T>(valuesLength);
            foreach (var value in values)
            {
                list.Add((T)value);
            }
            // The default comparer orders enum members by value; otherwise names from delName, or
            // ToString, are compared with culture-sensitive String.Compare.
            if (sortByEnumIntegerValue)
                list.Sort();
            else
                list.Sort((x, y) =>
                {
                    return (delName != null ? String.Compare(delName(x), delName(y)) : String.Compare(x.ToString(), y.ToString()));
                });
            Dictionary<String, String> labels = new Dictionary<String, String>(1 + 2 * valuesLength);
            bool hasDelValidate = (delValidate != null);
            foreach (var value in list)
            {
                if (hasDelValidate && !delValidate(value))
                    continue;
                if (0 < sb.Length)
                    sb.Append(separator);
                sb.Append(prefix).Append(Convert.ToInt64(value).ToString("n0")).Append(" = ").Append(delName != null ? delName(value) : value.ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Example: members 1, 2 and 4 give the mask 7, so x = 5 or x = 0 returns true and x = 8
        /// returns false. A member of -1 makes the mask all ones, so every x passes.
        /// </summary>
        public static bool IsValidEnumFlags(Type type, long x)
        {
            // Under contention GetOrAdd may run this factory more than once, which does no harm
            // because each run yields the same mask.
            var validBits = _dictionaryValidEnumBits.GetOrAdd(type, t =>
            {
                // compute the bits of all the flags defined
                var bits = 0L;
                foreach (var enumValue in Enum.GetValues(t))
                {
                    long value = Convert.ToInt64(enumValue);
                    bits |= value;
                }
                return bits;
            });

            // mask away any values that are found in the enum
            var maskedValue = (x & ~validBits);

            // is there anything left after that mask
            return (maskedValue == 0);
        }

        /// <summary>
        /// Supplies the text for each matched member in GetBitFlagsString in place of the member's
        /// ToString.
        /// </summary>
        public delegate string ConvertEnumValueDelegate<T>(T value);
    }
}
