/*
 * Shared logic for integral and char serializers. It accepts those type codes but not enums,
 * writes values as JsonObject integers, and reads them back clamped to the manager's Min and Max
 * and converted to the exact target type. WriteJsonDeserializationCode emits the same read as a
 * SerializationUtility call with the bounds written into the generated source.
 */
using System;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO.Serializers
{
    public abstract class JsonSerializerIntegerBase<T> : JsonSerializerBase<T>
    {
        public override bool CanHandle(SerializationManager manager)
        {
            var underlyingType = Nullable.GetUnderlyingType(manager.Type);
            // Enums and nullable enums report their underlying integer type code, so they are
            // excluded here; otherwise the type-code check would accept them.
            return !manager.Type.IsEnum && !(underlyingType?.IsEnum ?? false) && base.CanHandle(manager);
        }

        protected override bool CanHandleTypeCode(TypeCode typeCode) =>
            typeCode == TypeCode.Int64 || typeCode == TypeCode.Int32 || typeCode == TypeCode.Int16 || typeCode == TypeCode.SByte || typeCode == TypeCode.Byte || typeCode == TypeCode.Char ||
            typeCode == TypeCode.Byte || typeCode == TypeCode.SByte || typeCode == TypeCode.UInt16 || typeCode == TypeCode.UInt32 || typeCode == TypeCode.UInt64;

        protected override string GetDefinitionType(SerializationManager manager) => "integer";

        protected override void GetMinAndMaxString(SerializationManager manager, out string minString, out string maxString)
        {
            minString = GetMinString(manager.Min);
            maxString = GetMaxString(manager.Max, null);
        }

        /// <summary>
        /// ulong keeps its own constructor because Convert.ToInt64 throws OverflowException for
        /// values above long.MaxValue.
        /// </summary>
        protected override JsonObject CreateJsonObject(object value, int depth, bool isByteKey, SerializationManager manager) =>
            value is ulong ulongValue
                ? new JsonObject(ulongValue)
                : new JsonObject(Convert.ToInt64(value));

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            // Non-ulong values are clamped, not rejected: with Min 0 and Max 100, a stored 150
            // reads as 100 and a stored -5 reads as 0.
            var value = manager.NonNullableType == typeof(ulong)
                ? (object) json.UnsignedIntegerObject
                : Math.Max(manager.Min, Math.Min((long) manager.Max, json.IntegerObject));
            var dataType = manager.Type;
            
            // Convert.ChangeType cannot target Nullable<T>, so the underlying type is used for
            // nullable members.
            if (_isNullable)
                dataType = Nullable.GetUnderlyingType(dataType) ?? dataType;

            return Convert.ChangeType(value, dataType);
        }

        protected override bool IsEqual(object value, object defaultValue)
        {
            // Both sides compare as ulong when the value is ulong and as long otherwise, so a
            // boxed int 5 equals a boxed long default of 5.
            if (value is ulong)
                return Convert.ToUInt64(value) == Convert.ToUInt64(defaultValue);

            return Convert.ToInt64(value) == Convert.ToInt64(defaultValue);
        }

        public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder, string jsonVariable, string variableToSet)
        {
            var type = manager.Type;
            var nonNullableType = manager.NonNullableType;
            var minimum = manager.Min;
            var maximum = manager.Max;
            var minStr = minimum.ToString();
            var maxStr = maximum.ToString();

            // The long and ulong helpers already return that width, so a cast is added only for
            // narrower types; .Value is appended when the member is not nullable.
            var cast = nonNullableType == typeof(long) || nonNullableType == typeof(ulong) ? string.Empty : "(" + ObjectUtility.GetCSharpTypeName(type, true) + ")";
            var functionName = nonNullableType == typeof(ulong) ? "GetULongFromJson" : "GetLongFromJson";
            var isNullableStr = manager.IsNullable.ToString().ToLower();
            
            codeBuilder.WriteLine($"{variableToSet} = {cast}SerializationUtility.{functionName}({jsonVariable}, context, {isNullableStr}, {minStr}, {maxStr}){(manager.IsNullable ? string.Empty : ".Value")};");
        }
    }
}
