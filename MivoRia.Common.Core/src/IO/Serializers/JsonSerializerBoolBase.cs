/*
 * Shared base for the bool and bool? serializers. It claims the Boolean type code and names the
 * definition type "bool". Both JsonObject creation and the default comparison go through
 * Convert.ToBoolean, so a value and its default compare by truth value.
 */
using System;

namespace MivoRia.Common.Core.IO.Serializers
{
    public abstract class JsonSerializerBoolBase<T> : JsonSerializerBase<T>
    {
        protected override bool CanHandleTypeCode(TypeCode typeCode)
        {
            return typeCode == TypeCode.Boolean;
        }

        protected override string GetDefinitionType(SerializationManager manager)
        {
            return "bool";
        }

        protected override JsonObject CreateJsonObject(object value, int depth, bool isByteKey, SerializationManager manager)
        {
            return new JsonObject(Convert.ToBoolean(value));
        }

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            return json.BooleanObject;
        }

        protected override bool IsEqual(object value, object defaultValue)
        {
            return Convert.ToBoolean(value) == Convert.ToBoolean(defaultValue);
        }
    }
}
