/*
 * Settings for an HTTP probe, which by default skips the upload test, validates TLS and uses GET.
 */
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MivoRia.Common.Server.Connectivity;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class ConnectivityHttpTestParameters
{
	[JsonProperty]
	public bool DoUploadTest { get; set; } = false;

	[JsonProperty]
	public bool ValidateTls { get; set; } = true;

	/// <summary>
	/// Only this string form goes into JSON: reading it returns HttpMethod.ToString(), and writing
	/// it builds a new HttpMethod from the text.
	/// </summary>
	[JsonProperty]
    public string Method
    {
        get => HttpMethod.ToString();
        set => HttpMethod = new HttpMethod(value);
    }

    [JsonIgnore]
    public HttpMethod HttpMethod { get; set; } = HttpMethod.Get;

    /// <summary>
    /// ValidateTls is left out of this text.
    /// </summary>
    public override string ToString()
    {
        return $"(DoUploadTest={DoUploadTest}; Method={Method})";
    }
}
