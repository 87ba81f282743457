using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Restricted;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal;

/// <summary>
/// Contains the MivoRia Agent Legacy ASN lookup class.
/// </summary>
internal class AsnLookupJob : Job, IMonitorQuery
{
	#region Member Data, Properties and Constructors

	/// <summary>
	/// String that denotes that this node is in a comment.
	/// </summary>
	private const string AsnResponseLinePrefix = "%";

	/// <summary>
	/// The ASN/CIDR separator.
	/// </summary>
	private const char AsnStringSeparator = '|';

	/// <summary>
	/// The ASN/list separator.
	/// </summary>
	private const string AsnListSeparator = ",";

	/// <summary>
	/// Specifies the #-of-CIDR-parts.
	/// </summary>
	private const byte NumberOfCidrParts = 2;

	/// <summary>
	/// Specifies whether the ASN lookup job is active.
	/// </summary>
	private const string ParameterIsActive = "AsnLookupIsActive";

	/// <summary>
	/// Specifies whether the ASN lookup job is active.
	/// </summary>
	private const string ParameterIsActiveDescription = "If set, then the ASN lookup job will be activated.";

	/// <summary>
	/// Specifies whether the ASN lookup job is active.
	/// </summary>
	private const bool ParameterIsActiveDefault = true;

	/// <summary>
	/// Specifies the ASN lookup results maximum age.
	/// </summary>
	private const string ParameterMaxCacheAgeSec = "AsnLookupMaxCacheAgeSec";

	/// <summary>
	/// Specifies the ASN lookup results maximum age.
	/// </summary>
	private const string ParameterMaxCacheAgeSecDescription = "Specifies the max-#-of-seconds to cache ASN lookup results by IP-address.";

	/// <summary>
	/// Specifies the ASN lookup port.
	/// </summary>
	private const string ParameterPort = "AsnLookupPort";

	/// <summary>
	/// Specifies the ASN lookup port.
	/// </summary>
	private const string ParameterPortDescription = "Specifies the ASN lookup port.";

	/// <summary>
	/// Specifies the ASN lookup timeout msec.
	/// </summary>
	private const string ParameterTimeoutMSec = "AsnLookupTimeoutMSec";

	/// <summary>
	/// Specifies the ASN lookup timeout msec.
	/// </summary>
	private const string ParameterTimeoutMSecDescription = "Specifies the ASN lookup timeout (msec).";

	/// <summary>
	/// Specifies the whois server.
	/// </summary>
	private const string ParameterWhoisServer = "AsnLookupWhoisServer";

	/// <summary>
	/// Specifies the whois server.
	/// </summary>
	private const string ParameterWhoisServerDescription = "Specifies the 'RISwhois' server to use for ASN lookups.";

	/// <summary>
	/// Specifies the whois server.
	/// </summary>
	private const string ParameterWhoisServerDefault = "riswhois.ripe.net";

	/// <summary>
	/// The IP-address to use in GetMonitorResults -OR- SignalMonitorQuery.
	/// </summary>
	private const string MonitorParameterIP = "ip";

	/// <summary>
	/// Specifies the DNS Trace types that the ASN Lookup supports.
	/// </summary>
	private static readonly IReadOnlyList<AvailableDnsTraceType> SupportedDnsTraceTypes = new List<AvailableDnsTraceType> { AvailableDnsTraceType.DnsA, AvailableDnsTraceType.DnsAaaa, AvailableDnsTraceType.DnsNs };

	/// <summary>
	/// Specifies the ASN, CIDR NewLine separator.
	/// </summary>
	private static readonly char[] NewLineSeparator = { '\n' };

	/// <summary>
	/// Specifies the ASN, CIDR tab separator.
	/// </summary>
	private static readonly char[] TabSeparator = { '\t' };

	/// <summary>
	/// Specifies the ASN, CIDR (ie. ASN/CIDR pair) separator.
	/// </summary>
	private static readonly char[] AsnSeparator = { '/' };

	/// <summary>
	/// Specifies the <see cref="ParameterMaxCacheAgeSec" /> limits (seconds).
	/// </summary>
	private static readonly ConfigParameterIntegerLimits ParameterMaxCacheAgeSecLimits = new ConfigParameterIntegerLimits(3600, 600, 86400);

	/// <summary>
	/// Specifies the <see cref="ParameterPort" /> limits (port for 'whois').
	/// </summary>
	private static readonly ConfigParameterIntegerLimits ParameterPortLimits = new ConfigParameterIntegerLimits(43, 43, ushort.MaxValue);

	/// <summary>
	/// Specifies the <see cref="ParameterTimeoutMSec" /> limits (msec).
	/// </summary>
	private static readonly ConfigParameterIntegerLimits ParameterTimeoutMSecLimits = new ConfigParameterIntegerLimits(10000, 1000, 30000);

