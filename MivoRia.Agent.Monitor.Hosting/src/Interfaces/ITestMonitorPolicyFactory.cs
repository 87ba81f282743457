/*
 * Creates a test monitor policy from a monitor base name.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
    public interface ITestMonitorPolicyFactory
    {
        ITestMonitorPolicy Create(string monitorBaseName);
    }
}
