/*
 * Serializes DateTime and DateTime? through JsonObject's datetime form; TypeCode.DateTime selects
 * them, and T fixes which nullability each subclass takes.
 */
using System;

namespace MivoRia.Common.Core.IO
{
    public class JsonSerializerDateTime<T> : JsonSerializerBase<T>
    {
        protected override bool CanHandleTypeCode(TypeCode typeCode)
        {
            return typeCode == TypeCode.DateTime;
        }

        protected override string GetDefinitionType(SerializationManager manager)
        {
            return "datetime";
        }

        protected override JsonObject CreateJsonObject(object value, int depth, SerializationManager manager)
        {
            return new JsonObject(Convert.ToDateTime(value));
        }

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            return json.DateTimeObject;
        }

        /// <summary>
        /// DateTime == compares ticks only and ignores Kind, so a UTC value and a local value with
        /// equal ticks count as equal to the default.
        /// </summary>
        protected override bool IsEqual(object value, object defaultValue)
        {
            return Convert.ToDateTime(value) == Convert.ToDateTime(defaultValue);
        }
    }

    public class JsonSerializerDateTime : JsonSerializerDateTime<DateTime>
    {
    }

    public class JsonSerializerDateTimeNullable : JsonSerializerDateTime<DateTime?>
    {
    }
}
