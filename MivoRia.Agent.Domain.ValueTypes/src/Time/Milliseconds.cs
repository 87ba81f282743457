/*
 * Represents a duration in milliseconds stored as a nullable double, where null means Invalid and
 * is also the default value. Integral inputs are stored as given, while floating inputs are
 * rounded to three decimal places. The explicit casts to int, long and double map Invalid to
 * MinValue, which is zero. Seconds and TimeMetric use PerSecond to scale into this unit.
 */
using System;
using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.Internal.TypeConverters;

namespace MivoRia.Agent.Domain.ValueTypes.Time
{
    [TypeConverter(typeof(MillisecondsTypeConverter))]
    public struct Milliseconds
    {
        public Milliseconds(int milliseconds)
        {
            this._value = milliseconds;
        }

        public Milliseconds(long milliseconds)
        {
            this._value = milliseconds;
        }

        public Milliseconds(float milliseconds)
        {
            this._value = Round(milliseconds);
        }

        public Milliseconds(double milliseconds)
        {
            // Rounding keeps three decimals and sends midpoints away from zero, so 0.0625 is
            // stored as 0.063.
            this._value = Round(milliseconds);
        }

        public static bool operator ==(Milliseconds tm1, Milliseconds tm2) { return Compare(tm1, tm2) == 0; }
        public static bool operator !=(Milliseconds tm1, Milliseconds tm2) { return Compare(tm1, tm2) != 0; }
        public static bool operator <(Milliseconds tm1, Milliseconds tm2) { return Compare(tm1, tm2) < 0; }
        public static bool operator <=(Milliseconds tm1, Milliseconds tm2) { return Compare(tm1, tm2) <= 0; }
        public static bool operator >(Milliseconds tm1, Milliseconds tm2) { return Compare(tm1, tm2) > 0; }
        public static bool operator >=(Milliseconds tm1, Milliseconds tm2) { return Compare(tm1, tm2) >= 0; }

        private static int Compare(Milliseconds lhs, Milliseconds rhs)
        {
            // The lifted == treats two nulls as equal, so Invalid equals only Invalid.
            return lhs._value == rhs._value ? 0 : (lhs._value > rhs._value ? 1 : -1);
        }

        public override bool Equals(object obj) { return (obj is Milliseconds) && (((Milliseconds)obj) == this); }
        public override int GetHashCode() { return this._value.GetHashCode(); }
        public override string ToString() { return (this == Invalid) ? InvalidString : _value.ToString(); }

        public static explicit operator int(Milliseconds milliseconds)
        {
            // Invalid casts to 0 through MinValue instead of throwing.
            return (milliseconds != Invalid) ? ToInt(milliseconds) : ToInt(MinValue);
        }

        public static explicit operator long(Milliseconds milliseconds)
        {
            return (milliseconds != Invalid) ? ToLong(milliseconds) : ToLong(Milliseconds.MinValue);
        }

        public static explicit operator double(Milliseconds milliseconds)
        {
            // (double)MinValue re-enters this operator once with a non-null zero, so Invalid
            // converts to 0.0.
            return (milliseconds != Invalid) ? milliseconds._value.Value : (double)Milliseconds.MinValue;
        }


        private double? GetValue() => _value;

        private static double Round(double doubleVal)
        {
            return System.Math.Round(doubleVal, DefaultRoundDigits, DefaultMidpointRoundingMode);
        }

        private static int ToInt(Milliseconds milliseconds)
        {
            // Truncation drops the fraction toward zero, so 1999.999 ms becomes 1999.
            // Convert.ToInt32 then throws OverflowException when the truncated value lies outside
            // the int range.
            return System.Convert.ToInt32(System.Math.Truncate(milliseconds._value.Value));
        }

        private static long ToLong(Milliseconds milliseconds)
        {
            return System.Convert.ToInt64(System.Math.Truncate(milliseconds._value.Value));
        }

        /// <summary>
        /// new Milliseconds() leaves _value null, which is the only state that compares equal to
        /// Invalid.
        /// </summary>
        public static readonly Milliseconds Invalid = new Milliseconds();

        public static readonly Milliseconds MaxValue = new Milliseconds(Double.MaxValue);
        public static readonly Milliseconds MinValue = new Milliseconds(0.0);

        public const long PerSecond = 1000;

        private double? _value;

        private const MidpointRounding DefaultMidpointRoundingMode = MidpointRounding.AwayFromZero;
        private const int DefaultRoundDigits = 3;

        private static readonly string InvalidString = "<Milliseconds.Invalid>";
    }
}
