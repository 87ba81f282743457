/*
 * Declares a factory whose Create method supplies an ITestDataSerializer implementation.
 */
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces
{
    internal interface ITestDataSerializerFactory
    {
        ITestDataSerializer Create();
    }
}
