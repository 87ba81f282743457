/*
 * Exposes a Newtonsoft JsonSerializerSettings object through one read-only property.
 */
using Newtonsoft.Json;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface IGmJsonSerializerSettings
    {
        JsonSerializerSettings Settings { get; }
    }
}
