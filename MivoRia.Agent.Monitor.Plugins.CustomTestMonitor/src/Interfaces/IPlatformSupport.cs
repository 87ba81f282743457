namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces;

interface IPlatformSupport
{
    /// <summary>
    /// Sandbox directory fallback path
    /// </summary>
    string SandboxDirectoryFallbackPath { get; }
}
