/*
 * Builds an IHttpStateMachine from a monitor context, an HTTP client factory and a proxy provider
 * factory; the returned machine implements IDisposable.
 */
using MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    interface IHttpStateMachineFactory
    {
        IHttpStateMachine Create(
            IMonitorContext context,
            IHttpClientFactory httpClientFactory,
            IHttpProxyProviderFactory httpProxyProviderFactory);
    }
}
