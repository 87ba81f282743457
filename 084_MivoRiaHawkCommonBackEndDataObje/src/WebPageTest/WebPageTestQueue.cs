/*
 * Holds one synthetic location's pending web page tests in two parts: an instant-test queue and a
 * dictionary of recurring saas tests keyed by test id and device type id. It picks the next test
 * to hand out. UpdateTestQueues, UpdateSaasTest and RemoveSaasTest keep the dictionary in step
 * with the feeder jobs, Dequeue chooses between the best instant test and the best saas time, and
 * FinishTest and ProcessSlippage record outcomes. Dictionary reads and changes in these methods
 * are taken under _lockObject, and several methods copy the values under the lock and work on the
 * copy afterwards. Binary reading and writing switch between the current protobuf layout and an
 * older layout carried by WebPageTestQueueOld.
 */
#region Namespace

using System.Collections.Generic;
using System.Threading;
using ProtoBuf;
using MivoRia.Common.Core.IO;
using System.IO;
using System;
using System.Linq;
using MivoRia.Common.Core;
using System.Text;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Randomize;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Common.Core.Threading;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;

#endregion
namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest
{
    #region WebPageTestQueue

    /// <summary>
    /// WebPageTest object to be added to the queue
    /// </summary>
    [CPDataContractAttribute(ProtoContractContext = "Internal", AllowSchemaGeneration = false)]
    [ProtoContract]
    public class WebPageTestQueue : BaseVersionedDataAutoMember, IKey, IEquatable<WebPageTestQueue>
    {
        #region Constants
        /// <summary>
        /// The current version
        /// </summary>
        public const byte CurrentVersionValue = 3;
        /// <summary>
        /// Class name
        /// </summary>
        public const string ClassName = nameof(WebPageTestQueue);
        
        /// <summary>
        /// Json Key for Synthetic Location Id
        /// </summary>
        public const string JsonKeySyntheticLocation = "SyntheticLocation";

        /// <summary>
        /// Json Key for the instant test queue
        /// </summary>
        public const string JsonKeyInstantTestQueue = "InstantTest";

        /// <summary>
        /// Json Key for the saas tests
        /// </summary>
        public const string JsonKeySaasTests = "SaasTests";

        /// <summary>
        /// Lowest priority EnqueueInstantTest accepts; with MaxValidPriorityValue it bounds the
        /// inclusive range 0 to 9. In Dequeue's ordering a lower number is served first.
        /// </summary>
        internal const int MinValidPriorityValue = 0;

        internal const int MaxValidPriorityValue = 9;

        /// <summary>
        /// Priority value of instant test
        /// </summary>
        public const int DefaultInstantTestPriorityValue = 2;

        /// <summary>
        /// Priority value of saas test
        /// </summary>
        public const int DefaultSaasPriorityValue = 5;

        /// <summary>
        /// Number of ListData rows AreRetriesPrioritized sums; when fewer rows than this exist,
        /// retries are preferred outright.
        /// </summary>
        private const int SlippageLookbackIntervalsValue = 2;
        #endregion

        #region Variables
        
        /// <summary>
        /// Guards DictionarySaasTests; a separate lock object stays the same even when the
        /// serialization setter replaces the dictionary instance.
        /// </summary>
        private object _lockObject = new object();

        /// <summary>
        /// Saas tests keyed by (test id, device type id), the same key built in UpdateSaasTest and
        /// Read. It has no ProtoMember, so protobuf sees it only through SaasTestsForSerialization.
        /// </summary>
        [AutoMember(DoRandomize = false, RndHasValuePercentage = 100)]
        public Dictionary<(long, int), WebPageTestSaasTest> DictionarySaasTests { get; private set; } = new Dictionary<(long, int), WebPageTestSaasTest>();
        /// <summary>
        /// Per report day, the test keys already run as recorded in the old serialization format.
        /// It is set only when Read converts that format, and Dequeue skips saas times whose key
        /// appears for their day; while it is null, Dequeue skips nothing on its account.
        /// </summary>
        private Dictionary<DateTime, HashSet<string>> _dictionaryTestsAlreadyRun;
        #endregion

        /// <summary>
        /// Decided by UpdateLogSettings; while false, TraceNode, TraceTest and GetTestDesc do no
        /// work.
        /// </summary>
        private bool _allowDebug;
        /// <summary>
        /// Level the trace helpers log at when debugging is allowed.
        /// </summary>
        private LoggerLevel _debugLevel = LoggerLevel.Debug;

        /// <summary>
        /// Count
        /// </summary>
        public int CountSaasTestQueues
        {
            get
            {
                // Taken under the lock so the count is not read while another thread adds or
                // removes entries.
                lock (_lockObject)
                {
                    return DictionarySaasTests.Count;
                }
            }
        }
        #region Properties

        /// <summary>
        /// Node Id for the test queue
        /// </summary>
        [AutoMember, ProtoMember(1)]
        public int SyntheticLocationId { get; set; }

        /// <summary>
        /// Instant Queue
        /// </summary>
        [AutoMember(RndHasValuePercentage = 100), ProtoMember(2)]
        public WebPageTestInstantTestQueue InstantTestQueue { get; set; } = new WebPageTestInstantTestQueue();

        /// <summary>
        /// List
        /// DO NOT USE, USED INTERNALLY BY PROTO BUF ONLY
        /// </summary>
        [AutoMember(RndName = "$Value", RndHasValuePercentage = 100)]
        [AutoMember(DoClear = false, DoClone = false, DoEquals = false, DoMonitor = false, DoMonitorPivoted = false, RndHasValuePercentage = 100)]
        [ProtoMember(3)]
        public WebPageTestSaasTest[] SaasTestsForSerialization
        {
            get
            {
                lock (_lockObject)
                {
                    // Returns a new array of the current values, so protobuf serializes a snapshot
                    // that later dictionary changes do not alter.
                    return DictionarySaasTests.Values.ToArray();
                }
            }
            set
            {
                lock (_lockObject)
                {
                    // A null array empties the existing dictionary, or creates an empty one if it
                    // is null, so callers find an empty dictionary rather than null.
                    if (value == null)
                    {
                        if (DictionarySaasTests != null)
                        {
                            DictionarySaasTests.Clear();
                        }
                        else
                        {
                            DictionarySaasTests = new Dictionary<(long, int), WebPageTestSaasTest>();
                        }
                    }
                    else
                    {
                        // Builds a fresh dictionary sized to the array and keys each test by its
                        // KeyObject; two tests with the same key leave only the later one.
                        DictionarySaasTests = new Dictionary<(long, int), WebPageTestSaasTest>(value.Length);
                        foreach (WebPageTestSaasTest saasTest in value)
                        {
                            DictionarySaasTests[saasTest.KeyObject] = saasTest;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Logger
        /// </summary>
        public ILogger Log { get; set; }

        /// <summary>
        /// Current version
        /// </summary>
        public override byte CurrentVersion => CurrentVersionValue;

        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public WebPageTestQueue()
        {
            // Runs while Log is still unset, so debug tracing starts enabled only in unit test
            // mode. Debugging a specific node needs another call once Log and SyntheticLocationId
            // are set.
            UpdateLogSettings();
        }
        #endregion

        #region IKey Members

        /// <summary>
        /// Gets a key associated to this object.  This should be unique when compared with your other business objects of the same type.
        /// </summary>
        /// <returns></returns>
        public object Key => this.SyntheticLocationId;
        #endregion

        #region IEquatable<WebPageTestQueue> Members

        /// <summary>
        /// Determine if this object is equal to another instance of the object passed in.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(WebPageTestQueue other)
        {
            // Equality is delegated to ObjectUtility.AutoMemberEquals rather than comparing Key.
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        #endregion

        #region IBinaryReaderWriter

        /// <summary>
        /// Assign random properties to this instance
        /// </summary>
        /// <param name="parameters"></param>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // Data randomized at a version below 3 gets every saas time's Slippage reset to None.
            if (this.Version < 3)
            {
                lock (_lockObject)
                {
                    var testsToRemove = new List<(long, int)>();
                    foreach (var saasTest in DictionarySaasTests.Values)
                    {
                        foreach (var testTime in saasTest.ListTimes)
                        {
                            testTime.Slippage = ScheduleSlippage.None;
                        }
                    }

                    foreach (var removeKey in testsToRemove)
                    {
                        DictionarySaasTests.Remove(removeKey);
                    }
                }
            }
        }

        /// <summary>
        /// Write
        /// </summary>
        /// <param name="writer"></param>
        public override void Write(BinaryWriter writer)
        {
            var version = this.Version;
            // Versions above 2 use the protobuf layout with a content length. Versions 2 and lower
            // are converted to WebPageTestQueueOld and written in that layout.
            if (version > 2)
            {
                WriteProtoBuf(writer, includeContentLength: true, fromRoot: true);
            }
            else
            {
                // write old version
                var oldTestQueue = new WebPageTestQueueOld()
                {
                    Version = version,
                    SyntheticLocationId = this.SyntheticLocationId
                };
                // Instant tests map straight across: the running and queued tests are copied from
                // the instant queue.
                oldTestQueue.RunningTests = InstantTestQueue.GetRunningTests();
                oldTestQueue.TestData = InstantTestQueue.GetQueuedTests();

                List<WebPageTestSaasTest> listSaasTests;
                // The values are copied under the lock; the loops below then run without holding
                // it.
                lock (_lockObject)
                {
                    listSaasTests = DictionarySaasTests.Values.ToList();
                }
                foreach (var saasTest in listSaasTests)
                {
                    var hasRunningData = (saasTest.LastRunData != null);
                    var testData = saasTest.LastRunData?.TestData;
                    IDictionary<string, JsonObject> testSettingsJson = null;
                    // The last run's stored test data is parsed as JSON to serve as the base
                    // settings of each running entry. Data that fails to parse is ignored, and an
                    // empty dictionary is used instead.
                    if (testData != null && testData.Length > 0)
                    {
                        try
                        {
                            JsonObject jsonObject = new JsonObject();
                            jsonObject.Parse(UTF8Encoding.UTF8.GetString(testData), JsonObject.StringType.Auto);
                            testSettingsJson = jsonObject.DictionaryObject;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    
                    if (testSettingsJson == null)
                    {
                        testSettingsJson = new Dictionary<string, JsonObject>();
                    }

                    foreach (var time in saasTest.ListTimes)
                    {
                        // Every started time is recorded in the old queue by test id and test key.
                        // Only started, unfinished times of a test that has last-run data also
                        // become running entries.
                        if (time.HasStarted)
                        {
                            oldTestQueue.AddSaasTestToDictionary(saasTest.TestId, time.TestKey);
                            if (!time.HasFinished && hasRunningData)
                            {
                                // Each running entry copies the base settings and adds the device
                                // type id and report window. Read parses these same three saas_
                                // keys to rebuild the saas test and its time, so the names must
                                // stay in step on both sides.
                                var testDataJson = new JsonSerializationBuilder(new Dictionary<string, JsonObject>(testSettingsJson))
                                    .AddEntry("saas_device_type_id", saasTest.DeviceTypeId)
                                    .AddEntry("saas_report_window_start", time.StartReportInterval)
                                    .AddEntry("saas_report_window_end", time.EndReportInterval);

                                // Copies LastRunData, then overrides the data, the key, the queue
                                // time (set to the window start) and the last run time for this
                                // particular time.
                                var runData = new WebPageTestRunData(saasTest.LastRunData)
                                {
                                    TestData = System.Text.Encoding.UTF8.GetBytes(new MivoRia.Common.Core.IO.JsonObject(testDataJson.Dictionary).ToString()),
                                    TestKey = time.TestKey,
                                    QueueTime = time.StartReportInterval,
                                    LastRunTime = time.ActualRuntime
                                };
                                oldTestQueue.RunningTests[time.TestKey] = runData;
                            }
                        }
                    }
                }
                oldTestQueue.Write(writer);

                // After the write, each saas test keeps only its started, unfinished times, and
                // tests left with none are removed. An old-format write therefore also changes the
                // in-memory queue.
                List<(long, int)> listTestsToRemove = new List<(long, int)>();
                foreach (var saasTest in listSaasTests)
                {
                    saasTest.ListTimes = saasTest.ListTimes.Where(t => t.HasStarted && !t.HasFinished).ToList();
                    if (saasTest.ListTimes.Count == 0)
                    {
                        listTestsToRemove.Add(saasTest.KeyObject);
                    }
                }

                if (0 < listTestsToRemove.Count)
                {
                    lock (_lockObject)
                    {
                        foreach(var key in listTestsToRemove)
                        {
                            DictionarySaasTests.Remove(key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Write Json
        /// </summary>
        /// <param name="writer"></param>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            // Adds three entries under the JsonKey constants on top of the base members;
            // Read(IDictionary) reads the same three keys back.
            base.Write(writer);
            JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);
            builder.AddEntry(JsonKeySyntheticLocation, this.SyntheticLocationId);
            builder.AddEntry(JsonKeyInstantTestQueue, this.InstantTestQueue);
            lock (_lockObject)
            {
                builder.AddEntry(JsonKeySaasTests, this.DictionarySaasTests.Values.ToArray());
            }
        }
        /// <summary>
        /// Read
        /// </summary>
        /// <param name="reader"></param>
        public override void Read(BinaryReader reader)
        {
            // The first byte is the version; only the current version 3 is read as protobuf.
            var version = reader.ReadByte();
            if (version == CurrentVersionValue)
            {
                Version = version;
                ReadProtoBuf(reader, fromRoot: true);
            }
            else
            {
                // Steps back over the version byte, so the old-format deserializer reads the
                // stream from that byte onward.
                reader.BaseStream.Position--;
                var oldTestQueue = SerializationLinker<WebPageTestQueueOld>.DeserializeByteKeys(reader, includeContentLength:false);
                this.Version = oldTestQueue.Version;
                this.SyntheticLocationId = oldTestQueue.SyntheticLocationId;

                // Queued entries without a saas test id return to the instant queue with their
                // original queue time. Queued entries carrying a saas test id are not carried
                // over.
                foreach (var data in oldTestQueue.TestData)
                {
                    if (!data.SaasTestId.HasValue)
                    {
                        InstantTestQueue.Add(data, data.QueueTime);
                    }
                }

                foreach (var runningTest in oldTestQueue.RunningTests.Values)
                {
                    if (!runningTest.SaasTestId.HasValue)
                    {
                        InstantTestQueue.DictionaryRunningTests.Add(runningTest.TestKey, runningTest);
                    }
                    else
                    {
                        // Running saas tests are rebuilt from the JSON that Write produces. The
                        // device type id and report window come from the saas_ keys. An entry that
                        // is not a JSON object, or that lacks any of these values (device 0 or
                        // window MinValue), is skipped, and so is one whose parsing throws.
                        var saasTestId = runningTest.SaasTestId.Value;
                        try
                        {
                            var json = UTF8Encoding.UTF8.GetString(runningTest.TestData);
                            JsonObject jsonObject = new JsonObject();
                            jsonObject.Parse(json, JsonObject.StringType.Auto);
                            if (!jsonObject.IsDictionary)
                            {
                                continue;
                            }

                            var d = new JsonDeserializer(jsonObject.DictionaryObject);
                            var deviceTypeId = d.GetInt("saas_device_type_id", 0);
                            var startReportInterval = d.GetDateTime("saas_report_window_start", DateTime.MinValue);
                            var endReportInterval = d.GetDateTime("saas_report_window_end", DateTime.MinValue);
                            if (deviceTypeId == 0 || startReportInterval == DateTime.MinValue || endReportInterval == DateTime.MinValue)
                            {
                                continue;
                            }

                            var key = (saasTestId, deviceTypeId);

                            // Finds or creates the saas test for (test id, device type) and adds
                            // one time carrying the running test's key and last run time. For
                            // example, two running entries for test 7 on device 3 yield one saas
                            // test with two times.
                            lock (_lockObject)
                            {
                                if (!DictionarySaasTests.TryGetValue(key, out var saasTest))
                                {
                                    saasTest = new WebPageTestSaasTest(saasTestId, deviceTypeId);
                                    DictionarySaasTests[key] = saasTest;
                                }
                                var testTime = new WebPageTestSaasTestTime(startReportInterval, endReportInterval)
                                {
                                    ActualRuntime = runningTest.LastRunTime,
                                    TestKey = runningTest.TestKey
                                };
                                saasTest.ListTimes.Add(testTime);
                            }
                        }
                        catch(Exception ex)
                        {

                        }
                    }
                }

                // Keeps the old format's per-day record of runs, which Dequeue consults so a time
                // already run that day is not handed out again.
                this._dictionaryTestsAlreadyRun = oldTestQueue.DictionaryDayToSaasTestRunIntervals;

                lock (_lockObject)
                {
                    // Times were appended in stream order, so each list is sorted once, after
                    // every entry has been added.
                    foreach(var saasTest in DictionarySaasTests.Values)
                    {
                        saasTest.ListTimes.Sort();
                    }
                }
            }
        }
        /// <summary>
        /// Read
        /// </summary>
        /// <param name="reader"></param>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);
            JsonDeserializer d = new JsonDeserializer(reader);
            // A missing location id reads as 0, and a missing instant queue falls back to the null
            // default passed in.
            this.SyntheticLocationId = d.GetInt(JsonKeySyntheticLocation, 0);
            this.InstantTestQueue = d.Get(JsonKeyInstantTestQueue, default(WebPageTestInstantTestQueue));
            lock (_lockObject)
            {
                // The dictionary is cleared before loading, so tests absent from the JSON do not
                // survive; duplicate KeyObjects keep the last item.
                this.DictionarySaasTests.Clear();
                d.GetListWithObjects<WebPageTestSaasTest>(JsonKeySaasTests, out var listSaasTests);
                if (listSaasTests != null)
                {
                    foreach (var item in listSaasTests)
                    {
                        this.DictionarySaasTests[item.KeyObject] = item;
                    }
                }
            }
        }
        #endregion

        #region Feeder Methods

        internal void UpdateTestQueues(DateTime utcNow)
        {
            // Each test's times are brought up to now plus the manager's LookAheadSeconds, not
            // just up to now.
            var utcNowWithLookAhead = utcNow.AddSeconds(WebPageTestQueueManagerJob.LookAheadSeconds);
            var feederJob = ScheduleServerFeederWebPageTestJob.Instance;
            var feederJobDevice = FeederWebPageTestDeviceTypeJob.Instance;
            List<WebPageTestSaasTest > listSaasTests;
            List<(long, int)> listTestsToRemove = new List<(long, int)>();
            lock (_lockObject)
            {
                listSaasTests = DictionarySaasTests.Values.ToList();
            }
            foreach (var saasTest in listSaasTests)
            {
                // A saas test whose test id or device type id is no longer found in the feeder
                // jobs is removed. If either job instance is null, the null-conditional yields
                // null, the check is true, and every test is removed.
                if (feederJob?[saasTest.TestId] == null || feederJobDevice?[saasTest.DeviceTypeId] == null)
                {
                    listTestsToRemove.Add(saasTest.KeyObject);
                    continue;
                }
                saasTest.UpdateTimes(utcNowWithLookAhead);
            }

            // Removals are collected while iterating the unlocked snapshot and applied afterwards
            // in one locked pass.
            if (0 < listTestsToRemove.Count)
            {
                lock (_lockObject)
                {
                    foreach (var key in listTestsToRemove)
                    {
                        DictionarySaasTests.Remove(key);
                    }
                }
            }
        }

        /// <summary>
        /// Brings the entries of one feeder test in line with its current device list and returns
        /// (created, removed). Existing entries that are only updated are not counted.
        /// </summary>
        internal (int, int) UpdateSaasTest(ScheduleServerFeederWebPageTest feederWptTest, DateTime utcNow)
        {
            var feederJobDevice = FeederWebPageTestDeviceTypeJob.Instance;
            // Without the device-type job no device can be checked, so nothing changes and (0, 0)
            // is returned.
            if (feederJobDevice == null)
            {
                return (0, 0);
            }

            var countUpdated = 0;
            var countRemoved = 0;

            long testId = feederWptTest.Id;
            var listDevices = feederWptTest.CurrentAssociatedWebPageTest?.ListDevices;

            HashSet<int> deviceTypeIdsToRemove; //used to track which ones we want to remove
            lock (_lockObject)
            {
                // Starts as every device type id this queue holds for the test; devices still
                // listed and known are taken out below, and whatever remains is removed. Example:
                // existing {1, 2}, feeder lists {2, 3}, both known: 3 is created, 2 is updated, 1
                // is removed, so the result is (1, 1).
                deviceTypeIdsToRemove = DictionarySaasTests.Keys.Where(tuple => testId == tuple.Item1)
                    .Select(tuple => tuple.Item2)
                    .ToHashSet();
            }

            // With a null or empty device list, nothing is taken out of the set, so every entry of
            // this test is removed.
            if (listDevices?.Count > 0)
            {
                foreach (var device in listDevices)
                {
                    // A listed device unknown to the device-type job is skipped; if an entry
                    // existed for it, that entry stays in the removal set.
                    if (feederJobDevice[(int)device.DeviceTypeId] != null)
                    {
                        var key = (testId, (int)device.DeviceTypeId);

                        lock (_lockObject)
                        {
                            if (!DictionarySaasTests.TryGetValue(key, out var saasTest))
                            {
                                saasTest = new WebPageTestSaasTest(testId, (int)device.DeviceTypeId);
                                DictionarySaasTests[key] = saasTest;
                                countUpdated++;
                            }
                            saasTest.UpdateTest(feederWptTest, utcNow);
                            deviceTypeIdsToRemove.Remove((int)device.DeviceTypeId);
                        }
                    }
                }
            }

            //now, check to see if any test has been removed
            if (0 < deviceTypeIdsToRemove.Count)
            {
                lock (_lockObject)
                {
                    foreach (var deviceTypeId in deviceTypeIdsToRemove)
                    {
                        DictionarySaasTests.Remove((testId, deviceTypeId));
                    }
                    countRemoved += deviceTypeIdsToRemove.Count;
                }
            }

            return (countUpdated, countRemoved);
        }
        #endregion
        #region Test Queue Methods

        internal void EnqueueInstantTest(WebPageTestRunData test, DateTime utcNow)
        {
            var priority = test.Priority;
            // Priorities outside 0 to 9 are rejected. In-range values above the manager's
            // MaxPriority are lowered to it, and the lowered value is written back onto the test.
            if (priority > MaxValidPriorityValue || priority < MinValidPriorityValue)
            {
                throw new WebPageTestException("Test Priority was set to an invalid value", AvailableWptStatusCode.ErrorRequest);
            }
            if (priority > WebPageTestQueueManagerJob.MaxPriority)
            {
                priority = WebPageTestQueueManagerJob.MaxPriority;
                test.Priority = priority;
            }
            // Add returning false means the test is already queued, which is reported as
            // ErrorExists.
            var didAdd = InstantTestQueue.Add(test, utcNow);
            if (!didAdd)
            {
                throw new WebPageTestException("Instant test already exists in queue", AvailableWptStatusCode.ErrorExists);
            }
            TraceNode("Node {0} - Enqueued instant test {1}", SyntheticLocationId, GetTestDesc(test));
        }

        internal bool FinishTest(string key, AvailableWptTestUpdateCode updateCode, DateTime utcNow)
        {
            // Instant tests are looked up first, and removing one ends it whatever the update
            // code.
            var instantTest = InstantTestQueue.Remove(key);
            if (instantTest != null)
            {
                if (updateCode == AvailableWptTestUpdateCode.OK)
                {
                    // A success counts as OKSlippageResponse if the test was retried at least
                    // once, and as OK otherwise. An error counts as SlippageRequest unless the
                    // test is already marked SlippageRequest; any other update code records
                    // nothing.
                    var sslope = (instantTest.RetryCount ?? 0) > 0 ? ScheduleSlippage.OKSlippageResponse : ScheduleSlippage.OK;
                    WebPageTestQueueSlippageJob.Instance.IncrementSlippage(utcNow, this.SyntheticLocationId, sslope);
                }
                else if (updateCode == AvailableWptTestUpdateCode.Error && instantTest.Slippage != ScheduleSlippage.SlippageRequest)
                {
                    WebPageTestQueueSlippageJob.Instance.IncrementSlippage(utcNow, this.SyntheticLocationId, ScheduleSlippage.SlippageRequest);
                }

                return true;
            }

            // Otherwise each saas test is asked in turn, and the first that handles the key ends
            // the search. False means no test in this queue took the key.
            lock (_lockObject)
            {
                foreach (var saasTest in DictionarySaasTests.Values)
                {
                    if (saasTest.FinishTest(key, updateCode, this.SyntheticLocationId, utcNow))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        internal int RemoveSaasTest(long testId)
        {
            var countRemoved = 0;
            List<(long, int)> keysForTest = null;
            // Keys are collected first because removing from a Dictionary while enumerating it
            // throws. The method returns how many device entries the test had.
            lock (_lockObject)
            {
                foreach (var kvp in DictionarySaasTests)
                {
                    if (kvp.Key.Item1 == testId)
                    {
                        keysForTest ??= new List<(long, int)>();
                        keysForTest.Add(kvp.Key);
                    }
                }

                if (keysForTest != null)
                {
                    foreach (var key in keysForTest)
                    {
                        DictionarySaasTests.Remove(key);
                    }
                    countRemoved = keysForTest.Count;
                }
            }
            return countRemoved;
        }

        /// <summary>
        /// Dequeue
        /// </summary>
        /// <param name="utcNow"></param>
        /// <param name="retryThreshold"></param>
        /// <returns></returns>
        public WebPageTestRunData Dequeue(DateTime utcNow, int retryThreshold)
        {
            //we should start prioritizing retries IF the slippage rate of the node
            //is below a certain threshold (RetryThreshold)
            bool prioritizeRetries = AreRetriesPrioritized(retryThreshold);

            (bool shouldPrioritizeOnlyRetries, int priority, DateTime queueTime, DateTime actualRuntime) priority =
            (true, int.MaxValue, DateTime.MaxValue, DateTime.MinValue);

            // The instant queue proposes at most one candidate; it is marked running below only if
            // no saas time beats it.
            var instantTest = InstantTestQueue.GetNextInstantTest(prioritizeRetries);
            if (instantTest != null)
            {
                // An instant test's first element follows the same rule as saas tests, with a
                // retry counting as a started time.
                priority = (((instantTest.RetryCount ?? 0) > 0) != prioritizeRetries, instantTest.Priority, instantTest.QueueTime, DateTime.MinValue);
            }

            WebPageTestSaasTest selectedSaasTest = null;
            WebPageTestSaasTestTime selectedSaasTestTime = null;

            lock (_lockObject)
            {
                foreach (var saasTest in DictionarySaasTests.Values)
                {
                    if (saasTest.IsReadyToRun)
                    {
                        var time = saasTest.GetNextTestTimeToRun(utcNow);
                        if (time != null)
                        {
                            HashSet<string> testsAlreadyRun = null;
                            // A time is skipped when the old-format record shows its test key
                            // already ran on its report day. With no record for that day, or no
                            // record at all, the time stays eligible.
                            if (!(_dictionaryTestsAlreadyRun?.TryGetValue(time.StartReportInterval.Date, out testsAlreadyRun) ?? false) ||
                             !testsAlreadyRun.Contains(saasTest.GetTestKey(SyntheticLocationId, time)))
                            {
                                // Example: with prioritizeRetries false, an unstarted time scores
                                // false and a started (retry) time scores true, so a new time at
                                // priority 5 beats a retry at priority 2. Only a strictly smaller
                                // tuple replaces the current choice, so the instant test and
                                // earlier saas tests win exact ties.
                                var itemPriority = (time.HasStarted != prioritizeRetries, saasTest.Priority, time.StartReportInterval, saasTest.GetLastRunTime());
                                if (itemPriority.CompareTo(priority) < 0)
                                {
                                    priority = itemPriority;
                                    selectedSaasTest = saasTest;
                                    selectedSaasTestTime = time;
                                }
                            }
                        }
                    }
                }
            }

            WebPageTestRunData runData;
            if (selectedSaasTest != null)
            {
                runData = selectedSaasTest.GetWebPageTestRunData(selectedSaasTestTime, SyntheticLocationId, utcNow);
                TraceTest("Dequeued TestId = {0}, Node = {1}, IntervalKey = {2}", 
                    selectedSaasTest.TestId, this.SyntheticLocationId, selectedSaasTestTime.StartReportInterval);
                // The first dispatch of a time records ActualRuntime; later dispatches of an
                // already started time record RetryRuntime instead, leaving the first run time
                // intact.
                if (!selectedSaasTestTime.HasStarted)
                {
                    selectedSaasTestTime.ActualRuntime = utcNow;
                }
                else
                {
                    selectedSaasTestTime.RetryRuntime = utcNow;
                }
            }
            else if (instantTest != null)
            {
                // The instant test is dispatched only when no saas time was chosen, and it is
                // marked running at utcNow.
                InstantTestQueue.MarkAsRunning(instantTest, utcNow);
                runData = instantTest;
            }
            else
            {
                runData = null;
            }
            if (runData != null)
            {
                TraceNode("Node {0} - Dequeued saas test {1}", this.SyntheticLocationId, GetTestDesc(runData));
            }   
            return runData;
        }

        private bool AreRetriesPrioritized(int threshold)
        {
            // A threshold of 0 or less turns retry preference off. Otherwise retries are preferred
            // while history is too short (fewer rows than the lookback or no counted tests), or
            // while the node's whole-number percentage of slippage responses is below the
            // threshold. Example: 30 OK and 10 slippage responses give 10*100/40 = 25, so a
            // threshold of 30 prefers retries and 25 does not.
            if (threshold <= 0) return false;
            int totalCountOKTests = 0;
            int totalCountSlippageTests = 0;

            var notificationJob = WebPageTestQueueSlippageJob.Instance;
            if (notificationJob.ListData.Count < SlippageLookbackIntervalsValue)
            {
                return true;
            }
            for (int row = 0;row < SlippageLookbackIntervalsValue; row++)
            {
                // Only rows 0 and 1 of ListData are read, and a row without this node contributes
                // nothing.
                if (notificationJob.ListData[row].DictionaryItems.TryGetValue(this.SyntheticLocationId, out var notificationItem))
                {
                    totalCountOKTests += notificationItem.CountOK;
                    totalCountSlippageTests += notificationItem.CountSlippageResponse;
                }
            }

            var totalTests = totalCountSlippageTests + totalCountOKTests;
            if (totalTests <= 0)
            {
                return true;
            }
            return ((totalCountSlippageTests * 100) / (totalTests)) < threshold;
        }

        internal (int numAddedSlippageResponse, int numAddedSlippageRequest) ProcessSlippage(DateTime utcNow, 
            DateTime minAgeToRemove, DateTime minAgeToMarkRequestSlippage, DateTime minAgeToMarkResponseSlippage,
            int retryThreshold)
        {
            // Retry handling is on exactly when retryThreshold is positive, the same test
            // AreRetriesPrioritized uses. Slippage counts from the instant queue and from every
            // saas test are summed into one pair.
            var retryEnabled = retryThreshold > 0;
            var countSlippages = InstantTestQueue.ProcessSlippageAndCleanOldTests(utcNow, minAgeToRemove, minAgeToMarkRequestSlippage, minAgeToMarkResponseSlippage, 
                this.SyntheticLocationId, retryEnabled);
            lock (_lockObject)
            {
                foreach (var saasTest in DictionarySaasTests.Values)
                {
                    var moreSlippages = saasTest.ProcessSlippage(utcNow, this.SyntheticLocationId, retryEnabled);
                    countSlippages.numAddedSlippageResponse += moreSlippages.numAddedSlippageResponse;
                    countSlippages.numAddedSlippageRequest += moreSlippages.numAddedSlippageRequest;
                }
            }
            return countSlippages;
        }

        /// <summary>
        /// AnyScheduledTestsReady
        /// </summary>
        /// <returns></returns>
        public bool AnyScheduledTestsReady()
        {
            lock (_lockObject)
            {
                // True when at least one saas test reports IsReadyToRun; instant tests are not
                // considered.
                return DictionarySaasTests.Values.Any(w => w.IsReadyToRun);
            }
        }

        /// <summary>
        /// Get count of tests with time that have no started/finished LastRun values
        /// </summary>
        /// <returns></returns>
        public int GetCountTestsReady(DateTime utcNow, bool getInstantTests=true, bool getSaasTests = true)
        {
            // Each saas test adds at most one, however many of its times are due, while the
            // instant side adds its whole queued count.
            int count = 0;
            if (getInstantTests)
            {
                count += InstantTestQueue.CountQueue;
            }
            if (getSaasTests)
            {
                lock (_lockObject)
                {
                    foreach (var saasTest in DictionarySaasTests.Values)
                    {
                        if (saasTest.GetNextTestTimeToRun(utcNow) != null)
                        {
                            count++;
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// GetPerPriorityQueueStats
        /// </summary>
        /// <param name="utcNow"></param>
        /// <returns></returns>
        public Dictionary<int, int> GetPerPriorityQueueStats(DateTime utcNow)
        {
            // Saas counts are added into the dictionary returned by the instant queue, keyed by
            // priority. A saas test adds one at its priority if it has any due time.
            var ret = InstantTestQueue.GetPerPriorityQueueStats();
            lock (_lockObject)
            {
                foreach (var saasTest in DictionarySaasTests.Values)
                {
                    if (saasTest.GetNextTestTimeToRun(utcNow) != null)
                    {
                        if (!ret.TryGetValue(saasTest.Priority, out var count))
                        {
                            ret[saasTest.Priority] = 1;
                        }
                        else
                        {
                            ret[saasTest.Priority] = count + 1;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Get information for instant test
        /// This includes the position, and only if it is not running, a separate call should be made to check if it is running.
        /// </summary>
        /// <param name="testKey"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public WebPageTestRunData GetInstantTestInfo(string testKey, out int? position)
        {
            // The position comes from the instant queue alone and is then raised by one for each
            // saas test that would be served first under (priority, start time) ordering. If the
            // position is null, adding one keeps it null.
            var ret = InstantTestQueue.GetTestRunDataAndPosition(testKey, out position);
            if (ret == null)
            {
                return null;
            }

            var utcNow = DateTime.UtcNow;
            (int Priority, DateTime QueueTime) instantTestInfo = (ret.Priority, ret.QueueTime);
            lock (_lockObject)
            {
                foreach (var saasTest in DictionarySaasTests.Values)
                {
                    // Saas tests with a larger priority number cannot come first, so they are
                    // skipped before their next time is computed. Example: an instant test at
                    // priority 2 queued at 10:00 is passed by a priority 2 saas time starting at
                    // 09:55, and by any priority 1 time.
                    if (saasTest.Priority > instantTestInfo.Priority)
                    {
                        continue;  //always prioritize higher prioritized tests
                    }

                    var time = saasTest.GetNextTestTimeToRun(utcNow);
                    if (time != null)
                    {
                        if ((saasTest.Priority, time.StartReportInterval).CompareTo(instantTestInfo) < 0)
                        {
                            position = position + 1;
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Get the saas test for a test id and device type id
        /// </summary>
        /// <returns></returns>
        public WebPageTestSaasTest GetSaasTestInfo(long testId, int deviceTypeId)
        {
            // Ids of 0 or below are not looked up and return null, as does an unknown pair.
            if (deviceTypeId > 0 && testId > 0)
            {
                lock (_lockObject)
                {
                    if (DictionarySaasTests.TryGetValue((testId, deviceTypeId), out var saasTest))
                    {
                        return saasTest;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Append Monitor Context
        /// </summary>
        /// <param name="format"></param>
        /// <param name="testId"></param>
        /// <param name="deviceTypeId"></param>
        /// <param name="ret"></param>
        public void AppendMonitorContent(MonitorFormat format, long testId, int deviceTypeId, HtmlWriter ret)
        {
            // When a positive test id and device id name an existing saas test, only that test's
            // monitor content is written; otherwise the whole node is listed.
            if (deviceTypeId > 0 && testId > 0)
            {
                lock (_lockObject)
                {
                    if (DictionarySaasTests.TryGetValue((testId, deviceTypeId), out var saasTest))
                    {
                        ret.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, saasTest));
                        return;
                    }
                }
            }

            ret.Table().TableKeyValueHeader();
            var utcNow = DateTime.UtcNow;
            var listReadyTests = new List<(int, DateTime)>();
            HashSet<(long, int)> tempHashTestsReady;
            // The ready set is taken in one locked pass and reused below to label tests Ready. The
            // lock is released in between, so the two tables can reflect slightly different
            // moments.
            lock (_lockObject)
            {
                tempHashTestsReady = new HashSet<(long, int)>(CountSaasTestQueues);
                foreach (var kvp in DictionarySaasTests)
                {
                    var saasTest = kvp.Value;
                    var nextTime = saasTest.GetNextTestTimeToRun(utcNow);
                    if (nextTime != null)
                    {
                        listReadyTests.Add((saasTest.Priority, nextTime.StartReportInterval));
                        tempHashTestsReady.Add(kvp.Key);
                    }
                }
            }
            ret.TableKeyValueRecord("Count-Tests-Ready", listReadyTests.Count + InstantTestQueue.CountQueue);
            ret.Tr().Td("Instant-Test-Queue").Td();
            InstantTestQueue.AppendMonitorContent(format, this.SyntheticLocationId, listReadyTests, ret);
            ret.TdEnd().TrEnd();

            lock (_lockObject)
            {
                var saasTestCount = DictionarySaasTests.Count;
                ret.Tr().Td($"Saas Tests (Count = {saasTestCount})").Td();
                if (saasTestCount > 0)
                {
                    ret.Table().Tr().Th("Test-Id").Th("Device-Type-Id").Th("Status").Th("Last-Actual-Runtime").TrEnd();
                    foreach (var kvp in DictionarySaasTests)
                    {
                        var saasTestId = kvp.Key.Item1;
                        var saasDeviceTypeId = kvp.Key.Item2;
                        // Status is Ready if the test had a due time in the earlier pass.
                        // Otherwise it comes from the first time with an actual run time: Ran for
                        // OK or SlippageRequest, and Running for any other slippage. It is blank
                        // when no time has run.
                        var saasTestTime = kvp.Value.ListTimes.FirstOrDefault(t => t.ActualRuntime != DateTime.MinValue);
                        var status = "";
                        if (tempHashTestsReady.Contains(kvp.Key))
                        {
                            status = "Ready";
                        }
                        else if (saasTestTime != null)
                        {
                            if (saasTestTime.Slippage == ScheduleSlippage.OK || saasTestTime.Slippage == ScheduleSlippage.SlippageRequest)
                            {
                                status = "Ran";
                            }
                            else
                            {
                                status = "Running";
                            }
                        }


                        ret.Tr().Td(MonitorQuerySingleton.GetMonitorAnchor(FeederTestJob<FeederTest>.Instance, saasTestId))
                            .Td(MonitorQuerySingleton.GetMonitorAnchor(WebPageTestQueueManagerJob.Instance, $"node={this.SyntheticLocationId}|tid={saasTestId}|did={saasDeviceTypeId}", saasDeviceTypeId))
                            .Td(status)
                            .Td(saasTestTime != null ? saasTestTime.ActualRuntime.GetString(DateTimeUtility.Format.DateTimeSortable) : "")
                            .TrEnd();
                    }
                    ret.TableEnd().TdEnd();
                }
            }
            ret.TableEnd();
        }

        /// <summary>
        /// Get the count of tests belonging to a SaasTest (or all, if testId = NULL)
        /// </summary>
        /// <param name="testId"></param>
        /// <returns></returns>
        public int GetTestQueueCount(long? testId)
        {
            // Without a test id this returns the number of (test, device) entries; with one, it
            // returns the number of device entries for that test.
            if (!testId.HasValue)
            {
                return CountSaasTestQueues;
            }

            int count = 0;
            lock (_lockObject)
            {
                foreach (var test in DictionarySaasTests.Values)
                {
                    if (test.TestId == testId.Value)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        private string GetTestDesc(WebPageTestRunData runData)
        {
            string ret = null;
            // Returns null when debugging is off, so no description string is built for log calls
            // that are dropped anyway.
            if (runData == null || !_allowDebug)
            {
                return ret;
            }
            return $"{runData.TestKey} (Id = {(runData.SaasTestId.HasValue?runData.SaasTestId.Value.ToString(): "API")}, QueuedTime = {runData.QueueTime.GetString(DateTimeUtility.Format.DateTimeSortable)})";
        }
        private void TraceTest(string msgFormat, params object[] args)
        {
            // Only calls whose first argument is a boxed long test id are logged. When
            // DebugSpecificTestId is anything but -1, only calls for that test pass.
            if (this._allowDebug && args.Length > 0 && args[0]?.GetType() == typeof(long))
            {
                var testId = (long)args[0];
                if (testId != WebPageTestQueueManagerJob.DebugSpecificTestId &&
                    WebPageTestQueueManagerJob.DebugSpecificTestId != -1)
                {
                    return;
                }
                if (this._debugLevel == LoggerLevel.Debug)
                {
                    this.Log?.Debug(msgFormat, args);
                }
                else
                {
                    this.Log?.Info(msgFormat, args);
                }
            }
        }

        private void TraceNode(string msgFormat, params object[] args)
        {
            if (_allowDebug)
            {
                if (this._debugLevel == LoggerLevel.Debug)
                {
                    this.Log?.Debug(msgFormat, args);
                }
                else
                {
                    this.Log?.Info(msgFormat, args);
                }
            }
        }

        internal void UpdateLogSettings()
        {
            // Debugging is on in unit test mode, or when a logger is set and this node's positive
            // id equals the manager's DebugSpecificNodeId.
            this._allowDebug = WebPageTestQueueManagerJob.Instance?.IsInUnitTestMode == true ||  //always allow debug in unit tests
                (this.Log != null && 0 < this.SyntheticLocationId && this.SyntheticLocationId == WebPageTestQueueManagerJob.DebugSpecificNodeId);
            // Messages go out at Debug when debugging is off or the logger allows Debug, and at
            // Info otherwise. An Info-only logger therefore still shows traces for the debugged
            // node.
            this._debugLevel = !_allowDebug || (this.Log?.AllowDebug ?? false) ? LoggerLevel.Debug : LoggerLevel.Info;
        }
        #endregion
    }
    #endregion
}
