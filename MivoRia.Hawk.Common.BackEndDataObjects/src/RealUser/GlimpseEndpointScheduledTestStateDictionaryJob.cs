#region Using Directives

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

#endregion Using Directives

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// Represents the 'GlimpseEndpointScheduledTestStateDictionaryJob' job.
    /// </summary>
    public class GlimpseEndpointScheduledTestStateDictionaryJob : DictionaryJob<long, GlimpseEndpointScheduledTestStateData>, IMonitorQuery
    {
        #region Members

        /// <summary>
        /// This is the 'MonitorParameter' list.
        /// </summary>
        private static readonly List<MonitorParameter> ListMonitorParameters = new List<MonitorParameter>(3)
        {
            new MonitorParameter(MonitorParameterSiteId, "Site-ID", MonitorParameter.DataType.Integer)
        };

        /// <summary>
        /// This is the 'MonitorParameter' to search on 'SiteId'.
        /// </summary>
        private const string MonitorParameterSiteId = "s";

        /// <summary>
        /// This is the class name.
        /// </summary>
        public const string ClassName = "GlimpseEndpointScheduledTestStateDictionaryJob";

        /// <summary>
        /// The default is twice the largest valid endpoint run frequency, so a record survives at
        /// least two full schedule periods before it ages out. The limits here are 900 to 86400
        /// seconds.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxAgeSecLimits = new ConfigParameterIntegerLimits((long)(2 * FeederGlimpseSite.ValidEndpointRunFreqSecIntervals.Max()), 900, 86400);

        /// <summary>
        /// This is the 'MaxAgeSec' parameter.
        /// </summary>
        private const string ParameterMaxAgeSec = "GlimpseEndpointScheduledTestStateDictionaryJobMaxAgeSec";

        private const string ParameterMaxAgeSecDescription = "Specifies the max-#-of-seconds old before aging out the 'Endpoint-Scheduled-Test' state records.\n" +
                                                             "This should be set to a value 2x the largest scheduled-test frequency value.";

        /// <summary>
        /// Specifies the 'MaxAgeSec' according to configuration.
        /// </summary>
        public static int MaxAgeSec { get; set; } = ParameterMaxAgeSecLimits.DefaultInt;

        /// <summary>
        /// This caps how many scheduled tests one device can be associated with at a time; the
        /// default is 20, within limits of 1 to 100.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxScheduledTestsPerDeviceLimits = new ConfigParameterIntegerLimits(20, 1, 100);

        /// <summary>
        /// This is the 'MaxScheduledTestsPerDevice' parameter.
        /// </summary>
        private const string ParameterMaxScheduledTestsPerDevice = "GlimpseEndpointScheduledTestStateDictionaryJobMaxScheduledTestsPerDevice";

        private const string ParameterMaxScheduledTestsPerDeviceDescription = "Specifies the max-#-of-scheduled-tests per device that can be associated at a time before preventing any further scheduled-test associations for a given device.";

        /// <summary>
        /// Specifies the 'MaxScheduledTestsPerDevice' according to configuration.
        /// </summary>
        public static int MaxScheduledTestsPerDevice { get; set; } = ParameterMaxScheduledTestsPerDeviceLimits.DefaultInt;

        /// <summary>
        /// The expiry check runs every 300 to 3600 seconds, with 300 as the default.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecLimits = new ConfigParameterIntegerLimits(300, 300, 3600);

        /// <summary>
        /// This is the 'RunFreqSec' parameter.
        /// </summary>
        private const string ParameterRunFreqSec = "GlimpseEndpointScheduledTestStateDictionaryJobRunFreqSec";

        private const string ParameterRunFreqSecDescription = "Specifies the run-frequency for checking for expiring the 'Endpoint-Schedule-Test' state records.";

        /// <summary>
        /// Specifies the 'RunFreqSec' according to configuration.
        /// </summary>
        public static int RunFreqSec { get; private set; } = ParameterRunFreqSecLimits.DefaultInt;

        /// <summary>
        /// This is the description for the monitor.
        /// </summary>
        private static readonly string MonitorDescriptionStatic = "Displays the total cached 'Endpoint-Scheduled-Test' data.\r\n" +
                                                                  "To view instant-tests per a specific endpoint scheduled-test site, use the '" + MonitorParameterSiteId + "' parameter.";

        /// <summary>
        /// This is the job instance.
        /// </summary>
        private static GlimpseEndpointScheduledTestStateDictionaryJob _instance;

        /// <summary>
        /// This is the disk storage filename (if applicable).
        /// </summary>
        private const string CacheFileName = "glimpse_endpoint_scheduled_test_state_cache.dat.gz";

        /// <summary>
        /// This is the current 'cache file version'.
        /// </summary>
        private const byte CurrentCacheFileVersion = 0x01;

        /// <summary>
        /// This is the 'TimeIntervalMetricJob' key for capturing the 'sites' metric.
        /// </summary>
        private const string TimeIntervalKeySites = ClassName + "-sites";

        /// <summary>
        /// This is the 'TimeIntervalMetricJob' description for 'sites'.
        /// </summary>
        private static readonly string TimeIntervalKeySitesDescription = "Measures the #-of-endpoint-scheduled-tests" +
                                                                         " that are cached per the run frequency of the '" + ClassName + "'.";

        /// <summary>
        /// This is the 'TimeIntervalMetricJob' key for capturing the 'removals by schedule-window' metric.
        /// </summary>
        private const string TimeIntervalKeyRemovalsByScheduleWindow = ClassName + "-removals";

        /// <summary>
        /// This is the 'TimeIntervalMetricJob' description for 'removals by schedule-window'.
        /// </summary>
        private static readonly string TimeIntervalKeyRemovalsByScheduleWindowDescription = "Measures the #-of-removals from the '" + ClassName + "' when endpoint scheduled test schedule-windows expire.";

        /// <summary>
        /// This is the 'TimeIntervalMetricJob' key for capturing the 'removals by site' metric.
        /// </summary>
        private const string TimeIntervalKeyRemovalsBySite = ClassName + "-removals-by-site";

        /// <summary>
        /// This is the 'TimeIntervalMetricJob' description for 'removals by site'.
        /// </summary>
        private static readonly string TimeIntervalKeyRemovalsBySiteDescription = "Measures the #-of-removals-by-site from the '" + ClassName + "' when endpoint scheduled tests expire.";

        /// <summary>
        /// This is the lock object.
        /// </summary>
        private static object _lockObject = new object();

        #endregion Members

        #region Properties

        /// <summary>
        /// Provides read-only access to the job instance.
        /// </summary>
        public static GlimpseEndpointScheduledTestStateDictionaryJob Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Provides the search user instructions to specify one or more parameters.
        /// </summary>
        public string MonitorDescription
        {
            get
            {
                return MonitorDescriptionStatic;
            }
        }

        /// <summary>
        /// Provides the name of the monitor to search on.
        /// </summary>
        public string MonitorName
        {
            get
            {
                return "glimpse-endpoint-scheduled-test-state-dictionary";
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// This is the job constructor.
        /// </summary>
        private GlimpseEndpointScheduledTestStateDictionaryJob() : base(CurrentCacheFileVersion, CacheFileName, FileUtility.DirectoryCache, true)
        {
            IsCompressed = true;
            // The run frequency is read once at construction, so a later change to RunFreqSec does
            // not affect an instance that already exists.
            RunFrequencySec = RunFreqSec;
        }

        /// <summary>
        /// Performs one-time initialization of the job singleton.
        /// </summary>
        /// <returns>Returns the new job instance.</returns>
        public static GlimpseEndpointScheduledTestStateDictionaryJob Init()
        {
            // The lock keeps concurrent Init calls from creating two instances; a second call
            // throws instead of returning the existing one.
            lock (_lockObject)
            {
                if (_instance != null)
                {
                    // Already initialized.
                    throw new MivoRia.Common.Core.Utility.SingletonAlreadyInitializedException(ClassName);
                }
                else
                {
                    _instance = new GlimpseEndpointScheduledTestStateDictionaryJob();
                    // The job registers itself with the monitor registry so its status page can be
                    // reached.
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
            }
            return _instance;
        }

        /// <summary>
        /// Adds configuration parameters.
        /// </summary>
        /// <param name="parameters">This is the config-param-list.</param>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            parameters.Add(new IntConfigParameter(ParameterMaxAgeSec, ParameterMaxAgeSecDescription, ParameterMaxAgeSecLimits, (x) => MaxAgeSec = x));
            parameters.Add(new IntConfigParameter(ParameterMaxScheduledTestsPerDevice, ParameterMaxScheduledTestsPerDeviceDescription, ParameterMaxScheduledTestsPerDeviceLimits, (x) => MaxScheduledTestsPerDevice = x));

            parameters.Add(new IntConfigParameter(ParameterRunFreqSec, ParameterRunFreqSecDescription, ParameterRunFreqSecLimits, (x) => RunFreqSec = x));
        }

        /// <summary>
        /// Provides index accessor to get access to cached endpoint-state records.
        /// </summary>
        /// <param name="siteId">This is the endpoint 'Site-ID'.</param>
        public GlimpseEndpointScheduledTestStateData this[int siteId, bool isOrc2]
        {
            get
            {
                // The site id and the ORC2 flag together form the dictionary key, so one site can
                // have two separate records.
                var key = GlimpseEndpointScheduledTestStateData.GetKey(siteId, isOrc2);
                return this[key];
            }
        }

        /// <summary>
        /// Provides the scheduled test run for this job.
        /// </summary>
        /// <returns>Returns true/false whether to proceed with more run iterations.</returns>
        public override bool DoWork()
        {
            // On the first iteration the base work runs before the cleanup, so data loaded from
            // the disk cache is already present when it is aged; on later iterations cleanup runs
            // first, so stale windows are dropped before the base work.
            var clearInitial = !IsFirstIteration;
            if (clearInitial)
            {
                CleanOldData();
            }

            var rv = base.DoWork();

            if (!clearInitial)
            {
                CleanOldData();
            }

            return rv;
        }

        /// <summary>
        /// Iterates all monitor results for this query instance.
        /// </summary>
        /// <param name="parameters">This is the dictionary of parameters to search upon.</param>
        /// <param name="responseContext">Optionally specifies the response context.</param>
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            var stream = new HtmlWriter();

            // Parse out the monitor format.
            MonitorFormat format = MonitorFormat.None;

            // Parse out the 'siteId'.
            int siteId = 0;
            string value = null;
            GlimpseEndpointScheduledTestStateData single = null;
            // A missing or non-numeric s parameter leaves siteId at 0, and the page then lists all
            // sites.
            if ((parameters != null) && parameters.TryGetValue(MonitorParameterSiteId, out value) && int.TryParse(value, out siteId))
            {
                single = this[siteId];
            }

            // The site suffix appears in the title only for positive ids.
            stream.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, string.Format(CultureInfo.InvariantCulture, "{0}{1}", MonitorQuerySingleton.GetMonitorAnchor(this), (0 < siteId) ? string.Format(":site={0}", siteId) : string.Empty)));

            // Iterate all header values.
            stream.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(format));
            stream.TableKeyValueRecord("Total-Count", Count);
            stream.TableEnd();

            // Provide an input-box to search and parse on 'GlimpseMonitorParameterSiteId'.
            stream.Hr()
                  .Append(MonitorParameter.CreateScriptForSearchOnClick(this))
                  .Append(MonitorParameter.CreateTableRecordForSearchOnClick(ListMonitorParameters))
                  .Hr();

            if (single != null)
            {
                stream.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, single));
            }
            else
            {
                stream.Append(GetMonitorResultsAll());
            }

            stream.BodyEndHtmlEnd();
            return stream.ToString();
        }

        /// <summary>
        /// Provides a 'GlimpseScheduledTestState' instance for a given site-id.
        /// </summary>
        /// <param name="siteId">This is the 'Endpoint-Scheduled-Test' site-id.</param>
        /// <param name="isOrc2">This is the endpoint 'Is-ORC2'.</param>
        /// <returns>Returns the instance associated with the specified 'siteId', otherwise null when not found.</returns>
        public GlimpseEndpointScheduledTestStateData Find(int siteId, bool isOrc2 = false)
        {
            var single = this[siteId, isOrc2];
            return single;
        }

        /// <summary>
        /// Iterates the "scheduled test"(s) for a given DEVICE id.
        /// </summary>
        /// <param name="deviceId">This is the device id.</param>
        /// <param name="sonarGroupId">This is the 'sonar-group-id'.</param>
        /// <returns>Returns the array associated with all associated tests.</returns>
        public Dictionary<int, Dictionary<DateTime, GlimpseEndpointScheduledTestStateData.DeviceTestState>> GetDeviceScheduleData(long deviceId, int sonarGroupId)
        {
            Dictionary<int, Dictionary<DateTime, GlimpseEndpointScheduledTestStateData.DeviceTestState>> rv = null;
            var sites = FeederGlimpseSiteJob.Instance.LookoupAllEndpointScheduledTestsByDevice(sonarGroupId, deviceId);
            // startingElement is passed by ref and carries the iteration position between
            // GetNextSite calls. The loop ends when a null site comes back, or at once if sites is
            // null.
            for (int? startingElement = null; true;)
            {
                var site = sites?.GetNextSite(ref startingElement);
                if (site == null)
                {
                    // No more.
                    break;
                }

                // The state is looked up by site id only, with no ORC2 flag.
                var scheduleState = this[site.Id];
                if (scheduleState?.DictionaryScheduleWindowToDevices != null)
                {
                    // Initialize for the return.
                    var scheduledTestsByDeviceId = new Dictionary<DateTime, GlimpseEndpointScheduledTestStateData.DeviceTestState>();

                    // Match all schedule-windows with this device.
                    lock (_lockDictionary)
                    {
                        foreach (var scheduleEntry in scheduleState.DictionaryScheduleWindowToDevices)
                        {
                            GlimpseEndpointScheduledTestStateData.DeviceTestState deviceState;
                            if (scheduleEntry.Value.TryGetValue(deviceId, out deviceState))
                            {
                                scheduledTestsByDeviceId.Add(scheduleEntry.Key, deviceState);
                            }
                        }
                    }

                    // rv stays null when no site has cached windows, so callers must handle null
                    // as well as an empty dictionary.
                    if (rv == null)
                    {
                        rv = new Dictionary<int, Dictionary<DateTime, GlimpseEndpointScheduledTestStateData.DeviceTestState>>();
                    }

                    // Associate with the return list.
                    rv.Add(site.Id, scheduledTestsByDeviceId);
                }
            }

            return rv;
        }

        /// <summary>
        /// Iterates and provides output for all job results as an html output string.
        /// </summary>
        /// <returns>Returns the html result.</returns>
        private string GetMonitorResultsAll()
        {
            var stream = new HtmlWriter();

            // Gather data for sort.
            List<GlimpseEndpointScheduledTestStateData> list;

            // Values are copied to a list under the lock so that sorting and HTML output run
            // without holding it.
            lock (_lockDictionary)
            {
                list = _dictionaryData?.Values.ToList();
            }

            // Format response (sorted).
            int count = (list?.Count) ?? 0;
            if (0 < count)
            {
                // This sort relies on GlimpseEndpointScheduledTestStateData's own ordering.
                list.Sort();

                for (int i = 0; i < count; i++)
                {
                    var value = list[i];
                    // The header row is written only with the first data row, so an empty list
                    // gets "No Matches" instead of an empty table.
                    if (i == 0)
                    {
                        // Create table.
                        stream.Table()
                              .Tr()
                              .Th("Site-ID")
                              .Th("Location<br/>Targeted?")
                              .Th("Count<br/>Schedule-Windows<br/>")
                              .TrEnd();
                    }

                    // Output data for table-row.
                    stream.Tr()
                          .Td(MonitorQuerySingleton.GetMonitorAnchor(this, string.Format("{0},{1}", MonitorParameterSiteId, value.SiteId), value.SiteId))
                          .Td(value.IsLocationTargeted, "center")
                          .Td(value.CountScheduleWindows, "right")
                          .TrEnd();
                }

                stream.TableEnd();
            }
            else
            {
                stream.Bold("No Matches");
            }

            return stream.ToString();
        }

        /// <summary>
        /// This applies data for a given endpoint scheduled-test state.
        /// </summary>
        /// <param name="utcNow">This is the current reference time.</param>
        /// <param name="site">Optionall specifies the site definition when transferring from the 'GlimpseEndpointScheduledTestJob'.
        /// Note: when-applicable, this means that the caller did not perform a 'double-check-locking' per respective 'site' before the call.</param>
        /// <param name="deviceId">This is the device id with the test.</param>
        /// <param name="locationId">This is the device 'Location-ID'.</param>
        /// <param name="labelIds">This is the 'label-id' List.</param>
        /// <param name="deviceState">Specifies the current device state.</param>
        /// <param name="doObjectValidation">Use true to do object validation, otherwise just check for present/expiration.</param>
        /// <param name="isOrc2">Specifies whether the device is 'Is-ORC2'.</param>
        /// <returns>Returns true when the data was retained, otherwise false is specified when expired-tests are processed.</returns>
        public bool ApplyScheduledTestState(DateTime utcNow, FeederGlimpseSite site, long deviceId, int locationId, List<long> labelIds, GlimpseEndpointScheduledTestStateData.DeviceTestState deviceState = GlimpseEndpointScheduledTestStateData.DeviceTestState.Requested, bool doObjectValidation = false, bool isOrc2 = false)
        {
            // The site must be active at utcNow before anything is recorded; otherwise false is
            // returned and no state changes.
            if (!site.IsEndpointActiveByTime(utcNow))
            {
                // No longer active for the time.
                return false;
            }

            // Targeting is checked only when doObjectValidation is true. Callers passing false
            // must already know that the device is targeted.
            if (doObjectValidation && !site.IsEndpointTargeted(deviceId, locationId, labelIds))
            {
                // No longer targeted for the device.
                return false;
            }

            var locationTargeted = site.IsEndpointScheduledTestSiteUsingLocationTargeting;
            var scheduleWindow = site.GetEndpointScheduleTestWindow(utcNow);

            // Parse into the state array data.
            GlimpseEndpointScheduledTestStateData stateData = null;
            var siteId = site.Id;
            // The lookup and insert share one lock so two callers cannot both create a record for
            // the same site; AddDevice then runs outside this lock.
            lock (_lockDictionary)
            {
                stateData = this[siteId, isOrc2];
                // A cached record is replaced, not updated, when the site's location-targeting
                // flag or monitor type no longer matches it. This drops all schedule windows
                // gathered under the old settings.
                if ((stateData == null) || (locationTargeted != stateData.IsLocationTargeted) || (site.EndpointMonitorType != stateData.EndpointMonitorType))
                {
                    stateData = new GlimpseEndpointScheduledTestStateData(site, isOrc2);
                    Add(stateData);
                }
            }

            // A missing SonarGroupId or MaxUsers becomes 0 here. The return value from AddDevice
            // tells whether the data was kept.
            return stateData.AddDevice(scheduleWindow, site.SonarGroupId.GetValueOrDefault(), deviceId, locationId, deviceState, site.MaxUsers.GetValueOrDefault(), utcNow);
        }

        /// <summary>
        /// Clean out old data.
        /// </summary>
        /// <param name="utcNowOverride">Optionally specifies the 'UTC-Now' reference time.</param>
        public void CleanOldData(DateTime? utcNowOverride = null)
        {
            var timer = new LoggerTimer(Log);

            var utcNow = utcNowOverride ?? timer.UtcStartTime;
            var removals = new List<long>();
            // Any schedule window older than this cutoff is expired. For example, with MaxAgeSec
            // at 900 and utcNow at 12:00:00, the cutoff is 11:45:00.
            var maxAge = utcNow.AddSeconds(-MaxAgeSec);
            int countData = 0;

            lock (_lockDictionary)
            {
                // Iterate all sites for lookup.
                if (_dictionaryData != null)
                {
                    foreach (var entry in _dictionaryData)
                    {
                        var value = entry.Value;
                        // The counter sums the windows expired across all sites. It later decides
                        // whether removal metrics are recorded and whether the timer is stopped.
                        timer.Counter += value.ExpireOldScheduleWindows(maxAge);

                        // Handle cleanup of the stale entry.
                        if (value.CountScheduleWindows == 0)
                        {
                            removals.Add(entry.Key);
                        }
                    }

                    // Perform 'Removals'.
                    foreach (var removal in removals)
                    {
                        _dictionaryData.Remove(removal);
                    }
                    countData = _dictionaryData.Count;
                }
            }

            // Metric-Tracking.
            var tm = TimeIntervalMetricJob.Instance;
            // The site count metric is recorded on every run, even when nothing was removed.
            tm?.AddMetric(TimeIntervalKeySites, timer.UtcStartTime, 0, true, countData, false, null, null, TimeIntervalKeySitesDescription);

            // Note: 'Removal' indicates a log data-track for launching, otherwise just do a 'statistic' (end).
            if (0 < timer.Counter)
            {
                tm?.AddMetric(TimeIntervalKeyRemovalsByScheduleWindow, timer.UtcStartTime, 0, true, timer.Counter, false, null, null, TimeIntervalKeyRemovalsByScheduleWindowDescription);

                var countRemovals = removals.Count;
                if (0 < countRemovals)
                {
                    timer.Suffix = string.Format("site_removals={0}", countRemovals);
                    tm?.AddMetric(TimeIntervalKeyRemovalsBySite, timer.UtcStartTime, 0, true, countRemovals, false, null, null, TimeIntervalKeyRemovalsBySiteDescription);
                }

                timer.Stop();
            }
        }

        /// <summary>
        /// This merges external device state data into the internally maintained structure.
        /// </summary>
        /// <param name="deviceId">This is the device id to parse.</param>
        /// <param name="sonarGroupId">This is the 'sonar-group-id'.</param>
        /// <param name="scheduledTests">This is the raw external data to merge into the state processor.</param>
        /// <param name="insertSite">This is the passed-value to sum with respect to inserting new sites.</param>
        /// <param name="scheduleWindows">This is the passed-value to sum with respect to inserting new schedule-windows.</param>
        public void MergeDeviceData(long deviceId, int sonarGroupId, Dictionary<int, Dictionary<DateTime, GlimpseEndpointScheduledTestStateData.DeviceTestState>> scheduledTests, ref int insertSite, ref int scheduleWindows)
        {
            if ((scheduledTests == null) || (scheduledTests.Count == 0))
            {
                // No-data to parse.
                return;
            }

            lock (_lockDictionary)
            {
                // Iterate all sites.
                foreach (var entry1 in scheduledTests)
                {
                    var siteId = entry1.Key;
                    // This lookup uses the single-key indexer, so merged data goes to the record
                    // stored under the plain site id, even where the ORC2 key would differ.
                    var stateData = this[siteId];
                    var siteDefinition = FeederGlimpseSiteJob.Instance[siteId];
                    if (stateData == null)
                    {
                        // A site with no cached state and no known definition is skipped, so
                        // device data for unknown sites is dropped silently.
                        if (siteDefinition == null)
                        {
                            // Skip it.
                            continue;
                        }

                        stateData = new GlimpseEndpointScheduledTestStateData(siteDefinition);
                        // Adding under the raw siteId assumes no entry exists yet for that key; a
                        // duplicate key would throw from Dictionary.Add.
                        _dictionaryData.Add(siteId, stateData);
                        // insertSite and scheduleWindows are incremented, never reset, so the
                        // caller can add totals over many devices.
                        insertSite++;
                    }

                    // A record that exists but has no window dictionary yet is initialized here
                    // before any window is added.
                    if (stateData.DictionaryScheduleWindowToDevices == null)
                    {
                        stateData.InitializeDictionary();
                    }

                    // Iterate all schedule-windows.
                    foreach (var entry2 in entry1.Value)
                    {
                        var scheduleWindow = entry2.Key;

                        // Initialze for update.
                        Dictionary<long, GlimpseEndpointScheduledTestStateData.DeviceTestState> devices;
                        if (!stateData.DictionaryScheduleWindowToDevices.TryGetValue(scheduleWindow, out devices))
                        {
                            devices = new Dictionary<long, GlimpseEndpointScheduledTestStateData.DeviceTestState>();
                            stateData.DictionaryScheduleWindowToDevices.Add(scheduleWindow, devices);
                            scheduleWindows++;
                        }

                        // Update incoming values.
                        GlimpseEndpointScheduledTestStateData.DeviceTestState value;
                        devices.TryGetValue(deviceId, out value);
                        // OR-ing keeps every state flag already recorded for this device and
                        // window, so a merge can add flags but never clears one; merging the same
                        // input twice leaves the value unchanged.
                        devices[deviceId] = value | entry2.Value;
                    }
                }
            }
        }

        #endregion Methods
    }
}
