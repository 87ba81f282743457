/*
 * Translates between the DataType enum, SQL parameter types, BaseData value holders and the C#
 * type-name strings declared in BaseData.Data_Type.cs. AddBindParameter appends one typed
 * SqlParameter to a command. CreateData builds an empty BaseData subclass for a DataType. The two
 * SetDataType methods convert a name to an enum value and back. Every switch sends an unlisted
 * input to the Int case, so any input gives an int-shaped result instead of an exception.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Microsoft.CSharp;
using MivoRia.Common.Core;

namespace MivoRia.Common.Data
{
	public abstract partial class BaseData : ICloneable
	{
		/// <summary>
		/// Builds one SqlParameter from the DataType, optional size and nullability, and appends it
		/// after any parameters the command already holds. Each Nullable case sets isNullable to
		/// true, so the caller's flag can only add nullability, never remove it.
		/// </summary>
		static public void AddBindParameter(DbCommand cmd, DataType dataType, string parameterName, int size, bool isFixedLength, bool isNullable)
		{
			SqlParameter param = new SqlParameter();
			param.ParameterName = parameterName;

			// Except for SByte and UInt, unsigned and signed variants share the DbType of the same width, so a ulong above
			// long.MaxValue or a ushort above short.MaxValue has no matching signed range.
			switch (dataType)
			{
				case DataType.Binary: param.DbType = DbType.Binary; break;
				case DataType.Bool: param.DbType = DbType.Boolean; break;
				case DataType.BoolNullable: param.DbType = DbType.Boolean; isNullable = true; break;

				case DataType.Byte: param.DbType = DbType.Byte; break;
				// sbyte runs from -128 to 127, and the unsigned DbType.Byte cannot hold the
				// negative half, so the next wider signed type is used.
				case DataType.SByte: param.DbType = DbType.Int16; break;
				case DataType.ByteNullable: param.DbType = DbType.Byte; isNullable = true; break;
				case DataType.SByteNullable: param.DbType = DbType.Int16; isNullable = true; break;

				case DataType.DateTime: param.DbType = DbType.DateTime; break;
				case DataType.DateTimeNullable: param.DbType = DbType.DateTime; isNullable = true; break;

				case DataType.Decimal: param.DbType = DbType.Decimal; break;
				case DataType.DecimalNullable: param.DbType = DbType.Decimal; isNullable = true; break;

				case DataType.Double: param.DbType = DbType.Double; break;
				case DataType.DoubleNullable: param.DbType = DbType.Double; isNullable = true; break;

				case DataType.Float: param.DbType = DbType.Single; break;
				case DataType.FloatNullable: param.DbType = DbType.Single; isNullable = true; break;


				case DataType.IntNullable: param.DbType = DbType.Int32; isNullable = true; break;
				// uint reaches 4294967295, which is above Int32.MaxValue (2147483647), so the
				// value needs the 64-bit type.
				case DataType.UInt: param.DbType = DbType.Int64; break;
				case DataType.UIntNullable: param.DbType = DbType.Int64; isNullable = true; break;

				// char is a 16-bit unsigned value, so like ushort it shares Int16 and has no
				// matching signed range above 32767.
				case DataType.Char: 
				case DataType.Short: 
				case DataType.UShort: param.DbType = DbType.Int16; break;

				case DataType.ShortNullable: 
				case DataType.UShortNullable: param.DbType = DbType.Int16; isNullable = true; break;

				case DataType.String:
				// Here both string kinds follow isFixedLength, while CreateData always builds
				// StringContainer as variable length.
				case DataType.StringContainer: param.DbType = isFixedLength ? DbType.StringFixedLength : DbType.String; break;

				case DataType.Long:
				case DataType.ULong: param.DbType = DbType.Int64; break;

				case DataType.LongNullable:
				case DataType.ULongNullable: param.DbType = DbType.Int64; isNullable = true; break;

				// Int and any unlisted value fall through to Int32.
				default: param.DbType = DbType.Int32; break;
			}

			// Size is set only for a positive value, so passing 0 or a negative number leaves the
			// parameter's Size unset.
			if (0 < size)
			{
				param.Size = size;
			}

			// By this point isNullable may already have been forced to true by a Nullable case
			// above.
			param.IsNullable = isNullable;

			cmd.Parameters.Add(param);
		}

		/// <summary>
		/// Uses a default maxLength of 255 and variable length, which only matter for the Binary
		/// and string holders.
		/// </summary>
		static public BaseData CreateData(DataType dataType)
		{
			return CreateData(dataType, 255, false);
		}

		/// <summary>
		/// Returns a new, empty holder on each call. Only BinaryData and StringData receive
		/// maxLength. Int and any unlisted value produce an IntData.
		/// </summary>
		static public BaseData CreateData(DataType dataType, int maxLength, bool isFixedLength)
		{
			switch (dataType)
			{
				case DataType.Binary: return new BinaryData(maxLength);

				case DataType.Byte: return new ByteData();
				case DataType.ByteNullable: return new ByteNullableData();

				case DataType.Bool: return new BoolData();
				case DataType.BoolNullable: return new BoolNullableData();

				case DataType.Char: return new CharData();

				case DataType.DateTime: return new DateTimeData();
				case DataType.DateTimeNullable: return new DateTimeNullableData();

				case DataType.Decimal: return new DecimalData();
				case DataType.DecimalNullable: return new DecimalNullableData();

				case DataType.Double: return new DoubleData();
				case DataType.DoubleNullable: return new DoubleNullableData();

				case DataType.Float: return new FloatData();
				case DataType.FloatNullable: return new FloatNullableData();

				case DataType.IntNullable: return new IntNullableData();

				case DataType.Long: return new LongData();
				case DataType.LongNullable: return new LongNullableData();

				case DataType.SByte: return new SByteData();
				case DataType.SByteNullable: return new SByteNullableData();

				case DataType.Short: return new ShortData();
				case DataType.ShortNullable: return new ShortNullableData();

				case DataType.String: return new StringData(maxLength, isFixedLength);
				// The container kind ignores isFixedLength and is always built as variable length.
				case DataType.StringContainer: return new StringData(maxLength, false);

				case DataType.UInt: return new UIntData();
				case DataType.UIntNullable: return new UIntNullableData();

				case DataType.ULong: return new ULongData();
				case DataType.ULongNullable: return new ULongNullableData();

				case DataType.UShort: return new UShortData();
				case DataType.UShortNullable: return new UShortNullableData();

				default: return new IntData();
			}
		}

		/// <summary>
		/// Matching is an exact, case-sensitive string switch against the DataType* constants. Both
		/// arguments are ref because an unknown name is also rewritten. For example, "Int32", "Int"
		/// or a null name all become "int" with DataType.Int, so the caller's pair always stays
		/// consistent.
		/// </summary>
		static public void SetDataTypeFromName(ref string dataTypeName, ref DataType dataType)
		{
			switch (dataTypeName)
			{
				case DataTypeInt: dataType = DataType.Int; break;
				case DataTypeIntNullable: dataType = DataType.IntNullable; break;

				case DataTypeLong: dataType = DataType.Long; break;
				case DataTypeLongNullable: dataType = DataType.LongNullable; break;

				case DataTypeSByte: dataType = DataType.SByte; break;
				case DataTypeSByteNullable: dataType = DataType.SByteNullable; break;

				case DataTypeShort: dataType = DataType.Short; break;
				case DataTypeShortNullable: dataType = DataType.ShortNullable; break;

				case DataTypeString: dataType = DataType.String; break;
				case DataTypeStringContainer: dataType = DataType.StringContainer; break;

				case DataTypeUInt: dataType = DataType.UInt; break;
				case DataTypeUIntNullable: dataType = DataType.UIntNullable; break;

				case DataTypeULong: dataType = DataType.ULong; break;
				case DataTypeULongNullable: dataType = DataType.ULongNullable; break;

				case DataTypeUShort: dataType = DataType.UShort; break;
				case DataTypeUShortNullable: dataType = DataType.UShortNullable; break;

				case DataTypeBinary: dataType = DataType.Binary; break;
				case DataTypeBool: dataType = DataType.Bool; break;
				case DataTypeBoolNullable: dataType = DataType.BoolNullable; break;

				case DataTypeByte: dataType = DataType.Byte; break;
				case DataTypeByteNullable: dataType = DataType.ByteNullable; break;

				case DataTypeChar: dataType = DataType.Char; break;

				case DataTypeDateTime: dataType = DataType.DateTime; break;
				case DataTypeDateTimeNullable: dataType = DataType.DateTimeNullable; break;

				case DataTypeDecimal: dataType = DataType.Decimal; break;
				case DataTypeDecimalNullable: dataType = DataType.DecimalNullable; break;

				case DataTypeDouble: dataType = DataType.Double; break;
				case DataTypeDoubleNullable: dataType = DataType.DoubleNullable; break;

				case DataTypeFloat: dataType = DataType.Float; break;
				case DataTypeFloatNullable: dataType = DataType.FloatNullable; break;

				default: dataTypeName = DataTypeInt; dataType = DataType.Int; break;
			}
		}

		/// <summary>
		/// Inverse of SetDataTypeFromName. For every listed value, converting to a name and back
		/// gives the same pair. An unlisted enum value resets dataType itself to Int, along with
		/// the name.
		/// </summary>
		static public void SetDataTypeFromType(ref DataType dataType, ref string dataTypeName)
		{
			switch (dataType)
			{
				case DataType.Int: dataTypeName = DataTypeInt; break;
				case DataType.IntNullable: dataTypeName = DataTypeIntNullable; break;

				case DataType.Long: dataTypeName = DataTypeLong; break;
				case DataType.LongNullable: dataTypeName = DataTypeLongNullable; break;

				case DataType.SByte: dataTypeName = DataTypeSByte; break;
				case DataType.SByteNullable: dataTypeName = DataTypeSByteNullable; break;

				case DataType.Short: dataTypeName = DataTypeShort; break;
				case DataType.ShortNullable: dataTypeName = DataTypeShortNullable; break;

				case DataType.String: dataTypeName = DataTypeString; break;
				case DataType.StringContainer: dataTypeName = DataTypeStringContainer; break;

				case DataType.UInt: dataTypeName = DataTypeUInt; break;
				case DataType.UIntNullable: dataTypeName = DataTypeUIntNullable; break;

				case DataType.ULong: dataTypeName = DataTypeULong; break;
				case DataType.ULongNullable: dataTypeName = DataTypeULongNullable; break;

				case DataType.UShort: dataTypeName = DataTypeUShort; break;
				case DataType.UShortNullable: dataTypeName = DataTypeUShortNullable; break;

				case DataType.Binary: dataTypeName = DataTypeBinary; break;
				case DataType.Bool: dataTypeName = DataTypeBool; break;
				case DataType.BoolNullable: dataTypeName = DataTypeBoolNullable; break;

				case DataType.Byte: dataTypeName = DataTypeByte; break;
				case DataType.ByteNullable: dataTypeName = DataTypeByteNullable; break;

				case DataType.Char: dataTypeName = DataTypeChar; break;

				case DataType.DateTime: dataTypeName = DataTypeDateTime; break;
				case DataType.DateTimeNullable: dataTypeName = DataTypeDateTimeNullable; break;

				case DataType.Decimal: dataTypeName = DataTypeDecimal; break;
				case DataType.DecimalNullable: dataTypeName = DataTypeDecimalNullable; break;

				case DataType.Double: dataTypeName = DataTypeDouble; break;
				case DataType.DoubleNullable: dataTypeName = DataTypeDoubleNullable; break;

				case DataType.Float: dataTypeName = DataTypeFloat; break;
				case DataType.FloatNullable: dataTypeName = DataTypeFloatNullable; break;

				default: dataType = DataType.Int; dataTypeName = DataTypeInt; break;
			}
		}
	}
}
