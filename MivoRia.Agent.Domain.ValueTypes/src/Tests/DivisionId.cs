/*
 * Wraps a 64-bit division number as an ordered, equatable value whose Invalid value is the
 * default, so zero and Invalid are the same value. IntegralValueObjectConverter creates it through
 * the Int64 constructor and reads it through GetValue by reflection.
 */
using System;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

namespace MivoRia.Agent.Domain.ValueTypes.Tests
{
    [System.ComponentModel.TypeConverter(typeof(IntegralValueObjectConverter<DivisionId, Int64>))]
	public struct DivisionId
	{
		public DivisionId(Int64 value)
		{
			this._Value = value;
		}

        public override bool Equals(object obj) { return (obj is DivisionId) && (((DivisionId)obj) == this); }
        public override int GetHashCode() { return this._Value.GetHashCode(); }
        /// <summary>
        /// Because Invalid holds zero, new DivisionId(0).ToString() returns the marker string
        /// rather than "0".
        /// </summary>
        public override string ToString() { return (_Value != Invalid._Value) ? _Value.ToString() : InvalidString; }

        public static bool operator ==(DivisionId v1, DivisionId v2) { return Compare(v1, v2) == 0; }
        public static bool operator !=(DivisionId v1, DivisionId v2) { return Compare(v1, v2) != 0; }
        public static bool operator < (DivisionId v1, DivisionId v2) { return Compare(v1, v2) < 0; }
        public static bool operator <=(DivisionId v1, DivisionId v2) { return Compare(v1, v2) <= 0; }
        public static bool operator > (DivisionId v1, DivisionId v2) { return Compare(v1, v2) > 0; }
        public static bool operator >=(DivisionId v1, DivisionId v2) { return Compare(v1, v2) >= 0; }

        public static explicit operator Int64(DivisionId id)
        {
            return id._Value;
        }

        private static int Compare(DivisionId v1, DivisionId v2) => v1._Value == v2._Value ? 0 : v1._Value > v2._Value ? 1 : -1;

        private Int64 _Value { get; set; }

		private Int64 GetValue() => _Value;

		/// <summary>
		/// Left at its default, this field holds zero, so converting any zero-valued DivisionId to
		/// a number through the converter throws InvalidCastException.
		/// </summary>
		public static readonly DivisionId Invalid;
        private static readonly string InvalidString = "<DivisionId.Invalid>";
    }
}
