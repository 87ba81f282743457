/*
 * Deserializes ITestEnvelope values into factory-created instances, with TestEnvelope checked at
 * construction to implement that interface.
 */
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Models;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class TestEnvelopeJsonConverter : MessageEntityJsonConverter<ITestEnvelope, TestEnvelope>
    {
        public TestEnvelopeJsonConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
