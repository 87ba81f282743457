/*
 * Creates ITestResults instances for deserialization by asking the shared factory for the instance
 * named InternalTestResults, in place of the base class's unnamed Create.
 */
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class InternalTestResultsJsonConverter : MessageEntityJsonConverter<ITestResults, InternalTestResults>
    {
        public InternalTestResultsJsonConverter(IObjectFactory factory)
            : base(factory) { }

        public override ITestResults Create(System.Type objectType)
        {
            return (ITestResults)Factory.CreateNamed(objectType, nameof(InternalTestResults));
        }
    }
}
