/*
 * Adds a read-only FileName string to IGmTestResults.
 */
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface IGmTestResults2 : IGmTestResults
    {
        string FileName { get; }
    }
}
