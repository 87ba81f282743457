/*
 * Deserializes ITestMonitorStatsMessage values into factory-created instances, with
 * TestMonitorStatsMessage checked at construction to implement that interface.
 */
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.Messages.Models.CommEng;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class TestMonitorStatsJsonConverter : MessageEntityJsonConverter<ITestMonitorStatsMessage, TestMonitorStatsMessage>
    {
        public TestMonitorStatsJsonConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
