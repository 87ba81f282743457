/*
 * Deserializes ITestHar values into factory-created instances, with TestHar checked at
 * construction to implement that interface.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Models;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class TestHarJsonConverter : MessageEntityJsonConverter<ITestHar, TestHar>
    {
        public TestHarJsonConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
