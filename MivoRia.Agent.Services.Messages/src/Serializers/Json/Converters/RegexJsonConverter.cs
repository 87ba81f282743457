/*
 * Converts Regex to and from its pattern string. Reading builds new Regex(s) with default options.
 * Writing emits ToString(), which returns only the pattern, so options are not carried in the
 * JSON.
 */
using System.Text.RegularExpressions;

using Newtonsoft.Json;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class RegexJsonConverter : JsonConverter<Regex>
    {
        public override Regex? ReadJson(JsonReader reader, System.Type objectType, Regex? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            string? s = (string?)reader.Value;
            return null == s ? null : new Regex(s);
        }

        public override void WriteJson(JsonWriter writer, Regex? value, JsonSerializer serializer)
        {
            writer.WriteValue(value!.ToString());
        }
    }
}
