/*
 * Records one ping of a host address as camel-cased JSON, with elapsed milliseconds, a status
 * message, an optional status code and error messages.
 */
#region

using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

#endregion

namespace MivoRia.Common.Server.Connectivity
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ConnectivityPingResult
    {
        [JsonProperty] public string HostName { get; set; }
        [JsonProperty][JsonConverter(typeof(IPAddressJsonConverter))] public IPAddress Address { get; set; }
        [JsonProperty] public int SpanMs { get; set; }
        [JsonProperty] public string StatusMessage { get; set; }
        /// <summary>
        /// Nullable, so it serializes as null when no code was set.
        /// </summary>
        [JsonProperty] public int? StatusCode { get; set; }
        [JsonProperty] public string[] Errors { get; set; }
    }
}
