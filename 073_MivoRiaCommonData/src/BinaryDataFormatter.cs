/*
 * Writes each record to a binary output stream and ends it with a separator byte. When property
 * filtering is off and the data can serialize itself, the whole object writes itself. Otherwise
 * each selected property or field is written in turn, either a reflected property through
 * WriteValue or a DataField in its own binary form. WriteValue maps each runtime type to a binary
 * encoding, and for null values it falls back on the declared property type recorded just before
 * the call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Reflection.Emit;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Data
{
    public class BinaryDataFormatter : BaseDataFormatter
    {
        /// <summary>
        /// Expects the reader's output to be open already as a BinaryFile, as PrepareOutput does
        /// for Binary format, because the writer is taken here.
        /// </summary>
        public BinaryDataFormatter(BaseDataReader dataReader)
            : base(dataReader)
        {
            this._binaryWriter = dataReader.BinaryFileOutput.Writer;
            this._recordSeparator = dataReader.RecordSeparatorBinary;
        }

        public override void WriteOutput(BaseDataFormatterParameters dataFormatterParameters, object data, int level, long recordIndex, bool isOnlyRecord, bool isFirstRecord)
        {
            // Whole-object path; the end-of-record marker is added only when the object is a
            // DataRecord.
            if (!dataFormatterParameters.FilterProperties && (data is IBinaryReaderWriter))
            {
                ((IBinaryWriter)(IBinaryReaderWriter)data).Write(this._binaryWriter);

                if (data is DataRecord)
                    BinaryFileUtility.WriteEndOfRecord(this._binaryWriter, this._recordSeparator);
            }
            else
            {
                // Per-property path: PropertyInfo entries are read by reflection from data, and
                // every other entry is cast to DataField and read from data as a DataRecord.
                int count = dataFormatterParameters.CountProperties;
                int i = 0;
                while (i < count)
                {
                    object o = dataFormatterParameters.GetPropertyByIndex(i++);
                    object value;

                    PropertyInfo property = o as PropertyInfo;
                    if (null != property)
                    {
                        value = property.GetValue(data, null);
                        // Recorded before WriteValue so that a null value can still be encoded
                        // according to its declared type.
                        this._propertyType = property.PropertyType;
                        this.WriteValue(value, level, null);
                    }
                    else
                    {
                        DataField field = (DataField)o;
                        field.GetDataFromRecord((DataRecord)data).WriteBinary(this._binaryWriter);
                    }
                }

                BinaryFileUtility.WriteEndOfRecord(this._binaryWriter, this._recordSeparator);
            }
        }

        private BinaryWriter _binaryWriter = null;
        private byte _recordSeparator = (byte)'\n';
        // The declared type of the property being written, so a null value can still be told apart.
        private Type _propertyType = null;

        /// <summary>
        /// Checks run in a fixed order: primitives, string, DateTime, self-writing objects,
        /// collections, byte arrays, and finally ToString text for anything else.
        /// </summary>
        protected override void WriteValue(object value, int level, string postPadding)
        {
            if (null != value)
            {
                // Each known primitive is written at its native width; the remaining primitive
                // types are written as an Int64 parsed from their invariant text.
                if (value.GetType().IsPrimitive)
                {
                    if (value is int)
                        this._binaryWriter.Write((int)value);
                    else if (value is long)
                        this._binaryWriter.Write((long)value);
                    else if (value is short)
                        this._binaryWriter.Write((short)value);
                    else if (value is byte)
                        this._binaryWriter.Write((byte)value);
                    else if (value is bool)
                        this._binaryWriter.Write((bool)value);
                    else if (value is double)
                        this._binaryWriter.Write((double)value);
                    else if (value is float)
                        this._binaryWriter.Write((float)value);
                    else if (value is uint)
                        this._binaryWriter.Write((uint)value);
                    else if (value is ulong)
                        this._binaryWriter.Write((ulong)value);
                    else if (value is ushort)
                        this._binaryWriter.Write((ushort)value);
                    else if (value is sbyte)
                        this._binaryWriter.Write((sbyte)value);
                    else if (value is char)
                        this._binaryWriter.Write((char)value);
                    else
                        this._binaryWriter.Write(Int64.Parse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture));
                }
                else if (value is string)
                {
                    BinaryFileUtility.WriteVarString4(this._binaryWriter, value.ToString());
                }
                else if (value is DateTime)
                {
                    BinaryFileUtility.WriteDateTime(this._binaryWriter, (DateTime)value);
                }
                else if (value is IBinaryReaderWriter)
                {
                    ((IBinaryWriter)((IBinaryReaderWriter)value)).Write(this._binaryWriter);
                }
                else if (value is ICollection && !(value is byte[]))
                {
                    ICollection collection = (ICollection)value;
                    List<IBinaryReaderWriter> list = new List<IBinaryReaderWriter>();

                    if (0 < collection.Count)
                    {
                        foreach (object item in collection)
                        {
                            IBinaryReaderWriter rw = item as IBinaryReaderWriter;
                            if (null != rw) list.Add(rw);
                        }
                    }

                    BinaryFileUtility.WriteCollection4<IBinaryReaderWriter>(this._binaryWriter, list);
                }
                else if (value is byte[])
                {
                    BinaryFileUtility.WriteVarBinary4(this._binaryWriter, (byte[])value);
                }
                else
                {
                    BinaryFileUtility.WriteVarString4(this._binaryWriter, value.ToString());
                }
            }
            else
            {
                // For a null value the declared type decides: a string property passes null to the
                // string writer, a collection property writes a null collection, and any other
                // type throws.
                if (typeof(string) == this._propertyType)
                {
                    BinaryFileUtility.WriteVarString4(this._binaryWriter, (string)value);
                }
                else if (typeof(ICollection).IsAssignableFrom(this._propertyType))
                {
                    BinaryFileUtility.WriteCollection4<IBinaryReaderWriter>(this._binaryWriter, (ICollection<IBinaryReaderWriter>)null);
                }
                else
                {
                    throw new BinaryDataFormatterException("An unhandled object was encountered.");
                }
            }
        }
    }

    [Serializable()]
    public class BinaryDataFormatterException : BaseDataFormatterException
    {
        public BinaryDataFormatterException() : base() { }
        public BinaryDataFormatterException(string msg) : base(msg) { }
        public BinaryDataFormatterException(string msg, Exception innerEx) : base(msg, innerEx) { }
    }
}
