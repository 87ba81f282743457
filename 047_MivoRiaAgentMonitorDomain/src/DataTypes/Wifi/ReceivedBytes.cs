/*
 * Wraps a byte count as a non-zero ulong, built from a ulong or a decimal string. Both
 * constructors reject zero, so only the default Invalid holds it. Equality, hashing and ToString
 * use the wrapped number, and the explicit cast returns it.
 */
using System;
using System.ComponentModel;

using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

namespace MivoRia.Agent.Monitor.Domain.DataTypes.Wifi
{
    [TypeConverterAttribute ( typeof ( IntegralValueObjectConverter<ReceivedBytes, ulong> ) )]
    public struct ReceivedBytes
    {
        private static readonly string InvalidString = $"<{nameof ( ReceivedBytes )}.Invalid>";
        
        readonly ulong _value;
        
        public static readonly ReceivedBytes Invalid;

        public ReceivedBytes (ulong byteCount)
        {
            if (byteCount == 0)
            {
                throw new ArgumentOutOfRangeException ( "must be a value > 0", nameof ( byteCount ) );
            }

            _value = byteCount;
        }

        public ReceivedBytes (string value)
        {
            if (value == null) {
                throw new ArgumentNullException ( nameof ( value ), "cp-wifi.internal.failure.metric-null" );
            }
            if (string.IsNullOrWhiteSpace ( value ))
            {
                throw new ArgumentException ( nameof ( value ), "cp-wifi.internal.failure.metric-value-invalid" );
            }

            var rval = 0ul;
            // Parsing fails on a leading minus sign or on values above 18446744073709551615, and
            // those inputs throw the parse-error exception.
            if (!ulong.TryParse(value, out rval))
            {
                throw new ArgumentOutOfRangeException(nameof(ReceivedBytes), value, "cp-wifi.internal.failure.metric-value-parse-error");
            }
            // For an unsigned value this test only catches 0, e.g. "0" or "000".
            if (rval <= 0)
            {
                throw new ArgumentOutOfRangeException ( nameof ( ReceivedBytes ), value, "cp-wifi.internal.failure.metric-value-invalid" );
            }

            _value = rval;
        }

        public static bool operator == (ReceivedBytes lhs, ReceivedBytes rhs) { return lhs._value == rhs._value; }

        public static bool operator != (ReceivedBytes lhs, ReceivedBytes rhs) { return !( lhs == rhs ); }

        public static explicit operator ulong (ReceivedBytes receivedBytes) { return receivedBytes._value; }

        public override bool Equals (object obj) { return (obj is ReceivedBytes) && (this == (ReceivedBytes)obj); }

        public override int GetHashCode () { return _value.GetHashCode (); }

        /// <summary>
        /// Invalid prints its marker instead of "0".
        /// </summary>
        public override string ToString () { return (this != Invalid) ? $"{_value}" : InvalidString; }
    }
}
