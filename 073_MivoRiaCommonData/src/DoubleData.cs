/*
 * Holds a double in the BaseData _value field, reads it from binary, from a database column or
 * from invariant-culture text, and writes it back to binary. Zero serves as its empty value.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.IO;

namespace MivoRia.Common.Data
{
    public class DoubleData : BaseData
    {
        #region Properties

        /// <summary>
        /// Both 0 and -0 equal 0d, so either one is reported as null.
        /// </summary>
        public override object ValueNullable { get => !_value.Equals(0d) ? _value : null; }

        #endregion

        #region Constructors

        public DoubleData()
            : this(0d)
        {
        }

        public DoubleData(Double value)
            : base(value, typeof(Double))
        {
        }

        #endregion

        #region Methods

        public override object Clone() => new DoubleData((double)_value);

        /// <summary>
        /// Adds or subtracts only when the argument is a boxed double. Overflow follows double
        /// arithmetic and gives infinity instead of throwing.
        /// </summary>
        public override void Condense(object value, bool increment)
        {
            if (value is double param)
            {
                if (increment)
                    _value = (double)_value + param;
                else
                    _value = (double)_value - param;
            }
        }

        public override void ReadBinary(BinaryReader reader) { _value = reader.ReadDouble(); }

        public override void ReadDB(DbDataReader reader, int index) { _value = reader.GetDouble(index); }

        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            // A database NULL becomes 0.
            _value = !reader.IsDBNull(index) ? reader.GetDouble(index) : 0d;
        }

        public override void ReadText(String text)
        {
            // Null or empty text gives 0. Other text is parsed with the invariant culture, so '.'
            // is the decimal point.
            _value = !String.IsNullOrEmpty(text) ? Double.Parse(text, CultureInfo.InvariantCulture) : 0d;
        }

        public override void WriteBinary(BinaryWriter writer) { writer.Write((Double)_value); }

        #endregion
    }
}
