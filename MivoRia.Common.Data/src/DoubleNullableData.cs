/*
 * Holds a double that may be null and moves it between binary streams, database rows and
 * invariant-culture text. A database null or empty text stays null, and Condense treats null as
 * zero. Binary output goes through BinaryFileUtility's nullable helpers so that null survives a
 * round trip.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core.IO;

namespace MivoRia.Common.Data
{
    public class DoubleNullableData : BaseData
    {
        public DoubleNullableData()
            : this(null)
        {
        }

        public DoubleNullableData(double? value)
            : base(value, typeof(double?))
        {
        }

        public override object Clone()
        {
            return new DoubleNullableData((double?)_value);
        }

        /// <summary>
        /// A null value starts from 0, so null minus 2.0 gives -2.0; only boxed doubles are
        /// applied.
        /// </summary>
        public override void Condense(object value, bool increment)
        {
            if (value is double)
            {
                double newValue = (double)value;
                if (increment)
                {
                    this._value = ((double?)this._value ?? 0) + newValue;
                }
                else
                {
                    this._value = ((double?)this._value ?? 0) - newValue;
                }
            }
        }

        public override void ReadBinary(BinaryReader reader)
        {
            _value = BinaryFileUtility.ReadNullableDouble(reader);
        }

        /// <summary>
        /// No IsDBNull check is made here; ReadDBNullable keeps database nulls as null.
        /// </summary>
        public override void ReadDB(DbDataReader reader, int index)
        {
            _value = reader.GetDouble(index);
        }

        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            _value = reader.IsDBNull(index) ? null : (double?)reader.GetDouble(index);
        }

        public override void ReadText(string text)
        {
            _value = String.IsNullOrEmpty(text) ? null : (double?)Double.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Must match BinaryFileUtility.ReadNullableDouble in ReadBinary, which reads this layout
        /// back.
        /// </summary>
        public override void WriteBinary(BinaryWriter writer)
        {
            BinaryFileUtility.WriteNullable(writer, (double?)_value);
        }
    }
}
