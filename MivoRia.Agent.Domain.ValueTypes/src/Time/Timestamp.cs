/*
 * Wraps a 64-bit time value as an ordered, equatable struct whose Invalid value is the default, so
 * a stored zero counts as Invalid. Subtracting or adding two timestamps yields a raw long. The
 * explicit casts to long and ulong refuse Invalid by throwing ArgumentException.
 */
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;
using System;
using System.ComponentModel;

namespace MivoRia.Agent.Domain.ValueTypes.Time
{
    [TypeConverter(typeof(IntegralValueObjectConverter<Timestamp, long>))]
    public struct Timestamp
    {
        /// <summary>
        /// The default constructor leaves zero, so new Timestamp(0) equals Invalid and prints the
        /// marker string.
        /// </summary>
        public static readonly Timestamp Invalid = new Timestamp();

        public Timestamp(long timeValue)
        {
            _value = timeValue;
        }

        public static bool operator ==(Timestamp t1, Timestamp t2) { return Compare(t1, t2) == 0; }
        public static bool operator !=(Timestamp t1, Timestamp t2) { return Compare(t1, t2) != 0; }
        /// <summary>
        /// Neither operator checks for Invalid, so Invalid's zero takes part in the arithmetic. For
        /// example, new Timestamp(1500) - new Timestamp(1000) gives 500.
        /// </summary>
        public static long operator -(Timestamp t1, Timestamp t2) { return t1._value - t2._value; }
        public static long operator +(Timestamp t1, Timestamp t2) { return t1._value + t2._value; }
        public static bool operator <(Timestamp t1, Timestamp t2) { return Compare(t1, t2) < 0; }
        public static bool operator <=(Timestamp t1, Timestamp t2) { return Compare(t1, t2) <= 0; }
        public static bool operator >(Timestamp t1, Timestamp t2) { return Compare(t1, t2) > 0; }
        public static bool operator >=(Timestamp t1, Timestamp t2) { return Compare(t1, t2) >= 0; }

        private static int Compare(Timestamp t1, Timestamp t2) { return t1._value == t2._value ? 0 : t1._value > t2._value ? 1 : -1; }

        public static explicit operator long(Timestamp timestamp)
        {
            if (timestamp == Invalid) throw new ArgumentException("timestamp is invalid", nameof(timestamp));
            return timestamp._value;
        }

        public static explicit operator ulong(Timestamp timestamp)
        {
            if (timestamp == Invalid) throw new ArgumentException("timestamp is invalid", nameof(timestamp));
            // The cast reinterprets the long, so in an unchecked context a negative value becomes
            // a large unsigned number.
            return (ulong)timestamp._value;
        }

        public override bool Equals(object obj) { return (obj is Timestamp) && (this == (Timestamp)obj); }
        public override int GetHashCode() { return this._value.GetHashCode(); }
        public override string ToString() { return (this != Invalid) ? _value.ToString() : InvalidString; }

        private long GetValue() => _value;

        private long _value;

        private static readonly string InvalidString = "<Timestamp.Invalid>";
    }
}
