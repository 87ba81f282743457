/*
 * Holds a single float and moves it between binary streams, database rows and invariant-culture
 * text. A database null or empty text reads as 0, and ValueNullable reports 0 as null. Condense
 * accumulates floats with the result clamped to the float range.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.IO;

namespace MivoRia.Common.Data
{
    public class FloatData : BaseData
    {
        public FloatData()
            : this(0.0f)
        {
        }

        public FloatData(float value)
            : base(value, value.GetType())
        {
        }

        /// <summary>
        /// The zero is cast to float because Single.Equals(object) returns false for a boxed int or
        /// double.
        /// </summary>
        public override object ValueNullable
        {
            get
            {
                if (_value.Equals((float)0))
                {
                    return null;
                }
                return _value;
            }
        }

        public override object Clone()
        {
            return new FloatData((float)_value);
        }

        public override void Condense(object value, bool increment)
        {
            if (value is float)
            {
                float newValue = (float)value;
                // The sum is taken in double, so float.MaxValue plus float.MaxValue gives about
                // 6.8e38, which Math.Min brings back to float.MaxValue instead of the float
                // becoming infinity.
                if (increment)
                {
                    // Avoid overflow issues.
                    this._value = (float)Math.Min(float.MaxValue, (float)this._value + (double)newValue);
                }
                else
                {
                    // Subtraction is clamped the same way at float.MinValue.
                    this._value = (float)Math.Max(float.MinValue, (float)this._value - (double)newValue);
                }
            }
        }

        public override void ReadBinary(BinaryReader reader)
        {
            _value = reader.ReadSingle();
        }

        public override void ReadDB(DbDataReader reader, int index)
        {
            _value = reader.GetFloat(index);
        }

        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            _value = (!reader.IsDBNull(index)) ? reader.GetFloat(index) : 0.0F;
        }

        public override void ReadText(string text)
        {
            _value = (!String.IsNullOrEmpty(text)) ? Single.Parse(text, CultureInfo.InvariantCulture) : 0.0F;
        }

        public override void WriteBinary(BinaryWriter writer)
        {
            writer.Write((float)_value);
        }
    }
}
