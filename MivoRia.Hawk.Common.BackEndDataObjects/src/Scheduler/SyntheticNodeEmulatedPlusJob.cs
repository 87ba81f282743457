using System;
using System.Collections.Generic;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    /// <summary>
    /// This class contains a cache of <see cref="SyntheticNodeEmulatedPlusJobData"/>
    /// </summary>
    public class SyntheticNodeEmulatedPlusJob : BaseSyntheticNodeSpecialTestJob<SyntheticNodeEmulatedPlusJobData>
        , IMonitorQuery
    {
        /// <summary>
        /// See <see cref="IMonitorQuery.MonitorName"/>.
        /// </summary>
        public string MonitorName => "synthetic-node-emulated-plus";

        /// <summary>
        /// See <see cref="IMonitorQuery.MonitorDescription"/>.
        /// </summary>
        public string MonitorDescription => "Displays the 'SyntheticNodeEmulatedPlusJob' cache data.\n" +
            "To get a specific SNE+ status for a specific test-id or instantaneous-id, use the parameter 'id'.\n" +
            "To select instantaneous or not, use the 'instant'.\n" +
            "To view all the data, use the parameter 'all=1'.";

        /// <summary>
        /// This parameter handles how often to retry querying for the MiniHarLog of a given test after a failure.
        /// </summary>
        /// <remarks>
        /// This is a parameter that is updated via a config parameter, see <see cref="AddParameters"/>.
        /// </remarks>
        static volatile int _failureRetryFreqSec;

        /// <summary>
        /// This parameter handles the maximum number of consecutive failures to query for the MiniHarLog of a given test before stopping.
        /// </summary>
        /// <remarks>
        /// This is a parameter that is updated via a config parameter, see <see cref="AddParameters"/>.
        /// </remarks>
        static volatile int _maxConsecutiveFailures;

        /// <summary>
        /// This parameter handles the age of which we will stop querying for the MiniHarLog if the
        /// MRU exceeds this length of time.
        /// </summary>
        /// <remarks>
        /// This is a parameter that is updated via a config parameter, see <see cref="AddParameters"/>.
        /// </remarks>
        static volatile int _maxUpdateAgeSec;

        /// <summary>
        /// This parameter handles the update-frequency of which we will query for the MiniHarLog if it has not been updated.
        /// </summary>
        /// <remarks>
        /// This is a parameter that is updated via a config parameter, see <see cref="AddParameters"/>.
        /// </remarks>
        static volatile int _updateFreqSec;

        /// <summary>
        /// We use this lock for synchronize our singleton management.
        /// </summary>
        static object _lockSyntheticNodeEmulatedPlubJob = new object();

        /// <summary>
        /// Handles the failure-retry-freqSec.
        /// </summary>
        public static int FailureRetryFreqSec => _failureRetryFreqSec;

        /// <summary>
        /// Handles the max-consecutive-failures.
        /// </summary>
        public static int MaxConsecutiveFailures => _maxConsecutiveFailures;

        /// <summary>
        /// Handles the max-update-age-sec.
        /// </summary>
        public static int MaxUpdateAgeSec => _maxUpdateAgeSec;

        /// <summary>
        /// Handles the update-freq-sec.
        /// </summary>
        public static int UpdateFreqSec => _updateFreqSec;

        /// <summary>
        /// The string constant denoting this class's name.
        /// </summary>
        public const string ClassName = "SyntheticNodeEmulatedPlusJob";

        /// <summary>
        /// This version reflects the version of the cache file (format) we store.
        /// </summary>
        public const byte CurrentFileVersion = (byte)1;

        /// <summary>
        /// This is the filename for the disk cache.
        /// </summary>
        const string CacheFileName = @"synthetic_node_emulated_plus_job_cache.dat.gz";

        /// <summary>
        /// This is the monitoring parameter for 'instant'ly running.
        /// </summary>
        const string MonitorParameterInstantaneous = @"instant";

        /// <summary>
        /// This string represents an individual paremeter in the paremeter list that is
        /// dynamically configurable.
        /// </summary>
        const string ParameterMaxConsecutiveFailures = @"SyntheticNodeEmulatedPlusJobMaxConsecutiveFailures";

        /// <summary>
        /// This string is a description of the parameter.
        /// </summary>
        const string ParameterMaxConsecutiveFailuresDescription = @"Specifies the max-#-of-consecutive failures to update the 'MiniHarLog' for a given test before giving up.";

        /// <summary>
        /// The limits for: 1-10 failures with default == 3.
        /// </summary>
        static readonly ConfigParameterIntegerLimits ParameterMaxConsecutiveFailuresLimits = new ConfigParameterIntegerLimits(3, 1, 10);

        /// <summary>
        /// This string represents an individual paremeter in the paremeter list that is
        /// dynamically configurable.
        /// </summary>
        const string ParameterMaxUpdateAgeSec = @"SyntheticNodeEmulatedPlusJobMaxUpdateAgeSec";

        /// <summary>
        /// This string is a description of the parameter.
        /// </summary>
        const string ParameterMaxUpdateAgeSecDescription = @"Specifies the max-age (in seconds) of the last-update of the 'MiniHarLog' before we stop running SNE+ runs.";

        /// <summary>
        /// Hold the limits of 3-days lower-limit, 7-day default, to 60-day upper-limit.
        /// </summary>
        static readonly ConfigParameterIntegerLimits ParameterMaxUpdateAgeSecLimits = new ConfigParameterIntegerLimits(604800, 259200, 5184000);

        /// <summary>
        /// This string represents an individual paremeter in the paremeter list that is
        /// dynamically configurable.
        /// </summary>
        const string ParameterUpdateFreqSec = @"SyntheticNodeEmulatedPlusJobUpdateFreqSec";

        /// <summary>
        /// This string is a description of the parameter.
        /// </summary>
        const string ParameterUpdateFreqSecDescription = @"Specifies how often (in seconds) to update the 'MiniHarLog' data.";

        /// <summary>
        /// Hold the limits of 12-hrs lower-limit, 1-day default, 7-day upper-limit.
        /// </summary>
        static readonly ConfigParameterIntegerLimits ParameterUpdateFreqSecLimits = new ConfigParameterIntegerLimits(86400, 43200, 604800);

        /// <summary>
        /// This string represents an individual paremeter in the paremeter list that is
        /// dynamically configurable.
        /// </summary>
        const string ParameterFailureRetryFreqSec = @"SyntheticNodeEmulatedPlusJobFailureRetryFreqSec";

        /// <summary>
        /// This string is a description of the parameter.
        /// </summary>
        const string ParameterFailureRetryFreqSecDescription = @"Specifies how often (in seconds) to retry updating the 'MiniHarLog' data upon a previous update failure.";

        /// <summary>
        /// Hold the limits of 5-min lower-limit, 1-hr default, 4-hr upper-limit.
        /// </summary>
        static readonly ConfigParameterIntegerLimits ParameterFailureRetryFreqSecLimits = new ConfigParameterIntegerLimits(3600, 5*60, 60*60*4);

        /// <summary>
        /// This is the instance of this singleton.
        /// </summary>
        static SyntheticNodeEmulatedPlusJob _instance;

        /// <summary>
        /// Returns the instance (singleton) of this class.
        /// </summary>
        /// <remarks>
        /// Will return NULL if <see cref="Init"/> is not called.
        /// </remarks>
        public static SyntheticNodeEmulatedPlusJob Instance => _instance;

        /// <summary>
        /// The default synthetic node-id that tests are enqueued to.
        /// </summary>
        short _defaultNodeId;

        /// <summary>
        /// Returns/Sets <see cref="_defaultNodeId"/>.
        /// </summary>
        public short DefaultNodeId
        {
            // Reads and writes of the default node id share the singleton lock, so the enqueue,
            // remove and schedulability checks always see a whole value set by RefreshTargetNodes.
            get { lock (_lockSyntheticNodeEmulatedPlubJob) { return _defaultNodeId; } }
            set { lock (_lockSyntheticNodeEmulatedPlubJob) { _defaultNodeId = value; } }
        }

        /// <summary>
        /// Sets the parameter defaults after all the limits have been initialized.
        /// </summary>
        static SyntheticNodeEmulatedPlusJob()
        {
            _failureRetryFreqSec = ParameterFailureRetryFreqSecLimits.DefaultInt;
            _maxConsecutiveFailures = ParameterMaxConsecutiveFailuresLimits.DefaultInt;
            _maxUpdateAgeSec = ParameterMaxUpdateAgeSecLimits.DefaultInt;
            _updateFreqSec = ParameterUpdateFreqSecLimits.DefaultInt;
        }

        /// <summary>
        /// Creates the singleton with its cache file and run frequency.
        /// </summary>
        protected SyntheticNodeEmulatedPlusJob() : base((byte)1, CacheFileName)
        {
            // Scans run every 20 seconds, and the job pool is not allowed to change this rate, so
            // retry and update timing depends only on the tunable second limits.
            RunFrequencySec = 20;
            AllowJobPoolControlOverRunFrequencySec = false;
        }

        /// <summary>
        /// Singleton creator, also registers this instance with the monitoring queries.
        /// </summary>
        /// <returns>An initialized instance of this singleton.</returns>
        public static SyntheticNodeEmulatedPlusJob Init()
        {
            // Init may be called only once per process; a second call throws instead of returning
            // the existing instance, so callers must keep the result or use Instance.
            lock (_lockSyntheticNodeEmulatedPlubJob)
            {
                if (_instance == null)
                {
                    _instance = new SyntheticNodeEmulatedPlusJob();
                    // Registration happens inside the lock, so the monitor port can never reach an
                    // instance that is not also the stored singleton.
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
        /// Adds this class's dynamically configurable parameters.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            // Each parameter's setter only overwrites a volatile static field, so a new value
            // takes effect on the next scan without locking. Until a value is set, the defaults
            // from the limits apply: 3 failures, 1 day between updates, 7 days maximum age and 1
            // hour between retries.
            ConfigParameter param;

            // This parameter handles the maximum number of consecutive failures to query for the MiniHarLog of a given test before stopping.
            param = new ConfigParameter(ParameterMaxConsecutiveFailures, ParameterMaxConsecutiveFailuresDescription, ParameterMaxConsecutiveFailuresLimits);
            param.OnSetValue += param_OnSetValueMaxConsecutiveFailures;
            parameters.Add(param);

            // This parameter handles the update-frequency of which we will query for the MiniHarLog if it has not been updated.
            param = new ConfigParameter(ParameterUpdateFreqSec, ParameterUpdateFreqSecDescription, ParameterUpdateFreqSecLimits);
            param.OnSetValue += param_OnSetValueUpdateFreqSec;
            parameters.Add(param);

            // This parameter handles the age of which we will stop querying for the MiniHarLog if the MRU exceeds this length of time.
            param = new ConfigParameter(ParameterMaxUpdateAgeSec, ParameterMaxUpdateAgeSecDescription, ParameterMaxUpdateAgeSecLimits);
            param.OnSetValue += param_OnSetValueMaxUpdateAgeSec;
            parameters.Add(param);

            // This parameter handles the update-frequency of which we will query for the MiniHarLog if update attempt failed.
            param = new ConfigParameter(ParameterFailureRetryFreqSec, ParameterFailureRetryFreqSecDescription, ParameterFailureRetryFreqSecLimits);
            param.OnSetValue += param_OnSetValueFailureRetryFreqSec;
            parameters.Add(param);
        }

        /// <summary>
        /// This is the callback to handle the 'SyntheticNodeEmulatedPlusJobUpdateFreqSec' parameter.
        /// </summary>
        static void param_OnSetValueUpdateFreqSec(object sender, EventArgs e) => _updateFreqSec = ((ConfigParameter)sender).ValueInt;

        /// <summary>
        /// This is the callback to handle the 'SyntheticNodeEmulatedPlusJobMaxUpdateAgeSec' parameter.
        /// </summary>
        static void param_OnSetValueMaxUpdateAgeSec(object sender, EventArgs e) => _maxUpdateAgeSec = ((ConfigParameter)sender).ValueInt;

        /// <summary>
        /// This is the callback to handle the 'SyntheticNodeEmulatedPlusJobMaxConsecutiveFailures' parameter.
        /// </summary>
        static void param_OnSetValueMaxConsecutiveFailures(object sender, EventArgs e) => _maxConsecutiveFailures = ((ConfigParameter)sender).ValueInt;

        /// <summary>
        /// This is the callback to handle the 'SyntheticNodeEmulatedPlusJobFailureRetryFreqSec' parameter.
        /// </summary>
        static void param_OnSetValueFailureRetryFreqSec(object sender, EventArgs e) => _failureRetryFreqSec = ((ConfigParameter)sender).ValueInt;

        /// <summary>
        /// See <see cref="IMonitorQuery"/>.  Allows you to do read-only queries on a
        /// live object via the monitoring port.  
        /// </summary>
        /// <inheritdoc />
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            HtmlWriter w = new HtmlWriter();

            // Check the parameter for how the html will be displayed.
            var format = MonitorFormat.unknown;

            // The "instant" parameter is read before "id" because the lookup key combines both
            // values; if "id" comes first in the query, the non-instant entry is still found
            // correctly.
            string sValue = null;
            long lValue = 0L;
            bool bInstantaneous = false;
            bool bAll = false;

            SyntheticNodeEmulatedPlusJobData data = null;
            if (parameters != null)
            {
                if (parameters.TryGetValue(MonitorParameterInstantaneous, out sValue))
                {
                    // Only the exact string "1" turns the flags on; "true" or "yes" are treated as
                    // off.
                    if (sValue.Equals("1")) { bInstantaneous = true; }
                }

                if (parameters.TryGetValue(MonitorParameterId, out sValue))
                {
                    // When the id is not a number or has no entry, data stays null and the page
                    // falls back to the summary view, as if no id had been given.
                    if (Int64.TryParse(sValue, out lValue))
                    {
                        data = this[SyntheticUtility.GetTestKey(lValue, bInstantaneous)];
                    }
                }

                if (parameters.TryGetValue(MonitorParameterAll, out sValue))
                {
                    if (sValue.Equals("1")) { bAll = true; }
                }
            }

            // Keep track of any inputs, clean them up and then place them on the title-page.
            StringBuilder inputsToTitle = new StringBuilder();
            if (data != null)
            {
                // The title links back to this exact query, so the id and instant values are
                // written with the invariant culture to stay parseable.
                inputsToTitle.Append(":");
                var queryParam = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}={1}|{2}={3}", MonitorParameterId, lValue, MonitorParameterInstantaneous, bInstantaneous ? 1 : 0);
                inputsToTitle.Append(
                    MonitorQuerySingleton.GetMonitorAnchor(
                        MonitorName,
                        queryParam,
                        queryParam));
            }
            else if (bAll)
            {
                inputsToTitle.Append(":all=1");
            }

            // Get the front of the results page.
            w.Append(MonitorQuerySingleton.GetMonitorResultsTitle(
                format,
                string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    "{0}{1}",
                    (0 < inputsToTitle.Length)
                        ? MonitorQuerySingleton.GetMonitorAnchor(this)
                        : MonitorName,
                    inputsToTitle.ToString()))
                );

            if (data != null)
            {
                // Get the content.
                w.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, data));
            }
            else
            {
                // Get basic dictionary info.
                w.Table().TableKeyValueHeader();
                // Count is read outside _lockDictionary, so it can differ from the number of rows
                // listed below it when all=1.
                w.TableKeyValueRecord("Count", Count);
                w.TableEnd();

                // And possibly all the underlying instances' info.
                if (bAll)
                {
                    w.Hr().Table().Tr().Th("SNE+ (Playback) ID").Th("Most-Recent-Update (UTC)").TrEnd();
                    // The whole HTML table is built under the dictionary lock, so a large cache
                    // blocks enqueue scans for as long as the page takes to render.
                    lock (_lockDictionary)
                    {
                        foreach (var pairs in _dictionaryData)
                        {
                            var value = pairs.Value;
                            w.Tr().Td(MonitorQuerySingleton.GetMonitorAnchor(this,
                                string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                "{0}={1}|{2}={3}", MonitorParameterId, value.TestId, MonitorParameterInstantaneous, value.IsInstantaneous ? 1 : 0), pairs.Key), "right")
                                .Td(pairs.Value.MostRecentResponseUtc).TrEnd();
                        }
                    }
                    w.TableEnd();
                }
            }

            // Get the tail end of the page.
            w.BodyEndHtmlEnd();

            return w.ToString();
        }

        /// <summary>
        /// This allows us to capture the Har log response of the SNE+ test.
        /// </summary>
        /// <param name="utcNow">Used to update the 'logChange'.</param>
        /// <param name="testId">Used to find the test.</param>
        /// <param name="isInstantaneous">Combined with TestId to uniquely identify the test.</param>
        /// <param name="miniHarLog">The class object to set for the test.</param>
        /// <param name="machineId">The associated machine-id, if not already recorded, this sets it.</param>
        /// <param name="statusCode">The statuscode.</param>
        /// <returns>True if processed, false if not.</returns>
        public bool HandleResponse(DateTime utcNow, long testId, bool isInstantaneous, MiniHarLog miniHarLog, int machineId, ref AvailableSchedulerStatusCode statusCode)
        {
            string key = SyntheticUtility.GetTestKey(testId, isInstantaneous);
            SyntheticNodeEmulatedPlusJobData data = this[key];
            // A response for a test that is no longer cached is not stored. The caller still gets
            // false together with a status code explaining why.
            if (data != null)
            {
                // Only a successful, non-null log is kept and copied to the synchronizer. A failed
                // log still counts as a failure inside data.HandleResponse.
                if (data.HandleResponse(miniHarLog, utcNow, machineId))
                {
                    // This replicates the synchronizer's dictionary data.
                    _synchronizerJob.AddEmulatedPlusKey(key);
                }
                else
                {
                    statusCode = AvailableSchedulerStatusCode.SNE_PLUS_HAR_LOG_NOT_RETRIEVED;  // The har log is empty.
                }
            }
            else
            {
                statusCode = AvailableSchedulerStatusCode.SNE_PLUS_TEST_DATA_NOT_FOUND;  // The test data associated with this har log was not found - it probably timed out or was deleted while being processed.
            }
            // The return value tells whether the test was found, not whether the log was stored; a
            // found test with an empty log returns true with a NOT_RETRIEVED status.
            return data != null;
        }

        /// <summary>
        /// For a given <see cref="ScheduleServerFeederTest"/>, confirm that the test can be scheduled on a synthetic node (true) or not (false).
        /// </summary>
        /// <param name="test">See <see cref="ScheduleServerFeederTest"/>.</param>
        /// <returns>True if the test can be scheduled for synthetic emulatedplus (true), false if not.</returns>
        internal override bool CanTestBeScheduled(ScheduleServerFeederTest test)
        {
            // Tests are refused until RefreshTargetNodes has found a positive default node. Tests
            // that already carry a mini-har object are also skipped, since they need no new
            // recording.
            return (0 < DefaultNodeId) && SyntheticUtility.HasMonitorTypeEmulatedPlus(test.MonitorTypeBitFlags) && (test.MiniHarObject == null) && test.IsTargetingSyntheticPopulation;
        }

        /// <summary>
        /// Looks up the default node id of the feeder's synthetic population; the result is 0 when
        /// there is no population, or when it has no positive default location.
        /// </summary>
        internal override int RefreshTargetNodes()
        {
            LoggerTimer timer = new LoggerTimer(Log);

            // Get the default feeder synthetic location-id.
            short defaultNodeId = 0;
            short populationId = FeederMachineJob.Instance.SyntheticPopulationId;
            if (0 < populationId)
            {
                FeederSyntheticPopulation population = _feederSyntheticPopulationJob[populationId];
                if (population != null)
                {
                    defaultNodeId = population.DefaultSyntheticLocationId;
                    if (0 < defaultNodeId)
                    {
                        timer.Counter++;
                    }
                }
            }
            // The id is written even when it is 0, which turns off scheduling and enqueuing until
            // a later refresh finds a node.
            DefaultNodeId = defaultNodeId;
            timer.Stop();

            // Reports 1 when a usable node was found and 0 otherwise, for the job pool's tally.
            return (0 < defaultNodeId) ? 1 : 0;
        }

        /// <summary>
        /// This evaluates all data objects in the SyntheticNodeEmulatedPlusJob's dictionary to determine
        /// if they are ready to dispatch a SyntheticNodeTest to a TestQueueJob, then does so.
        /// </summary>
        /// <returns>The tally of successful enqueues.</returns>
        internal override int EnqueueTests()
        {
            LoggerTimer timer = new LoggerTimer(Log);
            DateTime utcNow = timer.UtcStartTime;

            // The node id is read once, so the location, the queue and every test built in this
            // scan use the same node even if a refresh runs at the same time.
            short defaultNodeId = DefaultNodeId;
            var synLoc = _feederSyntheticLocationJob[defaultNodeId];
            // If the node has no location entry, geography and ISP are sent as 0 rather than
            // skipping the scan.
            int geographyId = (synLoc != null) ? synLoc.GeographyCityId : 0;
            int ispId = (synLoc != null) ? synLoc.InternetServiceProviderId : 0;

            (byte, short) testQueueManagerKey = TestQueueManagerJob.GetKey(0, defaultNodeId);
            TestQueueJob queue = _testQueueManagerJob[testQueueManagerKey];

            List<SyntheticNodeEmulatedPlusJobData> datas = new List<SyntheticNodeEmulatedPlusJobData>();

            // 1. If no queue, just bail, we'll do another scan next time, otherwise
            //    create a list of tests that need to be scheduled.
            if (queue != null)
            {
                SyntheticNodeEmulatedPlusJobData data;

                // Candidates are collected under the lock, while feeder lookups and enqueuing
                // happen after it is released, so the dictionary lock is held only for the filter
                // step.
                lock (_lockDictionary)
                {
                    foreach (var pair in _dictionaryData)
                    {
                        data = pair.Value;

                        // Ignore instants. Look for:
                        // 1. no mini-har and schedule out ASAP.
                        // 2. no mini-har and schedule out within a limit of times.
                        if (!data.IsInstantaneous && IsReadyToEnqueue(utcNow, data, _updateFreqSec, _failureRetryFreqSec, _maxConsecutiveFailures))
                        {
                            datas.Add(data);
                        }
                    }
                }

                // 2. Convert the SyntheticNodeEmulatedPlusJobData objects into SyntheticNodeTest objects.
                int count = datas.Count;
                if (0 < count)
                {
                    for (int i = 0; i < count; i++)
                    {
                        data = datas[i];

                        ScheduleServerFeederTest feederTest = _scheduleServerFeederTestJob[data.TestId];
                        // A cached entry whose feeder test is gone is skipped without recording an
                        // attempt, so it is checked again on every scan.
                        if (feederTest != null)
                        {
                            SyntheticNodeTest test = ScheduleServerFeederTestJob.GetSyntheticNodeTest(
                                utcNow,
                                feederTest,
                                utcNow,
                                DateTime.MinValue,
                                0,
                                defaultNodeId,
                                null,
                                geographyId,
                                ispId);

                            // The EmulatedPlus flag is added with OR, so the monitor types the
                            // feeder test already had are kept.
                            test.MonitorTypeBitFlags |= SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.EmulatedPlus);  // Add the [emulatedplus] monitor-type.

                            // The attempt time is stamped before enqueuing so that
                            // IsReadyToEnqueue waits for the next interval instead of enqueuing
                            // the same test again 20 seconds later.
                            data.MostRecentAttemptUtc = utcNow;

                            queue.EnqueueEmulatedPlus(test);

                            timer.Counter++;
                        }
                    }
                }
            }

            timer.Stop();

            return (int)timer.Counter;
        }

        /// <summary>
        /// Removal has to use the current DefaultNodeId, so an entry enqueued before the node
        /// changed is looked up on the new node's queue.
        /// </summary>
        internal override bool RemoveFromTestQueueManager(SyntheticNodeEmulatedPlusJobData data) => _testQueueManagerJob.RemoveEmulatedPlus(0, DefaultNodeId, data.KeyString);

        protected override SyntheticNodeEmulatedPlusJobData CreateNewJobData(long testId, bool isInstant, DateTime changeDate) => new SyntheticNodeEmulatedPlusJobData(testId, isInstant, changeDate);
    }
}
