/*
 * Loads site blacklist entries from the database into a compressed feeder file that is sent to
 * other servers. Processes with a connection query either a delta, a change-date window plus
 * deleted ids from the change log, or a full set of rows with status 0. Processes without a
 * connection read the file and rebuild lookup containers grouped by scope: system,
 * system-division, client, division and glimpse site. IsMatch checks a site, user agent and IP
 * address against those containers in a fixed order. AddParameters fills static settings through
 * config handlers, and Initialize copies them into the instance; FeederDivisionJob must be
 * initialized first.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;

using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// Summary description for FeederGlimpseSiteBlacklistEntryJob
	/// </summary>
	public class FeederGlimpseSiteBlacklistEntryJob : DictionaryDeltaFullFeederJob<int, FeederGlimpseSiteBlacklistEntry>
	{
		#region Static Fields, Constants, Read-only, Local Members

		/// <summary>
		/// Passed to SingletonAlreadyInitializedException when Init is called a second time.
		/// </summary>
		public const string ClassName = "FeederGlimpseSiteBlacklistEntryJob";


		#region Lock Objects

		/// <summary>
		/// Guards the five counts and the container references. UpdateContainers replaces them
		/// under this lock, and IsMatch and the monitor records read them under it, so readers see
		/// one consistent rebuild.
		/// </summary>
		private object _lockContainers = new object();

		#endregion Lock Objects

		#region Feeder Job

		// const
		private const string FeederJobType = "GlimpseSiteBlacklistEntry";
		/// <summary>
		/// Handed to the base constructor as the output file; the constructor also sets
		/// IsCompressed, matching the gzip extension.
		/// </summary>
		private const string FeederFileName = "feeder_glimpse_site_blacklist_entry.dat.gz";

		/// <summary>
		/// Query key for the monitor. When present, GetMonitorResults lists the entries whose
		/// user-agent pattern matches its value instead of the base results.
		/// </summary>
		private const string MonitorParameterUserAgent = "ua";

		#endregion Feeder Job


		#region Parameter Names

		// Shared members

		// static members
		// Delta
		private static readonly string ParameterLastDeltaFeedUtc = String.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
		private static readonly string ParameterLastDeltaFeedUtcDescription = String.Format(CultureInfo.InvariantCulture,
			"Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);
		/// <summary>
		/// Each name inserts FeederJobType into a fixed pattern, so this one reads
		/// LastFullFeedGlimpseSiteBlacklistEntryUtc; the names are also the keys used to write back
		/// through _parameters.
		/// </summary>
		private static readonly string ParameterLastFullFeedUtc = String.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
		private static readonly string ParameterLastFullFeedUtcDescription = String.Format(CultureInfo.InvariantCulture,
			"Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);
		private static readonly string ParameterMaxCachedMetrics = String.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
		private static readonly string ParameterMaxCachedMetricsDescription = String.Format(CultureInfo.InvariantCulture,
			"Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);
		/// <summary>
		/// The delta query's lower bound is this stored value minus the backward buffer, so each
		/// delta resumes near the newest change the previous run saw.
		/// </summary>
		private static readonly string ParameterMaxChangeDatePrevUtc = String.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
		private static readonly string ParameterMaxChangeDatePrevUtcDescription = String.Format(CultureInfo.InvariantCulture,
			"Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.",
			FeederJobType);
		private static readonly string ParameterRunFreqSecDelta = String.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
		private static readonly string ParameterRunFreqSecDeltaDescription = String.Format(CultureInfo.InvariantCulture,
			"Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
		private static readonly string ParameterRunFreqSecFull = String.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);

		private static readonly string ParameterRunFreqSecFullDescription = String.Format(CultureInfo.InvariantCulture,
			"Specifies the frequency for running the full feed for the {0}.", FeederJobType);

		#endregion Parameter Names

		#region Parameter Values

		// Shared members
		private static readonly MonitorParameter MonitorParameterUserAgentObject = new MonitorParameter(MonitorParameterUserAgent, "User-Agent",
			MonitorParameter.DataType.String, null, 200, true, false);

		/// <summary>
		/// Set by AddParameters. UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc index it by the
		/// names above, so those parameters must have been added with isHost false.
		/// </summary>
		private static ConfigParameterContainer _parameters;

		// static members
		private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;

		/// <summary>
		/// Hold the limit defaults until an OnSetValue handler stores a configured value;
		/// Initialize copies them into the instance properties.
		/// </summary>
		private static int _runFreqSecDeltaStatic = RunFreqSecDeltaLimits.DefaultInt;
		private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;

		/// <summary>
		/// Stay at DateTime.MinValue unless configured; Initialize passes them through
		/// ChangeDateLimits.Validate before use.
		/// </summary>
		private static DateTime _lastDeltaFeedUtcStatic;
		private static DateTime _lastFullFeedUtcStatic;
		private static DateTime _maxChangeDatePrevUtcStatic;

		#endregion Parameter Values

		#region Static Fields

		/// <summary>
		/// Set once by Init and exposed through Instance.
		/// </summary>
		private static FeederGlimpseSiteBlacklistEntryJob _instance;

		#region Lock Objects

		/// <summary>
		/// Serializes Init so that two concurrent callers cannot both create an instance.
		/// </summary>
		private static object _lockGlimpseSite = new object();

		#endregion Lock Objects

		#endregion Static Fields

		#region Local Members

		/// <summary>
		/// Keyed by each entry's ObjectId cast to int, with all entries of that owner in one list.
		/// UpdateContainers builds them, and each stays null when no entry of that scope exists.
		/// </summary>
		private Dictionary<int, List<FeederGlimpseSiteBlacklistEntry>> _dictionaryBlacklistEntriesClient;
		private Dictionary<int, List<FeederGlimpseSiteBlacklistEntry>> _dictionaryBlacklistEntriesDivision;
		private Dictionary<int, List<FeederGlimpseSiteBlacklistEntry>> _dictionaryBlacklistEntriesGlimpseSite;

		/// <summary>
		/// Fetched in Initialize. The machine job sends the written file, and the division job
		/// resolves a division's parent client in IsMatch.
		/// </summary>
		private FeederDivisionJob _feederDivisionJob;
		private FeederMachineJob _feederMachineJob;

		/// <summary>
		/// Per-scope totals from the last UpdateContainers, shown in the monitor records.
		/// </summary>
		private int _countEntriesSystem;
		private int _countEntriesSystemDivision;
		private int _countEntriesClient;
		private int _countEntiresDivision;
		private int _countEntriesGlimpseSite;

		/// <summary>
		/// Flat lists for the two scopes that have no owner id; null when empty, which the private
		/// IsMatch treats as no match.
		/// </summary>
		private List<FeederGlimpseSiteBlacklistEntry> _listBlacklistEntriesSystem;
		private List<FeederGlimpseSiteBlacklistEntry> _listBlacklistEntriesSystemDivision;

		#endregion Local Members

		#endregion Static Fields, Constants, Read-only, Local Members


		#region Constructor

		/// <summary>
		/// Protected, so instances are created only through Init. Compression is switched on for
		/// the feeder file.
		/// </summary>
		protected FeederGlimpseSiteBlacklistEntryJob(bool useConnection, bool useConnectionWithDictionary)
			: base(useConnection, useConnectionWithDictionary, FeederFileName)
		{
			// IsCompressed
			IsCompressed = true;
		} //endof default constructor

		#endregion Constructor


		#region Add Parameters

		/// <summary>
		/// Registers this job's settings on the container and keeps a reference to it for later
		/// write-backs. Frequency and timestamp settings are added only when isHost is false, while
		/// the cached-metrics limit is always added. Each handler stores the new value in the
		/// matching static field, which Initialize reads later.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
		{
			// Set
			_parameters = parameters;

			ConfigParameter configParameter;

			// Delta/Full Frequencies
			if (!isHost)
			{
				// ParameterRunFreqSecDelta - Delta
				configParameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, RunFreqSecDeltaLimits);
				// Casting sender is valid because the handler is attached only to this
				// ConfigParameter.
				configParameter.OnSetValue += (sender, e) => { _runFreqSecDeltaStatic = ((ConfigParameter) sender).ValueInt; };

				parameters.Add(configParameter);

				// ParameterRunFreqSecFull - Full
				configParameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, RunFreqSecFullLimits);
				configParameter.OnSetValue += (sender, e) => { _runFreqSecFullStatic = ((ConfigParameter) sender).ValueInt; };

				parameters.Add(configParameter);

				// ParameterLastDeltaFeedUtc
				configParameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue,
					ConfigParameter.InputTypes.DateTimeUtc);
				configParameter.OnSetValue += (sender, e) => { _lastDeltaFeedUtcStatic = ((ConfigParameter) sender).ValueDateTime; };

				parameters.Add(configParameter);

				// ParameterLastFullFeedUtc
				configParameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue,
					ConfigParameter.InputTypes.DateTimeUtc);
				configParameter.OnSetValue += (sender, e) => { _lastFullFeedUtcStatic = ((ConfigParameter) sender).ValueDateTime; };

				parameters.Add(configParameter);

				// ParameterMaxChangeDatePrevUtc
				configParameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue,
					ConfigParameter.InputTypes.DateTimeUtc);
				configParameter.OnSetValue += (sender, e) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter) sender).ValueDateTime; };

				parameters.Add(configParameter);
			} //endof ParameterRunFreqSecDelta

			// Max Cached Metrics

			// ParameterMaxCachedMetrics
			configParameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits);
			// Added for host and non-host processes alike, unlike the settings above.
			configParameter.OnSetValue += (sender, e) => { _maxCachedMetricsStatic = ((ConfigParameter) sender).ValueInt; };

			parameters.Add(configParameter);
		} //endof AddParameters()

		#endregion Add Parameters


		#region Init

		/// <summary>
		/// Same as the two-argument overload, with useConnectionWithDictionary false.
		/// </summary>
		public static FeederGlimpseSiteBlacklistEntryJob Init(bool useConnection)
		{
			return Init(useConnection, false);
		} //endof Init()

		/// <summary>
		/// Creates the singleton, registers it with MonitorQuerySingleton and returns it. Any later
		/// call throws, even with different arguments, so it must run exactly once per process.
		/// </summary>
		public static FeederGlimpseSiteBlacklistEntryJob Init(bool useConnection, bool useConnectionWithDictionary)
		{
			lock (_lockGlimpseSite)
			{
				if (_instance == null)
				{
					_instance = new FeederGlimpseSiteBlacklistEntryJob(useConnection, useConnectionWithDictionary);

					MonitorQuerySingleton.Instance.Add(_instance);
				}
				else
				{
					throw new SingletonAlreadyInitializedException(ClassName);
				} //endof _instance
			} //endof lock

			return _instance;
		} //endof Init()

		#endregion Init


		#region Properties

		/// <summary>
		/// Null until Init has run.
		/// </summary>
		public static FeederGlimpseSiteBlacklistEntryJob Instance
		{
			get { return _instance; }
		} //endof Instance()

		public override string MonitorDescription
		{
			get
			{
				return String.Format(CultureInfo.InvariantCulture,
					"Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip",
					FeederJobType);
			}
		}

		/// <summary>
		/// Identifier under which the monitor lists this job.
		/// </summary>
		public override string MonitorName
		{
			get { return "glimpse-site-blacklist-entry"; }
		}

		#endregion Properties

		#region Methods

		#region Private

		/// <summary>
		/// Appends the entry to the list for its ObjectId. The dictionary is created with capacity
		/// 101 on first use, and ref lets the caller's null local receive it. For example, two
		/// entries with ObjectId 7 end up in one list under key 7.
		/// </summary>
		private static void AddToContainer(FeederGlimpseSiteBlacklistEntry entry,
			ref Dictionary<int, List<FeederGlimpseSiteBlacklistEntry>> dictionaryEntries)
		{
			int id = (int) entry.ObjectId;

			if (dictionaryEntries == null)
				dictionaryEntries = new Dictionary<int, List<FeederGlimpseSiteBlacklistEntry>>(101);

			List<FeederGlimpseSiteBlacklistEntry> entries;

			if (!dictionaryEntries.TryGetValue(id, out entries))
			{
				entries = new List<FeederGlimpseSiteBlacklistEntry>();

				dictionaryEntries[id] = entries;
			} //endof if TryGetValue()

			entries.Add(entry);
		} //endof AddToContainer()

		/// <summary>
		/// Returns true at the first entry that matches, because the loop condition stops once
		/// isMatch is set. A null or empty list returns false. Entries whose BlacklistType is
		/// neither IPAddress nor UserAgent leave isMatch unchanged.
		/// </summary>
		private static bool IsMatch(List<FeederGlimpseSiteBlacklistEntry> listEntries, string userAgent, IPAddressStruct addr)
		{
			int count = listEntries?.Count ?? 0;

			if (count == 0)
				return false;

			bool isMatch = false;

			for (int i = 0; i < count && !isMatch; i++)
			{
				FeederGlimpseSiteBlacklistEntry entry = listEntries[i];

				switch (entry.BlacklistType)
				{
					case AvailableGlimpseSiteBlacklistType.IPAddress:
						isMatch = entry.IsMatchIPAddress(addr);
						break;

					case AvailableGlimpseSiteBlacklistType.UserAgent:
						isMatch = entry.IsMatchUserAgent(userAgent);
						break;
				} //endof switch
			} //endof for

			return isMatch;
		} //endof IsMatch()

		#endregion Private

		#region Public

		/// <summary>
		/// Returns a monitor query's results
		/// </summary>
		public override string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
		{
			string userAgent;

			// A null parameter map or one without 'ua' falls through to the base monitor output.
			return (parameters != null && parameters.TryGetValue(MonitorParameterUserAgent, out userAgent))
				? GetUserAgentMonitorContent(userAgent) //endof if
				: base.GetMonitorResults(parameters, responseContext);
		} //endof GetMonitorResults()

		#endregion Public

		#endregion Methods

		#region Methods - Protected

		/// <summary>
		/// When UseConnection is set, the validated static timestamps and frequencies are copied
		/// into the instance properties the base feeder uses. The division job is mandatory and a
		/// missing one throws, but a missing machine job is allowed because DoWorkWriting checks
		/// for it. The base Initialize runs last, after these properties are set.
		/// </summary>
		protected override void Initialize()
		{
			// Max Cached Metrics
			MaxCachedMetrics = _maxCachedMetricsStatic;

			// Delta/Full
			if (UseConnection)
			{
				// Delta/Full Feed Utc Timestamps
				_lastDeltaFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
				_lastFullFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastFullFeedUtcStatic);

				_maxChangeDatePrevUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

				// ... instance ...
				LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
				LastFullFeedUtc = _lastFullFeedUtcStatic;

				MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;

				// Delta/Full Frequency
				RunFreqSecDelta = _runFreqSecDeltaStatic;
				RunFreqSecFull = _runFreqSecFullStatic;
			} //endof if(UseConnection)

			_feederMachineJob = FeederMachineJob.Instance;
			_feederDivisionJob = FeederDivisionJob.Instance;

			if (_feederDivisionJob == null)
				throw new SingletonNotInitializedException("FeederDivisionJob");

			// Base
			base.Initialize();
		} //endof Initialize()

		protected override IBinaryReaderWriter CreateHeader()
		{
			return new DeltaFullFeederFileHeader(2);
		} //endof CreateHeader()

		/// <summary>
		/// Returns false without writing if MachineJobUtility rejects this job. Otherwise the base
		/// writes the file, and the file is sent only when the base reports something to send and a
		/// machine job exists.
		/// </summary>
		protected override bool DoWorkWriting()
		{
			// Validate Job
			if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
				return false;

			bool doSend = base.DoWorkWriting();

			// Send to Servers
			if (doSend && _feederMachineJob != null)
			{
				_feederMachineJob.SendFileToServers(DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.LogServersRealUser);
			} //endof _feederMachineJob

			return doSend;
		} //endof DoWorkWriting()

		/// <summary>
		/// Fills the base dictionary from the database for one run and advances the stored resume
		/// point and last-feed time. The delta window runs from MaxChangeDatePrevUtc minus the
		/// backward buffer up to the start time plus the future buffer. For example, with a
		/// previous change date of 10:00:00, a 60 s backward buffer, a start of 10:05:00 and a 30 s
		/// future buffer, rows changed from 09:59:00 up to but not including 10:05:30 are read.
		/// </summary>
		protected override void DoWorkWritingQuery()
		{
			bool isDelta = CurrentIsDelta;
			var timer = new LoggerTimer(Log, "(" + (isDelta ? "delta" : "full") + ")");

			// Delta Buffers
			var dateTimeBufferPlus = timer.UtcStartTime.AddSeconds(DeltaFeedFutureBufferSec);
			var dateTimeBufferMinus = MaxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);

			// DbContext
			const int defaultCommandTimeoutSec = 300;
			// Kept for the change-log call below, which takes the connection itself rather than
			// the context.
			var connection = Connection;
			IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(Connection, defaultCommandTimeoutSec);

			var queryEntries = context.GlimpseSiteBlacklistEntry;

			FeederGlimpseSiteBlacklistEntry entry;
			IQueryable<GlimpseSiteBlacklistEntry> query;

			var dateTimeMaxChangeDate = DateTime.MinValue;

			if (isDelta)
			{
				query = queryEntries.Where(c => c.ChangeDate >= dateTimeBufferMinus && c.ChangeDate < dateTimeBufferPlus);
			} //endof if delta
			else
			{
				// Only a full run filters on status 0; the delta query above has no status filter,
				// so changed rows of any status are read.
				query = queryEntries.Where(c => c.StatusTypeId == 0);
			} //endof else full


			// Set only when the delta query returns at least one row. Deleted ids alone do not set
			// it, so a delta with only deletions adds them but skips the timestamp updates below.
			bool hasDeletedEntries = false;

			foreach (var glimpseSiteBlacklistEntry in query)
			{
				if (isDelta)
					hasDeletedEntries = true;

				entry = new FeederGlimpseSiteBlacklistEntry(glimpseSiteBlacklistEntry);

				Add(entry);

				// Max Change Date
				if (entry.ChangeDate > dateTimeMaxChangeDate)
					dateTimeMaxChangeDate = entry.ChangeDate;
			} //endof foreach

			// Deleted Objects
			var dateTimeMaxChangeDateDeleted = DateTime.MinValue;

			// Deleted ids come from the change log for the GlimpseSite object type over the same
			// window, in deltas only. Each id becomes an entry built from the id alone and is
			// added like a normal row.
			var objectIds = isDelta
				? ChangeLogUtilityEF.GetMostRecentDeletedObjects(dateTimeBufferMinus, dateTimeBufferPlus, AvailableObjectType.GlimpseSite,
					connection, Log, ref dateTimeMaxChangeDateDeleted, true)
				: null;

			if (objectIds != null)
			{
				foreach (long objectId in objectIds)
				{
					entry = new FeederGlimpseSiteBlacklistEntry((int) objectId);

					Add(entry);
				} //endof foreach
			} //endof if objectIds

			// Timestamps advance after a full run that loaded anything, or after a delta whose
			// query returned rows.
			if 
				(0 < CountList
					&& (!isDelta || hasDeletedEntries)
				)
			{
				// Clamping to the run start keeps a future-dated change from moving the resume
				// point past this run. For example, a newest change at 10:07 with a start at 10:05
				// stores 10:05.
				if (!dateTimeMaxChangeDate.Equals(DateTime.MinValue))
					UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(timer.UtcStartTime, dateTimeMaxChangeDate));

				UpdateLastFeedUtc(isDelta);

				// Done
				timer.Counter = CountList;
			} //endof 0<CountList

			timer.Stop();
		} //endof DoWorkWritingQuery()

		// Read/Write

		protected override bool DoWorkReading()
		{
			// Only processes without a connection rebuild the lookup containers; they are the ones
			// that serve IsMatch from the file.
			bool doSend = base.DoWorkReading();

			if (doSend && !UseConnection)
				UpdateContainers();

			return doSend;
		}

		protected override DateTime GetChangeDate(FeederGlimpseSiteBlacklistEntry value)
		{
			return value.ChangeDate;
		} //endof GetChangeDate()

		/// <summary>
		/// Monitor ids are long; the dictionary key is int.
		/// </summary>
		protected override object GetMonitorItem(long id)
		{
			return this[(int) id];
		} //endof GetMonitorItem()

		protected override string GetMonitorContentKeyValueRecords(MonitorFormat format)
		{
			var writer = new HtmlWriter();

			writer.Append(base.GetMonitorContentKeyValueRecords(format));

			// Reading under the lock keeps the counts and dictionary sizes from the same rebuild.
			lock (_lockContainers)
			{
				writer
					.TableKeyValueRecord("Count-Entries-System", _countEntriesSystem)

					.TableKeyValueRecord("Count-Clients", _dictionaryBlacklistEntriesClient != null
						? _dictionaryBlacklistEntriesClient.Count
						: 0)
					.TableKeyValueRecord("Count-Entries-Client", _countEntriesClient)

					.TableKeyValueRecord("Count-Divisions", _dictionaryBlacklistEntriesDivision != null
						? _dictionaryBlacklistEntriesDivision.Count
						: 0)
					.TableKeyValueRecord("Count-Entries-Division", _countEntiresDivision)

					.TableKeyValueRecord("Count-Glimpse-Sites", _dictionaryBlacklistEntriesGlimpseSite != null
						? _dictionaryBlacklistEntriesGlimpseSite.Count
						: 0)
					.TableKeyValueRecord("Count-Entries-Glimpse-Site", _countEntriesGlimpseSite);
			} //endof lock

			return writer.ToString();
		} //endof GetMonitorContentKeyValueRecords()

		protected override string CreateAdditionalTableRecordsForSearchOnClick()
		{
			return MonitorParameterUserAgentObject.CreateTableRecordForSearchOnClick();
		} //endof CreateAdditionalTableRecordsForSearchOnClick()

		#endregion Methods - Protected

		#region Methods - Public

		/// <summary>
		/// Checks scopes in this order: system, the site's own entries, then by division. A site
		/// with a positive DivisionId checks its division's entries and then the parent client's
		/// entries. A site with DivisionId 0 or less checks only the system-division list. Before
		/// the first UpdateContainers, every container is null and the result is false.
		/// </summary>
		public bool IsMatch(FeederGlimpseSite glimpseSite, string userAgent, IPAddress addr)
		{
			bool isMatch = false;

			List<FeederGlimpseSiteBlacklistEntry> listEntries;
			// Converted once, outside the lock, and reused for every list checked.
			IPAddressStruct ip = new IPAddressStruct(addr);

			lock (_lockContainers)
			{
				// System
				isMatch = IsMatch(_listBlacklistEntriesSystem, userAgent, ip);

				// GlimpseSite
				if (!isMatch && _dictionaryBlacklistEntriesGlimpseSite != null
					&& _dictionaryBlacklistEntriesGlimpseSite.TryGetValue(glimpseSite.Id, out listEntries))
				{
					isMatch = IsMatch(listEntries, userAgent, ip);
				}

				// Division
				if (!isMatch)
				{
					var divisionId = glimpseSite.DivisionId;

					if (0 < divisionId)
					{
						// Division
						if (_dictionaryBlacklistEntriesDivision != null
						    && _dictionaryBlacklistEntriesDivision.TryGetValue(divisionId, out listEntries))
						{
							isMatch = IsMatch(listEntries, userAgent, ip);
						}

						// Client
						if (!isMatch && _dictionaryBlacklistEntriesClient != null && _feederDivisionJob != null)
						{
							// The client dictionary is looked up with the division's own ObjectId,
							// and only when the division is marked as a parent client.
							var division = _feederDivisionJob[divisionId];

							if (division != null && division.IsParentClient
							    && _dictionaryBlacklistEntriesClient.TryGetValue((int) division.ObjectId, out listEntries))
							{
								isMatch = IsMatch(listEntries, userAgent, ip);
							}
						} //endof Client
					} //endof Division
					else
					{
						// System-Division
						isMatch = IsMatch(_listBlacklistEntriesSystemDivision, userAgent, ip);
					} //endof System-Division
				} //endof Division
			} //endof lock

			return isMatch;
		} //endof IsMatch()

		#endregion Methods - Public

		#region Methods - Private

		/// <summary>
		/// Writes the current feed time into the config parameter for the kind of run that just
		/// finished.
		/// </summary>
		private void UpdateLastFeedUtc(bool isDelta)
		{
			if (isDelta)
				_parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
			else
				_parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
		} //endof UpdateLastFeedUtc()

		/// <summary>
		/// Updates both the instance property and the config parameter, so the next run and the
		/// stored setting agree.
		/// </summary>
		private void UpdateMaxChangeDatePrevUtc(DateTime value)
		{
			MaxChangeDatePrevUtc = value;

			_parameters[ParameterMaxChangeDatePrevUtc].Value = value;
		} //endof UpdateMaxChangeDatePrevUtc()

		/// <summary>
		/// Groups every entry in the base dictionary by ObjectType into new locals under
		/// _lockDictionary, then swaps them into the fields under _lockContainers. The two locks
		/// are never held together, and IsMatch never sees a half-built container. Entries of any
		/// other ObjectType are counted in the timer but not stored. A null _dictionary leaves
		/// every container null and every count zero.
		/// </summary>
		private void UpdateContainers()
		{
			var timer = new LoggerTimer(Log);

			List<FeederGlimpseSiteBlacklistEntry> entriesSystem = null;
			List<FeederGlimpseSiteBlacklistEntry> entriesSystemDivision = null;

			Dictionary<int, List<FeederGlimpseSiteBlacklistEntry>> entriesDictClient = null;
			Dictionary<int, List<FeederGlimpseSiteBlacklistEntry>> entriesDictDivision = null;
			Dictionary<int, List<FeederGlimpseSiteBlacklistEntry>> entriesDictGlimpseSite = null;

			FeederGlimpseSiteBlacklistEntry entry;

			int countEntriesSystem = 0;
			int countEntriesSystemDivision = 0;
			int countEntriesDivisions = 0;
			int countEntriesClient = 0;
			int countEntriesGlimpseSite = 0;

			lock (_lockDictionary)
			{
				if (_dictionary != null)
				{
					foreach (KeyValuePair<int, FeederGlimpseSiteBlacklistEntry> kvp in _dictionary)
					{
						entry = kvp.Value;

						timer.Counter++;

						switch (entry.ObjectType)
						{
							case AvailableObjectType.System:
								if (entriesSystem == null)
									entriesSystem = new List<FeederGlimpseSiteBlacklistEntry>();

								entriesSystem.Add(entry);
								countEntriesSystem++;
								break;

							case AvailableObjectType.SystemDivision:
								if (entriesSystemDivision == null)
									entriesSystemDivision = new List<FeederGlimpseSiteBlacklistEntry>();

								entriesSystemDivision.Add(entry);
								countEntriesSystemDivision++;
								break;

							case AvailableObjectType.Client:
								AddToContainer(entry, ref entriesDictClient);

								countEntriesClient++;
								break;

							case AvailableObjectType.Division:
								AddToContainer(entry, ref entriesDictDivision);

								countEntriesDivisions++;
								break;

							case AvailableObjectType.GlimpseSite:
								AddToContainer(entry, ref entriesDictGlimpseSite);

								countEntriesGlimpseSite++;
								break;
						} //endof switch
					} //endof foreach kvp
				} //endof hashtable not null
			} //endof lock

			// Each container is assigned as a whole, so a scope that no longer has entries becomes
			// null rather than keeping stale lists.
			lock (_lockContainers)
			{
				_countEntiresDivision = countEntriesDivisions;
				_countEntriesClient = countEntriesClient;
				_countEntriesGlimpseSite = countEntriesGlimpseSite;
				_countEntriesSystem = countEntriesSystem;
				_countEntriesSystemDivision = countEntriesSystemDivision;

				_dictionaryBlacklistEntriesClient = entriesDictClient;
				_dictionaryBlacklistEntriesDivision = entriesDictDivision;
				_dictionaryBlacklistEntriesGlimpseSite = entriesDictGlimpseSite;

				_listBlacklistEntriesSystem = entriesSystem;
				_listBlacklistEntriesSystemDivision = entriesSystemDivision;
			} //endof lock

			// Logs the per-scope totals with the elapsed time.
			timer.Suffix = $"system={countEntriesSystem}, system_division={countEntriesSystemDivision}, client={countEntriesClient}, division={countEntriesDivisions}, glimpse_site={countEntriesGlimpseSite}";
			timer.Stop();
		} //endof UpdateContainers()

		// Monitor
		private string GetUserAgentMonitorContent(string ua)
		{
			// Builds an HTML page for the 'ua' query. The value is HTML-encoded in the title, and
			// each matching entry is shown as a table row, or "No matches" when there are none.
			var writer = new HtmlWriter();

			// Template
			writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(MonitorFormat.Html, MonitorQuerySingleton.GetMonitorAnchor(this) + ":"
				+ MonitorParameterUserAgent + "=" + WebUtility.HtmlEncode(ua)));

			// Query
			var entries = GetAllMatchingEntries(ua);

			if (entries.Any())
			{
				writer.Bold("Notes:")
					.Ul()
					.Li($"The Object-Type: '{AvailableObjectType.System}' indicates the entry applies to the entire system.")
					.Li($"The Object-Type: '{AvailableObjectType.SystemDivision}' indicates the entry applies only to the system division.")
					.UlEnd()
					.Hr();

				writer.Bold("Matches:")
					.Table()
					.Tr()
					.Th("ID")
					.Th("Regex")
					.Th("Object-Type")
					.Th("Object-ID")
					.TrEnd();

				// An ObjectId of 0 or less is shown as an empty cell, as for the system scopes,
				// which have no owner.
				foreach (var matchingEntry in entries)
				{
					writer.Tr()
						.Td(matchingEntry.Id)
						.Td(matchingEntry.Name)
						.Td(matchingEntry.ObjectType)
						.Td(matchingEntry.ObjectId > 0 ? matchingEntry.ObjectId.ToString() : String.Empty)
						.TrEnd();
				}

				writer.TableEnd();
			} //endof if Any()
			else
			{
				writer.Span("No matches");
			} //endof else Any()

			return writer.BodyEndHtmlEnd().ToString();
		}

		/// <summary>
		/// Chains the matches in the order system, system-division, client, division, glimpse site.
		/// The chain is lazy, so the Any call and the foreach loop in GetUserAgentMonitorContent
		/// each run the pattern checks again.
		/// </summary>
		private IEnumerable<FeederGlimpseSiteBlacklistEntry> GetAllMatchingEntries(string ua)
		{
			return GetMatchingEntries(ua, _listBlacklistEntriesSystem, AvailableObjectType.System).Concat(
				GetMatchingEntries(ua, _listBlacklistEntriesSystemDivision, AvailableObjectType.SystemDivision)).Concat(
				GetMatchingEntries(ua, _dictionaryBlacklistEntriesClient, AvailableObjectType.Client)).Concat(
				GetMatchingEntries(ua, _dictionaryBlacklistEntriesDivision, AvailableObjectType.Division)).Concat(
				GetMatchingEntries(ua, _dictionaryBlacklistEntriesGlimpseSite, AvailableObjectType.GlimpseSite));
		}

		/// <summary>
		/// Concatenates the matches of every list in the dictionary; a null dictionary yields an
		/// empty sequence.
		/// </summary>
		private IEnumerable<FeederGlimpseSiteBlacklistEntry> GetMatchingEntries(string ua,
			Dictionary<int, List<FeederGlimpseSiteBlacklistEntry>> entriesDict, AvailableObjectType objectType)
		{
			IEnumerable<FeederGlimpseSiteBlacklistEntry> result = Enumerable.Empty<FeederGlimpseSiteBlacklistEntry>();

			if (entriesDict != null)
			{
				foreach (var kvp in entriesDict)
					result = result.Concat(GetMatchingEntries(ua, kvp.Value, objectType, kvp.Key));
			}

			return result;
		}

		/// <summary>
		/// Iterator that yields each entry whose user-agent pattern matches ua; a null sequence
		/// yields nothing. Nothing runs until the result is enumerated.
		/// </summary>
		private IEnumerable<FeederGlimpseSiteBlacklistEntry> GetMatchingEntries(string ua, IEnumerable<FeederGlimpseSiteBlacklistEntry> entries,
			AvailableObjectType objectType, int? id = null)
		{
			if (entries != null)
			{
				foreach (var entry in entries)
				{
					if (entry.IsMatchUserAgent(ua))
						yield return entry;
				}
			}
		}
		#endregion Methods - Private
	} //endof FeederGlimpseSiteBlacklistEntryJob
} //endof namespace
