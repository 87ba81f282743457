using MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;

namespace MivoRia.Agent.Diagnostics.CpuUsageProbe.Interfaces;

/// <summary>
/// Waits for process completion and provides exit metadata.
/// </summary>
public interface IChildProcessWaiter
{
    /// <summary>
    /// Blocks until exit. The Linux waiter kills the process on cancellation and reports a timeout.
    /// </summary>
    ProcessExecutionResult Wait(
        System.Diagnostics.Process process,
        CancellationToken cancellationToken);
}
