/*
 * Holds at most one port test session for a command executor and creates it through the injected
 * factory. A session can be started by the temporary BeginSession, by the token-taking
 * BeginSession, or by a new-session command in ExecuteCommand. After that, commands run against
 * the stored session until Dispose clears it.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Support;
using System;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor
{
    internal class PortCommandExecutorSession : ICommandExecutorSession, ICommandExecutorSessionTemporary
    {
        private readonly CancellationToken _cancellationToken;
        private readonly PortMonitorContext _context;
        private readonly IMonitorTestSessionFactory<PortMonitorContext> _portMonitorTestSessionFactory;
        private IWebDriverSession _session;

        public PortCommandExecutorSession(PortMonitorContext context, IMonitorTestSessionFactory<PortMonitorContext> portMonitorTestSessionFactory, CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
            _context = context;
            _portMonitorTestSessionFactory = portMonitorTestSessionFactory;
        }

        /// <inheritdoc />
        IWebDriverSession ICommandExecutorSessionTemporary.BeginSession(ITestMonitorCapabilities desiredCapabilities = null)
        {
            // Only the first call creates and initializes a session, and it uses the constructor's
            // token. Later calls return that session and ignore their capabilities.
            if (_session == null)
            {
                _session = CreateMonitorTestSession();
                _session.Initialize(desiredCapabilities);
            }
            return _session;
        }

        public IWebDriverSession BeginSession(CancellationToken cancellationToken)
        {
            // Always creates a new session with the given token and replaces the stored one; the
            // new session is not initialized here.
            _session = _portMonitorTestSessionFactory.Create(_context, cancellationToken);
            return _session;
        }

        public ITestResults EndSession()
        {
            // A session must already be stored when this is called.
            return _session.EndSession();
        }
        
        public IWebDriverCommandResponse ExecuteCommand(IWebDriverCommand command)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));

            if (_session == null)
            {
                _session = BeginSessionOnNewSessionCommand(command);
            }

            // Only status commands may run without a session, and they receive a null session.
            if (_session == null && !(command is IStatusCommand))
            {
                throw new InvalidSessionIdException(PortMonitorPlugin.MonitorName, WebDriverSessionId.InvalidId);
            }

            return command.Execute(_session);
        }

        public void Dispose()
        {
            _session?.Dispose();
            // Clearing the field lets a later new-session command create a fresh session.
            _session = null;
        }

        private IWebDriverSession CreateMonitorTestSession()
        {
            return _portMonitorTestSessionFactory.Create(_context, _cancellationToken);
        }

        private IWebDriverSession BeginSessionOnNewSessionCommand(IWebDriverCommand command)
        {
            return command is INewSessionCommand ? CreateMonitorTestSession() : null;
        }
    }
}
