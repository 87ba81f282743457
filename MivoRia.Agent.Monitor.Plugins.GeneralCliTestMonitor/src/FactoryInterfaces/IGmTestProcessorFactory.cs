#nullable enable
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;

/// <summary>
/// Factory contract that supplies the test processors used by the general monitor.
/// </summary>
internal interface IGmTestProcessorFactory
{
    /// <summary>
    /// Creates an instance of a general monitor test processor.
    /// </summary>
    /// <returns>An instance of a general monitor test processor.</returns>
    IGmTestProcessor Create();
}
