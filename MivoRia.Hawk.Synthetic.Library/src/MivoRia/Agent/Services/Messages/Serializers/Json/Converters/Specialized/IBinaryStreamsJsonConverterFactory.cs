/*
 * Factory contract whose parameterless Create returns a binary streams JSON converter.
 */
namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters.Specialized
{
    public interface IBinaryStreamsJsonConverterFactory
    {
        IBinaryStreamsJsonConverter Create();
    }
}
