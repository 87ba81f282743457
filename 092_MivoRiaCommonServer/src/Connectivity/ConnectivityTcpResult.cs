/*
 * Records one TCP probe of a host address and port as camel-cased JSON, with elapsed milliseconds
 * and any error messages.
 */
#region

using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

#endregion

namespace MivoRia.Common.Server.Connectivity
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ConnectivityTcpResult
    {
        [JsonProperty] public string HostName { get; set; }
        [JsonProperty][JsonConverter(typeof(IPAddressJsonConverter))] public IPAddress Address { get; set; }
        [JsonProperty] public int Port { get; set; }
        [JsonProperty] public int SpanMs { get; set; }
        [JsonProperty] public string[] Errors { get; set; }
    }
}
