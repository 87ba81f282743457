/*
 * Creates one port test session per call, joining the caller's context and cancellation token with
 * the single URL processor that this factory received at construction and shares across every
 * session it creates.
 */
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Factories
{
    internal class PortMonitorTestSessionFactory : IMonitorTestSessionFactory<PortMonitorContext>
    {
        private readonly IUrlProcessor<PortTcpMetrics, PortMonitorTestSessionPolicy> _urlProcessor;

        public PortMonitorTestSessionFactory(IUrlProcessor<PortTcpMetrics, PortMonitorTestSessionPolicy> urlProcessor)
        {
            _urlProcessor = urlProcessor;
        }

        public IWebDriverSession Create(PortMonitorContext context, CancellationToken cancellationToken)
        {
            // Nothing is cached, so each call returns a new session.
            return new PortMonitorTestSession(context, _urlProcessor, cancellationToken);
        }

    }
}
