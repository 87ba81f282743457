using System;
using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

namespace MivoRia.Agent.Domain.ValueTypes.Tests
{
    /// <summary>
    /// Synthetic location (node site) id. Invalid is the default, which holds no value.
    /// </summary>
    [TypeConverter(typeof(IntegralValueObjectConverter<LocationId, long>))]
    public struct LocationId : IComparable<LocationId>
    {
        /// <summary>
        /// Any long is accepted, negative ones included.
        /// </summary>
        public LocationId(long value) { _value = value; }

        /// <summary>
        /// Invalid sorts before every id.
        /// </summary>
        public int CompareTo(LocationId other) => Nullable.Compare(_value, other._value);
        public override bool Equals(object obj) => obj is LocationId other && other == this;
        public override int GetHashCode() => _value.GetHashCode();
        public override string ToString() => _value.HasValue ? _value.Value.ToString() : InvalidString;

        public static bool operator ==(LocationId v1, LocationId v2) => v1._value == v2._value;
        public static bool operator !=(LocationId v1, LocationId v2) => v1._value != v2._value;

        /// <summary>
        /// Casting Invalid throws; there is no sentinel number.
        /// </summary>
        public static explicit operator long(LocationId id) => id._value ?? throw new InvalidCastException("LocationId is invalid");

        private long? GetValue() => _value;
        private readonly long? _value;

        /// <summary>
        /// Two Invalid ids compare equal, because the lifted == treats two nulls as equal.
        /// </summary>
        public static readonly LocationId Invalid = default;
        private static readonly string InvalidString = "<LocationId.Invalid>";
    }
}
