#nullable enable
using System.Collections.Generic;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;

/// <summary>
/// Factory to create an instance of logger services.
/// </summary>
internal interface ILoggerServicesFactory
{
    /// <summary>
    /// Create a new instance of a logger services object.
    /// </summary>
    /// <param name="uniqueId">A unique string identifier for the logger services.</param>
    /// <param name="capabilities">An IReadOnlyDictionary of the desired capabilities.</param>
    /// <returns>An instance of a logger services object.</returns>
    ILoggerServices Create(string uniqueId, IReadOnlyDictionary<string, object> capabilities);
}
