/*
 * Declares a factory contract that supplies an ITestDataSerializer, which turns policies into
 * strings and strings into results.
 */
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces
{
    internal interface ITestDataSerializerFactory
    {
        ITestDataSerializer Create();
    }
}
