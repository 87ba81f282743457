/*
 * Holds a single int and moves it between binary streams, database rows and invariant-culture
 * text. A database null or empty text reads as 0, and ValueNullable reports 0 as null. Condense
 * adds or subtracts ints with the result saturating at the int range.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.IO;

namespace MivoRia.Common.Data
{
    public class IntData : BaseData
    {
        public IntData()
            : this(0)
        {
        }

        public IntData(int value)
            : base(value, value.GetType())
        {
        }

        /// <summary>
        /// A stored 0 returns null and 7 returns a boxed 7, so zero and missing look the same to
        /// callers of this property.
        /// </summary>
        public override object ValueNullable
        {
            get
            {
                if (_value.Equals(0))
                {
                    return null;
                }
                return _value;
            }
        }

        public override object Clone()
        {
            return new IntData((int)_value);
        }

        public override void Condense(object value, bool increment)
        {
            if (value is int)
            {
                int newValue = (int)value;
                if (increment)
                {
                    // The sum is taken in long so it cannot wrap: int.MaxValue plus 1 is
                    // 2147483648, and Math.Min returns int.MaxValue.
                    this._value = (int)Math.Min(int.MaxValue, (int)this._value + (long)newValue);
                }
                else
                {
                    // Subtraction saturates the same way, so int.MinValue minus 1 stays
                    // int.MinValue.
                    this._value = (int)Math.Max(int.MinValue, (int)this._value - (long)newValue);
                }
            }
        }

        public override void ReadBinary(BinaryReader reader)
        {
            _value = reader.ReadInt32();
        }

        public override void ReadDB(DbDataReader reader, int index)
        {
            _value = reader.GetInt32(index);
        }

        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            _value = (!reader.IsDBNull(index)) ? reader.GetInt32(index) : 0;
        }

        public override void ReadText(string text)
        {
            _value = (!String.IsNullOrEmpty(text)) ? Int32.Parse(text, CultureInfo.InvariantCulture) : 0;
        }

        public override void WriteBinary(BinaryWriter writer)
        {
            writer.Write((int)_value);
        }
    }
}
