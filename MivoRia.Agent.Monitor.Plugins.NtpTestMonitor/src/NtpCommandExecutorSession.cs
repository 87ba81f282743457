/*
 * Passes WebDriver-style commands to a single NTP test session, which it creates on demand and
 * reuses for later commands. A session can be created three ways, all stored in the same field.
 * BeginSession always builds a new one. The explicit-interface BeginSession builds and initializes
 * one only if none exists. ExecuteCommand builds one only when the first command is a new-session
 * command.
 */
using System;
using System.Threading;
using MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Support;

namespace MivoRia.Agent.Monitor.Plugins.NtpTestMonitor
{
    class NtpCommandExecutorSession : ICommandExecutorSession, ICommandExecutorSessionTemporary
    {
        private readonly NtpMonitorContext _context;

        private readonly IMonitorTestSessionFactory<NtpMonitorContext> _ntpMonitorTestSessionFactory;
        private readonly CancellationToken _cancellationToken;

        /// <summary>
        /// Stays null until a session is created; EndSession needs it to be set.
        /// </summary>
        private IWebDriverSession _session;

        #region .Ctor / .Dtor

        public NtpCommandExecutorSession(NtpMonitorContext context, IMonitorTestSessionFactory<NtpMonitorContext> ntpMonitorTestSessionFactory, CancellationToken cancellationToken)
        {
            _context = context;
            _ntpMonitorTestSessionFactory = ntpMonitorTestSessionFactory;
            _cancellationToken = cancellationToken;
        }

        #endregion


        #region Implementation of ICommandExecutorSession

        /// <summary>
        /// Uses the token passed in here rather than the one given at construction, and overwrites
        /// any session already held.
        /// </summary>
        public IWebDriverSession BeginSession(CancellationToken cancellationToken)
        {
            _session = _ntpMonitorTestSessionFactory.Create(_context, cancellationToken);
            return _session;
        }


        public ITestResults EndSession()
        {
            return _session.EndSession();
        }


        public IWebDriverCommandResponse ExecuteCommand(IWebDriverCommand command)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));

            // For any other first command the helper returns null, so the command runs with a null
            // session and creation is tried again on the next call.
            if (_session == null)
            {
                _session = BeginSessionOnNewSessionCommand(command);
            }

            return command.Execute(_session);
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            _session?.Dispose();
        }

        #endregion

        #endregion


        #region Implementation of ICommandExecutorSessionTemporary
        
        /// <summary>
        /// Unlike the other paths, this one calls Initialize, which builds the session policy from
        /// the capabilities; repeat calls return the existing session without initializing it
        /// again.
        /// </summary>
        IWebDriverSession ICommandExecutorSessionTemporary.BeginSession(ITestMonitorCapabilities desiredCapabilities)
        {
            if (_session == null)
            {
                _session = _ntpMonitorTestSessionFactory.Create(_context, _cancellationToken);
                _session.Initialize(desiredCapabilities);
            }

            return _session;
        }

        #endregion

        #region Internal behavior

        /// <summary>
        /// Returns null for any command that is not an INewSessionCommand.
        /// </summary>
        private IWebDriverSession BeginSessionOnNewSessionCommand(IWebDriverCommand command)
        {
            IWebDriverSession session = null;
            if (command is INewSessionCommand)
            {
                session = _ntpMonitorTestSessionFactory.Create(_context, _cancellationToken);
            }

            return session;
        }

        #endregion
    }
}
