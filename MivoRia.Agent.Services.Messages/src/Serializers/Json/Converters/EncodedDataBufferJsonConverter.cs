/*
 * Reads and writes an encoded data buffer as a JSON object holding an EncodingWebName string and a
 * Data byte array, which Newtonsoft writes as a base64 string.
 */
using System;
using System.Linq;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class EncodedDataBufferJsonConverter : JsonConverter<EncodedDataBuffer>
    {
        public override EncodedDataBuffer ReadJson(JsonReader reader, Type objectType, EncodedDataBuffer existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var jsonToken = JToken.ReadFrom(reader);
            // A JSON null yields a null buffer; any other non-object token fails the cast below
            // with InvalidCastException.
            if (jsonToken.Type == JTokenType.Null)
                return null;

            var jsonObject = (JObject)jsonToken;
            var jsonEncodingWebName = jsonObject.GetValue("EncodingWebName");
            var jsonData = jsonObject.GetValue("Data");
            var buffer = new EncodedDataBuffer(jsonData.ToObject<byte[]>()) { EncodingWebName = jsonEncodingWebName.Value<string>() };
            return buffer;
        }

        public override void WriteJson(JsonWriter writer, EncodedDataBuffer value, JsonSerializer serializer)
        {
            // Both keys are always written, with a JSON null when the encoding name is missing, so
            // ReadJson finds both on a round trip.
            var jsonObject = new JObject
            {
                { "EncodingWebName", value.EncodingWebName != null ? JToken.FromObject(value.EncodingWebName) : null }, { "Data", JToken.FromObject(value.Data.ToArray()) }
            };

            jsonObject.WriteTo(writer);
        }
    }
}
