/*
 * Creates a new NTP test session on each call from the context, the injected URL processor and the
 * cancellation token. Every session built here reuses the same URL processor instance.
 */
using System.Threading;
using MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.NtpTestMonitor.Factories
{
    class NtpMonitorTestSessionFactory : IMonitorTestSessionFactory<NtpMonitorContext>
    {
        private readonly IUrlProcessor<NtpMetrics, NtpMonitorTestSessionPolicy> _urlProcessor;

        #region .Ctor / .Dtor

        public NtpMonitorTestSessionFactory(IUrlProcessor<NtpMetrics, NtpMonitorTestSessionPolicy> urlProcessor)
        {
            _urlProcessor = urlProcessor;
        }

        #endregion


        #region Implementation of IMonitorTestSessionFactory<NtpMonitorContext>

        public IWebDriverSession Create(NtpMonitorContext context, CancellationToken cancellationToken)
        {
            return new NtpMonitorTestSession(context, _urlProcessor, cancellationToken);
        }

        #endregion
    }
}
