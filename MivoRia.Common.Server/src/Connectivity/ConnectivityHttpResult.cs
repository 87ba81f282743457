/*
 * Records one HTTP probe against a host, address and port, serialized with camel-case names.
 * StatusCode and UploadMiBPerSec are nullable, so a result can leave them unset, and Errors
 * carries failure messages.
 */
using System.Net;
using MivoRia.Common.Core.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MivoRia.Common.Server.Connectivity;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class ConnectivityHttpResult
{
	[JsonProperty]
	public string HostName { get; set; }

	[JsonProperty]
	[JsonConverter(typeof(IPAddressJsonConverter))]
	public IPAddress Address { get; set; }

	[JsonProperty]
	public int Port { get; set; }

	[JsonProperty]
	public int? UploadMiBPerSec { get; set; } 
	
	[JsonProperty]
	public int? StatusCode { get; set; }

	[JsonProperty]
	public int SpanMs { get; set; }

	[JsonProperty]
	public string[] Errors { get; set; }
}
