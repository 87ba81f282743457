/*
 * Creates IPageResult instances for deserialization by asking the shared factory for the instance
 * named InternalPageResult, in place of the base class's unnamed Create.
 */
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class InternalPageResultJsonConverter : MessageEntityJsonConverter<IPageResult, InternalPageResult>
    {
        public InternalPageResultJsonConverter(IObjectFactory factory)
            : base(factory) { }

        public override IPageResult Create(System.Type objectType)
        {
            return (IPageResult)Factory.CreateNamed(objectType, nameof(InternalPageResult));
        }
    }
}
