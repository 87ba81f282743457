/*
 * Serializes TimeSpan and TimeSpan? through JsonObject's timespan form.
 */
using System;

namespace MivoRia.Common.Core.IO
{
    /// <summary>
    /// There is no CanHandleTypeCode override, because TimeSpan reports TypeCode.Object; the base
    /// test matches on nullability and on assignability from T's underlying TimeSpan.
    /// </summary>
    public class JsonSerializerTimeSpan<T> : JsonSerializerBase<T>
    {
        protected override string GetDefinitionType(SerializationManager manager)
        {
            return "timespan";
        }

        protected override JsonObject CreateJsonObject(object value, int depth, SerializationManager manager)
        {
            return new JsonObject((TimeSpan)value);
        }

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            return json.TimeSpanObject;
        }
    }

    public class JsonSerializerTimeSpan : JsonSerializerTimeSpan<TimeSpan>
    {

    }
    public class JsonSerializerTimeSpanNullable : JsonSerializerTimeSpan<TimeSpan?>
    {
        /// <summary>
        /// Only non-null values reach this method, because base Serialize handles null before
        /// calling it.
        /// </summary>
        protected override JsonObject CreateJsonObject(object value, int depth, SerializationManager manager)
        {
            return new JsonObject(((TimeSpan?)value).Value);
        }
    }
}
