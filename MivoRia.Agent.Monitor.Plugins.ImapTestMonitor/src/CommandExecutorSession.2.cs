/*
 * Holds one web-driver test session for the IMAP monitor and routes commands to it. BeginSession
 * creates the session through the factory and initializes it with the requested capabilities; a
 * new-session command given to ExecuteCommand also creates one if none exists. EndSession collects
 * the results, then disposes and clears the session so the next begin or new-session command
 * starts fresh.
 */
using System;

using MivoRia.Agent.Monitor.Plugins.ImapTestMonitor.FactoryInterfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Support;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor
{
    internal class CommandExecutorSession : ICommandExecutorSession, IDisposable, ICommandExecutorSessionTemporary
    {
        /// <summary>
        /// Source of every session this object creates; set once in the constructor.
        /// </summary>
        readonly IMonitorTestSessionFactory _monitorTestSessionFactory;

        IWebDriverSession _session;
        bool disposedValue;

        public CommandExecutorSession(IMonitorTestSessionFactory monitorTestSessionFactory)
        {
            _monitorTestSessionFactory = monitorTestSessionFactory;
        }

        #region ICommandExecutorSessionTemporary

        /// <summary>
        /// If a session is already open it is returned unchanged, and the capabilities passed in
        /// are ignored.
        /// </summary>
        IWebDriverSession ICommandExecutorSessionTemporary.BeginSession(Sdk.Interfaces.ITestMonitorCapabilities desiredCapabilities)
        {
            if (_session == null)
            {
                _session = CreateMonitorTestSession();
                _session.Initialize(desiredCapabilities);
            }
            return _session;
        }

        #endregion ICommandExecutorSessionTemporary

        /// <summary>
        /// Results are taken before the session is disposed, and the field is cleared so a later
        /// begin or new-session command creates a new session.
        /// </summary>
        public Domain.Entities.ITestResults EndSession()
        {
            var result = _session.EndSession();
            _session.Dispose();
            _session = null;
            return result;
        }

        public IWebDriverCommandResponse ExecuteCommand(IWebDriverCommand command)
        {
            if (command == null) { throw new ArgumentNullException(nameof(command)); }
            if (_session == null)
            {
                _session = BeginSessionOnNewSessionCommand(command);
            }
            // With no session, only a status command may run, and it receives a null session; any
            // other command sent before a new-session command gets InvalidSessionIdException.
            if (_session == null && command is not IStatusCommand)
            {
                throw new InvalidSessionIdException(MonitorPlugin.MonitorName, Sdk.DataTypes.WebDriverSessionId.InvalidId);
            }
            return command.Execute(_session);
        }

        /// <summary>
        /// Runs once; from the finalizer disposing is false, so the session is left alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing && _session != null)
                {
                    _session.Dispose();
                    _session = null;
                }
                disposedValue = true;
            }
        }

        ~CommandExecutorSession()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        IWebDriverSession CreateMonitorTestSession()
        {
            return _monitorTestSessionFactory.Create();
        }

        /// <summary>
        /// Returns null for any command that is not a new-session command.
        /// </summary>
        IWebDriverSession BeginSessionOnNewSessionCommand(IWebDriverCommand command)
        {
            IWebDriverSession session = null;
            if (command is INewSessionCommand)
            {
                session = CreateMonitorTestSession();
            }
            return session;
        }
    }
}
