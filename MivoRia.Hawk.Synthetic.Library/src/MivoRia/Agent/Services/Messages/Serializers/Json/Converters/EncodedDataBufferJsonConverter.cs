/*
 * Converts an EncodedDataBuffer to and from a JSON object with two properties, EncodingWebName and
 * Data, named after the type's own members. Reading loads the whole token first, so a JSON null
 * can be returned as null before any cast. Writing builds the complete object and then emits it in
 * one step.
 */
using MivoRia.Agent.Monitor.Domain.DataTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class EncodedDataBufferJsonConverter : JsonConverter<EncodedDataBuffer>
    {
        public override EncodedDataBuffer ReadJson(JsonReader reader, Type objectType, EncodedDataBuffer existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var jObject = JToken.ReadFrom(reader);
            if (jObject.Type == JTokenType.Null)
            {
                return null;
            }

            // Any non-null token that is not an object fails this cast; if either property is
            // absent, GetValue returns null and the member access below throws.
            var jEncodedObject = (JObject)jObject;
            var jToken = jEncodedObject.GetValue(nameof(EncodedDataBuffer.EncodingWebName));
            var jData = jEncodedObject.GetValue(nameof(EncodedDataBuffer.Data));
            var encodedDataBuffer = new EncodedDataBuffer(jData.ToObject<byte[]>())
            {
                EncodingWebName = jToken.Value<string>()
            };
            return encodedDataBuffer;
        }

        public override void WriteJson(JsonWriter writer, EncodedDataBuffer value, JsonSerializer serializer)
        {
            // A null EncodingWebName is written as an explicit JSON null rather than being
            // omitted; Data is materialized with ToArray before conversion, and ReadJson reads it
            // back as a byte array.
            var jObject = new JObject
            {
                { nameof(EncodedDataBuffer.EncodingWebName), value.EncodingWebName != null ? JToken.FromObject(value.EncodingWebName) : null },
                { nameof(EncodedDataBuffer.Data), JToken.FromObject(value.Data.ToArray()) }
            };
            jObject.WriteTo(writer);
        }
    }
}
