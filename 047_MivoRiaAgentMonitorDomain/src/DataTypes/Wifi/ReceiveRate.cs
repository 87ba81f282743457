/*
 * Wraps a strictly positive float receive rate, built from a float or parsed from a string. Both
 * constructors reject zero and negatives, so only the default instance, Invalid, holds 0. Equality
 * is exact float equality, and the explicit cast gives back the raw float.
 */
using System;
using System.ComponentModel;

using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

namespace MivoRia.Agent.Monitor.Domain.DataTypes.Wifi
{
    [TypeConverterAttribute ( typeof ( IntegralValueObjectConverter<ReceiveRate, float> ) )]
    public struct ReceiveRate
    {
        private static readonly string InvalidString = $"<{nameof ( ReceiveRate )}.Invalid>";
        
        readonly float _value;
        
        public static readonly ReceiveRate Invalid;

        public ReceiveRate (string value)
        {
            if (value == null) {
                throw new ArgumentNullException ( nameof ( value ), "cp-wifi.internal.failure.metric-null" );
            }
            if (string.IsNullOrWhiteSpace ( value ))
            {
                throw new ArgumentException ( nameof ( value ), "cp-wifi.internal.failure.metric-value-invalid" );
            }

			var fval = 0.0f;
            // float.TryParse follows the current culture, so "54.5" may fail or be read
            // differently where the decimal separator is a comma.
            if (!float.TryParse(value, out fval))
            {
                throw new ArgumentOutOfRangeException(nameof(ReceiveRate), value, "cp-wifi.internal.failure.metric-value-parse-error");
            }
            if (fval <= 0f)
            {
                throw new ArgumentOutOfRangeException ( nameof ( ReceiveRate ), value, "cp-wifi.internal.failure.metric-value-invalid" );
            }

            _value = fval;
        }

        public ReceiveRate (float receiveRate)
        {
            if (receiveRate <= 0)
            {
                throw new ArgumentOutOfRangeException ( nameof ( ReceiveRate ), receiveRate, "cp-wifi.internal.failure.metric-value-invalid" );
            }

            _value = receiveRate;
        }

        /// <summary>
        /// Exact comparison: two rates that differ only in their last bit are unequal.
        /// </summary>
        public static bool operator == (ReceiveRate lhs, ReceiveRate rhs) { return lhs._value == rhs._value; }

        public static bool operator != (ReceiveRate lhs, ReceiveRate rhs) { return !( lhs == rhs ); }

        public static explicit operator float (ReceiveRate receiveRate) { return receiveRate._value; }

        public override bool Equals (object obj) { return (obj is ReceiveRate) && (this == (ReceiveRate)obj); }

        public override int GetHashCode () { return _value.GetHashCode (); }

        /// <summary>
        /// Valid values print with the current culture's default float formatting.
        /// </summary>
        public override string ToString () { return (this != Invalid) ? $"{_value}" : InvalidString; }
    }
}
