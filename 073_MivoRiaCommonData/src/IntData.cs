/*
 * Holds an int in the BaseData _value field, reads it from binary, from a database column or from
 * invariant-culture text, and writes it back to binary. Zero serves as its empty value.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.IO;

namespace MivoRia.Common.Data
{
    public class IntData : BaseData
    {
        #region Properties

        /// <summary>
        /// A stored zero is reported as null.
        /// </summary>
        public override object ValueNullable { get => !_value.Equals(0) ? _value : null; }

        #endregion

        #region Constructors

        public IntData()
            : this(0)
        {
        }

        public IntData(int value)
            : base(value, value.GetType())
        {
        }

        #endregion

        #region Methods

        public override object Clone() => new IntData((int)_value);

        /// <summary>
        /// Only a boxed int argument has any effect.
        /// </summary>
        public override void Condense(object value, bool increment)
        {
            if (value is int param)
            {
                // The sum is computed in long and clamped to the int range, so int.MaxValue + 1
                // stays int.MaxValue and int.MinValue - 1 stays int.MinValue instead of wrapping
                // around.
                if (increment)
                    _value = (int)Math.Min(int.MaxValue, (long)(int)_value + param);
                else
                    _value = (int)Math.Max(int.MinValue, (long)(int)_value - param);
            }
        }

        public override void ReadBinary(BinaryReader reader) { _value = reader.ReadInt32(); }

        public override void ReadDB(DbDataReader reader, int index) { _value = reader.GetInt32(index); }

        /// <summary>
        /// A database NULL becomes 0.
        /// </summary>
        public override void ReadDBNullable(DbDataReader reader, int index) { _value = !reader.IsDBNull(index) ? reader.GetInt32(index) : 0; }

        public override void ReadText(String text)
        {
            // Null or empty text gives 0. Text that is not an integer, such as "1.5", makes
            // int.Parse throw.
            _value = !String.IsNullOrEmpty(text) ? int.Parse(text, CultureInfo.InvariantCulture) : 0;
        }

        public override void WriteBinary(BinaryWriter writer) { writer.Write((int)_value); }

        #endregion
    }
}
