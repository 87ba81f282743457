/*
 * Declares a factory whose Create method produces an IPageResult instance.
 */
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces
{
    internal interface IPageResultFactory
    {
        IPageResult Create();
    }
}
