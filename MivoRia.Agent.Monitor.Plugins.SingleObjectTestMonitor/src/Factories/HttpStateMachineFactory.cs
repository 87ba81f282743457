using MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Http;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Factories;

/// <summary>
/// Each call makes a new state machine bound to the given context and to the client and proxy
/// factories it is handed.
/// </summary>
internal class HttpStateMachineFactory : IHttpStateMachineFactory
{
    public IHttpStateMachine Create(IMonitorContext context, Interfaces.IHttpClientFactory httpClientFactory, IHttpProxyProviderFactory httpProxyProviderFactory)
    {
        return new HttpStateMachine(context, httpClientFactory, httpProxyProviderFactory);
    }
}
