using System;
using System.Threading;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Helpers;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Factories
{
    /// <summary>
    /// Makes one command executor session per test; every session shares the injected test session
    /// factory.
    /// </summary>
    internal class PortCommandExecutorSessionFactory : ICommandExecutorSessionFactory<PortMonitorContext>
    {
        private readonly IMonitorTestSessionFactory<PortMonitorContext> _monitorTestSessionFactory;

        public PortCommandExecutorSessionFactory(IMonitorTestSessionFactory<PortMonitorContext> monitorTestSessionFactory)
        {
            _monitorTestSessionFactory = monitorTestSessionFactory;
        }

        public ICommandExecutorSession Create(PortMonitorContext monitorContext, CancellationToken cancellationToken)
            => new PortCommandExecutorSession(monitorContext, _monitorTestSessionFactory, cancellationToken);
    }

    /// <summary>
    /// Picks the client by the translated scheme: tcps gets TLS over TCP, udp a datagram socket,
    /// anything else plain TCP.
    /// </summary>
    internal class PortClientFactory : IPortClientFactory
    {
        private readonly ITimingProvider _timingProvider;
        private readonly ISocketServicesProvider _socketServicesProvider;

        public PortClientFactory(ITimingProvider timingProvider, ISocketServicesProvider socketServicesProvider)
        {
            _timingProvider = timingProvider;
            _socketServicesProvider = socketServicesProvider;
        }

        public IPortClient Create(Uri url)
        {
            // Uri gives the scheme in lower case, so "TCPS" matches too; tcp and every unknown
            // scheme fall to plain TCP.
            switch (url.Scheme)
            {
                case "tcps":
                    // Only the TLS client takes the timing provider.
                    return new PortSecureTcpClient(_socketServicesProvider, _timingProvider);
                case "udp":
                    return new PortUdpClient(_socketServicesProvider);
                default:
                    return new PortTcpClient(_socketServicesProvider);
            }
        }
    }
}
