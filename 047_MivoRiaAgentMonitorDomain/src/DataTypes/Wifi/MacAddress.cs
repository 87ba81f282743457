/*
 * Wraps a hardware address string of six hex pairs, validated by a regex and stored exactly as
 * given. Null, blank and non-matching input throws, so only the default instance, Invalid, holds
 * null. Comparison and hashing are ordinal on the stored text, with no case or separator
 * normalisation.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

namespace MivoRia.Agent.Monitor.Domain.DataTypes.Wifi
{
    [TypeConverterAttribute ( typeof ( StringValueObjectConverter<MacAddress>))]
    public struct MacAddress
    {
        private static readonly Milliseconds RegexTimeout = new Milliseconds( 3000 ); 
        /// <summary>
        /// Each separator may be ':' or '-' independently, so "aa:bb-cc:dd-ee:ff" matches; hex
        /// digits may be either case. Exceeding the timeout makes IsMatch throw
        /// RegexMatchTimeoutException.
        /// </summary>
        private static readonly Regex MacAddressValidationCheckRegex = new Regex("^([0-9A-Fa-f]{2}[:-]){5}([0-9A-Fa-f]{2})$", RegexOptions.Compiled, TimeSpan.FromMilliseconds((double)RegexTimeout));
        private static readonly string InvalidString = $"<{nameof ( MacAddress )}.Invalid>";
        
        readonly string _value;
        
        public static readonly MacAddress Invalid;

        public MacAddress (string value)
        {
            if (value == null) {
                throw new ArgumentNullException ( nameof ( value ), "cp-wifi.internal.failure.metric-null" );
            }
            if (string.IsNullOrWhiteSpace ( value ))
            {
                throw new ArgumentException ( nameof ( value ), "cp-wifi.internal.failure.metric-value-invalid" );
            }
            if (!MacAddressValidationCheckRegex.IsMatch(value))
            {
                throw new ArgumentOutOfRangeException ( nameof ( MacAddress ), value, "cp-wifi.internal.failure.metric-value-invalid"
                );
            }

            _value = value;
        }

        public static bool operator == (MacAddress lhs, MacAddress rhs) { return Compare ( lhs, rhs ) == 0; }

        public static bool operator != (MacAddress lhs, MacAddress rhs) { return Compare ( lhs, rhs ) != 0; }

        public override bool Equals (object obj) { return (obj is MacAddress) && (this == (MacAddress)obj); }

        public override int GetHashCode () { return _value?.GetHashCode() ?? 0; }

        public override string ToString () { return (this != Invalid) ? _value ?? "" : InvalidString; }

        static int Compare (MacAddress lhs, MacAddress rhs)
        {
            // Because the text is not normalised, "AA:BB:CC:DD:EE:FF" and "aa:bb:cc:dd:ee:ff"
            // compare unequal and hash differently.
            return string.CompareOrdinal ( lhs._value, rhs._value );
        }
    }
}
