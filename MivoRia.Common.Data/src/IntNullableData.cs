/*
 * Holds an int that may be null and moves it between binary streams, database rows and
 * invariant-culture text. A database null or empty text stays null, and BinaryFileUtility's
 * nullable helpers carry null through binary round trips. Condense treats null as zero and
 * saturates at the int range.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core.IO;

namespace MivoRia.Common.Data
{
    public class IntNullableData : BaseData
    {
        public IntNullableData()
            : this(null)
        {
        }

        public IntNullableData(int? value)
            : base(value, typeof(int?))
        {
        }

        public override object Clone()
        {
            return new IntNullableData((int?)_value);
        }

        /// <summary>
        /// Only boxed ints are applied. Null starts from 0, and the long arithmetic means null plus
        /// int.MaxValue gives int.MaxValue while 5 plus int.MaxValue is clamped to int.MaxValue.
        /// </summary>
        public override void Condense(object value, bool increment)
        {
            if (value is int)
            {
                int newValue = (int)value;
                if (increment)
                {
                    this._value = (int)Math.Min(int.MaxValue, ((int?)this._value ?? 0) + (long)newValue);
                }
                else
                {
                    this._value = (int)Math.Max(int.MinValue, ((int?)this._value ?? 0) - (long)newValue);
                }
            }
        }

        public override void ReadBinary(BinaryReader reader)
        {
            _value = BinaryFileUtility.ReadNullableInt(reader);
        }

        /// <summary>
        /// No IsDBNull check is made here; ReadDBNullable keeps database nulls as null.
        /// </summary>
        public override void ReadDB(DbDataReader reader, int index)
        {
            _value = reader.GetInt32(index);
        }

        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            _value = reader.IsDBNull(index) ? null : (int?)reader.GetInt32(index);
        }

        public override void ReadText(string text)
        {
            _value = String.IsNullOrEmpty(text) ? null : (int?)Int32.Parse(text, CultureInfo.InvariantCulture);
        }

        public override void WriteBinary(BinaryWriter writer)
        {
            BinaryFileUtility.WriteNullable(writer, (int?)_value);
        }
    }
}
