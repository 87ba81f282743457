/*
 * Holds a single double and moves it between binary streams, database rows and invariant-culture
 * text. A database null or empty text is read as 0.0, and ValueNullable maps 0.0 back to null.
 * Condense adds or subtracts doubles without clamping.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.IO;

namespace MivoRia.Common.Data
{
    public class DoubleData : BaseData
    {
        public DoubleData()
            : this(0.0)
        {
        }

        public DoubleData(double value)
            : base(value, value.GetType())
        {
        }

        /// <summary>
        /// Both 0.0 and -0.0 compare equal to the boxed zero and are reported as null; NaN is
        /// returned as it is.
        /// </summary>
        public override object ValueNullable
        {
            get
            {
                if (_value.Equals((double)0))
                {
                    return null;
                }
                return _value;
            }
        }

        public override object Clone()
        {
            return new DoubleData((double)_value);
        }

        /// <summary>
        /// Overflow follows IEEE rules, so double.MaxValue plus double.MaxValue becomes positive
        /// infinity instead of throwing; non-double inputs are ignored.
        /// </summary>
        public override void Condense(object value, bool increment)
        {
            if (value is double)
            {
                double newValue = (double)value;
                if (increment)
                {
                    this._value = (double)this._value + newValue;
                }
                else
                {
                    this._value = (double)this._value - newValue;
                }
            }
        }

        public override void ReadBinary(BinaryReader reader)
        {
            _value = reader.ReadDouble();
        }

        public override void ReadDB(DbDataReader reader, int index)
        {
            _value = reader.GetDouble(index);
        }

        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            _value = (!reader.IsDBNull(index)) ? reader.GetDouble(index) : 0.0;
        }

        /// <summary>
        /// Parsing uses the invariant culture, so "1.5" reads as 1.5 whatever the thread's culture.
        /// </summary>
        public override void ReadText(string text)
        {
            _value = (!String.IsNullOrEmpty(text)) ? Double.Parse(text, CultureInfo.InvariantCulture) : 0.0;
        }

        public override void WriteBinary(BinaryWriter writer)
        {
            writer.Write((double)_value);
        }
    }
}
