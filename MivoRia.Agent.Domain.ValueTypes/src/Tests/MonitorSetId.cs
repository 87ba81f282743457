using System;
using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

namespace MivoRia.Agent.Domain.ValueTypes.Tests
{
    /// <summary>
    /// Monitor set (group) number 0..255. Every byte is a valid set, so Invalid is the default,
    /// which holds no value.
    /// </summary>
    [TypeConverter(typeof(IntegralValueObjectConverter<MonitorSetId, byte>))]
    public struct MonitorSetId : IComparable<MonitorSetId>
    {
        public MonitorSetId(byte value) { _value = value; }

        public int CompareTo(MonitorSetId other) => Compare(this, other);
        public override bool Equals(object obj) => obj is MonitorSetId other && other == this;
        /// <summary>
        /// Invalid and set 0 share hash 0 but are not equal.
        /// </summary>
        public override int GetHashCode() => _value.GetHashCode();
        public override string ToString() => _value.HasValue ? _value.Value.ToString() : InvalidString;

        /// <summary>
        /// Equality goes through Compare, so Invalid == Invalid holds and Invalid != set 0.
        /// </summary>
        public static bool operator ==(MonitorSetId v1, MonitorSetId v2) => Compare(v1, v2) == 0;
        public static bool operator !=(MonitorSetId v1, MonitorSetId v2) => Compare(v1, v2) != 0;
        /// <summary>
        /// Invalid is less than every set, so Invalid &lt; set 0 is true.
        /// </summary>
        public static bool operator <(MonitorSetId v1, MonitorSetId v2) => Compare(v1, v2) < 0;
        public static bool operator >(MonitorSetId v1, MonitorSetId v2) => Compare(v1, v2) > 0;

        public static explicit operator byte(MonitorSetId id) => id._value ?? throw new InvalidCastException("MonitorSetId is invalid");
        /// <summary>
        /// Both wider casts go through the byte cast, so Invalid throws rather than giving 0.
        /// </summary>
        public static explicit operator int(MonitorSetId id) => (byte)id;
        public static explicit operator long(MonitorSetId id) => (byte)id;

        /// <summary>
        /// Invalid sorts before every set.
        /// </summary>
        private static int Compare(MonitorSetId v1, MonitorSetId v2) => Nullable.Compare(v1._value, v2._value);

        private byte? GetValue() => _value;
        private readonly byte? _value;

        public static readonly MonitorSetId Invalid = default;
        private static readonly string InvalidString = "<MonitorSetId.Invalid>";
    }
}
