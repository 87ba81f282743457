/*
 * Creates one command executor session per test. It passes each one the same test-session factory,
 * so every executor builds its web-driver session the same way, with the context and token given
 * here.
 */
using System.Threading;

using MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Factories
{
    internal class BgpCommandExecutorSessionFactory : ICommandExecutorSessionFactory<BgpMonitorContext>
    {
        private readonly IMonitorTestSessionFactory<BgpMonitorContext> _bgpMonitorTestSessionFactory;

        public BgpCommandExecutorSessionFactory(IMonitorTestSessionFactory<BgpMonitorContext> bgpMonitorTestSessionFactory)
        {
            // Held for the factory's lifetime and shared by every executor it creates.
            _bgpMonitorTestSessionFactory = bgpMonitorTestSessionFactory;
        }

        public ICommandExecutorSession Create(BgpMonitorContext monitorContext, CancellationToken cancellationToken)
        {
            return new BgpCommandExecutorSession(monitorContext, _bgpMonitorTestSessionFactory, cancellationToken);
        }
    }
}
