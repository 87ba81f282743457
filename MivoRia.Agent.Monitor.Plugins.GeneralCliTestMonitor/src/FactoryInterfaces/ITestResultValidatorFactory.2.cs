/*
 * Declares a factory whose Create method supplies an ITestResultValidator implementation.
 */
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces
{
    internal interface ITestResultValidatorFactory
    {
        ITestResultValidator Create();
    }
}
