/*
 * Creates a new SSH test session for each call. Every session shares the single URL processor held
 * here and receives the caller's context and cancellation token.
 */
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Entities;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Factories;

internal class SshMonitorTestSessionFactory : IMonitorTestSessionFactory<SshMonitorContext>
{
    private readonly ISshUrlProcessor _urlProcessor;

    public SshMonitorTestSessionFactory(ISshUrlProcessor sshUrlProcessor)
    {
        _urlProcessor = sshUrlProcessor;
    }

    public IWebDriverSession Create(SshMonitorContext context, CancellationToken cancellationToken)
    {
        return new SshMonitorTestSession(context, _urlProcessor, cancellationToken);
    }
}
