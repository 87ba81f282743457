/*
 * Tracks per-test-run timing metrics in memory, logs them when a run completes and removes them by
 * a retention policy. Metrics are stored under the primary test ID, then the report window time,
 * then the monitor run ID, and are filled by stage calculators picked through a
 * metric-to-calculator map. Each later timing stage reads the values stored by earlier stages, so
 * callers must collect stages in pipeline order or the later stage fails. Writes and removals take
 * a per-primary-test lock and re-check that the entry is still registered. A repeating task
 * started in the constructor prunes old report windows until the collector is disposed.
 */
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Foundation.Tasks.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.Workflow.Library;
using MivoRia.Agent.Services.Workflow.Library.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.AgentMetrics;

/// <summary>
/// Collection errors are swallowed and passed to HandleCollectionError, and cleanup counts go to
/// HandleRemovedExpiredEntries; both are empty virtual hooks that a subclass can override.
/// </summary>
internal class TestRunsMetricsCollector : ITestRunsMetricsCollector, IDisposable
{
    /// <summary>
    /// Used only when the retention period is positive: report windows older than three retention
    /// periods are dropped even if their runs never completed.
    /// </summary>
    private const int StaleEntryRetentionMultiplier = 3;

    private IRepeatingTask RepeatingTask { get; }
    private ITestRunsMetricsCollectorPolicy Policy { get; }

    /// <summary>
    /// A retention period at or below this zero value means completed runs are removed at once, not
    /// by the periodic sweep.
    /// </summary>
    private readonly Seconds ImmediateRemovalRetentionTime = new Seconds(0);
    /// <summary>
    /// Used as the sweep interval and the stale-window age when the policy retention is zero or
    /// below.
    /// </summary>
    private readonly Seconds DefaultStaleCleanupInterval = new Seconds(3600);
    /// <summary>
    /// Maps the primary test ID to its entry; an entry is replaced only after it has been removed,
    /// which is why lock holders re-check identity.
    /// </summary>
    private readonly ConcurrentDictionary<TestId, TestRunEntry> _testRunMetrics = [];
    /// <summary>
    /// Keys are the metrics a caller may request through Collect(envelope, metric); any other
    /// metric is silently ignored.
    /// </summary>
    private readonly Dictionary<TestRunMetric, Action<ITestEnvelope, ConcurrentDictionary<TestRunMetric, object>>> _metricToCalculation;
    private CancellationTokenSource _periodicCleanupCts = null;

    /// <summary>
    /// Policy must be assigned before StartPeriodicCleanup, because the sweep interval is read from
    /// it during construction.
    /// </summary>
    public TestRunsMetricsCollector(
        ITestRunsMetricsCollectorPolicy policy,
        IRepeatingTask repeatingTask)
    {
        ArgumentNullException.ThrowIfNull(policy);
        ArgumentNullException.ThrowIfNull(repeatingTask);

        Policy = policy;
        RepeatingTask = repeatingTask;

        // Each calculator receives the metrics dictionary of one monitor run and writes at most
        // the metrics named in its own body.
        _metricToCalculation = new Dictionary<TestRunMetric, Action<ITestEnvelope, ConcurrentDictionary<TestRunMetric, object>>>
        {
            [TestRunMetric.SubType] = CollectSubType,
            [TestRunMetric.TestCreationDateTime] = CollectTestCreated,
            [TestRunMetric.TestTimeInQueueMs] = CollectTestDequeued,
            [TestRunMetric.TestExecutionTimeMs] = CollectTestResultsAvailable,
            [TestRunMetric.ResultsTimeInQueueMs] = CollectResultsDequeued,
            [TestRunMetric.ResultsProcessingTimeMs] = CollectResultsProcessed,
            [TestRunMetric.NodeProcessingTimeMs] = CollectNodeProcessingTime,
            [TestRunMetric.Completed] = CollectCompleted,
        };

        StartPeriodicCleanup();
    }

    public void Dispose()
    {
        Dispose(disposing: true);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposing) return;

