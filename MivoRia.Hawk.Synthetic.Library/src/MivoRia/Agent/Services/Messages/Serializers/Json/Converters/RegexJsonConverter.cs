using System.Text.RegularExpressions;

using Newtonsoft.Json;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    /// <summary> NewtonSoft.Json converter for <see cref="Regex"/> objects.</summary>
    /// <remarks> This is necessary as NewtonSoft doesn't currently support
    /// serialization of <see cref="Regex"/> objects without it.
    /// </remarks>
    internal class RegexJsonConverter : JsonConverter<Regex>
    {
        /// <inheritdoc/>>
        public override Regex? ReadJson(JsonReader reader,
                                        System.Type objectType,
                                        Regex? existingValue,
                                        bool hasExistingValue,
                                        JsonSerializer serializer)
        {
            // A JSON null gives a null reader value and so a null Regex. Only the pattern string
            // is read back, so any RegexOptions the original carried are not restored.
            string? value = (string?)reader.Value;
            return value == null ? null : new Regex(value);
        }

        /// <inheritdoc/>
        public override void WriteJson(JsonWriter writer, Regex? value, JsonSerializer serializer)
        {
            // Regex.ToString returns the pattern only, so options and timeout are dropped and a
            // round trip yields a Regex built with default options.
            writer.WriteValue(value!.ToString());
        }
    }
}
