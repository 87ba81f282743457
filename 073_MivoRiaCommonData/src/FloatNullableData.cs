/*
 * Holds a nullable float in the BaseData _value field. It keeps null across database and text
 * reads and uses the BinaryFileUtility nullable helpers for binary input and output.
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
        #region Properties

        /// <summary>
        /// Both null and zero are reported as null.
        /// </summary>
        public override object ValueNullable { get => _value != null && !_value.Equals(0f) ? _value : null; }

        #endregion

        #region Constructors

        public FloatNullableData()
            : this(default)
        {
        }

        public FloatNullableData(float? value)
            : base(value, typeof(float?))
        {
        }

        #endregion

        #region Methods

        public override object Clone() => new FloatNullableData((float?)_value);

        /// <summary>
        /// Only a boxed float argument has any effect.
        /// </summary>
        public override void Condense(object value, bool increment)
        {
            if (value is float param)
            {
                // Null counts as 0, and the result is computed in double and clamped to the float
                // range. Null decremented by 1.5 gives -1.5, and float.MinValue decremented by
                // float.MaxValue stays at float.MinValue.
                if (increment)
                    _value = (float)Math.Min(float.MaxValue, (double)((float?)_value ?? 0) + param);
                else
                    _value = (float)Math.Max(float.MinValue, (double)((float?)_value ?? 0) - param);
            }
        }

        public override void ReadBinary(BinaryReader reader) { _value = BinaryFileUtility.ReadNullableFloat(reader); }

        public override void ReadDB(DbDataReader reader, int index) { _value = reader.GetFloat(index); }

        /// <summary>
        /// A database NULL stays null.
        /// </summary>
        public override void ReadDBNullable(DbDataReader reader, int index) { _value = !reader.IsDBNull(index) ? reader.GetFloat(index) : null; }

        public override void ReadText(String text)
        {
            // Empty text gives null. Other text is parsed with the invariant culture.
            _value = !String.IsNullOrEmpty(text) ? float.Parse(text, CultureInfo.InvariantCulture) : null;
        }

        public override void WriteBinary(BinaryWriter writer) { writer.WriteNullable((float?)_value); }

        #endregion
    }
}
