/*
 * Deserializes ITestHarEntry values into factory-created instances, with TestHarEntry checked at
 * construction to implement that interface.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Models;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class TestHarEntryJsonConverter : MessageEntityJsonConverter<ITestHarEntry, TestHarEntry>
    {
        public TestHarEntryJsonConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
