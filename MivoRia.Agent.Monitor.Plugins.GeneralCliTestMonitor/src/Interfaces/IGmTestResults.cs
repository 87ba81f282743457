/*
 * Extends ITestResults with the current IGmMonitorTestResults and an overall test TimeFrame, which
 * is writable through SetTestTiming.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface IGmTestResults : ITestResults
    {
        IGmMonitorTestResults CurrentMonitorResult { get; }
        TimeFrame TestTiming { get; }

        void SetTestTiming(TimeFrame testTiming);
    }
}
