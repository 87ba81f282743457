using MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;

namespace MivoRia.Agent.Diagnostics.CpuUsageProbe.Interfaces;

/// <summary>
/// Provides CPU metrics of the current test execution.
/// </summary>
public interface ITestExecutionMetricsProvider
{
    /// <summary>
    /// The ticks inside the metrics may be null when unavailable.
    /// </summary>
    TestExecutionMetrics GetExecutionMetrics();
}
