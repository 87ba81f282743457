/*
 * Linux CPU time helpers that read the scheduler tick rate through sysconf, look up a thread's
 * total processor time in a process's thread list, convert CPU time to whole scheduler ticks and
 * subtract readings. Each method returns null instead of throwing when an input is missing or
 * negative or the arithmetic would overflow, so callers can chain them without checks.
 */
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Interfaces;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace MivoRia.Agent.Diagnostics.CpuUsageProbe;

/// <summary>
/// Provides CPU time calculations for Linux.
/// </summary>
public sealed class LinuxCpuTimeReader : ICpuTimeReader
{
    private const int SchedulerClockTicksConfiguration = 2;

    public long? GetSchedulerClockTicksPerSecond()
    {
        var configurationValue = NativeMethods.Sysconf(
            SchedulerClockTicksConfiguration);

        // A zero or negative result, including sysconf's error value of -1, is reported as null.
        return configurationValue <= 0
            ? null
            : configurationValue;
    }

    public TimeSpan? GetThreadCpuTime(
        Process process,
        int? threadId)
    {
        if (process is null || threadId is null)
        {
            return null;
        }

        // Threads are matched by id; if no thread in the list has the id, the result is null.
        foreach (ProcessThread thread in process.Threads)
        {
            if (thread.Id == threadId.Value)
            {
                return thread.TotalProcessorTime;
            }
        }

        return null;
    }

    public long? ToSchedulerTicks(
        TimeSpan? cpuTime,
        long? schedulerClockTicksPerSecond)
    {
        if (cpuTime is null ||
            schedulerClockTicksPerSecond is null or <= 0)
        {
            return null;
        }

        if (cpuTime < TimeSpan.Zero)
        {
            return null;
        }

        // Example: 1.5 s at 100 ticks per second gives 150, and 0.125 s gives 12.5, which rounds
        // to even as 12.
        var value = cpuTime.Value.TotalSeconds *
            schedulerClockTicksPerSecond.Value;

        if (double.IsNaN(value) ||
            double.IsInfinity(value) ||
            value < 0 ||
            value > long.MaxValue)
        {
            return null;
        }

        var roundedValue = Math.Round(
            value,
            MidpointRounding.ToEven);

        return roundedValue < 0
            || roundedValue > long.MaxValue
            ? null
            : (long)roundedValue;
    }

    public TimeSpan? Subtract(
        TimeSpan? end,
        TimeSpan? start)
    {
        // A reading that goes backwards counts as unusable and gives null, so deltas are never
        // negative.
        if (end is null ||
            start is null ||
            end.Value < start.Value)
        {
            return null;
        }

        try
        {
            return end.Value - start.Value;
        }
        catch (OverflowException)
        {
            return null;
        }
    }

    /// <summary>
    /// Same rule for raw counts, with checked subtraction.
    /// </summary>
    internal long? Subtract(
        long? end,
        long? start)
    {
        if (end is null ||
            start is null ||
            end.Value < start.Value)
        {
            return null;
        }

        try
        {
            return checked(end.Value - start.Value);
        }
        catch (OverflowException)
        {
            return null;
        }
    }

    private static class NativeMethods
    {
        [DllImport(
            "libc",
            EntryPoint = "sysconf",
            SetLastError = true)]
        internal static extern nint Sysconf(int name);
    }
}
