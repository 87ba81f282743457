/*
 * Bundles the host context, logger services and timing provider that a custom monitor session is
 * built with, and reads the current time from the provider on demand.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Entities
{
    public class CustomMonitorContext : IMonitorContext
    {
        public ITestMonitorHostContext HostContext { get; }

        public ILoggerServices LoggerServices { get; }
        public ITimingProvider TimingProvider { get;  }

        /// <summary>
        /// The provider is asked anew on each read, so two reads may return different timestamps.
        /// </summary>
        public Timestamp CurrentTimestamp => TimingProvider.GetTimestamp();

        public CustomMonitorContext(ITestMonitorHostContext hostContext, ILoggerServices loggerServices, ITimingProvider timingProvider)
        {
            HostContext = hostContext;
            LoggerServices = loggerServices;
            TimingProvider = timingProvider;
        }
    }
}
