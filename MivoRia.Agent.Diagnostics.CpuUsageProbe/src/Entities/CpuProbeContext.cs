/*
 * Input to a probe: an optional child process to wait on and a cancellation token passed to that
 * wait.
 */
namespace MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;

public sealed class CpuProbeContext
{
    public CpuProbeContext(
        System.Diagnostics.Process? process = null,
        CancellationToken cancellationToken = default)
    {
        Process = process;
        CancellationToken = cancellationToken;
    }

    public System.Diagnostics.Process? Process { get; }

    public CancellationToken CancellationToken { get; }
}
