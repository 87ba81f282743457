/*
 * Holds a byte-array value of limited length and moves it between a binary stream, a database
 * column and text. In binary form the bytes carry a length prefix of one, two or four bytes,
 * chosen by _varLenBytes, and reads and writes use the same width. In text form the bytes are
 * written as a hex string.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Data
{
    public class BinaryData : VariableLengthData
    {
        public BinaryData() : this(255, null) { }
        public BinaryData(int maxLength) : this(maxLength, null) { }
        public BinaryData(int maxLength, byte[] value) : base(maxLength, value, typeof(byte[])) { }

        /// <summary>
        /// The copy gets a fresh array, so changing one object's bytes does not affect the other; a
        /// null or empty value leaves the clone's value unset.
        /// </summary>
        public override object Clone()
        {
            BinaryData bin = new BinaryData(this._maxLength);

            byte[] b = this._value as byte[];
            byte[] newB = null;

            if (null != b && 0 < b.Length)
            {
                newB = new byte[b.Length];
                Array.Copy(b, newB, b.Length);

                bin.Value = newB;
            }

            return bin;
        }

        /// <summary>
        /// The width of the length prefix comes from _varLenBytes, and any value other than One or
        /// Two is read as four bytes.
        /// </summary>
        public override void ReadBinary(BinaryReader reader)
        {
            byte[] b = null;

            switch (this._varLenBytes)
            {
                case VariableLengthBytes.One:
                    BinaryFileUtility.ReadVarBinary1(reader, out b, true);
                    break;
                case VariableLengthBytes.Two:
                    BinaryFileUtility.ReadVarBinary2(reader, out b, true);
                    break;
                case VariableLengthBytes.Four:
                default:
                    BinaryFileUtility.ReadVarBinary4(reader, out b, true);
                    break;
            }

            this._value = b;
        }

        public override void ReadDB(DbDataReader reader, int index)
        {
            byte[] data = null;
            // The first call, made with a null buffer, asks for the field's length; a length of
            // zero leaves the value null instead of an empty array.
            int length = (int)reader.GetBytes(index, 0, null, 0, this._maxLength);

            if (0 < length)
            {
                data = new byte[length];
                reader.GetBytes(index, 0, data, 0, length);
            }

            this._value = data;
        }

        public override void ReadDBNullable(DbDataReader reader, int index)
        {
            byte[] data = null;
            // A database null is treated as length 0, so it also leaves the value null.
            int length = (reader.IsDBNull(index)) ? 0 : (int)reader.GetBytes(index, 0, null, 0, this._maxLength);

            if (0 < length)
            {
                data = new byte[length];
                reader.GetBytes(index, 0, data, 0, length);
            }

            this._value = data;
        }

        public override void ReadText(String text)
        {
            // Null or empty text gives a null value; any other text is decoded as hex.
            this._value = (!string.IsNullOrEmpty(text)) ? StringUtility.ConvertHexStringToByteArray(text) : null;
        }

        /// <summary>
        /// A null value gives a null string, not an empty one.
        /// </summary>
        public override String ToString()
        {
            String s = null;

            if (null != this._value)
                s = StringUtility.ConvertByteArrayToHexString((byte[])this._value);

            return s;
        }

        /// <summary>
        /// Uses the same prefix width as ReadBinary, so data written here can be read back with the
        /// same setting.
        /// </summary>
        public override void WriteBinary(BinaryWriter writer)
        {
            switch (this._varLenBytes)
            {
                case VariableLengthBytes.One:
                    BinaryFileUtility.WriteVarBinary1(writer, (byte[])this._value);
                    break;
                case VariableLengthBytes.Two:
                    BinaryFileUtility.WriteVarBinary2(writer, (byte[])this._value);
                    break;
                case VariableLengthBytes.Four:
                default:
                    BinaryFileUtility.WriteVarBinary4(writer, (byte[])this._value);
                    break;
            }
        }
    }
}
