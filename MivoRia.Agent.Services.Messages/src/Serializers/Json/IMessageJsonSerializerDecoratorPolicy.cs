/*
 * Exposes one read-only policy setting: the signature string that marks message data as plain
 * JSON.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;


namespace MivoRia.Agent.Services.Messages.Serializers.Json
{
    public interface IMessageJsonSerializerDecoratorPolicy
    {
        [PolicyDescription("A unique string which is used to check if the message is JSON.")]
        string PureJsonSignature { get; }
    }
}
