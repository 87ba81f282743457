#nullable enable
using System;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;
using IMetricItemFactory = MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces.IMetricItemFactory;
using Newtonsoft.Json.Converters;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Converters;

/// <summary>
/// Deserializes T to a new instance of <see cref="IMetricItem"/>.
/// </summary>
internal class MetricItemJsonConverter : CustomCreationConverter<IMetricItem>
{
    /// <summary>
    /// An instance of a metric item factory.
    /// </summary>
    private readonly IMetricItemFactory _metricItemFactory;

    /// <summary>
    /// Initializes a new instance of the <see cref="MetricItemJsonConverter"/> class.
    /// </summary>
    /// <param name="metricItemFactory">An instance of a metric item factory.</param>
    public MetricItemJsonConverter(
        IMetricItemFactory metricItemFactory)
    {
        _metricItemFactory = metricItemFactory;
    }

    /// <inheritdoc />
    public override IMetricItem Create(Type objectType)
    {
        // Only the exact interface type is accepted; a concrete implementing type is rejected
        // rather than built.
        if (!objectType.Equals(typeof(IMetricItem)))
        {
            throw new InvalidOperationException(
                $"INTERNAL INTEGRITY FAILURE! Object type passed '{objectType}' is " +
                $"different than the expected type '{nameof(IMetricItem)}'.");
        }

        // The instance comes from the factory, and the base converter then fills its properties
        // from the JSON.
        return _metricItemFactory.Create();
    }
}
