#nullable enable
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;

/// <summary>
/// Creates new instances of <see cref="ICtmMetadataValidator"/>.
/// </summary>
internal interface ICtmMetadataValidatorFactory
{
    /// <summary>
    /// Returns a new instance of <see cref="ICtmMetadataValidator"/>.
    /// </summary>
    /// <returns>A new <see cref="ICtmMetadataValidator"/> object.</returns>
    ICtmMetadataValidator Create();
}
