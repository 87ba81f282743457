/*
 * Adapts the host's command-driven test protocol to BGP monitor sessions. Each instance holds at
 * most one web-driver session at a time and executes every command against it. That session is
 * created through the injected test-session factory with the shared monitor context. It comes
 * either from an explicit BeginSession call or lazily from a new-session command. EndSession and
 * Dispose act on whichever session was stored last.
 */
using System;
using System.Threading;

using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;

namespace MivoRia.Agent.Monitor.Plugins.BgpTestMonitor
{
    internal class BgpCommandExecutorSession : ICommandExecutorSession
    {
        private readonly BgpMonitorContext _context;
        private readonly IMonitorTestSessionFactory<BgpMonitorContext> _bgpMonitorTestSessionFactory;
        private readonly CancellationToken _cancellationToken;
        /// <summary>
        /// Null until BeginSession or a new-session command creates it; EndSession calls it without
        /// a null check.
        /// </summary>
        private IWebDriverSession _session;

        public BgpCommandExecutorSession(BgpMonitorContext context,
                                         IMonitorTestSessionFactory<BgpMonitorContext> bgpMonitorTestSessionFactory,
                                         CancellationToken cancellationToken)
        {
            _context = context;
            _bgpMonitorTestSessionFactory = bgpMonitorTestSessionFactory;
            _cancellationToken = cancellationToken;
        }

        public IWebDriverSession BeginSession(CancellationToken cancellationToken)
        {
            // Uses the token passed here, not the constructor's token.
            _session = _bgpMonitorTestSessionFactory.Create(_context, cancellationToken);
            return _session;
        }

        public ITestResults EndSession()
        {
            return _session.EndSession();
        }

        public IWebDriverCommandResponse ExecuteCommand(IWebDriverCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (_session == null)
            {
                // Creates a session only for a new-session command, using the constructor's token;
                // after any other command _session stays null and creation is tried again on the
                // next call.
                _session = BeginSessionOnNewSessionCommand(command);
            }

            IWebDriverCommandResponse results = command.Execute(_session);
            return results;
        }

        public void Dispose()
        {
            _session?.Dispose();
        }

        private IWebDriverSession BeginSessionOnNewSessionCommand(IWebDriverCommand command)
        {
            IWebDriverSession result = null;

            if (command is INewSessionCommand)
            {
                result = _bgpMonitorTestSessionFactory.Create(_context, _cancellationToken);
            }

            return result;
        }
    }
}
