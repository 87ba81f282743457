/*
 * Holds a float in the BaseData _value field, reads it from binary, from a database column or from
 * invariant-culture text, and writes it back to binary. Zero serves as its empty value.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.IO;

namespace MivoRia.Common.Data
{
    public class FloatData : BaseData
    {
        #region Properties

        /// <summary>
        /// A stored zero is reported as null.
        /// </summary>
        public override object ValueNullable { get => !_value.Equals(0f) ? _value : null; }

        #endregion

        #region Constructors

        public FloatData()
            : this(0f)
        {
        }

        public FloatData(float value)
            : base(value, value.GetType())
        {
        }

        #endregion

        #region Methods

        public override object Clone() => new FloatData((float)_value);

        /// <summary>
        /// Only a boxed float argument has any effect.
        /// </summary>
        public override void Condense(object value, bool increment)
        {
            if (value is float param)
            {
                // The sum is computed in double and clamped to the float range. float.MaxValue +
                // float.MaxValue therefore stays at float.MaxValue instead of becoming infinity.
                if (increment)
                    _value = (float)Math.Min(float.MaxValue, (double)(float)_value + param);
                else
                    _value = (float)Math.Max(float.MinValue, (double)(float)_value - param);
            }
        }

        public override void ReadBinary(BinaryReader reader) { _value = reader.ReadSingle(); }

        public override void ReadDB(DbDataReader reader, int index) { _value = reader.GetFloat(index); }

        /// <summary>
        /// A database NULL becomes 0f.
        /// </summary>
        public override void ReadDBNullable(DbDataReader reader, int index) { _value = !reader.IsDBNull(index) ? reader.GetFloat(index) : 0f; }

        public override void ReadText(String text)
        {
            // Null or empty text gives 0. Other text is parsed with the invariant culture.
            _value = !String.IsNullOrEmpty(text) ? float.Parse(text, CultureInfo.InvariantCulture) : 0f;
        }

        public override void WriteBinary(BinaryWriter writer) { writer.Write((float)_value); }

        #endregion
    }
}
