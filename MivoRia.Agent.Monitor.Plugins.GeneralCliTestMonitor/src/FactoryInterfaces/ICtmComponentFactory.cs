#nullable enable
using SystemCtmComponentType = MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces.ICtmComponent;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;

/// <summary>
/// Factory contract for ICtmComponent objects; the return type uses an alias of the same interface.
/// </summary>
internal interface ICtmComponentFactory
{
    /// <summary>
    /// Returns a new instance of an <see cref="ICtmComponent"/> object.
    /// </summary>
    /// <returns>An instance of a <see cref="ICtmComponent"/> object.</returns>
    SystemCtmComponentType Create();
}
