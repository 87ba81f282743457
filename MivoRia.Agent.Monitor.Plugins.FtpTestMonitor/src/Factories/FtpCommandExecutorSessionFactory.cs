/*
 * Creates one FTP command executor session for each monitor context and cancellation token, and
 * hands it the test session factory this factory was built with.
 */
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Internal;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Factories
{
    internal class FtpCommandExecutorSessionFactory : ICommandExecutorSessionFactory<FtpMonitorContext>
    {
        private readonly IMonitorTestSessionFactory<FtpMonitorContext> _ftpMonitorTestSessionFactory;

        public FtpCommandExecutorSessionFactory(IMonitorTestSessionFactory<FtpMonitorContext> ftpMonitorTestSessionFactory)
        {
            _ftpMonitorTestSessionFactory = ftpMonitorTestSessionFactory;
        }

        /// <summary>
        /// Each call returns a new session bound to the given context and token; nothing is cached
        /// between calls.
        /// </summary>
        public ICommandExecutorSession Create(FtpMonitorContext monitorContext, CancellationToken cancellationToken)
        {
            return new FtpCommandExecutorSession(monitorContext, _ftpMonitorTestSessionFactory, cancellationToken);
        }
    }
}
