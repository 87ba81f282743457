/*
 * Reads and writes GlobalVariables as a flat JSON object of string keys and string values, with
 * JSON null standing for GlobalVariables.Invalid in both directions. Reading loads the whole
 * object into a JObject and converts it to a Dictionary<string, string> before wrapping it.
 * Writing walks the entries in enumeration order.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class GlobalVariablesJsonConverter : JsonConverter<GlobalVariables>
    {
        public override GlobalVariables ReadJson(JsonReader reader, System.Type objectType, GlobalVariables existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // A JSON null gives back the Invalid value, not a null reference.
            if (reader.TokenType == JsonToken.Null) return GlobalVariables.Invalid;

            JObject obj = JObject.Load(reader);

            Dictionary<string, string>? dictionary = obj.ToObject<Dictionary<string, string>>();
            // Any failure to produce a dictionary is reported as a serialization error rather than
            // returning a partial value.
            if (dictionary == null) throw new JsonSerializationException("Failed to deserialize JSON object to dictionary for GlobalVariablesJsonConverter.");
            return new GlobalVariables(dictionary);
        }

        public override void WriteJson(JsonWriter writer, GlobalVariables value, JsonSerializer serializer)
        {
            // Invalid is written as null, so a round trip through ReadJson returns Invalid again.
            if (GlobalVariables.Invalid == value)
            {
                writer.WriteNull();
            }
            else
            {
                writer.WriteStartObject();
                foreach (KeyValuePair<string, string> kv in value)
                {
                    writer.WritePropertyName(kv.Key);
                    writer.WriteValue(kv.Value);
                }
                writer.WriteEndObject();
            }
        }
    }
}
