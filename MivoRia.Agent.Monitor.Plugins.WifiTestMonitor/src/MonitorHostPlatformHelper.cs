/*
 * Picks the Wi-Fi data provider for the host: every call returns a new LinuxWifiDataProvider built
 * with the session's logger and policy.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.WifiTestMonitor
{
    internal class MonitorHostPlatformHelper
    {
        private ILog _log;
        private MonitorTestSessionPolicy _policy;

        public MonitorHostPlatformHelper(ILog Log, MonitorTestSessionPolicy policy)
        {
            _log = Log;
            _policy = policy;
        }

        public IWifiDataProvider GetHostPlatform()
        {
            return new LinuxWifiDataProvider(_log, _policy);
        }
    }
}
