/*
 * Keeps a lock-guarded dictionary of scheduled WebPageTest tests, keyed by id, in step with
 * ScheduleServerFeederTestJob, and pushes each test into WebPageTestQueueManagerJob's queues for
 * the locations it targets, or takes it out of them. Init creates the singleton and registers it
 * for monitor queries. Initialize resolves the singletons and dependent feeders it needs. Each
 * DoWork run waits until every dependent feeder has loaded, retrying every few seconds. It then
 * calls ApplyUpdatedData to sync the dictionary and UpdateTestQueue to rebuild queue entries,
 * resetting the enqueue and remove counters that the monitor page shows. The monitor page can show
 * one test by id, run a case-insensitive regex search by name, or show summary counts, as HTML or
 * JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;

namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest
{
    public class ScheduleServerFeederWebPageTestJob : Job, IMonitorQuery
    {
        /// <summary>
        /// Passed to SingletonAlreadyInitializedException when Init is called a second time.
        /// </summary>
        public const string ClassName = "ScheduleServerFeederWebPageTestJob";
        /// <summary>
        /// Query-string key that GetMonitorResults reads to pick one test by id; it is also used in
        /// monitor anchors.
        /// </summary>
        public const string MonitorParameterTestId = "id";

        /// <summary>
        /// While any dependent feeder is still loading, DoWork sets the run frequency to this many
        /// seconds, so readiness is checked again soon instead of after a full period.
        /// </summary>
        private const int RunFrequencySecRetryQuickly = 5;
        /// <summary>
        /// Metric key under which UpdateTestQueue records the elapsed milliseconds of each
        /// completed queue pass.
        /// </summary>
        private const string TimeIntervalKeyUpdateTestQueueTimeMSec = "wpt-saas-update-test-queue-msec";
        private const string TimeIntervalMonitorDescription =
                    "This measures the time in msec that it took to update the test queue.<br>" +
                    "The successes measure how many times that the test queue was updated (failures aren't applicable).";


        #region class members

        /// <summary>
        /// Latches to true the first time every dependent feeder reports loaded, so later runs skip
        /// the reflection checks in CheckIfFeedersAreReady.
        /// </summary>
        private bool _isReady;

        /// <summary>
        /// Key=Id, Value=FeederTest
        /// </summary>
        private Dictionary<long, ScheduleServerFeederWebPageTest> _dictionaryData;
        private FeederDivisionJob _feederDivisionJob;
        /// <summary>
        /// Filled by Initialize in the same order as DependentFeederNames and read by
        /// CheckIfFeedersAreReady.
        /// </summary>
        private FeederJob[] _dependentFeeders;
        private FeederScheduleJob _feederScheduleJob;
        private TimeIntervalMetricJob _timeIntervalMetricJob;
        private WebPageTestQueueManagerJob _testQueueManagerJob;


        /// <summary>
        /// Guards both the _dictionaryData reference and its contents. The indexer, Count,
        /// searches, syncs and snapshots all take it, and Monitor locks are reentrant, so Count can
        /// be called while the lock is already held.
        /// </summary>
        private object _lockDictionary = new object();

        #region update test queue

        /// <summary>
        /// Timestamp for the current queue pass, set once in UpdateTestQueue so that every test in
        /// the pass is checked for expiry and enqueued against the same instant.
        /// </summary>
        private DateTime _utcNow;

        /// <summary>
        /// Reset to zero at the start of each queue pass and added to with Interlocked, so between
        /// passes they hold the totals of the most recent pass.
        /// </summary>
        private int _countEnqueued;
        private int _countRemoved;
        #endregion

        #endregion

        #region singleton region

        /// <summary>
        /// This specifies the run frequency in seconds. This should match ScheduleServerFeederTestJob's run frequency.
        /// </summary>
        private const string ParameterRunFreqSecs = "ScheduleServerFeederWebPageTestJobRunFreqSecs";

        private const string ParameterRunFreqSecsDescription =
            "This specifies the run frequency in seconds. This should match " +
            "ScheduleServerFeederTestJob's run frequency.";

        /// <summary>
        /// The DefaultInt of these limits also seeds RunFreqSecStatic before any configuration
        /// value is applied.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecsLimits =
            new ConfigParameterIntegerLimits(60, 30, 300);
        /// <summary>
        /// These are the required jobs, that must be loaded before this job.
        /// </summary>
        private static readonly string[] DependentFeederNames =
        {
            "FeederDivisionJob",
            "FeederScheduleJob",
            "FeederSyntheticLocationJob",
            "FeederSyntheticLocationGroupJob",
            "FeederSyntheticPopulationJob",
            "FeederWebPageTestFolderJob",
            "FeederWebPageTestBrowserTypeJob",
            "FeederWebPageTestConnectionTypeJob",
            "FeederWebPageTestDeviceTypeJob"
        };

        /// <summary>
        /// Search parameters rendered into the HTML search form on the monitor page.
        /// </summary>
        private static readonly List<MonitorParameter> ListMonitorParameters =
            FeederJob.GetListMonitorParameters(true);

        /// <summary>
        /// Serializes Init so that concurrent callers cannot both create an instance.
        /// </summary>
        private static object _lockObject = new object();
        #endregion

        #region public properties region

        /// <summary>
        /// Null until Init runs, and the configuration callback checks for that before applying a
        /// new frequency.
        /// </summary>
        public static ScheduleServerFeederWebPageTestJob Instance { get; private set; }

        #region IMonitorQuery members

        public string MonitorName { get { return "web-page-test-schedule-job"; } }

        public string MonitorDescription { get; } =
            "Displays information about the scheduled (SaaS) Web Page Test tests." +
            "<br/>Use id to display information about a specific Web-Page-Test." +
            "<br/>Use name to search for a test by name." +
            "<br/>Use fmt=json to get the results in JSON.";
        #endregion

        /// <summary>
        /// Reports zero before the first sync has created the dictionary.
        /// </summary>
        public int Count { get { lock (_lockDictionary) { return _dictionaryData?.Count ?? 0; } } }

        /// <summary>
        /// Adding zero with Interlocked gives an atomic read of the counter while a pass may be
        /// updating it.
        /// </summary>
        public int CountRecentlyRemoved { get { return Interlocked.Add(ref _countRemoved, 0); } }

        public int CountRecentlyEnqueued { get { return Interlocked.Add(ref _countEnqueued, 0); } }

        /// <summary>
        /// Static so the configuration callback can store a value before the singleton exists; the
        /// constructor copies it into RunFrequencySec.
        /// </summary>
        public static int RunFreqSecStatic { get; private set; } = ParameterRunFreqSecsLimits.DefaultInt;

        public FeederDivisionJob DivisionJob { get { return _feederDivisionJob; } set { _feederDivisionJob = value; } }

        public FeederScheduleJob ScheduleJob { get { return _feederScheduleJob; } set { _feederScheduleJob = value; } }

        public WebPageTestQueueManagerJob TestQueueManagerJob
        {
            get { return _testQueueManagerJob; }
            set { _testQueueManagerJob = value; }
        }

        public TimeIntervalMetricJob TimeIntervalMetricJob
        {
            get { return _timeIntervalMetricJob; }
            set { _timeIntervalMetricJob = value; }
        }

        #endregion


        /// <summary>
        /// Private, so instances only come from Init.
        /// </summary>
        private ScheduleServerFeederWebPageTestJob()
        {
            RunFrequencySec = RunFreqSecStatic;
        }


        public static void AddParameters(ConfigParameterContainer parameters)
        {
            // The callback stores the value statically for a future instance and also updates the
            // live instance, so a changed frequency applies without recreating the job.
            parameters.Add(new IntConfigParameter(
                    ParameterRunFreqSecs,
                    ParameterRunFreqSecsDescription,
                    ParameterRunFreqSecsLimits,
                    x =>
                    {
                        RunFreqSecStatic = x;
                        if (Instance != null) Instance.RunFrequencySec = x;
                    }));
        }

        /// <summary>
        /// Creates an instance of the singleton.
        /// </summary>
        /// <returns></returns>
        public static ScheduleServerFeederWebPageTestJob Init()
        {
            lock (_lockObject)
            {
                // Guarantees a single instance; a second Init throws rather than replacing the
                // registered one.
                if (Instance != null) throw new SingletonAlreadyInitializedException(ClassName);
                Instance = new ScheduleServerFeederWebPageTestJob();
                // Registers the new instance with the monitor registry so its page can be queried.
                MonitorQuerySingleton.Instance.Add(Instance);
            }

            return Instance;
        }

        /// <summary>
        /// Returns true only when the test exists, has not expired, is outside its maintenance
        /// schedule, has a current associated folder, and that folder reports itself ready.
        /// runInterval is reset to a pair of MinValue first, so each early return leaves that pair,
        /// and only the folder check can fill it.
        /// </summary>
        public static bool IsReadyForRunning(
            ScheduleServerFeederWebPageTest feederTest,
            DateTime utcNow, out (DateTime First, DateTime Second) runInterval)
        {
            runInterval = (DateTime.MinValue, DateTime.MinValue);
            if (feederTest == null) return false;
            if (FeederTest.IsExpiredTest(feederTest, utcNow)) return false;

            if (!IsValidRuntimeAndSchedule(
                feederTest, feederTest.MaintenanceSchedule, utcNow, feederTest.TimeZone))
            {
                return false;
            }

            var webPageTestFolder = feederTest.CurrentAssociatedWebPageTest;
            if (webPageTestFolder == null) return false;

            if (!webPageTestFolder.IsReadyForRunning(utcNow, out runInterval)) return false;
            return true;
        }

        /// <summary>
        /// Inverts the maintenance schedule's readiness: with no schedule the result is true, and
        /// while the schedule reports ready at the local time the result is false.
        /// </summary>
        public static bool IsValidRuntimeAndSchedule(
            FeederTest feederTest, FeederSchedule maintenanceSchedule,
            DateTime utcTimestamp, FeederTimeZone timeZone)
        {
            var isValid = true;
            if (maintenanceSchedule != null)
            {
                // Time zone conversion only happens when a schedule exists, so timeZone is
                // dereferenced only in that case.
                var localTime = timeZone.ToLocalTime(utcTimestamp);
                isValid = maintenanceSchedule == null || !maintenanceSchedule.IsReadyForRunning(localTime);
            }

            return isValid;
        }

        #region public methods regions

        /// <summary>
        /// Returns null when the id is unknown or when no sync has created the dictionary yet.
        /// </summary>
        public ScheduleServerFeederWebPageTest this[long id]
        {
            get
            {
                ScheduleServerFeederWebPageTest test = null;
                lock (_lockDictionary)
                {
                    _dictionaryData?.TryGetValue(id, out test);
                }

                return test;
            }
        }

        public override bool DoWork()
        {
            // While feeders are still loading, no sync or queue work happens; the job only
            // switches to the quick retry frequency.
            if (!CheckIfFeedersAreReady())
            {
                if (RunFrequencySec != RunFrequencySecRetryQuickly)
                {
                    RunFrequencySec = RunFrequencySecRetryQuickly;
                }

                return true;
            }

            // Once feeders are ready, this undoes the quick retry by restoring the frequency the
            // base Job recorded as previous.
            if (!DoesRunFrequencySecMatchPrevious)
            {
                RunFrequencySec = RunFrequencySecPrevious;
            }

            // Captured here and passed as the override, so the queue pass uses the time this run
            // started rather than a time after the sync.
            var utcNow = DateTime.UtcNow;
            ApplyUpdatedData();

            #region Update tests
            UpdateTestQueue(utcNow);

            #endregion
            return true;
        }

        /// <summary>
        /// A positive id takes precedence over name, and with neither the HTML summary of counts is
        /// shown. For example, id=42 renders that one test, and name=^home lists every test whose
        /// name matches the pattern, ignoring case.
        /// </summary>
        public string GetMonitorResults(
                IDictionary<string, string> parameters,
                IMonitorQueryResponseContext responseContext)
        {
            var monitorFormat = MonitorFormat.Html;
            var testId = 0L;
            string name = null;
            if (parameters != null)
            {
                if (parameters.TryGetValue(MonitorParameterTestId, out var id))
                {
                    // An unparsable id leaves testId at 0, so the request falls through to the
                    // name search or the summary.
                    _ = long.TryParse(id, out testId);
                }

                _ = parameters.TryGetValue("name", out name);

                // The id variable is reused here to hold the fmt value.
                if (parameters.TryGetValue("fmt", out id) && id == "json")
                {
                    monitorFormat = MonitorFormat.Json;
                }
            }

            var isHtmlOutput = monitorFormat == MonitorFormat.Html;
            var htmlBuilder = new HtmlWriter();
            var parametersAnchor = MonitorQuerySingleton.GetMonitorAnchor(this);
            ScheduleServerFeederWebPageTest wptQuery = null;
            List<ScheduleServerFeederWebPageTest> searchResults = null;
            if (testId > 0)
            {
                parametersAnchor += $":{MonitorParameterTestId}={testId}";
                wptQuery = this[testId];
            }
            else if (!String.IsNullOrEmpty(name))
            {
                parametersAnchor += $":name={name}";
                // The name is used as a regex pattern, and the match timeout is one second for
                // each IsMatch call.
                Regex regex = new Regex(name, RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1));
                List<ScheduleServerFeederWebPageTest> candidates;
                lock (_lockDictionary)
                {
                    // The values are copied under the lock so that regex matching, which may be
                    // slow, runs without holding the dictionary lock.
                    candidates = _dictionaryData?.Values.ToList()
                        ?? new List<ScheduleServerFeederWebPageTest>();
                }

                searchResults = candidates
                    .Where(t => regex.IsMatch(t.Name)).ToList();
            }

            if (isHtmlOutput)
            {
                htmlBuilder.Append(MonitorQuerySingleton.GetMonitorResultsTitle(monitorFormat, parametersAnchor));
                var search = MonitorParameter.CreateScriptForSearchOnClick(this, true);
                if (!String.IsNullOrEmpty(search))
                {
                    htmlBuilder.Append(search)
                        .Append(MonitorParameter.CreateTableRecordForSearchOnClick(
                            ListMonitorParameters)).TableEnd().Hr();
                }
            }

            if (wptQuery != null)
            {
                // The same helper formats the single test for both HTML and JSON, according to
                // monitorFormat.
                htmlBuilder.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(
                        monitorFormat, wptQuery));
            }
            else if (searchResults != null)
            {
                if (isHtmlOutput)
                {
                    int count = searchResults.Count;
                    htmlBuilder.Table()
                        .TableKeyValueHeader()
                        .TableKeyValueRecord("Count-Search", count)
                        .TableEnd();
                    if (0 < count)
                    {
                        htmlBuilder.Hr().Table().Tr()
                            .Th("ID").Th("Name")
                            .TrEnd();
                        foreach (var test in searchResults)
                        {
                            htmlBuilder.Tr()
                                .Td(MonitorQuerySingleton.GetMonitorAnchor(this, test.Id))
                                .Td(test.Name)
                                .TrEnd();
                        }

                        htmlBuilder.TableEnd();
                    }
                }
                else
                {
                    // JSON serializes every matching test in full, while HTML shows only a count
                    // plus id links and names.
                    htmlBuilder.Append(JsonObject.ToJson(searchResults));
                }
            }
            else if (isHtmlOutput)
            {
                // The summary is written only for HTML, so a JSON request with no matching id and
                // no name returns an empty body.
                htmlBuilder.Table()
                    .TableKeyValueHeader()
                    .TableKeyValueRecord("Count", Count)
                    .TableKeyValueRecord("Count-Recently-Enqueued", CountRecentlyEnqueued)
                    .TableKeyValueRecord("Count-Recently-Removed", CountRecentlyRemoved)
                    .TableEnd();
            }

            if (isHtmlOutput)
            {
                htmlBuilder.BodyEndHtmlEnd();
            }
            else
            {
                // responseContext is only used for JSON output, where it sets the content type.
                responseContext.SetContentType("application/json", "utf-8");
            }

            return htmlBuilder.ToString();
        }

        #endregion

        /// <summary>
        /// Every required singleton must already be initialized, or a
        /// SingletonNotInitializedException is thrown before base.Initialize runs, so job start
        /// order matters.
        /// </summary>
        protected override void Initialize()
        {
            _testQueueManagerJob = WebPageTestQueueManagerJob.Instance;
            if (_testQueueManagerJob == null)
            {
                throw new SingletonNotInitializedException(
                    "Job");
            }

            _timeIntervalMetricJob =  TimeIntervalMetricJob.Instance;
            if (_timeIntervalMetricJob == null)
            {
                throw new SingletonNotInitializedException(
                    nameof(TimeIntervalMetricJob));
            }

            if (ScheduleServerFeederTestJob.Instance == null)
            {
                throw new SingletonNotInitializedException(
                    "ScheduleServerFeederTestJob");
            }

            var countDependents = DependentFeederNames.Length;
            _dependentFeeders = new FeederJob[countDependents];
            for (int i = 0; i < countDependents; i++)
            {
                var dependentJobName = DependentFeederNames[i];
                // A namespace-qualified name without an assembly only resolves types in the
                // calling assembly or the core library, so each dependent feeder type must be
                // found that way.
                var type = Type.GetType(
                    $"MivoRia.Hawk.Common.BackEndDataObjects.Feeder.{dependentJobName}");
                var flag = type != null;
                FeederJob dependentJob = null;
                if (flag)
                {
                    // Reads the static Instance property through reflection, because the feeder
                    // types are named only by strings.
                    dependentJob =
                        type.GetProperty("Instance").GetValue(null) as FeederJob;

                    flag = dependentJob != null;
                    _dependentFeeders[i] = dependentJob;
                }

                // An unresolved type and a null Instance both throw with the feeder's name.
                if (!flag)
                {
                    throw new SingletonNotInitializedException(
                        dependentJobName);
                }
            }

            // Typed references kept for time zone, division and schedule lookups during the queue
            // pass.
            _feederDivisionJob = FeederDivisionJob.Instance;
            _feederScheduleJob = FeederScheduleJob.Instance;

            base.Initialize();
        }

        /// <summary>
        /// Replaces the whole dictionary reference under the lock, so reads never see a
        /// half-assigned reference.
        /// </summary>
        public void SetDictionaryForUnitTest(
            Dictionary<long, ScheduleServerFeederWebPageTest> dictionary)
        {
            lock (_lockDictionary)
            {
                _dictionaryData = dictionary;
            }
        }

        #region private methods

        /// <summary>
        /// Syncs the dictionary with the source tests: unknown ids are inserted, ids with a newer
        /// ChangeDate are replaced, and ids missing from the source are deleted. For example, with
        /// {1, 2} held and a source of {2 newer, 3}, id 3 is inserted, 2 is updated and 1 is
        /// deleted, so the logged counter is 3.
        /// </summary>
        private void ApplyUpdatedData()
        {
            var insertCount = 0;
            var updateCount = 0;
            var deleteCount = 0;
            using (var loggerTimer = new LoggerTimer(Log, MonitorName))
            {
                // If the source job or its test set is missing, tests is null and the else branch
                // clears every entry.
                var testsRef = FeederTestJob<ScheduleServerFeederTest>.Instance as ScheduleServerFeederTestJob;
                var tests = testsRef?.GetWptTests();

                #region Apply updates

                lock (_lockDictionary)
                {
                    if (tests?.Count > 0)
                    {
                        #region Add/update

                        if (_dictionaryData == null)
                        {
                            _dictionaryData =
                                    new Dictionary<long, ScheduleServerFeederWebPageTest>();
                        }

                        foreach (var keyValuePair in tests)
                        {
                            var id = keyValuePair.Key;
                            var test = keyValuePair.Value;
                            // Only a strictly newer ChangeDate replaces an entry. An equal or
                            // older one keeps the existing wrapper, including state cached on it
                            // such as WebPageTestFolderId.
                            if (!_dictionaryData.TryGetValue(id, out var existingTest))
                            {
                                insertCount++;
                                _dictionaryData[id] =
                                        new ScheduleServerFeederWebPageTest(test);
                            } else if (existingTest.ChangeDate < test.ChangeDate)
                            {
                                updateCount++;
                                _dictionaryData[id] =
                                        new ScheduleServerFeederWebPageTest(test);
                            }
                        }

                        #endregion

                        #region Remove
                        // Ids are collected first and removed afterwards, because removing from a
                        // Dictionary while enumerating its Keys throws InvalidOperationException.
                        List<long> removeIdList = null;
                        foreach (var id in _dictionaryData.Keys)
                        {
                            if (!tests.ContainsKey(id))
                            {
                                deleteCount++;
                                if (removeIdList == null)
                                {
                                    removeIdList = new List<long>();
                                }

                                removeIdList.Add(id);
                            }
                        }

                        if (removeIdList != null)
                        {
                            foreach (var id in removeIdList)
                            {
                                _dictionaryData.Remove(id);
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        // An empty or missing source set counts every held entry as a delete and
                        // clears them all.
                        deleteCount += _dictionaryData?.Count ?? 0;
                        _dictionaryData?.Clear();
                    }
                }

                #endregion

                // The LoggerTimer logs these values when the using block disposes it.
                loggerTimer.Counter = insertCount + deleteCount + updateCount;
                loggerTimer.Suffix =
                    $"inserts={insertCount}, updates={updateCount}, deletes={deleteCount}";
            }
        }

        /// <summary>
        /// Resolves the folder from TestFolderId once and caches its id on the test. When no folder
        /// is found the id stays 0, so the lookup is tried again on the next call.
        /// </summary>
        private FeederWebPageTestFolder GetWebPageTestFolderForTest(ScheduleServerFeederWebPageTest feederTest)
        {
            FeederWebPageTestFolder wptFolder = null;
            if (feederTest == null)
            {
                return wptFolder;
            }

            if (feederTest.WebPageTestFolderId == 0)
            {
                wptFolder =
                        FeederWebPageTestFolderJob.Instance.GetWebPageTestFolder(feederTest.TestFolderId);
                feederTest.WebPageTestFolderId = wptFolder?.Id ?? 0;
            }
            else
            {
                wptFolder = FeederWebPageTestFolderJob.Instance[feederTest.WebPageTestFolderId];
            }

            return wptFolder;
        }

        /// <summary>
        /// Active means the test itself is active, its folder exists and is active, and the
        /// folder's end time, if any, has not passed; the end instant itself still counts as
        /// active.
        /// </summary>
        internal bool IsActiveTest(ScheduleServerFeederWebPageTest feederTest)
        {
            if (!feederTest.IsActiveActual)
            {
                return false;
            }

            var webPageTestFolder = GetWebPageTestFolderForTest(feederTest);
            if (webPageTestFolder != null && webPageTestFolder.IsActive &&
                (!webPageTestFolder.EndTime.HasValue || DateTime.UtcNow <= webPageTestFolder.EndTime.Value))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A feeder counts as ready if its first feed is complete or if it has a HasDataLoaded
        /// property whose value converts to true. The scan stops at the first feeder that is not
        /// ready, and unit test mode bypasses it.
        /// </summary>
        private bool CheckIfFeedersAreReady()
        {
            if (_isReady || IsInUnitTestMode) return true;
            var isReady = true;
            foreach (var feeder in _dependentFeeders)
            {
                if (feeder.IsFirstFeedComplete) continue;
                var value = feeder.GetType()
                    .GetProperty("HasDataLoaded")?.GetValue(feeder);
                if (value != null && Convert.ToBoolean(value)) continue;
                isReady = false;
                break;
            }

            if (isReady)
            {
                _isReady = true;
            }

            return isReady;
        }

        /// <summary>
        /// Returns at once when the queue manager's count is zero or less; counters are then not
        /// reset, no metric is recorded and Resume is not called. Otherwise each test is processed
        /// from a snapshot, the pass is logged and timed, and the queue manager is resumed.
        /// </summary>
        private void UpdateTestQueue(DateTime? utcNowOverride)
        {
            var logger = Log;
            if (0 >= _testQueueManagerJob.Count) return;

            var loggerTimer = new LoggerTimer(logger);
            // ReSharper disable once UseObjectOrCollectionInitializer
            var stopWatch = new StopWatch(true);
            // DoWork passes its run time here, and only without an override is the timer's start
            // time used.
            _utcNow = utcNowOverride ?? loggerTimer.UtcStartTime;
            _countRemoved = 0;
            _countEnqueued = 0;
            var count = 0;
            List<ScheduleServerFeederWebPageTest> list = null;
            #region take a quick snapshot of the dictionary for faster processing

            lock (_lockDictionary)
            {
                // Count takes _lockDictionary again, which the reentrant lock allows.
                count = Count;
                if (count > 0)
                {
                    list =
                        _dictionaryData.Values.ToList();
                }
            }

            #endregion

            if (count > 0)
            {
                // Get hashset here once, so we don't keep acquiring locks later on inside inner loops.
                var hashValidPops = _testQueueManagerJob?.GetValidPopulations();
                foreach (var test in list)
                {
                    UpdateTestQueueForSpecificTest(test, hashValidPops);
                }
            }

            loggerTimer.Counter = count;
            loggerTimer.Suffix =
                $"enqueued={_countEnqueued}, removed={_countRemoved}";
            loggerTimer.Stop();

            _timeIntervalMetricJob.AddMetric(
                TimeIntervalKeyUpdateTestQueueTimeMSec,
                DateTime.UtcNow,
                0,
                true,
                stopWatch.SpanMSec,
                false,
                null,
                null,
                TimeIntervalMonitorDescription);

            // Called after every completed pass, once all enqueues and removals are done.
            _testQueueManagerJob.Resume();
        }

        /// <summary>
        /// A test is removed when it is expired, not enabled for WebPageTest, has no targeted
        /// location with a valid population, has no folder, or is inactive. Otherwise it is
        /// enqueued at each targeted location. Both outcomes add to the shared pass counters.
        /// </summary>
        private void UpdateTestQueueForSpecificTest(
            ScheduleServerFeederWebPageTest feederTest,
            HashSet<short> hashSetValidPops)
        {
            var id = feederTest.Id;
            var shouldTestBeRemoved =
                FeederTest.IsExpiredTest(feederTest, _utcNow) ||
                !feederTest.IsEnabledForWebPageTest;

            // The time zone is looked up even for tests that will be removed; myDivision is
            // reassigned from the division indexer below.
            var timeZone =
                _feederDivisionJob.GetTimeZone(
                    feederTest.DivisionId,
                    out var myDivision);

            IDictionary<short, FeederSyntheticLocation> syntheticLocations;
            if (!shouldTestBeRemoved)
            {
                var folderId = feederTest.TestFolderId;
                ITestRunSettings testRunSettings = null;
                bool testLimitsChanged = false;
                bool isUsingScheduleSetting = feederTest.UtilizeScheduleSettingParent;
                var productId = feederTest.ProductId;
                Dictionary<int, bool> defaultScheduleIds = new Dictionary<int, bool>(11);
                var maintenanceSchedule =
                    _feederScheduleJob.GetSchedule(productId, folderId,
                        feederTest.MaintenanceScheduleId, false, ref testLimitsChanged,
                        ref isUsingScheduleSetting, defaultScheduleIds);
                // GetSchedule may add ids to this dictionary, and it is cleared so that
                // GetTargetedSyntheticLocations receives it empty.
                defaultScheduleIds.Clear();
                myDivision = _feederDivisionJob[feederTest.DivisionId];
                syntheticLocations =
                        FeederTestFlyweightJob.GetTargetedSyntheticLocations(
                            productId, feederTest.TestFolderId, feederTest,
                            ref testRunSettings, defaultScheduleIds, myDivision, false);
                if (!shouldTestBeRemoved)
                {
                    syntheticLocations =
                            RemoveNodesNotTargetingPopulation(syntheticLocations, hashSetValidPops);
                    // A null or empty location set after filtering means nowhere can run the test,
                    // so it is removed.
                    shouldTestBeRemoved = (syntheticLocations?.Count ?? 0) == 0;
                    if (!shouldTestBeRemoved)
                    {
                        var wptFolder = GetWebPageTestFolderForTest(feederTest);
                        if (wptFolder != null)
                        {
                            // Caches the folder, locations, schedule and time zone on the test
                            // before IsActiveTest and UpdateSaasTest read them.
                            feederTest.UpdateCurrentMembers(
                                wptFolder, syntheticLocations, maintenanceSchedule, timeZone);
                            shouldTestBeRemoved = !IsActiveTest(feederTest);
                        }
                        else
                        {
                            shouldTestBeRemoved = true;
                        }
                    }
                }
            }

            if (!shouldTestBeRemoved)
            {
                #region enqueue

                (int InsertCount, int DeleteCount) sqlCounts =
                    UpdateSaasTest(_utcNow, feederTest);
                var count_enqueued = sqlCounts.InsertCount;
                var count_removed = sqlCounts.DeleteCount;

                // Interlocked keeps the shared counters consistent if tests are processed
                // concurrently.
                Interlocked.Add(ref _countEnqueued, count_enqueued);
                Interlocked.Add(ref _countRemoved, count_removed);
                #endregion
            }
            else
            {
                Interlocked.Add(ref _countRemoved, RemoveTest(id));
            }
        }

        private bool IsWebPageTest(ScheduleServerFeederWebPageTest feederTest)
        {
            return feederTest != null &&
                   (feederTest.IsTestTypeWebPageTestWeb() ||
                    feederTest.IsTestTypeWebPageTestTransaction());
        }

        /// <summary>
        /// Failures are logged and reported as zero removals, so one failing test does not stop the
        /// rest of the pass.
        /// </summary>
        private int RemoveTest(long testId)
        {
            var removeCount = 0;
            try
            {
                removeCount = _testQueueManagerJob.RemoveSaasTest(testId);
            }
            catch (Exception ex)
            {
                Log?.Exception(
                        ex, default, LoggerLevel.Error, "Error removing WPT test (id={0})", testId);
            }

            return removeCount;
        }

        /// <summary>
        /// Enqueues the test at each cached location, then dequeues it from every other location.
        /// For example, with locations {3, 7} each returning (1, 0) and two stale locations
        /// dequeued, the result is (2, 2). Missing cached locations or no associated test returns
        /// (0, 0), and on an exception the partial sums gathered so far are returned.
        /// </summary>
        private (int Insert, int Delete) UpdateSaasTest(DateTime utcNow,
            ScheduleServerFeederWebPageTest feederTest)
        {
            var updateCount = 0;
            var deleteCount = 0;

            var cachedLocationIds = feederTest.CurrentWebPageTestLocationIds;
            if ((cachedLocationIds.SafeCount() == 0)
                    || (feederTest.CurrentAssociatedWebPageTest == null))
            {
                return (0, 0);
            }

            try
            {
                // Enqueue saas test at each targeting location
                foreach (var locationId in cachedLocationIds.Keys)
                {
                    var result = _testQueueManagerJob.UpdateSaasTest(
                        locationId, feederTest, utcNow);
                    var insertCount = result.Insert;
                    var removeCount = result.Delete;
                    updateCount += insertCount;
                    deleteCount += removeCount;
                }

                // Remove ourselves from any locations we used to target, but do not anymore
                var currentConfig = _testQueueManagerJob.DequeueSaasTestFromAllLocationsExcept(
                        cachedLocationIds, feederTest);
                deleteCount += currentConfig.Delete;
            }
            catch (Exception ex)
            {
                Log?.Exception(ex, default, LoggerLevel.Error,
                        "Unable to enqueue WPT test (id={0})",
                        feederTest.Id);
            }

            return (Insert:updateCount, Delete:deleteCount);
        }

        /// <summary>
        /// Keeps only locations whose population is in the valid set. With locations {1: population
        /// 5, 2: population 9} and valid populations {5}, only location 1 is kept. A null input, a
        /// null set, or no valid location returns null, which the caller treats as no locations.
        /// </summary>
        private IDictionary<short, FeederSyntheticLocation>
                RemoveNodesNotTargetingPopulation(
                        IDictionary<short, FeederSyntheticLocation> dictionaryLocations,
                        HashSet<short> hashSetValidPops)
        {
            Dictionary<short, FeederSyntheticLocation> filteredLocations = null;
            if ((dictionaryLocations != null) && (hashSetValidPops != null))
            {
                // All returns true for an empty dictionary, so an empty input is returned
                // unchanged.
                var allValid = dictionaryLocations.Values.All(
                        s => hashSetValidPops.Contains(s.SyntheticPopulationId));
                if (allValid)
                {
                    // No need to find any invalid ones, nothing to remove
                    // just return unfiltered locations as is
                    return dictionaryLocations;
                }

                foreach (var kvp in dictionaryLocations)
                {
                    var syntheticLocation = kvp.Value;
                    if (hashSetValidPops.Contains(syntheticLocation.SyntheticPopulationId))
                    {
                        // The filtered dictionary is created lazily, so it stays null when no
                        // location matches.
                        filteredLocations ??= new Dictionary<short, FeederSyntheticLocation>();
                        filteredLocations[kvp.Key] = syntheticLocation;
                    }
                }
            }

            return filteredLocations;
        }

        #endregion

    }
}
