/*
 * Feeds geography IP address override rows: a writer process queries them from the database
 * through an EF data context and stores them in its base job's keyed dictionary. It then writes a
 * compressed feeder file and sends it to other servers, while reader processes load that file.
 * After each successful read, and after a writing run that found changes while keeping the
 * dictionary, UpdateIPOverridesCache turns the rows into a lookup cache grouped by division,
 * client or server level. Find searches that cache to map an address to city, state and country
 * ids. Configuration callbacks fill static fields that Initialize copies into the instance, and
 * query runs write feed times and the change-date watermark back to those parameters; Init must be
 * called once to create the singleton.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// Singleton job whose dictionary holds override rows keyed by int id; the base class drives
	/// the read and write cycles and calls the overrides below.
	/// </summary>
	public class FeederGeographyIpAddressOverrideJob : DictionaryDeltaFullFeederJob<int, FeederGeographyIpAddressOverride>
	{
		public const string ClassName = "FeederGeographyIpAddressOverrideJob";
		public const string FeederFileName = "feeder_geography_ip_address_override.dat.gz";
		public const string FeederJobType = "GeographyIpAddressOverride";

		/// <summary>
		/// Address built from 0. Rows that parse to it are skipped, and it is used as the key under
		/// which each level's CIDR list is stored, so the list cannot collide with a real
		/// exact-address entry.
		/// </summary>
		private static readonly IPAddressStruct ZeroAddress = new IPAddressStruct(0L);
		/// <summary>Caller file named in this job's log lines.</summary>
		private const string LoggerFile = nameof(FeederGeographyIpAddressOverrideJob) + ".cs";

		/// <summary>The additional table headers for the monitor query.</summary>
		private static readonly string AdditionalHeaders = HtmlUtility.Th("Client-ID") + HtmlUtility.Th("Division-ID") +
			HtmlUtility.Th("Country-ID") + HtmlUtility.Th("State-ID") + HtmlUtility.Th("City-ID");

		/// <summary>
		/// Parameter names embed FeederJobType, e.g. LastDeltaFeedGeographyIpAddressOverrideUtc, so
		/// each feeder job gets its own keys in the shared container.
		/// </summary>
		private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
		private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture,
			"Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);
		private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
		private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture,
			"Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);
		private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
		private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture,
			"Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);
		private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
		private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture,
			"Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.",
			FeederJobType);
		private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
		private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture,
			"Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
		private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
		private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture,
			"Specifies the frequency for running the full feed for the {0}.", FeederJobType);

		/// <summary>
		/// Set by DoWorkWritingQuery when a run was full or returned changes or deletions;
		/// DoWorkWriting reads it to decide whether to rebuild the lookup cache.
		/// </summary>
		private bool _hasNewDataToWrite = false;

		/// <summary>
		/// Keys of the monitor query parameters; GetCustomMonitorResults reads them and
		/// MonitorDescription names them.
		/// </summary>
		private const string MonitorParameterDivisionIdKey = @"d";
		private const string MonitorParameterClientIdKey = @"c";

		private static readonly List<MonitorParameter> ListMonitorParameters = new List<MonitorParameter>(2)
		{
			new MonitorParameter(MonitorParameterDivisionIdKey, "Division-ID", MonitorParameter.DataType.Int32Nullable, null, 0, true, false) {IsRequired = false},
			new MonitorParameter(MonitorParameterClientIdKey, "Client-ID", MonitorParameter.DataType.Int32Nullable, null, 0, true, false) {IsRequired = false}
		};

		/// <summary>
		/// Defaults stay until the config callbacks registered in AddParameters overwrite them;
		/// Initialize copies them into the instance.
		/// </summary>
		private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
		private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
		private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

		/// <summary>
		/// Feed times and watermark as set by configuration, clamped by ChangeDateLimits in
		/// Initialize before use.
		/// </summary>
		private static DateTime _lastDeltaFeedUtcStatic;
		private static DateTime _lastFullFeedUtcStatic;
		private static DateTime _maxChangeDatePrevUtcStatic;

		/// <summary>
		/// Guards creation of the singleton in Init.
		/// </summary>
		private static object _lock = new object();

		private static FeederGeographyIpAddressOverrideJob _instance = null;
		public static FeederGeographyIpAddressOverrideJob Instance => _instance;

		private FeederMachineJob _feederMachineJob;

		private static ConfigParameterContainer _parameters;

		/// <summary>
		/// One override's target ids. ipAddr is set only for entries in a CIDR list, and Cidr is -1
		/// when the row had no prefix.
		/// </summary>
		private class IpOverrideValue : IEquatable<IpOverrideValue>
		{
			public byte[] ipAddr;
			public int? CityId;
			public short? StateId;
			public byte? CountryId;
			public short Cidr;

			/// <summary>
			/// Used by List.Contains while building CIDR lists, so identical rows are stored once;
			/// entries without ipAddr never compare equal.
			/// </summary>
			public bool Equals(IpOverrideValue other)
			{
				return other != null && ipAddr != null && other.ipAddr != null && ipAddr.SequenceEqual(other.ipAddr) &&
					EqualityComparer<int?>.Default.Equals(CityId, other.CityId) && EqualityComparer<short?>.Default.Equals(StateId, other.StateId) &&
					EqualityComparer<byte?>.Default.Equals(CountryId, other.CountryId) && Cidr == other.Cidr;
			}
		}

		/// <summary>
		/// The c/d sentence is added only when the process holds the dictionary, that is, when it
		/// has no connection or uses one together with the dictionary.
		/// </summary>
		public override string MonitorDescription => string.Format(CultureInfo.InvariantCulture,
			"Displays either the {0} totals or a specific {0}'s detailed information " +
			" via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, " +
			"you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type " +
			"possesses an 'IName' interface.\n" +
			"Use the format parameter 'fmt' to return the matched results in another format besides HTML, " +
			"such as: json, csv, binary, binarygzip" +
			(!UseConnection || UseConnectionWithDictionary
				? "\nFurthermore, you can also search by \"c\" and \"d\" to view client/division specific " +
					"overrides"
				: string.Empty),
			FeederJobType);

		public override string MonitorName => "geography-ip-address-override";

		/// <summary>
		/// _lockCache guards only the reference swap. The cache maps a level key to a per-address
		/// dictionary whose values are either one IpOverrideValue for an exact address or, under
		/// ZeroAddress, a List of CIDR entries.
		/// </summary>
		private object _lockCache = new object();
		private Dictionary<(AvailableObjectType level, int levelId), Dictionary<IPAddressStruct, object>> _dictionaryCidrToIpAddressCache =
			new Dictionary<(AvailableObjectType level, int levelId), Dictionary<IPAddressStruct, object>>();

		/// <summary>
		/// Protected so instances come through Init; compression matches the .gz feeder file name.
		/// </summary>
		protected FeederGeographyIpAddressOverrideJob(bool useConnection, bool useConnectionWithDictionary)
			: base(useConnection, useConnectionWithDictionary, FeederFileName)
		{
			IsCompressed = true;
		}

		/// <summary>
		/// Keeps the container so later runs can write feed times back. Run frequencies, feed times
		/// and the watermark are registered only when isHost is false, and UpdateLastFeedUtc and
		/// UpdateMaxChangeDatePrevUtc look them up by name; the metrics limit is registered in both
		/// cases.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
		{
			_parameters = parameters;

			if (!isHost)
			{
				parameters.Add(new IntConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription,
					DeltaFullFeederJob.RunFreqSecDeltaLimits, x => _runFreqSecDeltaStatic = x));
				parameters.Add(new IntConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription,
					DeltaFullFeederJob.RunFreqSecFullLimits, x => _runFreqSecFullStatic = x));
				parameters.Add(new DateTimeConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription,
					DateTime.MinValue, ConfigParameter.InputTypes.Minute, x => _lastDeltaFeedUtcStatic = x));
				parameters.Add(new DateTimeConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription,
					DateTime.MinValue, ConfigParameter.InputTypes.Minute, x => _lastFullFeedUtcStatic = x));
				parameters.Add(new DateTimeConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription,
					DateTime.MinValue, ConfigParameter.InputTypes.Minute, x => _maxChangeDatePrevUtcStatic = x));
			}
			parameters.Add(new IntConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription,
				FeederJob.MaxCachedMetricLimits, x => _maxCachedMetricsStatic = x));
		}

		public static FeederGeographyIpAddressOverrideJob Init(bool useConnection)
		{
			return Init(useConnection, false);
		}

		/// <summary>
		/// Creates the singleton and registers it with the monitor query registry; a second call
		/// throws SingletonAlreadyInitializedException instead of returning the existing instance.
		/// </summary>
		public static FeederGeographyIpAddressOverrideJob Init(bool useConnection, bool useConnectionWithDictionary)
		{
			lock (_lock)
			{
				if (_instance == null)
				{
					_instance = new FeederGeographyIpAddressOverrideJob(useConnection, useConnectionWithDictionary);
					MonitorQuerySingleton.Instance.Add(_instance);
				}
				else
				{
					throw new SingletonAlreadyInitializedException(ClassName);
				}
			}
			return _instance;
		}

		/// <summary>
		/// Division wins over client and client over server, so a row with division 7 and client 3
		/// is stored only under (Division, 7); server rows use id 0.
		/// </summary>
		private (AvailableObjectType Level, int LevelId) BuildCacheKey(int? divisionId, int? clientId)
		{
			AvailableObjectType objectType;
			int objectId;
			if (divisionId.HasValue)
			{
				objectType = AvailableObjectType.Division;
				objectId = divisionId.Value;
			}
			else if (clientId.HasValue)
			{
				objectType = AvailableObjectType.Client;
				objectId = clientId.Value;
			}
			else
			{
				objectType = AvailableObjectType.Server;
				objectId = 0;
			}
			return (objectType, objectId);
		}

		/// <summary>
		/// Builds a complete new cache from the dictionary and swaps the reference at the end, so
		/// Find never sees a half-built cache.
		/// </summary>
		private void UpdateIPOverridesCache()
		{
			var newCache = new Dictionary<(AvailableObjectType level, int levelId), Dictionary<IPAddressStruct, object>>();

			// The dictionary lock is held for the whole scan so rows cannot change mid-build.
			lock (_lockDictionary)
			{
				foreach (var kvp in _dictionary)
				{
					var ipAddress = kvp.Value.IpAddress;
					short cidr = -1;
					bool skip = false;

					var slashIndex = ipAddress.LastIndexOf("/");
					if (slashIndex != -1)
					{
						var cidrString = ipAddress.Substring(slashIndex + 1);
						if (cidrString.Length > 0)
						{
							ipAddress = ipAddress.Substring(0, slashIndex);
							if (!Int16.TryParse(cidrString, out cidr))
							{
								skip = true;
							}
						}
						else
						{
							skip = true;
						}
					}

					if (!IPAddressStruct.TryParse(ipAddress, out IPAddressStruct ipAddressStruct))
					{
						skip = true;
					}

					// Zero is reserved as the CIDR-list key, so a row for that address is dropped
					// as well.
					if (ipAddressStruct.Equals(ZeroAddress))
					{
						skip = true;
					}

					if (skip)
					{
						Log?.From(LoggerFile, nameof(UpdateIPOverridesCache))?.Warn("Skipping geo_ip override with id=" + kvp.Value.Id + ". Invalid ip address :" + kvp.Value.IpAddress);
						continue;
					}

					var cacheKey = BuildCacheKey(kvp.Value.DivisionId, kvp.Value.ClientId);
					if (!newCache.TryGetValue(cacheKey, out var overridesCache))
					{
						overridesCache = new Dictionary<IPAddressStruct, object>();
						newCache[cacheKey] = overridesCache;
					}

					var dbValue = new IpOverrideValue
					{
						CityId = kvp.Value.CityId,
						StateId = (short?)kvp.Value.StateId,
						CountryId = (byte?)kvp.Value.CountryId,
						Cidr = cidr
					};

					// Only the first plain-address row for an address becomes the exact entry. A
					// later row for the same address, and every row with a prefix, goes into the
					// level's list under ZeroAddress, where a plain row keeps Cidr -1.
					if (cidr == -1 && !overridesCache.TryGetValue(ipAddressStruct, out var val))
					{
						// no cidr
						overridesCache[ipAddressStruct] = dbValue;
					}
					else
					{
						// List entries carry their own address bytes because they are matched by
						// prefix, not by dictionary key.
						dbValue.ipAddr = ipAddressStruct.GetAddressBytes();
						if (!overridesCache.TryGetValue(ZeroAddress, out var list))
						{
							list = new List<IpOverrideValue>();
							overridesCache[ZeroAddress] = list;
						}

						var dbValues = (List<IpOverrideValue>)list;
						if (!dbValues.Contains(dbValue))
							dbValues.Add(dbValue);
					}
				}
			}

			// Each list is ordered by prefix length, longest first, so the first match in
			// FindInCache is the most specific: a /24 is tried before a /16, and -1 entries come
			// last.
			foreach (var overridesCache in newCache.Values)
			{
				foreach (var val in overridesCache.Values)
				{
					if (val is List<IpOverrideValue> dbValues)
					{
						dbValues.Sort((o1, o2) => o2.Cidr.CompareTo(o1.Cidr));
					}
				}
			}

			lock (_lockCache)
			{
				_dictionaryCidrToIpAddressCache = newCache;
			}
		}

		/// <summary>
		/// Searches one level: an exact-address entry wins; otherwise the sorted CIDR list is
		/// scanned and the first entry IPAddressUtility.IsMatch accepts is returned. Returns null
		/// when neither finds one. addressBytes is passed in so Find converts the address only
		/// once.
		/// </summary>
		private IpOverrideValue FindInCache(byte[] addressBytes, IPAddressStruct address, Dictionary<IPAddressStruct, object> overridesCache)
		{
			IpOverrideValue dbValue = null;

			if (overridesCache.TryGetValue(address, out var val) && val is IpOverrideValue exactValue)
			{
				dbValue = exactValue;
			}
			else if (overridesCache.TryGetValue(ZeroAddress, out val))
			{
				// this is a list of cidrs...compare
				var dbValues = (List<IpOverrideValue>)val;
				foreach (var item in dbValues)
				{
					if (IPAddressUtility.IsMatch(item.ipAddr, item.Cidr, addressBytes))
					{
						dbValue = item;
						break;
					}
				}
			}

			return dbValue;
		}

		/// <summary>
		/// MaxCachedMetrics is always applied. Feed times, watermark and run frequencies only
		/// matter to a writer, so they are validated and copied only when UseConnection is set. The
		/// machine job is captured before base.Initialize runs.
		/// </summary>
		protected override void Initialize()
		{
			MaxCachedMetrics = _maxCachedMetricsStatic;

			if (UseConnection)
			{
				_lastDeltaFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
				_lastFullFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
				_maxChangeDatePrevUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

				LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
				LastFullFeedUtc = _lastFullFeedUtcStatic;
				MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;

				RunFreqSecDelta = _runFreqSecDeltaStatic;
				RunFreqSecFull = _runFreqSecFullStatic;
			}

			_feederMachineJob = FeederMachineJob.Instance;

			base.Initialize();
		}

		/// <summary>
		/// Keeps the lookup cache in step with a test dictionary: rebuilt from it, or emptied when
		/// null is passed.
		/// </summary>
		public override void SetDictionaryForUnitTest(Dictionary<int, FeederGeographyIpAddressOverride> dictionary)
		{
			base.SetDictionaryForUnitTest(dictionary);

			if (dictionary != null)
			{
				UpdateIPOverridesCache();
			}
			else
			{
				lock (_lockCache)
				{
					_dictionaryCidrToIpAddressCache.Clear();
				}
			}
		}

		protected override IBinaryReaderWriter CreateHeader()
		{
			return new DeltaFullFeederFileHeader(1);
		}

		/// <summary>
		/// The cache is rebuilt only after a successful read, so a failed read leaves the previous
		/// lookups in place.
		/// </summary>
		protected override bool DoWorkReading()
		{
			var ret = base.DoWorkReading();
			if (ret)
			{
				UpdateIPOverridesCache();
			}

			return ret;
		}

		/// <summary>
		/// Returns false without writing unless the machine job validates and both the
		/// country-state-city and country-state jobs report loaded data.
		/// </summary>
		protected override bool DoWorkWriting()
		{
			if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob) || !FeederCountryStateCityJob.Instance.HasDataLoaded ||
				!FeederCountryStateJob.Instance.HasDataLoaded)
			{
				return false;
			}

			_hasNewDataToWrite = false; // reset before query feed
			var ret = base.DoWorkWriting();

			if (ret)
			{
				// After a successful write, the output file goes to the synthetic and real-user
				// partition updater services and to the real-user log servers.
				_feederMachineJob?.SendFileToServers(DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic
					| FeederMachineJob.SendToMachineFlags.LogServersRealUser | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);

				// Only a writer that also keeps the dictionary has a lookup cache to refresh. A
				// full run or a delta with deletions also sets the flag.
				if (_hasNewDataToWrite && UseConnectionWithDictionary)
				{
					UpdateIPOverridesCache();
				}
			}
			
			return ret;
		}

		/// <summary>
		/// A delta run picks rows whose ChangeDate lies between the watermark minus
		/// DeltaFeedBackwardsBufferSec and the start time plus DeltaFeedFutureBufferSec, then adds
		/// deletions from the change log. A full run picks only active rows. The watermark and
		/// last-feed time advance only when the run qualifies.
		/// </summary>
		protected override void DoWorkWritingQuery()
		{
			var isDelta = CurrentIsDelta;
			var logger = Log;
			var timer = new LoggerTimer(logger, $"FeederGeographyIpAddressOverrideJob.DoWorkWritingQuery ({(isDelta ? "delta" : "full")})");

			var conn = Connection;

			// We need a longer timeout to prevent errors: Execution Timeout Expired. The timeout period elapsed prior to completion of the operation or the server is not responding.
			var efDataContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
			var geographyIpAddressOverridesQuery = efDataContext.GeographyIpAddressOverride;

			FeederGeographyIpAddressOverride feeder;
			// Window example: a watermark of 10:00:00 with a 60 s backwards buffer starts the
			// query at 09:59:00, overlapping the previous run so rows saved near its end are read
			// again.
			var utcQueryEnd = timer.UtcStartTime.AddSeconds(DeltaFeedFutureBufferSec);
			var maxChangeDate = DateTime.MinValue;
			var maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
			DateTime maxDeletedLogTime = DateTime.MinValue;
			List<long> deletedSearchIds = null;
			bool newDataToWrite = false;
			var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);

			IQueryable<GeographyIpAddressOverride> queryResults;

			if (isDelta)
			{
				queryResults = geographyIpAddressOverridesQuery.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd);
			}
			else
			{
				queryResults = geographyIpAddressOverridesQuery.Where(c => c.StatusTypeId == (int)AvailableStatusType.Active);
			}

			// Each row becomes a feeder item, gets its state and country filled in, and is added;
			// any row returned in a delta counts as new data.
			foreach (var item in queryResults)
			{
				if (isDelta)
				{
					newDataToWrite = true;
				}

				feeder = new FeederGeographyIpAddressOverride(item);
				feeder.PopulateStateAndCountry();
				Add(feeder);

				if (feeder.ChangeDate > maxChangeDate)
				{
					maxChangeDate = feeder.ChangeDate;
				}
			}

			if (isDelta)
			{
				// check for deleted geography ip address overrides
				deletedSearchIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd,
					AvailableObjectType.GeographyIpAddressOverride, conn, logger, ref maxDeletedLogTime, true);
				if (deletedSearchIds != null)
				{
					foreach (long id in deletedSearchIds)
					{
						// A deleted row is added as an item built from its id alone.
						feeder = new FeederGeographyIpAddressOverride((int)id);
						Add(feeder);
					}
				}
			}

			// | binds tighter than &&, so this reads CountList > 0 && (!isDelta | newDataToWrite).
			// A full run qualifies when it has items, but a delta qualifies only when the query
			// returned a changed row, so deletions alone leave the times unchanged.
			if (CountList > 0 && !isDelta | newDataToWrite)
			{
				// The watermark is capped at the run start: a max ChangeDate of 12:00:30 inside
				// the future buffer of a run started at 12:00:00 stores 12:00:00, so the next
				// delta reads that row again.
				if (!maxChangeDate.Equals(DateTime.MinValue))
					UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(timer.UtcStartTime, maxChangeDate));

				UpdateLastFeedUtc(isDelta);

				timer.Counter = CountList;
			}

			// Unlike the condition above, deletions alone set the flag here, so the lookup cache
			// is still rebuilt after such a delta.
			_hasNewDataToWrite = newDataToWrite || !isDelta || (deletedSearchIds != null && deletedSearchIds.Count > 0);

			timer.Stop(LoggerFile, nameof(DoWorkWritingQuery));
		}

		protected override DateTime GetChangeDate(FeederGeographyIpAddressOverride value) => value.ChangeDate;

		/// <summary>
		/// Monitor ids arrive as long and are narrowed to the dictionary's int key.
		/// </summary>
		protected override object GetMonitorItem(long id) => this[(int)id];

		protected override string CreateAdditionalTableRecordsForSearchOnClick()
		{
			return MonitorParameter.CreateTableRecordForSearchOnClick(ListMonitorParameters, "GeoIP Override Configuration", false);
		}

		protected override string GetMonitorContentAdditionalHeaders(MonitorFormat format)
		{
			return AdditionalHeaders;
		}

		protected override string GetMonitorContentAdditionalContent(MonitorFormat format, FeederGeographyIpAddressOverride item)
		{
			var ret = new HtmlWriter();

			// Each id column links to its own job's monitor page, and null ids give empty cells.
			// Divisions use the report division job when it exists, else the feeder division job.
			ret.Td(item.ClientId.HasValue ? MonitorQuerySingleton.GetMonitorAnchor(FeederClientJob.Instance, item.ClientId.Value) : null)
				.Td(item.DivisionId.HasValue ? MonitorQuerySingleton.GetMonitorAnchor((IMonitorQuery)ReportFeederDivisionJob.Instance ?? FeederDivisionJob.Instance, item.DivisionId.Value) : null)
				.Td(item.CountryId.HasValue ? MonitorQuerySingleton.GetMonitorAnchor(FeederCountryJob.Instance, item.CountryId.Value) : null)
				.Td(item.StateId.HasValue ? MonitorQuerySingleton.GetMonitorAnchor(FeederCountryStateJob.Instance, item.StateId.Value) : null)
				.Td(item.CityId.HasValue ? MonitorQuerySingleton.GetMonitorAnchor(FeederCountryStateCityJob.Instance, item.CityId.Value) : null);

			return ret.ToString();
		}

		/// <summary>
		/// Filters by c or d, both parsed as 16-bit integers. A value that is missing, unparsable
		/// or not above zero is ignored, and client wins over division when both are given.
		/// </summary>
		protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<FeederGeographyIpAddressOverride> listItems, ref string extraTitleInfo)
		{
			short divisionId = 0, clientId = 0;
			string val;
			if (parameters.TryGetValue(MonitorParameterClientIdKey, out val))
			{
				Int16.TryParse(val, out clientId);
			}
			if (parameters.TryGetValue(MonitorParameterDivisionIdKey, out val))
			{
				Int16.TryParse(val, out divisionId);
			}

			Func<FeederGeographyIpAddressOverride, bool> compareFunction = null;
			string extraTitle = null;
			if (clientId > 0)
			{
				compareFunction = f => clientId == f.ClientId;
				extraTitle = $"client={clientId}";
			}
			else if (divisionId > 0)
			{
				compareFunction = f => divisionId == f.DivisionId;
				extraTitle = $"division={divisionId}";
			}

			if (compareFunction != null)
			{
				// titles
				extraTitleInfo += ((string.IsNullOrEmpty(extraTitleInfo)) ? ":" : "|") + extraTitle;

				// items
				if (listItems == null)
					listItems = new List<FeederGeographyIpAddressOverride>();

				// An empty list is filled from the whole dictionary; a list already filled by
				// other criteria is narrowed in place instead.
				var count = listItems.Count;
				if (count == 0)
				{
					lock (_lockDictionary)
					{
						FeederGeographyIpAddressOverride feeder;
						foreach (var kvp in _dictionary)
						{
							feeder = kvp.Value;
							if (compareFunction(feeder))
							{
								listItems.Add(feeder);
							}
						}
					}
				}
				else
				{
					for (var i = 0; i < count; i++)
					{
						var item = listItems[i];
						if (!compareFunction(item))
						{
							// remove it
							listItems.RemoveAt(i--);
							// The index is stepped back and count reduced so the item shifted into
							// slot i is checked next.
							count--;
						}
					}
				}
			}
		}

		/// <summary>
		/// Resolves an address level by level: division first, then client, then the server-wide
		/// set, stopping at the first level with a hit. Within a level an exact address beats any
		/// CIDR match. Returns false with all outputs null when the address is null or nothing
		/// matches.
		/// </summary>
		public bool Find(
			IPAddressStruct? address,
			int? clientId,
			int? divisionId,
			out int? foundCityId,
			out short? foundStateId,
			out byte? foundCountryId)
		{
			foundCityId = null;
			foundStateId = null;
			foundCountryId = null;

			if (!address.HasValue)
				return false;

			Dictionary<(AvailableObjectType, int), Dictionary<IPAddressStruct, object>> localDictionaryCache;
			// Only the reference is read under the lock; the cache is then used unlocked, since
			// UpdateIPOverridesCache replaces it instead of changing it.
			lock (_lockCache)
			{
				localDictionaryCache = _dictionaryCidrToIpAddressCache;
			}

			byte[] ipBytes = null;
			var ip = address.Value;

			IpOverrideValue cacheValue = null;
			if (divisionId.HasValue)
			{
				var divisionCacheKey = (AvailableObjectType.Division, divisionId.Value);
				if (localDictionaryCache.TryGetValue(divisionCacheKey, out var divisionCache))
				{
					// Bytes are computed at most once, on the first level present in the cache.
					ipBytes ??= ip.GetAddressBytes();
					cacheValue = FindInCache(ipBytes, ip, divisionCache);
				}
			}

			if (cacheValue == null && clientId.HasValue)
			{
				var clientCacheKey = (AvailableObjectType.Client, clientId.Value);
				if (localDictionaryCache.TryGetValue(clientCacheKey, out var clientCache))
				{
					ipBytes ??= ip.GetAddressBytes();
					cacheValue = FindInCache(ipBytes, ip, clientCache);
				}
			}

			if (cacheValue == null)
			{
				var serverCacheKey = (AvailableObjectType.Server, 0);
				if (localDictionaryCache.TryGetValue(serverCacheKey, out var serverCache))
				{
					ipBytes ??= ip.GetAddressBytes();
					cacheValue = FindInCache(ipBytes, ip, serverCache);
				}
			}

			bool found = cacheValue != null;
			if (found)
			{
				foundCityId = cacheValue.CityId;
				foundStateId = cacheValue.StateId;
				foundCountryId = cacheValue.CountryId;
			}

			return found;
		}

		/// <summary>
		/// Stores CurrentFeedTimeUtc under the delta or full parameter, depending on the run type.
		/// </summary>
		private void UpdateLastFeedUtc(bool isDelta)
		{
			if (isDelta)
			{
				_parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
			}
			else
			{
				_parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
			}
		}

		/// <summary>
		/// Updates both the live watermark used by the next delta query and its stored parameter.
		/// </summary>
		private void UpdateMaxChangeDatePrevUtc(DateTime value)
		{
			MaxChangeDatePrevUtc = value;
			_parameters[ParameterMaxChangeDatePrevUtc].Value = value;
		}
	}
}
