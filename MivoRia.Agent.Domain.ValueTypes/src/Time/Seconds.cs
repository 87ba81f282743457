/*
 * Represents a whole number of seconds stored as a nullable long, where the default null is
 * Invalid. Converting to long maps Invalid to MinValue, which is zero. Converting to Milliseconds
 * scales by Milliseconds.PerSecond and keeps Invalid as Milliseconds.Invalid.
 */
using System;
using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.Internal.TypeConverters;

namespace MivoRia.Agent.Domain.ValueTypes.Time
{
    [TypeConverter(typeof(SecondsTypeConverter))]
    public struct Seconds
    {
        public Seconds(long seconds)
        {
            this._value = seconds;
        }

        public static bool operator ==(Seconds lhs, Seconds rhs) { return Compare(lhs, rhs) == 0; }
        public static bool operator !=(Seconds lhs, Seconds rhs) { return Compare(lhs, rhs) != 0; }
        public static bool operator < (Seconds lhs, Seconds rhs) { return Compare(lhs, rhs) < 0;  }
        public static bool operator <=(Seconds lhs, Seconds rhs) { return Compare(lhs, rhs) <= 0; }
        public static bool operator > (Seconds lhs, Seconds rhs) { return Compare(lhs, rhs) > 0;  }
        public static bool operator >=(Seconds lhs, Seconds rhs) { return Compare(lhs, rhs) >= 0; }

        public override bool Equals(object obj) { return (obj is Seconds) && (((Seconds)obj) == this); }
        public override int GetHashCode() { return this._value.GetHashCode(); }
        public override string ToString() { return (this != Invalid) ? _value.ToString() : InvalidString; }

        public static explicit operator Milliseconds(Seconds seconds)
        {
            // The multiply runs checked, so 90 seconds becomes 90000 ms. Any count above
            // long.MaxValue / 1000, such as MaxValue, throws OverflowException.
            return (seconds != Invalid) ? new Milliseconds(checked((long)seconds * Milliseconds.PerSecond)) : Milliseconds.Invalid;
        }

        public static explicit operator long(Seconds seconds)
        {
            // (long)MinValue re-enters this operator with zero, so Invalid casts to 0.
            return (seconds != Invalid) ? seconds._value.Value : (long)Seconds.MinValue;
        }

        private static int Compare(Seconds lhs, Seconds rhs)
        {
            // Lifted == on long? makes two nulls equal, which is how Invalid is recognised.
            return lhs._value == rhs._value ? 0 : (lhs._value > rhs._value ? 1 : -1);
        }

        private long? GetValue() => _value;

        public static readonly Seconds Invalid = new Seconds();

        public static readonly Seconds MaxValue = new Seconds(Int64.MaxValue);
        public static readonly Seconds MinValue = new Seconds(0);

        public const long PerMinute = 60;

        private long? _value;

        private static readonly string InvalidString = "<Seconds.Invalid>";
    }
}
