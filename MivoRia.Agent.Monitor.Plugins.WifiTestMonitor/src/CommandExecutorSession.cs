/*
 * Runs the host's WebDriver commands against at most one lazily created MonitorTestSession. A
 * session starts either through BeginSession, which also initializes it with the desired
 * capabilities, or when ExecuteCommand finds no session and the incoming command is a new-session
 * command. EndSession takes the results, disposes the session and clears the field, so a later
 * new-session command can start a fresh one. Dispose releases whatever session is still open.
 */
using System;
using System.Threading;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.Agent.Monitor.Sdk.DataTypes;

namespace MivoRia.Agent.Monitor.Plugins.WifiTestMonitor
{
    internal class CommandExecutorSession : ICommandExecutorSession, IDisposable, ICommandExecutorSessionTemporary
    {
        public CommandExecutorSession(MonitorContext context, CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
            _context = context;
        }

        /// <summary>
        /// Returns the existing session if there is one, so the capabilities are applied only on
        /// the first call.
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
        /// Expects a live session; clearing the field afterwards lets ExecuteCommand or
        /// BeginSession create a new one.
        /// </summary>
        public MivoRia.Agent.Monitor.Domain.Entities.ITestResults EndSession()
        {
            var monitorResult = _session.EndSession();

            _session.Dispose();
            _session = null;

            return monitorResult;
        }

        public IWebDriverCommandResponse ExecuteCommand(IWebDriverCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (_session == null)
            {
                _session = BeginSessionOnNewSessionCommand(command);
            }

            // A status command goes through even without a session and is executed with null; any
            // other command with no session fails here.
            if (_session == null && !(command is IStatusCommand))
            {
                throw new InvalidSessionIdException(Constants.MonitorName, WebDriverSessionId.InvalidId);
            }

            return command.Execute(_session);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // The finalizer passes false, so the session is disposed only through an explicit
                // Dispose call, never from the finalizer thread.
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
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private MonitorTestSession CreateMonitorTestSession() => new MonitorTestSession(_context);

        /// <summary>
        /// Returns null for every command type except INewSessionCommand.
        /// </summary>
        private MonitorTestSession BeginSessionOnNewSessionCommand(IWebDriverCommand command)
        {
            MonitorTestSession result = null;

            if (command is INewSessionCommand)
            {
                result = CreateMonitorTestSession();
            }

            return result;
        }
        #region IDisposable Support

        private CancellationToken _cancellationToken;
        private MonitorContext _context;
        private MonitorTestSession _session = null;
        private bool disposedValue = false; // To detect redundant calls
        #endregion
    }
}
