/*
 * Converts WebDriver entities to and from JSON with Json.NET. Deserialize uses the injected
 * converters, while Serialize uses none and writes camelCase names. Neither direction writes or
 * reads $type names.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Serializers
{
    internal class WebDriverEntityJsonSerializer : IWebDriverEntitySerializer
    {
        /// <summary>
        /// Holds the list passed to the constructor. Every Deserialize call hands this list to
        /// Json.NET unchanged.
        /// </summary>
        private IList<JsonConverter> _Converters { get; }

        public WebDriverEntityJsonSerializer(IList<JsonConverter> converters)
        {
            _Converters = converters;
        }

        public TInterface Deserialize<TInterface, TEntity>(string json) where TEntity : TInterface
        {
            if (json == null) throw new ArgumentNullException(nameof(json));
            // Only the exact empty string is rejected here. Whitespace-only input goes on to
            // Json.NET.
            if (json == string.Empty) throw new ArgumentException($"{nameof(json)} cannot be an empty string");

            var settings = new JsonSerializerSettings
            {
                Converters = _Converters,
                TypeNameHandling = TypeNameHandling.None
            };

            var entity = default(TEntity);
            // The concrete TEntity is built and returned as TInterface. Interface-typed members
            // inside it are handled by the injected converters.
            entity = JsonConvert.DeserializeObject<TEntity>(json, settings);

            return entity;
        }

        public string Serialize<TInterface>(TInterface entity)
        {
            if (entity == null) throw new ArgumentNullException(nameof(entity));

            var json_settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.None,
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
            };

            var json = JsonConvert.SerializeObject(entity, json_settings);
            return json;
        }
    }
}
