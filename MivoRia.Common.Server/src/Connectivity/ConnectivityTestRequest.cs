/*
 * A batch of endpoint tests read from JSON; FromJson deserializes a whole request with
 * Newtonsoft.Json in one call.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MivoRia.Common.Server.Connectivity;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class ConnectivityTestRequest
{
	public static ConnectivityTestRequest FromJson(string json) => JsonConvert.DeserializeObject<ConnectivityTestRequest>(json);

	[JsonProperty]
	public List<ConnectivityTest> Tests { get; set; }
}
