/*
 * Deserializes IProxyConfig values into factory-created instances, with ProxyConfig checked at
 * construction to implement that interface.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Models;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class ProxyConfigJsonConverter : MessageEntityJsonConverter<IProxyConfig, ProxyConfig>
    {
        public ProxyConfigJsonConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
