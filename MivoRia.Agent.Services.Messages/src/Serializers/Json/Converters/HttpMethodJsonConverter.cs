/*
 * Converts HttpMethod to and from its string form. A string token becomes new HttpMethod(s) and a
 * null token value reads as null. Writing emits value.ToString().
 */
using System.Net.Http;

using Newtonsoft.Json;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class HttpMethodJsonConverter : JsonConverter<HttpMethod>
    {
        public override HttpMethod? ReadJson(JsonReader reader, System.Type objectType, HttpMethod? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            string? s = (string?)reader.Value;
            return null == s ? null : new HttpMethod(s);
        }

        public override void WriteJson(JsonWriter writer, HttpMethod? value, JsonSerializer serializer)
        {
            writer.WriteValue(value!.ToString());
        }
    }
}
