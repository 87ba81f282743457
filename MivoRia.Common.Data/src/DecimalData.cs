/*
 * Holds a single decimal in the base class's _value slot and moves it between binary streams,
 * database rows and invariant-culture text. A database null or empty text is read as zero, and
 * ValueNullable turns zero back into null. Condense adds or subtracts decimals from the stored
 * value.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.IO;

namespace MivoRia.Common.Data
{
    public class DecimalData : BaseData
    {
        public DecimalData()
            : this(decimal.Zero)
        {
        }

        public DecimalData(decimal value)
            : base(value, value.GetType())
        {
        }

        /// <summary>
        /// A stored 0M is reported as null and 2.5M as a boxed 2.5, so zero and a missing value
        /// look the same through this property.
        /// </summary>
        public override object ValueNullable
        {
            get
            {
                if (_value.Equals(decimal.Zero))
                {
                    return null;
                }
                return _value;
            }
        }

        public override object Clone()
        {
            return new DecimalData((decimal)_value);
        }

        /// <summary>
        /// Only boxed decimals are applied; any other type, including null, leaves the value
        /// unchanged. Decimal arithmetic throws OverflowException past its range.
        /// </summary>
        public override void Condense(object value, bool increment)
        {
            if (value is decimal)
            {
                decimal newValue = (decimal)value;
                if (increment)
                {
                    this._value = (decimal)this._value + newValue;
                }
                else
                {
                    this._value = (decimal)this._value - newValue;
                }
            }
        }

        public override void ReadBinary(BinaryReader reader)
        {
            _value = reader.ReadDecimal();
        }

        /// <summary>
        /// No IsDBNull check is made here; ReadDBNullable is the variant for columns that can hold
        /// null.
        /// </summary>
        public override void ReadDB(DbDataReader reader, int index)
        {
            _value = reader.GetDecimal(index);
        }

        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            _value = (!reader.IsDBNull(index)) ? reader.GetDecimal(index) : 0M;
        }

        public override void ReadText(string text)
        {
            _value = (!String.IsNullOrEmpty(text)) ? Decimal.Parse(text, CultureInfo.InvariantCulture) : 0M;
        }

        public override void WriteBinary(BinaryWriter writer)
        {
            writer.Write((decimal)_value);
        }
    }
}
