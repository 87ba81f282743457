/*
 * Gathers the DNS, ping, TCP and HTTP results for one endpoint and offers lazy views over its
 * errors and HTTP outcomes. Each helper is an iterator, so the properties are read only when the
 * caller enumerates, not when the method is called. The two HTTP helpers apply opposite tests to
 * the same Errors count, so each result in HttpResults lands in exactly one of them.
 */
#region

using System.Collections.Generic;
using MivoRia.Common.Core.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

#endregion

namespace MivoRia.Common.Server.Connectivity
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ConnectivityTestResults
    {
        [JsonProperty] public string Endpoint { get; set; }
        [JsonProperty] public ConnectivityDnsResult DnsResults { get; set; }
        [JsonProperty] public List<ConnectivityPingResult> PingResults { get; set; }
        [JsonProperty] public List<ConnectivityTcpResult> TcpResults { get; set; }
        [JsonProperty] public List<ConnectivityHttpResult> HttpResults { get; set; }


        /// <summary>
        /// errors is null when DnsResults is null; the SafeCount check gates the loop, so nothing
        /// is yielded when it reports zero.
        /// </summary>
        public IEnumerable<string> EnumerateDnsErrors()
        {
            string[] errors = DnsResults?.Errors;
            if (errors.SafeCount() != 0)
            {
                foreach (string error in errors)
                {
                    yield return error;
                }
            }
        }


        /// <summary>
        /// Yields results whose Errors count is nonzero; for example, results with Errors = [] and
        /// ["timeout"] yield only the second.
        /// </summary>
        public IEnumerable<ConnectivityHttpResult> EnumerateUnsuccesfulHttpResults()
        {
            List<ConnectivityHttpResult> httpResults = HttpResults;
            if (httpResults.SafeCount() > 0)
            {
                foreach (ConnectivityHttpResult httpResult in httpResults)
                {
                    if (httpResult.Errors.SafeCount() != 0)
                    {
                        yield return httpResult;
                    }
                }
            }
        }


        /// <summary>
        /// Complement of the unsuccessful view: with Errors = [] and ["timeout"], only the first is
        /// yielded.
        /// </summary>
        public IEnumerable<ConnectivityHttpResult> EnumerateSuccesfulHttpResults()
        {
            List<ConnectivityHttpResult> httpResults = HttpResults;
            if (httpResults.SafeCount() > 0)
            {
                foreach (ConnectivityHttpResult httpResult in httpResults)
                {
                    if (httpResult.Errors.SafeCount() == 0)
                    {
                        yield return httpResult;
                    }
                }
            }
        }
    }
}
