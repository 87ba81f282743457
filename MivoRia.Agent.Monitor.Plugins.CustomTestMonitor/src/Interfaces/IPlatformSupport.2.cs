/*
 * Supplies the platform's fallback sandbox directory path, which the session policy copies.
 */
namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces
{
    internal interface IPlatformSupport
    {
        string SandboxDirectoryFallbackPath { get; }
    }
}
