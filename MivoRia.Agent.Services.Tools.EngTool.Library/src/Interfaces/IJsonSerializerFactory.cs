/*
 * Creates Newtonsoft.Json serializer settings, and a JsonSerializer built from given settings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Interfaces
{
    interface IJsonSerializerFactory
    {
        JsonSerializerSettings CreateSerializerSettings();

        JsonSerializer CreateJsonSerializer(JsonSerializerSettings settings);
    }
}
