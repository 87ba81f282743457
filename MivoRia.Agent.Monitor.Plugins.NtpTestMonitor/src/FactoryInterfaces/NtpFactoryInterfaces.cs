using System.Collections.Generic;
using System.Threading;
using MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.FactoryInterfaces;

// The parts NtpObjectFactory builds for the plug-in; each test session takes them from it.

internal interface INtpCommandExecutorSessionFactory
{
    /// <summary>
    /// The token is for the session being created.
    /// </summary>
    ICommandExecutorSession Create(CancellationToken cancellationToken);
}

internal interface ILoggerServicesFactory
{
    /// <summary>
    /// The NTP session passes its own session id as uniqueId.
    /// </summary>
    ILoggerServices Create(string uniqueId, IReadOnlyDictionary<string, object> capabilities);
}

internal interface IMonitorContextFactory
{
    IMonitorContext Create();
}

internal interface IMonitorTestSessionFactory
{
    IWebDriverSession Create();
}

internal interface IUrlProcessorFactory
{
    IUrlProcessor Create();
}
