/*
 * Declares a factory returning a CustomCreationConverter so JSON deserialization can instantiate
 * IPageResult objects.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using Newtonsoft.Json.Converters;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces
{
    internal interface IPageResultJsonConverterFactory
    {
        CustomCreationConverter<IPageResult> Create();
    }
}
