using MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;

namespace MivoRia.Agent.Diagnostics.CpuUsageProbe.Interfaces;

/// <summary>
/// Aggregates CPU ticks across all tests in a test run.
/// </summary>
public interface ITestRunCpuTicksAggregator
{
    void AddExecutionSample(
        TestExecutionCpuTicks cpuTicks);

    void MarkCpuMetricsUnavailable();

    /// <summary>
    /// Repeated calls return the same result, and adding samples afterwards throws.
    /// </summary>
    TestExecutionMetrics Complete();
}
