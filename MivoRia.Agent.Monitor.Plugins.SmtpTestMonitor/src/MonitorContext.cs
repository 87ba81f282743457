/*
 * Bundles the host context with the DNS and socket providers used by a test session. Logging,
 * timing and the current timestamp are not stored; they are read through the host context on each
 * access.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
namespace MivoRia.Agent.Monitor.Plugins.SmtpTestMonitor
{
    internal class MonitorContext : IMonitorContext
    {
        public ITestMonitorHostContext HostContext { get; private set;}

        public IDnsResolverProvider DnsProvider { get; private set;}

        public ISocketServicesProvider SocketsProvider { get; private set; }

        public ILoggerServices LoggerServices { get { return HostContext.Logger; } }

        public ITimingProvider TimingProvider { get { return HostContext.TimingProvider; } }

        /// <summary>
        /// Asks the timing provider for a new timestamp on every read, so two reads can return
        /// different values.
        /// </summary>
        public Timestamp CurrentTimestamp { get { return TimingProvider.GetTimestamp(); } }

        public MonitorContext(ITestMonitorHostContext hostContext,IDnsResolverProvider dnsProvider, ISocketServicesProvider socketsProvider)
        {
            HostContext = hostContext;
            DnsProvider = dnsProvider;
            SocketsProvider = socketsProvider;
        }
    }
}
