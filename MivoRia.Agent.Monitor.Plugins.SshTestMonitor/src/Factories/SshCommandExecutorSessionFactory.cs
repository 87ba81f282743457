/*
 * Creates a new command executor session for each call. Each session receives the given context
 * and cancellation token, along with the one test-session factory held here.
 */
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Factories;

internal class SshCommandExecutorSessionFactory : ICommandExecutorSessionFactory<SshMonitorContext>
{
    private readonly IMonitorTestSessionFactory<SshMonitorContext> _monitorTestSessionFactory;

    public SshCommandExecutorSessionFactory(
            IMonitorTestSessionFactory<SshMonitorContext> sshMonitorTestSessionFactory)
    {
        _monitorTestSessionFactory = sshMonitorTestSessionFactory;
    }

    public ICommandExecutorSession Create(SshMonitorContext monitorContext, CancellationToken cancellationToken)
    {
        return new SshMonitorCommandExecutorSession(monitorContext, _monitorTestSessionFactory, cancellationToken);
    }
}
