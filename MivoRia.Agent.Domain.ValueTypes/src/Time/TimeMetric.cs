/*
 * Holds a time measure in seconds as a nullable double, where the default null is Invalid, and
 * offers it in seconds or scaled to milliseconds. IntegralValueObjectConverter, with double as the
 * primitive, creates it through the double constructor and reads it through GetValue.
 */
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;
using System.ComponentModel;

namespace MivoRia.Agent.Domain.ValueTypes.Time
{
    [TypeConverter(typeof(IntegralValueObjectConverter<TimeMetric, double>))]
    public struct TimeMetric
    {
        public static readonly TimeMetric Invalid = new TimeMetric();

        /// <summary>
        /// Multiplying by PerSecond keeps null as null, so Invalid yields null, while 1.5 seconds
        /// yields 1500.
        /// </summary>
        public double? ToMilliseconds() { return _value * Milliseconds.PerSecond; }
        public double? ToSeconds() { return _value; }

        public override bool Equals(object obj) { return (obj is TimeMetric) && (((TimeMetric)obj) == this); }
        public override int GetHashCode() { return this._value.GetHashCode(); }
        /// <summary>
        /// The R format writes the double in round-trip form, and the converter turns such strings
        /// back into values with double.Parse.
        /// </summary>
        public override string ToString() { return (this != Invalid) ? $"{_value.Value:R}" : InvalidString; }

        public static bool operator ==(TimeMetric lhs, TimeMetric rhs) { return Compare(lhs, rhs) == 0; }
        public static bool operator !=(TimeMetric lhs, TimeMetric rhs) { return Compare(lhs, rhs) != 0; }
        public static bool operator <(TimeMetric lhs, TimeMetric rhs) { return Compare(lhs, rhs) < 0; }
        public static bool operator <=(TimeMetric lhs, TimeMetric rhs) { return Compare(lhs, rhs) <= 0; }
        public static bool operator >(TimeMetric lhs, TimeMetric rhs) { return Compare(lhs, rhs) > 0; }
        public static bool operator >=(TimeMetric lhs, TimeMetric rhs) { return Compare(lhs, rhs) >= 0; }

        private static int Compare(TimeMetric lhs, TimeMetric rhs)
        {
            return lhs._value == rhs._value ? 0 : (lhs._value > rhs._value ? 1 : -1);
        }

        public TimeMetric(double seconds)
        {
            this._value = seconds;
        }

        private double? GetValue() => _value;

        private double? _value;
        private static readonly string InvalidString = "<TimeMetric.Invalid>";
    }
}
