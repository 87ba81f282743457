/*
 * Sums per-test CPU tick samples into one run total that is frozen into final metrics on
 * completion. A single missing, negative or overflowing sample invalidates the whole total, so the
 * run reports no value rather than an undercount. Flags are checked with volatile reads first and
 * again under the lock, and completion is one-way: afterwards, adding or marking throws while
 * Complete keeps returning the same cached metrics.
 */
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Interfaces;

namespace MivoRia.Agent.Diagnostics.CpuUsageProbe;

/// <summary>
/// Aggregates CPU ticks across all tests in a test run.
/// </summary>
public sealed class TestRunCpuTicksAggregator :
    ITestRunCpuTicksAggregator
{
    private readonly object _sync = new();

    private long _totalCpuTicks;
    private bool _hasSample;
    private bool _isInvalid;
    private bool _isCompleted;
    private TestExecutionMetrics _completedMetrics;

    public void AddExecutionSample(
        TestExecutionCpuTicks cpuTicks)
    {
        var value = cpuTicks?.Value;

        // Example: samples of 100 and 250 total 350, but a later null sample makes Complete report
        // no value.
        if (value is null or < 0)
        {
            MarkCpuMetricsUnavailable();
            return;
        }

        if (Volatile.Read(ref _isCompleted))
        {
            throw new InvalidOperationException(
                "CPU tick aggregation has already been completed.");
        }

        if (Volatile.Read(ref _isInvalid))
        {
            return;
        }

        lock (_sync)
        {
            if (_isCompleted)
            {
                throw new InvalidOperationException(
                    "CPU tick aggregation has already been completed.");
            }

            if (_isInvalid)
            {
                return;
            }

            try
            {
                _totalCpuTicks = checked(_totalCpuTicks + value.Value);
                _hasSample = true;
            }
            catch (OverflowException)
            {
                // Overflow invalidates the run instead of wrapping.
                Volatile.Write(ref _isInvalid, true);
            }
        }
    }

    public void MarkCpuMetricsUnavailable()
    {
        if (Volatile.Read(ref _isCompleted))
        {
            throw new InvalidOperationException(
                "CPU tick aggregation has already been completed.");
        }

        if (Volatile.Read(ref _isInvalid))
        {
            return;
        }

        lock (_sync)
        {
            if (_isCompleted)
            {
                throw new InvalidOperationException(
                    "CPU tick aggregation has already been completed.");
            }

            if (_isInvalid)
            {
                return;
            }

            Volatile.Write(ref _isInvalid, true);
        }
    }

    public TestExecutionMetrics Complete()
    {
        if (Volatile.Read(ref _isCompleted))
        {
            return _completedMetrics;
        }

        lock (_sync)
        {
            if (_isCompleted)
            {
                return _completedMetrics;
            }

            // With no samples at all, the result is also null.
            var cpuTicks = _hasSample && !_isInvalid
                ? _totalCpuTicks
                : (long?)null;

            _completedMetrics = TestExecutionMetrics.Create(cpuTicks);

            // This is written after the metrics are stored, so a thread that sees true through
            // Volatile.Read also sees the cached metrics.
            Volatile.Write(ref _isCompleted, true);

            return _completedMetrics;
        }
    }
}
