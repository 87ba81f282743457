namespace MivoRia.Agent.Monitor.Plugins.MqttTestMonitor
{
    using MivoRia.Agent.Monitor.Domain.Entities;
    using MivoRia.Agent.Monitor.Sdk.Interfaces;
    using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
    using MivoRia.Agent.Monitor.Sdk.Support;
    using System;
    using System.Threading;

    /// <summary>
    /// Handles the <see cref="IWebDriverCommand"/> objects and their results.
    /// </summary>
    /// <seealso cref="ICommandExecutorSession"/>
    /// <seealso cref="ICommandExecutorSessionTemporary"/>
    /// <seealso cref="IDisposable"/>
    internal class CommandExecutorSession : ICommandExecutorSession, IDisposable, ICommandExecutorSessionTemporary
    {
        #region Fields

        /// <summary>
        /// The token is stored but no shown member reads it.
        /// </summary>
        private CancellationToken _cancellationToken;

        private MonitorContext _context;

        private MonitorTestSession _session;

        private bool disposedValue;

        #endregion Fields

        #region Constructors

        public CommandExecutorSession(MonitorContext context, CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
            _context = context;
        }

        #endregion Constructors

        #region Explicitly Implemented Interfaces

        /// <summary>
        /// Creates and initializes a session only if none exists; a second call returns the
        /// existing session and ignores the new capabilities.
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

        #endregion Explicitly Implemented Interfaces

        #region Methods

        /// <summary>
        /// Creates the session if none exists; the caller initializes it with its capabilities.
        /// </summary>
        public IWebDriverSession BeginSession(CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
            if (_session == null)
            {
                _session = CreateMonitorTestSession();
            }

            return _session;
        }

        /// <summary>
        /// Collects the results, then disposes and clears the session so the next new-session
        /// command starts fresh. Throws if no session is open.
        /// </summary>
        public ITestResults EndSession()
        {
            var monitorTestResults = _session.EndSession();
            _session.Dispose();
            _session = null;

            return monitorTestResults;
        }

        /// <summary>
        /// Tells the executor to execute the specified command.
        /// </summary>
        /// <param name="command">The command to execute</param>
        /// <returns>The result of executing the command</returns>
        public IWebDriverCommandResponse ExecuteCommand(IWebDriverCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            // With no open session, only a new-session command creates one.
            if (_session == null)
            {
                _session = BeginSessionOnNewSessionCommand(command);
            }

            // A status command may run without a session and receives a null session; any other
            // command without one is rejected.
            if (_session == null && !(command is IStatusCommand))
            {
                throw new InvalidSessionIdException(Constants.MonitorName, Sdk.DataTypes.WebDriverSessionId.InvalidId);
            }

            return command.Execute((IWebDriverSession)_session);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Guards against a second dispose; the session is released only on the managed path,
            // never from the finalizer.
            if (!disposedValue)
            {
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

        /// <summary>
        /// Finalizes an instance of the <see cref="CommandExecutorSession"/> class.
        /// </summary>
        ~CommandExecutorSession()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private MonitorTestSession CreateMonitorTestSession()
        {
            return new MonitorTestSession(_context);
        }

        /// <summary>
        /// Returns null for any command that is not a new-session command.
        /// </summary>
        private MonitorTestSession BeginSessionOnNewSessionCommand(IWebDriverCommand command)
        {
            MonitorTestSession monitorTestSession = null;
            if (command is INewSessionCommand)
            {
                monitorTestSession = CreateMonitorTestSession();
            }
            return monitorTestSession;
        }

        #endregion Methods
    }
}
