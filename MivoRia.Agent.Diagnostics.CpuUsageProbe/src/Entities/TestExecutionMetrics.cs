/*
 * Metrics for a test or a run, holding a required tick wrapper; Create builds the wrapper from a
 * raw nullable count, so null means no value.
 */
namespace MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;

/// <summary>
/// Represents execution metrics of a single test.
/// </summary>
public sealed class TestExecutionMetrics
{
    public static TestExecutionMetrics Create(
        long? cpuTicks = null)
    {
        return new TestExecutionMetrics(
            new TestExecutionCpuTicks(cpuTicks));
    }

    public TestExecutionMetrics(
        TestExecutionCpuTicks cpuTicks)
    {
        CpuTicks = cpuTicks ??
            throw new ArgumentNullException(nameof(cpuTicks));
    }

    public TestExecutionCpuTicks CpuTicks { get; }
}
