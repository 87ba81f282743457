/*
 * Writes an HttpMethod as its method string and reads it back by constructing a new HttpMethod
 * from that string.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    /// <summary>
    /// Json.NET converter that serializes a value of type <see cref="HttpMethod"/>
    /// </summary>
    internal class HttpMethodJsonConverter : JsonConverter<HttpMethod>
    {
        public override HttpMethod ReadJson(JsonReader reader, Type objectType, HttpMethod existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // The cast expects a string token; a JSON null gives a null Value and so a null
            // result, while a number or boolean token makes the cast throw.
            string methodString = (string)reader.Value;
            if (methodString == null)
            {
                return null;
            }

            return new HttpMethod(methodString);
        }

        public override void WriteJson(JsonWriter writer, HttpMethod value, JsonSerializer serializer)
        {
            // HttpMethod.ToString returns its method text, e.g. "GET", which ReadJson turns back
            // into an equal HttpMethod.
            writer.WriteValue(value.ToString());
        }
    }
}
