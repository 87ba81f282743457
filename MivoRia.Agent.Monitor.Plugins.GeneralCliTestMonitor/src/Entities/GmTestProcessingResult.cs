using MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities
{
    /// <summary>
    /// The validated test results of one processed test together with the execution metrics of
    /// the CTM run that produced them.
    /// </summary>
    internal class GmTestProcessingResult
    {
        public GmTestProcessingResult(IGmTestResults2 testResults, TestExecutionMetrics executionMetrics)
        {
            TestResults = testResults;
            ExecutionMetrics = executionMetrics;
        }

        public IGmTestResults2 TestResults { get; }

        public TestExecutionMetrics ExecutionMetrics { get; }
    }
}
