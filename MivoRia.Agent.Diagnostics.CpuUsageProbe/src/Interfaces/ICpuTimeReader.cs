/*
 * Contract for reading tick rates and thread CPU time and for converting and subtracting values,
 * with null meaning unavailable.
 */
using System.Diagnostics;

namespace MivoRia.Agent.Diagnostics.CpuUsageProbe.Interfaces;

/// <summary>
/// Provides CPU time conversion utilities.
/// </summary>
public interface ICpuTimeReader
{
    long? GetSchedulerClockTicksPerSecond();

    TimeSpan? GetThreadCpuTime(Process process, int? threadId);

    long? ToSchedulerTicks(TimeSpan? cpuTime, long? schedulerClockTicksPerSecond);

    TimeSpan? Subtract(TimeSpan? end, TimeSpan? start);
}
