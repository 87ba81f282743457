/*
 * Wraps Newtonsoft JsonConvert behind the serializer interfaces, turning a TInput into a JSON
 * string and back. The constructor builds one settings object from the injected converters.
 * Serialize and Deserialize both pass that object to JsonConvert, so converters and null handling
 * are the same in each direction. Newtonsoft write, read and mapping failures are rethrown as the
 * foundation exception types, with the original exception kept as the inner exception.
 */
using MivoRia.Agent.Foundation.Serialization.Exceptions;
using MivoRia.Agent.Foundation.Serialization.Interfaces;
using Newtonsoft.Json;

namespace MivoRia.Agent.Foundation.Serialization.Internal;

/// <summary> Json serializer service (Newtonsoft). </summary>
/// <typeparam name="TInput">     The type of data to serialize/deserialize. </typeparam>
internal class JsonSerializer<TInput> : IJsonSerializer<TInput>, ISerializer<TInput, string>
{
    private IReadOnlyList<IJsonConverter> Converters { get; }

    private JsonSerializerSettings Settings { get; }

    /// <inheritdoc />
    public JsonSerializer(IList<IJsonConverter> customConverters)
    {
        // When the list is null, Settings keeps its default null, and that null is what both
        // JsonConvert calls then receive.
        if (customConverters is not null)
        {
            Settings = CreateSerializerSettings((IReadOnlyList<IJsonConverter>)customConverters);
        }
    }

    /// <inheritdoc />
    public string Serialize(TInput input)
    {
        // Only JsonSerializationException and JsonWriterException are wrapped here; any other
        // exception from JsonConvert escapes unchanged.
        try
        {
            return JsonConvert.SerializeObject(input, Settings);
        }
        catch (JsonSerializationException ex)
        {
            throw new FoundationSerializationException("Serialization exception", typeof(TInput), typeof(string), ex);
        }
        catch (JsonWriterException ex)
        {
            throw new FoundationSerializationException("Serialization exception", typeof(TInput), typeof(string), ex);
        }
    }

    /// <inheritdoc />
    public TInput Deserialize(string jsonString)
    {
        try
        {
            return JsonConvert.DeserializeObject<TInput>(jsonString, Settings);
        }
        catch (JsonReaderException ex)
        {
            // Malformed JSON text (reader errors) and JSON that cannot map onto TInput
            // (serialization errors) both end as FoundationDeserializationException, with string
            // recorded as the output type.
            throw new FoundationDeserializationException("Deserialization exception", typeof(TInput), typeof(string), ex);
        }
        catch (JsonSerializationException ex)
        {
            throw new FoundationDeserializationException("Deserialization exception", typeof(TInput), typeof(string), ex);
        }
    }

    /// <summary> Creates a <see cref="JsonSerializerSettings"/> instance with the specified converters. </summary>
    /// <param name="converters"> The converters. </param>
    /// <returns> The newly created <see cref="JsonSerializerSettings"/> instance. </returns>
    /// <exception cref="InvalidOperationException"> All converters must inherit <see cref="JsonConverter"/>. </exception>
    private JsonSerializerSettings CreateSerializerSettings(IReadOnlyList<IJsonConverter> converters)
    {
        // The check runs before filtering because OfType would otherwise silently drop a converter
        // that implements IJsonConverter but is not a Newtonsoft JsonConverter. For an empty list
        // All returns true, and the settings carry no converters.
        if (!converters.All(converter_ => converter_ is JsonConverter))
            throw new InvalidOperationException("INTERNAL INTEGRITY FAILURE! All converters must inherit JsonConverter.");
        IList<JsonConverter> newtonsoftJsonConverters = converters.OfType<JsonConverter>().ToList();
        // Ignore leaves null-valued members out of the written JSON and skips null JSON values
        // when reading, so those members are not assigned.
        return new JsonSerializerSettings {
                                              Converters = newtonsoftJsonConverters,
                                              NullValueHandling = NullValueHandling.Ignore
                                          };
    }
}
