#nullable enable
using MivoRia.Agent.Monitor.Domain.Entities;
using Newtonsoft.Json.Converters;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;

/// <summary>
/// An interface that encapsulates a factory object that creates instances
/// of a <see cref="CustomCreationConverter{IMetricItem}"/>.
/// </summary>
internal interface IMetricItemJsonConverterFactory
{
    /// <summary>
    /// Creates an object that is suitable to convert objects of a specific type
    /// hierarchy into a JSON representation.
    /// </summary>
    /// <returns>
    /// An object that is used to convert a type hierarchy into a JSON representation.
    /// </returns>
    CustomCreationConverter<IMetricItem> Create();
}
