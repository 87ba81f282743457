/*
 * Bundles the host context with the DNS and socket providers so a session reaches them through one
 * object. Logger, timing provider and timestamp are looked up on HostContext at every read rather
 * than stored, so HostContext must be non-null before any of them is used.
 */
namespace MivoRia.Agent.Monitor.Plugins.MqttTestMonitor
{
    using MivoRia.Agent.Monitor.Domain.DataTypes;
    using MivoRia.Agent.Domain.ValueTypes.Time;
    using MivoRia.Agent.Monitor.Sdk.Interfaces;

    internal class MonitorContext
    {
        #region Properties

        public ITestMonitorHostContext HostContext { get; private set; }
        public IDnsResolverProvider DnsProvider { get; private set; }
        public ISocketServicesProvider SocketsProvider { get; private set; }
        public ILoggerServices LoggerServices { get { return HostContext.Logger; } }

        public ITimingProvider TimingProvider { get { return HostContext.TimingProvider; } }

        /// <summary>
        /// Each read asks the timing provider again, so two reads give two separate timestamps.
        /// </summary>
        public Timestamp CurrentTimestamp { get { return TimingProvider.GetTimestamp(); } }

        #endregion Properties
        #region Constructors

        public MonitorContext(ITestMonitorHostContext hostContext,
                              IDnsResolverProvider dnsProvider,
                              ISocketServicesProvider socketsProvider)
        {
            this.HostContext = hostContext;
            this.DnsProvider = dnsProvider;
            this.SocketsProvider = socketsProvider;
        }

        #endregion Constructors
    }
}
