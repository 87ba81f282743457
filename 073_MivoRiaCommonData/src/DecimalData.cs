/*
 * Holds a decimal in the BaseData _value field, reads it from binary, from a database column or
 * from invariant-culture text, and writes it back to binary. Zero serves as its empty value.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.IO;

namespace MivoRia.Common.Data
{
    public class DecimalData : BaseData
    {
        #region Properties

        /// <summary>
        /// Zero is reported as null, so a stored 0 and a missing value look the same to callers.
        /// </summary>
        public override object ValueNullable { get => !_value.Equals(Decimal.Zero) ? _value : null; }

        #endregion

        #region Constructors

        public DecimalData()
            : this(Decimal.Zero)
        {
        }

        public DecimalData(Decimal value)
            : base(value, value.GetType())
        {
        }

        #endregion

        #region Methods

        public override object Clone() => new DecimalData((decimal)_value);

        /// <summary>
        /// Adds or subtracts only when the argument is a boxed decimal; any other type is ignored.
        /// Decimal overflow throws OverflowException.
        /// </summary>
        public override void Condense(object value, bool increment)
        {
            if (value is decimal param)
            {
                if (increment)
                    _value = (decimal)_value + param;
                else
                    _value = (decimal)_value - param;
            }
        }

        public override void ReadBinary(BinaryReader reader) { _value = reader.ReadDecimal(); }

        public override void ReadDB(DbDataReader reader, int index) { _value = reader.GetDecimal(index); }

        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            // A database NULL becomes zero.
            _value = !reader.IsDBNull(index) ? reader.GetDecimal(index) : Decimal.Zero;
        }

        public override void ReadText(String text)
        {
            // Null or empty text gives zero. Other text is parsed with the invariant culture, so
            // "1.5" is accepted and "1,5" is not read as one and a half.
            _value = !String.IsNullOrEmpty(text)
                ? Decimal.Parse(text, CultureInfo.InvariantCulture)
                : Decimal.Zero;
        }

        public override void WriteBinary(BinaryWriter writer) { writer.Write((Decimal)_value); }

        #endregion
    }
}
