/*
 * Records one HTTP probe against a host, address and port as camel-cased JSON: status code,
 * optional upload rate, elapsed milliseconds and error messages.
 */
#region

using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

#endregion

namespace MivoRia.Common.Server.Connectivity
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ConnectivityHttpResult
    {
        [JsonProperty] public string HostName { get; set; }
        [JsonProperty][JsonConverter(typeof(IPAddressJsonConverter))] public IPAddress Address { get; set; }
        [JsonProperty] public int Port { get; set; }
        /// <summary>
        /// Both nullable values serialize as JSON null when they were never set.
        /// </summary>
        [JsonProperty] public int? UploadMiBPerSec { get; set; }
        [JsonProperty] public int? StatusCode { get; set; }
        [JsonProperty] public int SpanMs { get; set; }
        [JsonProperty] public string[] Errors { get; set; }
    }
}
