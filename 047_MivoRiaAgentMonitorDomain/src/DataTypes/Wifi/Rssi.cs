/*
 * Wraps an RSSI reading as a positive int, built from an int or a decimal string. Zero and
 * negatives are rejected, so a string like "-67" parses but then throws. Only the default Invalid
 * holds 0. Equality, hashing and ToString use the int, and the explicit cast returns it.
 */
using System;
using System.ComponentModel;

using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

namespace MivoRia.Agent.Monitor.Domain.DataTypes.Wifi
{
    [TypeConverterAttribute ( typeof ( IntegralValueObjectConverter<Rssi, int> ) )]
    public struct Rssi
    {
        private static readonly string InvalidString = $"<{nameof ( Rssi )}.Invalid>";
        
        readonly int _value;
        
        public static readonly Rssi Invalid;

        public Rssi (int rssiValue)
        {
            if (rssiValue <= 0)
            {
                throw new ArgumentOutOfRangeException ( "must be a value > 0", nameof ( rssiValue ) );
            }

            _value = rssiValue;
        }

        public Rssi (string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException ( nameof ( value ), "cp-wifi.internal.failure.metric-null" );
            }
            if (string.IsNullOrWhiteSpace ( value ))
            {
                throw new ArgumentException ( nameof ( value ), "cp-wifi.internal.failure.metric-value-invalid" );
            }

            var rval = 0;
            // Surrounding whitespace is accepted here, but text such as "-67 dBm" fails and throws
            // the parse-error exception.
            if (!int.TryParse(value, out rval))
            {
                throw new ArgumentOutOfRangeException(nameof(Rssi), value, "cp-wifi.internal.failure.metric-value-parse-error");
            }
            if (rval <= 0)
            {
                throw new ArgumentOutOfRangeException ( nameof ( Rssi ), value, "cp-wifi.internal.failure.metric-value-invalid" );
            }

            _value = rval;
        }

        public static bool operator == (Rssi lhs, Rssi rhs) { return lhs._value == rhs._value; }

        public static bool operator != (Rssi lhs, Rssi rhs) { return !( lhs == rhs ); }

        public static explicit operator int (Rssi rssi) { return rssi._value; }

        public override bool Equals (object obj) { return (obj is Rssi) && (this == (Rssi)obj); }

        public override int GetHashCode () { return _value.GetHashCode (); }

        /// <summary>
        /// Invalid prints its marker instead of "0".
        /// </summary>
        public override string ToString () { return (this != Invalid) ? $"{_value}" : InvalidString; }
    }
}
