/*
 * Declares a factory returning a Newtonsoft.Json CustomCreationConverter that lets deserialization
 * construct IGmMonitorTestResults instances.
 */
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using Newtonsoft.Json.Converters;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces
{
    internal interface IMonitorTestResultsJsonConverterFactory
    {
        CustomCreationConverter<IGmMonitorTestResults> Create();
    }
}
