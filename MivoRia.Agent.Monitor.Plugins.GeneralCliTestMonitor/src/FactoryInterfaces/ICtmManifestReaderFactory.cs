#nullable enable
using SystemCtmManifestReaderType = MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces.ICtmManifestReader;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;

/// <summary>
/// Factory contract for manifest readers; the return type is an alias of the ICtmManifestReader
/// interface.
/// </summary>
internal interface ICtmManifestReaderFactory
{
    /// <summary>
    /// Returns a new instance of an <see cref="ICtmManifestReader"/> object.
    /// </summary>
    /// <returns>An instance of a <see cref="ICtmManifestReader"/> object.</returns>
    SystemCtmManifestReaderType Create();
}
