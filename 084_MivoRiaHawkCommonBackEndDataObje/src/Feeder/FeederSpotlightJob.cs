/*
 * Loads spotlight rows from the Hawk EF data context into the base job's int-keyed dictionary,
 * writes them to a compressed feeder file that is sent to partition-updater servers, and answers
 * lookups for the spotlights that apply to an object. Delta runs read rows changed within a
 * buffered time window and also collect deleted ids from the change log. Full runs read every row.
 * After each successful write or read, UpdateCaches rebuilds a second dictionary keyed by
 * spotlight type, object type and object id, and GetSpotlights reads from it. AddParameters must
 * run before Init, because Initialize copies the static values that the config setters fill in,
 * and the Update helpers write back through the stored container.
 */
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
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// Singleton that manages the feed-logic so that other
	/// applications can service users
	/// possessing the instance associated with the server.
	/// <para>Only applications running in a feeder mode
	/// should perform the processing logic associated with background-work.</para>
	/// <para>All methods provided are thread-safe.</para>
	/// </summary>
	public class FeederSpotlightJob : DictionaryDeltaFullFeederJob<int, FeederSpotlight>
	{
		#region Member-Variables (static)

		/// <summary>
		/// Passed to SingletonAlreadyInitializedException when Init is called a second time.
		/// </summary>
		public const string ClassName = "FeederSpotlightJob";
		/// <summary>
		/// Interpolated into every config parameter name below, so for example
		/// ParameterLastDeltaFeedUtc becomes "LastDeltaFeedSpotlightUtc".
		/// </summary>
		private const string FeederJobType = "Spotlight";
		/// <summary>
		/// The constructor sets IsCompressed, which matches the gzip suffix of this name.
		/// </summary>
		private const string FeederFileName = "feeder_spotlight.dat.gz";
		/// <summary>
		/// Monitor query key; GetCustomMonitorResults parses its value as an int spotlight type.
		/// </summary>
		private const string MonitorParameterSpotlightType = "st";
		/// <summary>
		/// Smallest starting capacity for the lookup that UpdateCaches builds; it grows past this
		/// when the previous lookup held more keys.
		/// </summary>
		private const int DefaultSpotlightDictionaryCount = 53;

		/// <summary>
		/// Each name below is paired with a description string and is registered in AddParameters
		/// with a setter lambda that fills the matching static field.
		/// </summary>
		private static readonly string ParameterLastDeltaFeedUtc = $"LastDeltaFeed{FeederJobType}Utc";
		private static readonly string ParameterLastDeltaFeedUtcDescription = $"Specifies the most recent time (utc) in which the delta feed ran for the '{FeederJobType}' job.";
		private static readonly string ParameterLastFullFeedUtc = $"LastFullFeed{FeederJobType}Utc";
		private static readonly string ParameterLastFullFeedUtcDescription = $"Specifies the most recent time (utc) in which the full feed ran for the '{FeederJobType}' job.";
		private static readonly string ParameterMaxCachedMetrics = $"MaxCachedFeederMetrics{FeederJobType}";
		private static readonly string ParameterMaxCachedMetricsDescription = $"Specifies the max-#-of-cached {FeederJobType} feeder-metric items.";
		private static readonly string ParameterMaxChangeDatePrevUtc = $"MaxChangeDatePrev{FeederJobType}Utc";
		private static readonly string ParameterMaxChangeDatePrevUtcDescription = $"Specifies the maximum previous change-date (utc) of the data held by the last '{FeederJobType}' job run, which is used for delta-feeds to resume from the last time processing occurred.";
		private static readonly string ParameterRunFreqSecDelta = $"RunFreqSecDelta{FeederJobType}";
		private static readonly string ParameterRunFreqSecDeltaDescription = $"Specifies the frequency for running the delta feed for the {FeederJobType}.";
		private static readonly string ParameterRunFreqSecFull = $"RunFreqSecFull{FeederJobType}";
		private static readonly string ParameterRunFreqSecFullDescription = $"Specifies the frequency for running the full feed for the {FeederJobType}.";
		/// <summary>
		/// Help text returned through MonitorDescription; its last sentence describes the 'st'
		/// filter handled in GetCustomMonitorResults.
		/// </summary>
		private static readonly string MonitorDescriptionStatic = $"Displays either the {FeederJobType} totals or a specific {FeederJobType}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip" +
			"\r\nYou can also search for spotlights by spotlight-type via the 'st' parameter.";
		/// <summary>
		/// Two header cells, in the same order as the two cells written by
		/// GetMonitorContentAdditionalContent for each row.
		/// </summary>
		private static readonly string AdditionalHeadersStatic = $"{HtmlUtility.Th("Object-Type")}{HtmlUtility.Th("Object-Id")}";

		/// <summary>
		/// Provides the current max-#-of-cached feeder-metric items.
		/// </summary>
		private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
		/// <summary>
		/// Kept by AddParameters so that UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can write
		/// new values by name; those names are only added when AddParameters was called with isHost
		/// false.
		/// </summary>
		private static ConfigParameterContainer _parameters;
		/// <summary>
		/// Provides the current run-frequency (in seconds) for the delta feed.
		/// </summary>
		private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
		/// <summary>
		/// Provides the last UTC time that the delta feed occurred.
		/// </summary>
		private static DateTime _lastDeltaFeedUtcStatic;
		/// <summary>
		/// Filled from config, then passed through ChangeDateLimits.Validate in Initialize before
		/// it is copied to LastFullFeedUtc.
		/// </summary>
		private static DateTime _lastFullFeedUtcStatic;
		/// <summary>
		/// Lower bound of the next delta query once copied to MaxChangeDatePrevUtc in Initialize.
		/// </summary>
		private static DateTime _maxChangeDatePrevUtcStatic;
		/// <summary>
		/// Provides the current run-frequency (in seconds) for the full feed.
		/// </summary>
		private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

		#endregion Member-Variables (static)

		#region Member-Variables (instance)

		/// <summary>
		/// Secondary lookup from (spotlight type, object type, object id) to every spotlight with
		/// that key. UpdateCaches replaces it as a whole and GetSpotlights reads it; it stays empty
		/// until the first rebuild.
		/// </summary>
		private Dictionary<(AvailableSpotlightType type, AvailableObjectType objType, long objId), List<FeederSpotlight>> _dictionarySpotlights = new();

		#endregion Member-Variables (instance)

		#region Constructors

		/// <summary>
		/// Default-constructor is forbidden.
		/// </summary>
		protected FeederSpotlightJob(bool useConnection, bool useConnectionWithDictionary) : base(useConnection, useConnectionWithDictionary, FeederFileName) =>
			IsCompressed = true;

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Set once by Init; it stays null until then.
		/// </summary>
		public new static FeederSpotlightJob Instance { get; private set; }

		public override string MonitorName => "spotlight";

		public override string MonitorDescription => MonitorDescriptionStatic;

		#endregion Properties

		#region Methods (public)

		/// <summary>
		/// With isHost true, only the max-cached-metrics parameter is registered. The run
		/// frequencies and the three UTC timestamps are registered only for non-host callers. Each
		/// setter lambda writes a static field, and Initialize later copies those fields into the
		/// instance.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
		{
			_parameters = parameters;
			if (!isHost)
			{
				parameters.Add(new IntConfigParameter(
					ParameterRunFreqSecDelta,
					ParameterRunFreqSecDeltaDescription,
					RunFreqSecDeltaLimits,
					x => _runFreqSecDeltaStatic = x));
				parameters.Add(new IntConfigParameter(
					ParameterRunFreqSecFull,
					ParameterRunFreqSecFullDescription,
					RunFreqSecFullLimits,
					x => _runFreqSecFullStatic = x));
				// All three timestamps default to DateTime.MinValue and are clamped by
				// ChangeDateLimits.Validate in Initialize.
				parameters.Add(new DateTimeConfigParameter(
					ParameterLastDeltaFeedUtc,
					ParameterLastDeltaFeedUtcDescription,
					DateTime.MinValue,
					ConfigParameter.InputTypes.utc,
					val => _lastDeltaFeedUtcStatic = val));
				parameters.Add(new DateTimeConfigParameter(
					ParameterLastFullFeedUtc,
					ParameterLastFullFeedUtcDescription,
					DateTime.MinValue,
					ConfigParameter.InputTypes.utc,
					val => _lastFullFeedUtcStatic = val));
				parameters.Add(new DateTimeConfigParameter(
					ParameterMaxChangeDatePrevUtc,
					ParameterMaxChangeDatePrevUtcDescription,
					DateTime.MinValue,
					ConfigParameter.InputTypes.utc,
					val => _maxChangeDatePrevUtcStatic = val));
			}
			// Registered in both modes, because Initialize always copies this value whether or not
			// a connection is used.
			parameters.Add(new IntConfigParameter(
				ParameterMaxCachedMetrics,
				ParameterMaxCachedMetricsDescription,
				MaxCachedMetricLimits,
				x => _maxCachedMetricsStatic = x));
		}

		/// <summary>
		/// Shortcut that leaves UseConnectionWithDictionary false, so DoWorkWriting never rebuilds
		/// the lookup for this instance.
		/// </summary>
		public static FeederSpotlightJob Init(bool useConnection) =>
			Init(useConnection, false);

		/// <summary>
		/// Creates the singleton and adds it to MonitorQuerySingleton so monitor queries can reach
		/// it. A second call throws instead of replacing the instance.
		/// </summary>
		public static new FeederSpotlightJob Init(bool useConnection, bool useConnectionWithDictionary)
		{
			if (Instance != null)
				throw new SingletonAlreadyInitializedException(ClassName);
			Instance = new FeederSpotlightJob(useConnection, useConnectionWithDictionary);
			MonitorQuerySingleton.Instance.Add(Instance);
			return Instance;
		}

		#endregion Methods (public)

		#region Methods (protected)

		protected override void Initialize()
		{
			MaxCachedMetrics = _maxCachedMetricsStatic;

			// Feed timestamps and run frequencies are copied from config only when a connection is
			// used; otherwise those properties are not set here.
			if (UseConnection)
			{
				_lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
				_lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
				_maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

				LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
				LastFullFeedUtc = _lastFullFeedUtcStatic;
				MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;

				RunFreqSecDelta = _runFreqSecDeltaStatic;
				RunFreqSecFull = _runFreqSecFullStatic;
			}

			// Called last, so the base runs with these property values already in place.
			base.Initialize();
		}

		/// <summary>
		/// The file header records FeederSpotlight.CurrentVersionValue as the data version.
		/// </summary>
		protected override IBinaryReaderWriter CreateHeader() =>
			new DeltaFullFeederFileHeader(FeederSpotlight.CurrentVersionValue);

		/// <summary>
		/// Returns false at once if ValidateFeederJob rejects this job. Otherwise it delegates to
		/// the base writer and, only when that did work, sends the output file to servers flagged
		/// PartitionUpdaterServices.
		/// </summary>
		protected override bool DoWorkWriting()
		{
			var feederMachineJob = FeederMachineJob.Instance;
			if (!MachineJobUtility.ValidateFeederJob(this, feederMachineJob))
				return false;
			var didSomething = base.DoWorkWriting();
			if (didSomething && feederMachineJob != null)
			{
				feederMachineJob.SendFileToServers(
					DirectoryOutputFileName,
					FileName,
					FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices);
				// The writer's own lookup is rebuilt only when it keeps a dictionary connection;
				// reading processes rebuild theirs in DoWorkReading.
				if (UseConnectionWithDictionary)
					UpdateCaches();
			}
			return didSomething;
		}

		/// <summary>
		/// After the base loads a new file into the dictionary, the lookup is rebuilt so
		/// GetSpotlights sees the loaded data.
		/// </summary>
		protected override bool DoWorkReading()
		{
			var didSomething = base.DoWorkReading();
			if (didSomething)
				UpdateCaches();
			return didSomething;
		}

		/// <summary>
		/// Rebuilding after the swap lets tests call GetSpotlights against the injected dictionary.
		/// </summary>
		public override void SetDictionaryForUnitTest(Dictionary<int, FeederSpotlight> dictionary)
		{
			base.SetDictionaryForUnitTest(dictionary);
			UpdateCaches();
		}

		/// <summary>
		/// Runs one delta or full query, adds each row to the base dictionary, and on delta runs
		/// adds entries for ids logged as deleted. It then advances the stored change date and
		/// last-feed time when anything was counted.
		/// </summary>
		protected override void DoWorkWritingQuery()
		{
			var isDelta = CurrentIsDelta;
			var log = Log;
			using (var logger = new LoggerTimer(
				log,
				$"({(isDelta ? "delta" : "full")})"))
			{
				var connection = Connection;
				var hawkDataContextEF = FeederUtilityEF.GetHawkDataContextEF(Connection);
				IQueryable<Spotlight> query = hawkDataContextEF.Spotlight;

				// End of the window, pushed forward by DeltaFeedFutureBufferSec; for example a
				// start time T with a 30 second buffer gives T+30s.
				var utcQueryEnd = logger.UtcStartTime.AddSeconds(DeltaFeedFutureBufferSec);
				var maxChangeDatePrev = DateTime.MinValue;
				// The window is started earlier by the backwards buffer, so rows changed near the
				// previous boundary are read again. For example, a stored 10:00:00 with a 60
				// second buffer starts the window at 09:59:00.
				var maxChangeDatePrevUtcPlusBuffer = MaxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);
				// Passed by ref to the change-log helper.
				var maxDeletedLogOid = DateTime.MinValue;
				List<long> deletedIds = null;
				var anyValueProcessed = false;

				if (isDelta)
				{
					// Delta runs filter on ChangeDate for the lower bound but on CreateDate for
					// the upper bound.
					query = query.Where(c =>
						c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer &&
						c.CreateDate < utcQueryEnd);
				}
				else
				{
					// Full runs apply no filter and read every row.
					query = query.Select(c => c);
				}

				foreach (var feederMetric in query)
				{
					// Set only on delta runs, from queried rows and not from deleted ids; the
					// check after the loop depends on this.
					if (isDelta)
						anyValueProcessed = true;
					var feederSpotlight = new FeederSpotlight(feederMetric);
					Add(feederSpotlight);
					// Tracks the newest ChangeDate seen; it stays MinValue when no rows came back.
					if (feederSpotlight.ChangeDate > maxChangeDatePrev)
						maxChangeDatePrev = feederSpotlight.ChangeDate;
				}

				// 1.) Check objects having been deleted (logged)
				if (isDelta)
				{
					// Deleted ids are read from the change log over the same buffered window as
					// the delta query.
					deletedIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(
						maxChangeDatePrevUtcPlusBuffer,
						utcQueryEnd,
						AvailableObjectType.Spotlight,
						connection,
						log,
						ref maxDeletedLogOid);
					if (deletedIds != null)
					{
						foreach (var id in deletedIds)
						{
							// Narrowed to int because the base dictionary is keyed by int.
							var intId = (int)id;
							// An entry built from the id alone is added in place of the deleted
							// row.
							Add(new FeederSpotlight(intId));
						}
					}
				}

				var countList = CountList;
				// A full run commits whenever CountList is positive. A delta run also needs at
				// least one queried row, so a delta that found only deletions leaves the stored
				// timestamps unchanged.
				if (countList > 0 && (!isDelta || anyValueProcessed))
				{
					// The newest change date is capped at the run's start time. For example, a
					// start of 12:00:00 and a newest ChangeDate of 12:05:00 store 12:00:00.
					if (!maxChangeDatePrev.Equals(DateTime.MinValue))
						UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(logger.UtcStartTime, maxChangeDatePrev));
					UpdateLastFeedUtc(isDelta);
					logger.Counter = countList;
				}
			}
		}

		/// <summary>
		/// The base job reads each value's change date through this method.
		/// </summary>
		protected override DateTime GetChangeDate(FeederSpotlight value) => value.ChangeDate;

		/// <summary>
		/// Monitor ids arrive as long and are cast to the dictionary's int key.
		/// </summary>
		protected override object GetMonitorItem(long id) => this[(int)id];

		/// <summary>
		/// Applies the 'st' monitor filter. A missing, non-numeric, zero or negative value leaves
		/// the list and title unchanged.
		/// </summary>
		protected override void GetCustomMonitorResults(
			IDictionary<string, string> parameters,
			ref List<FeederSpotlight> listItems,
			ref string extraTitleInfo)
		{
			int requestedSpotlightType = 0;
			if (parameters.TryGetValue(MonitorParameterSpotlightType, out var requestedSpotlightTypeStr))
				int.TryParse(requestedSpotlightTypeStr, out requestedSpotlightType);
			if (requestedSpotlightType > 0)
			{
				// Appends to the title with '|' after existing text, or ':' when it is empty. For
				// example, "" becomes ":spotlight-type=3" and "name=x" becomes
				// "name=x|spotlight-type=3".
				extraTitleInfo = $"{extraTitleInfo}{(!string.IsNullOrEmpty(extraTitleInfo) ? "|" : ":")}spotlight-type={requestedSpotlightType}";
				if (listItems == null)
					listItems = new List<FeederSpotlight>();
				var countListItems = listItems.Count;
				// An empty list is filled by scanning the whole dictionary under the lock; a
				// non-empty list is narrowed in place.
				if (countListItems == 0)
				{
					// NOTE: Ensure that the State-Machine is frozen during dictionary access within this scope.
					lock (_lockDictionary)
					{
						foreach (var value in _dictionary.Values)
						{
							if ((int)value.SpotlightType == requestedSpotlightType)
								listItems.Add(value);
						}
					}
				}
				else
				{
					// Stepping i and the count back after RemoveAt keeps the element that shifted
					// into the removed slot from being skipped. For example, with [type 2, type 3]
					// and st=3, index 0 is removed, i returns to 0, and the remaining type-3 item
					// is checked and kept.
					for (int i = 0; i < countListItems; i++)
					{
						var value = listItems[i];
						if ((int)value.SpotlightType != requestedSpotlightType)
						{
							listItems.RemoveAt(i--);
							countListItems--;
						}
					}
				}
			}
		}

		protected override string GetMonitorContentAdditionalHeaders(MonitorFormat format) => AdditionalHeadersStatic;

		/// <summary>
		/// Writes object type and object id cells whatever the format argument is.
		/// </summary>
		protected override string GetMonitorContentAdditionalContent(MonitorFormat format, FeederSpotlight item) =>
			HtmlUtility.Td(item.ObjectType) +
			HtmlUtility.Td(item.ObjectId);

		/// <summary>
		/// Looks up spotlights scoped to a test, and testId defaults to 0. Division and system
		/// spotlights are still combined in by GetSpotlights.
		/// </summary>
		public IEnumerable<FeederSpotlight> GetSyntheticSpotlights(AvailableSpotlightType spotlightType, int divisionId, long testId = 0) =>
			GetSpotlights(spotlightType, divisionId, AvailableObjectType.Test, testId);

		/// <summary>
		/// The sonar group id is used as the object id under the Agent object type.
		/// </summary>
		public IEnumerable<FeederSpotlight> GetEndpointSpotlights(AvailableSpotlightType spotlightType, int divisionId, int sonarGroupId) =>
			GetSpotlights(spotlightType, divisionId, AvailableObjectType.Agent, sonarGroupId);

		/// <summary>
		/// Makes three lookups: one for the given object, one for the division, and one for the
		/// system entry keyed with id 0. Returns null, not an empty sequence, when none exists, so
		/// callers must check for null. When exactly one list exists, its active entries are
		/// returned unchanged.
		/// </summary>
		public IEnumerable<FeederSpotlight> GetSpotlights(AvailableSpotlightType spotlightType, int divisionId, AvailableObjectType objectType, long id)
		{
			Dictionary<(AvailableSpotlightType type, AvailableObjectType objType, long objId), List<FeederSpotlight>> dictionarySpotlights;
			lock (_lockDictionary)
			{
				// Only the reference swap is done under the lock, because UpdateCaches always
				// builds a new dictionary and replaces it whole and never mutates the published
				// one. The lookups below can therefore run unlocked on a consistent snapshot. This
				// is empty until UpdateCaches has run at least once.
				dictionarySpotlights = _dictionarySpotlights;
			}
			dictionarySpotlights.TryGetValue((spotlightType, objectType, id), out var listSpecific);
			dictionarySpotlights.TryGetValue((spotlightType, AvailableObjectType.Division, divisionId), out var listDivision);
			dictionarySpotlights.TryGetValue((spotlightType, AvailableObjectType.System, 0), out var listSystem);

			if (listSpecific == null && listDivision == null && listSystem == null)
				return null;

			List<FeederSpotlight> filterList = null;
			if (listSpecific != null && listDivision == null && listSystem == null)
				filterList = listSpecific;
			else if (listSpecific == null && listDivision != null && listSystem == null)
				filterList = listDivision;
			else if (listSpecific == null && listDivision == null && listSystem != null)
				filterList = listSystem;

			if (filterList != null)
				return filterList.Where(s => s.IsSpotlightActive);

			// Pick the dominant spotlight info by spotlight-type based on:
			// 1.) Specific Object Theshold, or
			// 2.) Division Threshold, or
			// 3.) System Threshold defined by DivisionId=null.
			var pickedSpotlightsByType = new Dictionary<(AvailableSpotlightType spotlightType, AvailablePartitionTestReportMetricType metricType), FeederSpotlight>();
			if (listSpecific != null)
			{
				// Specific
				foreach (var spotlight in listSpecific)
					pickedSpotlightsByType[(spotlight.SpotlightType, spotlight.MetricType.GetValueOrDefault())] = spotlight;
			}
			if (listDivision != null)
			{
				// Division
				foreach (var spotlight in listDivision)
					pickedSpotlightsByType[(spotlight.SpotlightType, spotlight.MetricType.GetValueOrDefault())] = spotlight;
			}
			if (listSystem != null)
			{
				// System
				foreach (var spotlight in listSystem)
					pickedSpotlightsByType[(spotlight.SpotlightType, spotlight.MetricType.GetValueOrDefault())] = spotlight;
			}
			// The active filter runs after merging, so an inactive entry that replaced another
			// removes that key from the result.
			return pickedSpotlightsByType.Values.Where(s => s.IsSpotlightActive);
		}

		/// <summary>
		/// Loads 28 active System-scoped spotlights with ids 1 to 28 through
		/// SetDictionaryForUnitTest, which also rebuilds the lookup.
		/// </summary>
		public void PopulateSystemSpotlightsForUnitTest()
		{
			var d = new Dictionary<int, FeederSpotlight>();
			var id = 0;
			// The indexer argument ++id is evaluated before the right-hand side, so the key and
			// the constructor both receive the incremented id, starting at 1.
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.Backbone,
				ObjectType = AvailableObjectType.System
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.ActiveGPOC,
				ObjectType = AvailableObjectType.System
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.ActiveFirewall,
				ObjectType = AvailableObjectType.System
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.Default,
				ObjectType = AvailableObjectType.System
			};
			// Two RUMBackbone entries differ only by MetricType, so the merge in GetSpotlights
			// keeps both of them.
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.RUMBackbone,
				ObjectType = AvailableObjectType.System,
				MetricType = AvailablePartitionTestReportMetricType.AverageTimeToFirstByte
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.RUMBackbone,
				ObjectType = AvailableObjectType.System,
				MetricType = AvailablePartitionTestReportMetricType.AverageTimeToResponse
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.App,
				ObjectType = AvailableObjectType.System
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.RUMActiveGPOC,
				ObjectType = AvailableObjectType.System,
				MetricType = AvailablePartitionTestReportMetricType.AverageFrontEndTime
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.RUMActiveGPOC,
				ObjectType = AvailableObjectType.System,
				MetricType = AvailablePartitionTestReportMetricType.AverageRenderTime
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.WebPerformance,
				ObjectType = AvailableObjectType.System,
				MetricType = AvailablePartitionTestReportMetricType.AverageDocLoadTime
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.RootCause,
				ObjectType = AvailableObjectType.System
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.BGPIPChange,
				ObjectType = AvailableObjectType.System,
				MetricType = AvailablePartitionTestReportMetricType.PercentageAvailability
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.BGPIPChange,
				ObjectType = AvailableObjectType.System,
				MetricType = AvailablePartitionTestReportMetricType.AverageDownloadSpeed
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.BGPIPChange,
				ObjectType = AvailableObjectType.System,
				MetricType = AvailablePartitionTestReportMetricType.AverageDomContentLoaded
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.BGPIPChange,
				ObjectType = AvailableObjectType.System,
				MetricType = AvailablePartitionTestReportMetricType.AverageBackend
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.BGPIPChange,
				ObjectType = AvailableObjectType.System,
				MetricType = AvailablePartitionTestReportMetricType.AverageTimeToFirstByteInternal
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.BGPIPChange,
				ObjectType = AvailableObjectType.System,
				MetricType = AvailablePartitionTestReportMetricType.AverageDomReady
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.BGPIPChange,
				ObjectType = AvailableObjectType.System,
				MetricType = AvailablePartitionTestReportMetricType.AverageNetwork
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.BGPIPChange,
				ObjectType = AvailableObjectType.System,
				MetricType = AvailablePartitionTestReportMetricType.AverageDocLoadTime
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.CDNGPOC,
				ObjectType = AvailableObjectType.System
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.HTTPSmoke,
				ObjectType = AvailableObjectType.System,
				MetricType = AvailablePartitionTestReportMetricType.AverageDocLoadTime
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.HTTPSmoke,
				ObjectType = AvailableObjectType.System,
				MetricType = AvailablePartitionTestReportMetricType.AverageDocLoadTimeInternal
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.DNSSmoke,
				ObjectType = AvailableObjectType.System,
				MetricType = AvailablePartitionTestReportMetricType.AverageWaitTime
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.DNSSmoke,
				ObjectType = AvailableObjectType.System,
				MetricType = AvailablePartitionTestReportMetricType.AverageConnectTime
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.DNSSmoke,
				ObjectType = AvailableObjectType.System,
				MetricType = AvailablePartitionTestReportMetricType.AverageDocLoadTimeInternal
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.DNSSmoke,
				ObjectType = AvailableObjectType.System,
				MetricType = AvailablePartitionTestReportMetricType.AverageSslTime
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.DNSSmoke,
				ObjectType = AvailableObjectType.System,
				MetricType = AvailablePartitionTestReportMetricType.AverageLoadTime
			};
			d[++id] = new FeederSpotlight(id)
			{
				IsSpotlightActive = true,
				SpotlightType = AvailableSpotlightType.DNSSmoke,
				ObjectType = AvailableObjectType.System,
				MetricType = AvailablePartitionTestReportMetricType.AverageDNSTime
			};
			SetDictionaryForUnitTest(d);
		}

		#endregion Methods (protected)

		#region Methods (private)

		/// <summary>
		/// Stores CurrentFeedTimeUtc under the delta or full parameter name, so it is saved as
		/// config for the next start.
		/// </summary>
		private void UpdateLastFeedUtc(bool isDelta)
		{
			if (isDelta)
				_parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
			else
				_parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
		}

		/// <summary>
		/// Updates both the live property used by the next delta query and the persisted parameter
		/// that Initialize reads back.
		/// </summary>
		private void UpdateMaxChangeDatePrevUtc(DateTime value)
		{
			MaxChangeDatePrevUtc = value;
			_parameters[ParameterMaxChangeDatePrevUtc].Value = value;
		}

		/// <summary>
		/// Groups every dictionary value by (spotlight type, object type, object id) into a new
		/// dictionary, then publishes it by replacing the reference, all under _lockDictionary.
		/// </summary>
		private void UpdateCaches()
		{
			lock (_lockDictionary)
			{
				// Build Spotlight-type dictionary from cache
				var capacity = Math.Max(DefaultSpotlightDictionaryCount, _dictionarySpotlights?.Count ?? 0);
				var d = new Dictionary<(AvailableSpotlightType, AvailableObjectType, long), List<FeederSpotlight>>(capacity);
				foreach (var spotlight in _dictionary.Values)
				{
					var key = (spotlight.SpotlightType, spotlight.ObjectType, spotlight.ObjectId);
					if (!d.TryGetValue(key, out var list))
					{
						list = new List<FeederSpotlight>();
						d[key] = list;
					}
					list.Add(spotlight);
				}
				// The published dictionary is not changed after this point, which lets
				// GetSpotlights read it outside the lock.
				_dictionarySpotlights = d;
			}
		}

		#endregion Methods (private)
	}
}
