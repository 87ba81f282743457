#nullable enable
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;

/// <summary>
/// Factory object that creates instances of the <see cref="IProcessRunner"/>.
/// </summary>
internal interface IGmProcessRunnerFactory
{
    /// <summary>
    /// Attempts to retrieve a process runner object.
    /// </summary>
    /// <param name="loggerServices">An instance of an logger services object.</param>
    /// <returns>An instance of an IProcessRunner.</returns>
    IGmProcessRunner Create(ILoggerServices loggerServices);
}
