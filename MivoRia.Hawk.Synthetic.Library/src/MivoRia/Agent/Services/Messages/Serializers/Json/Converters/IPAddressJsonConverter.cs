/*
 * Stores an IPAddress as its textual form and parses it back, mapping a JSON null to a null
 * address.
 */
using Newtonsoft.Json;
using System;
using System.Net;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class IPAddressJsonConverter : JsonConverter<IPAddress>
    {
        public override IPAddress ReadJson(JsonReader reader, Type objectType, IPAddress existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            string ipAddress = (string)reader.Value;
            if (ipAddress == null)
            {
                return null;
            }

            // IPAddress.Parse throws FormatException for text that is not a valid IPv4 or IPv6
            // address.
            return IPAddress.Parse(ipAddress);
        }

        public override void WriteJson(JsonWriter writer, IPAddress value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }
}
