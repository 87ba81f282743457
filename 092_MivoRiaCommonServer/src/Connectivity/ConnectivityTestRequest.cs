/*
 * Wraps the list of endpoint tests sent as JSON and builds it from a JSON string.
 */
#region

using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

#endregion

namespace MivoRia.Common.Server.Connectivity
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ConnectivityTestRequest
    {
        [JsonProperty] public List<ConnectivityTest> Tests { get; set; }


        /// <summary>
        /// Tests stays null when the JSON has no "tests" property.
        /// </summary>
        public static ConnectivityTestRequest FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ConnectivityTestRequest>(json);
        }
    }
}
