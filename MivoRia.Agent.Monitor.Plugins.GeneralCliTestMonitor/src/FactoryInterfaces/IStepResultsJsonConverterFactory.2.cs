/*
 * Declares a factory returning a CustomCreationConverter that lets JSON deserialization build
 * IGmStepResults objects.
 */
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using Newtonsoft.Json.Converters;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces
{
    internal interface IStepResultsJsonConverterFactory
    {
        CustomCreationConverter<IGmStepResults> Create();
    }
}
