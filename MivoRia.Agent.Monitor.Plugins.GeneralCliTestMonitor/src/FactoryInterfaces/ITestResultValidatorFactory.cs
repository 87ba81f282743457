/*
 * Declares a parameterless factory contract whose Create supplies an ITestResultValidator for
 * checking ITestResults objects.
 */
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces
{
    internal interface ITestResultValidatorFactory
    {
        ITestResultValidator Create();
    }
}
