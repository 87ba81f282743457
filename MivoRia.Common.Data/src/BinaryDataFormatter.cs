/*
 * Writes records to the reader's binary output stream, either letting an object serialize itself
 * or writing only the selected properties one after another. The reader's output must already be a
 * BinaryFile, because the constructor takes that file's writer. WriteOutput picks the path and
 * ends records with the reader's separator byte. WriteValue encodes a single property value by its
 * runtime type. When the value is null, it falls back to the declared type that WriteOutput stores
 * in _propertyType.
 */
using System;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Shared;
using System.Reflection;
using MivoRia.Common.Interfaces.Core;
using System.Collections;
using System.Collections.Generic;

namespace MivoRia.Common.Data
{
	public class BinaryDataFormatter : BaseDataFormatter
	{
		BinaryWriter _binaryWriter;
		/// <summary>
		/// The constructor replaces this with the reader's RecordSeparatorBinary, so the literal
		/// applies only until construction finishes.
		/// </summary>
		byte _recordSeparator = 0x0A;
		// The declared type of the property being written, so a null value can still be told apart.
		Type _propertyType;

		/// <summary>
		/// BaseDataReader.PrepareOutput opens a BinaryFile before creating this formatter for
		/// Binary format, so BinaryFileOutput is set by the time this runs.
		/// </summary>
		public BinaryDataFormatter(BaseDataReader dataReader)
			: base(dataReader)
		{
			_binaryWriter = dataReader.BinaryFileOutput.Writer;
			_recordSeparator = dataReader.RecordSeparatorBinary;
		}

		public override void WriteOutput(BaseDataFormatterParameters dataFormatterParameters, Object data, int level, long recordIndex, bool isOnlyRecord, bool isFirstRecord)
		{
			// Unfiltered objects write themselves. Only a DataRecord gets a record separator in
			// that case; other objects rely on their own framing.
			if ((false == dataFormatterParameters.FilterProperties) && (data is IBinaryReaderWriter))
			{
				((IBinaryReaderWriter) data).Write(_binaryWriter);

				if (data is DataRecord)
				{
					BinaryFileUtility.WriteEndOfRecord(_binaryWriter, _recordSeparator);
				}
			}
			else
			{
				// Filtered output writes only the selected properties in parameter order and
				// always ends with the separator.
				Int32 count = dataFormatterParameters.CountProperties;
				// Properties are written in index order from 0 to count minus 1. With zero
				// properties, only the separator byte is written.
				Int32 index = 0;
				while (index < count)
				{
					Object key = dataFormatterParameters.GetPropertyByIndex(index++);
					Object value;

					// A key is either a PropertyInfo, which is read by reflection from any object,
					// or a DataField, which requires the data to be a DataRecord.
					PropertyInfo propInfo = key as PropertyInfo;
					if (null != propInfo)
					{
						value = propInfo.GetValue(data, null);
						// This is set before WriteValue so that a null value can still be encoded
						// according to the property's declared type.
						_propertyType = propInfo.PropertyType;
						WriteValue(value, level, null);
					}
					else
					{
						((DataField)key).GetDataFromRecord((DataRecord)data).WriteBinary(_binaryWriter);
					}
				}

				BinaryFileUtility.WriteEndOfRecord(_binaryWriter, _recordSeparator);
			}
		}

		protected override void WriteValue(Object value, int level, String postPadding)
		{
			if (null != value)
			{
				// Each primitive is matched by its exact type and written at its BinaryWriter
				// width. For example, an Int32 takes 4 bytes and an Int64 takes 8.
				if (value.GetType().IsPrimitive)
				{
					if (value is Int32)
					{
						Int32 valueInt32 = (Int32) value;
						_binaryWriter.Write(valueInt32);
					}
					else if (value is Int64)
					{
						Int64 valueInt64 = (Int64) value;
						_binaryWriter.Write(valueInt64);
					}
					else if (value is Int16)
					{
						Int16 valueInt16 = (Int16) value;
						_binaryWriter.Write(valueInt16);
					}
					else if (value is Byte)
					{
						Byte valueByte = (Byte) value;
						_binaryWriter.Write(valueByte);
					}
					else if (value is Boolean)
					{
						Boolean valueBoolean = (Boolean) value;
						_binaryWriter.Write(valueBoolean);
					}
					else if (value is Double)
					{
						Double valueDouble = (Double) value;
						_binaryWriter.Write(valueDouble);
					}
					else if (value is Single)
					{
						Single valueSingle = (Single) value;
						_binaryWriter.Write(valueSingle);
					}
					else if (value is UInt32)
					{
						UInt32 valueUint32 = (UInt32) value;
						_binaryWriter.Write(valueUint32);
					}
					else if (value is UInt64)
					{
						UInt64 valueUint64 = (UInt64) value;
						_binaryWriter.Write(valueUint64);
					}
					else if (value is UInt16)
					{
						UInt16 valueUint16 = (UInt16) value;
						_binaryWriter.Write(valueUint16);
					}
					else if (value is SByte)
					{
						SByte valueSbyte = (SByte) value;
						_binaryWriter.Write(valueSbyte);
					}
					else if (value is Char)
					{
						Char valueChar = (Char) value;
						_binaryWriter.Write(valueChar);
					}
					else
					{
						// Any other primitive, such as IntPtr, is written as an Int64 parsed from
						// its invariant-culture text.
						_binaryWriter.Write(Int64.Parse(value.ToString(), CultureInfo.InvariantCulture));
					}
				}
				else if (value is String)
				{
					BinaryFileUtility.WriteVarString4(_binaryWriter, value.ToString());
				}
				else if (value is DateTime)
				{
					DateTime v = (DateTime) value;
					BinaryFileUtility.WriteDateTime(_binaryWriter, v);
				}
				else if (value is IBinaryReaderWriter)
				{
					((IBinaryReaderWriter) value).Write(_binaryWriter);
				}
				else if ((value is ICollection) && !(value is byte[]))
				{
					ICollection list = (ICollection) value;
					// Only the elements that implement IBinaryReaderWriter are kept. For example,
					// a list holding A, "x" and B writes a collection of two items, A and B.
					ICollection<IBinaryReaderWriter> listReaderWriters = new List<IBinaryReaderWriter>();
					if (0 < list.Count)
					{
						foreach (Object obj in list)
						{
							IBinaryReaderWriter readerWriter = obj as IBinaryReaderWriter;
							if (null != readerWriter)
							{
								listReaderWriters.Add(readerWriter);
							}
						}
					}
					BinaryFileUtility.WriteCollection4(_binaryWriter, listReaderWriters);
				}
				else if (value is byte[])
				{
					// A byte array reaches this branch because the collection branch above
					// excludes it, so it is written as variable binary, not as a collection.
					BinaryFileUtility.WriteVarBinary4(_binaryWriter, (byte[]) value);
				}
				else
				{
					// Any other non-null object is written as its ToString text.
					BinaryFileUtility.WriteVarString4(_binaryWriter, value.ToString());
				}
			}
			else if (typeof(String) == _propertyType)
			{
				// A null string is passed to WriteVarString4 instead of raising the exception
				// below.
				BinaryFileUtility.WriteVarString4(_binaryWriter, (String) value);
			}
			else if (typeof(ICollection).IsAssignableFrom(_propertyType))
			{
				// A null collection is written through WriteCollection4 with a null list.
				BinaryFileUtility.WriteCollection4<IBinaryReaderWriter>(_binaryWriter, null);
			}
			else
			{
				// `Value` is null.
				throw new BinaryDataFormatterException("An unhandled object was encountered.");
			}
		}
	}
}
