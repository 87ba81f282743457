/*
 * Deserializes ITestResultAvailableMessage values into factory-created instances, after
 * construction has verified that TestResultAvailableMessage implements that interface.
 */
using MivoRia.Agent.Services.Messages.Interfaces.TestEng;
using MivoRia.Agent.Services.Messages.Models.TestEng;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class TestResultAvailableMessageJsonConverter : MessageEntityJsonConverter<ITestResultAvailableMessage, TestResultAvailableMessage>
    {
        public TestResultAvailableMessageJsonConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
