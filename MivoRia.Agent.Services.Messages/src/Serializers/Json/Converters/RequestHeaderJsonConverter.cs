/*
 * Deserializes IRequestHeader values into factory-created instances, with RequestHeader checked at
 * construction to implement that interface.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Models;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class RequestHeaderJsonConverter : MessageEntityJsonConverter<IRequestHeader, RequestHeader>
    {
        public RequestHeaderJsonConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
