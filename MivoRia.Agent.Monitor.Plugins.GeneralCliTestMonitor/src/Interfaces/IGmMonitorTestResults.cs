/*
 * Extends IMonitorTestResults with read-only access to the current step's IGmStepResults.
 */
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface IGmMonitorTestResults : IMonitorTestResults
    {
        IGmStepResults CurrentStep { get; }
    }
}
