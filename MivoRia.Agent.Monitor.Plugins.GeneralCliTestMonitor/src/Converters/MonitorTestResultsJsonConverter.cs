#nullable enable
using System;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using Newtonsoft.Json.Converters;

// ReSharper disable once CheckNamespace

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Converters;

/// <summary>
/// Deserializes T to a new instance of <see cref="IGmMonitorTestResults"/>.
/// </summary>
internal class MonitorTestResultsJsonConverter : CustomCreationConverter<IGmMonitorTestResults>
{
    /// <summary>
    /// An instance of a monitor test results factory.
    /// </summary>
    private readonly IMonitorTestResultsFactory _monitorTestResultsFactory;

    /// <summary>
    /// Initializes a new instance of the <see cref="MonitorTestResultsJsonConverter"/> class.
    /// </summary>
    /// <param name="monitorTestResultsFactory">An instance of a monitor test results factory.</param>
    public MonitorTestResultsJsonConverter(
        IMonitorTestResultsFactory monitorTestResultsFactory)
        => _monitorTestResultsFactory = monitorTestResultsFactory;

    /// <summary>
    /// Called by CustomCreationConverter for each object to deserialize. Only the exact
    /// IGmMonitorTestResults type is accepted, and any other type, even an implementation, throws
    /// rather than being silently created.
    /// </summary>
    public override IGmMonitorTestResults Create(Type objectType)
    {
        // Integrity check that ensures the object type value is the same as what was expected:
        if (!objectType.Equals(typeof(IGmMonitorTestResults)))
        {
            // Reaching this means the converter was registered for the wrong target type.
            throw new InvalidOperationException(
                $"INTERNAL INTEGRITY FAILURE! Object type passed '{objectType}' is " +
                $"different than the expected type '{nameof(IGmMonitorTestResults)}'.");
        }

        return _monitorTestResultsFactory.Create();
    }
}
