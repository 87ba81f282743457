/*
 * Builds a new command wrapper for each command text. The wrapper is given the client, the policy
 * and the timing provider shared by this factory.
 */
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Entities;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Wrapper;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Factories;

internal class SshCommandFactory : ISshCommandFactory
{

    private ITimingProvider _timingProvider;

    public SshCommandFactory(ITimingProvider timingProvider)
    {
        _timingProvider = timingProvider;
    }

    public ISshCommandWrapper Create(
            string commandText, 
            ISshClient sshClient, 
            SshMonitorTestSessionPolicy sshPolicy)
    {
        return new SshCommandWrapper(commandText, sshClient, sshPolicy, _timingProvider);
    }
}
