/*
 * Gives Linux a fixed absolute fallback directory for script lookup, held as a constant rather
 * than read from configuration.
 */
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Linux
{
    internal class PlatformSupportLinux : IPlatformSupport
    {
        private const string DefaultSandboxDirectoryFallbackPath = "/opt/meldalor/hawk/syntheticnode/service/shellmonitor/sandbox";

        string IPlatformSupport.SandboxDirectoryFallbackPath => DefaultSandboxDirectoryFallbackPath;
    }
}
