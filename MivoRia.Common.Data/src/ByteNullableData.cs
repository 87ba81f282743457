using System;
using System.Data.Common;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core.IO;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// This object holds an Nullable<byte>.
    /// </summary>
    public class ByteNullableData : BaseData
    {
        public ByteNullableData()
            : this(null)
        {
        }

        /// <summary>
        /// This constructor sets the Nullable<byte> with param <param name="value"/>.
        /// </summary>
        /// <param name="value"></param>
        public ByteNullableData(Byte? value)
            : base(value, typeof(Byte?))
        {
        }

        /// <summary>
        /// This method clones this Nullable<byte>.
        /// </summary>
        /// <returns></returns>
        public override Object Clone()
        {
            return new ByteNullableData((Byte?)_value);
        }

        /// <summary>
        /// This method read and adds/subtracts the Nullable<byte> in param <param name="value"/> from this one.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="increment"></param>
        public override void Condense(Object value, Boolean increment)
        {
            if (value is Byte)
            {
                var v = (Byte)value;
                // Clamps in int like ByteData: 250 + 10 gives 255, and 5 - 10 gives 0. Values that
                // are not a Byte are ignored.
                if (increment) _value = (Byte)Math.Min(Byte.MaxValue, ((Byte?)_value ?? 0) + v);
                else _value = (Byte)Math.Max(0, ((Byte?)_value ?? 0) - v);
            }
        }

        /// <summary>
        /// This method reads the Nullable<byte> from a binary reader, and sets it in the value-property.
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadBinary(BinaryReader reader)
        {
            _value = BinaryFileUtility.ReadNullableByte(reader);
        }

        /// <summary>
        /// This method reads the Nullable<byte> from a DB reader, and sets it in the value-property.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="index"></param>
        public override void ReadDB(DbDataReader reader, int index)
        {
            // There is no database-null check here; use ReadDBNullable when the column can hold
            // null.
            _value = reader.GetByte(index);
        }

        /// <summary>
        /// This method reads the nullable byte from a DB reader, and sets it in the value-property.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="index"></param>
        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            _value = reader.IsDBNull(index) ? (Byte?)null : reader.GetByte(index);
        }

        /// <summary>
        /// This method reads the Nullable<byte> from a string, and sets it in the value-property.
        /// </summary>
        /// <param name="text"></param>
        public override void ReadText(String text)
        {
            // Null or empty text gives null, not 0. Other text must be from 0 to 255, or
            // Byte.Parse throws.
            _value = String.IsNullOrEmpty(text) ? (Byte?)null : Byte.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// This method writes the Nullable<byte> to a binary reader.
        /// </summary>
        /// <param name="writer"></param>
        public override void WriteBinary(BinaryWriter writer)
        {
            // Must stay paired with ReadNullableByte in ReadBinary so the stream layout matches.
            BinaryFileUtility.WriteNullable(writer, (Byte?)_value);
        }
    }
}
