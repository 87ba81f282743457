/*
 * Converts messages to and from JSON, using one settings object built once from the supplied
 * converters. Deserialization always produces the implementation class T. The non-generic
 * IJsonSerializer view returns that same result as object. Serialization accepts any object.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.Messages.Serializers.Json
{
    public interface IJsonSerializer
    {
        object Deserialize(string json);

        string Serialize(object obj);
      
    }

    public interface IMessageJsonSerializer<IT, T>
    {
        T Deserialize(string jsonInput);
    }

    /// <summary>
    /// Implements converter function between objects and their JSON representation.
    /// </summary>
    /// <typeparam name="IT">Specifies the message interface type that defines the message object.</typeparam>
    /// <typeparam name="T">Specifies the message implementation class that implements the message's interface.</typeparam>
    public class MessageJsonSerializer<IT, T> : IMessageJsonSerializer<IT, T>, IJsonSerializer
    {
        #region Private Properties

        private JsonSerializerSettings _JsonSerializerSettings { get; set; }

        #endregion

        #region Constructor

        public MessageJsonSerializer(IList<JsonConverter> converters)
        {
            // Type names are neither written nor read, so the concrete type comes only from T and
            // the converters. Null members are left out when writing and skipped when reading.
            _JsonSerializerSettings = new JsonSerializerSettings()
            {
                Converters = converters,
                TypeNameHandling = TypeNameHandling.None,
                NullValueHandling = NullValueHandling.Ignore
            };
        }

        #endregion

        #region IMessageJsonSerializer methods

        public T Deserialize(string jsonInput)
        {
            if (jsonInput == null)
                throw new ArgumentNullException(nameof(jsonInput));

            // Whitespace-only input passes this check and goes on to Json.NET.
            if (jsonInput == string.Empty)
                throw new ArgumentException($"{nameof(jsonInput)} cannot be an empty string");

            return JsonConvert.DeserializeObject<T>(jsonInput, _JsonSerializerSettings);
        }

        /// <summary>
        /// Explicit implementation, so callers holding only IJsonSerializer get the typed result
        /// returned as object.
        /// </summary>
        object IJsonSerializer.Deserialize(string jsonInput)
        {
            return Deserialize(jsonInput);
        }

        /// <summary>
        /// Uses the runtime type of obj rather than T, with the same converters and null omission.
        /// </summary>
        public string Serialize(object obj)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));

            return JsonConvert.SerializeObject(obj, _JsonSerializerSettings);
        }

        

        #endregion
    }
}
