/*
 * Wraps each SSH.NET ConnectionInfo in a new SshClientWrapper; no instance is reused.
 */
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Wrapper;
using Renci.SshNet;
using ISshClient = MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Interfaces.ISshClient;

namespace MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Factories;

internal class SshDotNetFactory : ISshNetFactory
{
    public ISshClient Create(ConnectionInfo connectionInfo)
    {
        return new SshClientWrapper(connectionInfo);
    }
}
