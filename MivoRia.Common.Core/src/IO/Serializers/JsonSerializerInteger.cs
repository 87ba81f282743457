/*
 * Maps integer-kind CLR types, byte through ulong plus char, to JSON "integer" values, converting
 * at run time and emitting C# source for generated readers. The generic base handles the JSON
 * side: values become long JsonObjects, or unsigned ones for ulong, and reading clamps into
 * Min..Max before converting to the target type. The two concrete classes emit MessagePack read
 * expressions, one for plain integer types and one for their nullable forms. A Validate call is
 * wrapped around the read when the manager's bounds are narrower than the type's own range, and
 * always for sbyte, char, ushort and uint.
 */
using System;
using System.Reflection.Emit;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;

namespace MivoRia.Common.Core.IO.Serializers
{
    public abstract class JsonSerializerIntegerBase<T> : JsonSerializerBase<T>
    {
        #region ISerializer Members ///////////////////////////////////////////////////////////////////////////

        public override bool CanHandle(SerializationManager manager)
        {
            var type = manager.Type;
            var nullableType = Nullable.GetUnderlyingType(type);

            // An enum's type code is that of its underlying integer, so a type-code test alone
            // would accept it; both plain enums and enums wrapped in Nullable<T> are refused here.
            return type.IsEnum == false && nullableType?.IsEnum != true && base.CanHandle(manager);
        }

        #endregion

        #region Overrides ////////////////////////////////////////////////////////////////////////

        protected override bool CanHandleTypeCode(TypeCode typeCode)
        {
            // Accepts Byte, SByte, Char, Int16, Int32, Int64, UInt16, UInt32 and UInt64; Boolean,
            // Decimal, the floating-point codes and all others return false.
            return typeCode == TypeCode.Byte || typeCode == TypeCode.SByte || typeCode == TypeCode.Char ||
                   typeCode == TypeCode.Int16 || typeCode == TypeCode.Int32 || typeCode == TypeCode.Int32 ||
                   typeCode == TypeCode.Int64 ||
                   typeCode == TypeCode.SByte || typeCode == TypeCode.UInt16 || typeCode == TypeCode.UInt32 ||
                   typeCode == TypeCode.UInt64;
        }

        protected override string GetDefinitionType(SerializationManager manager)
        {
            return "integer";
        }

        protected override void GetMinAndMaxString(SerializationManager manager,
            out string minString, out string maxString)
        {
            minString = GetMinString(manager.Min);
            maxString = GetMaxString(manager.Max, null);
        }

        protected override JsonObject CreateJsonObject(object value, int depth, bool isByteKey,
            SerializationManager manager)
        {
            // ulong keeps its own JsonObject overload because Convert.ToInt64 throws
            // OverflowException for values above long.MaxValue; every other accepted type, char
            // included, widens to long without loss.
            if (value is ulong)
            {
                var number = (ulong)value;
                return new JsonObject(number);
            }
            else
            {
                return new JsonObject(Convert.ToInt64(value));
            }
        }

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            object result;

            if (manager.NonNullableType == typeof(ulong))
            {
                // ulong values are read unsigned and are not clamped to Min and Max.
                result = json.UnsignedIntegerObject;
            }
            else
            {
                // Other types are clamped into Min..Max rather than rejected. Example: Min 0, Max
                // 100 and JSON 250 give Math.Min(100, 250) = 100, then Math.Max(0, 100) = 100;
                // JSON -7 gives -7, then 0.
                result = Math.Max(manager.Min, Math.Min((long)manager.Max, json.IntegerObject));
            }

            var type = manager.Type;
            // Convert.ChangeType cannot take a Nullable<T> target, so the underlying type is used;
            // a boxed int unboxes to int? as well.
            if (_isNullable)
            {
                type = Nullable.GetUnderlyingType(type) ?? type;
            }
            return Convert.ChangeType(result, type);
        }

        protected override bool IsEqual(object value, object defaultValue)
        {
            // ulong is compared as ulong for the same overflow reason as in CreateJsonObject;
            // every other value, and its default, is compared as long.
            if (value is ulong)
            {
                return Convert.ToUInt64(value) == Convert.ToUInt64(defaultValue);
            }
            return Convert.ToInt64(value) == Convert.ToInt64(defaultValue);
        }

