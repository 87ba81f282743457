/*
 * Creates IStepResults instances for deserialization by asking the shared factory for the instance
 * named InternalStepResults, in place of the base class's unnamed Create.
 */
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class InternalStepResultsJsonConverter : MessageEntityJsonConverter<IStepResults, InternalStepResults>
    {
        public InternalStepResultsJsonConverter(IObjectFactory factory)
            : base(factory) { }

        public override IStepResults Create(System.Type objectType)
        {
            return (IStepResults)Factory.CreateNamed(objectType, nameof(InternalStepResults));
        }
    }
}
