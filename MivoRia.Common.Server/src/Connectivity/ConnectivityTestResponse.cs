/*
 * Wraps the per-endpoint results for output; ToJson serializes the whole response, indented when
 * formatted is true and on one line otherwise.
 */
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MivoRia.Common.Server.Connectivity;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class ConnectivityTestResponse
{
	[JsonProperty]
	[AutoMember]
	public List<ConnectivityTestResults> ConnectivityTestResults { get; set; }

	public string ToJson(bool formatted = false) => JsonConvert.SerializeObject(this, formatted ? Formatting.Indented : Formatting.None);
}
