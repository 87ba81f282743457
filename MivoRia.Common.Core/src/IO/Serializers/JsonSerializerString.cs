/*
 * Serializes strings as JSON "string" definitions and emits C# source for generated readers, both
 * from a binary stream through DeserializeString and from JSON through GetStringFromJson. Length
 * limits come from the manager: Max for the binary path and MaxCount for the JSON path.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;

namespace MivoRia.Common.Core.IO.Serializers
{
    public class JsonSerializerString :	JsonSerializerBase<string>
    {
        #region ISerializer Members ///////////////////////////////////////////////////////////////////////////

        public override bool CanHandle(SerializationManager manager)
        {
            // string is sealed, so this is true only when manager.Type is string itself.
            return typeof(string).IsAssignableFrom(manager.Type);
        }

        #endregion

        #region Overrides ////////////////////////////////////////////////////////////////////////

        protected override string GetDefinitionType(SerializationManager manager)
        {
            return "string";
        }

        protected override void GetMinAndMaxString(SerializationManager manager,
            out string minString, out string maxString)
        {
            // Strings report no minimum.
            minString = null;
            maxString = GetMaxString(manager.Max, ulong.MaxValue);
        }

        protected override JsonObject CreateJsonObject(object value, int depth, bool isByteKey,
            SerializationManager manager)
        {
            return new JsonObject((string)value);
        }

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            return json.StringObject;
        }

        public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable)
        {
            // Max is written as a literal only when it lies strictly between 0 and int.MaxValue;
            // any other value becomes "null". Example: Max 50 on a nullable target emits
            // "SerializationUtility.DeserializeString(r, context, true, 50)".
            return "SerializationUtility.DeserializeString(" + binaryReaderVariable + ", context, "
                + manager.IsNullable.ToString().ToLower() + ", "
                + ((manager.Max > 0 && manager.Max < int.MaxValue)
                        ? manager.Max.ToString() : "null") + ")";
        }

        public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder,
            string jsonVariable, string variableToSet)
        {
            var count = manager.MaxCount;

            // A MaxCount of int.MaxValue is written as null; any other count, 0 included, is
            // written as a literal.
            codeBuilder.WriteLine(variableToSet + " = SerializationUtility.GetStringFromJson(" +
                                  jsonVariable + ", context, " + manager.IsNullable.ToString().ToLower() + ", "
                                  + (count == int.MaxValue ? "null" : count.ToString()) + ");");
        }

        #endregion
    }
}
