#nullable enable
using SystemCtmMetadataManagerType = MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces.ICtmMetadataManager;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;

/// <summary>
/// Factory contract for metadata managers; the return type is an alias of the ICtmMetadataManager
/// interface.
/// </summary>
internal interface ICtmMetadataManagerFactory
{
    /// <summary>
    /// Returns a new instance of an <see cref="ICtmMetadataManager"/> object.
    /// </summary>
    /// <returns>An instance of a <see cref="ICtmMetadataManager"/> object.</returns>
    SystemCtmMetadataManagerType Create();
}
