/*
 * Handles byte-array members. It accepts only types that are arrays of byte, reports them as
 * "binary" with no lower bound, and stores the array directly inside a JsonObject in both
 * directions. It also emits C# source snippets that call SerializationUtility helpers to read the
 * bytes back from a MessagePack reader or from JSON, passing along the manager's nullability and a
 * length limit.
 */
using System;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO.Serializers
{
    public class JsonSerializerBinary : JsonSerializerBase<byte[]>
    {
        public override bool CanHandle(SerializationManager manager)
        {
            var type = manager.Type;
            // Non-array types are rejected, and so are arrays of anything but byte; for byte[][]
            // the element type is byte[], so it fails too.
            if (type.IsArray)
            {
                var elementType = type.GetElementType();
                return elementType != null && elementType == typeof(byte);
            }

            return false;
        }

        protected override void GetMinAndMaxString(SerializationManager manager, out string minString, out string maxString)
        {
            minString = null;
            // No minimum is reported; the maximum comes from manager.Max, with ulong.MaxValue
            // passed as the bound for GetMaxString.
            maxString = GetMaxString(manager.Max, ulong.MaxValue);
        }

        protected override string GetDefinitionType(SerializationManager manager)
        {
            return "binary";
        }

        protected override JsonObject CreateJsonObject(object value, int depth, bool isByteKey, SerializationManager manager)
        {
            return new JsonObject((byte[])value);
        }

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            return json.BinaryObject;
        }

        #region Serialization/Deserialization generated code

        public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable)
        {
            // The limit is emitted as a literal only when Max lies strictly between 0 and
            // int.MaxValue: Max 1024 gives ", 1024)", while 0 or int.MaxValue gives ", null)".
            // Nullability becomes a lowercase C# literal such as "true".
            return "SerializationUtility.DeserializeBinary("
                   + binaryReaderVariable + ", context, "
                   + ((manager.IsNullable).ToString().ToLower())
                   + ", " + ((manager.Max > 0 && manager.Max < int.MaxValue) ? manager.Max.ToString() : "null") + ")";
        }

        public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder, string jsonVariable,
            string variableToSet)
        {
            // JSON reading uses MaxCount instead of Max, and only the exact value int.MaxValue
            // maps to null, so any other value, zero included, is emitted literally.
            var maxCount = manager.MaxCount;
            codeBuilder.WriteLine(variableToSet + " = SerializationUtility.GetBinaryFromJson("
                                  + jsonVariable + ", context, " + ((manager.IsNullable).ToString().ToLower())
                                  + ", " + ((maxCount == int.MaxValue) ? "null" : maxCount.ToString()) + ");");
        }

        #endregion
    }
}
