/*
 * Gathers every probe result for one endpoint (DNS, ping, TCP and HTTP) under camel-case JSON
 * names, with helpers that sort out failures.
 */
using System.Collections.Generic;
using MivoRia.Common.Core.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MivoRia.Common.Server.Connectivity;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class ConnectivityTestResults
{
	[JsonProperty]
	public string Endpoint { get; set; }

	[JsonProperty]
	public ConnectivityDnsResult DnsResults { get; set; }

	[JsonProperty]
	public List<ConnectivityPingResult> PingResults { get; set; }

	[JsonProperty]
	public List<ConnectivityTcpResult> TcpResults { get; set; }

	[JsonProperty]
	public List<ConnectivityHttpResult> HttpResults { get; set; }

	/// <summary>
	/// An iterator, so DnsResults is read only when enumeration begins, not when the method is
	/// called; it yields nothing when DnsResults is null.
	/// </summary>
	public IEnumerable<string> EnumerateDnsErrors()
	{
		var result = DnsResults;
		if (result is not null)
		{
			var errors = result.Errors;
			if (errors.SafeCount() != 0)
			{
				foreach (var error in errors)
					yield return error;
			}
		}
	}

	/// <summary>
	/// A result counts as unsuccessful whenever its Errors has a nonzero SafeCount, whatever its
	/// status code. Items are yielded lazily as the caller enumerates.
	/// </summary>
	public IEnumerable<ConnectivityHttpResult> EnumerateUnsuccesfulHttpResults()
	{
		var results = HttpResults;
		if (results.SafeCount() > 0)
		{
			foreach (var result in results)
			{
				if (result.Errors.SafeCount() != 0)
				{
					yield return result;
				}
			}
		}
	}

	/// <summary>
	/// The exact complement of EnumerateUnsuccesfulHttpResults: a result with a zero SafeCount of
	/// Errors is yielded here, so each HTTP result lands in exactly one of the two sequences.
	/// </summary>
	public IEnumerable<ConnectivityHttpResult> EnumerateSuccesfulHttpResults()
	{
		var results = HttpResults;
		if (results.SafeCount() > 0)
		{
			foreach (var result in results)
			{
				if (result.Errors.SafeCount() == 0)
				{
					yield return result;
				}
			}
		}
	}
}
