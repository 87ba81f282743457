/*
 * Adds autonomous-system numbers to traceroute and DNS trace results by looking up IP addresses
 * against a whois server and caching the answers per address. AssignAsnValues collects the
 * addresses and hands them to AsnLookup. AsnLookup serves what it can from the singleton's cache,
 * sends the rest to the server in a single TCP request, parses the reply into prefix-to-ASN
 * entries ordered by mask length, and assigns each address the first prefix that contains it.
 * Static configuration handlers set the server, port, timeout and cache age, and all of them share
 * one lock with the cache. Init must run before any cache is used; DoWork then removes aged
 * entries, and a monitor page reports the cache size.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Restricted;
using MivoRia.Common.Shared.SafeRegex;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;


namespace MivoRia.Hawk.Synthetic.Library
{
	/// <summary>
	/// Mivoria ASN Utility Class to add ASN lookup values
	/// </summary>
	public class AsnLookupJob : Job, IMonitorQuery
	{
		#region Member Values

		/// <summary>
		/// One lock guards both the singleton reference and the cache dictionary, so no instance
		/// method holds a lock of its own.
		/// </summary>
		private static object									_lockObject						= new object();

		private static bool										_isActive						= true;
		private static int										_maxCacheAgeSec					= 3600;	// ParameterMaxCacheAgeSecLimits default; the limits are declared below, so not yet set here
		private static int										_port							= 43;	// ParameterPortLimits default; the limits are declared below, so not yet set here
		private static string									_whoisServer					= "riswhois.ripe.net";
		private static int										_timeoutMSec					= 10000;	// ParameterTimeoutMSecLimits default; the limits are declared below, so not yet set here

		/// <summary>
		/// Only answers of these record types are treated as carrying an IP address in Info, both
		/// when addresses are collected and when ASNs are written back.
		/// </summary>
		private static readonly IReadOnlyList<AvailableDnsTraceType> SupportedDnsTraceTypes	= new List<AvailableDnsTraceType>
		{
			AvailableDnsTraceType.DNS_TYPE_A,
			AvailableDnsTraceType.DNS_TYPE_AAAA,
			AvailableDnsTraceType.DNS_TYPE_PTR
		};

		#endregion

		#region ASN Value

		/// <summary>
		/// Cache entry for one address: its ASN list, the matched prefix, and the UTC time of the
		/// lookup that DoCleanup ages against.
		/// </summary>
		private class AsnLookupData : IMonitorHeaderContentFooter
		{
			public List<uint>									AsnValues						{ get; }

			public IPAddress 									Address							{ get; }

			public DateTime 									LookupTimeUtc					{ get; }

			public string 									Prefix							{ get; }

			public AsnLookupData(IPAddress addr, List<uint> asnValues, DateTime lookupTimeUtc, string prefix = null)
			{
				Address						= addr;
				AsnValues					= asnValues;
				LookupTimeUtc				= lookupTimeUtc;
				Prefix						= prefix;
			}
												#region IMonitorHeaderContentFooter Members

			/// <summary>
			/// Opens a key/value table; GetMonitorFooter closes it, so the three methods are used
			/// together around GetMonitorContent.
			/// </summary>
			public string										GetMonitorHeader(MonitorFormat format)
			{
				HtmlWriter									writer							= new HtmlWriter();

				writer
					.Table()
					.TableKeyValueHeader();

				return writer.ToString();
			}

			/// <summary>
			/// Rows only, with no table start or end; the surrounding header and footer supply
			/// those.
			/// </summary>
			public string										GetMonitorContent(MonitorFormat format)
			{
				HtmlWriter									writer							= new HtmlWriter();

				writer
					.TableKeyValueRecord("IP", Address)
					.TableKeyValueRecord("ASN", AsnValues)
					.TableKeyValueRecord("Lookup-Time (UTC)", DateTimeUtility.GetString(LookupTimeUtc, DateTimeUtility.Format.YMD_HMS_UI));

				return writer.ToString();
			}

			public string										GetMonitorFooter(MonitorFormat format)
			{
				return HtmlUtility.TableEnd();
			}
												#endregion
		}
		#endregion

		#region ASN Constants

		/// <summary>
		/// Reply lines that begin with this are skipped by ExtractAsnFromRawText; every other line
		/// is read as tab-separated fields.
		/// </summary>
		private const string									AsnResponseLinePrefix			= "%";
		private const char										AsnStringSeparator				= '|';
		private const string									AsnListSeparator				= ",";
		private const byte										NumberOfCidrParts				= 2;

		private static readonly char[]							AsnSeparator					= { '/' };
		private static readonly char[]							NewLineSeparator				= { '\n' };
		private static readonly char[]							TabSeparator					= { '\t' };

		private static readonly Regex							RegexAsnValue					= new Regex(@"^(\d+)\s+(\S+)", System.Text.RegularExpressions.RegexOptions.Compiled);
		private static readonly Regex							RegexMulipleAsnValue			= new Regex(@"^(\d+\/\d+)\s+(\S+)", System.Text.RegularExpressions.RegexOptions.Compiled);

		#endregion

		#region ASN Lookup Parameters

		private const string									ParameterIsActive				= "AsnLookupIsActive";
		private const string									ParameterIsActiveDescription	= "If set, then the ASN lookup job will be activated.";
		private const bool										ParameterIsActiveDefault		= true;

		private const string									ParameterMaxCacheAgeSec			= "AsnLookupMaxCacheAgeSec";
		private const string									ParameterMaxCacheAgeSecDescription	= "Specifies the max-#-of-seconds to cache ASN lookup results by IP-address.";
		private static readonly ConfigParameterIntegerLimits	ParameterMaxCacheAgeSecLimits	= new ConfigParameterIntegerLimits(
																	defaultValue					: 3600,		// 60-minutes (1 hour) default
																	minValue						: 600,		// 10-minutes minimum
																	maxValue						: 86400);	// 24-hours (1 day) maximum

		private const string									ParameterPort					= "AsnLookupPort";
		private const string									ParameterPortDescription		= "Specifies the ASN lookup port.";
		private static readonly ConfigParameterIntegerLimits	ParameterPortLimits				= new ConfigParameterIntegerLimits(
																	defaultValue					: 43,		// WHOIS Port
																	minValue						: 43,		// WHOIS Port Minumum
																	maxValue						: 65535);	// Linux TCP Port Maximum

		private const string									ParameterTimeoutMSec			= "AsnLookupTimeoutMSec";
		private const string									ParameterTimeoutMSecDescription	= "Specifies the ASN lookup timeout (msec).";
		private static readonly ConfigParameterIntegerLimits	ParameterTimeoutMSecLimits		= new ConfigParameterIntegerLimits(
																	defaultValue					: 10000,	// 10-seconds by default
																	minValue						: 1000,		// 1-second minimum
																	maxValue						: 30000);	// 30-seconds maximum

		private const string									ParameterWhoisServer			= "AsnLookupWhoisServer";
		private const string									ParameterWhoisServerDescription	= "Specifies the 'RISwhois' server to use for ASN lookups.";
		private const string									ParameterWhoisServerDefault		= "riswhois.ripe.net";

		/// <summary>
		/// Registers the five settings, each with a handler that copies the new value into the
		/// matching static field, so later lookups and cleanups pick it up without a restart.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters)
		{
			ConfigParameter											cp;
			cp = new ConfigParameter(ParameterIsActive, ParameterIsActiveDescription, ParameterIsActiveDefault);
			cp.OnSetValue += new EventHandler(param_OnSetValueIsActive);
			parameters.Add(cp);

			cp = new ConfigParameter(ParameterMaxCacheAgeSec, ParameterMaxCacheAgeSecDescription, ParameterMaxCacheAgeSecLimits);
			cp.OnSetValue += new EventHandler(param_OnSetValueMaxCacheAgeSec);
			parameters.Add(cp);

			cp = new ConfigParameter(ParameterPort, ParameterPortDescription, ParameterPortLimits);
			cp.OnSetValue += new EventHandler(param_OnSetValuePort);
			parameters.Add(cp);

			cp = new ConfigParameter(ParameterTimeoutMSec, ParameterTimeoutMSecDescription, ParameterTimeoutMSecLimits);
			cp.OnSetValue += new EventHandler(param_OnSetValueTimeoutMSec);
			parameters.Add(cp);

			cp = new ConfigParameter(ParameterWhoisServer, ParameterWhoisServerDescription, ParameterWhoisServerDefault);
			cp.OnSetValue += new EventHandler(param_OnSetValueWhoisServer);
			parameters.Add(cp);
		}

		private static void param_OnSetValueIsActive(object sender, EventArgs e)
		{
			_isActive												= ((ConfigParameter)sender).ValueBool;
		}

		private static void param_OnSetValueMaxCacheAgeSec(object sender, EventArgs e)
		{
			_maxCacheAgeSec											= ((ConfigParameter)sender).ValueInt;
		}

		private static void param_OnSetValuePort(object sender, EventArgs e)
		{
			_port													= ((ConfigParameter)sender).ValueInt;
		}

		private static void param_OnSetValueTimeoutMSec(object sender, EventArgs e)
		{
			_timeoutMSec											= ((ConfigParameter)sender).ValueInt;
		}

		private static void param_OnSetValueWhoisServer(object sender, EventArgs e)
		{
			_whoisServer											= ((ConfigParameter)sender).ValueString;
		}

		#region ASN Singleton

		private static AsnLookupJob								_instance						= null;

		/// <summary>
		/// Private so that Init is the only way to create the job.
		/// </summary>
		private AsnLookupJob() : base(false, ThreadPriority.BelowNormal)
		{
			Logger													= Log;
		}

		/// <summary>
		/// Creates the single instance and registers it as a monitor query. A second call throws
		/// instead of returning the existing instance, so call this once at startup.
		/// </summary>
		public static AsnLookupJob								Init()
		{
			lock (_lockObject)
			{
				if (null == _instance)
				{
					_instance										= new AsnLookupJob();

					MonitorQuerySingleton.Instance.Add(_instance);
				}
				else
				{
					throw new InvalidOperationException("The 'AsnLookupJob' was already instantiated.");
				}
				return _instance;
			}
		}

		/// <summary>
		/// Null until Init has run; AsnLookup then skips the cache completely and neither reads nor
		/// stores entries.
		/// </summary>
		public static AsnLookupJob								Instance
		{
			get
			{
				lock (_lockObject)
				{
					return _instance;
				}
			}
		}

		public static bool IsActive => _isActive;
		#endregion

		#region ASN Logger

		private static ILogger									Logger							{ get; set; }
		#endregion

		#endregion

		#region ASN Dictionary Properties

		/// <summary>
		/// Taken under the shared lock, so it reflects the dictionary between, not during, add and
		/// remove steps.
		/// </summary>
		public int Count
		{
			get
			{
				lock (_lockObject)
				{
					return _dictionaryCache.Count;
				}
			}
		}
		#endregion

		#region ASN Dictionary Member Value

		/// <summary>
		/// Keyed by IPAddress, which compares by value, so two parsed copies of the same address
		/// find the same entry.
		/// </summary>
		private Dictionary<IPAddress, AsnLookupData>			_dictionaryCache			= new Dictionary<IPAddress, AsnLookupData>(10001);
		#endregion

		#region ASN Dictionary Indexer

		/// <summary>
		/// The getter returns null on a miss instead of throwing; the setter overwrites any
		/// existing entry for the address.
		/// </summary>
		private AsnLookupData this[IPAddress addr]
		{
			get
			{
				AsnLookupData									adata							= null;
				lock (_lockObject)
				{
					_dictionaryCache.TryGetValue(addr, out adata);
				}
				return adata;
			}

			set
			{
				lock (_lockObject)
				{
					_dictionaryCache[addr]							= value;
				}
			}
		}
		#endregion

		#region ASN Query

		public string											MonitorName						=> "asn-lookup";

		public string											MonitorDescription				=> "Displays the current #-of-IP-addresses cached in memory with ASN values.<br/>Use the 'ip' to lookup a specific cached IP address.";

		/// <summary>
		/// Each run only ages out the cache and then returns true.
		/// </summary>
		public override bool									DoWork()
		{
			DoCleanup();
			return true;
		}
		private const string									MonitorParameterIP				= "ip";

		/// <summary>
		/// Always shows the cached-address count. When the "ip" parameter parses and that address
		/// is cached, the title gets "ip=&lt;address&gt;" and a second table lists the entry; a
		/// missing, unparsable or uncached address yields only the count.
		/// </summary>
		public string											GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
		{
			HtmlWriter											writer							= new HtmlWriter();
			MonitorFormat										format							= MonitorFormat.None;

			IPAddress											ip								= null;
			string												ipString						= null;
			AsnLookupData										adata							= null;

			if ((null != parameters) && (0 < parameters.Count) && (true == parameters.TryGetValue(MonitorParameterIP, out ipString)) && (true == IPAddress.TryParse(ipString, out ip)))
			{
				adata											= this[ip];
			}

			writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorName + (null == adata ? string.Empty : String.Format(CultureInfo.InvariantCulture, "{0}={1}", MonitorParameterIP, ip))))
				.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(format))
				.TableKeyValueRecord("Count", Count)
				.TableEnd()
				;

			if (null != adata)
			{
				writer
					.Hr(2)
					.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, adata))
					;
			}

			writer.BodyEndHtmlEnd();
			return writer.ToString();
		}
		#endregion

		#region ASN Cleanup

		/// <summary>
		/// Scans under the lock, then removes in a second locked pass, so the dictionary is never
		/// changed while it is being enumerated. For example, with the default 3600 s, an entry
		/// looked up at 10:00:00 UTC is removed by a cleanup starting at 11:00:00, since 3600 &gt;=
		/// 3600.
		/// </summary>
		public void											DoCleanup()
		{
			LoggerTimer											stopWatch						= new LoggerTimer(Log);
			LinkedList<IPAddress>								removeAddresses					= new LinkedList<IPAddress>();

			DateTime											utcStartTime					= stopWatch.UtcStartTime;

			lock (_lockObject)
			{
				TimeSpan										deltaTimeSpan;
				foreach (KeyValuePair<IPAddress, AsnLookupData> kvp in _dictionaryCache)
				{
					deltaTimeSpan								= (utcStartTime - kvp.Value.LookupTimeUtc);
					if (deltaTimeSpan.TotalSeconds >= _maxCacheAgeSec)
					{
						removeAddresses.AddLast(kvp.Key);
					}
				}
			}
			if (0 < removeAddresses.Count)
			{
				stopWatch.Counter									= removeAddresses.Count;
				lock (_lockObject)
				{
					foreach (IPAddress addr in removeAddresses)
					{
						_dictionaryCache.Remove(addr);
					}
				}
			}
			// The timer is stopped only when at least one entry was removed.
			if (0L < stopWatch.Counter)
			{
				stopWatch.Stop();
			}
		}
		#endregion

		#region ASN Lookup

		/// <summary>
		/// Gathers addresses from every hop's probe groups plus the destination ping, then sets
		/// ASNs and prefixes on the hop groups and on the destination's groups. Router host data is
		/// assigned first, whether or not any address is found.
		/// </summary>
		public static void AssignAsnValues(TraceRouteData traceRoute, bool checkForRouterHostData)
		{
			IReadOnlyList<PingData>								listPingReplyData				= traceRoute.ListPingReplyData;
			// Nothing to do when there is at most one hop and no destination ping.
			if ((1 >= listPingReplyData.Count) && (null == traceRoute.DestinationPing))
			{
				return;
			}

			PingData											destinationPing					= traceRoute.DestinationPing;
			IPAddress											destinationAddress				= null;
			IReadOnlyList<PingProbeGroupData>					destinationProbeGroups			= new List<PingProbeGroupData>();

			if (null != destinationPing)
			{
				destinationAddress								= destinationPing.Address;
				destinationProbeGroups							= destinationPing.ProbeContainer?.ListProbeGroups?
																	.Where(pingProbeGroupData => (null != pingProbeGroupData))
																	.ToList() ?? destinationProbeGroups;
			}

			IReadOnlyList<PingProbeGroupData>					hopProbeGroups					= listPingReplyData
																	.Where(hops => hops.ProbeContainer?.ListProbeGroups?.Count > 0)
																	.SelectMany(pingData => pingData.ProbeContainer.ListProbeGroups)
																	.ToList();

			IReadOnlyList<IPAddress>							addresses						= hopProbeGroups
																	.Where(probeGroup => probeGroup.Address.HasValue)
																	.Select(probeGroup => probeGroup.Address.Value.ToIPAddressObject())
																	.Append(destinationAddress)
																	.Where(ip => (null != ip))
																	.Distinct()
																	.ToList();

			AssignRouterHostData(checkForRouterHostData, hopProbeGroups);

			if (0 < addresses.Count)
			{
				IDictionary<IPAddress, Tuple<List<uint>, string>>	dictionaryIpToAsn				= AsnLookup(addresses);
				MapAsnToPingProbeGroup(hopProbeGroups, dictionaryIpToAsn);
				MapAsnToPingProbeGroup(destinationProbeGroups, dictionaryIpToAsn);
			}
		}

		/// <summary>
		/// Collects addresses from the A, AAAA and PTR answers and additionals of every level, then
		/// writes the ASN lists back onto those same records.
		/// </summary>
		public static void AssignAsnValues(DnsTraceData dnsData)
		{
			IReadOnlyList<IPAddress>							addresses						= ExtractIpAddressFromDnsResults(dnsData);
			if (addresses.Count > 0)
			{
				IDictionary<IPAddress, Tuple<List<uint>, string>>	dictionaryIpToAsn				= AsnLookup(addresses);
				MapAsnToDnsResults(dnsData, dictionaryIpToAsn);
			}
		}

		/// <summary>
		/// Returns address to (ASN list, prefix) for each address it could resolve; unresolved
		/// addresses are simply absent. Cache hits are returned as stored; only misses are sent to
		/// the server, and only server matches are cached, stamped with the UTC time taken just
		/// before the query.
		/// </summary>
		private static IDictionary<IPAddress, Tuple<List<uint>, string>> AsnLookup(IReadOnlyList<IPAddress> listAddresses)
		{
			StringBuilder										stringLog						= new StringBuilder();
			AsnLookupJob										instance						= Instance;

			int													totalAddresses					= listAddresses.Count;
			// Capacity is 1 + 2 × the address count, for example 21 for ten addresses.
			Dictionary<IPAddress, Tuple<List<uint>, string>>	dictionaryAddressTuple			= new Dictionary<IPAddress, Tuple<List<uint>, string>>(1 + 2 * totalAddresses);
			List<IPAddress>										remainingAddresses				= new List<IPAddress>(totalAddresses);

			if (null != instance)
			{
				stringLog.AppendLine("Cached ASN Information");

				AsnLookupData										adata;
				IPAddress											addr;

				for (int i = 0; i < totalAddresses; ++i)
				{
					addr											= listAddresses[i];
					adata											= instance[addr];
					if (null != adata)
					{
						dictionaryAddressTuple[addr]				= Tuple.Create(adata.AsnValues, adata.Prefix);
						AppendLog(stringLog, addr, adata.Prefix, adata.AsnValues);
					}
					else
					{
						remainingAddresses.Add(addr);
					}
				}
			}
			else
			{
				for (int i = 0; i < totalAddresses; ++i)
				{
					remainingAddresses.Add(listAddresses[i]);
				}
			}

			int													remainingAddressesCount			= remainingAddresses.Count;
			if (0 == remainingAddressesCount)
			{
				return dictionaryAddressTuple;
			}

			// UTC time is captured here, matching the UTC start time DoCleanup compares against.
			// The cache age of an entry therefore does not depend on the host's UTC offset.
			DateTime											localStart						= DateTime.UtcNow;
			// An empty or whitespace reply, whether from a failure or no data, leaves only the
			// cached results in the returned dictionary.
			string												responseString					= QueryAsnData(remainingAddresses);

			if (!string.IsNullOrWhiteSpace(responseString))
			{
				Dictionary<string, List<uint>>					asnData							= new Dictionary<string, List<uint>>(1 + 2 * totalAddresses);
				asnData													= ExtractAsnFromRawText(responseString);

				if (0 < asnData.Count)
				{
					stringLog.AppendLine("Queried ASN Information");
					RestrictedIPData								rip								= new RestrictedIPData();

					// Prefixes arrive longest mask first, so each address is claimed by its most
					// specific prefix and then removed from the search. A shorter prefix met later
					// cannot overwrite that match.
					foreach (KeyValuePair<string, List<uint>> elem in asnData)
					{
						string												strCidr							= elem.Key;
						List<uint>											asNumbers						= elem.Value;

						// A key that does not parse leaves rip.Address null, and that prefix is
						// skipped.
						rip.Parse(strCidr, true);
						if (null != rip.Address)
						{
							IPAddress											addr;

							for (int i = 0; i < remainingAddressesCount; ++i)
							{
								addr											= remainingAddresses[i];
								if (true == rip.IsMatch(addr))
								{
									// Add To Listing

									dictionaryAddressTuple[addr]					= Tuple.Create(asNumbers, strCidr);
									AppendLog(stringLog, addr, strCidr, asNumbers);

									// The post-decrement steps i back so the element shifted into
									// slot i is tested next, and the count tracks the shrinking
									// list.
									remainingAddresses.RemoveAt(i--);
									--remainingAddressesCount;

									// Add To Cache

									if (null != instance)
									{
										// Writing here stores each server answer, so a repeat
										// lookup within the cache age skips the network.
										instance[addr]				= new AsnLookupData(addr, asNumbers, localStart, strCidr);
									}
								}
							}
						}
					}
				}
			}

			Logger?.Debug(string.Format("{0}", stringLog));
			return dictionaryAddressTuple;
		}

		private static void AppendLog(StringBuilder logMessage, IPAddress addr, string cidr, List<uint> asNumbers)
		{
			logMessage.AppendLine(String.Format("Address: {0}, Prefix: {1}, ASNs: {2}", addr, cidr, string.Join(AsnListSeparator, asNumbers)));
		}

		/// <summary>
		/// Runs only when the caller asks for it and FeederRouterHostJob has an instance. Each
		/// probe group with an address is matched by host name and address, and only groups that
		/// get a non-null match receive router host data.
		/// </summary>
		private static void AssignRouterHostData(bool checkForRouterHostData, IReadOnlyList<PingProbeGroupData> probeGroupList)
		{
			FeederRouterHostJob								routerHostJob							= checkForRouterHostData ? FeederRouterHostJob.Instance : null;
			List<Tuple<PingProbeGroupData, FeederRouterHost>>
															routerHostsFound						= null;
			if (null != routerHostJob)
			{
				routerHostsFound									= probeGroupList.Where(probeGroup => probeGroup.Address.HasValue)
	 																.Select(probeGroup => Tuple.Create(probeGroup, routerHostJob.Find(probeGroup.HostName, probeGroup.Address.Value.ToIPAddressObject())))
	 																.Where(probeRouterHostMap => (null != probeRouterHostMap.Item2))
	 																.ToList();
			}
			routerHostsFound?.ForEach(probeFeederHostMap => probeFeederHostMap.Item1.AssignRouterHostData(probeFeederHostMap.Item2));
		}

		/// <summary>
		/// The lambda's TryParse writes into the captured variable, and LINQ streams one element at
		/// a time, so Select reads the address just parsed for that same answer. Results equal to
		/// IPAddress.None are dropped after de-duplication.
		/// </summary>
		private static IReadOnlyList<IPAddress> ExtractAddress(IReadOnlyList<DnsTraceResponseRecordAnswer> answers)
		{
			IPAddress										address		= IPAddress.None;
			IEnumerable<IPAddress>							addresses		= answers.Where(answer =>
																		answer != null
																		&& SupportedDnsTraceTypes.Contains(answer.DnsType)
																		&& IPAddress.TryParse(answer.Info, out address)
																	).Select(_ => address);

			return addresses.Distinct().Where(ip => !Equals(ip, IPAddress.None)).ToList();
		}

		private static Dictionary<string, List<uint>>		ExtractAsnFromRawText(string rawData)
		{
			Dictionary<string, List<uint>>						dictionaryCidrToAsns			= new Dictionary<string, List<uint>>();

			if (!string.IsNullOrWhiteSpace(rawData))
			{
				string[]											arrayResponseLines				= rawData.Split(NewLineSeparator, StringSplitOptions.RemoveEmptyEntries);
				if (0 < arrayResponseLines.Length)
				{
					List<string>										listOfLinesToRecord				= arrayResponseLines.Where(line => !line.StartsWith(AsnResponseLinePrefix)).ToList();
					listOfLinesToRecord.ForEach(x =>
					{
						string[]											fields							= x.Split(TabSeparator, StringSplitOptions.RemoveEmptyEntries);
						if (1 < fields.Length)
						{
							string												strAdrress						= fields[0];
							string												strCidr							= fields[1];

							string[]											asnsAsStrings					= strAdrress.Split(AsnSeparator, StringSplitOptions.RemoveEmptyEntries);
							List<uint>											asNumbers						= new List<uint>();
							if (0 < asnsAsStrings.Length)
							{
								foreach (string dat in asnsAsStrings)
								{
									if (UInt32.TryParse(dat, out uint asValue))
									{
										asNumbers.Add(asValue);
									}
								}
							}

							if (0 < asNumbers.Count)
							{
								if (dictionaryCidrToAsns.TryGetValue(strCidr, out List<uint> listAsnNumbers))
								{
									listAsnNumbers.AddRange(asNumbers);

									// Merging reuses the existing list, then replaces it with a
									// de-duplicated copy, so a prefix seen twice with 3333 and
									// 3333/1234 ends as [3333, 1234].
									dictionaryCidrToAsns[strCidr]						= listAsnNumbers.Distinct().ToList();
								}
								else
								{
									dictionaryCidrToAsns[strCidr]						= asNumbers;
								}
							}
						}
					});
				}
			}

			return SortDictionaryInOrderOfPrefixMaskedBits(dictionaryCidrToAsns);
		}

		private static IReadOnlyList<IPAddress> ExtractIpAddressFromDnsResults(DnsTraceData dnsData)
		{
			IReadOnlyList<DnsTraceResponseRecordAnswer> dnsTraceResponseAnswers = GetDnsTraceResponseRecordAnswers(dnsData);
			return ExtractAddress(dnsTraceResponseAnswers);
		}

		/// <summary>
		/// Returns an empty list when dnsData or its level list is null, because the ?.
		/// short-circuits the rest of the chain. Answers come first, then additionals, from every
		/// group that has response data.
		/// </summary>
		private static IReadOnlyList<DnsTraceResponseRecordAnswer> GetDnsTraceResponseRecordAnswers(DnsTraceData dnsData)
		{
			List<DnsTraceResponseRecordAnswer> dnsTraceResponseAnswers = new List<DnsTraceResponseRecordAnswer>();

			IEnumerable<DnsTraceResponseData> dnsTraceResponseData =
				dnsData
					?.ListLevelsAll
					?.SelectMany(level => level.ListGroups)
					.Where(groups => groups != null && groups.ResponseData != null)
					.Select(response => response.ResponseData);

			if (dnsTraceResponseData != null)
			{
				dnsTraceResponseAnswers.AddRange(dnsTraceResponseData.Where(response => response?.ListAnswers != null)
					.SelectMany<DnsTraceResponseData, DnsTraceResponseRecordAnswer>(answers => answers?.ListAnswers).ToList());

				dnsTraceResponseAnswers.AddRange(dnsTraceResponseData.Where(response => response?.ListAdditionals != null)
						.SelectMany<DnsTraceResponseData, DnsTraceResponseRecordAnswer>(additionals => additionals?.ListAdditionals).ToList());
			}

			return dnsTraceResponseAnswers;
		}

		/// <summary>
		/// Gathers the records again from dnsData, so the objects updated are the ones the
		/// addresses were taken from.
		/// </summary>
		private static void MapAsnToDnsResults(DnsTraceData dnsData, IDictionary<IPAddress, Tuple<List<uint>, string>> dictionaryIpToAsn)
		{
			if (dictionaryIpToAsn.Count > 0)
			{
				IReadOnlyList<DnsTraceResponseRecordAnswer> responseAnswers = GetDnsTraceResponseRecordAnswers(dnsData);
				MapDnsTraceResponseRecordAnswer(responseAnswers, dictionaryIpToAsn);
			}
		}

		/// <summary>
		/// Adds every ASN of the matched entry to the probe group and records the prefix. Groups
		/// without an address or without a match are left unchanged.
		/// </summary>
		private static void MapAsnToPingProbeGroup(IReadOnlyList<PingProbeGroupData> probeGroupList, IDictionary<IPAddress, Tuple<List<uint>, string>> dictionaryIpToAsn)
		{
			if (dictionaryIpToAsn.Count > 0 && probeGroupList != null)
			{
				foreach (var probe in probeGroupList)
				{
					if (probe.Address.HasValue)
					{
						Tuple<List<uint>, string> asnCidr;
						if (dictionaryIpToAsn.TryGetValue(probe.Address.Value.ToIPAddressObject(), out asnCidr))
						{
							asnCidr.Item1.ForEach((asn) => 
							{
								probe.AddAsn(asn);		
							});
							probe.MatchedPrefix = asnCidr.Item2;
						}
					}
				}
			}
		}

		private static void MapDnsTraceResponseRecordAnswer(IReadOnlyList<DnsTraceResponseRecordAnswer> answers, IDictionary<IPAddress, Tuple<List<uint>, string>> dictionaryIpToAsn)
		{
			if (answers != null && answers.Count > 0)
			{
				Tuple<List<uint>, string> asnCidr = null;
				// As in ExtractAddress, the filter's TryGetValue fills the captured asnCidr for
				// the answer the loop body then receives. Answers with no match keep their
				// existing ListAsnValues.
				foreach (var answer in answers.Where(answer => answer != null && SupportedDnsTraceTypes.Contains(answer.DnsType) && IPAddress.TryParse(answer.Info, out var ip) && dictionaryIpToAsn.TryGetValue(ip, out asnCidr)))
				{
					answer.ListAsnValues = asnCidr?.Item1;
				}
			}
		}

		/// <summary>
		/// Sends one request naming every address, one per line, between the option lines, then
		/// reads until the server closes the stream. Any exception is logged and the text gathered
		/// so far is returned.
		/// </summary>
		private static string QueryAsnData(List<IPAddress> ipAddresses)
		{
			const int											arrayBufferSize					= 1024;
			byte[]												arrayBuffer						= new byte[arrayBufferSize];

			StringBuilder										stringBuilder					= new StringBuilder();

			try
			{
				stringBuilder.Append("-F -M -k\n");

				for (int i = 0; i < ipAddresses.Count; i++)
				{
					IPAddress								ip = ipAddresses[i];
					stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}\n", ip);
				}
				stringBuilder.Append("-k\n");

				Logger?.Debug(string.Format("WhoIs Query: {0}", stringBuilder));

				byte[]												arrayData						= Encoding.UTF8.GetBytes(stringBuilder.ToString());

				using (TcpClient client = new TcpClient())
				{
					client.SendTimeout								= _timeoutMSec;
					client.ReceiveTimeout							= _timeoutMSec;
					client.Connect(_whoisServer, _port);
					using (NetworkStream stream = client.GetStream())
					{
						stream.Write(arrayData, 0, arrayData.Length);
						// Clearing after the send reuses the builder for the reply. If an
						// exception is thrown before this point, the returned text is the request
						// itself; its lines have no tab, so ExtractAsnFromRawText finds no entries
						// in it.
						stringBuilder.Clear();

						while (true)
						{
							// A read that returns 0 marks the server's close of the connection and
							// ends the loop; a stalled read is bounded by ReceiveTimeout.
							int											bytesRead							= stream.Read(arrayBuffer, 0, arrayBuffer.Length);
							if (0 >= bytesRead)
								break;

							stringBuilder.Append(Encoding.UTF8.GetString(arrayBuffer, 0, bytesRead));
						}
						stream.Close();
					}
					client.Close();

					Logger?.Debug(string.Format("WhoIs Response: {0}", stringBuilder));
				}
			}
			catch (Exception e)
			{
				Logger?.Warn("AsnLookupUtility.Lookup - {0} - {1}", e.GetType().Name, e);
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Keeps only keys of the form address/number and adds them in descending order of that
		/// number, for example /24 before /21 before /16. A key without a numeric mask is dropped
		/// and so never matched.
		/// </summary>
		private static Dictionary<string, List<uint>> SortDictionaryInOrderOfPrefixMaskedBits(Dictionary<string, List<uint>> dictionaryCidrToAsns)
		{
			Dictionary<string, List<uint>> sortedDictionaryCidrToAsns = dictionaryCidrToAsns
				.Where(cidr => cidr.Key.Split(AsnSeparator, StringSplitOptions.RemoveEmptyEntries).Length == NumberOfCidrParts &&
							   int.TryParse(cidr.Key.Split(AsnSeparator, StringSplitOptions.RemoveEmptyEntries).Last(), out int _))
				.OrderByDescending(suffix => int.Parse(suffix.Key.Split(AsnSeparator, StringSplitOptions.RemoveEmptyEntries).Last()))
				.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

			return sortedDictionaryCidrToAsns;
		}
		#endregion
	}
}
