/*
 * Bundles the host context with the DNS and socket providers, so that sessions get all their
 * services from one object.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Plugins.SslTestMonitor
{
    internal class MonitorContext
    {
        public ITestMonitorHostContext HostContext { get; private set; }
        public IDnsResolverProvider DnsProvider { get; private set; }
        public ISocketServicesProvider SocketsProvider { get; private set; }
        /// <summary>
        /// The logger, timing provider and timestamp are read through HostContext on every access
        /// rather than captured at construction. They therefore need a non-null host context, and
        /// each CurrentTimestamp read asks the timing provider again.
        /// </summary>
        public ILoggerServices LoggerServices => HostContext.Logger;
        public ITimingProvider TimingProvider => HostContext.TimingProvider;

        public Timestamp CurrentTimestamp => TimingProvider.GetTimestamp();

        public MonitorContext(ITestMonitorHostContext hostContext, IDnsResolverProvider dnsProvider, ISocketServicesProvider socketsProvider)
        {
            HostContext = hostContext;
            DnsProvider = dnsProvider;
            SocketsProvider = socketsProvider;
        }
    }
}
