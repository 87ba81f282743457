/*
 * Keeps a cache of synthetic test statistics keyed by (node id, monitor set id) and exposes it as
 * a monitor query page. Callers feed it through Update, which resolves the test and its monitor
 * set through feeder job singletons, finds or creates the entry under the dictionary lock, and
 * then adds the test outside that lock. Every hour DoWork first trims each entry's per-minute data
 * that is older than the configured age, drops entries left empty, and then runs the DictionaryJob
 * base work. GetMonitorResults renders either an HTML view filtered by node and monitor set, or
 * JSON built from every entry within a timestamp window. Init must be called once to create the
 * singleton and register it with MonitorQuerySingleton.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Hawk_Feeder = MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using SyntheticUtility = MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
	/// <summary>
	/// A dictionary job whose keys are (nodeId, monitorSetId) tuples and whose values hold the
	/// per-minute unique-test data for that pair.
	/// </summary>
	public class SyntheticNodeMonitorSetStatsCacheJob : DictionaryJob<(int nodeId, int monitorSetId), SyntheticNodeMonitorSetStatsData>, IMonitorQuery
	{


        /// <summary>
        /// Passed to SingletonAlreadyInitializedException when Init is called a second time.
        /// </summary>
        public const string ClassName = "SyntheticNodeMonitorSetStatsCacheJob";
		/// <summary>
		/// Null until Init runs, then fixed for the life of the process because the setter is
		/// private.
		/// </summary>
		public static SyntheticNodeMonitorSetStatsCacheJob Instance { get; private set; } = null;

		// IMonitorQuery interface methods/properties
		public string MonitorName { get => MonitorNameFixed; }
		public string MonitorDescription { get => MonitorDescriptionStatic; }
        /// <summary>
        /// Name under which MonitorQuerySingleton lists this job's query page.
        /// </summary>
        public const string MonitorNameFixed = "synthetic-node-monitor-set-stats";

        /// <summary>
        /// Passed to the base constructor together with CacheFileName and the cache directory.
        /// </summary>
        private const byte CurrentFileVersion = 1;
        private const string CacheFileName = "synthetic_node_monitor_set_stats_job_cache.dat";
        
        private static readonly string ParameterMinAgeMinutesOldToRemoveDescription =
			"Specifies the min-#-of-minutes old a 'SyntheticNodeMonitorStatsData' record can be before it can get removed from the 'SyntheticNodeMonitorStatsData' cache job." + "\n" +
			"This value should be set to a value at least as high as the number of hours assigned in the setting 'ScheduleServerNodeHealthJobMaxLookbackHours', plus a" + " " +
			"15 minute offset since data is queried from here in 15 minute chunked intervals.";
		/// <summary>
		/// Limits for the age setting, in minutes, applied when the value comes from configuration;
		/// its DefaultInt is used until configuration supplies a value.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMinAgeMinutesOldToRemoveLimits = new ConfigParameterIntegerLimits(180, 60, 24 * 60);
		private const string ParameterMinAgeMinutesOldToRemove = "SyntheticNodeMonitorSetStatsCacheJobMinMinutesOldToRemove";
		/// <summary>
		/// Static, so the value is shared by the singleton, and it is read fresh on every
		/// CleanupOldData run.
		/// </summary>
		private static int MinAgeMinutesOldToRemove { get; set; } = ParameterMinAgeMinutesOldToRemoveLimits.DefaultInt;

		/// <summary>
		/// These three references are taken from the feeder singletons in Initialize.
		/// </summary>
		private TimeIntervalMetricJob _timeIntervalMetricJob;
		private Hawk_Feeder.FeederMachineJob _machineJob;
		private Hawk_Feeder.FeederSyntheticLocationJob _syntheticLocationJob;
		
		private const string MonitorParameterFormatJson = "json";
		/// <summary>
		/// With default "1", the search form prefills a JSON request.
		/// </summary>
		private static readonly MonitorParameter MonitorParameterFormatJsonObject = new MonitorParameter(MonitorParameterFormatJson, "JSON", MonitorParameter.DataType.Boolean, "1", 0, true, false);
		internal const string MonitorParameterNodeId = "n";
		internal const string MonitorParameterMonitorSetId = "m";
		private static readonly MonitorParameter MonitorParameterNodeIdObject = new MonitorParameter(MonitorParameterNodeId, "Node-ID", MonitorParameter.DataType.Int, null, 0, true, false);
		/// <summary>
		/// Not required, so an HTML search may give only the node id.
		/// </summary>
		private static readonly MonitorParameter MonitorParameterMonitorTypeObject = new MonitorParameter(MonitorParameterMonitorSetId, "Monitor-Set-ID", MonitorParameter.DataType.Int, null, 0, true, false) { IsRequired = false };
		private const string MonitorParameterTimestampEnd = "te";
		/// <summary>
		/// The "te" key is read only when "ts" is also present and json=1.
		/// </summary>
		private static readonly MonitorParameter MonitorParameterTimestampEndObject = new MonitorParameter(MonitorParameterTimestampEnd, "Timestamp End", MonitorParameter.DataType.Int, null, 100, true, false);
		private const string MonitorParameterTimestampStart = "ts";
		private static readonly MonitorParameter MonitorParameterTimestampStartObject = new MonitorParameter(MonitorParameterTimestampStart, "Timestamp Start", MonitorParameter.DataType.Int, null, 100, true, false);
		/// <summary>
		/// Parameter set for the HTML search form; the JSON form uses the list below instead.
		/// </summary>
		private static readonly List<MonitorParameter> ListMonitorParametersHtml = new List<MonitorParameter>() { MonitorParameterNodeIdObject, MonitorParameterMonitorTypeObject };
		private static readonly List<MonitorParameter> ListMonitorParametersJson = new List<MonitorParameter>() { MonitorParameterFormatJsonObject, MonitorParameterTimestampStartObject, MonitorParameterTimestampEndObject };

		private static readonly string MonitorDescriptionStatic =
			"Displays the 'SyntheticNodeMonitorSetStatsData cache data." + "\n" +
			"To get a specific node's info, use the parameter 'n'." + "\n" +
			"In addition (with the node info), you can use the parameter 'm' to search for a specific monitor-type." + "\n" +
			"To get JSON formatted data, set the parameter 'json' to 1." + "\n" +
			"In addition (to the JSON formatted data), use the parameter 'ts' and 'te'" + "\n" +
			"to obtain the unique-tests per each node within that time range (whereby the start-timestamp is inclusive and the end-timestamp is non-inclusive)." + "\n" +
			"By default, it'll obtain the most recent 15 minutes worth of data.";
		/// <summary>
		/// Guards only singleton creation in Init; dictionary access uses the base class's
		/// _lockDictionary.
		/// </summary>
		private static object _lockMonitorSetStats = new object();
        /// <summary>
        /// Protected, so instances are meant to come through Init.
        /// </summary>
        protected SyntheticNodeMonitorSetStatsCacheJob()
            : base(CurrentFileVersion, CacheFileName, FileUtility.DirectoryCache, true)
        {
            // Turns off compression for this job's cache file.
            IsCompressed = false;
            // 60 * 60 seconds, so DoWork runs once an hour.
            RunFrequencySec = 60 * 60;
        }

        public static SyntheticNodeMonitorSetStatsCacheJob Init()
        {
            lock (_lockMonitorSetStats)
            {
                // The check and the assignment happen under one lock, so two racing callers cannot
                // both create an instance.
                if (null == Instance)
                {
                    Instance = new SyntheticNodeMonitorSetStatsCacheJob();
                    MonitorQuerySingleton.Instance.Add(Instance);
                }
                else
                {
                    // A second call throws rather than returning the existing instance.
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return Instance;
        }

		public static void AddParameters(ConfigParameterContainer parameters)
		{
			// The callback writes the static MinAgeMinutesOldToRemove each time the configuration
			// value is set.
			parameters.Add(new IntConfigParameter(ParameterMinAgeMinutesOldToRemove, ParameterMinAgeMinutesOldToRemoveDescription, ParameterMinAgeMinutesOldToRemoveLimits, (x) => MinAgeMinutesOldToRemove = x));
		}

        /// <summary>
        /// Builds the JSON query for a time window with '|' between parameters, e.g. prefix "p?"
        /// gives "p?ts=&lt;start&gt;|te=&lt;end&gt;|json=1", with both times in the LogFileDateHour
        /// format.
        /// </summary>
        public static string GetJsonMonitorSetStatsUrl(
            string urlPrefix,
            DateTime timestampMinuteStart,
            DateTime timestampMinuteEnd)
        {
            string tempUrl = String.Format(
                CultureInfo.InvariantCulture,
                "{0}{1}={2}|{3}={4}|{5}=1",
                urlPrefix,
                MonitorParameterTimestampStart,
                DateTimeUtility.GetString(timestampMinuteStart, DateTimeUtility.Format.LogFileDateHour),
                MonitorParameterTimestampEnd,
                DateTimeUtility.GetString(timestampMinuteEnd, DateTimeUtility.Format.LogFileDateHour),
                MonitorParameterFormatJson);
            return tempUrl;
        }

		// IMonitorQuery interface methods
		// params
		//  - 'n' = node id
		//  - 'm' = monitor-type
		//  - 'json' = json format output
		//  - 'ts' = timestamp start
		//  - 'te' = timestamp end
		public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
		{
			HtmlWriter builder = new HtmlWriter();

			MonitorFormat format = MonitorFormat.Html;

			string paramValue = null;
			int nodeId = 0;
			byte? monitorSetId = null;
			StringBuilder subtitleExtra = new StringBuilder();
			SyntheticNodeMonitorSetStatsData searchForNodeMonitorSet = null;
			List<SyntheticNodeMonitorSetStatsData> listSearchForNodeMonitorSet = null;
			// Truncates the current time to the minute and sets the default window to the last 15
			// minutes, e.g. 10:07:42 gives start 09:52 and end 10:07.
			DateTime utcNow = DateTimeUtility.TruncateToMinute(DateTime.UtcNow);
			DateTime timestampQueryStart = utcNow.AddMinutes(-15);
			DateTime timestampQueryEnd = utcNow;
			if (null != parameters)
			{
				if (parameters.TryGetValue(MonitorParameterNodeId, out paramValue) &&
					Int32.TryParse(paramValue, out int paramValueInt))
				{
					// A node id of zero or less is ignored, and the page falls back to listing
					// everything.
					if (paramValueInt > 0)
					{
						nodeId = paramValueInt;
						byte tmpMonitorSetId;
						// The monitor set id must parse as a byte, so values above 255 fail here
						// and the node-wide listing is used instead.
						if (parameters.TryGetValue(MonitorParameterMonitorSetId, out paramValue) &&
							byte.TryParse(paramValue, out tmpMonitorSetId))
						{
							monitorSetId = tmpMonitorSetId;
							// An exact (node, monitor set) hit sets the subtitle only when the
							// entry exists; on a miss the node-wide search below runs.
							searchForNodeMonitorSet = this[(nodeId, monitorSetId.Value)];
							if (null != searchForNodeMonitorSet)
							{
								subtitleExtra.Append(String.Format(":node={0}:monitor={1}", nodeId, monitorSetId));
							}
						}

						// Without an exact hit, probes the node under each schedulable monitor
						// type, using the type's byte value as the monitor set id.
						if (null == searchForNodeMonitorSet)
						{
							listSearchForNodeMonitorSet = new List<SyntheticNodeMonitorSetStatsData>();
							foreach (Interfaces.DataObjects.AvailableMonitorType monitorType in SyntheticUtility.MonitorTypesForScheduling)
							{
								SyntheticNodeMonitorSetStatsData tmpData = this[(nodeId, (byte)monitorType)];
								if (null != tmpData)
								{
									listSearchForNodeMonitorSet.Add(tmpData);
								}
							}
							if (listSearchForNodeMonitorSet.Count > 0)
							{
								subtitleExtra.Append(String.Format(":node={0}", nodeId));
							}
						}
					}
				}

				// check for JSON output format
				if (parameters.TryGetValue(MonitorParameterFormatJson, out paramValue))
				{
					// Only the exact string "1" switches to JSON; any other value keeps HTML.
					if (paramValue.Equals("1"))
					{
						format = MonitorFormat.Json;

						// override the search for values
						if (parameters.TryGetValue(MonitorParameterTimestampStart, out paramValue))
						{
							// The JSON branch later serializes every entry, so the n/m filters
							// parsed above do not narrow the JSON output.
							timestampQueryStart = DateTimeUtility.TruncateToMinute(
								DateTimeUtility.ConvertStringToDateTimeUtc(paramValue));
							// A start at or after the current minute is reset to the default
							// 15-minute-back start.
							if (timestampQueryStart >= utcNow)
							{
								timestampQueryStart = utcNow.AddMinutes(-15);
							}

							if (parameters.TryGetValue(MonitorParameterTimestampEnd, out paramValue))
							{
								timestampQueryEnd = DateTimeUtility.TruncateToMinute(
									DateTimeUtility.ConvertStringToDateTimeUtc(paramValue));
								// An end not after the start becomes start plus 15 minutes, e.g.
								// ts=10:00 and te=09:50 yield an end of 10:15.
								if (timestampQueryEnd <= timestampQueryStart)
								{
									timestampQueryEnd = timestampQueryStart.AddMinutes(15);
								}
							}
							subtitleExtra.Append(":start=" + DateTimeUtility.GetString(timestampQueryStart, DateTimeUtility.Format.LogFileDateHour))
								.Append(":end=" + DateTimeUtility.GetString(timestampQueryEnd, DateTimeUtility.Format.LogFileDateHour));

						}
					}
				}
			}

			// Count is read once, so the totals and the branch choice below come from this
			// snapshot even if Update adds entries meanwhile.
			int dictionaryDataCount = Count;
			if (MonitorFormat.Json != format)
			{
				builder.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, String.Format(
					CultureInfo.InvariantCulture,
					"{0}{1}",
					MonitorQuerySingleton.GetMonitorAnchor(this), subtitleExtra)));

				// output the basic properties
				int searchForProjectIdCount = listSearchForNodeMonitorSet?.Count ?? 0;
				builder.Table().TableKeyValueHeader()
					.TableKeyValueRecord("Count-Total", dictionaryDataCount);
				// The matching-node row appears only when a node id was given and no exact
				// node/monitor-set entry was found.
				if (null == searchForNodeMonitorSet &&
					nodeId > 0)
				{
					builder.TableKeyValueRecord("Count-Matching-Node", searchForProjectIdCount);
				}
				builder.TableEnd();

				// search
				if (dictionaryDataCount > 0)
				{
					// The HTML and JSON search forms are written only when the cache holds at
					// least one entry.
					builder.Hr().Append(MonitorParameter.CreateScriptForSearchOnClick(this))
						.Append(MonitorParameter.CreateTableRecordForSearchOnClick(ListMonitorParametersHtml, "HTML Search"))
						.Append(MonitorParameter.CreateTableRecordForSearchOnClick(ListMonitorParametersJson, "JSON Search", true)).Hr();
				}

				// output the data
				lock (_lockDictionary)
				{
					// Output priority is exact entry first, then the node's entries pivoted, then
					// every entry sorted.
					if (null != searchForNodeMonitorSet)
					{
						builder.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, searchForNodeMonitorSet));
					}
					else if (searchForProjectIdCount > 0)
					{
						builder.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, listSearchForNodeMonitorSet));
					}
					else if (dictionaryDataCount > 0)
					{
						// C# monitor locks are re-entrant, so this inner lock on the same object
						// is taken at once by the thread that already holds it.
						lock (_lockDictionary)
						{
							List<SyntheticNodeMonitorSetStatsData> listData = new List<SyntheticNodeMonitorSetStatsData>(_dictionaryData.Values);
							// List.Sort uses the items' default comparer, so the order comes from
							// SyntheticNodeMonitorSetStatsData's own comparison.
							listData.Sort();
							builder.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, listData));
						}
					}
				}
				builder.BodyEndHtmlEnd();
			}
			else // default to JSON
			{
				List<JsonObject> listJsonObject;
				JsonObject jsonWrapperForList;
				lock (_lockDictionary)
				{
					// The values are copied and serialized while the lock is held, so Update
					// cannot add entries mid-iteration.
					List<SyntheticNodeMonitorSetStatsData> listData = new List<SyntheticNodeMonitorSetStatsData>(_dictionaryData.Values);
					int listDataCount = listData.Count;
					// Capacity is at least 1, even for an empty cache, which then produces an
					// empty list.
					listJsonObject = new List<JsonObject>(Math.Max(1, listDataCount));
					if (listDataCount > 0)
					{
						// A single item needs no sort.
						if (listDataCount > 1)
						{
							listData.Sort();
						}

						for (int index = 0; index < listDataCount; index++)
						{
							// Write returns false for entries it does not serialize for this
							// window, and those are left out of the list.
							if (listData[index].Write(out JsonObject tmpJsonObject, timestampQueryStart, timestampQueryEnd))
							{
								listJsonObject.Add(tmpJsonObject);
							}
						}
					}
				}
				// The whole list is wrapped in one JsonObject so the response is a single JSON
				// value.
				jsonWrapperForList = new JsonObject(listJsonObject);
				builder.Append(jsonWrapperForList.ToString());
			}

			return builder.ToString();
		}

		/// <summary>
		/// Cleanup runs before the base work; any exception from either is logged and reported as
		/// false, and the base result itself is not used.
		/// </summary>
		public override bool DoWork()
		{
			bool isSuccessful = true;
			// Log is read once into a local and null-checked before logging the exception.
			ILogger log = Log;
			try
			{
				CleanupOldData();
				base.DoWork();
			}
			catch (Exception e)
			{
				isSuccessful = false;
				if (null != log)
				{
					log.Exception(e);
				}
			}

			return isSuccessful;
		}

		protected override void Initialize()
		{
			// The base initialization runs first, then the feeder and metric singletons are cached
			// in the fields.
			base.Initialize();
			_machineJob = Hawk_Feeder.FeederMachineJob.Instance;
			_syntheticLocationJob = Hawk_Feeder.FeederSyntheticLocationJob.Instance;
			_timeIntervalMetricJob = TimeIntervalMetricJob.Instance;
		}

        // thread-safe
        public void Update(DateTime utcNow, Hawk_Feeder.FeederSyntheticLocation node, long testId)
        {
            // get the test
            ScheduleServerFeederTest test =
                Hawk_Feeder.FeederTestJob<ScheduleServerFeederTest>.Instance?[testId];
            // Tests unknown to the feeder test job, or a missing job instance, are silently
            // skipped.
            if (null == test)
            {
                return;
            }

            // get the monitor set
            int monitorSetId = Hawk_Feeder.FeederSyntheticMonitorSetJob.Instance
                ?.GetMonitorSetId(
                    node, test.MonitorTypePrimary) ?? 0;
            // Zero means no monitor set was resolved or the monitor set job is absent, so nothing
            // is recorded.
            if (0 == monitorSetId)
            {
                return;
            }

            // node keyvalue must be specified by the node
            int nodeId = node.Id;
            // The key comes from the entry type's GetKey, and the same key is used for lookup and
            // insert.
            var key = SyntheticNodeMonitorSetStatsData.GetKey(nodeId, monitorSetId);
            SyntheticNodeMonitorSetStatsData stats = null;
            
            lock (_lockDictionary)
            {
                // Comparing to false means a null _dictionaryData leaves stats null, so the Add
                // below is skipped instead of throwing.
                if (_dictionaryData?.TryGetValue(key, out stats) == false)
                {
                    stats = new SyntheticNodeMonitorSetStatsData(nodeId, monitorSetId);
                    // Find-or-create happens under one lock, so concurrent updates for a new key
                    // share a single entry.
                    _dictionaryData[key] = stats;
                }
            }

            // update (thread-safe)
            stats?.Add(utcNow, testId);
        }

        /// <summary>
        /// Removes per-minute data older than MinAgeMinutesOldToRemove from every entry and then
        /// deletes entries that have no minutes left, recording the removals on a LoggerTimer
        /// metric.
        /// </summary>
        private void CleanupOldData()
        {
			// calculate cleanup-old-data timestamp
            LoggerTimer metric = new LoggerTimer(Log, null);
            // The timer's start time is the reference, e.g. with a setting of 180 and a start of
            // 12:34:56, the limit is 09:34.
            DateTime timestampTruncated = DateTimeUtility.TruncateToMinute(metric.UtcStartTime);
            DateTime timestampLimit = timestampTruncated.AddMinutes(-MinAgeMinutesOldToRemove);
            int totalCountRemoved = 0;
            List<(int nodeId, int monitorSetId)> listKeysToRemove = null;

            // time the cleanup
            lock (_lockDictionary)
            {
                // The base Count is checked first, so an empty cache skips enumeration.
                if (base.Count > 0)
                {
                    foreach (var kvp in _dictionaryData)
                    {
                        SyntheticNodeMonitorSetStatsData tmpData = kvp.Value;
                        // CleanOldest returns how many records it dropped, and the sum becomes the
                        // metric counter.
                        totalCountRemoved += tmpData.CleanOldest(timestampLimit);
                        // Entries that become empty are only queued here, because removing from a
                        // Dictionary while enumerating it throws InvalidOperationException.
                        if (0 == tmpData.CountListUniqueTestsPerMinute)
                        {
                            if (null == listKeysToRemove)
                            {
                                // The list is created only when the first empty entry is found, so
                                // most runs allocate nothing.
                                listKeysToRemove = new List<(int nodeId, int monitorSetId)>();
                            }
                            listKeysToRemove.Add(kvp.Key);
                        }
                    }

                    // remove all keys with empty unique tests per minute
                    int count = listKeysToRemove?.Count ?? 0;
                    if (count > 0)
                    {
                        foreach (var key in listKeysToRemove)
                        {
                            _dictionaryData.Remove((key.Item1, (byte)key.Item2));
                        }
                        // The suffix counts removed keys, while the counter below counts removed
                        // per-minute records.
                        metric.Suffix = $"total_removals={count}";
                    }
                }
            }

            // report the metric
            metric.Counter = totalCountRemoved;
            // Stop ends the timing, and it runs even when nothing was removed.
            metric.Stop();
        }
	}
}
