using System;
using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

namespace MivoRia.Agent.Domain.ValueTypes.Tests
{
    /// <summary>
    /// Synthetic node (agent machine) id. Invalid is the default, which holds no value.
    /// </summary>
    [TypeConverter(typeof(IntegralValueObjectConverter<NodeId, int>))]
    public struct NodeId : IComparable<NodeId>
    {
        /// <summary>
        /// Any int is accepted, negative ones included.
        /// </summary>
        public NodeId(int value) { _value = value; }

        /// <summary>
        /// Invalid sorts before every id.
        /// </summary>
        public int CompareTo(NodeId other) => Nullable.Compare(_value, other._value);
        public override bool Equals(object obj) => obj is NodeId other && other == this;
        public override int GetHashCode() => _value.GetHashCode();
        public override string ToString() => _value.HasValue ? _value.Value.ToString() : InvalidString;

        public static bool operator ==(NodeId v1, NodeId v2) => v1._value == v2._value;
        public static bool operator !=(NodeId v1, NodeId v2) => v1._value != v2._value;

        /// <summary>
        /// Casting Invalid throws; there is no sentinel number.
        /// </summary>
        public static explicit operator int(NodeId id) => id._value ?? throw new InvalidCastException("NodeId is invalid");
        /// <summary>
        /// This widens through the int cast, so Invalid throws here too.
        /// </summary>
        public static explicit operator long(NodeId id) => (int)id;

        private int? GetValue() => _value;
        private readonly int? _value;

        /// <summary>
        /// default(NodeId) and Invalid are the same and compare equal.
        /// </summary>
        public static readonly NodeId Invalid = default;
        private static readonly string InvalidString = "<NodeId.Invalid>";
    }
}
