/*
 * Holds a nullable double in the BaseData _value field. It keeps null as null across database and
 * text reads and uses the BinaryFileUtility nullable helpers for binary input and output.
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
        #region Constructors

        public DoubleNullableData()
            : this(default)
        {
        }

        public DoubleNullableData(Double? value)
            : base(value, typeof(Double?))
        {
        }

        #endregion

        #region Methods

        public override object Clone() => new DoubleNullableData((double?)_value);

        /// <summary>
        /// Null counts as 0, so null decremented by 1.5 becomes -1.5. Arguments that are not
        /// doubles are ignored.
        /// </summary>
        public override void Condense(object value, bool increment)
        {
            if (value is double param)
            {
                if (increment)
                    _value = ((double?)_value ?? 0) + param;
                else
                    _value = ((double?)_value ?? 0) - param;
            }
        }

        public override void ReadBinary(BinaryReader reader) { _value = BinaryFileUtility.ReadNullableDouble(reader); }

        public override void ReadDB(DbDataReader reader, int index) { _value = reader.GetDouble(index); }

        /// <summary>
        /// A database NULL stays null instead of becoming 0.
        /// </summary>
        public override void ReadDBNullable(DbDataReader reader, int index) { _value = !reader.IsDBNull(index) ? reader.GetDouble(index) : null; }

        public override void ReadText(String text)
        {
            // Empty text gives null. Other text is parsed with the invariant culture.
            _value = !String.IsNullOrEmpty(text) ? Double.Parse(text, CultureInfo.InvariantCulture) : null;
        }

        public override void WriteBinary(BinaryWriter writer) { writer.WriteNullable((Double?)_value); }

        #endregion
    }
}
