/*
 * Serializes bool and bool? through JsonObject's boolean form; the two closed subclasses fix T, so
 * the base nullability test sends each field to exactly one of them.
 */
using System;

namespace MivoRia.Common.Core.IO
{
    public class JsonSerializerBool<T> : JsonSerializerBase<T>
    {
        protected override bool CanHandleTypeCode(TypeCode typeCode)
        {
            return typeCode == TypeCode.Boolean;
        }

        protected override string GetDefinitionType(SerializationManager manager)
        {
            return "bool";
        }

        protected override JsonObject CreateJsonObject(object value, int depth, SerializationManager manager)
        {
            return new JsonObject(Convert.ToBoolean(value));
        }

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            return json.BooleanObject;
        }

        /// <summary>
        /// Both sides go through Convert.ToBoolean, so a boxed numeric default of 1 counts as equal
        /// to true.
        /// </summary>
        protected override bool IsEqual(object value, object defaultValue)
        {
            return Convert.ToBoolean(value) == Convert.ToBoolean(defaultValue);
        }
    }

    public class JsonSerializerBool : JsonSerializerBool<bool>
    {
    }

    public class JsonSerializerBoolNullable : JsonSerializerBool<bool?>
    {
    }
}
