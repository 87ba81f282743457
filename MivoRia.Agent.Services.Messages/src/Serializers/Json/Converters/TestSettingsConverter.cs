/*
 * Deserializes ITestSettings values into factory-created instances, with TestSettings checked at
 * construction to implement that interface.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Models;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class TestSettingsConverter : MessageEntityJsonConverter<ITestSettings, TestSettings>
    {
        public TestSettingsConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
