/*
 * Deserializes ITestsAvailableMessage values into factory-created instances, with
 * TestsAvailableMessage checked at construction to implement that interface.
 */
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.Messages.Models.CommEng;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class TestsAvailableMessageConverter : MessageEntityJsonConverter<ITestsAvailableMessage, TestsAvailableMessage>
    {
        public TestsAvailableMessageConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