        public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder,
                                                          string jsonVariable, string variableToSet)
        {
            var type = manager.Type;
            var nonNullableType = manager.NonNullableType;
            var min = manager.Min;
            var max = manager.Max;
            var minString = min.ToString();
            var maxString = max.ToString();
            // long and ulong get no cast; every other target is cast to the name
            // ObjectUtility.GetCSharpTypeName builds from the declared type, so a nullable target
            // gets a nullable cast.
            var cast = (nonNullableType == typeof(long) || nonNullableType == typeof(ulong))
                           ? string.Empty
                           : "(" + ObjectUtility.GetCSharpTypeName(type, true) + ")";
            // Only ulong uses the unsigned helper; all other types, char included, go through the
            // long helper.
            var funcName = nonNullableType == typeof(ulong) ? "GetULongFromJson" : "GetLongFromJson";
            var isNullable = manager.IsNullable.ToString().ToLower();

            // Emits one assignment such as "v = <cast>SerializationUtility.GetLongFromJson(j,
            // context, false, 0, 100).Value;". The bounds become literals, the lower-cased bool is
            // a valid C# literal, .Value is added only for non-nullable targets, and the generated
            // code needs a variable named context in scope.
            codeBuilder.WriteLine(variableToSet + " = " + cast + "SerializationUtility." + funcName + "(" + jsonVariable +
                                  ", context, " + isNullable + ", " + minString + ", " + maxString + ")" +
                                  (manager.IsNullable ? string.Empty : ".Value") + ";");
        }

        #endregion
    }

    public class JsonSerializerInteger : JsonSerializerIntegerBase<long>
    {
        #region ISerializer Members  //////////////////////////////////////////////////////////////////

        /// <summary>
        /// Returns C# source for an expression, not a value: it reads one MessagePack integer from
        /// the reader named by binaryReaderVariable and is placed in generated code where a
        /// variable named context must exist.
        /// </summary>
        public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable)
        {
            var type = manager.Type;

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte:
                    // The read is wrapped in ValidateByte only when Min is above 0 or Max below
                    // 255; with the full range the bare read is returned. Example: Min 1, Max 255
                    // gives "SerializationUtility.ValidateByte(JsonObject.ReadMessagePackByte(r),
                    // context, 1, 255)".
                    if (manager.Min > 0 || manager.Max < byte.MaxValue)
                    {
                        return string.Format("SerializationUtility.ValidateByte(JsonObject.ReadMessagePackByte({0}), context, {1}, {2})",
                                             binaryReaderVariable, manager.Min, manager.Max);
                    }
                    else
                    {
                        return "JsonObject.ReadMessagePackByte(" + binaryReaderVariable + ")";
                    }

                case TypeCode.SByte:
                    // sbyte is always read through the wider Int16 read and validated, so it has
                    // no bare-read branch.
                    return string.Format("SerializationUtility.ValidateSByte(JsonObject.ReadMessagePackInt16({0}), context, {1}, {2})",
                                         binaryReaderVariable, manager.Min, manager.Max);

                case TypeCode.Char:
                    // char is read as Int32, validated as an unsigned short and cast back to char
                    // in the generated code.
                    return string.Format("(char) SerializationUtility.ValidateUShort(JsonObject.ReadMessagePackInt32({0}), context, {1}, {2})",
                                         binaryReaderVariable, manager.Min, manager.Max);

                case TypeCode.Int16:
                    if (manager.Min > short.MinValue || manager.Max < short.MaxValue)
                    {
                        return string.Format("SerializationUtility.ValidateShort(JsonObject.ReadMessagePackInt16({0}), context, {1}, {2})",
                                             binaryReaderVariable, manager.Min, manager.Max);
                    }
                    else
                    {
                        return "JsonObject.ReadMessagePackInt16(" + binaryReaderVariable + ")";
                    }

                case TypeCode.Int32:
                    // Example: Min -2147483648 and Max 100 differ from the full range at Max, so
                    // "SerializationUtility.ValidateInt(JsonObject.ReadMessagePackInt32(r),
                    // context, -2147483648, 100)" is emitted.
                    if (manager.Min > int.MinValue || manager.Max < int.MaxValue)
                    {
                        return string.Format("SerializationUtility.ValidateInt(JsonObject.ReadMessagePackInt32({0}), context, {1}, {2})",
                                             binaryReaderVariable, manager.Min, manager.Max);
                    }
                    else
                    {
                        return "JsonObject.ReadMessagePackInt32(" + binaryReaderVariable + ")";
                    }

                case TypeCode.Int64:
                    if (manager.Min > long.MinValue || manager.Max < long.MaxValue)
                    {
                        return string.Format("SerializationUtility.ValidateLong(JsonObject.ReadMessagePackInt64({0}), context, {1}, {2})",
                                             binaryReaderVariable, manager.Min, manager.Max);
                    }
                    else
                    {
                        return "JsonObject.ReadMessagePackInt64(" + binaryReaderVariable + ")";
                    }

                case TypeCode.UInt16:
                    // UInt16 and UInt32 are read through the next wider signed read, Int32 and
                    // Int64, and always validated.
                    return string.Format("SerializationUtility.ValidateUShort(JsonObject.ReadMessagePackInt32({0}), context, {1}, {2})",
                                         binaryReaderVariable, manager.Min, manager.Max);

                case TypeCode.UInt32:
                    return string.Format("SerializationUtility.ValidateUInt(JsonObject.ReadMessagePackInt64({0}), context, {1}, {2})",
                                         binaryReaderVariable, manager.Min, manager.Max);

                case TypeCode.UInt64:
                    // The bare unsigned read is used only when both bounds match the full ulong
                    // range.
                    if (manager.Min > 0 || manager.Max < ulong.MaxValue)
                    {
                        return string.Format("SerializationUtility.ValidateULong(JsonObject.ReadMessagePackUInt64({0}), context, {1}, {2})",
                                             binaryReaderVariable, manager.Min, manager.Max);
                    }
                    else
                    {
                        return "JsonObject.ReadMessagePackUInt64(" + binaryReaderVariable + ")";
                    }

                default:
                    // Codes not listed here, such as String or Empty, use the base class's code.
                    return base.GetDeserializationCode(manager, binaryReaderVariable);
            }
        }

        #endregion ISerializer members
    }

    public class JsonSerializerIntegerNullable : JsonSerializerIntegerBase<long?>
    {
        /// <summary>
        /// Follows the same case-by-case rules as JsonSerializerInteger.GetDeserializationCode,
        /// using the Nullable read and Validate variants in each case.
        /// </summary>
        public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable)
        {
            var type = manager.Type;

            // For a non-nullable type, Nullable.GetUnderlyingType returns null,
            // Type.GetTypeCode(null) gives TypeCode.Empty, and the default branch handles it.
            switch (Type.GetTypeCode(Nullable.GetUnderlyingType(type)))
            {
                case TypeCode.Byte:
                    if (manager.Min > 0 || manager.Max < byte.MaxValue)
                    {
                        return string.Format("SerializationUtility.ValidateNullableByte(JsonObject.ReadMessagePackNullableByte({0}), context, {1}, {2})",
                                             binaryReaderVariable, manager.Min, manager.Max);
                    }
                    else
                    {
                        return "JsonObject.ReadMessagePackNullableByte(" + binaryReaderVariable + ")";
                    }

                case TypeCode.SByte:
                    return string.Format("SerializationUtility.ValidateNullableSByte(JsonObject.ReadMessagePackNullableInt16({0}), context, {1}, {2})",
                                         binaryReaderVariable, manager.Min, manager.Max);

                case TypeCode.Char:
                    // As in the plain char case, the generated value is cast back, here to char?.
                    return string.Format("(char?) SerializationUtility.ValidateNullableUShort(JsonObject.ReadMessagePackNullableInt32({0}), context, {1}, {2})",
                                         binaryReaderVariable, manager.Min, manager.Max);

                case TypeCode.Int16:
                    if (manager.Min > short.MinValue || manager.Max < short.MaxValue)
                    {
                        return string.Format("SerializationUtility.ValidateNullableShort(JsonObject.ReadMessagePackNullableInt16({0}), context, {1}, {2})",
                                             binaryReaderVariable, manager.Min, manager.Max);
                    }
                    else
                    {
                        return "JsonObject.ReadMessagePackNullableInt16(" + binaryReaderVariable + ")";
                    }

                case TypeCode.Int32:
                    if (manager.Min > int.MinValue || manager.Max < int.MaxValue)
                    {
                        return string.Format("SerializationUtility.ValidateNullableInt(JsonObject.ReadMessagePackNullableInt32({0}), context, {1}, {2})",
                                             binaryReaderVariable, manager.Min, manager.Max);
                    }
                    else
                    {
                        return "JsonObject.ReadMessagePackNullableInt32(" + binaryReaderVariable + ")";
                    }

                case TypeCode.Int64:
                    if (manager.Min > long.MinValue || manager.Max < long.MaxValue)
                    {
                        return string.Format("SerializationUtility.ValidateNullableLong(JsonObject.ReadMessagePackNullableInt64({0}), context, {1}, {2})",
                                             binaryReaderVariable, manager.Min, manager.Max);
                    }
                    else
                    {
                        return "JsonObject.ReadMessagePackNullableInt64(" + binaryReaderVariable + ")";
                    }

                case TypeCode.UInt16:
                    return string.Format("SerializationUtility.ValidateNullableUShort(JsonObject.ReadMessagePackNullableInt32({0}), context, {1}, {2})",
                                         binaryReaderVariable, manager.Min, manager.Max);

                case TypeCode.UInt32:
                    return string.Format("SerializationUtility.ValidateNullableUInt(JsonObject.ReadMessagePackNullableInt64({0}), context, {1}, {2})",
                                         binaryReaderVariable, manager.Min, manager.Max);

                case TypeCode.UInt64:
                    if (manager.Min > 0 || manager.Max < ulong.MaxValue)
                    {
                        return string.Format("SerializationUtility.ValidateNullableULong(JsonObject.ReadMessagePackNullableUInt64({0}), context, {1}, {2})",
                                             binaryReaderVariable, manager.Min, manager.Max);
                    }
                    else
                    {
                        return "JsonObject.ReadMessagePackNullableUInt64(" + binaryReaderVariable + ")";
                    }

                default:
                    return base.GetDeserializationCode(manager, binaryReaderVariable);
            }
        }
    }
}
