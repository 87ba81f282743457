using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Entities
{
    /// <summary>
    /// Defines the context used for Monitors.
    /// </summary>
    public class BgpMonitorContext : IMonitorContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BgpMonitorContext"/> class.
        /// </summary>
        /// <param name="hostContext">
        /// The hostContext.</param>
        /// <param name="loggerServices">
        /// The loggerServices.
        /// </param>
        /// <param name="timingProvider">
        /// The timing provider.
        /// </param>
        public BgpMonitorContext(ITestMonitorHostContext hostContext,
            ILoggerServices loggerServices,
            ITimingProvider timingProvider)
        {
            // The context only holds these services; it does not check them for null.
            HostContext = hostContext;
            LoggerServices = loggerServices;
            TimingProvider = timingProvider;
        }

        /// <summary>
        /// Gets the context object through which to communicate with the hosting environment.
        /// </summary>
        public ITestMonitorHostContext HostContext { get; }

        /// <summary>
        /// Gets the IPluginLogger services.
        /// </summary>
        public ILoggerServices LoggerServices { get; }

        /// <summary>
        /// Gets the timing provider.
        /// </summary>
        public ITimingProvider TimingProvider { get; }

        /// <summary>
        /// Gets the current timestamp.
        /// </summary>
        public Timestamp CurrentTimestamp => TimingProvider.GetTimestamp();
    }
}
