/*
 * Deserializes ITestManagement values into factory-created instances, with TestManagement checked
 * at construction to implement that interface.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Models;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class TestManagementConverter : MessageEntityJsonConverter<ITestManagement, TestManagement>
    {
        public TestManagementConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
