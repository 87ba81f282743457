/*
 * Reads a MicroserviceAddress from a JSON object shaped like {"Value": "..."} by stepping the
 * reader token by token, since Create throws. A null token, a first property not named Value, or a
 * non-string value all read as null.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class MicroserviceAddressJsonConverter : CustomCreationConverter<MicroserviceAddress>
    {
        public override MicroserviceAddress Create(System.Type objectType)
        {
            throw new NotImplementedException("Create intentionally not implemented and should not be called by MicroserviceAddressJsonConverter");
        }

        public override object? ReadJson(JsonReader reader, System.Type objectType, object? existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // The reader starts on the opening brace, so the first Read must land on the Value
            // property name.
            if (reader.Read() && (reader.TokenType == JsonToken.PropertyName) && ((string?)reader.Value == "Value"))
            {
                if (reader.Read() && (reader.TokenType == JsonToken.String))
                {
                    object? value = reader.Value;
                    // Moves past the string to the next token, the closing brace when Value is the
                    // only property, which is where Json.NET expects the reader to end.
                    reader.Read();
                    return null != value ? new MicroserviceAddress((string)value) : MicroserviceAddress.Invalid;
                }
            }

            return null;
        }
    }
}
