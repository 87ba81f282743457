/*
 * Declares a factory returning a Newtonsoft.Json JsonConverter for read-only dictionaries with
 * string keys and object values.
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
