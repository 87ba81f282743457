/*
 * Handles string members. Values are wrapped into and taken out of JsonObject strings, and the
 * generated code reads them through SerializationUtility helpers that receive the nullability flag
 * and an optional length limit.
 */
using System;
using System.Linq;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO.Serializers
{
    public class JsonSerializerString : JsonSerializerBase<string>
    {
        /// <summary>
        /// string is sealed, so IsAssignableFrom matches only string itself.
        /// </summary>
        public override bool CanHandle(SerializationManager manager) => typeof(string).IsAssignableFrom(manager.Type);

        protected override string GetDefinitionType(SerializationManager manager) => "string";

        protected override void GetMinAndMaxString(SerializationManager manager, out string minString, out string maxString)
        {
            minString = null;
            maxString = GetMaxString(manager.Max, ulong.MaxValue);
        }

        protected override JsonObject CreateJsonObject(object value, int depth, bool isByteKey, SerializationManager manager) => new JsonObject((string) value);

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager) => json.StringObject;

        public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable) =>
            $"SerializationUtility.DeserializeString({binaryReaderVariable}, context, {manager.IsNullable.ToString().ToLower()}, " +
            $"{(manager.Max <= 0 || manager.Max >= int.MaxValue ? "null" : manager.Max.ToString())})";

        public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder, string jsonVariable, string variableToSet)
        {
            // The JSON path takes its limit from MaxCount, not Max, and only int.MaxValue maps to
            // null.
            var max = manager.MaxCount;
            codeBuilder.WriteLine($"{variableToSet} = SerializationUtility.GetStringFromJson({jsonVariable}, context, {manager.IsNullable.ToString().ToLower()}, {(max == int.MaxValue ? "null" : max.ToString())});");
        }
    }
}
