/*
 * Declares a parameterless factory contract whose Create returns a new IPageResult.
 */
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces
{
    internal interface IPageResultFactory
    {
        IPageResult Create();
    }
}
