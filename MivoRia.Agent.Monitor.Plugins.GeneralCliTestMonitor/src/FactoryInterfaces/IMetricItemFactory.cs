#nullable enable
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;

/// <summary>
/// Encapsulates a metric item factory object that creates instances
/// of the <see cref="IMetricItem"/> interface type.
/// </summary>
internal interface IMetricItemFactory
{
    /// <summary>
    /// Creates a metric item object.
    /// </summary>
    /// <returns>An instance of <see cref="IMetricItem"/></returns>
    IMetricItem Create();
}