	/// <summary>
	/// Regex to extract ASN and the associated prefix value.
	/// </summary>
	private static readonly Regex RegexAsnValue = new Regex(@"^(\d+)\s+(\S+)", RegexOptions.Compiled);

	/// <summary>
	/// Regex (RISwhois supports multiple pairs) to extract ASNs and the associated prefix value.
	/// </summary>
	private static readonly Regex RegexMulipleAsnValue = new Regex(@"^(\d+\/\d+)\s+(\S+)", RegexOptions.Compiled);

	/// <summary>
	/// Provides thread-safety.
	/// </summary>
	private static object _lockObject = new object();

	/// <summary>
	/// Determines whether or not to use <see cref="AsnLookupJob" />.
	/// </summary>
	private static bool _isActive = ParameterIsActiveDefault;

	/// <summary>
	/// The max #-of-seconds that validate ASN lookup results.
	/// </summary>
	private static int _maxCacheAgeSec = ParameterMaxCacheAgeSecLimits.DefaultInt;

	/// <summary>
	/// The port to use for lookups.
	/// </summary>
	private static int _port = ParameterPortLimits.DefaultInt;

	/// <summary>
	/// The WHOIS server.
	/// </summary>
	private static string _whoisServer = ParameterWhoisServerDefault;

	/// <summary>
	/// Lookup timeout value in #-of-milliseconds.
	/// </summary>
	private static int _timeoutMSec = ParameterTimeoutMSecLimits.DefaultInt;

	/// <summary>
	/// Maintains in-memory cache of IP-address ASN query results. 
	/// </summary>
	private Dictionary<IPAddress, AsnLookupData> _dictionaryCache = new Dictionary<IPAddress, AsnLookupData>(10001);

	/// <summary>
	/// Gets the singleton instance of the ASN lookup utility (will be null if not initialized).
	/// </summary>
	/// <value>
	/// The instance.
	/// </value>
	public static AsnLookupJob Instance
	{
		get
		{
			lock (_lockObject) { return _instance; }
		}
	}

	/// <summary>
	/// Gets a value indicating whether this instance is active.
	/// </summary>
	/// <value>
	///   <c>true</c> if this instance is active; otherwise, <c>false</c>.
	/// </value>
	public static bool IsActive
	{
		get { return _isActive; }
	}

	/// <summary>
	/// Gets the ILogger instance associated with this job.
	/// </summary>
	/// <value>
	/// The logger.
	/// </value>
	private static ILogger Logger { get; set; }

	/// <summary>Static instance of this class.</summary>
	private static AsnLookupJob _instance = null;

	#endregion Member Data, Properties and Constructors

	#region Configuration Parameter and Initializers

	/// <summary>
	/// Adds the <see cref="AsnLookupJob" /> parameters.
	/// </summary>
	/// <param name="parameters">The parameters.</param>
	public static void AddParameters(ConfigParameterContainer parameters)
	{
		ConfigParameter param = null;
		param = new ConfigParameter(ParameterIsActive, ParameterIsActiveDescription, ParameterIsActiveDefault);
		param.OnSetValue += new EventHandler(param_OnSetValueIsActive);
		parameters.Add(param);

		param = new ConfigParameter(ParameterMaxCacheAgeSec, ParameterMaxCacheAgeSecDescription, ParameterMaxCacheAgeSecLimits);
		param.OnSetValue += new EventHandler(param_OnSetValueMaxCacheAgeSec);
		parameters.Add(param);

		param = new ConfigParameter(ParameterPort, ParameterPortDescription, ParameterPortLimits);
		param.OnSetValue += new EventHandler(param_OnSetValuePort);
		parameters.Add(param);

		param = new ConfigParameter(ParameterTimeoutMSec, ParameterTimeoutMSecDescription, ParameterTimeoutMSecLimits);
		param.OnSetValue += new EventHandler(param_OnSetValueTimeoutMSec);
		parameters.Add(param);

		param = new ConfigParameter(ParameterWhoisServer, ParameterWhoisServerDescription, ParameterWhoisServerDefault);
		param.OnSetValue += new EventHandler(param_OnSetValueWhoisServer);
		parameters.Add(param);
	}

	/// <summary>
	/// Initializes the singleton instance and assigns the specified logger.
	/// </summary>
	/// <param name="logger">The logger.</param>
	/// <returns>The singleton instance.</returns>
	public static AsnLookupJob Init(ILogger logger)
	{
		AsnLookupJob result = Init();
		// Log is assigned after construction. The static Logger keeps the value Log had when the
		// constructor ran.
		result.Log = logger;
		return result;
	}

