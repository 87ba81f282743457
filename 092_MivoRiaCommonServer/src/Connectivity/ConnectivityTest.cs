/*
 * Describes the checks to run against one endpoint; ping and TCP default to on, and
 * HttpTestParameters stays null unless the JSON supplies it.
 */
#region

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

#endregion

namespace MivoRia.Common.Server.Connectivity
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ConnectivityTest
    {
        [JsonProperty] public string Endpoint { get; set; }
        [JsonProperty] public bool DoPingTest { get; set; } = true;
        [JsonProperty] public bool DoTcpTest { get; set; } = true;
        [JsonProperty] public ConnectivityHttpTestParameters HttpTestParameters { get; set; }
    }
}
