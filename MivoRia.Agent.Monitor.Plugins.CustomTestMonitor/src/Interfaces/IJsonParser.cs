/*
 * Validates JSON text and returns it as a read-only string-to-string dictionary.
 */
namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces;

interface IJsonParser
{
    IReadOnlyDictionary<string, string> ValidateJsonAndReturnDeserializedJsonOutput(string jsonInput);
}
