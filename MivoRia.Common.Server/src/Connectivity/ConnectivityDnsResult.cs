/*
 * Holds the outcome of resolving one host name, serialized by Newtonsoft.Json with camel-case
 * names; the resolved addresses go through IPAddressJsonConverter, and Errors carries any failure
 * messages.
 */
using System.Collections.Generic;
using System.Net;
using MivoRia.Common.Core.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MivoRia.Common.Server.Connectivity;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class ConnectivityDnsResult
{
	[JsonProperty]
	public string HostName { get; set; }

	[JsonProperty]
	public int SpanMs { get; set; }

	[JsonProperty]
	[JsonConverter(typeof(IPAddressJsonConverter))]
	public ICollection<IPAddress> Addresses { get; set; }

	[JsonProperty]
	public string[] Errors { get; set; }
}
