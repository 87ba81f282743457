/*
 * Policy that supplies the text encoding name and the message terminator string used by
 * MessageJsonSerializer and its decorator.
 */
using MivoRia.Agent.Foundation.Policy;

namespace MivoRia.Agent.Services.Messages.Serializers.Json
{
    class MessageJsonSerializerPolicy : Policy, IMessageJsonSerializerPolicy
    {
        private static class Default
        {
            public const string MessageEncoding = "utf-8";
            /// <summary>
            /// Empty means no terminator: nothing is written after messages, and the
            /// trailing-terminator check in Deserialize always passes.
            /// </summary>
            public const string MessageTerminator = "";
        }

        public string MessageEncoding { get; private set; } = Default.MessageEncoding;
        public string MessageTerminator { get; private set; } = Default.MessageTerminator;

        public MessageJsonSerializerPolicy(
            ISystemPolicy systemPolicy,
            IPolicyDictionary policyDictionary) : base(systemPolicy, policyDictionary)
        {
        }
    }
}
