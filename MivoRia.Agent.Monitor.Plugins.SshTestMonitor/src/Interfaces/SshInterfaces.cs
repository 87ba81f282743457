using System.Net;
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Interfaces;

/// <summary>
/// The SSH client as the test phases see it: connect, key exchange (returns the host key), login,
/// commands and disconnect.
/// </summary>
internal interface ISshClient
{
    void Authenticate();
    Renci.SshNet.SshCommand CreateCommand(string commandText);
    void Disconnect();
    byte[] ExchangeKeys();
    void OpenConnection();
}

internal interface ISshNetFactory
{
    ISshClient Create(Renci.SshNet.ConnectionInfo connectionInfo);
}

internal interface ISshConnectionType
{
    Renci.SshNet.ConnectionInfo GetConnection();
}

internal interface IAuthenticationTypeProviderFactory
{
    ISshConnectionType Create(IPAddress address, InternetPort port, SshMonitorTestSessionPolicy sessionPolicy);
}

/// <summary>
/// Runs the test phases for one metric and records timings and error codes on it.
/// </summary>
internal interface ISshClientAdapter : IDisposable
{
    void Authenticate();
    void Disconnect();
    void ExchangeKeys();
    void ExecuteCommand(string commandText);
    void OpenConnection();
}

internal interface ISshClientAdapterFactory
{
    ISshClientAdapter Create(ILog logger, SshMetrics currentMetric, SshMonitorTestSessionPolicy testSessionPolicy);
}

internal interface ISshCommandWrapper
{
    void ExecuteSshCommand(SshMetrics currentMetric);
}

internal interface ISshCommandFactory
{
    ISshCommandWrapper Create(string commandText, ISshClient sshClient, SshMonitorTestSessionPolicy sshPolicy);
}

internal interface ISshUrlProcessor
{
    SshMetrics Process(Uri url, SshMonitorTestSessionPolicy sessionPolicy, CancellationToken cancellationToken);
}
