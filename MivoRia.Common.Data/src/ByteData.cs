using System;
using System.Data.Common;
using System.Globalization;
using System.IO;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// This object holds an byte.
    /// </summary>
    public class ByteData : BaseData
    {
        public override Object ValueNullable
        {
            get
            {
                // Zero is reported as null, so callers of ValueNullable cannot tell 0 from a
                // missing value.
                if (_value.Equals((Byte)0)) return null;

                return _value;
            }
        }

        /// <summary>
        /// This default constructor creates a default byte.
        /// </summary>
        public ByteData()
            : this(0)
        {
        }

        /// <summary>
        /// This constructor sets the byte with param <param name="value"/>.
        /// </summary>
        /// <param name="value"></param>
        public ByteData(Byte value)
            : base(value, value.GetType())
        {
        }

        /// <summary>
        /// This method clones this byte.
        /// </summary>
        /// <returns></returns>
        public override Object Clone()
        {
            return new ByteData((Byte)_value);
        }

        /// <summary>
        /// This method read and adds/subtracts the byte in param <param name="value"/> from this one.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="increment"></param>
        public override void Condense(Object value, Boolean increment)
        {
            if (value is Byte)
            {
                var v = (Byte)value;
                // The sum and difference are done in int, so results are clamped instead of
                // wrapping: 250 + 10 gives 255, and 5 - 10 gives 0. Values that are not a Byte are
                // ignored.
                if (increment) _value = (Byte)Math.Min(Byte.MaxValue, (Byte)_value + v);
                else _value = (Byte)Math.Max(0, (Byte)_value - v);
            }
        }

        /// <summary>
        /// This method reads the byte from a binary reader, and sets it in the value-property.
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadBinary(BinaryReader reader)
        {
            _value = reader.ReadByte();
        }

        /// <summary>
        /// This method reads the byte from a DB reader, and sets it in the value-property.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="index"></param>
        public override void ReadDB(DbDataReader reader, int index)
        {
            _value = reader.GetByte(index);
        }

        /// <summary>
        /// This method reads the byte from a DB reader, and sets it in the value-property.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="index"></param>
        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            // A database null reads as 0.
            _value = reader.IsDBNull(index) ? (Byte)0 : reader.GetByte(index);
        }

        /// <summary>
        /// This method reads the byte from a string, and sets it in the value-property.
        /// </summary>
        /// <param name="text"></param>
        public override void ReadText(String text)
        {
            // Null or empty text gives 0. Other text must be an invariant-culture number from 0 to
            // 255, or Byte.Parse throws.
            _value = String.IsNullOrEmpty(text) ? (Byte)0 : Byte.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// This method writes the byte to a binary reader.
        /// </summary>
        /// <param name="writer"></param>
        public override void WriteBinary(BinaryWriter writer)
        {
            writer.Write((Byte)_value);
        }
    }
}
