/*
 * Creates a BGP test session for a given context and token. Each session gets the same URL
 * processor, and through it the same RAI client and socket provider.
 */
using System.Threading;

using MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Factories
{
    internal class BgpMonitorTestSessionFactory : IMonitorTestSessionFactory<BgpMonitorContext>
    {
        private readonly IUrlProcessor<BgpMetrics, BgpMonitorTestSessionPolicy> _urlProcessor;

        public BgpMonitorTestSessionFactory(IUrlProcessor<BgpMetrics, BgpMonitorTestSessionPolicy> urlProcessor)
        {
            _urlProcessor = urlProcessor;
        }

        public IWebDriverSession Create(BgpMonitorContext context, CancellationToken cancellationToken)
        {
            // Every call returns a new session with its own results; only the processor is shared.
            return new BgpMonitorTestSession(context, _urlProcessor, cancellationToken);
        }
    }
}
