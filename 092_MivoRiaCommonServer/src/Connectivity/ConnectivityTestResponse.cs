/*
 * Carries the per-endpoint results back to the caller and writes them out as camel-cased JSON.
 */
#region

using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

#endregion

namespace MivoRia.Common.Server.Connectivity
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ConnectivityTestResponse
    {
        [JsonProperty]
        [AutoMember]
        public List<ConnectivityTestResults> ConnectivityTestResults { get; set; }

        /// <summary>
        /// Passing true gives indented output; the default gives compact single-line JSON.
        /// </summary>
        public string ToJson(bool formatted = false)
        {
            return JsonConvert.SerializeObject(this, formatted ? Formatting.Indented : Formatting.None);
        }
    }
}
