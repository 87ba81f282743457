/*
 * Converts a list of messages to one byte sequence and back. Both directions work on whole lists,
 * not single messages.
 */
using System.Collections.Generic;
using MivoRia.Agent.Services.Messages.Interfaces;


namespace MivoRia.Agent.Services.Messages.Serializers.Json
{
    public interface IMessageJsonSerializer
    {
        IReadOnlyList<byte> Serialize(IReadOnlyList<IMessage> messages);

        IReadOnlyList<IMessage> Deserialize(IReadOnlyList<byte> messageBytes);
    }
}
