/*
 * Deserializes ISubscribeToTestsMessage values into factory-created instances, after construction
 * has verified that SubscribeToTestsMessage implements that interface.
 */
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.Messages.Models.CommEng;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class SubscribeToTestsMessageJsonConverter : MessageEntityJsonConverter<ISubscribeToTestsMessage, SubscribeToTestsMessage>
    {
        public SubscribeToTestsMessageJsonConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
