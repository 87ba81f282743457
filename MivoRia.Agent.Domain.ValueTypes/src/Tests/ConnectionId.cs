/*
 * Wraps a 16-bit connection number in a struct with value equality, ordering, an offset operator
 * and a reserved Invalid value of -1. IntegralValueObjectConverter builds it through the short
 * constructor and reads it back through the private GetValue method by reflection.
 */
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;
using System.ComponentModel;

namespace MivoRia.Agent.Domain.ValueTypes.Tests
{
    [TypeConverter(typeof(IntegralValueObjectConverter<ConnectionId, short>))]
    public struct ConnectionId
    {
        public override bool Equals(object obj) { return (obj is ConnectionId) && (((ConnectionId)obj) == this); }
        public override int GetHashCode() { return this._value.GetHashCode(); }
        /// <summary>
        /// Only the value -1 prints as the Invalid marker string, and IntegralValueObjectConverter
        /// compares incoming strings against this text to recover Invalid.
        /// </summary>
        public override string ToString() { return (_value != Invalid._value) ? _value.ToString() : InvalidString; }

        /// <summary>
        /// The sum is narrowed back to short, so Zero + (-1) yields Invalid, and in an unchecked
        /// context 32767 + 1 wraps to -32768.
        /// </summary>
        public static ConnectionId operator +(ConnectionId v1, short v2) { return new ConnectionId((short)(v1._value + v2)); }
        public static bool operator ==(ConnectionId v1, ConnectionId v2) { return Compare(v1, v2) == 0; }
        public static bool operator !=(ConnectionId v1, ConnectionId v2) { return Compare(v1, v2) != 0; }
        public static bool operator < (ConnectionId v1, ConnectionId v2) { return Compare(v1, v2) < 0; }
        public static bool operator <=(ConnectionId v1, ConnectionId v2) { return Compare(v1, v2) <= 0; }
        public static bool operator > (ConnectionId v1, ConnectionId v2) { return Compare(v1, v2) > 0; }
        public static bool operator >=(ConnectionId v1, ConnectionId v2) { return Compare(v1, v2) >= 0; }

        public static explicit operator short(ConnectionId id)
        {
            return id._value;
        }

        public ConnectionId(short value) { _value = value; }

        public static readonly ConnectionId Invalid = new ConnectionId(-1);
        public static readonly ConnectionId Zero = new ConnectionId(0);

        private static int Compare(ConnectionId v1, ConnectionId v2) => v1._value == v2._value ? 0 : v1._value > v2._value ? 1 : -1;

        /// <summary>
        /// IntegralValueObjectConverter finds this method by its name among non-public instance
        /// methods, so renaming or removing it breaks conversion to numbers.
        /// </summary>
        private short GetValue() => _value;
        private short _value;
        private static readonly string InvalidString = "<ConnectionId.Invalid>";
    }
}
