/*
 * Policy that holds the text whose encoded bytes mark incoming data as pure JSON; the default is
 * "[{", the opening of a JSON array of objects.
 */
using MivoRia.Agent.Foundation.Policy;

namespace MivoRia.Agent.Services.Messages.Serializers.Json
{
    class MessageJsonSerializerDecoratorPolicy : Policy, IMessageJsonSerializerDecoratorPolicy
    {
        private static class Default
        {
            /// <summary>
            /// Must encode to exactly two bytes, because the decorator compares only the first two
            /// input bytes.
            /// </summary>
            public const string PureJsonSignature = "[{";
        }

        public string PureJsonSignature { get; private set; } = Default.PureJsonSignature;

        public MessageJsonSerializerDecoratorPolicy(
            ISystemPolicy systemPolicy,
            IPolicyDictionary policyDictionary) : base(systemPolicy, policyDictionary)
        {
        }
    }
}
