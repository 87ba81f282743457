#nullable enable
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;

/// <summary>
/// Factory contract for test sessions; Create returns the SDK IWebDriverSession type.
/// </summary>
internal interface IGeneralMonitorTestSessionFactory
{
    /// <summary>
    /// Factory method to instantiate an instance of <see cref="IWebDriverSession"/> interface.
    /// </summary>
    /// <returns>Instance of <see cref="IWebDriverSession"/> interface.</returns>
    IWebDriverSession Create();
}
