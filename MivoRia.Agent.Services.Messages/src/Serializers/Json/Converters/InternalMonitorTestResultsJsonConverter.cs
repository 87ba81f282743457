/*
 * Creates IMonitorTestResults instances for deserialization by asking the shared factory for the
 * instance named InternalMonitorTestResults for the requested type, in place of the base class's
 * unnamed Create.
 */
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class InternalMonitorTestResultsJsonConverter : MessageEntityJsonConverter<IMonitorTestResults, InternalMonitorTestResults>
    {
        public InternalMonitorTestResultsJsonConverter(IObjectFactory factory)
            : base(factory) { }

        public override IMonitorTestResults Create(System.Type objectType)
        {
            return (IMonitorTestResults)Factory.CreateNamed(objectType, nameof(InternalMonitorTestResults));
        }
    }
}
