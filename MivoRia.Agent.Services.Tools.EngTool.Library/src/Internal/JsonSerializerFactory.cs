/*
 * Builds Json.NET settings and serializers around one converter list supplied at construction. The
 * settings turn off type-name metadata and leave out members whose value is null. Every settings
 * object shares that same list instance, so a change made through one settings' Converters shows
 * up in all of them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal
{
    internal class JsonSerializerFactory : Interfaces.IJsonSerializerFactory
    {
        private IReadOnlyList<JsonConverter> Converters { get; }

        public JsonSerializerFactory(IList<JsonConverter> converters)
        {
            // The cast throws InvalidCastException unless the supplied list also implements
            // IReadOnlyList, as List<T> and arrays do.
            Converters = (IReadOnlyList<JsonConverter>)converters;
        }

        public JsonSerializerSettings CreateSerializerSettings()
        {
            return new JsonSerializerSettings
            {
                Converters = (IList<JsonConverter>)Converters,
                TypeNameHandling = TypeNameHandling.None,
                NullValueHandling = NullValueHandling.Ignore
            };
        }

        public JsonSerializer CreateJsonSerializer(JsonSerializerSettings settings)
        {
            return JsonSerializer.Create(settings);
        }
    }
}
