/*
 * Gives sessions one object for reaching the host's logger and timing provider; every property
 * reads through HostContext on each access.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.WifiTestMonitor
{
    internal class MonitorContext
    {
        public MonitorContext(ITestMonitorHostContext hostContext)
        {
            HostContext = hostContext;
        }

        public ITestMonitorHostContext HostContext { get; private set; }

        public ILoggerServices LoggerServices => HostContext.Logger;

        public ITimingProvider TimingProvider => HostContext.TimingProvider;

        /// <summary>
        /// Asks the timing provider again on each read, so two reads can return different
        /// timestamps.
        /// </summary>
        public Timestamp CurrentTimestamp => TimingProvider.GetTimestamp();
    }
}
