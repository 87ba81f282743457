/*
 * Adds FileName to IGmTestResults; ITestDataSerializer and IGmHarmonyTypeConverter both return
 * this type.
 */
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface IGmTestResults2 : IGmTestResults, ITestResults
    {
        string FileName { get; }
    }
}
