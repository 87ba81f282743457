/*
 * Serializes a monitor policy into a string and deserializes a result string into IGmTestResults2.
 */
namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface ITestDataSerializer
    {
        IGmTestResults2 Deserialize(string result);

        string Serialize(IGmTestMonitorPolicy monitorPolicy);
    }
}
