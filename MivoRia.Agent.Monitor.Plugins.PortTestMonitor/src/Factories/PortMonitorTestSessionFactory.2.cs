/*
 * Builds a new port test session on each call, giving it the supplied context, the URL processor
 * injected once at construction, and the caller's cancellation token.
 */
using System.Threading;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Factories
{
  internal class PortMonitorTestSessionFactory : IMonitorTestSessionFactory<PortMonitorContext>
  {
    /// <summary>
    /// One instance is handed to every session this factory creates, so those sessions share it.
    /// </summary>
    readonly IUrlProcessor<PortTcpMetrics, PortMonitorTestSessionPolicy> _urlProcessor;

    public PortMonitorTestSessionFactory(IUrlProcessor<PortTcpMetrics, PortMonitorTestSessionPolicy> urlProcessor)
    {
      _urlProcessor = urlProcessor;
    }

    public IWebDriverSession Create(PortMonitorContext context, CancellationToken cancellationToken)
    {
      return new PortMonitorTestSession(context, _urlProcessor, cancellationToken);
    }
  }
}
