/*
 * Converts IPAddress to and from its text form with IPAddress.Parse and ToString. A null token
 * value reads as null, and a malformed address string makes Parse throw a FormatException.
 */
using System.Net;

using Newtonsoft.Json;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class IPAddressJsonConverter : JsonConverter<IPAddress>
    {
        public override IPAddress? ReadJson(JsonReader reader, System.Type objectType, IPAddress? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            string? s = (string?)reader.Value;
            return null == s ? null : IPAddress.Parse(s);
        }

        public override void WriteJson(JsonWriter writer, IPAddress? value, JsonSerializer serializer)
        {
            writer.WriteValue(value!.ToString());
        }
    }
}
