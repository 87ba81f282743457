/*
 * Records one TCP connection attempt to a host, address and port, serialized with camel-case
 * names, with elapsed milliseconds and any error messages.
 */
using System.Net;
using MivoRia.Common.Core.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MivoRia.Common.Server.Connectivity;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class ConnectivityTcpResult
{
	[JsonProperty]
	public string HostName { get; set; }

	[JsonProperty]
	[JsonConverter(typeof(IPAddressJsonConverter))]
	public IPAddress Address { get; set; }

	[JsonProperty]
	public int Port { get; set; }

	[JsonProperty]
	public int SpanMs { get; set; }

	[JsonProperty]
	public string[] Errors { get; set; }
}