	/// <summary>
	/// Initializes the singleton instance and registers it as a monitor query.
	/// </summary>
	/// <returns>The singleton instance.</returns>
	public static AsnLookupJob Init()
	{
		lock (_lockObject)
		{
			// Only one instance may exist. A second Init call throws rather than returning the
			// existing one.
			if (_instance == null)
			{
				_instance = new AsnLookupJob();
				// Registration happens under the same lock, so the monitor is added exactly once.
				MivoRia.Common.Core.Monitor.MonitorQuerySingleton.Instance.Add(_instance);
			}
			else
			{
				throw new InvalidOperationException($"The 'AsnLookupJob' was already instantiated.");
			}

			return _instance;
		}
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="AsnLookupJob" /> class.
	/// </summary>
	private AsnLookupJob()
		: base(false, System.Threading.ThreadPriority.BelowNormal)
	{
		// Static Logger is used by the static helpers, which may run without an instance.
		AsnLookupJob.Logger = this.Log;
	}

	/// <summary>Param_s the on set value is active.</summary>
	/// <param name="sender">The sender.</param>
	/// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
	private static void param_OnSetValueIsActive(object sender, EventArgs e)
	{
		ConfigParameter param = sender as ConfigParameter;
		_isActive = param.ValueBool;
	}

	/// <summary>
	/// Param_s the on set value max cache age sec.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
	private static void param_OnSetValueMaxCacheAgeSec(object sender, EventArgs e)
	{
		ConfigParameter param = sender as ConfigParameter;
		_maxCacheAgeSec = param.ValueInt;
	}

	/// <summary>
	/// Param_s the on set value whois server.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
	private static void param_OnSetValueWhoisServer(object sender, EventArgs e)
	{
		ConfigParameter param = sender as ConfigParameter;
		_whoisServer = param.ValueString;
	}

	/// <summary>
	/// Param_s the on set value timeout msec.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
	private static void param_OnSetValueTimeoutMSec(object sender, EventArgs e)
	{
		ConfigParameter param = sender as ConfigParameter;
		_timeoutMSec = param.ValueInt;
	}

	/// <summary>
	/// Param_s the on set value port the port to use for lookups.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
	private static void param_OnSetValuePort(object sender, EventArgs e)
	{
		ConfigParameter param = sender as ConfigParameter;
		_port = param.ValueInt;
	}

	#endregion Configuration Parameter and Initializers

	#region Internal Data Dictionary methods

	/// <summary>
	/// Gets or sets the <see cref="AsnLookupData" /> query result s information with the
	/// specified address.
	/// </summary>
	/// <value>
	/// The <see cref="AsnLookupData" /> query result s information.
	/// </value>
	/// <param name="addr">The addr.</param>
	/// <returns>if addr exists in the cache; otherwise "getter = null" and "setter = no-op".</returns>
	private AsnLookupData this[IPAddress addr]
	{
		get
		{
			AsnLookupData result = null;

			lock (_lockObject)
			{
				// Returns null when the address is not cached.
				_dictionaryCache.TryGetValue(addr, out result);
			}

			return result;
		}

		set
		{
			lock (_lockObject)
			{
				// Replaces any existing entry for the address, which resets its age.
				_dictionaryCache[addr] = value;
			}
		}
	}

	#endregion Internal Data Dictionary methods

	#region Implement Job abstract class

	/// <summary>
	/// Execute Job.
	/// </summary>
	/// <returns>
	/// true if successful; false if not.
	/// </returns>
	public override bool DoWork()
	{
		// Each run only expires cache entries; lookups happen on the caller's thread.
		DoCleanup();
		return true;
	}

	#endregion Implement Job abstract class

	#region Implement IMonitorQuery interface

	/// <summary>
	/// Gets this monitor's name.
	/// </summary>
	public string MonitorName
	{
		get { return "asn-lookup"; }
	}

	/// <summary>
	/// Gets this monitor's description.
	/// </summary>
	public string MonitorDescription
	{
		get { return "Displays the current #-of-IP-addresses cached in memory with ASN values.<br/>Use the 'ip' to lookup a specific cached IP address."; }
	}

	/// <summary>
	/// Gets the #-of-IP-addresses that have been cached with ASN values.
	/// </summary>
	public int Count
	{
		get { lock (_lockObject) { return _dictionaryCache.Count; } }
	}

	/// <summary>
	/// Gets the monitor results using the specified parameters.
	/// </summary>
	/// <param name="parameters">The query parameters.</param>
	/// <param name="responseContext">Provides a container for sharing information about the request and the response.</param>
	/// <returns>string result.</returns>
	public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
	{
		HtmlWriter result = new HtmlWriter();
		MonitorFormat format = MonitorFormat.Default;

		// Get the IP-address ASN details, if specified...
		IPAddress addr = null;
		string input;
		AsnLookupData asnData = null;

		// The "ip" parameter is optional. An unparsable or uncached address shows only the count.
		if (parameters != null && parameters.Count > 0)
		{
			// Are the construction parameters valid?...
			if (parameters.TryGetValue(MonitorParameterIP, out input))
			{
				if (IPAddress.TryParse(input, out addr))
				{
					// Use this ASN data...
					asnData = this[addr];
				}
			}
		}

		// Write the header...
		result.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, (MonitorName + ((asnData == null)
			? string.Empty
			: string.Format(CultureInfo.InvariantCulture, "{0}={1}", MonitorParameterIP, addr)))));
		result.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(format));
		result.TableKeyValueRecord("Count", Count);
		result.TableEnd();

		// Details are shown only for a cached address; the title names the ip only in that case.
		if (asnData != null)
		{
			result.Hr(2);
			result.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, asnData));
		}

		result.BodyEndHtmlEnd();
		return result.ToString();
	}

	#endregion Implement IMonitorQuery interface

	#region Misc methods

	/// <summary>
	/// Remove cached entries older than configured max cache age.
	/// </summary>
	public void DoCleanup()
	{
		LoggerTimer timer = new LoggerTimer(this.Log);

		// Collect the expired IP-addresses...
		LinkedList<IPAddress> list = new LinkedList<IPAddress>();
		DateTime dateTime = timer.UtcStartTime;

		// Expired keys are collected in one lock and removed in a second. An entry refreshed
		// between the two phases is still removed and is fetched again on its next lookup.
		lock (_lockObject)
		{
			foreach (KeyValuePair<IPAddress, AsnLookupData> kvp in _dictionaryCache)
			{
				TimeSpan ts = (dateTime - kvp.Value.LookupTimeUtc);

				// Entries at or beyond the max age are expired. The default is 3600 s, within
				// limits of 600 to 86400 s.
				if (ts.TotalSeconds >= _maxCacheAgeSec)
					list.AddLast(kvp.Key);
			}
		}

		if (list.Count > 0)
		{
			timer.Counter = list.Count;

			lock (_lockObject)
			{
				foreach (IPAddress addr in list)
				{
					_dictionaryCache.Remove(addr);
				}
			}
		}

		// The timer is stopped, and so reports, only when something was actually removed.
		if (0 < timer.Counter)
			timer.Stop();
	}

	/// <summary>
	/// Used to determine the ASN data for an IP Address using 'RISwhois'.
	/// </summary>
	/// <param name="listAddresses">List of IP-address to find ASN values.</param>
	/// <returns>
	/// Data for the current BGP Prefix routing table entry corresponding to the IP-address.
	/// </returns>
	private static IDictionary<IPAddress, Tuple<List<uint>, string>> AsnLookup(IReadOnlyList<IPAddress> listAddresses)
	{
		// With no instance, nothing is read from or written to the cache, and every address is
		// queried.
		AsnLookupJob job = Instance;    // Could be 'null'...
		int length = listAddresses.Count;
		// Capacity is sized at about twice the input count plus one.
		Dictionary<IPAddress, Tuple<List<uint>, string>> dictionaryResult = new Dictionary<IPAddress, Tuple<List<uint>, string>>(1 + (2 * length));
		List<IPAddress> listQuery = new List<IPAddress>(length);

		// Build up IP-address list of IP-addresses that are already cached (if possible)...
		StringBuilder logMessage = new StringBuilder();
		if (job != null)
		{
			logMessage.AppendLine("Cached ASN Information");
			for (int i = 0; i < length; ++i)
			{
				IPAddress addr = listAddresses[i];
				AsnLookupData asnData = job[addr];

				if (asnData != null)
				{
					dictionaryResult[addr] = Tuple.Create(asnData.AsnValues, asnData.Prefix);
					AppendLog(logMessage, addr, asnData.Prefix, asnData.AsnValues);
				}
				else
					listQuery.Add(addr);
			}
		}
		else
		{
			for (int i = 0; i < length; ++i)
			{
				listQuery.Add(listAddresses[i]);
			}
		}

		// Determine if all the IP-addresses still need to be queried...
		int lengthQuery = listQuery.Count;
		// Everything was served from the cache, so no network round trip is made.
		if (lengthQuery == 0)
			return dictionaryResult;

		// Lookup time of the queried ASN information...
		DateTime dateTime = System.DateTime.UtcNow;

		string rawData = QueryAsnData(listQuery);
		// An empty or whitespace response yields no new entries. Addresses that were not cached
		// are then simply absent from the result.
		if (!String.IsNullOrWhiteSpace(rawData))
		{
			Dictionary<string, List<uint>> dictionaryCidrToAsn = new Dictionary<string, List<uint>>(1 + (2 * length));
			dictionaryCidrToAsn = ExtractAsnFromRawText(rawData);

			if (dictionaryCidrToAsn.Count > 0)
			{
				logMessage.AppendLine("Queried ASN Information");
				RestrictedIPData restrictedIPData = new RestrictedIPData();
				foreach (KeyValuePair<string, List<uint>> kvp in dictionaryCidrToAsn)
				{
					string cidr = kvp.Key;
					List<uint> asnValues = kvp.Value;
					// The second argument is passed as true. If the prefix cannot be parsed,
					// Address stays null and the prefix is skipped.
					restrictedIPData.Parse(cidr, true);
					if (restrictedIPData.Address == null)
						continue;

					// Walks the still-unmatched addresses for each prefix. A match is removed with
					// RemoveAt(i--), so the loop re-reads the element that shifts into slot i and
					// no address is skipped.
					for (int i = 0; i < lengthQuery; ++i)
					{
						IPAddress addr = listQuery[i];
						if (restrictedIPData.IsMatch(addr))
						{
							dictionaryResult[addr] = Tuple.Create(asnValues, cidr);
							AppendLog(logMessage, addr, cidr, asnValues);

							// Are we DONE?...
							listQuery.RemoveAt(i--);
							--lengthQuery;

							// If we have a 'job' instance, then cache these ASN values...
							if (job != null)
								job[addr] = new AsnLookupData(addr, asnValues, dateTime, cidr);
						}
					}
				}
			}
		}
		// A single debug entry covers both the cached and the queried sections.
		Logger?.Debug($"{logMessage}");
		return dictionaryResult;
	}

	/// <summary>
	/// Logs the ASN lookup data.
	/// </summary>
	/// <param name="logMessage">Contains ASN data log</param>
	/// <param name="addr">IP address</param>
	/// <param name="cidr">The matches prefix</param>
	/// <param name="asNumbers">List of ASN values</param>
	private static void AppendLog(StringBuilder logMessage, IPAddress addr, string cidr, List<uint> asNumbers)
	{
		logMessage.AppendLine($"Address: {addr}, Prefix: {cidr}, ASNs: {string.Join(",", asNumbers)}");
	}

	/// <summary>
	/// Assigns the router host data.
	/// </summary>
	/// <param name="checkForRouterHostData">if set to <c>true</c> [check for router host data].</param>
	/// <param name="probeGroupList">The probe group list.</param>
	private static void AssignRouterHostData(bool checkForRouterHostData, IReadOnlyList<PingProbeGroupData> probeGroupList)
	{
		FeederRouterHostJob routerHostJob = (checkForRouterHostData)
			? FeederRouterHostJob.Instance
			: null;
		List<Tuple<PingProbeGroupData, FeederRouterHost>> listProbeRouterMap = null;

		if (routerHostJob != null)
		{
			listProbeRouterMap = probeGroupList
				.Where(probeGroup => (probeGroup.Address.HasValue))
				.Select(probeGroup => Tuple.Create(probeGroup, routerHostJob.Find(probeGroup.HostName, probeGroup.Address.Value.ToIPAddressObject())))
				.Where(probeRouterHostMap => (probeRouterHostMap.Item2 != null))
				.ToList();
		}

		if (listProbeRouterMap != null && listProbeRouterMap.Count > 0)
			listProbeRouterMap.ForEach(probeFeederHostMap => probeFeederHostMap.Item1.AssignRouterHostData(probeFeederHostMap.Item2));
	}

	/// <summary>
	/// Assigns the ASN values based on each 'TraceRouteData' IP-address.
	/// </summary>
	/// <param name="traceRoute">The trace route.</param>
	/// <param name="checkForRouterHostData">if set to <c>true</c> [check for router host data].</param>
	public static void AssignAsnValues(TraceRouteData traceRoute, bool checkForRouterHostData)
	{
		IReadOnlyList<PingData> listTraceRouteGroups = traceRoute.ListPingReplyData;
		// Nothing to do when there is at most one hop and no destination ping.
		if (listTraceRouteGroups.Count <= 1 && traceRoute.DestinationPing == null)
			return;

		PingData pingDestination = traceRoute.DestinationPing;
		IPAddress ipAddressDestination = null;
		IReadOnlyList<PingProbeGroupData> listProbeGroupDestination = new List<PingProbeGroupData>();
		if (pingDestination != null)
		{
			ipAddressDestination = pingDestination.Address;
			listProbeGroupDestination = pingDestination.ProbeContainer?.ListProbeGroups?.Where(pingProbeGroupData => pingProbeGroupData != null).ToList() ?? listProbeGroupDestination;
		}

		IReadOnlyList<PingProbeGroupData> listProbeGroups = listTraceRouteGroups.Where(hops => hops.ProbeContainer?.ListProbeGroups?.Count > 0).SelectMany(pingData => pingData.ProbeContainer.ListProbeGroups).ToList();
		// The destination may be null. It is appended and then filtered out, and Distinct ensures
		// each address is queried once even if it appears at several hops.
		IReadOnlyList<IPAddress> listAddresses = listProbeGroups
			.Where(probeGroup => probeGroup.Address.HasValue)
			.Select(probeGroup => probeGroup.Address.Value.ToIPAddressObject())
			.Append(ipAddressDestination)
			.Where(ip => ip != null)
			.Distinct()
			.ToList();

		// Router host data is assigned whether or not any ASN lookup follows.
		AssignRouterHostData(checkForRouterHostData, listProbeGroups);
		// Let's do this if and only if we queried for something...
		if (0 < listAddresses.Count)
		{
			IDictionary<IPAddress, Tuple<List<uint>, string>> dictionaryIpToAsn = AsnLookup(listAddresses);
			MapAsnToPingProbeGroup(listProbeGroups, dictionaryIpToAsn);
			// Destination probe groups are mapped separately, because they are not part of the hop
			// list.
			MapAsnToPingProbeGroup(listProbeGroupDestination, dictionaryIpToAsn);
		}
	}

	/// <summary>
	/// Assigns the ASN values based on the IP-addresses in the DNS trace results.
	/// </summary>
	/// <param name="dnsData">The DNS data.</param>
	public static void AssignAsnValues(DnsTraceData dnsData)
	{
		IReadOnlyList<IPAddress> listAddresses = ExtractIpAddressFromDnsResults(dnsData);
		if (listAddresses.Count > 0)
		{
			IDictionary<IPAddress, Tuple<List<uint>, string>> dictionaryIpToAsn = AsnLookup(listAddresses);
			MapAsnToDnsResults(dnsData, dictionaryIpToAsn);
		}
	}

	/// <summary>
	/// Extract all the addresses from the DNS Answers section.
	/// </summary>
	/// <param name="answers">The answers.</param>
	/// <returns></returns>
	private static IReadOnlyList<IPAddress> ExtractAddress(IReadOnlyList<DnsTraceResponseRecordAnswer> answers)
	{
		var address = IPAddress.None;
		var result = answers.Where(answer => answer != null && SupportedDnsTraceTypes.Contains(answer.DnsType) && IPAddress.TryParse(answer.Info, out address)).Select(_ => address).Distinct().Where(ip => !Equals(ip, IPAddress.None)).ToList();
		return result;
	}

	/// <summary>
	/// Extract ASN from raw text.
	/// </summary>
	/// <param name="rawData">The raw data.</param>
	/// <returns></returns>
	private static Dictionary<string, List<uint>> ExtractAsnFromRawText(string rawData)
	{
		Dictionary<string, List<uint>> dictionaryCidrToAsns = new Dictionary<string, List<uint>>();

		if (!string.IsNullOrWhiteSpace(rawData))
		{
			string[] lines = rawData.Split(NewLineSeparator, StringSplitOptions.RemoveEmptyEntries);
			if (lines.Length > 0)
			{
				// Lines starting with "%" are server comments and carry no ASN data.
				List<string> listLines = lines.Where(line => !line.StartsWith(AsnResponseLinePrefix)).ToList();
				listLines.ForEach(x =>
				{
					string[] line = x.Split(TabSeparator, StringSplitOptions.RemoveEmptyEntries);
					if (line.Length > 1)
					{
						string asns = line[0];
						string cidr = line[1];
						string[] asnList = asns.Split(AsnSeparator, StringSplitOptions.RemoveEmptyEntries);
						List<uint> listAsns = new List<uint>();

						if (asnList.Length > 0)
						{
							foreach (string asn in asnList)
							{
								// Non-numeric ASN parts are skipped. A line whose parts are all
								// non-numeric adds nothing.
								if (uint.TryParse(asn, out var foundAsn))
								{
									listAsns.Add(foundAsn);
								}
							}
						}

						if (listAsns.Count > 0)
						{
							// The same prefix can appear on several lines; their ASN lists are
							// merged and de-duplicated.
							if (dictionaryCidrToAsns.TryGetValue(cidr, out List<uint> existingAsn))
							{
								existingAsn.AddRange(listAsns);
								dictionaryCidrToAsns[cidr] = existingAsn.Distinct().ToList();
							}
							else
								dictionaryCidrToAsns[cidr] = listAsns;
						}
					}
				});
			}
		}

		return SortDictionaryInOrderOfPrefixMaskedBits(dictionaryCidrToAsns);
	}

	/// <summary>
	/// Extract IP Address from DNS query and response,
	/// then query for ASNs from the "A, AAAA, and NS" responses.
	/// </summary>
	/// <param name="dnsData">DnsTraceResponseRecordAnswer.</param>
	/// <returns></returns>
	private static IReadOnlyList<IPAddress> ExtractIpAddressFromDnsResults(DnsTraceData dnsData)
	{
		// extract only the A, AAAA, NS records, to gather the ASNs...
		IReadOnlyList<DnsTraceResponseRecordAnswer> answers = GetDnsTraceResponseRecordAnswers(dnsData);

		//Grab the IntIp and call the ASN lookup on this...
		IReadOnlyList<IPAddress> resultAddress = ExtractAddress(answers);
		return resultAddress;
	}

	/// <summary>
	/// Gets the DNS trace response record answers.
	/// </summary>
	/// <param name="dnsData">The DNS data.</param>
	/// <returns></returns>
	private static IReadOnlyList<DnsTraceResponseRecordAnswer> GetDnsTraceResponseRecordAnswers(DnsTraceData dnsData)
	{
		List<DnsTraceResponseRecordAnswer> answers = new List<DnsTraceResponseRecordAnswer>();
		// Returns an empty list when dnsData or its levels are null. Answers are listed first,
		// then additionals.
		IEnumerable<DnsTraceResponseData> responses = dnsData?.ListLevelsAll
			?.SelectMany(level => level.ListGroups)
			.Where(groups => (groups != null) && (groups.ResponseData != null))
			.Select(response => response.ResponseData);

		if (responses != null)
		{
			answers.AddRange(responses
			.Where(response => response?.ListAnswers != null)
			.SelectMany(answers => answers?.ListAnswers)
			.ToList());

			answers.AddRange(responses
			.Where(response => response?.ListAdditionals != null)
			.SelectMany(additionals => additionals?.ListAdditionals)
			.ToList());
		}

		return answers;
	}

	/// <summary>
	/// Maps the ASN to DNS results.
	/// </summary>
	/// <param name="dnsData">The DNS data.</param>
	/// <param name="dictionaryIpToAsn">The dictionary ip to asn.</param>
	private static void MapAsnToDnsResults(DnsTraceData dnsData, IDictionary<IPAddress, Tuple<List<uint>, string>> dictionaryIpToAsn)
	{
		if (dictionaryIpToAsn.Count > 0)
		{
			IReadOnlyList<DnsTraceResponseRecordAnswer> answers = GetDnsTraceResponseRecordAnswers(dnsData);
			MapDnsTraceResponseRecordAnswer(answers, dictionaryIpToAsn);
		}
	}

	/// <summary>
	/// Maps the ASN to ping probe group.
	/// </summary>
	/// <param name="probeGroupList">The probe group list.</param>
	/// <param name="dictionaryIpToAsn">The dictionary ip to asn.</param>
	private static void MapAsnToPingProbeGroup(IReadOnlyList<PingProbeGroupData> probeGroupList, IDictionary<IPAddress, Tuple<List<uint>, string>> dictionaryIpToAsn)
	{
		if (dictionaryIpToAsn.Count > 0 && probeGroupList != null)
		{
			foreach (PingProbeGroupData probe in probeGroupList)
			{
				// Probe groups without an address, or whose address got no result, are left
				// unchanged.
				if (probe.Address.HasValue && dictionaryIpToAsn.TryGetValue(probe.Address.Value.ToIPAddressObject(), out var result))
				{
					// ASNs are added one by one through AddAsn rather than by storing the shared
					// list.
					result.Item1.ForEach(asn => probe.AddAsn(asn));
					probe.MatchedPrefix = result.Item2;
				}
			}
		}
	}

	/// <summary>
	/// Maps the DNS trace response record answer.
	/// </summary>
	/// <param name="answers">The answers.</param>
	/// <param name="dictionaryIpToAsn">The dictionary ip to asn.</param>
	private static void MapDnsTraceResponseRecordAnswer(IReadOnlyList<DnsTraceResponseRecordAnswer> answers, IDictionary<IPAddress, Tuple<List<uint>, string>> dictionaryIpToAsn)
	{
		if (answers != null && answers.Count > 0)
		{
			Tuple<List<uint>, string> asnCidr = null;
			// Same captured-variable pattern: asnCidr is set by TryGetValue inside the predicate
			// and read in the loop body for that same item. This relies on Where yielding each
			// item before evaluating the next.
			foreach (var item in answers.Where(answer => answer != null && SupportedDnsTraceTypes.Contains(answer.DnsType) && IPAddress.TryParse(answer.Info, out IPAddress address) && dictionaryIpToAsn.TryGetValue(address, out asnCidr)))
			{
				// Stores the shared list from the lookup result, not a copy.
				item.ListAsnValues = asnCidr?.Item1;
			}
		}
	}

	/// <summary>
	/// Queries the ASN data.
	/// </summary>
	/// <param name="ipAddresses">The ip addresses.</param>
	/// <returns></returns>
	private static string QueryAsnData(List<IPAddress> ipAddresses)
	{
		byte[] bytes = new byte[1024];
		StringBuilder stringBuilder = new StringBuilder();

		try
		{
			// The address list is sent in one request, one address per line. Each line ends in
			// '\n' so the server reads one entry per line.
			stringBuilder.Append("-F -M -k\n");
			for (int i = 0; i < ipAddresses.Count; i++)
			{
				IPAddress addr = ipAddresses[i];
				stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}\n", addr);
			}
			// Closing line of the request, sent after the last address.
			stringBuilder.Append("-k\n");
			//Append logging ...
			Logger?.Debug($"WhoIs Query: {stringBuilder}");

			byte[] writebuffer = Encoding.UTF8.GetBytes(stringBuilder.ToString());

			// Connect and marshal data...
			using (TcpClient tcpClient = new TcpClient())
			{
				// These timeouts bound each individual send and receive, not the whole exchange.
				// Connect is not limited by them.
				tcpClient.SendTimeout = _timeoutMSec;
				tcpClient.ReceiveTimeout = _timeoutMSec;
				tcpClient.Connect(_whoisServer, _port);

				using (NetworkStream networkStream = tcpClient.GetStream())
				{
					networkStream.Write(writebuffer, 0, writebuffer.Length);
					// Reuses the builder that held the request, so from here on it accumulates
					// only the response.
					stringBuilder.Clear();

					while (true)
					{
						// The loop ends only when the server closes its side (Read returns 0). A
						// receive timeout throws instead and is caught below.
						int numberOfBytesRead = networkStream.Read(bytes, 0, bytes.Length);
						if (numberOfBytesRead > 0)
							stringBuilder.Append(Encoding.UTF8.GetString(bytes, 0, numberOfBytesRead));
						else
							break;
					}

					networkStream.Close();
				}

				tcpClient.Close();
				//Append logging ...
				Logger?.Debug($"WhoIs Response: {stringBuilder}");
			}
		}
		catch (Exception ex)
		{
			// Every failure is logged and swallowed; callers see whatever text the builder holds
			// at that point.
			Logger?.Warn("AsnLookupUtility.Lookup - {0} - {1}", ex.GetType().Name, ex);
		}

		return stringBuilder.ToString();
	}

	/// <summary>
	/// Sorts the dictionary in order of prefix masked bits.
	/// </summary>
	/// <param name="dictionaryCidrToAsns">The dictionary cidr to asns.</param>
	/// <returns></returns>
	private static Dictionary<string, List<uint>> SortDictionaryInOrderOfPrefixMaskedBits(Dictionary<string, List<uint>> dictionaryCidrToAsns)
	{
		var sortedDictionaryCidrToAsns = dictionaryCidrToAsns.Where(cidr => cidr.Key.Split(AsnSeparator, StringSplitOptions.RemoveEmptyEntries).Length == NumberOfCidrParts && int.TryParse(cidr.Key.Split(AsnSeparator, StringSplitOptions.RemoveEmptyEntries).Last(), out int _))
			.OrderByDescending(suffix => int.Parse(suffix.Key.Split(AsnSeparator, StringSplitOptions.RemoveEmptyEntries).Last()))
			.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

		return sortedDictionaryCidrToAsns;
	}

	#endregion Misc methods

	#region Nested types

	/// <summary>
	/// Holds the cached ASN lookup result of an IP-address.
	/// </summary>
	private class AsnLookupData : IMonitorHeaderContentFooter, IMonitorHeader, IMonitorContent, IMonitorFooter
	{
		/// <summary>
		/// Gets the ASN values.
		/// </summary>
		public List<uint> AsnValues { get; }

		/// <summary>
		/// Gets the IP-address.
		/// </summary>
		public IPAddress Address { get; }

		/// <summary>
		/// Gets the lookup time (UTC).
		/// </summary>
		public DateTime LookupTimeUtc { get; }

		/// <summary>
		/// Gets the matched prefix.
		/// </summary>
		public string Prefix { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="AsnLookupData" /> class.
		/// </summary>
		/// <param name="addr">The IP-address.</param>
		/// <param name="asnValues">The ASN values.</param>
		/// <param name="lookupTimeUtc">The lookup time (UTC).</param>
		/// <param name="prefix">The matched prefix.</param>
		public AsnLookupData(IPAddress addr, List<uint> asnValues, DateTime lookupTimeUtc, string prefix = null)
		{
			Address = addr;
			AsnValues = asnValues;
			LookupTimeUtc = lookupTimeUtc;
			Prefix = prefix;
		}

		/// <summary>
		/// Gets the monitor header.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <returns>string result.</returns>
		public string GetMonitorHeader(MonitorFormat format)
		{
			HtmlWriter result = new HtmlWriter();
			result.Table().TableKeyValueHeader();
			return result.ToString();
		}

		/// <summary>
		/// Gets the monitor content.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <returns>string result.</returns>
		public string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter result = new HtmlWriter();
			// ASN values are written as the list object itself; how it renders depends on
			// TableKeyValueRecord.
			result.TableKeyValueRecord("IP", Address)
				.TableKeyValueRecord("ASN", AsnValues)
				.TableKeyValueRecord("Lookup-Time (UTC)", DateTimeUtility.GetString(LookupTimeUtc, DateTimeUtility.Format.DateTimeMilliseconds));
			return result.ToString();
		}

		/// <summary>
		/// Gets the monitor footer.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <returns>string result.</returns>
		public string GetMonitorFooter(MonitorFormat format)
		{
			return HtmlUtility.TableEnd();
		}
	}

	#endregion Nested types
}
