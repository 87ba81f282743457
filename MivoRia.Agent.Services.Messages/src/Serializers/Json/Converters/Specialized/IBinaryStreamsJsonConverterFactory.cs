/*
 * Supplies IBinaryStreamsJsonConverter instances through one parameterless Create method.
 */
namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters.Specialized
{
    public interface IBinaryStreamsJsonConverterFactory
    {
        IBinaryStreamsJsonConverter Create();
    }
}
