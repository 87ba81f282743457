#nullable enable
using System;
using System.Net;
using Newtonsoft.Json;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Converters;

/// <summary>
/// Converter type used when multi format types are encountered while deserializing a JSON object.
/// </summary>
internal class IPAddressJsonConverter : JsonConverter<IPAddress>
{
    /// <inheritdoc />
    public override IPAddress? ReadJson(JsonReader reader, Type objectType, IPAddress? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        var stringValue = (string?)reader.Value;
        // A null or unparsable value throws instead of returning null, so a JSON null for an
        // address fails.
        return IPAddress.TryParse(stringValue, out var result) ?
            result :
            throw new ArgumentException($"IPAddress '{stringValue}' contains invalid characters.");
    }

    /// <inheritdoc />
    public override void WriteJson(JsonWriter writer, IPAddress? value, JsonSerializer serializer) => throw new NotImplementedException();
}
