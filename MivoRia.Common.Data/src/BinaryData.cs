/*
 * Holds a variable-length byte array and converts it to and from binary streams, database columns
 * and hex text. The setting in _varLenBytes picks the size of the binary length prefix: one byte,
 * two bytes, or four bytes for any other setting. Empty values read from a database or from text
 * are stored as null.
 */
using System;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using System.Data.Common;

using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Data
{
	public class BinaryData : VariableLengthData
	{
		/// <summary>
		/// The default maximum length is 255.
		/// </summary>
		public BinaryData()
			: this(255, (byte[]) null)
		{
		}

		public BinaryData(int maxLength)
			: this(maxLength, (byte[])null)
		{
		}

		public BinaryData(int maxLength, byte[] value)
			: base(maxLength, value, typeof(Byte[]))
		{
		}

		/// <summary>
		/// Copies the bytes, so the clone doesn't share the array; a null or empty value leaves the
		/// clone's value null.
		/// </summary>
		public override Object Clone()
		{
			BinaryData clone = new BinaryData(_maxLength);
			Byte[] value = (Byte[]) _value;
			Byte[] copy = null;
			if ((null != value) && (0 != value.Length))
			{
				copy = new Byte[value.Length];
				Array.Copy(value, copy, value.Length);
				clone.Value = copy;
			}
			return clone;
		}

		public override void ReadBinary(System.IO.BinaryReader reader)
		{
			Byte[] bytes = null;

			switch (_varLenBytes)
			{
				case VariableLengthBytes.One:
					BinaryFileUtility.ReadVarBinary1(reader, ref bytes);
					break;
				case VariableLengthBytes.Two:
					BinaryFileUtility.ReadVarBinary2(reader, ref bytes);
					break;
				default:
					BinaryFileUtility.ReadVarBinary4(reader, ref bytes);
					break;
			}
			_value = bytes;
		}

		public override void ReadDB(DbDataReader reader, int index)
		{
			Byte[] value = null;

			// With a null buffer GetBytes returns the field's length in bytes, and that length
			// sizes the array for the second call; a zero length leaves the value null.
			int length = (int) reader.GetBytes(index, 0, null, 0, _maxLength);
			if (0 < length)
			{
				value = new Byte[length];
				reader.GetBytes(index, 0, value, 0, length);
			}

			_value = value;
		}

		public override void ReadDBNullable(DbDataReader reader, int index)
		{
			Byte[] value = null;

			// A DBNull column gives null without calling GetBytes.
			int length = (reader.IsDBNull(index) == true) ? 0 : (int) reader.GetBytes(index, 0, null, 0, _maxLength);
			if (0 < length)
			{
				value = new Byte[length];
				reader.GetBytes(index, 0, value, 0, length);
			}

			_value = value;
		}

		public override void ReadText(String text)
		{
			_value = (false == String.IsNullOrEmpty(text)) ? StringUtility.ConvertHexStringToByteArray(text) : null;
		}

		/// <summary>
		/// Returns null, not an empty string, when there is no value.
		/// </summary>
		public override String ToString()
		{
			String value = null;

			if (null != _value)
			{
				value = StringUtility.ConvertByteArrayToHexString((Byte[]) _value);
			}

			return value;
		}

		public override void WriteBinary(System.IO.BinaryWriter writer)
		{
			switch (_varLenBytes)
			{
				case VariableLengthBytes.One:
					BinaryFileUtility.WriteVarBinary1(writer, (Byte[]) _value);
					break;
				case VariableLengthBytes.Two:
					BinaryFileUtility.WriteVarBinary2(writer, (Byte[]) _value);
					break;
				default:
					BinaryFileUtility.WriteVarBinary4(writer, (Byte[]) _value);
					break;
			}
		}
	}
}
