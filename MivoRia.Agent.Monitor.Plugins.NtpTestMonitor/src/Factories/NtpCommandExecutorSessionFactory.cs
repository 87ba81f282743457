/*
 * Builds one command executor session per NTP monitor context. Each session gets the shared test
 * session factory and the cancellation token, so it can create its own test session later, when it
 * needs one. The factory keeps no per-call state.
 */
using System.Threading;
using MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Factories
{
    class NtpCommandExecutorSessionFactory : ICommandExecutorSessionFactory<NtpMonitorContext>
    {
        private readonly IMonitorTestSessionFactory<NtpMonitorContext> _ntpMonitorTestSessionFactory;

        #region .Ctor / .Dtor

        public NtpCommandExecutorSessionFactory(IMonitorTestSessionFactory<NtpMonitorContext> ntpMonitorTestSessionFactory)
        {
            _ntpMonitorTestSessionFactory = ntpMonitorTestSessionFactory;
        }

        #endregion


        #region Implementation of ICommandExecutorSessionFactory<NtpMonitorContext>

        public ICommandExecutorSession Create(NtpMonitorContext monitorContext, CancellationToken cancellationToken)
        {
            return new NtpCommandExecutorSession(monitorContext, _ntpMonitorTestSessionFactory, cancellationToken);
        }

        #endregion
    }
}
