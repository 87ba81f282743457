using MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities
{
    /// <summary>
    /// What one run of a CTM gives back: its standard output (the result JSON) and the execution
    /// metrics (CPU ticks) measured for the process.
    /// </summary>
    internal class GmExecutionResult
    {
        public GmExecutionResult(string testResultJson, TestExecutionMetrics executionMetrics)
        {
            TestResultJson = testResultJson;
            ExecutionMetrics = executionMetrics;
        }

        public string TestResultJson { get; }

        public TestExecutionMetrics ExecutionMetrics { get; }
    }
}
