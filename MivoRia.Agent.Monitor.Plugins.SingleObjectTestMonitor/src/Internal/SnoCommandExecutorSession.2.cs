/*
 * Routes WebDriver commands to one monitor test session at a time. ExecuteCommand creates the
 * session when a new-session command arrives, runs each command against the current session, and
 * rejects every command other than a status command while no session exists. BeginSession is
 * another entry point that creates the session and initializes it with capabilities, or returns
 * the existing one. EndSession collects the results, disposes the session and clears it, so a
 * later new-session command starts a fresh one. Dispose releases any session still open.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Support;
using System;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Internal
{
    internal class SnoCommandExecutorSession : ICommandExecutorSession, ICommandExecutorSessionTemporary
    {
        private CancellationToken _cancellationToken;
        private SnoMonitorContext _context;
        private IWebDriverSession _session;

        #region Constructors

        public SnoCommandExecutorSession(SnoMonitorContext context, IMonitorTestSessionFactory<SnoMonitorContext> snoMonitorTestSessionFactory, CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
            _snoMonitorTestSessionFactory = snoMonitorTestSessionFactory;
            _context = context;
        }

        #endregion Constructors

        #region Interface implementation

        /// <summary>
        /// Reachable only through ICommandExecutorSessionTemporary. The capabilities are applied
        /// only when this call creates the session; if one already exists, they are ignored.
        /// </summary>
        IWebDriverSession ICommandExecutorSessionTemporary.BeginSession(MivoRia.Agent.Monitor.Sdk.Interfaces.ITestMonitorCapabilities desiredCapabilities)
        {
            if (_session == null)
            {
                _session = CreateMonitorTestSession();
                _session.Initialize(desiredCapabilities);
            }

            return _session;
        }

        /// <summary>
        /// Requires an open session; with none, the field is null and this throws
        /// NullReferenceException. Results are taken before Dispose because the session is released
        /// right after.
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
                throw new ArgumentNullException(nameof(command));

            // Unlike BeginSession, this path does not call Initialize on a session it creates.
            if (_session == null)
                _session = BeginSessionOnNewSessionCommand(command);

            // Status commands go through even when the session is null, so their Execute receives
            // null; any other command without a session, such as a find-element before
            // new-session, raises InvalidSessionIdException.
            if (_session == null && !(command is IStatusCommand))
                throw new InvalidSessionIdException("Mivoria Single Object (SNO) Test Monitor", MivoRia.Agent.Monitor.Sdk.DataTypes.WebDriverSessionId.InvalidId);

            return command.Execute(_session);
        }

        #endregion Interface implementation

        #region Dispose

        /// <summary>
        /// Assigned by the constructor although declared here; every session this class creates
        /// comes from it, using the stored context and cancellation token.
        /// </summary>
        private readonly IMonitorTestSessionFactory<SnoMonitorContext> _snoMonitorTestSessionFactory;
        private bool disposedValue;

        /// <summary>
        /// The finalizer passes false and only marks the object disposed, because the session is a
        /// managed object that may already have been finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects)
                    if (_session != null)
                    {
                        _session.Dispose();
                        _session = null;
                    }
                }

                disposedValue = true;
            }
        }

        ~SnoCommandExecutorSession()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion Dispose

        /// <summary>
        /// Returns null for any command that is not an INewSessionCommand, which leaves
        /// ExecuteCommand to apply its status or invalid-session check.
        /// </summary>
        private IWebDriverSession BeginSessionOnNewSessionCommand(IWebDriverCommand command)
        {
            IWebDriverSession session = null;

            if (command is INewSessionCommand)
                session = CreateMonitorTestSession();

            return session;
        }

        private IWebDriverSession CreateMonitorTestSession()
        {
            return _snoMonitorTestSessionFactory.Create(_context, _cancellationToken);
        }
    }
}
