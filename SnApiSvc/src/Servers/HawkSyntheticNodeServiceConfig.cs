/*
 * Loads agent settings by scraping a local monitor service's HTML status pages and a node
 * gateway's plain-text config, and serves them through read-only properties. GetConfiguration
 * fetches one endpoint with growing retry delays, matches each line against a regex, and updates
 * only names already present as keys in one of three dictionaries. A per-endpoint expiry stamp
 * lets an endpoint be fetched at most once per ten-second window. The constructor starts a
 * background loop that waits for the "cpsns" service, reloads every setting, and then waits for
 * the synthetic node process to exit before repeating. The *Dynamic methods refresh the dynamic
 * and gateway settings and merge them with the static URLs into comma-separated endpoint lists,
 * while GetSystemConfiguration fills the gateway and DNS entries from local network interfaces.
 */
using MivoRia.Common.Shared.SafeRegex;
using MivoRia.Hawk.Agent.Service.Api.Actors;
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using MivoRia.Hawk.Agent.Service.Api.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace MivoRia.Hawk.Agent.Service.Api.Servers
{
	public class HawkSyntheticNodeServiceConfig : IHawkSyntheticNodeServiceConfig
	{
		private const int OneSecond = 1000;
		private const int OneTenthSecond = 100;
		/// <summary>
		/// Caps the attempts in GetConfiguration. Attempt n (counting from 0) first waits n(n+1)/2
		/// seconds, so 20 failed attempts wait 0+1+3+...+190 = 1330 seconds in total.
		/// </summary>
		private const int MonitorServiceRetries = 20;
		/// <summary>
		/// Length of the window after a fetch starts during which GetConfiguration skips the same
		/// endpoint.
		/// </summary>
		private const int DataValidityInSeconds = 10;
		private const int WaitForServiceToAppear = 1000;

		private const string CommEngCaptureServerUploadBaseUrlKey = "CaptureDataUploadEndpointBaseUrl";
		private const string CommEngScheduledTestResultsBaseUrlKey = "ScheduledTestResultsEndpointBaseUrl";
		private const string CommEngTestsQueryBaseUrlKey = "TestsQueryEndpointBaseUrl";

		/// <summary>
		/// Matches one status-table row whose type cell is String or Integer32, capturing the first
		/// cell as name and the third as value.
		/// </summary>
		private const string _staticConfigurationPattern = @"^\s*<tr><td>(?<name>\w+)</td><td>(?:String|Integer32)</td><td>(?<value>.*?)</td><td>.*$";
		/// <summary>
		/// Matches one dynamic-status row, capturing the text inside the nobr tags as name and the
		/// next cell as value.
		/// </summary>
		private const string _dynamicConfigurationPattern = @"^\s*<tr><td><nobr>(?<name>.*?)</nobr></td><td>(?<value>.*?)</td></tr>.*$";
		/// <summary>
		/// Matches gateway lines such as "CoreServersPolicy_&lt;name&gt;:&lt;value&gt;". The lazy
		/// name stops at the first colon, and the value takes the rest of the line.
		/// </summary>
		private const string _commEngConfigurationPattern = @"^CoreServersPolicy_(?<name>.*?):(?<value>.*?)$";

		private ILoggerWrapper _LoggerWrapper { get; set; }
		/// <summary>
		/// Only the keys listed here are ever filled from the page, so a new setting needs a key
		/// here as well as a property. URL entries start as "" and proxy entries as null, and each
		/// keeps that value until a matching row is read.
		/// </summary>
		private Dictionary<string, string> _StaticConfiguration { get; } = new Dictionary<string, string>() {
			{ "AutoInstallPublishingServerUrl", "" },
			{ "CaptureServerInstantTestUrl", "" },
			{ "CaptureServerUploadUrl", "" },
			{ "LogServerUrl", "" },
			{ "ScheduleServerUrl", "" },
			{ "CommonProxyUseNetworkSettingsFile", null },
			{ "CommonHttpProxyServerHost", null },
			{ "CommonHttpProxyServerHostPort", null },
			{ "CommonHttpProxyServerAuthUserName", null },
			{ "CommonHttpProxyServerAuthPassword", null },
			{ "WinHttpProxyServerHost", null },
			{ "WinHttpProxyServerHostPort", null },
			{ "WinHttpProxyServerAuthUserName", null },
			{ "WinHttpProxyServerAuthPassword", null },
		};
		/// <summary>
		/// Keyed by the three base-URL constants, which GetDynamic passes in as commEngDynamicName.
		/// </summary>
		private Dictionary<string, string> _CommEngConfiguration { get; } = new Dictionary<string, string>() {
			{ CommEngCaptureServerUploadBaseUrlKey, "" },
			{ CommEngScheduledTestResultsBaseUrlKey, "" },
			{ CommEngTestsQueryBaseUrlKey, "" },
		};
		/// <summary>
		/// "Node-Gateway URL" is the base for the gateway fetch in GetDynamic. DefaultGateway and
		/// PrimaryDnsServer are also written by GetSystemConfiguration.
		/// </summary>
		private Dictionary<string, string> _DynamicConfiguration { get; } = new Dictionary<string, string>() {
			{ "CaptureServerUploadUrl", "" },
			{ "Log-Server URL Override Configuration", "" },
			{ "Schedule-Server URL Override Configuration", "" },
			{ "DefaultGateway", null },
			{ "PrimaryDnsServer", null },
			{ "Node-Gateway URL", "" }
		};
		private string _hostName = "localhost";
		/// <summary>
		/// Keyed by the endpoint string as passed in. Relative endpoints therefore share one stamp
		/// across hosts, which is why the HostName setter clears this map.
		/// </summary>
		private ConcurrentDictionary<string, DateTime> _EndPointDataExpiresAt = new ConcurrentDictionary<string, DateTime>();

		public string HostName
		{
			get
			{
				return _hostName;
			}
			set
			{
				if (_hostName != value)
				{
					_hostName = value;
					// Changing the host reloads all settings at once and blocks until the reload
					// finishes. The fetch times are cleared first so no endpoint is skipped for
					// the new host.
					_EndPointDataExpiresAt.Clear();
					GetAllConfigurationSettings(null).GetAwaiter().GetResult();
				}
			}
		}
		public string AutoInstallPublishingServerUrl
		{
			get
			{
				return _StaticConfiguration["AutoInstallPublishingServerUrl"];
			}
		}
		public string CaptureServerInstantTestUrl
		{
			get
			{
				return _StaticConfiguration["CaptureServerInstantTestUrl"];
			}
		}
		public string CaptureServerUploadUrl
		{
			get
			{
				return _StaticConfiguration["CaptureServerUploadUrl"];
			}
		}
		public string LogServerUrl
		{
			get
			{
				return _StaticConfiguration["LogServerUrl"];
			}
		}
		public string ScheduleServerUrl
		{
			get
			{
				return _StaticConfiguration["ScheduleServerUrl"];
			}
		}
		public string CommonProxyUseNetworkSettingsFile
		{
			get
			{
				return _StaticConfiguration["CommonProxyUseNetworkSettingsFile"];
			}
		}
		public string CommonHttpProxyServerHost
		{
			get
			{
				return _StaticConfiguration["CommonHttpProxyServerHost"];
			}
		}
		public string CommonHttpProxyServerHostPort
		{
			get
			{
				return _StaticConfiguration["CommonHttpProxyServerHostPort"];
			}
		}
		public string CommonHttpProxyServerAuthUserName
		{
			get
			{
				return _StaticConfiguration["CommonHttpProxyServerAuthUserName"];
			}
		}
		public string CommonHttpProxyServerAuthPassword
		{
			get
			{
				return _StaticConfiguration["CommonHttpProxyServerAuthPassword"];
			}
		}
		public string WinHttpProxyServerHost
		{
			get
			{
				return _StaticConfiguration["WinHttpProxyServerHost"];
			}
		}
		public string WinHttpProxyServerHostPort
		{
			get
			{
				return _StaticConfiguration["WinHttpProxyServerHostPort"];
			}
		}
		public string WinHttpProxyServerAuthUserName
		{
			get
			{
				return _StaticConfiguration["WinHttpProxyServerAuthUserName"];
			}
		}
		public string WinHttpProxyServerAuthPassword
		{
			get
			{
				return _StaticConfiguration["WinHttpProxyServerAuthPassword"];
			}
		}
		public string DefaultGateway
		{
			get
			{
				return _DynamicConfiguration["DefaultGateway"];
			}
		}
		public string PrimaryDnsServer
		{
			get
			{
				return _DynamicConfiguration["PrimaryDnsServer"];
			}
		}
		public bool WeShutdownHawkSyntheticNodeService { get; set; }

		/// <summary>
		/// The monitor thread starts at once, so the settings may still hold their initial "" or
		/// null values when first read. GetDynamic then reports the static URL as not yet known.
		/// </summary>
		public HawkSyntheticNodeServiceConfig(ILoggerWrapper loggerWrapper)
		{
			_LoggerWrapper = loggerWrapper;
			MonitorAgentServiceInterlude();
		}

		/// <summary>
		/// Each *Dynamic method blocks on GetDynamic with three lookups: the static URL name, the
		/// dynamic override name, and the gateway base-URL key. Here the first two share a name but
		/// live in different dictionaries.
		/// </summary>
		public string CaptureServerUploadUrlDynamic(IErrorAccumulator errorAccumulator)
		{
			return GetDynamic(
				"CaptureServerUploadUrl",
				"CaptureServerUploadUrl",
				CommEngCaptureServerUploadBaseUrlKey,
				errorAccumulator)
				.GetAwaiter().GetResult();
		}
		public string LogServerUrlDynamic(IErrorAccumulator errorAccumulator)
		{
			return GetDynamic(
				"LogServerUrl",
				"Log-Server URL Override Configuration",
				CommEngScheduledTestResultsBaseUrlKey,
				errorAccumulator)
				.GetAwaiter().GetResult();
		}
		public string ScheduleServerUrlDynamic(IErrorAccumulator errorAccumulator)
		{
			return GetDynamic(
				"ScheduleServerUrl",
				"Schedule-Server URL Override Configuration",
				CommEngTestsQueryBaseUrlKey,
				errorAccumulator)
				.GetAwaiter().GetResult();
		}

		/// <summary>
		/// Builds a comma-separated endpoint list for one server kind. The CommEng list wins when
		/// it has entries. Otherwise the dynamic override entries are split into IP addresses,
		/// absolute URIs and host names, and the IPs and host names are placed into the static URL.
		/// The static URL is always included. The result is never empty; it is null, with an error
		/// recorded, while the static URL is not yet known.
		/// </summary>
		private async Task<string> GetDynamic(string staticName, string dynamicName, string commEngDynamicName, IErrorAccumulator errorAccumulator)
		{
			_LoggerWrapper.Info(() => $"staticName={staticName}, dynamicName={dynamicName}, commEngDynamicName={commEngDynamicName}");

			// Refreshes the overrides and "Node-Gateway URL" first, subject to the ten-second
			// window, so the steps below read current values.
			await GetConfiguration(
				_DynamicConfiguration,
				"query?name=synthetic-node-configuration&parameters=",
				_dynamicConfigurationPattern,
				errorAccumulator,
				true);

			bool commEngWorking = false;
			if (!String.IsNullOrEmpty(commEngDynamicName) && !String.IsNullOrEmpty(_DynamicConfiguration["Node-Gateway URL"]))
			{
				await GetConfiguration(
					_CommEngConfiguration,
					_DynamicConfiguration["Node-Gateway URL"] + "config",
					_commEngConfigurationPattern,
					errorAccumulator,
					true);
				commEngWorking = true;
			}

			IEnumerable<string> ipAddresses = null;
			IEnumerable<string> uris = null;
			IEnumerable<string> hostNames = null;
			// The static URL is still empty until the static settings are loaded, for example when
			// the monitor service could not be reached; then no endpoints are built.
			Uri staticUri;
			if (!Uri.TryCreate(_StaticConfiguration[staticName], UriKind.Absolute, out staticUri))
			{
				var message = new ErrorEntry()
				{
					code = (int)HttpStatusCode.InternalServerError,
					message = $"The {staticName} is not yet known from the monitor service."
				};
				_LoggerWrapper.Error(message);
				errorAccumulator.Errors.Add(message);
				return null;
			}

			_LoggerWrapper.Info(() => $"_StaticConfiguration[{staticName}] = {staticUri}");

			IEnumerable<string> commEngAddresses = null;
			if (commEngWorking && !String.IsNullOrEmpty(_CommEngConfiguration[commEngDynamicName]))
			{
				// Example: "a, b," splits to "a" and "b". Empty pieces are dropped and each piece
				// is trimmed.
				commEngAddresses = _CommEngConfiguration[commEngDynamicName].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(d => d.Trim());
				_LoggerWrapper.Info(() => "_CommEngConfiguration[" + commEngDynamicName + "] = " + _CommEngConfiguration[commEngDynamicName]);
			}
			IEnumerable<string> dynamicAddresses = null;
			// Overrides are consulted only when the gateway gave no list.
			if (commEngAddresses == null && !String.IsNullOrEmpty(_DynamicConfiguration[dynamicName]))
			{
				dynamicAddresses = _DynamicConfiguration[dynamicName].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(d => d.Trim());
				_LoggerWrapper.Info(() => "_DynamicConfiguration[" + dynamicName + "] = " + _DynamicConfiguration[dynamicName]);

				ipAddresses = GetIpAddresses(ref dynamicAddresses);
				uris = GetUris(ref dynamicAddresses);
				hostNames = GetHostNames(ref dynamicAddresses);

				// Anything left failed all three tests. It is reported with code 1 and skipped,
				// and the remaining entries are still used.
				if (dynamicAddresses != null && dynamicAddresses.Count() > 0)
				{
					var message = new ErrorEntry()
					{
						code = 1,
						message = "Warning, the following entries are malformed: " + dynamicAddresses.Aggregate((a, b) => a + ", " + b)
					};
					_LoggerWrapper.Error(message);
					errorAccumulator.Errors.Add(message);
				}
			}

			dynamicAddresses = GenerateDynamicAddresses(staticUri, ipAddresses, hostNames);
			// Absolute URIs from the overrides are added unchanged.
			UnionLists(ref dynamicAddresses, uris);

			// Null here means no override produced an entry, so the static URL stands alone.
			if (dynamicAddresses == null)
			{
				dynamicAddresses = new[] { staticUri.ToString() };
			}
			else if (!dynamicAddresses.Contains(_StaticConfiguration[staticName]))
			{
				dynamicAddresses = dynamicAddresses.Union(new[] { staticUri.ToString() });
			}

			// When the gateway list is non-empty it is returned as is, and the static URL is not
			// appended.
			IEnumerable<string> list = commEngAddresses != null && commEngAddresses.Count() > 0
				? commEngAddresses
				: dynamicAddresses;

			// Both candidate lists hold at least one entry here, so Aggregate has input. For
			// example, "a" and "b" become "a,b".
			var endpoints = list.Aggregate((a, b) => a + "," + b);

			_LoggerWrapper.Info(() => "endpoints=" + endpoints);
			return endpoints;
		}
		/// <summary>
		/// Remove all entries from dynamicAddresses that are IP addresses and return them
		/// </summary>
		/// <param name="dynamicAddresses"></param>
		/// <returns></returns>
		private IEnumerable<string> GetIpAddresses(ref IEnumerable<string> dynamicAddresses)
		{
			IPAddress ipAddress;
			// The returned query is lazy and is re-run each time it is enumerated.
			// IPAddress.TryParse accepts both IPv4 and IPv6 text.
			IEnumerable<string> ipAddresses = dynamicAddresses.Where(item => IPAddress.TryParse(item, out ipAddress));
			if (ipAddresses.Count() > 0)
			{
				_LoggerWrapper.Info(() => "ipAddresses=" + ipAddresses.Aggregate((a, b) => a + ", " + b));
				// Except also collapses duplicates among the remaining entries.
				dynamicAddresses = dynamicAddresses.Except(ipAddresses);
			}
			return ipAddresses;
		}
		/// <summary>
		/// Remove all entries from dynamicAddresses that are Uris and return them
		/// </summary>
		/// <param name="dynamicAddresses"></param>
		/// <returns></returns>
		private IEnumerable<string> GetUris(ref IEnumerable<string> dynamicAddresses)
		{
			Uri uri;
			// Only entries with a scheme pass, so a bare host name stays for GetHostNames.
			IEnumerable<string> uris = dynamicAddresses.Where(item => Uri.TryCreate(item, UriKind.Absolute, out uri));
			if (uris.Count() > 0)
			{
				_LoggerWrapper.Info(() => "uris=" + uris.Aggregate((a, b) => a + ", " + b));
				dynamicAddresses = dynamicAddresses.Except(uris);
			}
			return uris;
		}
		/// <summary>
		/// Remove all entries from dynamicAddresses that are host names and return them
		/// </summary>
		/// <param name="dynamicAddresses"></param>
		/// <returns></returns>
		private IEnumerable<string> GetHostNames(ref IEnumerable<string> dynamicAddresses)
		{
			Uri uri;
			IEnumerable<string> hostNames = dynamicAddresses.Where(item => Uri.TryCreate("http://" + item, UriKind.Absolute, out uri));
			if (hostNames.Count() > 0)
			{
				_LoggerWrapper.Info(() => "hostNames=" + hostNames.Aggregate((a, b) => a + ", " + b));
				dynamicAddresses = dynamicAddresses.Except(hostNames);
			}
			return hostNames;
		}
		/// <summary>
		/// Given a list of ipAddresses and hostNames, generate a datasource for dynamic addresses based on the given staticUri
		/// </summary>
		/// <param name="staticUri"></param>
		/// <param name="ipAddresses"></param>
		/// <param name="hostNames"></param>
		/// <returns></returns>
		private IEnumerable<string> GenerateDynamicAddresses(Uri staticUri, IEnumerable<string> ipAddresses, IEnumerable<string> hostNames)
		{
			// Returns null when neither list has entries, which GetDynamic reads as "no generated
			// addresses".
			IEnumerable<string> dynamicAddresses = null;

			IEnumerable<string> ipAddressUrls = null;

			if (ipAddresses != null && ipAddresses.Count() > 0)
			{
				// Swaps the static URL's host text for each IP address, keeping its scheme, port
				// and path.
				ipAddressUrls = ipAddresses.Select(item => staticUri.ToString().Replace(staticUri.Host, item));
			}
			UnionLists(ref dynamicAddresses, ipAddressUrls);

			IEnumerable<string> hostNameUrls = null;

			if (hostNames != null && hostNames.Count() > 0)
			{
				hostNameUrls = hostNames.Select(item => staticUri.ToString().Replace(staticUri.Host, item));
			}
			UnionLists(ref dynamicAddresses, hostNameUrls);

			_LoggerWrapper.Info(() => "dynamicAddresses=" + dynamicAddresses?.Aggregate((a, b) => a + ", " + b));

			return dynamicAddresses;
		}
		/// <summary>
		/// Leaves the target untouched when list is null or empty. The target stays null only until
		/// a non-empty list arrives, and Union drops duplicates.
		/// </summary>
		private void UnionLists(ref IEnumerable<string> dynamicAddresses, IEnumerable<string> list)
		{
			if (dynamicAddresses == null)
			{
				if (list != null && list.Count() > 0)
				{
					dynamicAddresses = list;
				}
			}
			else
			{
				if (list != null && list.Count() > 0)
				{
					dynamicAddresses = dynamicAddresses.Union(list);
				}
			}
		}

		private void Initialize()
		{
		}

		/// <summary>
		/// Order: static page, dynamic page, then "config" relative to the monitor base, each
		/// subject to its ten-second window. A null accumulator means errors are only logged.
		/// GetSystemConfiguration runs last, so its gateway and DNS values replace any read from
		/// the page.
		/// </summary>
		private async Task GetAllConfigurationSettings(IErrorAccumulator errorAccumulator)
		{
			await GetConfiguration(_StaticConfiguration, "query?name=configuration&parameters=", _staticConfigurationPattern, errorAccumulator, true);
			await GetConfiguration(_DynamicConfiguration, "query?name=synthetic-node-configuration&parameters=", _dynamicConfigurationPattern, errorAccumulator, true);
			await GetConfiguration(_CommEngConfiguration, "config", _commEngConfigurationPattern, errorAccumulator, true);
			GetSystemConfiguration();
		}

		private void MonitorAgentServiceInterlude()
		{
			// The async lambda is async void under ThreadStart. The thread ends at the first await
			// that does not complete at once, and the loop then continues on thread-pool threads.
			Thread thread = new Thread(async () =>
				{
					await MonitorAgentService();
				})
			{
				Name = "Monitor HawkSyntheticNodeService",
				Priority = ThreadPriority.BelowNormal
			};
			thread.Start();
		}
		private async Task MonitorAgentService()
		{
			while (true)
			{
				// Each cycle waits for the service, reloads every setting, finds the process,
				// waits for it to exit, and starts over.
				await OsDependentWork.WaitForServiceStarted("cpsns");
				GetAllConfigurationSettings(null).GetAwaiter().GetResult();
				Process[] snsProcesses = null;
				int count = 0;
				do
				{
					// Polls once a second. count reaches 1001 after 1001 delays, which breaks the
					// loop, and the agent then exits with code 2.
					Task.Delay(1000).Wait();
					count++;
					if (count > 1000)
					{
						break;
					}
					if (snsProcesses != null)
					{
						// Disposes the previous poll's Process objects before they are replaced.
						for (int i = 0; i < snsProcesses.Length; i++)
						{
							snsProcesses[i].Dispose();
						}
					}
					snsProcesses = OsDependentWork.GetProcessesByName(HawkSyntheticNodeService.ProcessName());
				} while (!OsDependentWork.SnsMatched(snsProcesses));
				if (count > 1000)
				{
					_LoggerWrapper.Fatal(() => "HawkSyntheticNodeService is not running");
					Environment.Exit(2);
				}
				// With no process found, the cycle restarts from the service wait.
				if (snsProcesses == null || snsProcesses.Length == 0)
				{
					continue;
				}
				// Only the first process is watched, so the others are disposed here.
				for (int i = 1; i < snsProcesses.Length; i++)
				{
					snsProcesses[i].Dispose();
				}
				using (var process = snsProcesses.First())
				{
					OsDependentWork.WaitForProcessExit(process);
				}
			}
		}

		private async Task GetConfiguration(Dictionary<string, string> dictionary, string endpoint, string pattern, IErrorAccumulator errorAccumulator, bool isHtml = true)
		{
			// GetOrAdd seeds MinValue, so the first call for an endpoint always fetches. The stamp
			// is set before the fetch, so a call made within ten seconds returns at once with the
			// stored values, even when that fetch failed or is still running.
			if (DateTime.Now < _EndPointDataExpiresAt.GetOrAdd(endpoint, _ => DateTime.MinValue))
			{
				return;
			}
			_EndPointDataExpiresAt[endpoint] = DateTime.Now.AddSeconds(DataValidityInSeconds);
			int retryCount = 0;
			int seriesTally = 0;
			int delay;
			int totalWaitTime = 0;
			bool errorReported = false;
			bool httpExceptionReported = false;
			bool socketExceptionReported = false;
			bool exceptionReported = false;
			StreamReader reader = null;
			using (var httpClient = new HttpClient())
			{
				if (!Uri.TryCreate(endpoint, UriKind.Absolute, out Uri url))
				{
					httpClient.BaseAddress = new Uri($"http://{HostName}:50120/monitorservice/web/");
				}
				httpClient.DefaultRequestHeaders.Accept.Clear();
				if (isHtml)
				{
					httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/html"));
				}
				do
				{
					// seriesTally grows by retryCount, giving delays of 0, 1, 3, 6, 10... seconds
					// before successive attempts.
					seriesTally += retryCount;
					delay = 1000 * seriesTally;
					totalWaitTime += delay;
					await Task.Delay(delay);
					try
					{
						var httpResponseMessage = await httpClient.GetAsync(endpoint);
						if (httpResponseMessage.IsSuccessStatusCode)
						{
							var stream = await httpResponseMessage.Content.ReadAsStreamAsync();
							reader = new StreamReader(stream);
						}
						else
						{
							// Each error kind has its own flag, so it is reported at most once per
							// call, not once per attempt.
							if (!errorReported)
							{
								var message = new ErrorEntry()
								{
									code = (int)HttpStatusCode.InternalServerError,
									message = $"Unable to connect to the monitor service. {httpResponseMessage.StatusCode} {httpResponseMessage.ReasonPhrase}",
								};
								errorAccumulator?.Errors.Add(message);
								_LoggerWrapper.Error(message);
								errorReported = true;
							}
						}
					}
					catch (HttpRequestException he)
					{
						if (!httpExceptionReported)
						{
							var message = new ErrorEntry()
							{
								code = (int)HttpStatusCode.InternalServerError,
								message = $"Unable to connect to the monitor service. {he.InnerException.Message}",
							};
							errorAccumulator?.Errors.Add(message);
							_LoggerWrapper.Error(message);
							httpExceptionReported = true;
						}
					}
					catch (SocketException se)
					{
						if (!socketExceptionReported)
						{
							_LoggerWrapper.Warning(() => $"Socket exception, it may be caused by HawkSyntheticNodeService not running: {se.Message}");
							socketExceptionReported = true;
						}
					}
					catch (Exception e)
					{
						if (!exceptionReported)
						{
							_LoggerWrapper.Error(() => $"Exception: {e.Message}");
							exceptionReported = true;
						}
					}
					retryCount++;
				}
				while (retryCount < MonitorServiceRetries && reader == null);
			}
			// totalWaitTime is positive only when a second attempt was made.
			if (totalWaitTime > 0)
			{
				if (reader == null)
				{
					_LoggerWrapper.Info(() => $"Failed to contact the monitor service after waiting {totalWaitTime / 1000} seconds.");
				}
				else
				{
					_LoggerWrapper.Info(() => $"Waited {totalWaitTime / 1000} seconds to receive a response from the monitor service.");
				}
			}
			// Reached after MonitorServiceRetries failures. The dictionary keeps its previous
			// values.
			if (reader == null)
			{
				var message = new ErrorEntry()
				{
					code = (int)HttpStatusCode.InternalServerError,
					message = $"Unable to connect to the monitor service after {retryCount} attempts.",
				};
				errorAccumulator?.Errors.Add(message);
				_LoggerWrapper.Error(message);
				return;
			}
			try
			{
				// The pattern always defines name and value, so Groups.Count is 3 even on lines
				// that do not match. A non-match gives name "", which is not a key in any
				// dictionary. A later line with the same name overwrites an earlier one.
				Regex regex = new Regex(pattern);
				string line;
				while ((line = await reader.ReadLineAsync()) != null)
				{
					var match = regex.Match(line);
					var name = match.Groups["name"].Value;
					if (match.Groups.Count >= 3 && dictionary.ContainsKey(name))
					{
						var value = match.Groups["value"].Value;
						// "&nbsp;" is how the status page shows an empty cell, so it is stored as
						// an empty string.
						value = value == "&nbsp;" ? "" : value;
						dictionary[name] = value;
						_LoggerWrapper.Info(() => name + " = " + value);
					}
				}
			}
			catch (Exception e)
			{
				var message = new ErrorEntry()
				{
					code = (int)HttpStatusCode.InternalServerError,
					message = $"Unable to read content from the monitor service. {e.Message}",
				};
				errorAccumulator?.Errors.Add(message);
				_LoggerWrapper.Error(message);
			}
			finally
			{
				// Runs after both success and failure, so the response stream is released before
				// returning.
				if (reader != null)
				{
					reader.Close();
					reader.Dispose();
					reader = null;
				}
			}
		}

		/// <summary>
		/// There are a coupled of scenarios in which we need to determine the default gateway itself, both for IPv4 and IPv6.
		/// The case which takes precendence (IPv4 or IPv6) is unimportant.
		/// Note that this is "the" default gateway for the system, the internet gateway specifically in support of the agents.
		/// Any applications which exist to cover remote networks will exist on other systems.
		/// </summary>
		private void GetSystemConfiguration()
		{
			// Collects gateways from interfaces that are up and are not loopback. The first IPv4
			// gateway is preferred, with the first IPv6 one as fallback.
			IEnumerable<GatewayIPAddressInformation> gateways =
				from e in NetworkInterface.GetAllNetworkInterfaces()
				where ((e.OperationalStatus == OperationalStatus.Up) && (e.NetworkInterfaceType != NetworkInterfaceType.Loopback))
				from g in e.GetIPProperties().GatewayAddresses
				select g;
			GatewayIPAddressInformation gateway = gateways.FirstOrDefault(g => g.Address.AddressFamily == AddressFamily.InterNetwork);
			if (gateway is null)
			{
				gateway = gateways.FirstOrDefault(g => g.Address.AddressFamily == AddressFamily.InterNetworkV6);
			}
			if (gateway is null)
			{
				_LoggerWrapper.Warning(() => $"No operational/non-loopback IPv4 or IPv6 default gateway found! Cannot assign one to the Dynamic Configuration.");
			}
			else
			{
				_LoggerWrapper.Debug(() => $"DefaultGateway={gateway.Address}");
				_DynamicConfiguration["DefaultGateway"] = $"http://{gateway.Address}";
			}

			// The DNS server is chosen the same way, and the early return on failure comes only
			// after the gateway has been handled.
			IEnumerable<IPAddress> servers =
				from e in NetworkInterface.GetAllNetworkInterfaces()
				where ((e.OperationalStatus == OperationalStatus.Up) && (e.NetworkInterfaceType != NetworkInterfaceType.Loopback))
				from i in e.GetIPProperties().DnsAddresses
				select i;
			IPAddress primaryDnsServer = servers.FirstOrDefault(i => i.AddressFamily == AddressFamily.InterNetwork);
			if (primaryDnsServer is null)
			{
				primaryDnsServer = servers.FirstOrDefault(i => i.AddressFamily == AddressFamily.InterNetworkV6);
			}
			if (primaryDnsServer is null)
			{
				_LoggerWrapper.Warning(() => $"No operational/non-loopback IPv4 or IPv6 primaryDnsServer found! Cannot assign one to the Dynamic Configuration.");
				return;
			}
			_LoggerWrapper.Debug(() => $"PrimaryDnsServer={primaryDnsServer}");
			_DynamicConfiguration["PrimaryDnsServer"] = $"http://{primaryDnsServer}";
		}
	}
}
