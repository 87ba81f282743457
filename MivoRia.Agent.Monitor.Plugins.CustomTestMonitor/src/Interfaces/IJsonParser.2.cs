/*
 * Contract that turns a JSON input string into a read-only string-to-string dictionary.
 */
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces
{
    internal interface IJsonParser
    {
        IReadOnlyDictionary<string, string> ValidateJsonAndReturnDeserializedJsonOutput(string jsonInput);
    }
}
