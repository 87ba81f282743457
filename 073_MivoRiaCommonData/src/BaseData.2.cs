/*
 * Holds one loosely typed value together with the runtime Type it is expected to have, and
 * supplies static helpers that translate between three ways of naming a type: the DataType
 * enumeration, the name strings in the constants, and the concrete BaseData subclass. The helpers
 * also map a DataType to an ADO.NET DbType when a parameter is added to a command. A caller can go
 * from a name to a DataType with SetDataTypeFromName, build a matching subclass with CreateData,
 * fill it through one of the abstract Read methods, and copy the value into a parameter with Bind
 * or BindNullable. Each mapping falls back to int when it gets an input it does not recognise, so
 * an unknown type never throws here. It surfaces only as an int value later.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;

using Microsoft.Data.SqlClient;

namespace MivoRia.Common.Data
{
/// <summary>
/// Encapsulates the dynamically typed data values.
/// </summary>
public abstract class BaseData : ICloneable
{
    #region Member Constants
    /// <summary> DataTypeName - byte[] </summary>
    public const string DataTypeBinary = "byte[]";
    /// <summary> DataTypeName - bool </summary>
    public const string DataTypeBool = "bool";
    /// <summary> DataTypeName - bool? </summary>
    public const string DataTypeBoolNullable = "bool?";
    /// <summary> DataTypeName - byte </summary>
    public const string DataTypeByte = "byte";
    /// <summary> DataTypeName - byte? </summary>
    public const string DataTypeByteNullable = "byte?";
    /// <summary> DataTypeName - char </summary>
    public const string DataTypeChar = "char";
    /// <summary> DataTypeName - DateTime </summary>
    public const string DataTypeDateTime = "DateTime";
    /// <summary> DataTypeName - DateTime? </summary>
    public const string DataTypeDateTimeNullable = "DateTime?";
    /// <summary> DataTypeName - decimal </summary>
    public const string DataTypeDecimal = "decimal";
    /// <summary> DataTypeName - decimal? </summary>
    public const string DataTypeDecimalNullable = "decimal?";
    /// <summary> DataTypeName - double </summary>
    public const string DataTypeDouble = "double";
    /// <summary> DataTypeName - double? </summary>
    public const string DataTypeDoubleNullable = "double?";
    /// <summary> DataTypeName - float </summary>
    public const string DataTypeFloat = "float";
    /// <summary> DataTypeName - float? </summary>
    public const string DataTypeFloatNullable = "float?";
    /// <summary> DataTypeName - int </summary>
    public const string DataTypeInt = "int";
    /// <summary> DataTypeName - int? </summary>
    public const string DataTypeIntNullable = "int?";
    /// <summary> DataTypeName - long </summary>
    public const string DataTypeLong = "long";
    /// <summary> DataTypeName - long? </summary>
    public const string DataTypeLongNullable = "long?";
    /// <summary> DataTypeName - sbyte </summary>
    public const string DataTypeSByte = "sbyte";
    /// <summary> DataTypeName - sbyte? </summary>
    public const string DataTypeSByteNullable = "sbyte?";
    /// <summary> DataTypeName - short </summary>
    public const string DataTypeShort = "short";
    /// <summary> DataTypeName - short? </summary>
    public const string DataTypeShortNullable = "short?";
    /// <summary> DataTypeName - string </summary>
    public const string DataTypeString = "string";
    /// <summary> DataTypeName - string[] </summary>
    public const string DataTypeStringContainer = "string[]";
    /// <summary> DataTypeName - uint </summary>
    public const string DataTypeUInt = "uint";
    /// <summary> DataTypeName - uint? </summary>
    public const string DataTypeUIntNullable = "uint?";
    /// <summary> DataTypeName - ulong </summary>
    public const string DataTypeULong = "ulong";
    /// <summary> DataTypeName - ulong? </summary>
    public const string DataTypeULongNullable = "ulong?";
    /// <summary> DataTypeName - ushort </summary>
    public const string DataTypeUShort = "ushort";
    /// <summary> DataTypeName - ushort? </summary>
    public const string DataTypeUShortNullable = "ushort?";
    #endregion
    #region Member Variables
    /// <summary>
    /// Holds the current value. It is protected so subclasses can read and write it directly, and
    /// the public Value setter also writes it without any type check. Validate is the only place
    /// that compares it with _valueType.
    /// </summary>
    protected object         _value;
    /// <summary>
    /// Fixed when the object is built, since there is no setter. Validate checks _value against
    /// this exact Type.
    /// </summary>
    private   Type           _valueType;
    #endregion
    #region Constructors
    /// <summary>
    /// Subclasses pass their starting value and the Type that value must have for Validate to
    /// succeed.
    /// </summary>
    protected BaseData(object value, Type valueType)
    {
        _value     = value;
        _valueType = valueType;
    }
    #endregion
    #region Implemented Interfaces
    /// <summary> Clone the BaseData. </summary>
    public abstract object Clone();
    /// <summary> Read binary data as defined by DataType. </summary>
    public abstract void   ReadBinary(BinaryReader reader);
    /// <summary> Read database data as defined by DataType. </summary>
    public abstract void   ReadDB(DbDataReader reader, int index);
    /// <summary> Read database nullable data as defined by DataType. </summary>
    public abstract void   ReadDBNullable(DbDataReader reader, int index);
    /// <summary> Read text data as defined by DataType. </summary>
    public abstract void   ReadText(string text);
    /// <summary> Write binary data as defined by DataType. </summary>
    public abstract void   WriteBinary(BinaryWriter writer);
    #endregion
    #region Properties
    /// <summary> Value as BaseData. </summary>
    public object Value
    {
        get => _value;
        // Accepts any object, even one whose type differs from ValueType. A mismatch is only
        // reported when Validate is called.
        set => _value = value;
    }
    /// <summary> ValueType as BaseData. </summary>
    public Type ValueType => _valueType;
    /// <summary> ValueNullable as BaseData. </summary>
    public virtual object ValueNullable => _value;
    #endregion
    #region Member Functions
    /// <summary> Add the data parameter to a command. </summary>
    public static void AddBindParameter(DbCommand cmd, DataType dataType, string parameterName, int size, bool isFixedLength, bool isNullable)
    {
        // A SqlParameter is created whatever the provider behind cmd is. Only the name, DbType,
        // optional size and nullability are set, and the value is left for Bind or BindNullable.
        SqlParameter sqlParam = new SqlParameter();
        sqlParam.ParameterName = parameterName;
        switch (dataType)
        {
            case DataType.Binary:          sqlParam.DbType = DbType.Binary;   break;
            case DataType.Bool:            sqlParam.DbType = DbType.Boolean;  break;
            // Each nullable case forces isNullable to true, overriding the argument. Non-nullable
            // cases keep whatever the caller passed.
            case DataType.BoolNullable:    sqlParam.DbType = DbType.Boolean;  isNullable = true; break;
            // Signed and unsigned types of the same width share one DbType, except SByte, which
            // goes with Int16, and UInt, which goes with Int64. UShort goes with Int16 and ULong
            // with Int64.
            case DataType.Byte:            sqlParam.DbType = DbType.Byte;     break;
            // SByte is widened to Int16 so that negative values fit, since DbType.Byte is
            // unsigned.
            case DataType.SByte:           sqlParam.DbType = DbType.Int16;    break;
            case DataType.ByteNullable:    sqlParam.DbType = DbType.Byte;     isNullable = true; break;
            case DataType.SByteNullable:   sqlParam.DbType = DbType.Int16;    isNullable = true; break;
            case DataType.DateTime:        sqlParam.DbType = DbType.DateTime; break;
            case DataType.DateTimeNullable: sqlParam.DbType = DbType.DateTime; isNullable = true; break;
            case DataType.Decimal:         sqlParam.DbType = DbType.Decimal;  break;
            case DataType.DecimalNullable: sqlParam.DbType = DbType.Decimal;  isNullable = true; break;
            case DataType.Double:          sqlParam.DbType = DbType.Double;   break;
            case DataType.DoubleNullable:  sqlParam.DbType = DbType.Double;   isNullable = true; break;
            case DataType.Float:           sqlParam.DbType = DbType.Single;   break;
            case DataType.FloatNullable:   sqlParam.DbType = DbType.Single;   isNullable = true; break;
            // UInt is widened to Int64 because values above int.MaxValue do not fit in Int32.
            case DataType.UInt:            sqlParam.DbType = DbType.Int64;    break;
            case DataType.Int:
            // The default case also catches DataType values that have no case of their own,
            // including values outside the enumeration, and binds them as Int32.
            default:                       sqlParam.DbType = DbType.Int32;    break;
            case DataType.IntNullable:     sqlParam.DbType = DbType.Int32;    isNullable = true; break;
            case DataType.UIntNullable:    sqlParam.DbType = DbType.Int64;    isNullable = true; break;
            // Char falls through to Int16 along with Short and UShort, so a character is bound as
            // a 16-bit integer rather than as text.
            case DataType.Char:
            case DataType.Short:     
            case DataType.UShort:          sqlParam.DbType = DbType.Int16;    break;
            case DataType.ShortNullable:
            case DataType.UShortNullable:  sqlParam.DbType = DbType.Int16;    isNullable = true; break;
            case DataType.String:
            // String and StringContainer both honour isFixedLength here. CreateData, by contrast,
            // always builds a non-fixed StringData for StringContainer.
            case DataType.StringContainer: sqlParam.DbType =
                (false == isFixedLength) ? DbType.String : DbType.StringFixedLength; break;
            case DataType.Long:
            case DataType.ULong:           sqlParam.DbType = DbType.Int64;    break;
            case DataType.LongNullable:
            case DataType.ULongNullable:   sqlParam.DbType = DbType.Int64;    isNullable = true; break;
        }
        // Size is applied only when it is positive, so passing 0 or a negative number leaves the
        // provider's default size in place.
        if (0 < size) sqlParam.Size = size;
        // This is assigned after the switch so that any forced true from a nullable case is the
        // value that is stored.
        sqlParam.IsNullable  = isNullable;
        cmd.Parameters.Add(sqlParam);
    }
    /// <summary> Create the appropriate BaseData for supplied type. </summary>
    static public BaseData CreateData(DataType dataType)
    {
        // Uses a maximum length of 255 and no fixed length. These settings only affect the Binary
        // and String cases, because the other subclasses take no length.
        return CreateData(dataType, 255, false);
    }
    /// <summary> Create the appropriate BaseData for supplied type. </summary>
    static public BaseData CreateData(DataType dataType, int maxLength, bool isFixedLength)
    {
        // Builds the concrete subclass for each DataType. Only BinaryData and StringData receive
        // the length settings.
        switch (dataType)
        {
            case DataType.Binary:   return new BinaryData(maxLength);
            case DataType.Byte:     return new ByteData();
            case DataType.ByteNullable: return new ByteNullableData();
            case DataType.Bool:     return new BoolData();
            case DataType.BoolNullable: return new BoolNullableData();
            case DataType.Char:     return new CharData();
            case DataType.DateTime: return new DateTimeData();
            case DataType.DateTimeNullable: return new DateTimeNullableData();
            case DataType.Decimal:  return new DecimalData();
            case DataType.DecimalNullable: return new DecimalNullableData();
            case DataType.Double:   return new DoubleData();
            case DataType.DoubleNullable: return new DoubleNullableData();
            case DataType.Float:    return new FloatData();
            case DataType.FloatNullable: return new FloatNullableData();
            case DataType.Int:      return new IntData();
            case DataType.IntNullable: return new IntNullableData();
            case DataType.Long:     return new LongData();
            case DataType.LongNullable: return new LongNullableData();
            case DataType.SByte:    return new SByteData();
            case DataType.SByteNullable: return new SByteNullableData();
            case DataType.Short:    return new ShortData();
            case DataType.ShortNullable: return new ShortNullableData();
            case DataType.String:   return new StringData(maxLength, isFixedLength);
            // StringContainer gets a plain StringData with isFixedLength forced to false, ignoring
            // the argument.
            case DataType.StringContainer: return new StringData(maxLength, false);
            case DataType.UInt:     return new UIntData();
            case DataType.UIntNullable: return new UIntNullableData();
            case DataType.ULong:    return new ULongData();
            case DataType.ULongNullable: return new ULongNullableData();
            case DataType.UShort:   return new UShortData();
            case DataType.UShortNullable: return new UShortNullableData();
        }
        // Any DataType without a case returns an IntData. The caller gets no error and the value
        // is then treated as an int.
        return new IntData();
    }
    /// <summary> Determine the DataType and DataTypeName for supplied name. </summary>
    static public void SetDataTypeFromName(ref string dataTypeName, ref DataType dataType)
    {
        // The match is exact and case-sensitive, so "Int" or " int" fall to the default case. A
        // null name also reaches the default, because no case matches null.
        switch (dataTypeName)
        {
            case DataTypeBinary:         dataType = DataType.Binary;         break;
            case DataTypeBool:           dataType = DataType.Bool;           break;
            case DataTypeBoolNullable:   dataType = DataType.BoolNullable;   break;
            case DataTypeByte:           dataType = DataType.Byte;           break;
            case DataTypeByteNullable:   dataType = DataType.ByteNullable;   break;
            case DataTypeChar:           dataType = DataType.Char;           break;
            case DataTypeDateTime:       dataType = DataType.DateTime;       break;
            case DataTypeDateTimeNullable: dataType = DataType.DateTimeNullable; break;
            case DataTypeDecimal:        dataType = DataType.Decimal;        break;
            case DataTypeDecimalNullable: dataType = DataType.DecimalNullable; break;
            case DataTypeDouble:         dataType = DataType.Double;         break;
            case DataTypeDoubleNullable: dataType = DataType.DoubleNullable; break;
            case DataTypeFloat:          dataType = DataType.Float;          break;
            case DataTypeFloatNullable:  dataType = DataType.FloatNullable;  break;
            case DataTypeInt:            dataType = DataType.Int;            break;
            case DataTypeIntNullable:    dataType = DataType.IntNullable;    break;
            case DataTypeLong:           dataType = DataType.Long;           break;
            case DataTypeLongNullable:   dataType = DataType.LongNullable;   break;
            case DataTypeSByte:          dataType = DataType.SByte;          break;
            case DataTypeSByteNullable:  dataType = DataType.SByteNullable;  break;
            case DataTypeShort:          dataType = DataType.Short;          break;
            case DataTypeShortNullable:  dataType = DataType.ShortNullable;  break;
            case DataTypeString:         dataType = DataType.String;         break;
            case DataTypeStringContainer: dataType = DataType.StringContainer; break;
            case DataTypeUInt:           dataType = DataType.UInt;           break;
            case DataTypeUIntNullable:   dataType = DataType.UIntNullable;   break;
            case DataTypeULong:          dataType = DataType.ULong;          break;
            case DataTypeULongNullable:  dataType = DataType.ULongNullable;  break;
            case DataTypeUShort:         dataType = DataType.UShort;         break;
            case DataTypeUShortNullable: dataType = DataType.UShortNullable; break;
            // Both ref arguments are rewritten here. For example, "integer" comes back as the name
            // "int" with DataType.Int, so the caller sees the substituted name as well as the
            // substituted type.
            default:                     dataTypeName = DataTypeInt;
                                         dataType     = DataType.Int;
                                         break;
        }
    }
    /// <summary> Determine the DataType and DataTypeName for supplied enumeration. </summary>
    static public void SetDataTypeFromType(ref DataType dataType, ref string dataTypeName)
    {
        // This is the reverse of SetDataTypeFromName. For every DataType listed here, the name it
        // produces maps back to the same DataType in that method.
        switch (dataType)
        {
            case DataType.Binary:         dataTypeName = DataTypeBinary;         break;
            case DataType.Bool:           dataTypeName = DataTypeBool;           break;
            case DataType.BoolNullable:   dataTypeName = DataTypeBoolNullable;   break;
            case DataType.Byte:           dataTypeName = DataTypeByte;           break;
            case DataType.ByteNullable:   dataTypeName = DataTypeByteNullable;   break;
            case DataType.Char:           dataTypeName = DataTypeChar;           break;
            case DataType.DateTime:       dataTypeName = DataTypeDateTime;       break;
            case DataType.DateTimeNullable: dataTypeName = DataTypeDateTimeNullable; break;
            case DataType.Decimal:        dataTypeName = DataTypeDecimal;        break;
            case DataType.DecimalNullable: dataTypeName = DataTypeDecimalNullable; break;
            case DataType.Double:         dataTypeName = DataTypeDouble;         break;
            case DataType.DoubleNullable: dataTypeName = DataTypeDoubleNullable; break;
            case DataType.Float:          dataTypeName = DataTypeFloat;          break;
            case DataType.FloatNullable:  dataTypeName = DataTypeFloatNullable;  break;
            // The position of the default case inside the switch has no effect on matching. An
            // unlisted DataType is reset to Int and its name to "int", so both ref arguments
            // change together.
            default:                      dataType     = DataType.Int;
                                          dataTypeName = DataTypeInt;            break;
            case DataType.Int:            dataTypeName = DataTypeInt;            break;
            case DataType.IntNullable:    dataTypeName = DataTypeIntNullable;    break;
            case DataType.Long:           dataTypeName = DataTypeLong;           break;
            case DataType.LongNullable:   dataTypeName = DataTypeLongNullable;   break;
            case DataType.SByte:          dataTypeName = DataTypeSByte;          break;
            case DataType.SByteNullable:  dataTypeName = DataTypeSByteNullable;  break;
            case DataType.Short:          dataTypeName = DataTypeShort;          break;
            case DataType.ShortNullable:  dataTypeName = DataTypeShortNullable;  break;
            case DataType.String:         dataTypeName = DataTypeString;         break;
            case DataType.StringContainer: dataTypeName = DataTypeStringContainer; break;
            case DataType.UInt:           dataTypeName = DataTypeUInt;           break;
            case DataType.UIntNullable:   dataTypeName = DataTypeUIntNullable;   break;
            case DataType.ULong:          dataTypeName = DataTypeULong;          break;
            case DataType.ULongNullable:  dataTypeName = DataTypeULongNullable;  break;
            case DataType.UShort:         dataTypeName = DataTypeUShort;         break;
            case DataType.UShortNullable: dataTypeName = DataTypeUShortNullable; break;
        }
    }
    /// <summary> Bind the value to a database parameter. </summary>
    public virtual void Bind(DbParameter parameter)
    {
        // Copies the raw value, so a null value leaves the parameter's Value as null rather than a
        // database NULL. Use BindNullable when NULL must be sent.
        parameter.Value = _value;
    }
    /// <summary> Condense the supplied value. </summary>
    public virtual void Condense(object value, bool increment) { }
    /// <summary> Convert the value to a string. </summary>
    public override string ToString() => _value?.ToString();
    /// <summary> Bind the nullable value to a database parameter. </summary>
    public void BindNullable(DbParameter parameter)
    {
        // Reads ValueNullable, which subclasses may override, instead of _value. A null result is
        // replaced with DBNull.Value because ADO.NET expects DBNull.Value, not null, to send a
        // database NULL.
        parameter.Value = ValueNullable ?? DBNull.Value;
    }
    /// <summary> Validate the value versus the value type. </summary>
    public virtual void Validate()
    {
        // When _value is null, the null-conditional gives a null bool?, and false == null is
        // false, so a null value passes. Otherwise the type must match exactly. For example, a
        // boxed int with _valueType typeof(long) throws, and so does a subclass instance of
        // _valueType.
        if (false == _value?.GetType().Equals(_valueType))
            throw new BaseDataException(string.Format(CultureInfo.InvariantCulture, "Validate failed, expected type '{0}'.", _valueType.Name));
    }
    #endregion
}
}
