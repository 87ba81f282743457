/*
 * Keeps a singleton, in-memory cache of FEO test job data keyed by scheduled test key, and turns
 * that cache into queued synthetic tests. RefreshTargetNodes rebuilds the pool of FEO-capable node
 * ids from the synthetic location feeder. EnqueueTests takes the cached entries that
 * IsReadyToEnqueue accepts and gives each to the next node in the pool in turn. HandleResponse
 * records results and queues the key on the synchronizer for a database update. Four tuning values
 * arrive through configuration callbacks into static volatile fields that EnqueueTests reads. Init
 * must run once, the feeder location and machine singletons must exist before Initialize, and a
 * monitor page shows the cache or one entry.
 */
using System;
using System.Collections.Generic;
using System.Text;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    /// <inheritdoc cref="BaseSyntheticNodeSpecialTestJob&lt;...&gt;"/>
    /// <summary>
    /// Memory cache job-list created from the DataObject's table:
    /// SYNTHETIC_NODE_FEO_JOB.
    ///
    /// Singleton.
    /// </summary>
    public class SyntheticNodeFeoJob
        : BaseSyntheticNodeSpecialTestJob
            <SyntheticNodeFeoJobData>, IMonitorQuery
    {
        #region Class Member Declarations

        public const string ClassName = nameof(SyntheticNodeFeoJob);
        public const byte CurrentFileVersion = 1;
        /// <summary>
        /// Shared lock for creating the singleton and for the FEO node id pool and its index. It is
        /// separate from the base class's _lockDictionary, which guards the cached job data.
        /// </summary>
        private static object _lockSyntheticNodeFeoJob = new object();
        private const string CacheFileName = "synthetic_node_feo_job_cache.dat.gz";

        /// <summary>
        /// Consecutive-failure limits are given as 3, 1 and 10. Their DefaultInt seeds
        /// _maxConsecutiveFailures until configuration sets a value.
        /// </summary>
        protected static readonly ConfigParameterIntegerLimits
            ParameterMaxConsecutiveFailuresLimits
                = new ConfigParameterIntegerLimits(
                    3, 1, 10);

        /// <summary>
        /// Age limits in seconds: 7 * 24 * 3600 = 604800 (7 days), with 259200 (3 days) and 5184000
        /// (60 days) as the other values.
        /// </summary>
        protected static readonly ConfigParameterIntegerLimits
            ParameterMaxUpdateAgeSecLimits
                = new ConfigParameterIntegerLimits(
                    7 * 24 * 3600, 3 * 24 * 3600, 60 * 24 * 3600);

        /// <summary>
        /// Update-frequency limits in seconds: 86400 (1 day), 43200 (12 hours) and 604800 (7 days).
        /// The default seeds _runFeoTestFreqSec, which EnqueueTests passes to IsReadyToEnqueue.
        /// </summary>
        protected static readonly ConfigParameterIntegerLimits
            ParameterUpdateFreqSecLimits
                = new ConfigParameterIntegerLimits(
                    1 * 24 * 3600, 12 * 3600, 7 * 24 * 3600);

        /// <summary>
        /// Failure-retry limits in seconds: 3600 (1 hour), 300 (5 minutes) and 14400 (4 hours).
        /// </summary>
        protected static readonly ConfigParameterIntegerLimits
            ParameterFailureRetryFreqSecLimits
                = new ConfigParameterIntegerLimits(
                    3600, 300, 4 * 3600);

        protected const string ParameterMaxConsecutiveFailures
            = "SyntheticNodeFeoJobMaxConsecutiveFailures";

        protected const string ParameterMaxConsecutiveFailuresDescription
            = "Specifies the max-#-of-consecutive failures for a given test before giving up.";

        protected const string ParameterMaxUpdateAgeSec
            = "SyntheticNodeFeoJobMaxUpdateAgeSec";

        protected const string ParameterMaxUpdateAgeSecDescription
            = "Specifies the max-age (in seconds) of the last-update before we stop running Test runs.";

        protected const string ParameterUpdateFreqSec
            = "SyntheticNodeFeoJobUpdateFreqSec";

        protected const string ParameterUpdateFreqSecDescription
            = "Specifies how often (in seconds) to update the data.";

        protected const string ParameterFailureRetryFreqSec
            = "SyntheticNodeFeoJobFailureRetryFreqSec";

        protected const string ParameterFailureRetryFreqSecDescription
            = "Specifies how often (in seconds) to retry data upon a previous failure.";

        /// <summary>
        /// Volatile lets a configuration callback replace the value on one thread while
        /// EnqueueTests reads the latest value on another, with no lock.
        /// </summary>
        private static volatile int _failureRetryFreqSec
            = ParameterFailureRetryFreqSecLimits.DefaultInt;

        public static int FailureRetryFreqSec { get { return _failureRetryFreqSec; } }

        private static volatile int _maxConsecutiveFailures
            = ParameterMaxConsecutiveFailuresLimits.DefaultInt;

        public static int MaxConsecutiveFailures { get { return _maxConsecutiveFailures; } }

        private static volatile int _maxUpdateAgeSec
            = ParameterMaxUpdateAgeSecLimits.DefaultInt;

        public static int MaxUpdateAgeSec { get { return _maxUpdateAgeSec; } }

        private static volatile int _runFeoTestFreqSec
            = ParameterUpdateFreqSecLimits.DefaultInt;

        public static int RunFeoTestFreqSec { get { return _runFeoTestFreqSec; } }

        /// <summary>
        /// Feeder singletons are captured in Initialize. _feederMachineJob maps a job's MachineId
        /// to its synthetic location when a test is removed from its queue.
        /// </summary>
        private FeederSyntheticLocationGroupJob _feederSyntheticLocationGroupJob;
        private FeederMachineJob _feederMachineJob;

        #endregion Class Member Declarations

        #region Singleton Implementation

        /// <summary>
        /// Set once by Init, so Instance returns null until Init has run.
        /// </summary>
        private static SyntheticNodeFeoJob _instance;

        // ctor
        protected SyntheticNodeFeoJob()
            : base(CurrentFileVersion, CacheFileName)
        {
            // Runs on a fixed 20-second period, and job pool control is not allowed to change it.
            RunFrequencySec = 20;
            AllowJobPoolControlOverRunFrequencySec = false;
        }

        /// <summary>
        /// Creates the single instance and registers it as a monitor query. A second call throws
        /// SingletonAlreadyInitializedException instead of replacing the first instance.
        /// </summary>
        public static SyntheticNodeFeoJob Init()
        {
            lock (_lockSyntheticNodeFeoJob)
            {
                if (null == _instance)
                {
                    _instance = new SyntheticNodeFeoJob();

                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return _instance;
        }

        public static SyntheticNodeFeoJob Instance { get { return _instance; } }

        #endregion Singleton Implementation

        #region Non-Static Members

        /// <summary>
        /// Pool of node ids eligible for FEO tests, handed out in turn by GetNextFeoNodeId and
        /// rebuilt by RefreshTargetNodesWithBitFlaggedFeoNodes.
        /// </summary>
        private List<short> _listFeoNodeIds = new List<short>();

        /// <summary>
        /// Wraps GetNextFeoNodeId in the shared lock so the index read, wrap and increment happen
        /// together.
        /// </summary>
        public short NextFeoNodeId
        {
            get
            {
                lock (_lockSyntheticNodeFeoJob)
                    return GetNextFeoNodeId();
            }
        }

        /// <summary>
        /// Index of the next node id to hand out. It can point past the end after the pool shrinks;
        /// GetNextFeoNodeId resets it to 0 in that case.
        /// </summary>
        private int _feoNodeIdsIdx;

        /// <summary>
        /// Returns the list object itself, so callers that Clear or Add through it change the pool
        /// directly. The lock covers only fetching or swapping the reference.
        /// </summary>
        public List<short> ListFeoNodeIds
        {
            get
            {
                lock (_lockSyntheticNodeFeoJob)
                    return _listFeoNodeIds;
            }
            set { lock (_lockSyntheticNodeFeoJob) _listFeoNodeIds = value; }
        }

        /// <remarks> Must be in a lock. </remarks>
        internal short GetNextFeoNodeId()
        {
            var numFeoNodes = _listFeoNodeIds.Count;
            // An empty pool throws, so callers check ListFeoNodeIds.Count first, as EnqueueTests
            // and CanTestBeScheduled do.
            if (0 == numFeoNodes)
                throw new JobException(
                    "The Node Group Job hasn't supplied us with any FEO Node ID's (yet).");

            // Wraps to the start. With ids [5, 9, 12], successive calls return 5, 9 and 12; the
            // index then becomes 3, exceeds 2 and resets, so the next call returns 5. The same
            // check recovers after the pool shrinks below the stored index.
            if (_feoNodeIdsIdx > (numFeoNodes - 1)) _feoNodeIdsIdx = 0;

            return _listFeoNodeIds[_feoNodeIdsIdx++];
        }

        /// <summary>
        /// Adds parameters to the running SynchronizerJob instance.
        /// </summary>
        /// <param name="parameters">Parameter container, e.g. the SynchronizerJob instance.</param>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            // Registers the four tuning parameters and hooks each OnSetValue to a handler that
            // copies the new ValueInt into its static field. Later configuration changes therefore
            // reach the values EnqueueTests reads.
            ConfigParameter param = null;

            param = new ConfigParameter(
                ParameterMaxConsecutiveFailures,
                ParameterMaxConsecutiveFailuresDescription,
                ParameterMaxConsecutiveFailuresLimits);
            param.OnSetValue += param_OnSetValueMaxConsecutiveFailures;
            parameters.Add(param);

            param = new ConfigParameter(
                ParameterUpdateFreqSec,
                ParameterUpdateFreqSecDescription,
                ParameterUpdateFreqSecLimits);
            param.OnSetValue += param_OnSetValueUpdateFreqSec;
            parameters.Add(param);

            param = new ConfigParameter(
                ParameterMaxUpdateAgeSec,
                ParameterMaxUpdateAgeSecDescription,
                ParameterMaxUpdateAgeSecLimits);
            param.OnSetValue += param_OnSetValueMaxUpdateAgeSec;
            parameters.Add(param);

            param = new ConfigParameter(
                ParameterFailureRetryFreqSec,
                ParameterFailureRetryFreqSecDescription,
                ParameterFailureRetryFreqSecLimits);
            param.OnSetValue += param_OnSetValueFailureRetryFreqSec;
            parameters.Add(param);
        }

        private static void param_OnSetValueUpdateFreqSec(object sender, EventArgs e)
        {
            // sender is the ConfigParameter that raised OnSetValue. The cast relies on these
            // handlers being attached only in AddParameters.
            _runFeoTestFreqSec = ((ConfigParameter) sender).ValueInt;
        }

        private static void param_OnSetValueMaxUpdateAgeSec(object sender, EventArgs e)
        {
            _maxUpdateAgeSec = ((ConfigParameter) sender).ValueInt;
        }

        private static void param_OnSetValueMaxConsecutiveFailures(object sender, EventArgs e)
        {
            _maxConsecutiveFailures = ((ConfigParameter) sender).ValueInt;
        }

        private static void param_OnSetValueFailureRetryFreqSec(object sender, EventArgs e)
        {
            _failureRetryFreqSec = ((ConfigParameter) sender).ValueInt;
        }

        /// <summary>
        /// Name under which this job's page is reached and linked by GetMonitorAnchor.
        /// </summary>
        public string MonitorName { get { return "synthetic-node-feo"; } }

        public string MonitorDescription
        {
            get
            {
                return "Displays the SyntheticNodeFeoJob cache data e.g. how many FEO Tests, when they last ran, any failures.\n"
                       + "To get a FEO Test status for a specific test-id, use 'id=<ID>'.\n"
                       + "To view all the data, use the parameter 'all=1'.";
            }
        }

        /// <inheritdoc cref="IMonitorQuery.GetMonitorResults(IDictionary&lt;string, string&gt;, IMonitorQueryResponseContext)"/>
        /// <remarks>
        /// For parameters:
        /// @see ParseMonitorParameters
        /// </remarks>
        public string GetMonitorResults(
            IDictionary<string, string> parameters,
            IMonitorQueryResponseContext responseContext)
        {
            // Output is always HTML. The single-entry view, the count table and the optional full
            // listing all share one writer, which BodyEndHtmlEnd closes.
            HtmlWriter ret = new HtmlWriter();
            MonitorFormat format = MonitorFormat.Html;

            string value = null;
            long id = 0;
            bool showAll = false;
            SyntheticNodeFeoJobData data = null;

            // Fills id, showAll and data from the query. data stays null when id is absent, not
            // numeric or not in the cache, so an unknown id falls back to the count view.
            ParseMonitorParameters(parameters, ref value, ref id, ref showAll, ref data);

            AppendMonitorTitle(ret, format, id, showAll, data);

            if (null != data)
            {
                ret.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, data));
            }
            else
            {
                ret.Table().TableKeyValueHeader().TableKeyValueRecord("Count", Count).TableEnd();

                if (showAll)
                {
                    ret.Hr().Table().Tr()
                        .Th("FEO Test ID")
                        .Th("Most-Recent-Run (UTC)")
                        .TrEnd();

                    // Reads the shared cache under the base class lock. Each row links back to
                    // this monitor with id=TestId and is labelled with the cache key.
                    lock (_lockDictionary)
                    {
                        foreach (var kvp in _dictionaryData)
                        {
                            data = kvp.Value;
                            ret.Tr()
                               .Td(MonitorQuerySingleton.GetMonitorAnchor(
                                       this as IMonitorQuery,
                                       $"{MonitorParameterId}={data.TestId}",
                                       kvp.Key),
                                   "right")
                               .Td(kvp.Value.MostRecentResponseUtc)
                               .TrEnd();
                        }
                    }
                    ret.TableEnd();
                }
            }

            ret.BodyEndHtmlEnd();

            return ret.ToString();
        }

        /// <summary>
        /// Grab the (single) <see cref="FeederSyntheticLocationGroupJob"/> instance.
        /// This instance must have already retrieved all the Feeder_Node_Group FEO nodes.
        /// @see BaseFeederJob.GetInstance()
        /// </summary>
        protected override void Initialize()
        {
            // Both feeder singletons must already exist. A missing one throws before base
            // initialization runs.
            _feederSyntheticLocationGroupJob = FeederSyntheticLocationGroupJob.Instance;
            if (null == _feederSyntheticLocationGroupJob)
                throw new SingletonNotInitializedException(
                    nameof(FeederSyntheticLocationGroupJob));

            _feederMachineJob = FeederMachineJob.Instance;
            if (null == _feederMachineJob)
                throw new SingletonNotInitializedException(
                    nameof(FeederMachineJob));

            // Any exception from base.Initialize is only logged, and only if Log is set; the job
            // carries on afterwards.
            try
            {
                base.Initialize();
            }
            catch (Exception e1)
            {
                Log?.Exception(e1);
            }
        }

        /// <summary>
        /// Set the response for the FEO Scheduler test id.
        /// </summary>
        /// <param name="utcNow">The current time (UTC).</param>
        /// <param name="testId">Test id.
        /// (TEST_ID is a 100%-match to FEO SCHEDULER.test_id)</param>
        /// <param name="machineId">Machine id.</param>
        /// <param name="isSuccess">True if a successful response.</param>
        /// <param name="statusCode">Set when no job data exists for the test.</param>
        public bool HandleResponse(
            DateTime utcNow,
            long testId,
            int machineId,
            bool isSuccess,
            ref AvailableSchedulerStatusCode statusCode)
        {
            // Looks up the entry by the scheduled-test key, the same form ParseMonitorParameters
            // uses, so responses and monitor queries reach the same entry.
            var key = SyntheticUtility.GetTestKeyScheduled(testId);
            var data = this[key];
            var ret = (null != data);
            if (ret)
            {
                // Failed responses also go to the data object, which counts them. The key is
                // queued on the synchronizer so the changed counters are written to the database.
                data.HandleResponse(utcNow, machineId, isSuccess);
                _synchronizerJob.AddFeoTestKey(key); // we need to update DB
            }
            else
            {
                // statusCode is written only on a miss; on a hit the caller's value is left as
                // passed in.
                statusCode = AvailableSchedulerStatusCode.SyntheticFeoJobNoData;
            }

            return ret;
        }

        private void AppendMonitorTitle(
            HtmlWriter ret, MonitorFormat format, long id, bool showAll, SyntheticNodeFeoJobData data)
        {
            // Builds the title suffix: ":" plus an id=N link for a single entry, ":all=1" for the
            // full listing, or empty otherwise. For id=42 the title is a link to this monitor
            // followed by ":" and a link labelled id=42.
            var sb = new StringBuilder();

            if (null != data)
            {
                sb.Append(":");
                var name = $"{MonitorParameterId}={id}";
                sb.Append(MonitorQuerySingleton.GetMonitorAnchor(MonitorName, name, name));
            }
            else if (showAll)
            {
                sb.Append(":all=1");
            }

            // We never want an anchor (hyperlink) since we're already on
            // its results whose titles would then be the same.
            ret.Append(
                MonitorQuerySingleton.GetMonitorResultsTitle(
                    format,
                    ((0 < sb.Length)
                         ? MonitorQuerySingleton.GetMonitorAnchor(this)
                         : MonitorName)
                    + sb));
        }

        private void ParseMonitorParameters(
            IDictionary<string, string> parameters,
            ref string value,
            ref long id,
            ref bool showAll,
            ref SyntheticNodeFeoJobData data)
        {
            if (null != parameters)
            {
                // Both parameters are read independently, so a query may carry id and all=1
                // together. In that case GetMonitorResults shows only the single entry.
                if (parameters.TryGetValue(MonitorParameterId, out value) && long.TryParse(value, out id))
                {
                    data = this[SyntheticUtility.GetTestKeyScheduled(id)];
                }

                // Only the exact string "1" turns on the full listing.
                if (parameters.TryGetValue(MonitorParameterAll, out value) && ("1" == value)) showAll = true;
            }
        }

        #endregion Non-Static Members

        /// <summary>
        /// "INSERT INTO TEST_CYCLE_SCHEDULER (...)"
        /// Place FEO tests onto the Test Cycle Scheduler queue
        /// to warm-up the queue with FEO tests to be run when
        /// the regular tests finish, where we'll execute the FEO tests.
        /// </summary>
        /// <returns>int -- The number of FEO tests enqueued.</returns>
        internal override int EnqueueTests()
        {
            // With no FEO nodes nothing can be assigned and GetNextFeoNodeId would throw, so the
            // method returns before touching the cache.
            if (0 == ListFeoNodeIds.Count) return 0;

            var timerLog = new LoggerTimer(Log);

            // One timestamp drives the readiness checks, the test creation time and
            // MostRecentAttemptUtc, so every item enqueued in this pass shares it.
            var nowUtc = timerLog.UtcStartTime;

            // Only collect the job-data needing to be processed
            var feoJobDatalist = new List<SyntheticNodeFeoJobData>();
            // Filters under the dictionary lock into a separate list, then builds and enqueues
            // tests after releasing it. This keeps the lock short while the queues are touched.
            lock (_lockDictionary)
                foreach (var kvp in _dictionaryData)
                {
                    var jobData = kvp.Value;
                    if (IsReadyToEnqueue(
                        nowUtc,
                        jobData,
                        _runFeoTestFreqSec,
                        _failureRetryFreqSec,
                        _maxConsecutiveFailures))
                    {
                        feoJobDatalist.Add(jobData);
                    }
                }

            foreach (var jobData in feoJobDatalist)
            {
                // Entries whose test is no longer in the schedule server feeder are skipped before
                // a node is taken.
                var scheduleServerFeederTest = _scheduleServerFeederTestJob[jobData.TestId];
                if (null == scheduleServerFeederTest)
                {
                    continue;
                }

                // Takes the next node in turn. The index advances even when the queue lookup below
                // fails and the item is skipped.
                var machineId = GetNextFeoNodeId();
                var feederMachine = _feederSyntheticLocationJob[machineId];

                // A node missing from the location feeder still gets a test, with city and ISP ids
                // of 0.
                int cityId = (null != feederMachine ? feederMachine.GeographyCityId : 0);
                int ispId = (null != feederMachine ? feederMachine.InternetServiceProviderId : 0);

                // Queues are keyed by product type and node id. A node without a queue is skipped.
                var queueKey = TestQueueManagerJob.GetKey(
                    (byte) MivoRiaProductType.Synthetic, machineId);
                var queue = _testQueueManagerJob[queueKey];
                if (null == queue)
                {
                    continue;
                }

                // utcMinimumNext as default creationTime for scheduled; priority value is SyntheticNodeTest.CreationDate.
                var synTest = ScheduleServerFeederTestJob.GetSyntheticNodeTest(
                    nowUtc, scheduleServerFeederTest, nowUtc, DateTime.MinValue,
                    (byte) MivoRiaProductType.Synthetic, machineId,
                    null,
                    cityId, ispId, false,
                    true);
                // Adds the SyntheticNode monitor type bit to the flags GetSyntheticNodeTest
                // produced, keeping the existing bits.
                synTest.MonitorTypeBitFlags |=
                    SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(
                        AvailableMonitorType.SyntheticNode);

                // Set only for entries that actually reach a queue; skipped entries keep their
                // previous attempt time.
                jobData.MostRecentAttemptUtc = nowUtc;

                queue.EnqueueFeo(synTest);

                timerLog.Counter++;
            }

            timerLog.Stop();

            // Counter counts only the tests actually enqueued, not every entry selected as ready.
            return (int) timerLog.Counter;
        }

        internal override int RefreshTargetNodes()
        {
            // If the location feeder has no ids at all, the current FEO pool is left as it was and
            // 0 is returned instead of its size.
            var listAllNodeGroupNodes = _feederSyntheticLocationJob.GetListSyntheticLocationIds();
            if (0 == listAllNodeGroupNodes.Count) return 0;

            RefreshTargetNodesWithBitFlaggedFeoNodes(listAllNodeGroupNodes);

            return ListFeoNodeIds.Count;
        }

        private void RefreshTargetNodesWithBitFlaggedFeoNodes(IList<short> listAllNodeIds)
        {
            // Clears the list in place and refills it without resetting the index;
            // GetNextFeoNodeId wraps the index if the new list is shorter. A location qualifies
            // only if it exists, is active, is a backbone network type and targets the
            // SyntheticFeo monitor type.
            ListFeoNodeIds.Clear();
            foreach (var nodeId in listAllNodeIds)
            {
                var loc = _feederSyntheticLocationJob[nodeId];
                if (null == loc) continue;
                // Has Bit Flag for FEO_NODE...
                if (!loc.IsActive
                    || !loc.IsSyntheticNetworkTypeBackbone
                    || !loc.IsTargetingMonitorType(AvailableMonitorType.SyntheticFeo))
                    continue;

                ListFeoNodeIds.Add(nodeId);
            }
        }

        /// <summary>
        /// Remove the FEO type ScheduleServerFeederTest
        /// for this queue.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        internal override bool RemoveFromTestQueueManager(SyntheticNodeFeoJobData data)
        {
            // A null MachineId becomes 0 for the lookup. If no machine is found, or it has no
            // synthetic location id, the method returns false without touching the queues.
            var feederMachine = _feederMachineJob[data.MachineId.GetValueOrDefault()];
            var machineId = feederMachine?.SyntheticLocationId;
            return (machineId != null && _testQueueManagerJob.RemoveFeo(
                                             (byte) MivoRiaProductType.Synthetic, machineId.Value,
                                             data.TestId,
                                             data.IsInstantaneous));
        }

        /// <summary>
        /// Factory the base class calls to create cache entries of this type.
        /// </summary>
        protected override SyntheticNodeFeoJobData CreateNewJobData(
            long testId, bool isInstant, DateTime changeDate)
        {
            return new SyntheticNodeFeoJobData(testId, isInstant, changeDate);
        }

        /// <summary>
        /// ScheduleTest:
        /// Return false if no FEO test should be allowed.
        /// Overridden method: Adds check for whether the test uses FEO nodes or not.
        /// </summary>
        /// <param name="test"></param>
        /// <returns></returns>
        internal override bool CanTestBeScheduled(ScheduleServerFeederTest test)
        {
            // All three conditions must hold: at least one FEO node, the FEO bit in the test's
            // monitor type flags, and the test targeting the synthetic population. With an empty
            // pool no test is accepted.
            return (ListFeoNodeIds.Count > 0)
                   && SyntheticUtility.HasMonitorTypeFeo(test.MonitorTypeBitFlags)
                   && test.IsTargetingSyntheticPopulation;
        }

        /// <summary>
        /// For unit tests only -- reset the fields that ListFeoNodeIds
        /// were set, so as to make sure their use of the "AddFeoNodeIds"
        /// can succeed.
        /// </summary>
        internal void ResetFeoNodesForUnitTests()
        {
            // Resets both the index and the pool, so unit tests can add node ids and get them back
            // in order starting from the first.
            _feoNodeIdsIdx = 0;
            ListFeoNodeIds.Clear();
        }
    }
}
