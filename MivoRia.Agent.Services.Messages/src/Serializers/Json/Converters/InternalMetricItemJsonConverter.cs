/*
 * Creates IMetricItem instances for deserialization by asking the shared factory for the instance
 * named InternalMetricItem, in place of the base class's unnamed Create.
 */
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class InternalMetricItemJsonConverter : MessageEntityJsonConverter<IMetricItem, InternalMetricItem>
    {
        public InternalMetricItemJsonConverter(IObjectFactory factory)
            : base(factory) { }

        public override IMetricItem Create(System.Type objectType)
        {
            return (IMetricItem)Factory.CreateNamed(objectType, nameof(InternalMetricItem));
        }
    }
}
