/*
 * Tracks, per site, which devices are tied to each scheduled-test window, keyed by a long built
 * from the site id. The type is a singleton over the base dictionary job, persisted to a
 * compressed cache file. Config values from AddParameters are applied first, then Init builds the
 * instance and registers it for monitor queries. On each run DoWork expires old schedule windows
 * and drops sites left with none. ApplyScheduledTestState and MergeDeviceData add device
 * associations under the base dictionary lock. GetDeviceScheduleData and the monitor pages read
 * them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
	public class GlimpseEndpointScheduledTestStateDictionaryJob : DictionaryJob<long, GlimpseEndpointScheduledTestStateData>, IMonitorQuery
	{
		#region Class Constants

		public const string ClassName = nameof(GlimpseEndpointScheduledTestStateDictionaryJob);

		private const string CacheFileName = @"glimpse_endpoint_scheduled_test_state_cache.dat.gz";
		/// <summary>
		/// Version byte passed to the base job along with the cache file name.
		/// </summary>
		private const byte CurrentCacheFileVersion = 1;

		private const string MonitorParameterSiteId = @"s";

		private static readonly List<MonitorParameter> ListMonitorParameters;

		private const string ParameterMaxAgeSec = ClassName + @"MaxAgeSec";
		private const string ParameterMaxAgeSecDescription = @"Specifies the max-#-of-seconds old before aging out the 'Endpoint-Scheduled-Test' state records.
This should be set to a value 2x the largest scheduled-test frequency value.";
		/// <summary>
		/// Values given are 2 days (172800 s), Int32.MaxValue and 6 days (518400 s).
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxAgeSecLimits = new ConfigParameterIntegerLimits((int)(2 * TimeSpan.SecondsPerDay), Int32.MaxValue, (int)(6 * TimeSpan.SecondsPerDay));

		private const string ParameterMaxScheduledTestsPerDevice = ClassName + @"MaxScheduledTestsPerDevice";
		private const string ParameterMaxScheduledTestsPerDeviceDescription = @"Specifies the max-#-of-scheduled-tests per device that can be associated at a time before preventing any further scheduled-test associations for a given device.";
		/// <summary>
		/// Values given are 0, Int32.MaxValue and 10.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxScheduledTestsPerDeviceLimits = new ConfigParameterIntegerLimits(0, Int32.MaxValue, 10);

		private const string ParameterRunFreqSec = ClassName + @"RunFreqSec";
		private const string ParameterRunFreqSecDescription = @"Specifies the run-frequency for checking for expiring the 'Endpoint-Schedule-Test' state records.";
		/// <summary>
		/// Values given are 60 s, 4 hours (14400 s) and half an hour (1800 s).
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecLimits = new ConfigParameterIntegerLimits(TimeSpan.SecondsPerMinute, 4 * TimeSpan.SecondsPerHour, (int)(TimeSpan.SecondsPerHour / 2));

		private static readonly string MonitorDescriptionStatic;

		private const string TimeIntervalKeySites = ClassName + @"-sites";
		private static readonly string TimeIntervalKeySitesDescription;

		private const string TimeIntervalKeyRemovalsByScheduleWindow = ClassName + @"-removals";
		private static readonly string TimeIntervalKeyRemovalsByScheduleWindowDescription;

		private const string TimeIntervalKeyRemovalsBySite = ClassName + @"-removals-by-site";
		private static readonly string TimeIntervalKeyRemovalsBySiteDescription;

		#endregion Class Constants

		#region Static Members

		private static GlimpseEndpointScheduledTestStateDictionaryJob _instance;
		private static object _lockObject;

		public static GlimpseEndpointScheduledTestStateDictionaryJob Instance { get { return _instance; } }
		public static int MaxAgeSec { get; set; }
		public static int MaxScheduledTestsPerDevice { get; set; }
		/// <summary>
		/// Only read by the constructor, so a value applied after Init does not change the run
		/// frequency of the existing instance.
		/// </summary>
		public static int RunFreqSec { get; private set; }

		#endregion Static Members

		public string MonitorDescription { get { return MonitorDescriptionStatic; } }
		public string MonitorName { get { return @"glimpse-endpoint-scheduled-test-state-dictionary"; } }

		#region Constructors

		private GlimpseEndpointScheduledTestStateDictionaryJob()
			: base(CurrentCacheFileVersion,
				CacheFileName,
				FileUtility.DirectoryCache,
				isQueueJobAlwaysOn: true)
		{
			IsCompressed = true;
			// Copied once here; AddParameters must have applied RunFreqSec before Init for the
			// configured value to be used.
			RunFrequencySec = RunFreqSec;
		}

		/// <summary>
		/// Creates the single instance and registers it with the monitor query registry; a second
		/// call throws SingletonAlreadyInitializedException instead of returning the existing
		/// instance.
		/// </summary>
		public static GlimpseEndpointScheduledTestStateDictionaryJob Init()
		{
			lock (_lockObject)
			{
				if (null == _instance)
				{
					_instance = new GlimpseEndpointScheduledTestStateDictionaryJob();
					MonitorQuerySingleton.Instance.Add(_instance);
				}
				else
				{
					throw new SingletonAlreadyInitializedException(ClassName);
				}
			}

			return _instance;
		}

		#endregion Constructors

		/// <summary>
		/// Each setter writes a static property, so these values apply to the whole process rather
		/// than to one instance.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters)
		{
			parameters.Add(
				new IntConfigParameter(ParameterMaxAgeSec,
											ParameterMaxAgeSecDescription,
											ParameterMaxAgeSecLimits,
											x =>
											{
												MaxAgeSec = x;
											}));

			parameters.Add(
				new IntConfigParameter(ParameterMaxScheduledTestsPerDevice,
											ParameterMaxScheduledTestsPerDeviceDescription,
											ParameterMaxScheduledTestsPerDeviceLimits,
											x =>
											{
												MaxScheduledTestsPerDevice = x;
											}));

			parameters.Add(
				new IntConfigParameter(ParameterRunFreqSec,
											ParameterRunFreqSecDescription,
											ParameterRunFreqSecLimits,
											x =>
											{
												RunFreqSec = x;
											}));
		}

		#region Access Methods

		/// <summary>
		/// Builds the dictionary key from site id and the isOrc2 flag through GetKey, so both
		/// variants of a site are stored as separate records.
		/// </summary>
		public GlimpseEndpointScheduledTestStateData this[int siteId, bool isOrc2]
		{
			get
			{
				var key = GlimpseEndpointScheduledTestStateData.GetKey(siteId, isOrc2);
				return this[key];
			}
		}

		#endregion Access Methods

		#region IWorkerItem<int> Members

		public override bool DoWork()
		{
			// Read before base.DoWork so both checks below use the same value even if the base run
			// changes the flag.
			var isFirstIteration = IsFirstIteration;

			// On later runs expired data is removed before the base work; on the first run
			// cleaning waits until after it, so data brought in by that run is also aged.
			if (!isFirstIteration)
			{
				CleanOldData();
			}

			var retVal = base.DoWork();

			if (isFirstIteration)
			{
				CleanOldData();
			}

			return (retVal);
		}

		#endregion IWorkerItem<int> Members

		#region IMonitorQuery Members

		/// <summary>
		/// The optional "s" parameter selects a single site's record; a missing, unparsable or
		/// unmatched value falls back to the full list.
		/// </summary>
		public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
		{
			var htmlWriter = new HtmlWriter();

			var monitorFormat = MonitorFormat.None;
			var id = 0;

			string keyRequest = null;
			GlimpseEndpointScheduledTestStateData record = null;

			if (null != parameters)
			{
				if (parameters.TryGetValue(MonitorParameterSiteId, out keyRequest) &&
					Int32.TryParse(keyRequest, out id))
				{
					// The parsed int is used directly as the dictionary key, not passed through
					// GetKey.
					record = this[id];
				}
			}

			// For example "s=42" gives the anchor followed by ":site=42"; an id of 0 or less adds
			// nothing.
			var format = String.Format(System.Globalization.CultureInfo.InvariantCulture, @"{0}{1}", MonitorQuerySingleton.GetMonitorAnchor(this), (0 < id) ? @":site=" + id : String.Empty);

			htmlWriter.Append(MonitorQuerySingleton.GetMonitorResultsTitle(monitorFormat, format));

			htmlWriter.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(monitorFormat));
			htmlWriter.TableKeyValueRecord(@"Total-Count", Count);
			htmlWriter.TableEnd();

			var scriptSearch = MonitorParameter.CreateScriptForSearchOnClick(this, isAllInline: true);
			var tableRecordSearchParameters = MonitorParameter.CreateTableRecordForSearchOnClick(ListMonitorParameters, null, true);

			// Search-Parameters
			htmlWriter
				.Hr()
				.Append(scriptSearch)
				.Append(tableRecordSearchParameters)
				.Hr()
				;

			if (null != record)
			{
				htmlWriter.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, record));
			}
			else
			{
				htmlWriter.Append(GetMonitorResultsAll());
			}

			htmlWriter.BodyEndHtmlEnd();

			return (htmlWriter.ToString());
		}

		#endregion IMonitorQuery Members

		#region Find Methods

		public GlimpseEndpointScheduledTestStateData Find(int siteId, bool isOrc2 = false) => this[siteId, isOrc2];

		/// <summary>
		/// Returns null when no targeted site has schedule data, otherwise a map from site id to
		/// window start to the device's state. A site with windows but none holding this device
		/// still gets an empty inner map.
		/// </summary>
		public Dictionary<int, Dictionary<DateTime, GlimpseEndpointScheduledTestStateData.DeviceTestState>> GetDeviceScheduleData(long deviceId, int sonarGroupId)
		{
			// Get the scheduled test associated with the device that is currently running...
			var dictionarySiteToScheduleData = (Dictionary<int, Dictionary<DateTime, GlimpseEndpointScheduledTestStateData.DeviceTestState>>)null;
			var feederGlimpseSiteEndpointSchedTestsTargeted = FeederGlimpseSiteJob.Instance.LookoupAllEndpointScheduledTestsByDevice(sonarGroupId, deviceId);

			FeederGlimpseSite siteWorker;
			GlimpseEndpointScheduledTestStateData.DeviceTestState deviceTestState;
			{
				int? counter = default(int?);

				// The nullable counter is the iteration cursor passed to GetNextSite; a null
				// lookup result ends the loop at once.
				while (null != (siteWorker = feederGlimpseSiteEndpointSchedTestsTargeted?.GetNextSite(ref counter)))
				{
					// Looked up by the plain site id as key, not through GetKey.
					var scheduledTestStateData = this[siteWorker.Id];

					if (null != scheduledTestStateData?.DictionaryScheduleWindowToDevices)
					{
						var dictionaryScheduleData = new Dictionary<DateTime, GlimpseEndpointScheduledTestStateData.DeviceTestState>();

						// Only the read of the shared window map is locked; the result
						// dictionaries are local to this call.
						lock (_lockDictionary)
						{
							foreach (var kv_window_devicetestState in scheduledTestStateData.DictionaryScheduleWindowToDevices)
							{
								if (kv_window_devicetestState.Value.TryGetValue(deviceId, out deviceTestState))
								{
									dictionaryScheduleData.Add(kv_window_devicetestState.Key, deviceTestState);
								}
							}
						}

						dictionarySiteToScheduleData = dictionarySiteToScheduleData ?? new Dictionary<int, Dictionary<DateTime, GlimpseEndpointScheduledTestStateData.DeviceTestState>>();
						dictionarySiteToScheduleData.Add(siteWorker.Id, dictionaryScheduleData);
					}
				}
			}

			return (dictionarySiteToScheduleData);
		}

		#endregion Find Methods

		#region IMonitorQuery Support Methods

		/// <summary>
		/// Copies the values under the lock and then sorts and renders the copy without holding it,
		/// using the record type's own ordering.
		/// </summary>
		private string GetMonitorResultsAll()
		{
			var htmlWriter = new HtmlWriter();

			GlimpseEndpointScheduledTestStateData record;
			List<GlimpseEndpointScheduledTestStateData> listSortedData;
			lock (_lockDictionary)
			{
				listSortedData = _dictionaryData?.Values.ToList();
			}

			var listSortedDataCount = listSortedData?.Count ?? 0;
			if (0 < listSortedDataCount)
			{
				//Sort and print out the data...
				listSortedData.Sort();

				for (var i = 0; i < listSortedDataCount; ++i)
				{
					record = listSortedData[i];

					// Create header at first iteration...
					if (0 == i)
					{
						htmlWriter
							.Table().Tr()
							.Th(@"Site-ID")
							.Th(@"Location<br/>Targeted?")
							.Th(@"Count<br/>Schedule-Windows<br/>")
							.TrEnd()
							;
					}

					htmlWriter
						.Tr()
						.Td(MonitorQuerySingleton.GetMonitorAnchor(this, queryParameters: $@"{MonitorParameterSiteId},{record.SiteId}", linkText: record.SiteId))
						.Td(record.IsLocationTargeted, @"center")
						.Td(record.CountScheduleWindows, @"right")
						.TrEnd()
						;
				}

				htmlWriter.TableEnd();
			}
			else
			{
				htmlWriter.Bold(@"No Matches");
			}

			return (htmlWriter.ToString());
		}

		#endregion IMonitorQuery Support Methods

		#region Update/Insert Methods

		/// <summary>
		/// Returns false without touching the dictionary if the site's endpoint is inactive at
		/// utcNow, or, when doObjectValidation is set, if the device, location and labels are not
		/// targeted by the site. Otherwise returns the result of AddDevice.
		/// </summary>
		public bool ApplyScheduledTestState(
			DateTime utcNow,
			FeederGlimpseSite site,
			long deviceId,
			int locationId,
			List<long> labelIds,
			GlimpseEndpointScheduledTestStateData.DeviceTestState deviceState = GlimpseEndpointScheduledTestStateData.DeviceTestState.Requested,
			bool doObjectValidation = false,
			bool isOrc2 = false)
		{
			var retStatus = false;

			if (!site.IsEndpointActiveByTime(utcNow))
			{
				return (retStatus);
			}

			if (doObjectValidation)
			{
				// Don't associate since it is NOT found in the site/device/location/labels list...
				if (!site.IsEndpointTargeted(deviceId, locationId, labelIds))
				{
					return (retStatus);
				}
			}

			var isSiteUsingLocationTargeting = site.IsEndpointScheduledTestSiteUsingLocationTargeting;
			// The window is worked out from utcNow by the site, so calls within the same window
			// share one entry.
			var scheduleWindow = site.GetEndpointScheduleTestWindow(utcNow);

			GlimpseEndpointScheduledTestStateData scheduledTestStateData = null;

			var siteId = site.Id;
			lock (_lockDictionary)
			{
				scheduledTestStateData = this[siteId, isOrc2];
				// A fresh record, with none of the old windows, is built and added when none
				// exists, when the site's location-targeting setting differs from the stored one,
				// or when its monitor type has changed.
				if ((null == scheduledTestStateData) ||									// Insert a new entry
					(isSiteUsingLocationTargeting != scheduledTestStateData.IsLocationTargeted) ||	// The scheduled test is not longer target by location
					(site.EndpointMonitorType != scheduledTestStateData.EndpointMonitorType))		// The monitor-type has changed...
				{
					scheduledTestStateData = new GlimpseEndpointScheduledTestStateData(site, isOrc2);
					Add(scheduledTestStateData);
				}
			}

			if (null != scheduledTestStateData)
			{
				// Called after the lock is released; null SonarGroupId and MaxUsers are passed as
				// 0.
				retStatus = scheduledTestStateData.AddDevice(scheduleWindow: scheduleWindow,
																sonarGroupId: site.SonarGroupId ?? 0,
																deviceId: deviceId,
																locationId: locationId,
																deviceDeviceState: deviceState,
																maxUsers: site.MaxUsers ?? 0,
																utcNow: utcNow);
			}

			return (retStatus);
		}

		#endregion Update/Insert Methods

		#region Aging Methods

		/// <summary>
		/// utcNowOverride lets a caller age the data against a chosen time instead of the timer's
		/// start time.
		/// </summary>
		public void CleanOldData(DateTime? utcNowOverride = null)
		{
			var timer = new LoggerTimer(Log);

			var utcNow = utcNowOverride ?? timer.UtcStartTime;

			var listSiteRemovals = new List<long>();
			// With MaxAgeSec at 518400, a window older than six days before utcNow counts as
			// expired.
			var utcOlderThan = utcNow.AddSeconds(-MaxAgeSec);		// Search the entire dictionary...

			var siteCount = 0;

			lock (_lockDictionary)
			{
				if (null != _dictionaryData)
				{
					foreach (var kv in _dictionaryData)
					{
						var scheduleStateData = kv.Value;
						// timer.Counter adds up the windows expired across all sites and decides
						// below whether removal metrics are recorded.
						timer.Counter += scheduleStateData.ExpireOldScheduleWindows(utcOlderThan);

						// Sites with no running schedule windows can be removed...
						if (0 == scheduleStateData.CountScheduleWindows)
						{
							listSiteRemovals.Add(kv.Key);
						}
					}

					// Keys are removed after the enumeration ends because changing a Dictionary
					// while enumerating it throws InvalidOperationException.
					foreach (var key in listSiteRemovals)
					{
						_dictionaryData.Remove(key);
					}

					siteCount = _dictionaryData.Count;
				}
			}

			var tijm = TimeIntervalMetricJob.Instance;
			// The site count is recorded every run; the removal metrics below only when at least
			// one window expired.
			tijm?.AddMetric(TimeIntervalKeySites, timer.UtcStartTime, 0, true, siteCount, description: TimeIntervalKeySitesDescription);

			if (0 < timer.Counter)
			{
				tijm?.AddMetric(TimeIntervalKeyRemovalsByScheduleWindow, timer.UtcStartTime, 0, true, timer.Counter, description: TimeIntervalKeyRemovalsByScheduleWindowDescription);

				var siteRemovalCount = listSiteRemovals.Count;
				// Site removals are reported only inside the expired-window branch, so a site
				// removed in a run where no window expired is not counted here.
				if (0 < siteRemovalCount)
				{
					timer.Suffix = $"site_removals={siteRemovalCount}";
					tijm?.AddMetric(TimeIntervalKeyRemovalsBySite, timer.UtcStartTime, 0, true, siteRemovalCount, description: TimeIntervalKeyRemovalsBySiteDescription);
				}

				timer.Stop();
			}
		}

		#endregion Aging Methods

		#region Cache Methods

		/// <summary>
		/// Merges one device's site, window and state map into the dictionary; insertSite and
		/// scheduleWindows are running totals the caller receives through ref.
		/// </summary>
		public void MergeDeviceData(long deviceId, int sonarGroupId, Dictionary<int, Dictionary<DateTime, GlimpseEndpointScheduledTestStateData.DeviceTestState>> scheduledTests, ref int insertSite, ref int scheduleWindows)
		{
			var scheduledTestsCount = scheduledTests?.Count ?? 0;
			if (0 == scheduledTestsCount)
			{
				return;
			}

			lock (_lockDictionary)
			{
				Dictionary<long, GlimpseEndpointScheduledTestStateData.DeviceTestState> dictionaryDeviceAssociated;
				GlimpseEndpointScheduledTestStateData.DeviceTestState deviceTestState;
				FeederGlimpseSite siteWorker;

				foreach (var kv_siteId_scheduled_test in scheduledTests)
				{
					var siteId = kv_siteId_scheduled_test.Key;

					var scheduleStateData = this[siteId];

					// Need to insert site and copy in data...
					siteWorker = FeederGlimpseSiteJob.Instance[siteId];
					// Sites with no record are created only if the feeder job knows the site;
					// unknown sites are skipped.
					if (null == scheduleStateData)
					{
						if (null != siteWorker)
						{
							scheduleStateData = new GlimpseEndpointScheduledTestStateData(siteWorker);
							_dictionaryData.Add(siteId, scheduleStateData);

							insertSite++;
							// Insert site not found in existing list...
						}
						else
						{
							continue;
						}
					}

					// Guards records whose window map has not been created yet before windows are
					// added to it.
					if (null == scheduleStateData.DictionaryScheduleWindowToDevices)
						scheduleStateData.InitializeDictionary();

					foreach (var kv_utcScheduleWindow_listDeviceId in kv_siteId_scheduled_test.Value)
					{
						var utcScheduleWindow = kv_utcScheduleWindow_listDeviceId.Key;

						if (false == scheduleStateData.DictionaryScheduleWindowToDevices.TryGetValue(utcScheduleWindow, out dictionaryDeviceAssociated))
						{
							// Add in dictionary in order to place deviceId inside of list below...
							dictionaryDeviceAssociated = new Dictionary<long, GlimpseEndpointScheduledTestStateData.DeviceTestState>();
							scheduleStateData.DictionaryScheduleWindowToDevices.Add(utcScheduleWindow, dictionaryDeviceAssociated);

							scheduleWindows++;
						}

						// A missing device leaves deviceTestState at its default, so the combined
						// value is just the incoming state; an existing one has the incoming flags
						// ORed into it.
						dictionaryDeviceAssociated.TryGetValue(deviceId, out deviceTestState);
						dictionaryDeviceAssociated[deviceId] = deviceTestState | kv_utcScheduleWindow_listDeviceId.Value;		// Replace or create new association
					}
				}
			}
		}

		#endregion Cache Methods
	}
}
