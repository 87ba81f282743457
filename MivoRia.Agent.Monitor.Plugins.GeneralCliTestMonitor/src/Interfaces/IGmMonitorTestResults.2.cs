/*
 * Extends IMonitorTestResults with CurrentStep, which exposes the current step's results typed as
 * IGmStepResults.
 */
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface IGmMonitorTestResults : IMonitorTestResults
    {
        IGmStepResults CurrentStep { get; }
    }
}
