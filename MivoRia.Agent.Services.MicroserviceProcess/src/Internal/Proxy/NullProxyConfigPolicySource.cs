/*
 * A do-nothing source: requesting proxy config data changes nothing, and construction needs no
 * dependencies.
 */
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Proxy
{
    internal class NullProxyConfigPolicySource : IProxyConfigPolicySource
    {
        public NullProxyConfigPolicySource()
        { }

        public void RequestProxyConfigData()
        { }
    }
}
