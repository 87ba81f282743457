/*
 * Bundles the host context and the DNS, HTTP and socket providers into one object that the
 * monitor's sessions read from. The providers are fixed at construction, while the logger, the
 * timing provider and the current timestamp are fetched from the host context on every access.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor
{
    internal class MonitorContext
    {
        #region Properties

        public ITestMonitorHostContext HostContext { get; private set; }

        public IDnsResolverProvider DnsProvider { get; private set; }

        public IHttpServicesProvider HttpProvider { get; private set; }

        public ISocketServicesProvider SocketsProvider { get; private set; }

        /// <summary>
        /// Read through HostContext on each access, so a null host context makes this member,
        /// TimingProvider and CurrentTimestamp throw NullReferenceException.
        /// </summary>
        public ILoggerServices LoggerServices { get { return HostContext.Logger; } }

        public ITimingProvider TimingProvider { get { return HostContext.TimingProvider; } }

        /// <summary>
        /// Gets current timestamp.
        /// </summary>
        public Timestamp CurrentTimestamp { get { return TimingProvider.GetTimestamp(); } }

        #endregion

        public MonitorContext(ITestMonitorHostContext hostContext, IDnsResolverProvider dnsProvider, IHttpServicesProvider httpProvider, ISocketServicesProvider socketsProvider)
        {
            HostContext = hostContext;

            DnsProvider = dnsProvider;
            HttpProvider = httpProvider;
            SocketsProvider = socketsProvider;
        }
    }
}
