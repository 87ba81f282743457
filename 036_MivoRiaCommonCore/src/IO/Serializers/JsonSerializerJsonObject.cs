/*
 * Passes JsonObject values through unchanged in both directions, so a member typed JsonObject
 * keeps its raw JSON tree. For members not marked nullable, the generated code wraps the value in
 * SerializationUtility.EnsureNotNull when writing and when reading; nullable members are assigned
 * directly.
 */
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO.Serializers
{
    public class JsonSerializerJsonObject : JsonSerializerBase<JsonObject>
    {
        protected override string GetDefinitionType(SerializationManager manager) => "json";

        /// <summary>
        /// The as-cast yields null for any value that is not a JsonObject.
        /// </summary>
        protected override JsonObject CreateJsonObject(object value, int depth, bool isByteKey, SerializationManager manager) =>
            value as JsonObject;

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager) => json;

        public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable) => 
            "JsonObject.ReadJsonObject(" + binaryReaderVariable + ", true)";

        public override void WriteJsonSerializationCode(SerializationManager manager, CodeBuilder codeBuilder, string variable, string variableToSet)
        {
            if (!manager.IsNullable)
                codeBuilder.WriteLine(variableToSet + " = SerializationUtility.EnsureNotNull(" + variable + ", context);");
            else
                codeBuilder.WriteLine(variableToSet + " = " + variable + ";");
        }
        
        public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder, string jsonVariable, string variableToSet)
        {
            if (!manager.IsNullable)
                codeBuilder.WriteLine(variableToSet + " = SerializationUtility.EnsureNotNull(" + jsonVariable + ", context);");
            else
                codeBuilder.WriteLine(variableToSet + " = " + jsonVariable + ";");
        }
    }
}
