/*
 * Shared base for the DateTime and DateTime? serializers. It claims the DateTime type code and
 * names the definition type "datetime". It converts through Convert.ToDateTime both when building
 * a JsonObject and when comparing a value with its default.
 */
using System;

namespace MivoRia.Common.Core.IO.Serializers
{
    public abstract class JsonSerializerDateTimeBase<T> : JsonSerializerBase<T>
    {
        protected override bool CanHandleTypeCode(TypeCode typeCode)
        {
            return typeCode == TypeCode.DateTime;
        }

        protected override string GetDefinitionType(SerializationManager manager)
        {
            return "datetime";
        }

        protected override JsonObject CreateJsonObject(object value, int depth, bool isByteKey, SerializationManager manager)
        {
            return new JsonObject(Convert.ToDateTime(value));
        }

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            return json.DateTimeObject;
        }

        protected override bool IsEqual(object value, object defaultValue)
        {
            // DateTime == compares ticks only, so two values that differ only in Kind count as
            // equal.
            return Convert.ToDateTime(value) == Convert.ToDateTime(defaultValue);
        }
   }
}
