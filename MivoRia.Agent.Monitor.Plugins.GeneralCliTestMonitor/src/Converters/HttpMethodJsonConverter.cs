#nullable enable
using System;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using Newtonsoft.Json;
using HttpMethod = System.Net.Http.HttpMethod;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Converters;

/// <summary>
/// Converter type used when multi format types are encountered while deserializing a JSON object.
/// </summary>
internal class HttpMethodJsonConverter : JsonConverter<HttpMethod>
{
    /// <inheritdoc />
    public override HttpMethod? ReadJson(JsonReader reader, Type objectType, HttpMethod? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // Any non-null string is taken as the method, including custom verbs; a JSON null gives
        // null. A non-string token makes the cast throw.
        var stringValue = (string?)reader.Value;
        return stringValue != null ? new HttpMethod(stringValue) : null;
    }

    /// <inheritdoc />
    public override void WriteJson(JsonWriter writer, HttpMethod? value, JsonSerializer serializer) => throw new NotImplementedException();
}
