#nullable enable
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;

/// <summary>
/// Factory contract that supplies the general monitor context objects.
/// </summary>
internal interface IGeneralMonitorContextFactory
{
    /// <summary>
    /// Returns an instance of a general monitor context.
    /// </summary>
    /// <returns>An instance of a general monitor context.</returns>
    IGeneralMonitorContext Create();
}
