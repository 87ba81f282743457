/*
 * Serializes bool?. The generated code reads a nullable MessagePack bool, and the JSON read passes
 * true for nullability and assigns the result without .Value, so a missing value can stay null.
 */
namespace MivoRia.Common.Core.IO.Serializers
{
    public class JsonSerializerBoolNullable : JsonSerializerBoolBase<bool?>
    {
        public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable)
        {
            return "JsonObject.ReadMessagePackNullableBool(" + binaryReaderVariable + ")";
        }

        public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder,
            string jsonVariable,string variableToSet)
        {
            codeBuilder.WriteLine(variableToSet + " = SerializationUtility.GetBoolFromJson(" + jsonVariable + ", context, true);");
        }
    }
}
