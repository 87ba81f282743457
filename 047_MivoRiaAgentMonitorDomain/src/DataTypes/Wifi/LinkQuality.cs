/*
 * Wraps a link-quality reading written as two digit runs separated by a slash, such as "70/70",
 * after checking it against a regex. Null, blank and non-matching strings throw, so a constructed
 * value always holds a matching string and only the default instance, Invalid, holds null.
 * Equality and hashing use the stored string ordinally.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

namespace MivoRia.Agent.Monitor.Domain.DataTypes.Wifi
{
    [TypeConverterAttribute ( typeof ( StringValueObjectConverter<LinkQuality> ))]
    public struct LinkQuality
    {
        private static readonly Milliseconds RegexTimeout = new Milliseconds( 3000 ); 
        /// <summary>
        /// The anchors require the whole string to match: "70/70" passes while "70 / 70" or "70/70
        /// dBm" fail. \d also accepts non-ASCII Unicode digits. Exceeding the timeout makes IsMatch
        /// throw RegexMatchTimeoutException.
        /// </summary>
        private static readonly Regex LinkQualityValidationCheckRegex = new Regex(@"^(\d+\/\d+)$", RegexOptions.Compiled, TimeSpan.FromMilliseconds((double)RegexTimeout));
        private static readonly string InvalidString = $"<{nameof ( LinkQuality )}.Invalid>";
        
        readonly string _value;
        
        public static readonly LinkQuality Invalid;

        public LinkQuality (string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException ( nameof ( value ), "cp-wifi.internal.failure.metric-null" );
            }
            if (string.IsNullOrWhiteSpace ( value ))
            {
                throw new ArgumentException ( nameof ( value ), "cp-wifi.internal.failure.metric-value-invalid" );
            }
            if (!LinkQualityValidationCheckRegex.IsMatch(value))
            {
                throw new ArgumentOutOfRangeException ( nameof ( LinkQuality ), value, "cp-wifi.internal.failure.metric-value-invalid" );
            }

            _value = value;
        }

        public static bool operator == (LinkQuality lhs, LinkQuality rhs) { return Compare ( lhs, rhs ) == 0; }

        public static bool operator != (LinkQuality lhs, LinkQuality rhs) { return Compare ( lhs, rhs ) != 0; }

        public override bool Equals (object obj) { return (obj is LinkQuality) && (this == (LinkQuality)obj); }

        public override int GetHashCode () { return _value?.GetHashCode() ?? 0; }

        /// <summary>
        /// Invalid prints its marker; a held null would print as an empty string.
        /// </summary>
        public override string ToString () { return (this != Invalid) ? _value ?? "" : InvalidString; }

        static int Compare (LinkQuality lhs, LinkQuality rhs)
        {
            // Ordinal comparison, so "070/70" and "70/70" are different values.
            return string.CompareOrdinal ( lhs._value, rhs._value );
        }
    }
}
