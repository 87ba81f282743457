namespace MivoRia.Agent.Services.Messages.Serializers.Json
{
    public interface IMessageJsonSerializerPolicy
    {
        /// <summary>
        /// States which encoding format is used for the serialized message e.g. "base64" or "unicode"
        /// </summary>
        string MessageEncoding { get; }

        /// <summary>
        /// The terminator used to tell the subscriber that the end of a message has been reached.
        /// </summary>
        string MessageTerminator { get; }
    }
}
