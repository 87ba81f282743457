/*
 * Thin wrappers over Json.NET conversions: a token to a JProperty, an object to a JObject with the
 * default or a supplied serializer, and a string parsed into a JObject. Each one catches only
 * JsonReaderException and rethrows it as InvalidOperationException, keeping the original as the
 * inner exception. Other exceptions pass through untouched.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using MivoRia.Agent.Services.Messages.Serializers.Json;
using Newtonsoft.Json.Converters;


namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal
{
    internal class JsonConvertUtilities : Interfaces.IJsonConvertUtilities
    {
        public JProperty ConvertJTokenToJProperty(JToken jToken)
        {
            try
            {
                return jToken.ToObject<JProperty>();
            }
            catch (JsonReaderException exception)
            {
                throw new InvalidOperationException($"An error occurred while converting {jToken.GetType()} object to {typeof(JProperty)}. See the inner " +
                                                    "exception for details.", exception);
            }
        }

        public JObject ConvertObjectToJObject(object obj)
        {
            try
            {
                // JObject.FromObject throws ArgumentException when the object serializes to
                // something other than a JSON object, such as an array or a string, and that
                // exception is not translated here.
                return JObject.FromObject(obj);
            }
            catch (JsonReaderException exception)
            {
                throw new InvalidOperationException(
                    $"An error occurred while parsing {obj.GetType()} object. See the inner " +
                    "exception for details.", exception);
            }
        }

        public JObject ConvertObjectToJObject(object obj, JsonSerializer jsonSerializer)
        {
            try
            {
                // This matches the overload above, but the caller's serializer decides converters
                // and null handling, which shape which properties appear.
                return JObject.FromObject(obj, jsonSerializer);
            }
            catch (JsonReaderException exception)
            {
                throw new InvalidOperationException(
                    $"An error occurred while parsing {obj.GetType()} object. See the inner " +
                    "exception for details.", exception);
            }
        }

        public JObject ParseStringToJObject(string jsonBody)
        {
            try
            {
                // Malformed text, or text whose root is not an object such as "[1]", raises
                // JsonReaderException, which is reported here as InvalidOperationException.
                return JObject.Parse(jsonBody);
            }
            catch (JsonReaderException exception)
            {
                throw new InvalidOperationException("An error occurred while parsing the JSON body. See the inner exception for details."
                    , exception);
            }
        }
    }
}
