using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.Libraries.ProxyProvider;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Factories;

/// <summary>
/// Each call builds a new HTTP client; the URL goes first here but fourth in the client
/// constructor.
/// </summary>
internal class HttpClientFactory : Interfaces.IHttpClientFactory
{
    public IHttpClient Create(Uri url, ISnoMonitorTestSessionPolicy policy, IMonitorContext context, IStepResults stepResults,
        IHttpProxyProvider httpProxyProvider, CancellationToken cancellationToken)
    {
        return new Http.HttpClient(policy, context, stepResults, url, httpProxyProvider, cancellationToken);
    }
}
