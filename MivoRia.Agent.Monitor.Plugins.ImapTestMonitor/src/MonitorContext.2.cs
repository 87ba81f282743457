/*
 * Bundles the host context with the DNS and socket providers, so session code reaches all of them
 * through one object.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor
{
    internal class MonitorContext : IMonitorContext
    {
        public ITestMonitorHostContext HostContext { get; private set; }

        public IDnsResolverProvider DnsProvider { get; private set; }

        public ISocketServicesProvider SocketsProvider { get; private set; }

        /// <summary>
        /// The logger, the timing provider and the timestamp are read through the host context each
        /// time they are accessed.
        /// </summary>
        public ILoggerServices LoggerServices => HostContext.Logger;

        public ITimingProvider TimingProvider => HostContext.TimingProvider;

        /// <summary>
        /// Asks the timing provider on every read, so two reads may return different timestamps.
        /// </summary>
        public Timestamp CurrentTimestamp => TimingProvider.GetTimestamp();

        public MonitorContext(ITestMonitorHostContext hostContext, IDnsResolverProvider dnsProvider, ISocketServicesProvider socketsProvider)
        {
            HostContext     = hostContext;
            DnsProvider     = dnsProvider;
            SocketsProvider = socketsProvider;
        }
    }
}