        // The exchange makes repeated or concurrent Dispose calls cancel and dispose the token
        // source only once.
        CancellationTokenSource cts = Interlocked.Exchange(ref _periodicCleanupCts, null);
        if (cts == null) return;

        cts.Cancel();
        cts.Dispose();
    }

    /// <summary>
    /// Throws KeyNotFoundException both when the test ID is unknown and when it has no completed
    /// runs, since TryGetTestRuns returns false in both cases.
    /// </summary>
    public Dictionary<DateTime, Dictionary<TestId, Dictionary<TestRunMetric, object>>> this[TestId testId]
    {
        get
        {
            if (!TryGetTestRuns(testId, out Dictionary<DateTime, Dictionary<TestId, Dictionary<TestRunMetric, object>>> result))
                throw new KeyNotFoundException($"No test-run metrics found for TestId '{testId}'.");

            return result;
        }
    }

    /// <summary>
    /// Any failure, including a missing earlier stage, is reported to HandleCollectionError and
    /// never rethrown to the caller.
    /// </summary>
    public void Collect(ITestEnvelope testEnvelope, TestRunMetric metric)
    {
        ArgumentNullException.ThrowIfNull(testEnvelope);

        try
        {
            if (!_metricToCalculation.TryGetValue(metric, out Action<ITestEnvelope, ConcurrentDictionary<TestRunMetric, object>> collectMetric)) return;

            CollectMetrics(testEnvelope, collectMetric);
        }
        catch (Exception ex)
        {
            // The IDs are resolved again here because the exception may come from any point in
            // CollectMetrics; they can be TestId.Invalid.
            TestId primaryTestId = GetPrimaryTestId(testEnvelope);
            DateTime windowTime = testEnvelope.GetTestReportWindowTimeOrDefault();
            TestId monitorRunId = GetMonitorRunId(testEnvelope);

            HandleCollectionError(primaryTestId, windowTime, monitorRunId, ex);
        }
    }

    /// <summary>
    /// CPU ticks are stored without dependency checks, so they may be recorded at any stage of a
    /// run.
    /// </summary>
    public void Collect(
        ITestEnvelope testEnvelope,
        TestExecutionCpuTicks cpuTicks)
    {
        ArgumentNullException.ThrowIfNull(testEnvelope);
        ArgumentNullException.ThrowIfNull(cpuTicks);

        try
        {
            CollectMetrics(
                testEnvelope,
                (envelope, metrics) => StoreMetric(envelope, metrics, TestRunMetric.TestExecutionCpuTicks, cpuTicks));
        }
        catch (Exception ex)
        {
            TestId primaryTestId = GetPrimaryTestId(testEnvelope);
            DateTime windowTime = testEnvelope.GetTestReportWindowTimeOrDefault();
            TestId monitorRunId = GetMonitorRunId(testEnvelope);

            HandleCollectionError(primaryTestId, windowTime, monitorRunId, ex);
        }
    }

    /// <summary>
    /// Returns deep copies of the metric maps, so callers can change the result without touching
    /// live state; value is an empty dictionary, not null, when the entry exists but nothing has
    /// completed.
    /// </summary>
    public bool TryGetTestRuns(
        TestId testId,
        out Dictionary<DateTime, Dictionary<TestId, Dictionary<TestRunMetric, object>>> value)
    {
        if (!_testRunMetrics.TryGetValue(testId, out TestRunEntry testRunEntry))
        {
            value = null;
            return false;
        }

        // Runs without a Completed key are skipped, and report windows left with no completed runs
        // are dropped from the copy.
        value = testRunEntry.TestRuns
            .ToDictionary(
                rw => rw.Key,
                rw => rw.Value
                    .Where(t => t.Value.ContainsKey(TestRunMetric.Completed))
                    .ToDictionary(t => t.Key, t => new Dictionary<TestRunMetric, object>(t.Value)))
            .Where(rw => rw.Value.Count > 0)
            .ToDictionary(rw => rw.Key, rw => rw.Value);

        return value.Count > 0;
    }

    /// <summary>
    /// NodeProcessingTimeMs is collected before Completed so that Completed records true; if an
    /// earlier stage is missing, node time fails, goes to the error hook, and Completed records
    /// false.
    /// </summary>
    public void TestRunCompleted(ITestEnvelope testEnvelope)
    {
        ArgumentNullException.ThrowIfNull(testEnvelope);

        Collect(testEnvelope, TestRunMetric.NodeProcessingTimeMs);
        Collect(testEnvelope, TestRunMetric.Completed);
        LogMetrics(testEnvelope);
        RemoveTestRunByPolicy(testEnvelope);
    }

    /// <summary>
    /// A dropped run normally gets Completed false, because node processing time was never
    /// collected, yet it still counts as finished for queries and cleanup.
    /// </summary>
    public void TestRunDropped(ITestEnvelope testEnvelope)
    {
        ArgumentNullException.ThrowIfNull(testEnvelope);

        Collect(testEnvelope, TestRunMetric.Completed);
        RemoveTestRunByPolicy(testEnvelope);
    }

    /// <summary>
    /// Stores SubType first and reads it back to choose the creation time: non-primary runs use the
    /// current UTC time, and primary runs use the envelope's creation time.
    /// </summary>
    private void CollectTestCreated(ITestEnvelope testEnvelope, ConcurrentDictionary<TestRunMetric, object> metrics)
    {
        CollectSubType(testEnvelope, metrics);

        if (((TestRunSubType)metrics[TestRunMetric.SubType]) != TestRunSubType.Primary)
            StoreMetric(testEnvelope, metrics, TestRunMetric.TestCreationDateTime, DateTime.UtcNow);
        else
            StoreMetric(testEnvelope, metrics, TestRunMetric.TestCreationDateTime, testEnvelope.GetTestCreationTimeOrDefault());
    }

    private void CollectSubType(ITestEnvelope testEnvelope, ConcurrentDictionary<TestRunMetric, object> metrics)
    {
        StoreMetric(testEnvelope, metrics, TestRunMetric.SubType, GetSubType(testEnvelope));
    }

    /// <summary>
    /// Each duration stage rebuilds the end time of the previous stage from the creation time plus
    /// the stored durations and measures from there to now.
    /// </summary>
    private void CollectTestDequeued(ITestEnvelope testEnvelope, ConcurrentDictionary<TestRunMetric, object> metrics)
    {
        DateTime now = DateTime.UtcNow;
        DateTime testCreation = GetRequiredMetric<DateTime>(testEnvelope, metrics, TestRunMetric.TestCreationDateTime);

        // Example: creation at 10:00:00.000 and dequeue at 10:00:00.250 store 250 ms.
        StoreMetric(testEnvelope, metrics, TestRunMetric.TestTimeInQueueMs, Since(now, testCreation));
    }

    /// <summary>
    /// Continuing the example, a queue time of 250 ms gives an implied dequeue at 10:00:00.250, and
    /// results at 10:00:01.250 store 1000 ms of execution.
    /// </summary>
    private void CollectTestResultsAvailable(ITestEnvelope testEnvelope, ConcurrentDictionary<TestRunMetric, object> metrics)
    {
        DateTime now = DateTime.UtcNow;
        DateTime testCreation = GetRequiredMetric<DateTime>(testEnvelope, metrics, TestRunMetric.TestCreationDateTime);
        Milliseconds testInQueue = GetRequiredMetric<Milliseconds>(testEnvelope, metrics, TestRunMetric.TestTimeInQueueMs);
        DateTime resultsAvailable = AddMilliseconds(testCreation, testInQueue);

        StoreMetric(testEnvelope, metrics, TestRunMetric.TestExecutionTimeMs, Since(now, resultsAvailable));
    }

    /// <summary>
    /// Needs creation, queue and execution values; if any is absent, GetRequiredMetric throws and
    /// nothing is stored for this stage.
    /// </summary>
    private void CollectResultsDequeued(ITestEnvelope testEnvelope, ConcurrentDictionary<TestRunMetric, object> metrics)
    {
        DateTime now = DateTime.UtcNow;
        DateTime testCreation = GetRequiredMetric<DateTime>(testEnvelope, metrics, TestRunMetric.TestCreationDateTime);
        Milliseconds testInQueue = GetRequiredMetric<Milliseconds>(testEnvelope, metrics, TestRunMetric.TestTimeInQueueMs);
        Milliseconds testExecution = GetRequiredMetric<Milliseconds>(testEnvelope, metrics, TestRunMetric.TestExecutionTimeMs);
        DateTime resultsDequeued = AddMilliseconds(testCreation, testInQueue, testExecution);

        StoreMetric(testEnvelope, metrics, TestRunMetric.ResultsTimeInQueueMs, Since(now, resultsDequeued));
    }

    /// <summary>
    /// The implied start is creation plus all three earlier durations, so this value covers only
    /// the processing after the results left the queue.
    /// </summary>
    private void CollectResultsProcessed(ITestEnvelope testEnvelope, ConcurrentDictionary<TestRunMetric, object> metrics)
    {
        DateTime now = DateTime.UtcNow;
        DateTime testCreation = GetRequiredMetric<DateTime>(testEnvelope, metrics, TestRunMetric.TestCreationDateTime);
        Milliseconds testInQueue = GetRequiredMetric<Milliseconds>(testEnvelope, metrics, TestRunMetric.TestTimeInQueueMs);
        Milliseconds testExecution = GetRequiredMetric<Milliseconds>(testEnvelope, metrics, TestRunMetric.TestExecutionTimeMs);
        Milliseconds resultsInQueue = GetRequiredMetric<Milliseconds>(testEnvelope, metrics, TestRunMetric.ResultsTimeInQueueMs);
        DateTime resultsProcessed = AddMilliseconds(testCreation, testInQueue, testExecution, resultsInQueue);

        StoreMetric(testEnvelope, metrics, TestRunMetric.ResultsProcessingTimeMs, Since(now, resultsProcessed));
    }

    /// <summary>
    /// Sums the four stored stage durations instead of measuring from creation, so it covers time
    /// after creation up to the end of results processing.
    /// </summary>
    private void CollectNodeProcessingTime(ITestEnvelope testEnvelope, ConcurrentDictionary<TestRunMetric, object> metrics)
    {
        double testInQueue = (double)GetRequiredMetric<Milliseconds>(testEnvelope, metrics, TestRunMetric.TestTimeInQueueMs);
        double testExecution = (double)GetRequiredMetric<Milliseconds>(testEnvelope, metrics, TestRunMetric.TestExecutionTimeMs);
        double resultsInQueue = (double)GetRequiredMetric<Milliseconds>(testEnvelope, metrics, TestRunMetric.ResultsTimeInQueueMs);
        double resultsProcessing = (double)GetRequiredMetric<Milliseconds>(testEnvelope, metrics, TestRunMetric.ResultsProcessingTimeMs);
        double nodeProcessingTimeInMs = testInQueue + testExecution + resultsInQueue + resultsProcessing;

        StoreMetric(
            testEnvelope,
            metrics,
            TestRunMetric.NodeProcessingTimeMs,
            new Milliseconds(nodeProcessingTimeInMs));
    }

    /// <summary>
    /// The value records whether node processing time exists, while the presence of the key is what
    /// marks the run as finished elsewhere.
    /// </summary>
    private void CollectCompleted(ITestEnvelope testEnvelope, ConcurrentDictionary<TestRunMetric, object> metrics)
    {
        bool nodeProcessingTimeCollected = metrics.ContainsKey(TestRunMetric.NodeProcessingTimeMs);

        StoreMetric(testEnvelope, metrics, TestRunMetric.Completed, nodeProcessingTimeCollected);
    }

    /// <summary>
    /// Does nothing when either ID is invalid, so envelopes without a usable ID leave no entry
    /// behind.
    /// </summary>
    private void CollectMetrics(
        ITestEnvelope testEnvelope,
        Action<ITestEnvelope, ConcurrentDictionary<TestRunMetric, object>> calculation)
    {
        TestId primaryTestId = GetPrimaryTestId(testEnvelope);

        if (primaryTestId == TestId.Invalid) return;

        TestId monitorRunLogId = GetMonitorRunId(testEnvelope);

        if (monitorRunLogId == TestId.Invalid) return;

        DateTime reportWindowTime = testEnvelope.GetTestReportWindowTimeOrDefault();

        // Loops because a cleanup can remove the entry between GetOrAdd and lock; writing into
        // that detached entry would lose the metrics.
        while (true)
        {
            TestRunEntry testRunEntry = _testRunMetrics.GetOrAdd(primaryTestId, _ => new());

            lock (testRunEntry.Lock)
            {
                if (!_testRunMetrics.TryGetValue(primaryTestId, out TestRunEntry currentEntry)
                    || !ReferenceEquals(testRunEntry, currentEntry))
                {
                    // Leaves the lock and tries again with whatever entry is now registered, or
                    // with a new one.
                    continue;
                }

                // Missing window and run maps are created on demand, so the first stage collected
                // for a run sets up the whole path.
                ConcurrentDictionary<TestId, ConcurrentDictionary<TestRunMetric, object>> monitorRuns = testRunEntry.TestRuns
                    .GetOrAdd(reportWindowTime, _ => new());

                ConcurrentDictionary<TestRunMetric, object> metrics = monitorRuns.GetOrAdd(monitorRunLogId, _ => new());

                calculation(testEnvelope, metrics);
            }

            return;
        }
    }

    /// <summary>
    /// Writes the value only when both IDs resolve; a later write for the same metric overwrites
    /// the earlier one.
    /// </summary>
    private void StoreMetric<T>(ITestEnvelope testEnvelope, ConcurrentDictionary<TestRunMetric, object> metrics, TestRunMetric metric, T value)
    {
        TestId primaryTestId = GetPrimaryTestId(testEnvelope);

        if (primaryTestId == TestId.Invalid) return;

        TestId monitorRunLogId = GetMonitorRunId(testEnvelope);

        if (monitorRunLogId == TestId.Invalid) return;

        DateTime reportWindowTime = testEnvelope.GetTestReportWindowTimeOrDefault();
        TestRunSubType subType = GetSubType(testEnvelope);

        metrics[metric] = value;
    }

    /// <summary>
    /// Reads the live metrics without taking the entry lock, and logs only if the envelope carries
    /// a logger.
    /// </summary>
    private void LogMetrics(ITestEnvelope testEnvelope)
    {
        TestId primaryTestId = GetPrimaryTestId(testEnvelope);

        if (primaryTestId == TestId.Invalid) return;

        TestId monitorRunLogId = GetMonitorRunId(testEnvelope);

        if (monitorRunLogId == TestId.Invalid) return;

        DateTime reportWindowTime = testEnvelope.GetTestReportWindowTimeOrDefault();
        IAgentLogger logger = (testEnvelope as ILoggableTestEnvelope)?.Logger;

        if (!_testRunMetrics.TryGetValue(primaryTestId, out TestRunEntry testRunEntry)) return;
        if (!testRunEntry.TestRuns.TryGetValue(reportWindowTime, out var testRuns)) return;
        if (!testRuns.TryGetValue(monitorRunLogId, out var testRun)) return;

        // Each metric name and value is turned into a string, and a null value stays null in the
        // JSON.
        var testRunMetrics = testRun.ToDictionary(metric => metric.Key.ToString(), metric => metric.Value?.ToString());

        logger?.Info("Test execution metrics - {TestRunMetrics}", JsonSerializer.Serialize(testRunMetrics));
    }

    /// <summary>
    /// Acts only when retention is zero or below; with a positive retention, completed runs stay
    /// until the periodic sweep removes them.
    /// </summary>
    private void RemoveTestRunByPolicy(ITestEnvelope testEnvelope)
    {
        Seconds retentionPeriod = Policy.MaxMetricsRetentionTime;

        if (retentionPeriod > ImmediateRemovalRetentionTime) return;

        TestId primaryTestId = GetPrimaryTestId(testEnvelope);

        if (primaryTestId == TestId.Invalid) return;

        TestId monitorRunLogId = GetMonitorRunId(testEnvelope);

        if (monitorRunLogId == TestId.Invalid) return;

        DateTime reportWindowTime = testEnvelope.GetTestReportWindowTimeOrDefault();

        if (!_testRunMetrics.TryGetValue(primaryTestId, out TestRunEntry testRunEntry)) return;

        // The identity check inside the lock skips an entry that another thread has already
        // removed and replaced.
        lock (testRunEntry.Lock)
        {
            if (!_testRunMetrics.TryGetValue(primaryTestId, out TestRunEntry currentEntry)
                || !ReferenceEquals(testRunEntry, currentEntry))
            {
                return;
            }

            // Removes only this monitor run, then the window if it is now empty, then the whole
            // entry if no windows remain.
            if (testRunEntry.TestRuns.TryGetValue(reportWindowTime, out var reportWindow))
            {
                reportWindow.TryRemove(monitorRunLogId, out _);

                if (reportWindow.IsEmpty)
                    testRunEntry.TestRuns.TryRemove(reportWindowTime, out _);
            }

            TryRemoveTestRunEntryIfEmptyUnderLock(primaryTestId, testRunEntry);
        }
    }

    /// <summary>
    /// The sweep runs at the retention interval, or hourly when retention is zero or below.
    /// </summary>
    private void StartPeriodicCleanup()
    {
        _periodicCleanupCts = new CancellationTokenSource();

        Seconds retentionPeriod = Policy.MaxMetricsRetentionTime;

        Seconds cleanupInterval = retentionPeriod > ImmediateRemovalRetentionTime
            ? retentionPeriod
            : DefaultStaleCleanupInterval;

        // Example: a retention of 600 s gives a delay of 600000 ms; values above int.MaxValue ms,
        // about 24.8 days, are clamped so the int cast cannot overflow.
        long delayInMs = (long)cleanupInterval * 1000;

        if (delayInMs > int.MaxValue) delayInMs = int.MaxValue;

        RepeatingTask.StartAsync(RemoveExpiredTestRunsAsync, (int)delayInMs, _periodicCleanupCts.Token);
    }

    /// <summary>
    /// Throws on cancellation before the sweep, so no cleanup starts after Dispose has cancelled
    /// the token.
    /// </summary>
    private Task RemoveExpiredTestRunsAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        RemoveExpiredTestRuns();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Example with retention 600 s: windows older than 600 s lose their completed runs, and
    /// windows older than 1800 s lose all runs.
    /// </summary>
    private void RemoveExpiredTestRuns()
    {
        Seconds retentionPeriod = Policy.MaxMetricsRetentionTime;

        // With zero retention no window is older than MinValue, so this bound never matches and
        // only the stale bound applies.
        DateTime minimumAllowedReportWindow = retentionPeriod > ImmediateRemovalRetentionTime
            ? DateTime.UtcNow.AddSeconds(-(long)retentionPeriod)
            : DateTime.MinValue;

        // With zero retention, windows older than one hour are treated as stale and cleared
        // entirely.
        DateTime minimumAllowedStaleReportWindow = retentionPeriod > ImmediateRemovalRetentionTime
            ? DateTime.UtcNow.AddSeconds(-(long)retentionPeriod * StaleEntryRetentionMultiplier)
            : DateTime.UtcNow.AddSeconds(-(long)DefaultStaleCleanupInterval);

        int removedExpiredEntries = 0;

        // Enumerating the concurrent dictionary does not block writers, and entries removed during
        // the loop are skipped by the identity re-check.
        foreach (KeyValuePair<TestId, TestRunEntry> testRunEntryPair in _testRunMetrics)
        {
            TestRunEntry testRunEntry = testRunEntryPair.Value;

            lock (testRunEntry.Lock)
            {
                if (!_testRunMetrics.TryGetValue(testRunEntryPair.Key, out TestRunEntry currentEntry)
                    || !ReferenceEquals(testRunEntry, currentEntry))
                {
                    continue;
                }

                // The matching windows are copied to a list first, because the loop removes
                // windows from the same dictionary.
                foreach (KeyValuePair<DateTime, ConcurrentDictionary<TestId, ConcurrentDictionary<TestRunMetric, object>>> testRunPair
                    in testRunEntry.TestRuns.Where(rw => rw.Key < minimumAllowedReportWindow || rw.Key < minimumAllowedStaleReportWindow).ToList())
                {
                    // Stale windows lose every run, finished or not; other expired windows keep
                    // unfinished runs so their later stages can still be written.
                    var entries = testRunPair.Key < minimumAllowedStaleReportWindow
                        ? testRunPair.Value.ToList()
                        : testRunPair.Value.Where(t => t.Value.ContainsKey(TestRunMetric.Completed)).ToList();

                    foreach (KeyValuePair<TestId, ConcurrentDictionary<TestRunMetric, object>> testRun in entries)
                    {
                        removedExpiredEntries++;

                        testRunPair.Value.TryRemove(testRun.Key, out _);
                    }

                    if (testRunPair.Value.IsEmpty)
                        testRunEntry.TestRuns.TryRemove(testRunPair.Key, out _);
                }

                TryRemoveTestRunEntryIfEmptyUnderLock(testRunEntryPair.Key, testRunEntry);
            }
        }

        // The hook is called only when at least one run was removed in this pass.
        if (removedExpiredEntries > 0) HandleRemovedExpiredEntries(removedExpiredEntries);
    }

    /// <summary>
    /// The caller must hold the entry's lock, so no collector can add a window between the
    /// emptiness check and the removal.
    /// </summary>
    private void TryRemoveTestRunEntryIfEmptyUnderLock(TestId testId, TestRunEntry entry)
    {
        if (!entry.TestRuns.IsEmpty) return;

        // Removing by key and value deletes the mapping only if it still points to this entry
        // instance.
        _testRunMetrics.TryRemove(new KeyValuePair<TestId, TestRunEntry>(testId, entry));
    }

    /// <summary>
    /// Example: 10:00:00 plus offsets of 250 ms and 1000 ms gives 10:00:01.250.
    /// </summary>
    private static DateTime AddMilliseconds(DateTime value, params Milliseconds[] offsets)
        => value.AddMilliseconds(offsets.Sum(ms => (double)ms));

    /// <summary>
    /// Clamps negative spans to zero, which can occur when the current time is earlier than the
    /// rebuilt start.
    /// </summary>
    private static Milliseconds Since(DateTime value, DateTime start)
        => new(Math.Max(0, (value - start).TotalMilliseconds));

    /// <summary>
    /// Throws when the dependency is missing or stored as a different type; Collect catches the
    /// exception and sends it to the error hook.
    /// </summary>
    private static T GetRequiredMetric<T>(
        ITestEnvelope testEnvelope,
        ConcurrentDictionary<TestRunMetric, object> metrics,
        TestRunMetric metric)
    {
        if (!metrics.TryGetValue(metric, out object value))
            throw new InvalidOperationException(
                $"Cannot collect metric for test ID '{testEnvelope.GetTestIdOrInvalid()}' " +
                $"because dependency '{metric}' has not been collected.");

        if (value is not T typedValue)
            throw new InvalidOperationException(
                $"Cannot collect metric for test ID '{testEnvelope.GetTestIdOrInvalid()}' " +
                $"because dependency '{metric}' is not a '{typeof(T).Name}'.");

        return typedValue;
    }

    /// <summary>
    /// Prefers a parsable Primary-TestID context setting and otherwise uses the envelope's own test
    /// ID; any exception yields TestId.Invalid.
    /// </summary>
    private static TestId GetPrimaryTestId(ITestEnvelope testEnvelope)
    {
        try
        {
            if (testEnvelope?.ContextSettings?.TryGetValue("Primary-TestID", out var testIdValue) == true
                && TryParseTestId(testIdValue, out TestId testId))
            {
                return testId;
            }

            return testEnvelope.GetTestIdOrInvalid();
        }
        catch (Exception)
        {
            return TestId.Invalid;
        }
    }

    /// <summary>
    /// Picks the key that separates runs under one primary test; any exception yields
    /// TestId.Invalid, which makes callers skip the envelope.
    /// </summary>
    private static TestId GetMonitorRunId(ITestEnvelope testEnvelope)
    {
        try
        {
            TestRunSubType subType = GetSubType(testEnvelope);

            // Builds a TestId with two zero leading parts from the envelope's own ID, so this run
            // gets its own key rather than reusing the ID unchanged.
            if (subType == TestRunSubType.VerifyOnError)
            {
                TestId verifyOnErrorPrimaryTestId = testEnvelope.GetTestIdOrInvalid();

                return verifyOnErrorPrimaryTestId == TestId.Invalid
                    ? TestId.Invalid
                    : new TestId(0, 0, (long)verifyOnErrorPrimaryTestId);
            }

            // A node-to-node run uses the run ID from its setting when that ID parses; otherwise
            // it falls back to the envelope's own test ID.
            if (subType == TestRunSubType.NodeToNode
                && testEnvelope.ContextSettings.TryGetValue("common.test.node-to-node-test-run-id", out string value)
                && TryParseTestId(value, out TestId nodeToNodeTestId))
            {
                return nodeToNodeTestId;
            }

            return testEnvelope.GetTestIdOrInvalid();
        }
        catch (Exception)
        {
            return TestId.Invalid;
        }
    }

    /// <summary>
    /// The checks run in a fixed order, so an envelope with several markers takes the first match;
    /// null settings mean Primary.
    /// </summary>
    private static TestRunSubType GetSubType(ITestEnvelope testEnvelope)
    {
        IReadOnlyDictionary<string, string> contextSettings = testEnvelope?.ContextSettings;

        if (contextSettings == null) return TestRunSubType.Primary;

        if (contextSettings.ContainsKey("common.test.node-to-node-test-run-id")) return TestRunSubType.NodeToNode;
        // Either debug-on-error marker gives DebugOnError, and this check comes before the
        // child-test and verify-on-error checks.
        if (contextSettings.ContainsKey("Is-Debug-on-Error-Test") || contextSettings.ContainsKey("Is-Debug-on-Error-Child-Test")) return TestRunSubType.DebugOnError;
        if (contextSettings.ContainsKey("Is-Child-Test")) return TestRunSubType.AddOn;
        if (contextSettings.ContainsKey("common.results.verify-on-error")) return TestRunSubType.VerifyOnError;

        return TestRunSubType.Primary;
    }

    /// <summary>
    /// Parses through the TestId type converter with invariant culture; a result equal to
    /// TestId.Invalid counts as a failure.
    /// </summary>
    private static bool TryParseTestId(string value, out TestId testId)
    {
        try
        {
            // Only ArgumentException is caught here; other converter exceptions reach the
            // catch-all blocks in the ID getters.
            testId = (TestId)TypeDescriptor.GetConverter(typeof(TestId)).ConvertFromInvariantString(value);
            return testId != TestId.Invalid;
        }
        catch (ArgumentException)
        {
            testId = TestId.Invalid;
            return false;
        }
    }

    /// <summary>
    /// Called for every collection failure, with IDs that may be invalid if resolving them also
    /// failed.
    /// </summary>
    protected virtual void HandleCollectionError(TestId primaryTestId, DateTime reportWindowTime, TestId monitorRunId, Exception ex)
    {
    }

    /// <summary>
    /// Receives the number of monitor runs removed in one sweep, stale and expired together.
    /// </summary>
    protected virtual void HandleRemovedExpiredEntries(int removedCount)
    {
    }

    /// <summary>
    /// Holds every report window for one primary test; its Lock guards structural changes together
    /// with the identity re-check.
    /// </summary>
    private sealed class TestRunEntry
    {
        internal readonly ConcurrentDictionary<DateTime, ConcurrentDictionary<TestId, ConcurrentDictionary<TestRunMetric, object>>> TestRuns = [];
        internal readonly object Lock = new();
    }
}
