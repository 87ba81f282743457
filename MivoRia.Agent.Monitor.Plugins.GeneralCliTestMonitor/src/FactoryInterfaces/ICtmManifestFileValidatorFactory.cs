#nullable enable
using SystemCtmManifestFileValidator = MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces.ICtmManifestFileValidator;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;

/// <summary>
/// Factory contract for manifest file validators; the return type is an alias of
/// ICtmManifestFileValidator.
/// </summary>
internal interface ICtmManifestFileValidatorFactory
{
    /// <summary>
    /// Returns a new instance of an <see cref="ICtmManifestFileValidator"/> object.
    /// </summary>
    /// <returns>An instance of a <see cref="ICtmManifestFileValidator"/> object.</returns>
    SystemCtmManifestFileValidator Create();
}
