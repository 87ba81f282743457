/*
 * Tracks the scheduled run slots of one web page test on one device type, identified by the pair
 * (TestId, DeviceTypeId). UpdateTest loads the test configuration and resolves device, browser and
 * connection into IsReadyToRun. UpdateTimes adds a new slot at the front of ListTimes when the
 * schedule yields a run period. GetNextTestTimeToRun picks a due slot, and GetWebPageTestRunData
 * gives it a test key and builds the run data. FinishTest and ProcessSlippage then record outcomes
 * and slippage through WebPageTestQueueSlippageJob. One lock object guards the slot list, the
 * key-to-slot dictionary and the configuration fields.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest
{
    [CPDataContract(ProtoContractContext = "Internal", AllowSchemaGeneration = false)]
    [ProtoContract]
    public class WebPageTestSaasTest : BaseVersionedDataAutoMember, IEquatable<WebPageTestSaasTest>, IKey
    {
        public const byte CurrentVersionValue = 1;

        public const string JsonKeyDeviceTypeId = "DeviceTypeId";
        public const string JsonKeyListTimes = "ListTimes";
        public const string JsonKeyTestId = "TestId";

        /// <summary>
        /// Upper bound on ListTimes length. UpdateTimes drops entries beyond it from the tail,
        /// which holds the oldest slots.
        /// </summary>
        private const int MaxTestTimes = 5;

        [ProtoMember(1)]
        [AutoMember(RndMinValue = 1, MonitorDisplayOverride = nameof(GetDeviceTypeLink))]
        public int DeviceTypeId { get; set; }

        /// <summary>
        /// The getter returns the live list instance, not a copy. A null assignment clears the
        /// current list, so _listTimes is never null. A non-null list replaces it, and each entry
        /// with a test key is indexed in the dictionary. Entries already in the dictionary are left
        /// in place.
        /// </summary>
        [ProtoMember(2)]
        [AutoMember(RndHasValuePercentage = 100)]
        [AutoMember(RndName = "$Value", RndHasValuePercentage = 100)]
        public List<WebPageTestSaasTestTime> ListTimes
        {
            get
            {
                lock (_lockObject)
                {
                    return _listTimes;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    if (value == null)
                    {
                        _listTimes.Clear();
                    }
                    else
                    {
                        _listTimes = value;
                    }

                    foreach (var testTime in _listTimes)
                    {
                        if (!String.IsNullOrEmpty(testTime.TestKey))
                        {
                            _dictionaryKeyToTestTime[testTime.TestKey] = testTime;
                        }
                    }
                }
            }
        }

        [ProtoMember(3)]
        [AutoMember(RndMinValue = 1, MonitorDisplayOverride = nameof(GetTestLink))]
        public long TestId { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;
        public object Key => KeyObject;

        /// <summary>
        /// Set only by UpdateTest, and true only when the configuration is valid and device type,
        /// browser name and connection type all resolve.
        /// </summary>
        [AutoMember(DoEquals = false)]
        public bool IsReadyToRun { get; private set; }
        public FeederWebPageTestConnectionType ConnectionType { get; private set; }
        public FeederWebPageTestDeviceType DeviceType { get; private set; }
        /// <summary>
        /// Fixed priority copied into every WebPageTestRunData this class creates.
        /// </summary>
        public int Priority => 5;
        public ScheduleServerFeederWebPageTest TestData { get; private set; }
        public string BrowserName { get; private set; }
        [AutoMember(DoEquals = false)]
        public WebPageTestRunData LastRunData { get; private set; }
        /// <summary>
        /// Composite identity of the object; Key exposes the same tuple boxed for IKey.
        /// </summary>
        public (long testId, int deviceTypeId) KeyObject => (TestId, DeviceTypeId);
        private object _lockObject = new object();
        private List<WebPageTestSaasTestTime> _listTimes = new List<WebPageTestSaasTestTime>(MaxTestTimes);
        /// <summary>
        /// Maps a slot's test key to the slot so that FinishTest can find it when a result comes
        /// back. It is filled by the ListTimes setter and GetWebPageTestRunData, and rebuilt by
        /// UpdateTimes.
        /// </summary>
        private Dictionary<string, WebPageTestSaasTestTime> _dictionaryKeyToTestTime = new Dictionary<string, WebPageTestSaasTestTime>();

        public WebPageTestSaasTest()
        {
        }

        public WebPageTestSaasTest(long testId, int deviceTypeId)
        {
            TestId = testId;
            DeviceTypeId = deviceTypeId;
        }

        public WebPageTestSaasTest(WebPageTestSaasTest other)
            : base(other)
        {
        }

        /// <summary>
        /// Randomizes for tests and then restores the invariants the scheduler relies on. It sorts
        /// the slots newest first, makes test keys unique per slot, and keeps LastRunData present
        /// only when some slot has started.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            ListTimes.Sort();

            var count = ListTimes.Count;
            for (int ix = 0; ix < count; ix++)
            {
                var testTime = ListTimes[ix];
                if (!String.IsNullOrEmpty(testTime.TestKey))
                {
                    // Example: with TestId 7, DeviceTypeId 3, index 0 and key "abc", the key
                    // becomes "7.3.0.abc". Only this key is changed; the dictionary is not
                    // re-indexed here.
                    testTime.TestKey = $"{TestId}.{DeviceTypeId}.{ix}.{testTime.TestKey}";
                }
            }

            var firstTime = ListTimes.FirstOrDefault(t => t.HasStarted);

            if (firstTime != null)
            {
                if (LastRunData == null)
                {
                    LastRunData = new WebPageTestRunData();
                    LastRunData.Randomize(parameters);
                }

                LastRunData.SaasTestId = TestId;
                LastRunData.Priority = Priority;
            }
            else if (firstTime == null && LastRunData != null)
            {
                // With no started slot there can be no last run, so randomized leftover data is
                // dropped.
                LastRunData = null;
            }
        }

        /// <summary>
        /// Base content and folder id are read under the lock. The folder link row is appended
        /// outside it, and only when a configuration with a nonzero folder id is present.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            string monitorContent;
            int folderId;
            lock (_lockObject)
            {
                monitorContent = base.GetMonitorContent(format);
                folderId = TestData?.WebPageTestFolderId ?? 0;
            }

            if (folderId != 0)
            {
                monitorContent += MivoRia.Common.Core.Web.HtmlUtility.TableKeyValueRecord("WPT-Folder-Id", MonitorQuerySingleton.GetMonitorAnchor(FeederWebPageTestFolderJob.Instance, folderId));
            }

            return monitorContent;

        }

        public bool Equals(WebPageTestSaasTest other)
        {
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        #region ProtoBuf methods

        /// <summary>
        /// Locked so the slot list cannot change while protobuf serializes it.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            lock (_lockObject)
            {
                WriteProtoBuf(writer);
            }
        }

        #endregion
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);
            var builder = new JsonSerializationBuilder(writer);
            builder.AddEntry(JsonKeyDeviceTypeId, DeviceTypeId);
            builder.AddEntry(JsonKeyTestId, TestId);

            lock (_lockObject)
            {
                // Only the list entry needs the lock; the two ids are plain value properties.
                builder.AddEntry(JsonKeyListTimes, ListTimes);
            }
        }

        #region ProtoBuf methods

        public override void Read(BinaryReader reader)
        {
            lock (_lockObject)
            {
                ReadProtoBuf(reader);
            }
        }

        #endregion
        /// <summary>
        /// DeviceTypeId and TestId are set before the lock; only the list assignment is guarded.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);
            var jsonReader = new JsonDeserializer(reader);

            DeviceTypeId = jsonReader.GetInt(JsonKeyDeviceTypeId);
            TestId = jsonReader.GetLong(JsonKeyTestId);
            jsonReader.GetListWithObjects(JsonKeyListTimes, out List<WebPageTestSaasTestTime> listTimes);

            lock (_lockObject)
            {
                // Goes through the ListTimes setter, so keyed slots are re-indexed; a null list
                // from the reader clears the current list.
                ListTimes = listTimes;
            }
        }


        /// <summary>
        /// Returns the first due slot in list order, or null. A slot is a candidate when it has not
        /// started, or when it was given a retry that has not yet run. It is due when utcNow lies
        /// in [StartReportInterval, EndReportInterval) and the schedule and maintenance window
        /// allow a run at that time. TestData is non-null here because IsReadyToRun is only true
        /// after UpdateTest assigned it.
        /// </summary>
        public WebPageTestSaasTestTime GetNextTestTimeToRun(DateTime utcNow)
        {
            lock (_lockObject)
            {
                if (!IsReadyToRun)
                {
                    return null;
                }

                foreach (var testTime in ListTimes)
                {
                    if (!testTime.HasStarted || (!testTime.HasRetry && testTime.Slippage == ScheduleSlippage.RetryGiven))
                    {
                        if (testTime.StartReportInterval <= utcNow && testTime.EndReportInterval > utcNow)
                        {
                            testTime.IsReadyToRun = ScheduleServerFeederWebPageTestJob.IsValidRuntimeAndSchedule(TestData, TestData.MaintenanceSchedule, utcNow, TestData.TimeZone);
                            if (!testTime.IsReadyToRun)
                            {
                                continue;
                            }
                            return testTime;
                        }
                        else if (testTime.EndReportInterval <= utcNow)
                        {
                            // UpdateTimes only inserts a slot at the front when it starts later
                            // than the current front slot, so the list runs newest first. Once a
                            // candidate's interval has ended, every slot after it is older and has
                            // ended too.
                            break;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Assigns the slot a fresh test key, indexes it for FinishTest, and builds the agent run
        /// configuration for the slot's report interval. The result is stored as LastRunData and
        /// returned. Returns null when the test is not ready. ActualRuntime is not set here.
        /// </summary>
        public WebPageTestRunData GetWebPageTestRunData(WebPageTestSaasTestTime testTime, int syntheticLocationId, DateTime utcNow)
        {
            lock (_lockObject)
            {
                if (!IsReadyToRun)
                {
                    return null;
                }

                var testKey = GetTestKey(syntheticLocationId, testTime);
                testTime.TestKey = testKey;
                _dictionaryKeyToTestTime[testKey] = testTime;

                var runConfigBuilder = TestData.CreateAgentRunConfig(syntheticLocationId, testKey, DeviceType, BrowserName, ConnectionType, testTime.StartReportInterval, testTime.EndReportInterval);

                LastRunData = new WebPageTestRunData(runConfigBuilder.Build(), Priority, testKey, syntheticLocationId, utcNow, TestId, runConfigBuilder.Dictionary);

                return LastRunData;
            }
        }

        /// <summary>
        /// Returns false when no slot has the key, and true whenever the slot is found, even if it
        /// had already finished. Only the dictionary lookup is locked; the slot itself is updated
        /// outside the lock.
        /// </summary>
        internal bool FinishTest(string key, AvailableWptTestUpdateCode updateCode, int syntheticLocationId, DateTime responseTime)
        {
            WebPageTestSaasTestTime testTime;

            lock (_lockObject)
            {
                _dictionaryKeyToTestTime.TryGetValue(key, out testTime);
            }

            if (testTime == null)
            {
                return false;
            }

            if (!testTime.HasFinished)
            {
                testTime.ResponseTime = responseTime;

                var queueSlippageJob = WebPageTestQueueSlippageJob.Instance;
                if (updateCode == AvailableWptTestUpdateCode.Success &&
                    testTime.Slippage != ScheduleSlippage.RetrySuccess &&
                    testTime.Slippage != ScheduleSlippage.EventualSuccess)
                {
                    // A success after a retry counts as EventualSuccess, otherwise as
                    // RetrySuccess. The guards above keep a success from being counted twice for
                    // the same slot.
                    var slip = testTime.HasRetry ? ScheduleSlippage.EventualSuccess : ScheduleSlippage.RetrySuccess;
                    queueSlippageJob.IncrementSlippage(responseTime, syntheticLocationId, slip, TestId);
                    testTime.Slippage = slip;
                }
                else if (updateCode == AvailableWptTestUpdateCode.Failure &&
                    testTime.Slippage != ScheduleSlippage.RetryFailure &&
                    testTime.Slippage != ScheduleSlippage.RetryGiven)
                {
                    // Counted only if the slot has not already been marked RetryFailure or
                    // RetryGiven; ProcessSlippage counts those itself.
                    queueSlippageJob.IncrementSlippage(responseTime, syntheticLocationId, ScheduleSlippage.RetryFailure, TestId);
                    testTime.Slippage = ScheduleSlippage.RetryFailure;
                }
            }

            return true;
        }

        /// <summary>
        /// Replaces the stored configuration and re-resolves the device, browser and connection
        /// types. If the schedule changed, pending slots are removed first. The comparison runs
        /// before TestData is overwritten, because it needs the old configuration.
        /// </summary>
        internal void UpdateTest(ScheduleServerFeederWebPageTest wptTest, DateTime utcNow)
        {
            var testConfig = wptTest.CurrentAssociatedWebPageTest;

            var intervals = testConfig.ListScheduledIntervals;

            lock (_lockObject)
            {
                var currentTest = TestData?.CurrentAssociatedWebPageTest;
                var currentTestIntervals = currentTest?.ListScheduledIntervals;

                // The schedule counts as changed when there was no previous configuration, or when
                // granularity, the number of intervals or the time zone differ. A missing interval
                // list counts as zero intervals.
                var clearIntervals = currentTest is null || testConfig.ScheduleDayIntervalGranularity != currentTest.ScheduleDayIntervalGranularity || (intervals?.Count ?? 0) != (currentTestIntervals?.Count ?? 0) || currentTest.TimeZoneId != testConfig.TimeZoneId;

                //Compare schedule intervals
                if (!clearIntervals && intervals?.Count > 0 && currentTestIntervals?.Count > 0)
                {
                    // Sorts the new configuration's list in place. The current list is compared in
                    // its existing order.
                    intervals.Sort();
                    if (currentTestIntervals?.Count > 0)
                    {
                        clearIntervals |= !currentTestIntervals.SequenceEqual(intervals);
                    }
                }

                //Remove ListTimes that are no longer applicable due to a change in the WPT test schedule 
                if (clearIntervals)
                {
                    var count = ListTimes.Count;
                    for (int ix = 0; ix < count; ix++)
                    {
                        var time = ListTimes[ix];
                        // Only unstarted slots whose interval is still open are removed. Started
                        // or already ended slots stay, so their results and slippage can still be
                        // recorded.
                        if (!time.HasStarted && time.EndReportInterval > utcNow)
                        {
                            ListTimes.RemoveAt(ix);
                            // After RemoveAt, the next element has shifted into ix, so both ix and
                            // count step back to examine it.
                            --ix;
                            --count;
                        }
                    }
                }

                // The new configuration is kept even when it turns out to be invalid below, which
                // leaves IsReadyToRun false.
                TestData = wptTest;
                DeviceType = FeederWebPageTestDeviceTypeJob.Instance[DeviceTypeId];

                if (!TestData.IsValidTestConfig() || DeviceType == null)
                {
                    IsReadyToRun = false;
                    return;
                }

                // Emulated devices run in Chrome; other devices use the WPT name of their browser
                // type, which may be null if the lookup fails.
                if (DeviceType.IsEmulated)
                {
                    BrowserName = "Chrome";
                }
                else
                {
                    BrowserName = FeederWebPageTestBrowserTypeJob.Instance[(int)DeviceType.BrowserTypeId]?.WptName;
                }

                ConnectionType = FeederWebPageTestConnectionTypeJob.Instance[(int)DeviceType.ConnectionTypeId];

                IsReadyToRun = !String.IsNullOrEmpty(BrowserName) && ConnectionType != null;
            }

        }

        /// <summary>
        /// When the test is ready and the schedule gives a run period at the look-ahead time, adds
        /// a slot for that period at the front. The slot is added only if the list is empty or the
        /// front slot starts earlier. Example: if the front slot starts at 10:00, a period starting
        /// at 10:15 is added, and a repeat of the 10:00 period is not.
        /// </summary>
        public void UpdateTimes(DateTime utcNowLookAhead)
        {
            lock (_lockObject)
            {
                if (IsReadyToRun && ScheduleServerFeederWebPageTestJob.IsReadyForRunning(TestData, utcNowLookAhead, out var runPeriod))
                {
                    if ((ListTimes?.Count ?? 0) == 0 ||
                        ListTimes[0].StartReportInterval < runPeriod.startTime)
                    {
                        ListTimes.Insert(0, new WebPageTestSaasTestTime(runPeriod.startTime, runPeriod.endTime) { IsReadyToRun = true });
                    }

                    if (ListTimes.Count > MaxTestTimes)
                    {
                        // Drops the oldest slots at the tail. The dictionary is rebuilt to match,
                        // holding only unfinished keyed slots, so results for dropped or finished
                        // slots are no longer found by FinishTest.
                        ListTimes.RemoveRange(MaxTestTimes, ListTimes.Count - MaxTestTimes);

                        _dictionaryKeyToTestTime = new Dictionary<string, WebPageTestSaasTestTime>(MaxTestTimes - 3);
                        foreach (var time in ListTimes)
                        {
                            if (!time.HasFinished && !String.IsNullOrEmpty(time.TestKey))
                            {
                                _dictionaryKeyToTestTime[time.TestKey] = time;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Evaluates only slots whose slippage is still None, so each slot is classified at most
        /// once here. A ready slot that never started by the end of its interval becomes Late. A
        /// started, unfinished slot without a retry becomes RetryGiven or RetryFailure once the
        /// retry delay has passed since ActualRuntime. Returns how many slots became Late and how
        /// many took either retry outcome.
        /// </summary>
        internal (int slipLate, int slipRetry) ProcessSlippage(DateTime utcNow, int syntheticLocationId, bool retriesEnabled)
        {
            int slipLate = 0, slipRetry = 0;

            lock (_lockObject)
            {
                foreach (var time in ListTimes)
                {
                    if (time.Slippage == ScheduleSlippage.None)
                    {
                        var slip = ScheduleSlippage.None;

                        if (!time.HasStarted && time.IsReadyToRun && utcNow >= time.EndReportInterval)
                        {
                            slip = ScheduleSlippage.Late;
                            ++slipLate;
                        }
                        else if (!time.HasRetry && time.HasStarted && !time.HasFinished)
                        {
                            if (time.ActualRuntime.AddSeconds(GetRetryDelay()) < utcNow)
                            {
                                //Give Retry if the End Report Interval has not ended. Else, mark as failure even though Retry could have been given
                                if (retriesEnabled && utcNow < time.EndReportInterval)
                                {
                                    // RetryGiven makes the slot a candidate again in
                                    // GetNextTestTimeToRun. This branch increments RetryFailure
                                    // here and RetryGiven again below.
                                    slip = ScheduleSlippage.RetryGiven;
                                    WebPageTestQueueSlippageJob.Instance.IncrementSlippage(utcNow, syntheticLocationId, ScheduleSlippage.RetryFailure, TestId);
                                }
                                else
                                {
                                    slip = ScheduleSlippage.RetryFailure;
                                }
                                ++slipRetry;
                            }
                        }

                        if (slip != ScheduleSlippage.None)
                        {
                            time.Slippage = slip;
                            WebPageTestQueueSlippageJob.Instance.IncrementSlippage(utcNow, syntheticLocationId, slip, TestId);
                        }
                    }
                }
            }

            return (slipLate, slipRetry);
        }

        /// <summary>
        /// Requires TestData and DeviceType to be set, as UpdateTest does for a ready test. The key
        /// combines the slot start, location, configuration id, test id and device type id.
        /// </summary>
        public string GetTestKey(int syntheticLocationId, WebPageTestSaasTestTime testTime)
        {
            return WebPageTestUtility.GenerateUniqueTestKey(testTime.StartReportInterval, syntheticLocationId, TestData.CurrentAssociatedWebPageTest.Id, TestId, DeviceType.Id);
        }

        /// <summary>
        /// Because the list runs newest first, the first started slot is the most recent start.
        /// Returns DateTime.MinValue when no slot has started.
        /// </summary>
        public DateTime GetLastRunTime()
        {
            lock (_lockObject)
            {
                if (_listTimes?.Count > 0)
                {
                    foreach (var test in _listTimes)
                    {
                        if (test.ActualRuntime != DateTime.MinValue)
                        {
                            return test.ActualRuntime;
                        }
                    }
                }
            }

            return DateTime.MinValue;
        }
        /// <summary>
        /// Seconds to wait after a start before a retry. It is the per-run allowance times
        /// RunRepetitions, plus the overhead allowance. Example: with a per-run allowance of 60, 3
        /// repetitions and 30 overhead, the delay is 210 seconds.
        /// </summary>
        private int GetRetryDelay()
        {
            return WebPageTestQueueManagerJob.SaasTestRunsAllowanceSeconds * RunRepetitions + WebPageTestQueueManagerJob.SaasTestLighthouseAndOverheadAllowanceSeconds;
        }

        /// <summary>
        /// Run repetitions that are inputed by the user
        /// </summary>
        public int RunRepetitions => (int)(TestData?.CurrentAssociatedWebPageTest?.RunRepetitions ?? 1);

        /// <summary>
        /// Monitor anchor for this test, used as the display override for TestId.
        /// </summary>
        public string GetTestLink()
        {
            return MonitorQuerySingleton.GetMonitorAnchor(ScheduleServerFeederWebPageTestJob.Instance, TestId);
        }

        /// <summary>
        /// Monitor anchor for the device type, used as the display override for DeviceTypeId.
        /// </summary>
        public string GetDeviceTypeLink()
        {
            return MonitorQuerySingleton.GetMonitorAnchor(FeederWebPageTestDeviceTypeJob.Instance, DeviceTypeId);
        }

    }
}
