/*
 * Holds a float that may be null and moves it between binary streams, database rows and
 * invariant-culture text. A database null or empty text stays null, and ValueNullable reports both
 * null and zero as null. Condense treats null as zero and clamps the result to the float range.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core.IO;

namespace MivoRia.Common.Data
{
    public class FloatNullableData : BaseData
    {
        public FloatNullableData()
            : this(null)
        {
        }

        public FloatNullableData(float? value)
            : base(value, typeof(float?))
        {
        }

        /// <summary>
        /// The null check comes first so Equals is never called on a null _value.
        /// </summary>
        public override object ValueNullable
        {
            get
            {
                if (_value == null || _value.Equals((float)0))
                {
                    return null;
                }
                return _value;
            }
        }

        public override object Clone()
        {
            return new FloatNullableData((float?)_value);
        }

        public override void Condense(object value, bool increment)
        {
            if (value is float)
            {
                float newValue = (float)value;
                // Null starts from 0 and the sum is computed in double; null plus float.MaxValue
                // gives float.MaxValue, and any larger total is clamped there rather than becoming
                // infinity.
                if (increment)
                {
                    // Avoid overflow issues.
                    this._value = (float)Math.Min(float.MaxValue, ((float?)this._value ?? 0) + (double)newValue);
                }
                else
                {
                    this._value = (float)Math.Max(float.MinValue, ((float?)this._value ?? 0) - (double)newValue);
                }
            }
        }

        public override void ReadBinary(BinaryReader reader)
        {
            // Paired with WriteNullable in WriteBinary, which writes the layout this reads back.
            _value = BinaryFileUtility.ReadNullableFloat(reader);
        }

        public override void ReadDB(DbDataReader reader, int index)
        {
            _value = reader.GetFloat(index);
        }

        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            _value = reader.IsDBNull(index) ? null : (float?)reader.GetFloat(index);
        }

        public override void ReadText(string text)
        {
            _value = String.IsNullOrEmpty(text) ? null : (float?)Single.Parse(text, CultureInfo.InvariantCulture);
        }

        public override void WriteBinary(BinaryWriter writer)
        {
            BinaryFileUtility.WriteNullable(writer, (float?)_value);
        }
    }
}
