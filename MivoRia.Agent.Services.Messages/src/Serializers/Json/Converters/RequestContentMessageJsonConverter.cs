/*
 * Deserializes IRequestContentMessage values into factory-created instances, after construction
 * has verified that RequestContentMessage implements that interface.
 */
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.Messages.Models.CommEng;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class RequestContentMessageJsonConverter : MessageEntityJsonConverter<IRequestContentMessage, RequestContentMessage>
    {
        public RequestContentMessageJsonConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
