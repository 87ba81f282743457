using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

namespace MivoRia.Agent.Domain.ValueTypes.Time
{
    /// <summary>
    /// Whole minutes. The default value holds nothing and is Invalid.
    /// </summary>
    [TypeConverter(typeof(IntegralValueObjectConverter<Minutes, long>))]
    public struct Minutes
    {
        /// <summary>
        /// Any long is accepted, zero and negative values included. Minutes(0) is valid and not
        /// equal to Invalid.
        /// </summary>
        public Minutes(long minutes) { _value = minutes; }

        /// <summary>
        /// Two Invalid values are equal, and Invalid never equals a value.
        /// </summary>
        public static bool operator ==(Minutes lhs, Minutes rhs) => lhs._value == rhs._value;
        public static bool operator !=(Minutes lhs, Minutes rhs) => lhs._value != rhs._value;
        public override bool Equals(object obj) => obj is Minutes other && other == this;
        public override int GetHashCode() => _value.GetHashCode();
        public override string ToString() => _value.HasValue ? _value.Value.ToString() : InvalidString;

        /// <summary>
        /// 5 min becomes 300 s; Invalid stays Invalid.
        /// </summary>
        public static explicit operator Seconds(Minutes minutes) => minutes._value.HasValue ? new Seconds(minutes._value.Value * Seconds.PerMinute) : Seconds.Invalid;

        private long? GetValue() => _value;
        private long? _value;

        /// <summary>
        /// new Minutes() leaves the value null, so it equals default(Minutes).
        /// </summary>
        public static readonly Minutes Invalid = new Minutes();
        private static readonly string InvalidString = "<Minutes.Invalid>";
    }
}
