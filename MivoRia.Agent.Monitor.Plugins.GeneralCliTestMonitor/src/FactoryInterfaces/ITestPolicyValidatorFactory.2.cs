/*
 * Declares a factory whose Create method supplies an ITestPolicyValidator implementation.
 */
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces
{
    internal interface ITestPolicyValidatorFactory
    {
        ITestPolicyValidator Create();
    }
}
