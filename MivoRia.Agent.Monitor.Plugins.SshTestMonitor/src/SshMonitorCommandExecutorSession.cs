/*
 * Adapts the host's command-executor interface to a single SSH test session, which it creates
 * through the injected factory with the shared context. A session begins explicitly through either
 * BeginSession overload, or lazily when the first command executed is a new-session command;
 * EndSession and Dispose act on whichever session was created last.
 */
using System;
using System.Threading;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk;
using MivoRia.Agent.Monitor.Sdk.Support;

namespace MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal
{
    internal class SshMonitorCommandExecutorSession : ICommandExecutorSession, ICommandExecutorSessionTemporary
    {
        private readonly CancellationToken _cancellationToken;
        private readonly SshMonitorContext _sshMonitorContext;
        private readonly IMonitorTestSessionFactory<SshMonitorContext> _sshMonitorTestSessionFactory;
        private IWebDriverSession _session;

        public SshMonitorCommandExecutorSession(SshMonitorContext context, IMonitorTestSessionFactory<SshMonitorContext> sshMonitorTestSessionFactory, CancellationToken cancellationToken)
        {
            _sshMonitorContext = context;
            _sshMonitorTestSessionFactory = sshMonitorTestSessionFactory;
            _cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Uses the token given at construction and calls Initialize with the capabilities; the
        /// other overload does neither.
        /// </summary>
        IWebDriverSession ICommandExecutorSessionTemporary.BeginSession(ITestMonitorCapabilities desiredCapabilities)
        {
            _session = _sshMonitorTestSessionFactory.Create(_sshMonitorContext, _cancellationToken);
            _session.Initialize(desiredCapabilities);
            return _session;
        }

        /// <summary>
        /// Replaces any earlier session without disposing it and uses the caller's token; calling
        /// Initialize is left to the caller.
        /// </summary>
        public IWebDriverSession BeginSession(CancellationToken cancellationToken)
        {
            _session = _sshMonitorTestSessionFactory.Create(_sshMonitorContext, cancellationToken);
            return _session;
        }

        public ITestResults EndSession()
        {
            return _session.EndSession();
        }

        public IWebDriverCommandResponse ExecuteCommand(IWebDriverCommand command)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));

            // A session is created here only for a new-session command; for any other first
            // command _session stays null and is passed to the command as is.
            if (_session == null)
                _session = BeginSessionOnNewSessionCommand(command);

            return command.Execute(_session);
        }

        public void Dispose()
        {
            _session?.Dispose();
        }

        private IWebDriverSession BeginSessionOnNewSessionCommand(IWebDriverCommand command)
        {
            IWebDriverSession session = null;

            if (command is INewSessionCommand)
                session = _sshMonitorTestSessionFactory.Create(_sshMonitorContext, _cancellationToken);

            return session;
        }

    }
}
