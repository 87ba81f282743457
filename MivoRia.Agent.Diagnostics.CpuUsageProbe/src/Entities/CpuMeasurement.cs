/*
 * A measurement whose tick value is either fixed at construction or produced once by a callback
 * when Dispose first runs; the public constructor marks it completed, so Dispose does nothing
 * there.
 */
namespace MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;

/// <summary>
/// Represents a CPU measurement scope.
/// </summary>
public sealed class CpuMeasurement : IDisposable
{
    private readonly Func<TestExecutionCpuTicks> _complete;

    private bool _isCompleted;

    private TestExecutionCpuTicks _cpuTicks;

    public CpuMeasurement(
        TestExecutionCpuTicks cpuTicks,
        ProcessExecutionResult? processExecution = null)
    {
        _cpuTicks = cpuTicks ?? throw new ArgumentNullException(nameof(cpuTicks));

        ProcessExecution = processExecution;

        _isCompleted = true;
    }

    /// <summary>
    /// Until Dispose runs, CpuTicks is null; later Dispose calls return early, so the callback runs
    /// at most once.
    /// </summary>
    internal CpuMeasurement(
        Func<TestExecutionCpuTicks> complete,
        ProcessExecutionResult? processExecution = null)
    {
        _complete = complete ??
            throw new ArgumentNullException(nameof(complete));

        ProcessExecution = processExecution;
    }

    public TestExecutionCpuTicks CpuTicks => _cpuTicks;

    public ProcessExecutionResult? ProcessExecution { get; }

    public void Dispose()
    {
        if (_isCompleted)
        {
            return;
        }

        _isCompleted = true;

        _cpuTicks = _complete();
    }
}
