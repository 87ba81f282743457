/*
 * Serializes non-nullable bool. The generated MessagePack read returns a plain bool, and the JSON
 * read asks the helper for non-nullable handling, then unwraps with .Value, so the generated line
 * expects a value.
 */
namespace MivoRia.Common.Core.IO.Serializers
{
    public class JsonSerializerBool : JsonSerializerBoolBase<bool>
    {
        public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable)
        {
            return "JsonObject.ReadMessagePackBool(" + binaryReaderVariable + ")";
        }

        public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder, string jsonVariable,
            string variableToSet)
        {
            codeBuilder.WriteLine(variableToSet + " = SerializationUtility.GetBoolFromJson(" + jsonVariable + ", context, false).Value;");
        }
    }
}
