#nullable enable
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;

/// <summary>
/// Factory contract that supplies test executors; each Create call returns an instance.
/// </summary>
internal interface IGmTestExecutorFactory
{
    /// <summary>
    /// Factory method to instantiate an instance of <see cref="IGmTestExecutor"/> interface.
    /// </summary>
    /// <returns>Instance of <see cref="IGmTestExecutor"/> interface.</returns>
    IGmTestExecutor Create();
}
