/*
 * Turns a result string into an IGmTestResults2 object and turns a monitor policy into a string.
 */
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface ITestDataSerializer
    {
        IGmTestResults2 Deserialize(string result);

        string Serialize(IGmTestMonitorPolicy monitorPolicy);
    }
}
