/*
 * Declares a factory whose Create method supplies an IGmStepResults object.
 */
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces
{
    internal interface IStepResultsFactory
    {
        IGmStepResults Create();
    }
}
