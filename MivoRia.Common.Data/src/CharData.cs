using System;
using System.Data.Common;
using System.IO;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// This object holds a char.
    /// </summary>
    public class CharData : BaseData
    {
        public override Object ValueNullable
        {
            get
            {
                // The '\0' char is reported as null, so callers of ValueNullable cannot tell it
                // from a missing value.
                if (_value.Equals(default(Char))) return null;

                return _value;
            }
        }

        /// <summary>
        /// This default constructor creates a default char object.
        /// </summary>
        public CharData()
            : this('\0')
        {
        }

        /// <summary>
        /// This constructor sets the char with param <param name="value"/>.
        /// </summary>
        /// <param name="value"></param>
        public CharData(Char value)
            : base(value, value.GetType())
        {
        }

        /// <summary>
        /// This method clones this char object.
        /// </summary>
        /// <returns></returns>
        public override Object Clone()
        {
            return new CharData((Char)_value);
        }

        /// <summary>
        /// This method reads the char value from a binary reader, and sets it in the value-property.
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadBinary(BinaryReader reader)
        {
            // ReadChar decodes with the reader's encoding and may consume more than one byte, so
            // the writer must use the same encoding.
            _value = reader.ReadChar();
        }

        /// <summary>
        /// This method reads the char value from a DB reader, and sets it in the value-property.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="index"></param>
        public override void ReadDB(DbDataReader reader, int index)
        {
            _value = reader.GetChar(index);
        }

        /// <summary>
        /// This method reads the char value from a DB reader, and sets it in the value-property.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="index"></param>
        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            // A database null reads as '\0', the same value as the default.
            _value = reader.IsDBNull(index) ? '\0' : reader.GetChar(index);
        }

        /// <summary>
        /// This method reads the char value from a string, and sets it in the value-property.
        /// </summary>
        /// <param name="text"></param>
        public override void ReadText(String text)
        {
            // Only the first character is kept, so "abc" gives 'a'. Null or empty text gives '\0'.
            _value = String.IsNullOrEmpty(text) ? '\0' : text[0];
        }

        /// <summary>
        /// This method writes the char value to a binary reader.
        /// </summary>
        /// <param name="writer"></param>
        public override void WriteBinary(BinaryWriter writer)
        {
            // Encoded with the writer's encoding, which must match the reader's encoding used in
            // ReadBinary.
            writer.Write((Char)_value);
        }
    }
}
