using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MivoRia.Common.Core.Utility
{
    /// <summary>
    /// New code is pointed at the replacement type named in the attribute; this class stays only so
    /// existing callers keep compiling.
    /// </summary>
    [Obsolete("Replaced by \"MivoRia.Common.Interfaces.Core.EnumerationUtility\"")]
    public static class EnumUtility
    {
        /// <summary>
        /// Assumes that the values of the items in the <code>enumType</code> parameter are bit flags (and therefore
        /// every item's value is a power of two) in order to return a string listing all values from the <code>bitFlags</code>
        /// parameter of the <code>enumType</code> parameter that are set.
        /// </summary>
        /// <typeparam name="T">The <code>Type</code> of the "Enum" parameter from the <code>bitFlags</code> argument</typeparam>
        /// <returns>The string of all "Enum" values in the <code>bitFlags</code> parameter whose bits are set, separated by a comma</returns>
        public static string GetBitFlagsString<T>(this long bitFlags)
        {
            return GetBitFlagsString<T>( bitFlags, false, false, DefaultSep, null, 0 );
        }

        /// <summary>
        /// If the <code>enumType</code> is started with zero, then the <code>startFromZero</code>
        /// argument needs to be set to <code>true</code> so that this method get's the correct resultant string from the
        /// <code>bitFlags</code> argument. 
        /// The <code>enumType</code> parameter is assumed to have all items aligned to bit boundries, and the argument can then 
        /// use this method to obtain the string of items represented by the passed <code>bitFlags</code>.
        /// </summary>
        public static string GetBitFlagsString<T>(this long bitFlags, bool startFromZero)
        {
            return GetBitFlagsString<T>( bitFlags, startFromZero, false, DefaultSep, null, 0 );
        }

        public static string GetBitFlagsString<T>(this long bitFlags, bool startFromZero, bool doesEnumHaveFlagsAttribute)
        {
            return GetBitFlagsString<T>( bitFlags, startFromZero, doesEnumHaveFlagsAttribute, DefaultSep, null, 0 );
        }

        public static string GetBitFlagsString<T>(this long bitFlags, ConvertEnumValueDelegate<T> delConvertEnumValue)
        {
            return GetBitFlagsString<T>( bitFlags, false, false, DefaultSep, delConvertEnumValue, 0 );
        }

        public static string GetBitFlagsString<T>(this long bitFlags, bool startFromZero, ConvertEnumValueDelegate<T> delConvertEnumValue)
        {
            return GetBitFlagsString<T>( bitFlags, startFromZero, false, DefaultSep, delConvertEnumValue, 0 );
        }

        public static string GetBitFlagsString<T>(this long bitFlags, bool startFromZero, string sep, ConvertEnumValueDelegate<T> delConvertEnumValue)
        {
            return GetBitFlagsString<T>( bitFlags, startFromZero, false, sep, delConvertEnumValue, 0 );
        }

        public static string GetBitFlagsString<T>(this long bitFlags, bool startFromZero, bool doesEnumHaveFlagsAttribute, ConvertEnumValueDelegate<T> delConvertEnumValue)
        {
            return GetBitFlagsString<T>( bitFlags, startFromZero, doesEnumHaveFlagsAttribute, DefaultSep, delConvertEnumValue, 0 );
        }

        public static string GetBitFlagsString<T>(this long bitFlags, bool startFromZero, bool doesEnumHaveFlagsAttribute, string sep, ConvertEnumValueDelegate<T> delConvertEnumValue)
        {
            return GetBitFlagsString<T>( bitFlags, startFromZero, doesEnumHaveFlagsAttribute, sep, delConvertEnumValue, 0 );
        }

        /// <returns>String with comma delimited enum values that are set in <code>bitFlags</code></returns>
        public static string GetBitFlagsString<T>(this long bitFlags, bool startFromZero, bool doesEnumHaveFlagsAttribute, string sep, ConvertEnumValueDelegate<T> delConvertEnumValue, int maxMatches)
        {
            StringBuilder     sb     = new StringBuilder();
            long              iVal   = 0;
            int               count  = 0;
            int               shown  = 0;
            Array             values = Enum.GetValues(typeof( T ));

            // The result always starts with the hex value, e.g. "0x5", even when no enum name
            // matches.
            sb.AppendFormat( CultureInfo.InvariantCulture, "0x{0:x}", bitFlags );

            foreach (object o in values)
            {
                if (!doesEnumHaveFlagsAttribute)
                {
                    // Without the Flags attribute each enum value is a bit index. With
                    // startFromZero false, value v tests bit 1 << (v - 1); with it true, 1 << v.
                    // Example: value 3 tests 0x4, or 0x8 when starting from zero.
                    iVal = Convert.ToInt64( o );
                    if (!startFromZero)
                        --iVal;
                    // Indexes outside 0..63 are not shifted, so the raw index itself is used as
                    // the mask.
                    if (((0 <= iVal) && (iVal < 64)))
                        iVal = 1L << (byte)iVal;                
                }
                else {
                    iVal = Convert.ToInt64( o );
                }

                // Zero and negative masks never match. The masked result must also be positive, so
                // a match that leaves only bit 63 set is not listed.
                if ((0 < iVal) && (0 < (bitFlags & iVal)))
                {
                    // The first match opens " (" and every later one is preceded by sep. The
                    // closing ")" is added only when something matched. Example: 0x5 with names A
                    // and C gives "0x5 (A, C)".
                    if (0 < count++)
                        sb.Append( sep );
                    else
                        sb.Append( " (" );

                    // A maxMatches of zero or less means no limit. Once the limit is reached an
                    // ellipsis is appended and the scan stops.
                    if ((0 >= maxMatches) || (shown < maxMatches))
                    {
                        ++shown;
                        if (null == delConvertEnumValue)
                            sb.Append( o );
                        else
                            sb.Append( delConvertEnumValue.Invoke( (T)o ));                        
                    }
                    else {
                        sb.Append( EnumUtility.Elipsis );
                        break;
                    }
                }
            }
            if (0 < count)
                sb.Append( ")" );
            return sb.ToString();

        }

        /// <summary>
        /// Any exception from Enum.Parse, such as a null or unknown name, returns false and leaves
        /// result unchanged. Numeric strings parse even when no member has that value.
        /// </summary>
        public static bool TryParse<TEnum>(string value, ref TEnum result) where TEnum : struct
        {
            var rtVal = false;

            try
            {
                result = (TEnum) Enum.Parse( typeof( TEnum ), value );
                rtVal  = true;
            }
            catch (Exception)
            { }

            return rtVal;
        }

        public static bool TryParse<TEnum>(long value, ref TEnum result) where TEnum : struct
        {
            var  rtVal = false;
            var  tType = typeof( TEnum );
            // IsDefined accepts only declared values, so a combination of flags returns false.
            TEnum tVal  = (TEnum)Enum.ToObject(tType, value);

            rtVal = Enum.IsDefined( tType, tVal );
            if (rtVal)
                result = tVal;

            return rtVal;
        }

        public static string GetValuesString<T>(
            Func<T, bool> delValidate          = null,
            Func<T, string> delName            = null,
            bool sortByEnumIntegerValue        = false,
            string separator                   = "\r\n",
            string prefix                      = ""
        ) 
        {
            StringBuilder sb = new StringBuilder();
            Array enumerants = Enum.GetValues(typeof(T));
            int iLength = enumerants.Length;
            List<T> values = new List<T>( iLength );
            foreach (object o in enumerants) {
                values.Add((T)o);
            }
            // By default the order is by display name, compared culture-sensitively. Otherwise the
            // default comparer orders by underlying value.
            if( !sortByEnumIntegerValue )
                values.Sort( (x,y) =>  delName != null ? string.Compare( delName(x), delName(y) ) : string.Compare( x.ToString(), y.ToString() ) );
            else 
                values.Sort();

            foreach (var x in values) {
                if (null != delValidate && !delValidate.Invoke( x ))
                    continue;

                if (0 < sb.Length)
                    sb.Append( separator );
                // "n0" uses the current culture's group separator, e.g. "1,024".
                sb.Append( prefix ).Append( Convert.ToInt64( x ).ToString( "n0" ) ).Append( " = " ).Append( delName?.Invoke(x) ?? x.ToString() );
            }
            return sb.ToString();
        }

        private static ConcurrentDictionary<Type, long> _dictionaryValidEnumBits = new ConcurrentDictionary<Type, long>();

        public static bool IsValidEnumFlags(Type type, long x)
        {
            // The OR of all declared values is computed once per type and cached for later calls.
            long validBits = _dictionaryValidEnumBits.GetOrAdd( type, ( t ) => {
                                                                    long bits = 0L;
                                                                    foreach (var e in Enum.GetValues( t ))
                                                                    {
                                                                        var v = Convert.ToInt64( e );
                                                                        bits |= v;
                                                                    }
                                                                    return bits;
                                                                } );
            // True when x sets no bit outside the declared values, so zero is always valid.
            var rtVal = 0 == (x & ~validBits);
            return rtVal;
        }

        /// <summary>
        /// Signature for delegate used by methods in the <code>EnumUtility</code> class that convert enum values
        /// to their <code>string</code> or other representations.
        /// </summary>
        public delegate string ConvertEnumValueDelegate<T>(T value); 

        public const string DefaultSep           = ", ";
        public const string Elipsis              = "...";
    }
}
