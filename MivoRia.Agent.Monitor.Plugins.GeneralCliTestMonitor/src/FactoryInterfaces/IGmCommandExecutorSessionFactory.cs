#nullable enable
using System.Threading;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;

/// <summary>
/// Encapsulates a command executor session factory object that creates instances
/// of the <see cref="ICommandExecutorSession"/> interface type.
/// </summary>
internal interface IGmCommandExecutorSessionFactory
{
    /// <summary>
    /// Creates an object that supports executing a process.
    /// </summary>
    /// <param name="cancellationToken">An object that supports cancellation scenarios.</param>
    /// <returns>An instance of an instance of <see cref="ICommandExecutorSession"/>.</returns>
    ICommandExecutorSession Create(CancellationToken cancellationToken);
}
