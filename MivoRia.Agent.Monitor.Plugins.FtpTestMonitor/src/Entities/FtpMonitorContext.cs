using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities
{
    /// <summary>
    /// FTP monitor context
    /// </summary>
    /// <seealso cref="MivoRia.Agent.Monitor.Sdk.Interfaces.IMonitorContext" />
    public class FtpMonitorContext : IMonitorContext
    {
        /// <summary>
        /// Gets the DNS resolver provider.
        /// </summary>
        /// <value>The DNS resolver provider.</value>
        public IDnsResolverProvider DnsResolverProvider { get; }

        /// <summary>
        /// Gets the logger service.
        /// </summary>
        /// <value>The logger.</value>
        public ILoggerServices LoggerServices { get; }

        /// <summary>
        /// Gets the pac services provider.
        /// </summary>
        /// <value>The pac services provider.</value>
        public IPacServicesProvider PacServicesProvider { get; }

        /// <summary>
        /// Gets the host context.
        /// </summary>
        /// <value>The host context.</value>
        public ITestMonitorHostContext HostContext { get; }

        /// <summary>
        /// Gets the timing provider.
        /// </summary>
        /// <value>The timing provider.</value>
        public ITimingProvider TimingProvider { get; }

        /// <summary>
        /// Gets the current timestamp.
        /// </summary>
        /// <value>The current timestamp.</value>
        public Timestamp CurrentTimestamp => TimingProvider.GetTimestamp();

        /// <summary>
        /// Initializes a new instance of the <see cref="FtpMonitorContext"/> class.
        /// </summary>
        /// <param name="hostContext">The host context.</param>
        /// <param name="dnsResolverProvider">The DNS resolver provider.</param>
        /// <param name="pacServicesProvider">The pac services provider.</param>
        public FtpMonitorContext(ITestMonitorHostContext hostContext, IDnsResolverProvider dnsResolverProvider, IPacServicesProvider pacServicesProvider)
        {
            // Logger and timing provider are taken from the host context at construction, so
            // replacing them on the host later does not affect this context.
            this.DnsResolverProvider = dnsResolverProvider;
            this.HostContext = hostContext;
            this.LoggerServices = hostContext.Logger;
            this.PacServicesProvider = pacServicesProvider;
            this.TimingProvider = hostContext.TimingProvider;
        }
    }
}
