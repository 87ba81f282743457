using System;
using System.Threading;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.FactoryInterfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;

namespace MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Internal;

/// <summary>
/// Holds one test session at a time, created by the plug-in's object factory.
/// </summary>
internal class NtpCommandExecutorSession : ICommandExecutorSession, ICommandExecutorSessionTemporary
{
    private readonly IMonitorTestSessionFactory _monitorTestSessionFactory;
    private IWebDriverSession _session;

    public NtpCommandExecutorSession(IMonitorTestSessionFactory monitorTestSessionFactory)
    {
        _monitorTestSessionFactory = monitorTestSessionFactory ?? throw new ArgumentNullException(nameof(monitorTestSessionFactory));
    }

    public IWebDriverSession BeginSession(CancellationToken cancellationToken)
    {
        // Makes a new session on every call, without Initialize.
        _session = _monitorTestSessionFactory.Create();
        return _session;
    }

    /// <summary>
    /// Later calls return the existing session and ignore the new capabilities.
    /// </summary>
    IWebDriverSession ICommandExecutorSessionTemporary.BeginSession(ITestMonitorCapabilities desiredCapabilities)
    {
        // Initialize runs only when this call creates the session.
        if (_session == null)
        {
            _session = _monitorTestSessionFactory.Create();
            _session.Initialize(desiredCapabilities);
        }

        return _session;
    }

    public ITestResults EndSession()
    {
        // A session must have begun first, or this throws.
        return _session.EndSession();
    }

    public IWebDriverCommandResponse ExecuteCommand(IWebDriverCommand command)
    {
        if (command == null) throw new ArgumentNullException(nameof(command));

        // Only a new-session command creates the session.
        if (_session == null && command is INewSessionCommand)
            _session = _monitorTestSessionFactory.Create();

        // Other commands run against the current session, which is still null before a new-session
        // command.
        return command.Execute(_session);
    }

    public void Dispose()
    {
        // Disposes only the session held now.
        _session?.Dispose();
    }
}
