/*
 * Declares a void Validate over an IGmTestMonitorPolicy; it returns nothing.
 */
namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface ITestPolicyValidator
    {
        void Validate(IGmTestMonitorPolicy monitorPolicy);
    }
}
