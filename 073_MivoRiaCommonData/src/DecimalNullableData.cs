/*
 * Holds a nullable decimal in the BaseData _value field. Unlike DecimalData, it keeps null as null
 * across database and text reads and uses the BinaryFileUtility nullable helpers for binary input
 * and output.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core.IO;

namespace MivoRia.Common.Data
{
    public class DecimalNullableData : BaseData
    {
        #region Constructors

        public DecimalNullableData()
            : this(default)
        {
        }

        public DecimalNullableData(Decimal? value)
            : base(value, typeof(Decimal?))
        {
        }

        #endregion

        #region Methods

        public override object Clone() => new DecimalNullableData((decimal?)_value);

        /// <summary>
        /// Null counts as zero, so null incremented by 2.5 becomes 2.5. Arguments that are not
        /// decimals are ignored.
        /// </summary>
        public override void Condense(object value, bool increment)
        {
            if (value is decimal param)
            {
                if (increment)
                    _value = ((decimal?)_value).GetValueOrDefault() + param;
                else
                    _value = ((decimal?)_value).GetValueOrDefault() - param;
            }
        }

        /// <summary>
        /// The binary layout is defined by BinaryFileUtility and WriteNullable, so ReadBinary must
        /// read what WriteBinary wrote.
        /// </summary>
        public override void ReadBinary(BinaryReader reader) { _value = BinaryFileUtility.ReadNullableDecimal(reader); }

        public override void ReadDB(DbDataReader reader, int index) { _value = reader.GetDecimal(index); }

        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            _value = !reader.IsDBNull(index) ? reader.GetDecimal(index) : null;
        }

        public override void ReadText(String text)
        {
            // Empty text gives null rather than zero.
            _value = !String.IsNullOrEmpty(text)
                ? Decimal.Parse(text, CultureInfo.InvariantCulture)
                : null;
        }

        public override void WriteBinary(BinaryWriter writer) { writer.WriteNullable((decimal?)_value); }

        #endregion
    }
}
