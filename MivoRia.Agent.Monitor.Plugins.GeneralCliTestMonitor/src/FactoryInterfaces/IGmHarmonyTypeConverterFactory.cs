#nullable enable
using SystemGeneralMonitorHarmonyTypeConverter = MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces.IGmHarmonyTypeConverter;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;

/// <summary>
/// Factory contract for the harmony type converter; the return type is an aliased interface.
/// </summary>
internal interface IGmHarmonyTypeConverterFactory
{
    /// <summary>
    /// Returns an instance of the harmony type converter.
    /// </summary>
    /// <returns>An instance of the harmony type converter.</returns>
    SystemGeneralMonitorHarmonyTypeConverter Create();
}
