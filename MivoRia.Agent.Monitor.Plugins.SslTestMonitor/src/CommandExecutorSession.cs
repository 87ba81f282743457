/*
 * Wraps the monitor's test session behind a command-executor interface and holds at most one
 * MonitorTestSession at a time. A session is created lazily, either by one of the two BeginSession
 * methods or when ExecuteCommand receives a new-session command. Every command then runs against
 * that shared session. EndSession or Dispose releases the session and clears the field, so a later
 * call can start a new one.
 */
using System;
using System.Threading;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Support;

namespace MivoRia.Agent.Monitor.Plugins.SslTestMonitor
{
    internal class CommandExecutorSession : ICommandExecutorSession, IDisposable, ICommandExecutorSessionTemporary
    {
        readonly MonitorContext _context;
        readonly CancellationToken _cancellationToken;
        MonitorTestSession _session;

        public CommandExecutorSession(MonitorContext context, CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
            _context = context;
        }

        /// <summary>
        /// Only this path applies capabilities, and only when it creates the session. If a session
        /// already exists, the given capabilities are ignored and the existing one is returned.
        /// </summary>
        IWebDriverSession ICommandExecutorSessionTemporary.BeginSession(ITestMonitorCapabilities desiredCapabilities)
        {
            if (_session == null)
            {
                _session = CreateMonitorTestSession();
                _session.Initialize(desiredCapabilities);
            }

            return _session;
        }

        /// <summary>
        /// Creates the session if none exists; the caller initializes it with its capabilities.
        /// </summary>
        public IWebDriverSession BeginSession(CancellationToken cancellationToken)
        {
            if (_session == null)
            {
                _session = CreateMonitorTestSession();
            }

            return _session;
        }

        /// <summary>
        /// This needs an active session, because with none the call on _session fails. Results are
        /// collected before disposal, and clearing the field lets the next BeginSession or
        /// new-session command create a fresh session.
        /// </summary>
        public ITestResults EndSession()
        {
            var results = _session.EndSession();
            _session.Dispose();
            _session = null;
            return results;
        }

        public IWebDriverCommandResponse ExecuteCommand(IWebDriverCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            // Only a new-session command creates a session here, and every other command leaves
            // _session null. The new session is not initialized at this point; the command
            // receives it in Execute.
            if (_session == null)
            {
                _session = BeginSessionOnNewSessionCommand(command);
            }

            // A status command may run without a session and receives null. Any other command that
            // has no session is rejected with an invalid-session error.
            if (_session == null && !(command is IStatusCommand))
            {
                throw new InvalidSessionIdException(Constants.MonitorName, Sdk.DataTypes.WebDriverSessionId.InvalidId);
            }

            return command.Execute(_session);
        }

        #region IDisposable

        bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // The session is released only on an explicit Dispose. The finalizer path does not
                // touch it.
                if (disposing)
                {
                    if (_session != null)
                    {
                        _session.Dispose();
                        _session = null;
                    }
                }
                disposedValue = true;
            }
        }

        ~CommandExecutorSession()
        {
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        MonitorTestSession CreateMonitorTestSession() => new MonitorTestSession(_context);

        MonitorTestSession BeginSessionOnNewSessionCommand(IWebDriverCommand command)
        {
            MonitorTestSession session = null;
            if (command is INewSessionCommand)
            {
                session = CreateMonitorTestSession();
            }

            return session;
        }
    }

}
