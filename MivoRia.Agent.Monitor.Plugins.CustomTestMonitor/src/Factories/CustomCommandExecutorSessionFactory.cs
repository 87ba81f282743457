/*
 * Creates a new command executor session per call, passing it the monitor context, the caller's
 * cancellation token and the test session factory held since construction. Every session built by
 * one factory therefore shares that test session factory.
 */
using System.Threading;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Internal;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Factories
{
    internal class CustomCommandExecutorSessionFactory : ICommandExecutorSessionFactory<CustomMonitorContext>
    {
        private readonly IMonitorTestSessionFactory<CustomMonitorContext> _monitorTestSessionFactory;

        public CustomCommandExecutorSessionFactory(IMonitorTestSessionFactory<CustomMonitorContext> monitorTestSessionFactory)
        {
            _monitorTestSessionFactory = monitorTestSessionFactory;
        }

        public ICommandExecutorSession Create(CustomMonitorContext monitorContext, CancellationToken cancellationToken)
        {
            return new CustomCommandExecutorSession(monitorContext, _monitorTestSessionFactory, cancellationToken);
        }
    }
}
