/*
 * Records metrics for test runs, keyed by test id. For one test id it yields a nested map: a
 * DateTime per run, then test ids within that run, then each TestRunMetric with an object value.
 * Collect records either a named metric or CPU ticks for an envelope. TestRunCompleted and
 * TestRunDropped mark how a run ended.
 */
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages.Interfaces;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.AgentMetrics
{
    /// <summary>
    /// Names the values stored in the innermost map of each run.
    /// </summary>
    internal enum TestRunMetric
    {
        SubType,                 // This is a string value for IBaseTest.SubType property
        TestCreationDateTime,
        TestTimeInQueueMs,       // Time in queue since the creation till the start of execution
        TestExecutionTimeMs,
        ResultsTimeInQueueMs,
        ResultsProcessingTimeMs,
        NodeProcessingTimeMs,
        /// <summary>
        /// Filled by the Collect overload that takes TestExecutionCpuTicks.
        /// </summary>
        TestExecutionCpuTicks,
        Completed
    }

    /// <summary>
    /// Kinds of run that a SubType metric can describe.
    /// </summary>
    internal enum TestRunSubType
    {
        Primary,
        Additional,
        NodeToNode,
        AddOn,
        DebugOnError,
        VerifyOnError
    }

    internal interface ITestRunsMetricsCollector
    {
        Dictionary<DateTime, Dictionary<TestId, Dictionary<TestRunMetric, object>>> this[TestId testId] { get; }

        void Collect(ITestEnvelope testEnvelope, TestRunMetric metric);

        void Collect(ITestEnvelope testEnvelope, TestExecutionCpuTicks cpuTicks);

        /// <summary>
        /// Try-pattern form of the indexer over the same nested map.
        /// </summary>
        bool TryGetTestRuns(TestId testId, out Dictionary<DateTime, Dictionary<TestId, Dictionary<TestRunMetric, object>>> value);

        void TestRunCompleted(ITestEnvelope testEnvelope);

        void TestRunDropped(ITestEnvelope testEnvelope);
    }
}
