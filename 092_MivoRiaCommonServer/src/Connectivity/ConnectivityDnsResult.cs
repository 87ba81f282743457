/*
 * Describes the outcome of resolving one host name, serialized as a camel-cased JSON object, with
 * the lookup time in milliseconds, the resolved addresses and any error messages.
 */
#region

using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

#endregion

namespace MivoRia.Common.Server.Connectivity
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ConnectivityDnsResult
    {
        [JsonProperty] public string HostName { get; set; }
        [JsonProperty] public int SpanMs { get; set; }
        /// <summary>
        /// The converter writes this collection as a JSON array of address strings and parses them
        /// back.
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(IPAddressJsonConverter))]
        public ICollection<IPAddress> Addresses { get; set; }
        [JsonProperty] public string[] Errors { get; set; }
    }
}
