/*
 * Declares a parameterless factory contract whose Create supplies an ITestPolicyValidator for
 * checking monitor policies.
 */
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces
{
    internal interface ITestPolicyValidatorFactory
    {
        ITestPolicyValidator Create();
    }
}
