/*
 * Handles byte arrays, passing them to and from JsonObject's binary form unchanged, with schema
 * type "binary" and an optional length limit.
 */
using System;

namespace MivoRia.Common.Core.IO
{
    public class JsonSerializerBinary : JsonSerializerBase<byte[]>
    {
        /// <summary>
        /// Replaces the base nullability and TypeCode test: only array types whose element type is
        /// byte are accepted.
        /// </summary>
        public override bool CanHandle(SerializationManager manager)
        {
            Type type = manager.Type;
            if (type.IsArray)
            {
                Type subType = type.GetElementType();
                return subType != null && subType == typeof(byte);
            }
            return false;
        }

        protected override void GetMinAndMaxString(SerializationManager manager, out string minString, out string maxString)
        {
            minString = null;
            // ulong.MaxValue is passed as the default, so a Max left at ulong.MaxValue writes no
            // "max" entry, while 255 writes "byte.max".
            maxString = GetMaxString(manager.Max, ulong.MaxValue);
        }

        protected override string GetDefinitionType(SerializationManager manager)
        {
            return "binary";
        }

        protected override JsonObject CreateJsonObject(object value, int depth, SerializationManager manager)
        {
            return new JsonObject((byte[]) value);
        }

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            return json.BinaryObject;
        }
    }
}
