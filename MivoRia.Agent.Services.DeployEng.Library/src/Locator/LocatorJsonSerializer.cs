/*
 * Deserializes JSON text into the concrete type T using the injected converters and returns the
 * result as the interface type IT, or null when that fails. Type-name handling is off, so $type
 * fields in the input do not choose the types that are created.
 */
using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Locator
{
    public class LocatorJsonSerializer<IT, T> : ILocatorJsonSerializer<IT, T>
        where IT : class
        where T : class
    {
        private IList<JsonConverter> _LocatorConverter { get; set; }

        public LocatorJsonSerializer(IList<JsonConverter> locatorConverter) 
        {
            _LocatorConverter = locatorConverter;
        }

        public IT Deserialize(string jsonInput)
        {
            if (jsonInput == null)
            {
                throw new ArgumentNullException(nameof(jsonInput));
            }
            // Only the exact empty string is rejected here; whitespace-only input goes on to the
            // parser.
            if (jsonInput == string.Empty)
            {
                throw new ArgumentException("parameter cannot be an empty string", nameof(jsonInput));
            }
            var settings = new JsonSerializerSettings
            {
                Converters = _LocatorConverter,
                TypeNameHandling = TypeNameHandling.None,
            };
            IT obj = null;
            try
            {
                // If parsing throws, or the result is not an IT, null is returned instead of an
                // exception, after the message is written to the console; the caller has to check
                // for null.
                obj = JsonConvert.DeserializeObject<T>(jsonInput, settings) as IT;
            }
            catch(Exception ex)
            {
                Console.WriteLine($"Deserialize exception: {ex.Message}");
                // Call from DeserializeLocatorScript is responsible for this
            }
            return obj;
        }
    }
}
