/*
 * Always returns a LinuxSslDataProvider built from the given session policy and log as the SSL
 * data provider.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SslTestMonitor
{
  internal class MonitorHostPlatformHelper
  {
    public ISslDataProvider GetHostPlatform(MonitorTestSessionPolicy policy, ILog log)
    {
      return new LinuxSslDataProvider(policy, log);
    }
  }
}
