/*
 * Wraps a positive integer channel number as a value type, built from an int or from a decimal
 * string. Both constructors reject values of zero or less, so only the default instance, exposed
 * as Invalid, holds 0. Equality, hashing and ToString all work on the wrapped int, and ToString
 * prints a marker for Invalid. The TypeConverter attribute makes ComponentModel lookups return the
 * named converter for this type.
 */
using System;
using System.ComponentModel;

using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

namespace MivoRia.Agent.Monitor.Domain.DataTypes.Wifi
{
    [TypeConverterAttribute ( typeof ( IntegralValueObjectConverter<Channel, int> ) )]
    public struct Channel
    {
        readonly int _value;
        
        private static readonly string InvalidString = "<Channel.Invalid>";
        
        /// <summary>
        /// Default struct value with 0 inside; no constructor can produce it.
        /// </summary>
        public static readonly Channel Invalid;

        public Channel (int channel)
        {
            if (channel <= 0)
            {
                throw new ArgumentOutOfRangeException ( "channel must be a value > 0", nameof ( channel ) );
            }

            _value = channel;
        }
        
        public Channel(string value)
        {
            var cval = 0;

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value), "cp-wifi.internal.failure.metric-null" );
            }
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException(nameof(value), "cp-wifi.internal.failure.metric-value-invalid");
            }
            // int.TryParse allows surrounding whitespace and a sign, so " 6" parses, and "-1"
            // parses but then fails the next check.
            if (!int.TryParse(value, out cval))
            {
                throw new ArgumentOutOfRangeException(nameof(Channel), value, "cp-wifi.internal.failure.metric-value-parse-error");
            }
            if (cval <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(Channel), value, "cp-wifi.internal.failure.metric-value-invalid");
            }

            _value = cval;
        }

        public static bool operator == (Channel lhs, Channel rhs) { return Compare ( lhs, rhs ) == 0; }

        public static bool operator != (Channel lhs, Channel rhs) { return Compare ( lhs, rhs ) != 0; }

        public static explicit operator int(Channel channel)
        {
            return channel._value;
        }

        public override bool Equals (object obj) { return (obj is Channel) && (this == (Channel)obj); }

        public override int GetHashCode () { return _value.GetHashCode (); }

        public override string ToString () { return (this != Invalid) ? $"{_value}" : InvalidString; }

        static int Compare (Channel channel1, Channel channel2)
        {
            // Equality only tests this difference for zero; Channel(6) against Channel(11) gives
            // -5, so they are unequal.
            return channel1._value - channel2._value;
        }
    }
}
