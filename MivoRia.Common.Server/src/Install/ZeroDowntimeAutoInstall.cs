/*
 * Extends AutoInstall so that, when configured, traffic is redirected to a peer server while the
 * service installs. In that case the publishing-server response must carry a redirect-addresses
 * header. ProcessOtherHeaders captures the header value, GetValidationMessageForOtherHeaders
 * splits and checks it, and before the install batch file runs, the upload throughput to each
 * address is tested and the IIS reverse proxy is pointed at the fastest one. Three boolean
 * parameters registered by AddParameters set static switches that the single instance from Init
 * reads. The connectivity results are kept and shown in the monitor output.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Install;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.FileSystem;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Connectivity;
using MivoRia.Common.Server.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace MivoRia.Common.Server.Install
{
	public class ZeroDowntimeAutoInstall : AutoInstall
	{
		public const string ParameterPublishingServerResponseHeaderRedirectAddresses = "redirect-addresses";

		private const string ParameterRedirectTraffic = "AutoInstallRedirectTrafficDuringInstall";
		private static readonly string ParameterRedirectTrafficDescription =
			"If set, traffic will be redirected while the service is installing. This requires that the service is configured to use a reverse-proxy.";
		private const bool ParameterRedirectTrafficDefault = false;

		private const string ParameterUseSecureRedirection = "AutoInstallUseSecureRedirectionDuringInstall";
		private static readonly string ParameterUseSecureRedirectionDescription =
			"If set, traffic will be securely redirected via HTTPS while installing; otherwise HTTP will be used.";
		private const bool ParameterUseSecureRedirectionDefault = true;

		private const string ParameterEnsureForwardingAddressCommonNameValidation = "AutoInstallEnsureForwardingAddressCommonNameValidationDuringInstall";
		private const string ParameterEnsureForwardingAddressCommonNameValidationDescription =
			"If set, installation will not proceed unless IIS/ARR is configured to validate the common-name (CN) of the forwarding address.";
		private const bool ParameterEnsureForwardingAddressCommonNameValidationDefault = false;

		/// <summary>
		/// Anchored at the start and case-insensitive; the capture is the first run of
		/// non-whitespace after the colon. For example, "Redirect-Addresses: hostA,hostB" captures
		/// "hostA,hostB", but "redirect-addresses: hostA, hostB" captures only "hostA,".
		/// </summary>
		private static readonly Regex RegexResponseHeaderRedirectAddresses = new Regex(@"^redirect-addresses:\s*(\S+)", RegexOptions.IgnoreCase);

		/// <summary>
		/// Static and set by the configuration callbacks in AddParameters; the initial values match
		/// the parameter defaults.
		/// </summary>
		private static bool _requireTrafficRedirection = false;
		private static bool _useSecureRedirection = true;
		private static bool _ensureForwardingAddressCommonNameValidation = false;

		/// <summary>
		/// Raw captured header value; _redirectAddresses holds the parsed set and is assigned only
		/// when validation succeeds.
		/// </summary>
		private string _redirectAdressesHeaderValue;
		private HashSet<string> _redirectAddresses;
		private string _applicationMonitorName;
		private int? _applicationMonitorPort;
		private ConnectivityTestResponse _connectivityTestResponse;

		/// <summary>
		/// Used both for the connectivity-test endpoints and for the proxy destination, so tests
		/// and redirection use the same protocol.
		/// </summary>
		protected string RedirectScheme => (
			_useSecureRedirection ? "https://" : "http://");

		protected ZeroDowntimeAutoInstall(Tuple<string, int?> appTuple)
		{
			_applicationMonitorName = appTuple.Item1;
			_applicationMonitorPort = appTuple.Item2;
		}

		/// <summary>
		/// Registers the instance with MonitorQuerySingleton so it appears in monitor output; a
		/// second call throws SingletonAlreadyInitializedException. Item1 of the tuple is the
		/// application monitor name and Item2 is the optional port.
		/// </summary>
		public static AutoInstall Init(Tuple<string, int?> appTuple)
		{
			lock (_lockObject)
			{
				if (null == _instance)
				{
					_instance = new ZeroDowntimeAutoInstall(appTuple);
					MonitorQuerySingleton.Instance.Add(_instance);
				}
				else
				{
					throw new SingletonAlreadyInitializedException(nameof(ZeroDowntimeAutoInstall));
				}
			}
			return _instance;
		}

		/// <summary>
		/// Hides the base method, so callers must call it through this class to get the three extra
		/// parameters; the base parameters are added first.
		/// </summary>
		public static new void AddParameters(ConfigParameterContainer parameters)
		{
			AutoInstall.AddParameters(parameters);
			parameters.Add(new BoolConfigParameter(ParameterRedirectTraffic, ParameterRedirectTrafficDescription, ParameterRedirectTrafficDefault, val => _requireTrafficRedirection = val));
			parameters.Add(new BoolConfigParameter(ParameterUseSecureRedirection, ParameterUseSecureRedirectionDescription, ParameterUseSecureRedirectionDefault, val => _useSecureRedirection = val));
			parameters.Add(new BoolConfigParameter(ParameterEnsureForwardingAddressCommonNameValidation, ParameterEnsureForwardingAddressCommonNameValidationDescription, ParameterEnsureForwardingAddressCommonNameValidationDefault, val => _ensureForwardingAddressCommonNameValidation = val));
		}

		protected override void ProcessOtherHeaders(string header)
		{
			base.ProcessOtherHeaders(header);
			// The header is captured only when redirection is required, so otherwise it is
			// ignored.
			if(_requireTrafficRedirection)
				IsResponseHeaderMatch(header, ref _redirectAdressesHeaderValue, RegexResponseHeaderRedirectAddresses);
		}

		/// <summary>
		/// A base message takes precedence, and null means valid. For example, "hostA, ,hostB"
		/// splits into "hostA", " " and "hostB"; after trimming, the blank entry is dropped, giving
		/// {hostA, hostB}, and duplicate names collapse in the set.
		/// </summary>
		protected override string GetValidationMessageForOtherHeaders()
		{
			var validationMessage = base.GetValidationMessageForOtherHeaders();
			if (!string.IsNullOrEmpty(validationMessage))
				return validationMessage;
			if (!_requireTrafficRedirection)
				return null;
			if (string.IsNullOrEmpty(_redirectAdressesHeaderValue))
				return "The redirect-addresses header, which is required by the current application-config, was not found in the publishing-server response.";
			var arrayOfAddresses = _redirectAdressesHeaderValue.Split(new[] { ",", }, StringSplitOptions.RemoveEmptyEntries);
			var redirectAddresses = new HashSet<string>();
			if (arrayOfAddresses.SafeCount() > 0)
			{
				foreach(var address in arrayOfAddresses)
				{
					var trimmedAddress = address.Trim();
					if(!string.IsNullOrWhiteSpace(trimmedAddress))
						redirectAddresses.Add(trimmedAddress);
				}
			}
			if (redirectAddresses.SafeCount() == 0)
				return "The redirect-addresses header, which is required by the current application-config, was not correctly formatted or contained no addresses.";
			_redirectAddresses = redirectAddresses;
			return null;
		}

		/// <summary>
		/// Blocks synchronously on the async connectivity test. If no address is suitable,
		/// GetBestRedirectAddress throws, which leaves this method before the reverse proxy is
		/// touched.
		/// </summary>
		protected override void PreRunPendingInstallBatchFile()
		{
			base.PreRunPendingInstallBatchFile();
			if (!_requireTrafficRedirection)
				return;
			// First, call the peer to determine which is the best redirect address
			GetPeerConnectivityResults().ConfigureAwait(false).GetAwaiter().GetResult();
			var bestRedirectAddress = GetBestRedirectAddress(_connectivityTestResponse);
			// Next, call IISSingleton to do the deed
			var redirectDestinationUrl = (RedirectScheme + bestRedirectAddress);
			// The third argument is the inverse of the common-name validation switch.
			IISSingleton.Instance.ConfigureReverseProxy(redirectDestinationUrl, _useSecureRedirection, !_ensureForwardingAddressCommonNameValidation, true, base.Log);
		}

		/// <summary>
		/// The results block is appended only once a connectivity test has stored a response.
		/// </summary>
		protected override void AppendMonitorResultsAdditional(HtmlWriter writer, MonitorFormat format)
		{
			base.AppendMonitorResultsAdditional(writer, format);
			if(null != _connectivityTestResponse)
			{
				writer.Hr().Br().Span("Connectivity Test Results:").Br();
				writer.Pre(_connectivityTestResponse.ToJson(true));
			}
		}

		/// <summary>
		/// Stores the response in a field so that AppendMonitorResultsAdditional can show it later.
		/// </summary>
		private async Task GetPeerConnectivityResults()
		{
			ConnectivityTestSingleton instance = ConnectivityTestSingleton.Instance;
			var connectivityTestRequest = CreatePeerTargetsRequest();
			_connectivityTestResponse = await instance.GetConnectivityTestResponseAsync(connectivityTestRequest);
		}

		/// <summary>
		/// Determines the best redirect address from among the results of the connectivity test response.
		/// </summary>
		/// <param name="response">An instance of ConnectivityTestResponse.</param>
		/// <returns>A string containing the DNS of the best peer, given the results of the connectivity tests.</returns>
		private string GetBestRedirectAddress(ConnectivityTestResponse response)
		{
			// Picks the successful HTTP result with the highest upload rate; results without a
			// rate are skipped, and ties keep the earlier result. For example, 12.5 MiB/s beats 8
			// MiB/s. When nothing qualifies, the thrown message lists the DNS errors and the
			// failed HTTP results for each endpoint.
			ConnectivityHttpResult bestResult = null;
			foreach (var testResults in response.ConnectivityTestResults)
			{
				foreach(var httpResult in testResults.EnumerateSuccesfulHttpResults())
				{
					var uploadMiBPerSec = httpResult.UploadMiBPerSec;
					if (!uploadMiBPerSec.HasValue)
						continue;
					// Only results that have a rate are ever stored in bestResult, so reading
					// Value here cannot meet an empty value.
					if((null == bestResult) || (uploadMiBPerSec > bestResult.UploadMiBPerSec.Value))
					{
						bestResult = httpResult;
					}
				}
			}
			if(null == bestResult)
			{
				var sb = new StringBuilder("There are no suitable addresses to redirect traffic to while installing.");
				foreach (var testResults in response.ConnectivityTestResults)
				{
					var dnsErrors = testResults.EnumerateDnsErrors().ToArray();
					if(dnsErrors.SafeCount() > 0)
					{
						sb.Append($"\nThe following DNS errors occurred for endpoint {testResults.Endpoint}:");
						foreach (var dnsError in dnsErrors)
							sb.Append($"\n\t{dnsError}");
					}
					var unsuccessfulHttpResults = testResults.EnumerateUnsuccesfulHttpResults().ToArray();
					if (unsuccessfulHttpResults.SafeCount() > 0)
					{
						sb.Append($"\n");
						sb.Append($"The following HTTP errors occurred for {testResults.Endpoint}:");
						foreach (var httpResult in unsuccessfulHttpResults)
						{
							sb.Append($"\n\t{httpResult.Address}:{httpResult.Port} (host={httpResult.HostName}):");
							foreach (var error in httpResult.Errors)
								sb.Append($"\n\t\t{error}");
						}
					}
				}
				throw new Exception(sb.ToString());
			}
			return bestResult?.HostName;
		}

		/// <summary>
		/// Builds one upload test per redirect address against that server's "echo" monitoring URL,
		/// using POST, with ping and TCP tests turned off. TLS validation follows the common-name
		/// switch. _redirectAddresses must already be set by a successful header validation.
		/// </summary>
		private ConnectivityTestRequest CreatePeerTargetsRequest()
		{
			var connectivityTests = new List<ConnectivityTest>(_redirectAddresses.Count);
			// Attempt to find the AppConfig server with the greatest upload bandwidth
			foreach (var address in _redirectAddresses)
			{
				var appConfigEndpoint = MonitorQuerySingleton.GetApplicationMonitoringUrl(address, _applicationMonitorName, _applicationMonitorPort, "echo", null, RedirectScheme);
				connectivityTests.Add(new ConnectivityTest()
				{
					Endpoint = appConfigEndpoint,
					DoPingTest = false,
					DoTcpTest = false,
					HttpTestParameters = new ConnectivityHttpTestParameters()
					{
						DoUploadTest = true,
						HttpMethod = HttpMethod.Post,
						ValidateTls = _ensureForwardingAddressCommonNameValidation
					}
				});
			}
			return new ConnectivityTestRequest() { Tests = connectivityTests };
		}
	}
}
