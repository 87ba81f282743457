/*
 * Serializes JsonObject members by passing the value through in both directions, with no
 * conversion in the runtime methods or in the generated code. The only extra step is the
 * EnsureNotNull guard that the generated code adds for non-nullable members.
 */
using System.Reflection.Emit;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;

namespace MivoRia.Common.Core.IO.Serializers
{
    /// <summary>
    /// Passes JsonObject values through unchanged; a value that is not a JsonObject turns into null
    /// through the as cast.
    /// </summary>
    public class JsonSerializerJsonObject : JsonSerializerBase<JsonObject>
    {
        #region Overrides ////////////////////////////////////////////////////////////////////////

        protected override string GetDefinitionType(SerializationManager manager)
        {
            return "json";
        }

        protected override JsonObject CreateJsonObject(object value, int depth, bool isByteKey,
            SerializationManager manager)
        {
            // Null input also gives null here; unlike the IP address serializer, no JSON null
            // object is built from a null byte array.
            return value as JsonObject;
        }

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            // No conversion is needed because the target type is JsonObject itself; depth and
            // manager are not used.
            return json;
        }

        public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable)
        {
            // This returns code text, not a value: the expression is placed in generated
            // deserializers and reads a JsonObject from the named binary reader.
            return "JsonObject.ReadJsonObject(" + binaryReaderVariable + ", true)";
        }

        /// <summary>
        /// For non-nullable members the generated code goes through EnsureNotNull with the context,
        /// so a null is reported there instead of being stored.
        /// </summary>
        public override void WriteJsonSerializationCode(SerializationManager manager, CodeBuilder codeBuilder,
                                                        string variable, string variableToSet)
        {
            if (manager.IsNullable == false)
            {
                codeBuilder.WriteLine(variableToSet + " = SerializationUtility.EnsureNotNull(" + variable + ", context);");
            }
            else
            {
                codeBuilder.WriteLine(variableToSet + " = " + variable + ";");
            }
        }

        public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder,
                                                          string jsonVariable, string variableToSet)
        {
            if (manager.IsNullable == false)
            {
                // This is the same guard as in serialization, applied to the incoming JSON, so a
                // null input for a non-nullable member is reported through the context.
                codeBuilder.WriteLine(variableToSet + " = SerializationUtility.EnsureNotNull(" + jsonVariable + ", context);");
            }
            else
            {
                // Nullable members take the JSON value directly, null included.
                codeBuilder.WriteLine(variableToSet + " = " + jsonVariable + ";");
            }
        }

        #endregion
    }
}
