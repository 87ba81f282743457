/*
 * Immutable outcome of waiting on a child process: exit code, whether the run counts as timed out
 * or signal-terminated, and the CPU time it used, null when unavailable.
 */
namespace MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;

/// <summary>
/// Represents the result of waiting for a process.
/// </summary>
public sealed class ProcessExecutionResult
{
    public ProcessExecutionResult(
        uint exitCode,
        bool isTimeout,
        bool isTerminatedBySignal,
        TimeSpan? processCpuTime)
    {
        ExitCode = exitCode;
        IsTimeout = isTimeout;
        IsTerminatedBySignal = isTerminatedBySignal;
        ProcessCpuTime = processCpuTime;
    }

    public uint ExitCode { get; }

    public bool IsTimeout { get; }

    public bool IsTerminatedBySignal { get; }

    public TimeSpan? ProcessCpuTime { get; }
}
