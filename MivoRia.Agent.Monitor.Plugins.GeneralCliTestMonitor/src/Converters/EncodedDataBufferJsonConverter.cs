/*
 * Reads a Base64 string token into an EncodedDataBuffer during deserialization. Writing always
 * throws NotSupportedException, so the converter works one way only.
 */
using MivoRia.Agent.Monitor.Domain.DataTypes;
using Newtonsoft.Json;
using System;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Converters
{
  internal class EncodedDataBufferJsonConverter : JsonConverter<EncodedDataBuffer>
  {
    public override EncodedDataBuffer ReadJson(JsonReader reader, Type objectType, EncodedDataBuffer existingValue,
        bool hasExistingValue, JsonSerializer serializer)
    {
      string buffer = (string)reader.Value;
      // Null, empty or whitespace-only text gives a null buffer rather than an empty one.
      // Malformed Base64 makes FromBase64String throw FormatException.
      if (string.IsNullOrWhiteSpace(buffer))
      {
        return null;
      }

      return new EncodedDataBuffer(Convert.FromBase64String(buffer));
    }

    public override void WriteJson(JsonWriter writer, EncodedDataBuffer value, JsonSerializer serializer)
    {
      throw new NotSupportedException("Writing an encoded data buffer is not supported.");
    }
  }
}
