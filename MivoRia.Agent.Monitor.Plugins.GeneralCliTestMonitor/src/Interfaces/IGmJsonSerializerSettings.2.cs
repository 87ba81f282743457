/*
 * Exposes a Newtonsoft.Json JsonSerializerSettings object through its read-only Settings property.
 */
using Newtonsoft.Json;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface IGmJsonSerializerSettings
    {
        JsonSerializerSettings Settings { get; }
    }
}
