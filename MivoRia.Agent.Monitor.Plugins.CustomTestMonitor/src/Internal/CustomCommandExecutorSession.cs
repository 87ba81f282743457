/*
 * Maps WebDriver-style commands onto one test session per executor, created lazily. A session
 * comes from BeginSession, or from ExecuteCommand when the first command with no session is a
 * new-session command. After that, every command runs against the same session until Dispose drops
 * it. A status command can run with no session, in which case Execute receives null. Any other
 * command sent before a session exists throws an invalid-session-id error.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Entities;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Support;
using System;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Internal
{
    internal class CustomCommandExecutorSession : ICommandExecutorSession, IDisposable
    {

        /// <summary>
        /// Captured at construction and used only when a new-session command creates the session;
        /// BeginSession uses its own argument instead.
        /// </summary>
        private readonly CancellationToken _cancellationToken;
        private readonly CustomMonitorContext _context;
        private readonly IMonitorTestSessionFactory<CustomMonitorContext> _customMonitorTestSessionFactory;
        /// <summary>
        /// Null until the first session is created, and null again after Dispose.
        /// </summary>
        private IWebDriverSession _session;


        public CustomCommandExecutorSession(CustomMonitorContext context, 
            IMonitorTestSessionFactory<CustomMonitorContext> customMonitorTestSessionFactory,
            CancellationToken cancellationToken
        )
        {
            _cancellationToken = cancellationToken;
            _context = context;
            _customMonitorTestSessionFactory = customMonitorTestSessionFactory;
        }


        public IWebDriverSession BeginSession(CancellationToken cancellationToken)
        {
            // Repeated calls return the existing session, and the token passed to later calls is
            // ignored.
            if (null == _session)
            {
                _session = _customMonitorTestSessionFactory.Create(_context, cancellationToken);
            }
            return _session;
        }


        public ITestResults EndSession()
        {
            // Expects a session to exist, either from BeginSession or from a new-session command.
            return _session.EndSession();
        }


        public IWebDriverCommandResponse ExecuteCommand(IWebDriverCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            // Only a new-session command can create the session here; any other command leaves it
            // null.
            if (null == _session)
            {
                _session = BeginSessionOnNewSessionCommand(command);
            }

            // A status command passes through even without a session, so Execute may receive null.
            if ((null == _session) && !(command is IStatusCommand))
            {
                throw new InvalidSessionIdException(CustomMonitorPlugin.MonitorName, WebDriverSessionId.InvalidId);
            }

            return command.Execute(_session);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _session?.Dispose();
                // Clearing the field lets a later BeginSession or new-session command build a
                // fresh session.
                _session = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            return;
        }


        private IWebDriverSession BeginSessionOnNewSessionCommand(IWebDriverCommand command)
        {
            IWebDriverSession session = null;
            if (command is INewSessionCommand)
            {
                session = CreateMonitorTestSession();
            }

            return session;
        }


        private IWebDriverSession CreateMonitorTestSession()
        {
            return _customMonitorTestSessionFactory.Create(_context, _cancellationToken);
        }
    }
}
