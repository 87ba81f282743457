/*
 * Runs WebDriver-style commands against one lazily created FTP test session. The session comes
 * from the factory in one of three ways: an explicit BeginSession call, the capabilities-based
 * begin that also initializes it, or a first executed command that is a new-session command. Later
 * commands all run against that stored session, and EndSession and Dispose forward to it.
 */
namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Internal
{
    using System;
    using System.Threading;
    using Entities;
    using Interfaces;
    using Sdk.Interfaces;
    using Sdk.Interfaces.WebDriver.Commands;
    using Sdk.Support;

    internal class FtpCommandExecutorSession : ICommandExecutorSession, ICommandExecutorSessionTemporary
    {
        private readonly FtpMonitorContext _context;
        private readonly IMonitorTestSessionFactory<FtpMonitorContext> _ftpMonitorTestSessionFactory;
        private readonly CancellationToken _cancellationToken;
        private IWebDriverSession _session;

        public FtpCommandExecutorSession(FtpMonitorContext context, IMonitorTestSessionFactory<FtpMonitorContext> ftpMonitorTestSessionFactory, CancellationToken cancellationToken)
        {
            _context = context;
            _ftpMonitorTestSessionFactory = ftpMonitorTestSessionFactory;
            _cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Always replaces the stored session with a new one. It uses the token passed here rather
        /// than the constructor's token, and the new session is not initialized with capabilities.
        /// </summary>
        public IWebDriverSession BeginSession(CancellationToken cancellationToken)
        {
            _session = _ftpMonitorTestSessionFactory.Create(_context, cancellationToken);
            return _session;
        }

        /// <summary>
        /// A session must have been started first, since the results come from the stored session
        /// itself.
        /// </summary>
        public Domain.Entities.ITestResults EndSession()
        {
            return _session.EndSession();
        }

        public IWebDriverCommandResponse ExecuteCommand(IWebDriverCommand command)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));

            // Only a new-session command creates a session here; any other command leaves the
            // session null.
            if (_session == null)
                _session = BeginSessionOnNewSessionCommand(command);

            // At this point, if the session is still null and we get a non-status command, this means developer is doing something wrong (no NSC).
            // Notice I check for the command type statement explicitly below? The absence of this statement basically means, don't bother passing on that command to a non-existent session.
            if (_session == null && !(command is IStatusCommand))
                throw new InvalidSessionIdException("MivoRia File Transfer Protocol (FTP) Test Monitor", Sdk.DataTypes.WebDriverSessionId.InvalidId);

            // A status command can reach this point with a null session, so its Execute has to
            // handle a null argument.
            return command.Execute(_session);
        }

        public void Dispose()
        {
            _session?.Dispose();
        }

        /// <summary>
        /// Unlike the public BeginSession, this reuses an existing session and applies capabilities
        /// only when it creates one. A second call returns the first session unchanged and ignores
        /// the new capabilities.
        /// </summary>
        IWebDriverSession ICommandExecutorSessionTemporary.BeginSession(ITestMonitorCapabilities desiredCapabilities)
        {
            if (_session == null)
            {
                _session = _ftpMonitorTestSessionFactory.Create(_context, _cancellationToken);
                _session.Initialize(desiredCapabilities);
            }

            return _session;
        }

        private IWebDriverSession BeginSessionOnNewSessionCommand(IWebDriverCommand command)
        {
            IWebDriverSession newSession = null;

            if (command is INewSessionCommand)
            {
                newSession = _ftpMonitorTestSessionFactory.Create(_context, _cancellationToken);
            }

            return newSession;
        }
    }
}
