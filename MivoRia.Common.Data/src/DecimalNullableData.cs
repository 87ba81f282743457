/*
 * Holds a decimal that may be null and moves it between binary streams, database rows and
 * invariant-culture text. Unlike DecimalData, a database null or empty text stays null instead of
 * becoming zero. Condense treats a null value as zero before adding or subtracting.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;

namespace MivoRia.Common.Data
{
    public class DecimalNullableData : BaseData
    {
        public DecimalNullableData()
            : this(null)
        {
        }

        public DecimalNullableData(decimal? value)
            : base(value, typeof(decimal?))
        {
        }

        public override object Clone()
        {
            return new DecimalNullableData((decimal?)_value);
        }

        /// <summary>
        /// Null counts as zero, so null incremented by 3M becomes 3M; values that are not boxed
        /// decimals are ignored.
        /// </summary>
        public override void Condense(object value, bool increment)
        {
            if (value is decimal)
            {
                decimal newValue = (decimal)value;
                if (increment)
                {
                    this._value = ((decimal?)this._value).GetValueOrDefault() + newValue;
                }
                else
                {
                    this._value = ((decimal?)this._value).GetValueOrDefault() - newValue;
                }
            }
        }

        /// <summary>
        /// The null marker layout belongs to BinaryFileUtility, so this must stay paired with
        /// WriteNullable in WriteBinary.
        /// </summary>
        public override void ReadBinary(BinaryReader reader)
        {
            _value = BinaryFileUtility.ReadNullableDecimal(reader);
        }

        /// <summary>
        /// No IsDBNull check is made, so after this returns the stored value is never null.
        /// </summary>
        public override void ReadDB(DbDataReader reader, int index)
        {
            _value = reader.GetDecimal(index);
        }

        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            _value = reader.IsDBNull(index) ? null : (decimal?)reader.GetDecimal(index);
        }

        public override void ReadText(string text)
        {
            _value = String.IsNullOrEmpty(text) ? null : (decimal?)Decimal.Parse(text, CultureInfo.InvariantCulture);
        }

        public override void WriteBinary(BinaryWriter writer)
        {
            BinaryFileUtility.WriteNullable(writer, (decimal?)_value);
        }
    }
}
