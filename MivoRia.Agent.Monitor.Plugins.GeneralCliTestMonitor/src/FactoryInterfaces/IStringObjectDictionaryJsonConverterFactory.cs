/*
 * Declares a factory for a typed Newtonsoft JsonConverter that handles read-only dictionaries
 * mapping strings to objects.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces
{
    internal interface IStringObjectDictionaryJsonConverterFactory
    {
        JsonConverter<IReadOnlyDictionary<string, object>> Create();
    }
}
