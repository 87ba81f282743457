#nullable enable
using SystemMonitorTestResults = MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces.IGmMonitorTestResults;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;

/// <summary>
/// Factory contract for the results objects; MonitorTestResultsJsonConverter calls it for each
/// results object it deserializes.
/// </summary>
internal interface IMonitorTestResultsFactory
{
    /// <summary>
    /// Returns an instance of a <see cref="SystemMonitorTestResults"/>.
    /// </summary>
    /// <returns>An instance a monitor test results object.</returns>
    SystemMonitorTestResults Create();
}
