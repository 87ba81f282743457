/*
 * Serializes whole-number members as JSON integers and reads them back through long or ulong, then
 * converts to the member's own type. CanHandle turns away enums and nullable enums before
 * deferring to the base check. Writing, reading and equality each take a separate ulong branch so
 * values above long.MaxValue never pass through Convert.ToInt64. The two concrete classes only fix
 * the base type argument to long or long?.
 */
using System;

namespace MivoRia.Common.Core.IO
{
    public class JsonSerializerInteger<T> : JsonSerializerBase<T>
    {
        public override bool CanHandle(SerializationManager manager)
        {
            Type type = manager.Type;
            // GetUnderlyingType gives null for a non-nullable type, and the null test below lets
            // that case pass.
            Type nonNullableType = Nullable.GetUnderlyingType(type);
            // Enums are excluded so that they go to the enum serializers, which derive from this
            // class.
            return !type.IsEnum && (nonNullableType == null || !nonNullableType.IsEnum) && base.CanHandle(manager);
        }

        protected override bool CanHandleTypeCode(TypeCode typeCode)
        {
            // UInt64 is listed here so that ulong members reach the unsigned read branch.
            return typeCode == TypeCode.Byte || typeCode == TypeCode.SByte || typeCode == TypeCode.Char || typeCode == TypeCode.Int16
                    || typeCode == TypeCode.Int32 || typeCode == TypeCode.Int32 || typeCode == TypeCode.Int64 || typeCode == TypeCode.SByte
                    || typeCode == TypeCode.UInt16 || typeCode == TypeCode.UInt32 || typeCode == TypeCode.UInt64;
        }

        protected override string GetDefinitionType(SerializationManager manager)
        {
            return "integer";
        }

        protected override void GetMinAndMaxString(SerializationManager manager, out string minString, out string maxString)
        {
            minString = GetMinString(manager.Min);
            maxString = GetMaxString(manager.Max);
        }

        protected override JsonObject CreateJsonObject(object value, int depth, SerializationManager manager)
        {
            // Char and the other narrower types all fit in a long, so only ulong needs its own
            // constructor.
            if (value is ulong)
            {
                return new JsonObject((ulong)value);
            }
            return new JsonObject(Convert.ToInt64(value));
        }

        /// <summary>
        /// Signed values are clamped rather than rejected: with Min 0 and Max 100, a JSON 250 reads
        /// as 100 and -5 reads as 0.
        /// </summary>
        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            object newValue;
            if (manager.NonNullableType == typeof(ulong))
            {
                // ulong is read unsigned and without clamping, so values above long.MaxValue
                // survive.
                newValue = json.UnsignedIntegerObject;
            }
            else
            {
                // (long)Max wraps to -1 when Max is above long.MaxValue, so every value would
                // clamp to the lower bound.
                newValue = Math.Max(manager.Min, Math.Min((long)manager.Max, json.IntegerObject));
            }
            Type returnType = manager.Type;
            // Convert.ChangeType cannot target Nullable<T>, so the underlying type is used, and
            // the boxed result still assigns to the nullable member.
            if (_isNullable)
            {
                returnType = Nullable.GetUnderlyingType(returnType) ?? returnType;
            }
            return Convert.ChangeType(newValue, returnType);
        }

        protected override bool IsEqual(object value, object defaultValue)
        {
            // When value is a ulong, defaultValue is also read as a ulong, so two large unsigned
            // values compare without overflow.
            if (value is ulong)
            {
                return Convert.ToUInt64(value) == Convert.ToUInt64(defaultValue);
            }
            return Convert.ToInt64(value) == Convert.ToInt64(defaultValue);
        }
    }

    public class JsonSerializerInteger : JsonSerializerInteger<long>
    {

    }
    public class JsonSerializerIntegerNullable : JsonSerializerInteger<long?>
    {

    }
}
