/*
 * Declares a factory for a CustomCreationConverter, so Newtonsoft can deserialize JSON into the
 * IGmStepResults interface type.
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
