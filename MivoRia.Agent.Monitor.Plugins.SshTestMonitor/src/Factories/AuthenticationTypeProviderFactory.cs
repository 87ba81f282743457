/*
 * Supplies the connection type for an SSH target: every call builds a password-based connection
 * from the address, port and session policy, so password authentication is the only kind produced
 * here.
 */
using System.Net;
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Entities;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Wrapper;

namespace MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Factories
{
    internal class AuthenticationTypeProviderFactory : IAuthenticationTypeProviderFactory
    {
        public ISshConnectionType Create(IPAddress address, InternetPort port, SshMonitorTestSessionPolicy sessionPolicy)
        {
            return new SshPasswordConnectionType(address, port, sessionPolicy);

        }

    }
}
