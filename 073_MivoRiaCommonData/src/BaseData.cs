/*
 * Holds one typed value for a data record and converts between three descriptions of its type: the
 * DataType enum, the C# keyword spelling in the DataType* constants, and an ADO.NET DbType.
 * CreateData turns an enum member into a fresh concrete subclass. SetDataTypeFromName and
 * SetDataTypeFromType convert a name to an enum member and back, and AddBindParameter turns an
 * enum member into a typed SqlParameter on a command. All four fall back to Int for a value they
 * do not list. Subclasses supply the reading, writing and cloning of the value, and Validate
 * checks the stored value's runtime type against the Type fixed at construction.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data.Common;
using System.Globalization;
using System.IO;

namespace MivoRia.Common.Data
{
    // ReSharper disable InconsistentNaming

    /// <summary>
    /// Base class representing a single value in a data record to support the ReadBinaryFile, ReadTextFile, WriteBinaryFile, and WriteTextFile methods in DataRecordFile.
    /// </summary>
    public abstract class BaseData : ICloneable
    {
        /// <summary>
        /// Protected so subclasses can read and write the raw value directly when they load it from
        /// binary, text or a database reader. It is the same field that Value exposes.
        /// </summary>
        protected object _value;

#pragma warning disable CA1707
        /// <summary>
        /// These spellings are the only names that SetDataTypeFromName recognises, and they are the
        /// names that SetDataTypeFromType hands back. A trailing "?" marks the nullable member of
        /// each pair, so "int" and "int?" resolve to different DataType members. Editing a constant
        /// changes the names that both methods accept and produce.
        /// </summary>
        public const string DataTypeBinary = "byte[]";
        public const string DataTypeBool = "bool";
        public const string DataTypeBoolNullable = "bool?";
        public const string DataTypeByte = "byte";
        public const string DataTypeByteNullable = "byte?";
        public const string DataTypeChar = "char";
        public const string DataTypeDateTime = "DateTime";
        public const string DataTypeDateTimeNullable = "DateTime?";
        public const string DataTypeDecimal = "decimal";
        public const string DataTypeDecimalNullable = "decimal?";
        public const string DataTypeDouble = "double";
        public const string DataTypeDoubleNullable = "double?";
        public const string DataTypeFloat = "float";
        public const string DataTypeFloatNullable = "float?";
        public const string DataTypeInt = "int";
        public const string DataTypeIntNullable = "int?";
        public const string DataTypeLong = "long";
        public const string DataTypeLongNullable = "long?";
        public const string DataTypeSByte = "sbyte";
        public const string DataTypeSByteNullable = "sbyte?";
        public const string DataTypeShort = "short";
        public const string DataTypeShortNullable = "short?";
        public const string DataTypeString = "string";
        public const string DataTypeStringContainer = "string[]";
        public const string DataTypeUInt = "uint";
        public const string DataTypeUIntNullable = "uint?";
        public const string DataTypeULong = "ulong";
        public const string DataTypeULongNullable = "ulong?";
        public const string DataTypeUShort = "ushort";
        public const string DataTypeUShortNullable = "ushort?";
#pragma warning restore CA1707

        // ReSharper enable InconsistentNaming

        private Type _valueType;

        #region Properties

        /// <summary>
        /// The setter stores any object without checking its type. A value of the wrong type is
        /// only reported when Validate runs.
        /// </summary>
        public object Value
        {
            get => _value;
            set => _value = value;
        }

        /// <summary>
        /// Set once by the constructor and never changed afterwards. Validate compares the value's
        /// runtime type to this Type for an exact match.
        /// </summary>
        public Type ValueType => _valueType;

        /// <summary>
        /// The base version returns the raw value. It is virtual, so a subclass can report a
        /// different value here, and BindNullable reads this property rather than _value.
        /// </summary>
        public virtual object ValueNullable => _value;

        #endregion Properties

        /// <summary>
        /// The valueType passed here is the exact type that Validate will demand of any non-null
        /// value later held by the instance.
        /// </summary>
        protected BaseData(object value, Type valueType)
        {
            _value = value;
            _valueType = valueType;
        }

        #region Public Methods

        /// <summary>
        /// Always creates a SqlParameter, whatever the provider of cmd is. Signed and unsigned
        /// types of the same width share one DbType, for example UShort and Short both map to Int16,
        /// except SByte, which maps to Int16, and UInt, which maps to Int64. Char maps to Int16. Nullable variants force IsNullable to true. Non-nullable
        /// variants keep the flag the caller passed.
        /// </summary>
        public static void AddBindParameter(DbCommand cmd, DataType dataType, string parameterName, int size, bool isFixedLength, bool isNullable)
        {
            // The parameter starts with only its name. DbType, Size and IsNullable are filled in
            // below, and the parameter is added to cmd only at the end.
            var parameter = new SqlParameter
            {
                ParameterName = parameterName
            };

            // isNullable is a by-value argument, so the nullable cases only change this local
            // copy. That copy is what gets written to IsNullable further down.
            switch (dataType)
            {
                case DataType.Binary:
                    parameter.DbType = System.Data.DbType.Binary;
                    break;

                case DataType.Bool:
                    parameter.DbType = System.Data.DbType.Boolean;
                    break;

                case DataType.BoolNullable:
                    parameter.DbType = System.Data.DbType.Boolean;
                    isNullable = true;
                    break;

                case DataType.Byte:
                    parameter.DbType = System.Data.DbType.Byte;
                    break;

                case DataType.SByte:
                    parameter.DbType = System.Data.DbType.Int16;
                    break;

                case DataType.ByteNullable:
                    parameter.DbType = System.Data.DbType.Byte;
                    isNullable = true;
                    break;

                case DataType.SByteNullable:
                    parameter.DbType = System.Data.DbType.Int16;
                    isNullable = true;
                    break;

                case DataType.DateTime:
                    parameter.DbType = System.Data.DbType.DateTime;
                    break;

                case DataType.DateTimeNullable:
                    parameter.DbType = System.Data.DbType.DateTime;
                    isNullable = true;
                    break;

                case DataType.Decimal:
                    parameter.DbType = System.Data.DbType.Decimal;
                    break;

                case DataType.DecimalNullable:
                    parameter.DbType = System.Data.DbType.Decimal;
                    isNullable = true;
                    break;

                case DataType.Double:
                    parameter.DbType = System.Data.DbType.Double;
                    break;

                case DataType.DoubleNullable:
                    parameter.DbType = System.Data.DbType.Double;
                    isNullable = true;
                    break;

                case DataType.Float:
                    parameter.DbType = System.Data.DbType.Single;
                    break;

                case DataType.FloatNullable:
                    parameter.DbType = System.Data.DbType.Single;
                    isNullable = true;
                    break;

                case DataType.Char:
                case DataType.Short:
                case DataType.UShort:
                    parameter.DbType = System.Data.DbType.Int16;
                    break;

                case DataType.ShortNullable:
                case DataType.UShortNullable:
                    parameter.DbType = System.Data.DbType.Int16;
                    isNullable = true;
                    break;

                case DataType.Long:
                case DataType.ULong:
                    parameter.DbType = System.Data.DbType.Int64;
                    break;

                case DataType.LongNullable:
                case DataType.ULongNullable:
                    parameter.DbType = System.Data.DbType.Int64;
                    isNullable = true;
                    break;

                case DataType.String:
                case DataType.StringContainer:
                    // The caller's isFixedLength flag only matters for the two string types. For
                    // example, String with isFixedLength true gives StringFixedLength, and with
                    // false it gives String.
                    parameter.DbType = isFixedLength ? System.Data.DbType.StringFixedLength : System.Data.DbType.String;
                    break;

                case DataType.Int:
                    parameter.DbType = System.Data.DbType.Int32;
                    break;

                case DataType.UInt:
                    parameter.DbType = System.Data.DbType.Int64;
                    break;

                case DataType.IntNullable:
                    parameter.DbType = System.Data.DbType.Int32;
                    isNullable = true;
                    break;

                case DataType.UIntNullable:
                    parameter.DbType = System.Data.DbType.Int64;
                    isNullable = true;
                    break;

                // Any DataType value not listed above is bound as Int32. This is the same fallback
                // used by CreateData and the two SetDataType methods.
                default:
                    parameter.DbType = System.Data.DbType.Int32;
                    break;
            }

            // A size of zero or less leaves Size untouched. For example, size 50 sets Size to 50,
            // while size 0 or -1 keeps whatever the parameter already had.
            if (0 < size)
            {
                parameter.Size = size;
            }

            // Written after the switch, so a nullable DataType always ends up with IsNullable
            // true, even when the caller passed false.
            parameter.IsNullable = isNullable;

            // Each call appends one parameter, so the order of calls decides the order of the
            // command's parameters.
            cmd.Parameters.Add(parameter);
        }

        /// <summary>
        /// Uses a maxLength of 255 and no fixed length. Only the Binary and String kinds read these
        /// two values.
        /// </summary>
        public static BaseData CreateData(DataType dataType)
        {
            return CreateData(dataType, 255, false);
        }

        /// <summary>
        /// Returns a new instance on every call. maxLength reaches only BinaryData and StringData,
        /// and isFixedLength reaches only DataType.String. Any other enum value yields an IntData,
        /// matching the Int fallback used elsewhere in this class.
        /// </summary>
        public static BaseData CreateData(DataType dataType, int maxLength, bool isFixedLength)
        {
            switch (dataType)
            {
                case DataType.Binary:
                    return new BinaryData(maxLength);

                case DataType.Bool:
                    return new BoolData();

                case DataType.BoolNullable:
                    return new BoolNullableData();

                case DataType.Byte:
                    return new ByteData();

                case DataType.ByteNullable:
                    return new ByteNullableData();

                case DataType.Char:
                    return new CharData();

                case DataType.DateTime:
                    return new DateTimeData();

                case DataType.DateTimeNullable:
                    return new DateTimeNullableData();

                case DataType.Decimal:
                    return new DecimalData();

                case DataType.DecimalNullable:
                    return new DecimalNullableData();

                case DataType.Double:
                    return new DoubleData();

                case DataType.DoubleNullable:
                    return new DoubleNullableData();

                case DataType.Float:
                    return new FloatData();

                case DataType.FloatNullable:
                    return new FloatNullableData();

                case DataType.Int:
                    return new IntData();

                case DataType.IntNullable:
                    return new IntNullableData();

                case DataType.Long:
                    return new LongData();

                case DataType.LongNullable:
                    return new LongNullableData();

                case DataType.SByte:
                    return new SByteData();

                case DataType.SByteNullable:
                    return new SByteNullableData();

                case DataType.Short:
                    return new ShortData();

                case DataType.ShortNullable:
                    return new ShortNullableData();

                case DataType.String:
                    return new StringData(maxLength, isFixedLength);

                // StringContainer is built as a plain StringData that is never fixed-length,
                // whatever isFixedLength the caller passed.
                case DataType.StringContainer:
                    return new StringData(maxLength, false);

                case DataType.UInt:
                    return new UIntData();

                case DataType.UIntNullable:
                    return new UIntNullableData();

                case DataType.ULong:
                    return new ULongData();

                case DataType.ULongNullable:
                    return new ULongNullableData();

                case DataType.UShort:
                    return new UShortData();

                case DataType.UShortNullable:
                    return new UShortNullableData();

                default:
                    return new IntData();
            }
        }

        /// <summary>
        /// Each subclass decides how its value is copied into the new instance.
        /// </summary>
        public abstract object Clone();

        /// <summary>
        /// Passes _value through unchanged, so a null value stays null. BindNullable is the variant
        /// that substitutes DBNull.Value.
        /// </summary>
        public virtual void Bind(DbParameter parameter)
        {
            parameter.Value = _value;
        }

        /// <summary>
        /// The base version does nothing with either argument. It is virtual so a subclass can give
        /// it behaviour.
        /// </summary>
        public virtual void Condense(object value, bool increment)
        {
        }

        /// <summary>
        /// Returns null, not an empty string, when no value is held.
        /// </summary>
        public override string ToString() => _value?.ToString();

        public void BindNullable(DbParameter parameter)
        {
            // Uses ValueNullable rather than _value, and turns a null result into DBNull.Value so
            // the database receives SQL NULL.
            parameter.Value = ValueNullable ?? DBNull.Value;
        }

        public abstract void ReadBinary(BinaryReader reader);

        /// <summary>
        /// index is the column ordinal in the current row of reader.
        /// </summary>
        public abstract void ReadDB(DbDataReader reader, int index);

        /// <summary>
        /// This is the counterpart of ReadDB for columns that may hold NULL, and it takes the same
        /// column ordinal.
        /// </summary>
        public abstract void ReadDBNullable(DbDataReader reader, int index);

        public abstract void ReadText(string text);

        /// <summary>
        /// The match is exact and case-sensitive, so "Int" or "Int32" is not recognised. An unknown
        /// name, or null, falls to the default branch. That branch also rewrites the caller's name:
        /// passing "Int32" comes back as "int" with DataType.Int.
        /// </summary>
        public static void SetDataTypeFromName(ref string dataTypeName, ref DataType dataType)
        {
            switch (dataTypeName)
            {
                case DataTypeBinary:
                    dataType = DataType.Binary;
                    break;

                case DataTypeBool:
                    dataType = DataType.Bool;
                    break;

                case DataTypeBoolNullable:
                    dataType = DataType.BoolNullable;
                    break;

                case DataTypeByte:
                    dataType = DataType.Byte;
                    break;

                case DataTypeByteNullable:
                    dataType = DataType.ByteNullable;
                    break;

                case DataTypeChar:
                    dataType = DataType.Char;
                    break;

                case DataTypeDateTime:
                    dataType = DataType.DateTime;
                    break;

                case DataTypeDateTimeNullable:
                    dataType = DataType.DateTimeNullable;
                    break;

                case DataTypeDecimal:
                    dataType = DataType.Decimal;
                    break;

                case DataTypeDecimalNullable:
                    dataType = DataType.DecimalNullable;
                    break;

                case DataTypeDouble:
                    dataType = DataType.Double;
                    break;

                case DataTypeDoubleNullable:
                    dataType = DataType.DoubleNullable;
                    break;

                case DataTypeFloat:
                    dataType = DataType.Float;
                    break;

                case DataTypeFloatNullable:
                    dataType = DataType.FloatNullable;
                    break;

                case DataTypeInt:
                    dataType = DataType.Int;
                    break;

                case DataTypeIntNullable:
                    dataType = DataType.IntNullable;
                    break;

                case DataTypeLong:
                    dataType = DataType.Long;
                    break;

                case DataTypeLongNullable:
                    dataType = DataType.LongNullable;
                    break;

                case DataTypeSByte:
                    dataType = DataType.SByte;
                    break;

                case DataTypeSByteNullable:
                    dataType = DataType.SByteNullable;
                    break;

                case DataTypeShort:
                    dataType = DataType.Short;
                    break;

                case DataTypeShortNullable:
                    dataType = DataType.ShortNullable;
                    break;

                case DataTypeString:
                    dataType = DataType.String;
                    break;

                case DataTypeStringContainer:
                    dataType = DataType.StringContainer;
                    break;

                case DataTypeUInt:
                    dataType = DataType.UInt;
                    break;

                case DataTypeUIntNullable:
                    dataType = DataType.UIntNullable;
                    break;

                case DataTypeULong:
                    dataType = DataType.ULong;
                    break;

                case DataTypeULongNullable:
                    dataType = DataType.ULongNullable;
                    break;

                case DataTypeUShort:
                    dataType = DataType.UShort;
                    break;

                case DataTypeUShortNullable:
                    dataType = DataType.UShortNullable;
                    break;

                default:
                    // The name is overwritten as well as the enum so the two ref arguments stay
                    // consistent with each other.
                    dataTypeName = DataTypeInt;
                    dataType = DataType.Int;
                    break;
            }
        }

        /// <summary>
        /// This is the inverse of SetDataTypeFromName. Every listed member maps back to the
        /// constant that SetDataTypeFromName reads. An unlisted enum value resets both ref
        /// arguments to Int and "int".
        /// </summary>
        public static void SetDataTypeFromType(ref DataType dataType, ref string dataTypeName)
        {
            switch (dataType)
            {
                case DataType.Binary:
                    dataTypeName = DataTypeBinary;
                    break;

                case DataType.Bool:
                    dataTypeName = DataTypeBool;
                    break;

                case DataType.BoolNullable:
                    dataTypeName = DataTypeBoolNullable;
                    break;

                case DataType.Byte:
                    dataTypeName = DataTypeByte;
                    break;

                case DataType.ByteNullable:
                    dataTypeName = DataTypeByteNullable;
                    break;

                case DataType.Char:
                    dataTypeName = DataTypeChar;
                    break;

                case DataType.DateTime:
                    dataTypeName = DataTypeDateTime;
                    break;

                case DataType.DateTimeNullable:
                    dataTypeName = DataTypeDateTimeNullable;
                    break;

                case DataType.Decimal:
                    dataTypeName = DataTypeDecimal;
                    break;

                case DataType.DecimalNullable:
                    dataTypeName = DataTypeDecimalNullable;
                    break;

                case DataType.Double:
                    dataTypeName = DataTypeDouble;
                    break;

                case DataType.DoubleNullable:
                    dataTypeName = DataTypeDoubleNullable;
                    break;

                case DataType.Float:
                    dataTypeName = DataTypeFloat;
                    break;

                case DataType.FloatNullable:
                    dataTypeName = DataTypeFloatNullable;
                    break;

                case DataType.Int:
                    dataTypeName = DataTypeInt;
                    break;

                case DataType.IntNullable:
                    dataTypeName = DataTypeIntNullable;
                    break;

                case DataType.Long:
                    dataTypeName = DataTypeLong;
                    break;

                case DataType.LongNullable:
                    dataTypeName = DataTypeLongNullable;
                    break;

                case DataType.SByte:
                    dataTypeName = DataTypeSByte;
                    break;

                case DataType.SByteNullable:
                    dataTypeName = DataTypeSByteNullable;
                    break;

                case DataType.Short:
                    dataTypeName = DataTypeShort;
                    break;

                case DataType.ShortNullable:
                    dataTypeName = DataTypeShortNullable;
                    break;

                case DataType.String:
                    dataTypeName = DataTypeString;
                    break;

                case DataType.StringContainer:
                    dataTypeName = DataTypeStringContainer;
                    break;

                case DataType.UInt:
                    dataTypeName = DataTypeUInt;
                    break;

                case DataType.UIntNullable:
                    dataTypeName = DataTypeUIntNullable;
                    break;

                case DataType.ULong:
                    dataTypeName = DataTypeULong;
                    break;

                case DataType.ULongNullable:
                    dataTypeName = DataTypeULongNullable;
                    break;

                case DataType.UShort:
                    dataTypeName = DataTypeUShort;
                    break;

                case DataType.UShortNullable:
                    dataTypeName = DataTypeUShortNullable;
                    break;

                default:
#pragma warning disable S2234 // Need to make sure the data type is set to Int otherwise we cannot identify it properly
                    dataType = DataType.Int;
#pragma warning restore S2234
                    dataTypeName = DataTypeInt;
                    break;
            }
        }

        /// <summary>
        /// Each subclass decides the binary layout. ReadBinary must read back exactly what this
        /// method writes, in the same order.
        /// </summary>
        public abstract void WriteBinary(BinaryWriter writer);

        /// <summary>
        /// A null value passes: the ?. operator yields null, and null is not false. A non-null
        /// value must match _valueType exactly, so a value of a derived or merely convertible type
        /// fails. For example, _valueType typeof(int) with a boxed 5L compares Int64 to Int32 and
        /// throws.
        /// </summary>
        public virtual void Validate()
        {
            if (_value?.GetType().Equals(_valueType) is false)
            {
                // The message names only the expected type, through _valueType.Name. It does not
                // include the actual type of the value.
                throw new BaseDataException(string.Format(CultureInfo.InvariantCulture, "Validate failed, expected type '{0}'.", _valueType.Name));
            }
        }
    }

    #endregion Public Methods

    #region BaseDataException class

    /// <summary>
    /// This is the exception type that Validate throws.
    /// </summary>
    [Serializable()]
    public class BaseDataException : Exception
    {
        public BaseDataException()
        {
        }

        public BaseDataException(string msg) : base(msg)
        {
        }

        public BaseDataException(string msg, Exception innerEx) : base(msg, innerEx)
        {
        }
    }

    #endregion BaseDataException class
}
