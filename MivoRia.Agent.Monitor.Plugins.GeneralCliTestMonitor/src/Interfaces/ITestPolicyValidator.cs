/*
 * Declares a void validation check over an IGmTestMonitorPolicy.
 */
namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface ITestPolicyValidator
    {
        void Validate(IGmTestMonitorPolicy monitorPolicy);
    }
}
