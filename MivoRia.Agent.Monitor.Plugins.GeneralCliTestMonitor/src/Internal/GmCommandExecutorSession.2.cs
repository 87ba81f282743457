/*
 * Adapts the general monitor test session to the command-executor interface. The first new-session
 * command creates a session from the factory, every command is then executed against that one
 * session, and EndSession and Dispose forward to it. The session field is the only state, and
 * Dispose clears it so that a later new-session command starts a fresh session.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using System;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal
{
    internal class GmCommandExecutorSession : ICommandExecutorSession
    {
        private readonly IGeneralMonitorTestSessionFactory _monitorTestSessionFactory;
        /// <summary>
        /// Stays null until a new-session command arrives; commands that come before that are
        /// executed with a null session.
        /// </summary>
        private IWebDriverSession? _session;

        public GmCommandExecutorSession(IGeneralMonitorTestSessionFactory testSessionFactory)
        {
            _monitorTestSessionFactory = testSessionFactory ?? throw new ArgumentNullException(nameof(testSessionFactory));
        }

        #region ICommandExecutorSession Members

        [Obsolete("BeginSession is deprecated, please use ExecuteCommand instead.")]
        public IWebDriverSession BeginSession(CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public ITestResults? EndSession()
        {
            // Requires a session to exist, so call it only after a new-session command.
            return _session!.EndSession();
        }

        public IWebDriverCommandResponse ExecuteCommand(IWebDriverCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (_session == null)
            {
                _session = BeginTestSession(command);
            }

            return command.Execute(_session);
        }

        #endregion ICommandExecutorSession Members

        #region IDisposable Members

        public void Dispose()
        {
            // Disposes the current session, if any, and forgets it; the next new-session command
            // then creates a new one.
            _session?.Dispose();
            _session = null;
        }

        #endregion IDisposable Members

        #region Private Methods

        private IWebDriverSession? BeginTestSession(IWebDriverCommand command)
        {
            // Only a new-session command creates a session; any other command yields null, which
            // leaves the field unset.
            return (command is INewSessionCommand) ? _monitorTestSessionFactory.Create() : null;
        }

        #endregion Private Methods
    }
}
