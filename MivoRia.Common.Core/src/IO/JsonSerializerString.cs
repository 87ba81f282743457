/*
 * Passes strings straight to and from JsonObject's string form, with schema type "string" and a
 * "max" entry unless manager.Max is ulong.MaxValue.
 */
using System;

namespace MivoRia.Common.Core.IO
{
    public class JsonSerializerString : JsonSerializerBase<string>
    {
        public override bool CanHandle(SerializationManager manager)
        {
            // Replaces the base nullability and TypeCode test with plain assignability to string.
            return typeof(string).IsAssignableFrom(manager.Type);
        }

        protected override string GetDefinitionType(SerializationManager manager)
        {
            return "string";
        }

        protected override void GetMinAndMaxString(SerializationManager manager, out string minString, out string maxString)
        {
            minString = null;
            maxString = GetMaxString(manager.Max, ulong.MaxValue);
        }

        protected override JsonObject CreateJsonObject(object value, int depth, SerializationManager manager)
        {
            return new JsonObject((string) value);
        }

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            return json.StringObject;
        }
    }
}
