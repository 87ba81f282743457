/*
 * Emits C# expressions that read an integral or char value from a MessagePack binary reader, in
 * one class for plain types and one for their nullable forms, each switching on the type code.
 * Every case either reads the type directly, when Min and Max span the whole range of the type, or
 * wraps the read in a SerializationUtility Validate call carrying the configured bounds. The
 * nullable class mirrors the plain one case for case, using the Nullable reader and validator
 * names. Type codes outside the switch go to the base implementation.
 */
using System;

namespace MivoRia.Common.Core.IO.Serializers
{
    public class JsonSerializerInteger : JsonSerializerIntegerBase<long>
    {
        public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable)
        {
            var typeCode = Type.GetTypeCode(manager.Type);

            switch (typeCode)
            {
                case TypeCode.Byte:
                    // Full-range bounds skip validation: Min 0 and Max 255 emit just
                    // "JsonObject.ReadMessagePackByte(r)", while Min 1 and Max 255 emit the
                    // ValidateByte call with 1 and 255.
                    return manager.Min <= byte.MinValue && manager.Max >= byte.MaxValue
                        ? "JsonObject.ReadMessagePackByte(" + binaryReaderVariable + ")"
                        : $"SerializationUtility.ValidateByte(JsonObject.ReadMessagePackByte({binaryReaderVariable}), context, {manager.Min}, {manager.Max})";
                case TypeCode.SByte:
                    // sbyte, char, ushort and uint use a wider signed reader (Int16, Int32 or
                    // Int64) and always go through a Validate call, even when the bounds cover the
                    // full range.
                    return $"SerializationUtility.ValidateSByte(JsonObject.ReadMessagePackInt16({binaryReaderVariable}), context, {manager.Min}, {manager.Max})";
                case TypeCode.Char:
                    // The value returned by ValidateUShort is cast back to char in the generated
                    // code.
                    return $"(char) SerializationUtility.ValidateUShort(JsonObject.ReadMessagePackInt32({binaryReaderVariable}), context, {manager.Min}, {manager.Max})";
                case TypeCode.Int16:
                    return manager.Min <= short.MinValue && manager.Max >= (ulong)short.MaxValue
                        ? "JsonObject.ReadMessagePackInt16(" + binaryReaderVariable + ")"
                        : $"SerializationUtility.ValidateShort(JsonObject.ReadMessagePackInt16({binaryReaderVariable}), context, {manager.Min}, {manager.Max})";
                case TypeCode.Int32:
                    return manager.Min <= int.MinValue && manager.Max >= int.MaxValue
                        ? "JsonObject.ReadMessagePackInt32(" + binaryReaderVariable + ")"
                        : $"SerializationUtility.ValidateInt(JsonObject.ReadMessagePackInt32({binaryReaderVariable}), context, {manager.Min}, {manager.Max})";
                case TypeCode.Int64:
                    return manager.Min <= long.MinValue && manager.Max >= long.MaxValue
                        ? "JsonObject.ReadMessagePackInt64(" + binaryReaderVariable + ")"
                        : $"SerializationUtility.ValidateLong(JsonObject.ReadMessagePackInt64({binaryReaderVariable}), context, {manager.Min}, {manager.Max})";
                case TypeCode.UInt16:
                    return $"SerializationUtility.ValidateUShort(JsonObject.ReadMessagePackInt32({binaryReaderVariable}), context, {manager.Min}, {manager.Max})";
                case TypeCode.UInt32:
                    return $"SerializationUtility.ValidateUInt(JsonObject.ReadMessagePackInt64({binaryReaderVariable}), context, {manager.Min}, {manager.Max})";
                case TypeCode.UInt64:
                    // An unsigned type has no negative values, so any Min of 0 or below counts as
                    // full range at the bottom.
                    return manager.Min <= 0 && manager.Max >= ulong.MaxValue
                        ? "JsonObject.ReadMessagePackUInt64(" + binaryReaderVariable + ")"
                        : $"SerializationUtility.ValidateULong(JsonObject.ReadMessagePackUInt64({binaryReaderVariable}), context, {manager.Min}, {manager.Max})";
            }
            // Type codes not listed in the switch use the base code.
            return base.GetDeserializationCode(manager, binaryReaderVariable);
        }
    }

    public class JsonSerializerIntegerNullable : JsonSerializerIntegerBase<long?>
    {
        public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable)
        {
            // The switch keys on the underlying type because Type.GetTypeCode of a Nullable<T>
            // returns Object, which no case matches.
            var typeCode = Type.GetTypeCode(Nullable.GetUnderlyingType(manager.Type));

            switch (typeCode)
            {
                case TypeCode.Byte:
                    // Same full-range rule as in JsonSerializerInteger, using
                    // ReadMessagePackNullableByte and ValidateNullableByte.
                    return manager.Min <= byte.MinValue && manager.Max >= byte.MaxValue
                        ? "JsonObject.ReadMessagePackNullableByte(" + binaryReaderVariable + ")"
                        : $"SerializationUtility.ValidateNullableByte(JsonObject.ReadMessagePackNullableByte({binaryReaderVariable}), context, {manager.Min}, {manager.Max})";
                case TypeCode.SByte:
                    return $"SerializationUtility.ValidateNullableSByte(JsonObject.ReadMessagePackNullableInt16({binaryReaderVariable}), context, {manager.Min}, {manager.Max})";
                case TypeCode.Char:
                    // The cast is to char? rather than char, so a null result stays null instead
                    // of failing the conversion.
                    return $"(char?) SerializationUtility.ValidateNullableUShort(JsonObject.ReadMessagePackNullableInt32({binaryReaderVariable}), context, {manager.Min}, {manager.Max})";
                case TypeCode.Int16:
                    return manager.Min <= short.MinValue && manager.Max >= (ulong)short.MaxValue
                        ? "JsonObject.ReadMessagePackNullableInt16(" + binaryReaderVariable + ")"
                        : $"SerializationUtility.ValidateNullableShort(JsonObject.ReadMessagePackNullableInt16({binaryReaderVariable}), context, {manager.Min}, {manager.Max})";
                case TypeCode.Int32:
                    return manager.Min <= int.MinValue && manager.Max >= int.MaxValue
                        ? "JsonObject.ReadMessagePackNullableInt32(" + binaryReaderVariable + ")"
                        : $"SerializationUtility.ValidateNullableInt(JsonObject.ReadMessagePackNullableInt32({binaryReaderVariable}), context, {manager.Min}, {manager.Max})";
                case TypeCode.Int64:
                    return manager.Min <= long.MinValue && manager.Max >= long.MaxValue
                        ? "JsonObject.ReadMessagePackNullableInt64(" + binaryReaderVariable + ")"
                        : $"SerializationUtility.ValidateNullableLong(JsonObject.ReadMessagePackNullableInt64({binaryReaderVariable}), context, {manager.Min}, {manager.Max})";
                case TypeCode.UInt16:
                    return $"SerializationUtility.ValidateNullableUShort(JsonObject.ReadMessagePackNullableInt32({binaryReaderVariable}), context, {manager.Min}, {manager.Max})";
                case TypeCode.UInt32:
                    return $"SerializationUtility.ValidateNullableUInt(JsonObject.ReadMessagePackNullableInt64({binaryReaderVariable}), context, {manager.Min}, {manager.Max})";
                case TypeCode.UInt64:
                    // As in the plain class, a Min of 0 or below together with a Max of
                    // ulong.MaxValue reads without validation.
                    return manager.Min <= 0 && manager.Max >= ulong.MaxValue
                        ? "JsonObject.ReadMessagePackNullableUInt64(" + binaryReaderVariable + ")"
                        : $"SerializationUtility.ValidateNullableULong(JsonObject.ReadMessagePackNullableUInt64({binaryReaderVariable}), context, {manager.Min}, {manager.Max})";
            }
            // Unlisted type codes use the base code, as in the plain class.
            return base.GetDeserializationCode(manager, binaryReaderVariable);
        }
    }
}
