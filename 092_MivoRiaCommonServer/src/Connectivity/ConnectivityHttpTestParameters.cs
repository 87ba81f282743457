/*
 * Controls how an HTTP probe runs: the method, TLS validation and an optional upload test; the
 * method reaches JSON as a plain string through Method.
 */
#region

using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

#endregion

namespace MivoRia.Common.Server.Connectivity
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ConnectivityHttpTestParameters
    {
        /// <summary>
        /// Excluded from JSON because HttpMethod is not a plain value; Method carries it instead,
        /// so "POST" round-trips as new HttpMethod("POST").
        /// </summary>
        [JsonIgnore] public HttpMethod HttpMethod { get; set; } = HttpMethod.Get;
        [JsonProperty] public bool ValidateTls { get; set; } = true;


        [JsonProperty] public bool DoUploadTest { get; set; }


        [JsonProperty]
        public string Method
        {
            get => HttpMethod.ToString();
            // A null or empty name makes the HttpMethod constructor throw during deserialization.
            set => HttpMethod = new HttpMethod(value);
        }


        public override string ToString()
        {
            return $"(DoUploadTest={DoUploadTest}; Method={Method})";
        }
    }
}
