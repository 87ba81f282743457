/*
 * Declares a factory for a CustomCreationConverter that lets Newtonsoft deserialize JSON into the
 * IPageResult interface type.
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
