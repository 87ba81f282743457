/*
 * Wraps a byte count as a comparable value type whose default instance stands for invalid, and
 * registers the integral value-object converter for int conversion. Equality, ordering, hashing
 * and text all come from the nullable inner value, so a null value acts as one shared invalid
 * state that every default-constructed Bytes equals.
 */
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;
using System.ComponentModel;

namespace MivoRia.Agent.Domain.ValueTypes.General {
    [TypeConverter(typeof(IntegralValueObjectConverter<Bytes,int>))]
    public struct Bytes {
        private static readonly string InvalidString = "<Bytes.Invalid>";
        /// <summary>
        /// Never assigned, so it is the default struct with a null value; any Bytes made without
        /// the constructor equals it.
        /// </summary>
        public static readonly Bytes Invalid;
        private int? _Value { get; set; }

        public Bytes(int value) {
            _Value = value;
        }

        public override bool Equals(object obj) {
            return obj is Bytes && (Bytes) obj == this;
        }

        public override int GetHashCode() {
            return _Value.GetHashCode();
        }

        public override string ToString() {
            // A null value prints the marker; otherwise the number itself, e.g. new Bytes(512)
            // prints 512.
            return _Value == Invalid._Value ? InvalidString : $"{_Value}";
        }

        public static bool operator ==(Bytes v1, Bytes v2) {
            return Compare(v1, v2) == 0;
        }

        public static bool operator !=(Bytes v1, Bytes v2) {
            return Compare(v1, v2) != 0;
        }

        public static bool operator <(Bytes v1, Bytes v2) {
            return Compare(v1, v2) < 0;
        }

        public static bool operator <=(Bytes v1, Bytes v2) {
            return Compare(v1, v2) <= 0;
        }

        public static bool operator >(Bytes v1, Bytes v2) {
            return Compare(v1, v2) > 0;
        }

        public static bool operator >=(Bytes v1, Bytes v2) {
            return Compare(v1, v2) >= 0;
        }

        public static explicit operator int(Bytes bytes) {
            // Invalid maps to -1; any other instance yields its stored number.
            return bytes == Invalid ? -1 : bytes._Value.Value;
        }

        private static int Compare(Bytes v1, Bytes v2) {
            // Null sorts below every number: comparing Invalid with new Bytes(0) gives null > 0
            // false and v2 not null, so -1; swapped, v2 is null, so +1.
            return v1._Value == v2._Value ? 0 : v1._Value > v2._Value || v2._Value == null ? +1 : -1;
        }

        private int? GetValue()
        {
            return _Value;
        }

    }
}
