/*
 * Newtonsoft.Json helpers: convert a JToken to a JProperty, serialize an object to a JObject with
 * a default or given serializer, and parse a string into a JObject.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Interfaces
{
    interface IJsonConvertUtilities
    {
        JProperty ConvertJTokenToJProperty(JToken jToken);

        JObject ConvertObjectToJObject(object obj);

        JObject ConvertObjectToJObject(object obj, JsonSerializer jsonSerializer);

        JObject ParseStringToJObject(string jsonBody);
    }
}
