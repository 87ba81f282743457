using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities
{
    /// <summary>
    /// The host services the port plug-in's sessions share.
    /// </summary>
    public class PortMonitorContext : IMonitorContext
    {
        public PortMonitorContext(ITestMonitorHostContext hostContext, ILoggerServices loggerServices, ITimingProvider timingProvider)
        {
            HostContext = hostContext;
            LoggerServices = loggerServices;
            TimingProvider = timingProvider;
        }

        public ITestMonitorHostContext HostContext { get; }

        public ILoggerServices LoggerServices { get; }

        public ITimingProvider TimingProvider { get; }

        /// <summary>
        /// Read from the timing provider on each access, so two reads may differ; copy it to a
        /// local when one instant is needed twice.
        /// </summary>
        public Timestamp CurrentTimestamp => TimingProvider.GetTimestamp();
    }
}
