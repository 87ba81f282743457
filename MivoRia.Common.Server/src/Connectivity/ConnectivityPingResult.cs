/*
 * Records one ping attempt to a host and address, serialized with camel-case names, with elapsed
 * time, a status message, an optional status code and any error messages.
 */
using System.Net;
using MivoRia.Common.Core.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MivoRia.Common.Server.Connectivity;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class ConnectivityPingResult
{
	[JsonProperty]
	public string HostName { get; set; }

	[JsonProperty]
	[JsonConverter(typeof(IPAddressJsonConverter))]
	public IPAddress Address { get; set; }

	[JsonProperty]
	public int SpanMs { get; set; }

	[JsonProperty]
	public string StatusMessage { get; set; }

	[JsonProperty]
	public int? StatusCode { get; set; }

	[JsonProperty]
	public string[] Errors { get; set; }
}
