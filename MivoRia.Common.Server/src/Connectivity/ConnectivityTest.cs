/*
 * Describes one endpoint to probe; ping and TCP flags default to true, while HttpTestParameters
 * defaults to null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MivoRia.Common.Server.Connectivity;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class ConnectivityTest
{
	[JsonProperty]
	public string Endpoint { get; set; }

	[JsonProperty]
	public bool DoPingTest { get; set; } = true;

	[JsonProperty]
	public bool DoTcpTest { get; set; } = true;

	[JsonProperty]
	public ConnectivityHttpTestParameters HttpTestParameters { get; set; } = null;

}
