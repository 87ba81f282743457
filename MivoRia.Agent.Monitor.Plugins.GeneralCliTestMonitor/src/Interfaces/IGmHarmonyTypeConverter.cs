/*
 * Declares conversion of a JSON string into IGmTestResults2 using Newtonsoft serializer settings
 * supplied by the caller.
 */
using Newtonsoft.Json;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface IGmHarmonyTypeConverter
    {
        IGmTestResults2 Convert(string json, JsonSerializerSettings jsonSettings);
    }
}
