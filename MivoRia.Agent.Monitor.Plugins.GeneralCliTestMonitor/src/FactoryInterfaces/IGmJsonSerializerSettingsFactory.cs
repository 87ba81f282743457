#nullable enable
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;

/// <summary>
/// Factory contract that supplies the JSON serializer settings objects used by the general monitor.
/// </summary>
internal interface IGmJsonSerializerSettingsFactory
{
    /// <summary>
    /// Returns a new instance of a general monitor JSON serializer settings object.
    /// </summary>
    /// <returns>An instance of a general monitor JSON serializer settings object.</returns>
    IGmJsonSerializerSettings Create();
}
