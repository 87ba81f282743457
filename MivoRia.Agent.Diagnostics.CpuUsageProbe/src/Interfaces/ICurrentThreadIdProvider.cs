namespace MivoRia.Agent.Diagnostics.CpuUsageProbe.Interfaces;

/// <summary>
/// Provides access to the current native thread ID.
/// </summary>
public interface ICurrentThreadIdProvider
{
    /// <summary>
    /// Returns null when the native thread id cannot be read.
    /// </summary>
    int? GetCurrentThreadId();
}
