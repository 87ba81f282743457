/*
 * Binds the request-content message interface to its concrete model for JSON, passing the global
 * Autofac scope to the base converter.
 */
using Autofac;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.Messages.Models.CommEng;
using Newtonsoft.Json;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    class RequestDownloadMessageJsonConverter : MessageEntityJsonConverter<IRequestContentMessage, RequestContentMessage>
    {
        public RequestDownloadMessageJsonConverter(ILifetimeScope globalScope) : base(globalScope)
        {
        }
    }

}
