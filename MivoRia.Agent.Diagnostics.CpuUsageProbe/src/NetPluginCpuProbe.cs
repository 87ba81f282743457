/*
 * Measures CPU time spent by the thread that calls Capture. Capture records that thread's id, the
 * scheduler tick rate and the thread's starting CPU time, then returns a deferred measurement;
 * disposing it reads the same thread's CPU time again, subtracts the start and converts the
 * difference to scheduler ticks. Work is therefore counted only if it runs on the capturing thread
 * between Capture and Dispose.
 */
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Interfaces;
using System.Diagnostics;

namespace MivoRia.Agent.Diagnostics.CpuUsageProbe;

/// <summary>
/// Captures test-thread CPU usage for the .NET plugin.
/// </summary>
public sealed class NetPluginCpuProbe : ICpuProbe
{
    private readonly ICpuTimeReader _cpuTimeReader;
    private readonly ICurrentThreadIdProvider _currentThreadIdProvider;

    public NetPluginCpuProbe(
        ICpuTimeReader cpuTimeReader,
        ICurrentThreadIdProvider currentThreadIdProvider)
    {
        _cpuTimeReader = cpuTimeReader ??
            throw new ArgumentNullException(nameof(cpuTimeReader));

        _currentThreadIdProvider = currentThreadIdProvider ??
            throw new ArgumentNullException(
                nameof(currentThreadIdProvider));
    }

    public CpuMeasurement Capture(CpuProbeContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        var threadId = _currentThreadIdProvider.GetCurrentThreadId();
        var schedulerClockTicksPerSecond = _cpuTimeReader
            .GetSchedulerClockTicksPerSecond();

        TimeSpan? threadCpuStart = null;

        if (threadId is not null)
        {
            // The Process object is disposed right after the reading, so its resources are not
            // held across the measured work.
            using var process = Process.GetCurrentProcess();

            threadCpuStart = _cpuTimeReader.GetThreadCpuTime(
                process,
                threadId.Value);
        }

        var measurement = new CpuMeasurement(
            () => new TestExecutionCpuTicks(CaptureDelta(
                threadId,
                threadCpuStart,
                schedulerClockTicksPerSecond)));

        return measurement;
    }

    private long? CaptureDelta(
        int? threadId,
        TimeSpan? threadCpuStart,
        long? schedulerClockTicksPerSecond)
    {
        // Without an id or a starting reading there is no baseline, so the tick value stays null.
        if (threadId is null || threadCpuStart is null)
        {
            return null;
        }

        using var process = Process.GetCurrentProcess();

        // The stored thread id is used, so the result reflects the capturing thread even if
        // Dispose runs on another thread.
        var threadCpuEnd = _cpuTimeReader.GetThreadCpuTime(
            process,
            threadId.Value);

        var cpuTimeDelta = _cpuTimeReader.Subtract(
            threadCpuEnd,
            threadCpuStart);

        return _cpuTimeReader.ToSchedulerTicks(
            cpuTimeDelta,
            schedulerClockTicksPerSecond);
    }
}
