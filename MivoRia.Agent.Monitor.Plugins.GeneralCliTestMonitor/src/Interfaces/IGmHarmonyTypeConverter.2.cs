/*
 * Declares turning a JSON string, with caller-supplied Newtonsoft.Json settings, into an
 * IGmTestResults2 object.
 */
using System;
using Newtonsoft.Json;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface IGmHarmonyTypeConverter
    {
        IGmTestResults2 Convert(string json, JsonSerializerSettings jsonSettings);
    }
}
