/*
 * Returns null, meaning Windows has no fallback directory for script lookup.
 */
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Windows
{
    internal class PlatformSupportWindows : IPlatformSupport
    {
        public string SandboxDirectoryFallbackPath => null;
    }
}
