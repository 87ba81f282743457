/*
 * Measures a child process's CPU time by blocking until it exits through the waiter, then
 * converting the CPU time from the wait result into scheduler ticks through the time reader. The
 * measurement it returns is already complete, so disposing it changes nothing, and it carries the
 * wait result next to the ticks.
 */
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Interfaces;

namespace MivoRia.Agent.Diagnostics.CpuUsageProbe;

/// <summary>
/// Captures CPU usage of an externally executed child process.
/// </summary>
public sealed class CTMCpuProbe : ICpuProbe
{
    private readonly ICpuTimeReader _cpuTimeReader;
    private readonly IChildProcessWaiter _childProcessWaiter;

    public CTMCpuProbe(
        ICpuTimeReader cpuTimeReader,
        IChildProcessWaiter childProcessWaiter)
    {
        _cpuTimeReader = cpuTimeReader ?? throw new ArgumentNullException(nameof(cpuTimeReader));
        _childProcessWaiter = childProcessWaiter ?? throw new ArgumentNullException(nameof(childProcessWaiter));
    }

    public CpuMeasurement Capture(CpuProbeContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // With no process there is nothing to wait for, so the result has no tick value and no
        // wait result.
        if (context.Process is null)
        {
            return new CpuMeasurement(
                new TestExecutionCpuTicks(null));
        }

        var processExecution = _childProcessWaiter.Wait(
            context.Process,
            context.CancellationToken);

        var cpuTicks = CaptureProcessTicks(processExecution);

        return new CpuMeasurement(
            new TestExecutionCpuTicks(cpuTicks),
            processExecution);
    }

    private long? CaptureProcessTicks(ProcessExecutionResult? processExecution)
    {
        // Timed-out, signal-terminated or unmeasured runs give no ticks; otherwise, for example,
        // 1.5 s at 100 ticks per second becomes 150.
        if (processExecution is null ||
            processExecution.IsTimeout ||
            processExecution.IsTerminatedBySignal ||
            processExecution.ProcessCpuTime is null)
        {
            return null;
        }

        var schedulerClockTicksPerSecond = _cpuTimeReader
            .GetSchedulerClockTicksPerSecond();

        return _cpuTimeReader.ToSchedulerTicks(
            processExecution.ProcessCpuTime,
            schedulerClockTicksPerSecond);
    }
}
