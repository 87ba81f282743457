/*
 * Builds a new custom monitor test session for each call from the given context and cancellation
 * token. Every session made by one factory shares the single processor injected into it.
 */
using System.Threading;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Internal;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Factories
{
    internal class CustomMonitorTestSessionFactory : IMonitorTestSessionFactory<CustomMonitorContext>
    {
        private readonly ICustomProcessor _urlProcessor;

        public CustomMonitorTestSessionFactory(ICustomProcessor urlProcessor)
        {
            _urlProcessor = urlProcessor;
        }

        public IWebDriverSession Create(CustomMonitorContext context, CancellationToken cancellationToken)
        {
            return new CustomMonitorTestSession(context, _urlProcessor, cancellationToken);
        }
    }
}
