/*
 * Declares a parameterless factory contract whose Create returns an IGmStepResults instance.
 */
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces
{
    internal interface IStepResultsFactory
    {
        IGmStepResults Create();
    }
}
