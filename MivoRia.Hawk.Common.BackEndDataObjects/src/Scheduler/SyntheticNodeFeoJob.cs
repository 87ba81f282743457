namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    using MivoRia.Common.Core;
    using MivoRia.Common.Core.Configuration;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Log;
    using MivoRia.Common.Core.Monitor;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Threading;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
    using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using bool8 = System.Boolean;
    using byte8 = System.Byte;
    using int32 = System.Int32;
    using int64 = System.Int64;
    using long64 = System.Int64;
    using short16 = System.Int16;
    using uint32 = System.UInt32;
    using uint64 = System.UInt64;

    /// <summary>
    /// The SyntheticNodeFeoJob represents the job/worker/server portion of the 
    /// Feo data-collection process.  It is used to keep track of the FEO Tests 
    /// as well as the back-end Machines/Nodes used to run the Feo Tests.
    /// This job will periodically enqueue a Feo Test onto one or more non-persisted Test Queues.
    /// </summary>
    public class SyntheticNodeFeoJob : BaseSyntheticNodeSpecialTestJob<SyntheticNodeFeoJobData>, IMonitorQuery
    {
        /// <summary>
        /// The unique class-name of this object.
        /// </summary>
        public const string ClassName = "SyntheticNodeFeoJob";

        /// <summary>
        /// Includes the Previous Recent Attempt fields.
        /// </summary>
        public const byte CurrentFileVersion = 1;

        /// <summary>
        /// The file name of the cache of test run data.
        /// </summary>
        private const string CacheFileName = "synthetic_node_feo_job_cache.dat.gz";

        /// <summary>
        /// The static instance of this singleton synchronizer.
        /// </summary>
        private static SyntheticNodeFeoJob _instance;

        /// <summary>
        /// Used to lock access to instance variables.
        /// </summary>
        private static object _lockSyntheticNodeFeoJob = new object();

        /// <summary>
        /// Specifies the name of the parameter.
        /// </summary>
        protected const string ParameterMaxConsecutiveFailures = "SyntheticNodeFeoJobMaxConsecutiveFailures";

        /// <summary>
        /// Describes the purpose of the parameter.
        /// </summary>
        protected const string ParameterMaxConsecutiveFailuresDescription = "Specifies the max-#-of-consecutive failures for a given test before giving up.";

        /// <summary>
        /// Specifies the name of the parameter.
        /// </summary>
        protected const string ParameterMaxUpdateAgeSec = "SyntheticNodeFeoJobMaxUpdateAgeSec";

        /// <summary>
        /// Describes the purpose of the parameter.
        /// </summary>
        protected const string ParameterMaxUpdateAgeSecDescription = "Specifies the max-age (in seconds) of the last-update before we stop running Test runs.";

        /// <summary>
        /// Specifies the name of the parameter.
        /// </summary>
        protected const string ParameterUpdateFreqSec = "SyntheticNodeFeoJobUpdateFreqSec";

        /// <summary>
        /// Describes the purpose of the parameter.
        /// </summary>
        protected const string ParameterUpdateFreqSecDescription = "Specifies how often (in seconds) to update the data.";

        /// <summary>
        /// Specifies the name of the parameter.
        /// </summary>
        protected const string ParameterFailureRetryFreqSec = "SyntheticNodeFeoJobFailureRetryFreqSec";

        /// <summary>
        /// Describes the purpose of the parameter.
        /// </summary>
        protected const string ParameterFailureRetryFreqSecDescription = "Specifies how often (in seconds) to retry data upon a previous failure.";

        /// <summary>
        /// Specifies limits of values from the config file regarding the number of consecutive failures.
        /// </summary>
        protected static readonly ConfigParameterIntegerLimits ParameterMaxConsecutiveFailuresLimits = new ConfigParameterIntegerLimits(defaultInt: 3, minInt: 1, maxInt: 10);

        /// <summary>
        /// Specifies limits of values from the config file regarding the max allow age of SyntheticNodeTest updates.
        /// </summary>
        protected static readonly ConfigParameterIntegerLimits ParameterMaxUpdateAgeSecLimits = new ConfigParameterIntegerLimits(defaultInt:     7 * 24 * 60 * 60,     // one week
                                                                                                                                  minInt:     3 * 24 * 60 * 60,     // three days
                                                                                                                                  maxInt: 60 * 24 * 60 * 60);       // two months

        /// <summary>
        /// Specifies limits of values from the config file regarding the rate at which to run a Test.
        /// </summary>
        protected static readonly ConfigParameterIntegerLimits ParameterUpdateFreqSecLimits = new ConfigParameterIntegerLimits(defaultInt: 24 * 60 * 60,
                                                                                                                               minInt:      12 * 60 * 60,
                                                                                                                               maxInt:  7 * 24 * 60 * 60);

        /// <summary>
        /// Specifies limits of values from the config file regarding the rate at which to retry a Test run.
        /// </summary>
        protected static readonly ConfigParameterIntegerLimits ParameterFailureRetryFreqSecLimits = new ConfigParameterIntegerLimits(defaultInt:  60 * 60,
                                                                                                                                     minInt:       5 * 60,
                                                                                                                                     maxInt:   4 * 60 * 60);

        /// <summary>
        /// Value used to extract the value from a config Parameter.
        /// </summary>
        private static volatile int _failureRetryFreqSec = ParameterFailureRetryFreqSecLimits.DefaultInt;

        /// <summary>
        /// Value used to extract the value from a config Parameter.
        /// </summary>
        private static volatile int _maxConsecutiveFailures = ParameterMaxConsecutiveFailuresLimits.DefaultInt;

        /// <summary>
        /// Value used to extract the value from a config Parameter.
        /// </summary>
        private static volatile int _maxUpdateAgeSec = ParameterMaxUpdateAgeSecLimits.DefaultInt;

        /// <summary>
        /// Value used to extract the value from a config Parameter.
        /// </summary>
        private static volatile int _runFeoTestFreqSec = ParameterUpdateFreqSecLimits.DefaultInt;

        /// <summary>
        /// A reference to the singleton Job that contains the Synthetic Network 
        /// Locations that have the Feo bit set.
        /// </summary>
        private FeederSyntheticLocationGroupJob _feederSyntheticLocationGroupJob;

        /// <summary>
        /// A reference to the singleton Job that contains the monitor servers that 
        /// have Last-Mile Controller settings from the Registration system.
        /// </summary>
        private FeederMachineJob _feederMachineJob;

        /// <summary>
        /// The list of Synthetic Node Ids that are eligible for FEO Test's.
        /// </summary>
        private List<short16> _listFeoNodeIds = new List<short16>();

        /// <summary>
        /// Index within the list-of-ids of the next FEO Node to use.
        /// </summary>
        private int32 _feoNodeIdsIdx;

        /// <summary>
        /// Protected constructor used to control when instantiation of this singleton occurs.
        /// Add's this singleton to MonitorQuerySingleton.
        /// </summary>
        protected SyntheticNodeFeoJob()
            : base(CurrentFileVersion, CacheFileName)
        {
            // The job wakes every 20 seconds to look for due tests; the per-test run and retry
            // intervals are the config parameters below, not this value.
            RunFrequencySec                     = 20;
            // Keeps the job pool from overriding the 20-second wake-up, so the polling rate stays
            // fixed regardless of pool settings.
            AllowJobPoolControlOverRunFrequencySec = false;
        }

        /// <summary>
        /// Gets how often (in seconds) to retry a FEO Test after a failure.
        /// </summary>
        public static int32 FailureRetryFreqSec
        {
            get { return _failureRetryFreqSec; }
        }

        /// <summary>
        /// Gets the max-#-of-consecutive failures for a FEO Test before giving up.
        /// </summary>
        public static int32 MaxConsecutiveFailures
        {
            get { return _maxConsecutiveFailures; }
        }

        /// <summary>
        /// Gets the max-age (in seconds) of the last-update before FEO Test runs stop.
        /// </summary>
        public static int32 MaxUpdateAgeSec
        {
            get { return _maxUpdateAgeSec; }
        }

        /// <summary>
        /// Gets how often (in seconds) to run a FEO Test.
        /// </summary>
        public static int32 RunFeoTestFreqSec
        {
            get { return _runFeoTestFreqSec; }
        }

        /// <summary>
        /// Gets the only instance of the Singleton object.
        /// </summary>
        public static SyntheticNodeFeoJob Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Gets the next Synthetic Node ID to use for a FEO Test.
        /// </summary>
        public short16 NextFeoNodeId
        {
            get
            {
                // GetNextFeoNodeId reads and advances the shared rotation index, so callers
                // outside this class must go through this lock to avoid two callers taking the
                // same slot.
                lock (_lockSyntheticNodeFeoJob)
                {
                    return GetNextFeoNodeId();
                }
            }
        }

        /// <summary>
        /// Factory-initializes and then returns a static Singleton instance of this Job.
        /// </summary>
        /// <returns>Gets an instance of this Singleton Job.</returns>
        /// <exception cref="SingletonAlreadyInitializedException">
        /// The call to this method is not the first time and thus not allowed.
        /// </exception>
        public static SyntheticNodeFeoJob Init()
        {
            // Check and create under one lock so two racing callers cannot both build an instance;
            // only the first call succeeds and any later call throws instead of returning the
            // existing instance.
            lock (_lockSyntheticNodeFeoJob)
            {
                if (_instance == null)
                {
                    _instance = new SyntheticNodeFeoJob();
                    // Registering here makes the status page reachable as soon as the singleton
                    // exists.
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    // A second Init is treated as a programming error rather than a harmless
                    // no-op.
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
                return _instance;
            }
        }

        /// <summary>
        /// Add-ins or sub-classes may need to access the parameters here.
        /// </summary>
        /// <param name="parameters">The parameters collection to append values to.</param>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            ConfigParameter param = null;

            // Each parameter gets its own handler that copies the validated value into a volatile
            // static, so readers on other threads see the latest setting without taking a lock.
            param            = new ConfigParameter(ParameterMaxConsecutiveFailures, ParameterMaxConsecutiveFailuresDescription, ParameterMaxConsecutiveFailuresLimits);
            param.OnSetValue += param_OnSetValueMaxConsecutiveFailures;
            parameters.Add(param);

            param            = new ConfigParameter(ParameterUpdateFreqSec, ParameterUpdateFreqSecDescription, ParameterUpdateFreqSecLimits);
            param.OnSetValue += param_OnSetValueUpdateFreqSec;
            parameters.Add(param);

            param            = new ConfigParameter(ParameterMaxUpdateAgeSec, ParameterMaxUpdateAgeSecDescription, ParameterMaxUpdateAgeSecLimits);
            param.OnSetValue += param_OnSetValueMaxUpdateAgeSec;
            parameters.Add(param);

            param            = new ConfigParameter(ParameterFailureRetryFreqSec, ParameterFailureRetryFreqSecDescription, ParameterFailureRetryFreqSecLimits);
            param.OnSetValue += param_OnSetValueFailureRetryFreqSec;
            parameters.Add(param);
        }

        /// <summary>
        /// Event-handler for the particular parameter.
        /// </summary>
        /// <param name="sender">Object that triggers the event.</param>
        /// <param name="e">The event arguments associated with the event.</param>
        private static void param_OnSetValueUpdateFreqSec(object sender, EventArgs e)
        {
            // ValueInt has already been checked against the parameter's limits, e.g. 12 to 168
            // hours for this run frequency, with 24 hours by default.
            _runFeoTestFreqSec = ((ConfigParameter)sender).ValueInt;
        }

        /// <summary>
        /// Event-handler for the particular parameter.
        /// </summary>
        /// <param name="sender">Object that triggers the event.</param>
        /// <param name="e">The event arguments associated with the event.</param>
        private static void param_OnSetValueMaxUpdateAgeSec(object sender, EventArgs e)
        {
            _maxUpdateAgeSec = ((ConfigParameter)sender).ValueInt;
        }

        /// <summary>
        /// Event-handler for the particular parameter.
        /// </summary>
        /// <param name="sender">Object that triggers the event.</param>
        /// <param name="e">The event arguments associated with the event.</param>
        private static void param_OnSetValueMaxConsecutiveFailures(object sender, EventArgs e)
        {
            _maxConsecutiveFailures = ((ConfigParameter)sender).ValueInt;
        }

        /// <summary>
        /// Event-handler for the particular parameter.
        /// </summary>
        /// <param name="sender">Object that triggers the event.</param>
        /// <param name="e">The event arguments associated with the event.</param>
        private static void param_OnSetValueFailureRetryFreqSec(object sender, EventArgs e)
        {
            _failureRetryFreqSec = ((ConfigParameter)sender).ValueInt;
        }

        /// <summary>
        /// This key/data pair needs to be implemented from IMonitorQuery.
        /// This key/data pair is extracted from index.html.
        /// This key/data pair is appended next to the link to this monitor from index.html.
        /// This name is saved in Monitor parameters to key the data for this request.
        /// Ideally, this should not contain any white-space or unusual HTTP characters.
        /// </summary>
        public string MonitorName
        {
            get
            {
                return "synthetic-node-feo";
            }
        }

        /// <summary>
        /// This key/data pair needs to be implemented from IMonitorQuery.
        /// This key/data pair is extracted from index.html and is shown next to the name.
        /// This description will be truncated to 32 chars in some cases.
        /// Thus, some description should be presented first and then how to use the Monitor.
        /// </summary>
        public string MonitorDescription
        {
            get
            {
                return "Displays the SyntheticNodeFeoJob cache data e.g. how many FEO Tests, when they last ran, any failures." +
                    "\nTo get a FEO Test status for a specific test-id, use 'id=<ID>'." +
                    "\nTo view all the data, use the parameter 'all=1'.";
            }
        }

        /// <summary>
        /// Gets a property for retrieving an ordered collection of Synthetic Node Id's 
        /// currently valid for running SyntheticNodeFeoJob testruns.
        /// When this collection is empty, no testruns are run.
        /// </summary>
        public List<short16> ListFeoNodeIds
        {
            get
            {
                lock (_lockSyntheticNodeFeoJob)
                {
                    // The lock only guards the swap of the reference; callers get the live list,
                    // not a copy, so edits made through it such as Clear and Add are not covered
                    // by this lock.
                    return _listFeoNodeIds;
                }
            }
            set
            {
                lock (_lockSyntheticNodeFeoJob)
                {
                    _listFeoNodeIds = value;
                }
            }
        }

        /// <summary>
        /// Returns the next Synthetic Node ID from the list of id's to try.
        /// </summary>
        internal short16 GetNextFeoNodeId()
        {
            // Callers are expected to hold _lockSyntheticNodeFeoJob, because the index is read and
            // incremented without its own lock.
            int32 count = _listFeoNodeIds.Count;
            if (count == 0)
            {
                // Another thread can change the list while this request is processing.
                // This will be reset within a second or two in the normal processes.
                throw new JobException("The Node Group Job hasn't supplied us with any FEO Node ID's (yet).");
            }

            // The list can shrink between calls; wrapping to zero keeps the index in range. For
            // example, with three ids the rotation is 0, 1, 2, then back to 0.
            if (_feoNodeIdsIdx > count - 1)
            {
                // The list has perhaps changed, reset the index.
                _feoNodeIdsIdx = 0;
            }
            // Post-increment leaves the index one past the id returned; the range check on the
            // next call wraps it.
            return _listFeoNodeIds[_feoNodeIdsIdx++];
        }


        /// <summary>
        /// Produces an HTML snippet to handle the Monitor Query.
        /// </summary>
        /// <param name="parameters">These are key/values passed in the HTTP query.</param>
        /// <param name="responseContext">The current HTTP response writer.</param>
        /// <returns>Returns the HTTP snippet via a string.</returns>
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            HtmlWriter            ret     = new HtmlWriter();
            MonitorFormat         format  = default(MonitorFormat);
            string                value   = null;
            int64                 id      = 0;
            bool                  showAll = false;
            SyntheticNodeFeoJobData data    = null;

            // An id that does not parse, or that has no cached entry, leaves data null, so the
            // page falls back to the summary view.
            ParseMonitorParameters(parameters, out value, out id, out showAll, out data);
            AppendMonitorTitle    (ret, format, id, showAll, data);

            if (data != null)
            {
                ret.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter<SyntheticNodeFeoJobData>(format, data));
            }
            else
            {
                ret.Table().TableKeyValueHeader()
                   .TableKeyValueRecord("Count", Count)
                   .TableEnd();

                if (showAll)
                {
                    ret.Hr().Table().Tr().Th("FEO Test ID").Th("Most-Recent-Run (UTC)").TrEnd();

                    // The dictionary is enumerated, so the lock must be held for the whole loop to
                    // stop concurrent changes from breaking the enumeration.
                    lock (_lockDictionary)
                    {
                        foreach (KeyValuePair<string, SyntheticNodeFeoJobData> pair in _dictionaryData)
                        {
                            data = pair.Value;
                            ret.Tr()
                                .Td(MonitorQuerySingleton.GetMonitorAnchor(this, String.Format("{0}={1}", MonitorParameterId, data.TestId), pair.Key), "right")
                                .Td(pair.Value.MostRecentResponseUtc)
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
        /// Overrides the initialize method to handle the syncing of the data.
        /// </summary>
        protected override void Initialize()
        {
            // Both feeder singletons must exist before this job starts, so Init order at startup
            // matters; a missing one stops initialization with an exception.
            _feederSyntheticLocationGroupJob = FeederSyntheticLocationGroupJob.Instance;
            if (_feederSyntheticLocationGroupJob == null)
            {
                throw new SingletonNotInitializedException("FeederSyntheticLocationGroupJob");
            }

            _feederMachineJob = FeederMachineJob.Instance;
            if ( _feederMachineJob == null)
            {
                throw new SingletonNotInitializedException("FeederMachineJob");
            }

            try
            {
                // Errors from base initialization are only logged, so the job still comes up, for
                // example when the cached file cannot be loaded.
                base.Initialize();
            }
            catch (Exception ex)
            {
                Log?.Exception(ex);
            }
        }

        /// <summary>
        /// Handles the response to an enqueued FEO test.
        /// </summary>
        /// <param name="utcNow">The current time in UTC.</param>
        /// <param name="testId">The test-id to handle response for.</param>
        /// <param name="machineId">The Monitor Server responsible for handling this response.</param>
        /// <param name="isSuccess">Indicates whether the attempt succeeded.</param>
        /// <param name="statusCode">Indicates what happened when trying to handle the request.</param>
        /// <returns>Returns true if the testId is found, otherwise returns false.</returns>
        public bool HandleResponse(DateTime utcNow, long64 testId, int32 machineId, bool8 isSuccess, ref AvailableSchedulerStatusCode statusCode)
        {
            // Responses are keyed the same way as the cached entries, so a test that was never
            // scheduled here reports MissingCachedJobData.
            string   key    = SyntheticUtility.GetTestKeyScheduled(testId);
            var data   = this[key];
            bool8    retVal = (data != null);
            if (retVal)
            {
                // 1. Update our cached data first.
                data.HandleResponse(utcNow, machineId, isSuccess);

                // 2. Set flags so Synchronizer snags the H2 row for us.
                _synchronizerJob.AddFeoTestKey(key);
            }
            else
            {
                statusCode = AvailableSchedulerStatusCode.MissingCachedJobData;
            }

            return retVal;
        }

        /// <summary>
        /// Appends the title for the monitor results.
        /// </summary>
        /// <param name="ret">The HTML stream to write to.</param>
        /// <param name="format">The format to append this in.</param>
        /// <param name="id">The test-id to query on.</param>
        /// <param name="showAll">Indicates whether to query all entries or not.</param>
        /// <param name="data">The data in question.</param>
        private void AppendMonitorTitle(HtmlWriter ret, MonitorFormat format, int64 id, bool showAll, SyntheticNodeFeoJobData data)
        {
            StringBuilder argList = new StringBuilder();
            if (data != null)
            {
                // This is an 'id' query.
                argList.Append(":");
                // The anchor text and the link argument are the same "id=<ID>" string, so the
                // title links back to this exact query.
                string anchorValue = String.Format("{0}={1}", MonitorParameterId, id);
                argList.Append(MonitorQuerySingleton.GetMonitorAnchor(MonitorName, anchorValue, anchorValue));
            }
            else if (showAll)
            {
                // This is an 'all' query.
                argList.Append(":all=1");
            }
            ret.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format,
                ((0 < argList.Length) ? MonitorQuerySingleton.GetMonitorAnchor(this) : MonitorName) + argList.ToString()));
        }

        /// <summary>
        /// Parses the parameters in the Monitor query.
        /// </summary>
        /// <param name="parameters">Given query parameters</param>
        /// <param name="value">Raw parameter value</param>
        /// <param name="id">The test-id to query on.</param>
        /// <param name="showAll">Indicates whether to show all data or not.</param>
        /// <param name="data">The data in question.</param>
        private void ParseMonitorParameters(IDictionary<string, string> parameters, out string value, out int64 id, out bool showAll, out SyntheticNodeFeoJobData data)
        {
            value   = null;
            id      = 0;
            showAll = false;
            data    = null;

            if (parameters != null)
            {
                if (parameters.TryGetValue(MonitorParameterId, out value))
                {
                    if (Int64.TryParse(value, out id))
                    {
                        data = this[SyntheticUtility.GetTestKeyScheduled(id)];
                    }
                }

                if (parameters.TryGetValue(MonitorParameterAll, out value))
                {
                    // Only the exact value "1" turns on the full listing; any other value is
                    // ignored.
                    if (value.Equals("1"))
                    {
                        showAll = true;
                    }
                }
            }
        }

        /// <summary>
        /// Scans the cached tests for those that are ready-to-be-run and enqueues them.
        /// If no FEO Nodes are known to this job then this does nothing.
        /// </summary>
        internal override int32 EnqueueTests()
        {
            // No eligible nodes means there is nowhere to send tests, so scanning stops early and
            // nothing is marked as attempted.
            if (ListFeoNodeIds.Count == 0)
            {
                return 0;
            }

            var timer = new LoggerTimer(Log);
            var utcNow      = timer.UtcStartTime;
            var enqueueThese = new List<SyntheticNodeFeoJobData>();

            //
            // (1) Scan cache of FEO test's and create list of candidates for enqueueing.
            //
            lock (_lockDictionary)
            {
                foreach (KeyValuePair<string, SyntheticNodeFeoJobData> pair in _dictionaryData)
                {
                    SyntheticNodeFeoJobData jobData = pair.Value;
                    // The interval settings are read once per candidate here; a config change made
                    // during the scan applies to the remaining candidates.
                    if (IsReadyToEnqueue(utcNow, jobData, _runFeoTestFreqSec, _failureRetryFreqSec, _maxConsecutiveFailures))
                    {
                        enqueueThese.Add(jobData);
                    }
                }
            }

            foreach (SyntheticNodeFeoJobData jobData in enqueueThese)
            {
                // Double-check in case the SyntheticNodeJob just processed this key.
                ScheduleServerFeederTest serverTest = _scheduleServerFeederTestJob[jobData.TestId];
                // The test may have been removed from the schedule since the scan; those tests are
                // skipped and their attempt time is left unchanged.
                if (serverTest != null)
                {
                    // This call is made without _lockSyntheticNodeFeoJob, unlike NextFeoNodeId. If
                    // the node list became empty since the early check, it throws JobException.
                    var nodeId = GetNextFeoNodeId();
                    var synLoc = _feederSyntheticLocationJob[nodeId];
                    // If the location is missing, city and ISP fall back to 0.
                    var cityId = (synLoc != null) ? synLoc.GeographyCityId           : 0;
                    var ispId  = (synLoc != null) ? synLoc.InternetServiceProviderId : 0;

                    // Gets the persisted Test Queue for this SyntheticNodeFeo test.
                    var machineType = (byte8)0; // SyntheticNode
                    // Machine type 0 selects the synthetic-node queue, the same value that
                    // RemoveFromTestQueueManager passes to RemoveFeo.
                    var queueKey = TestQueueManagerJob.GetKey(machineType, nodeId);

                    var queue = _testQueueManagerJob[queueKey];
                    if (queue != null)
                    {
                        // We enqueue an instance of the immutable, shared, org+test-specific SyntheticNodeTest in the TestQueue for FEO Test.
                        var      instance      = ScheduleServerFeederTestJob.GetSyntheticNodeTest(utcNow,
                                                                      serverTest,
                                                                      utcNow,
                                                                      DateTime.MinValue,
                                                                      default(byte8),
                                                                      nodeId,
                                                                   null,
                                               cityId,
                                        ispId,
                                                     false,
                                         true,
                                                   default(AvailableSyntheticNetworkType?));

                        // Adding the FEO bit on top of the test's other monitor-type flags marks
                        // this queued instance as a FEO run.
                        instance.MonitorTypeBitFlags |= SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(AvailableMonitorType.SyntheticNodeFeo);

                        // The attempt time is stamped only when a queue is found, so a test whose
                        // queue is missing is picked up again on the next scan.
                        jobData.MostRecentAttemptUtc = utcNow;

                        // (2) Finally, we place the Feo Test into the queue.
                        queue.EnqueueFeo(instance);
                        timer.Counter++;
                    }
                }
            }

            timer.Stop();

            return (int32)timer.Counter;
        }

        /// <summary>
        /// Re-queries the Synthetic Locations to get a new list of Node ID's and stores them.
        /// </summary>
        internal override int32 RefreshTargetNodes()
        {
            // An empty source list keeps the previous node list instead of clearing it, so
            // rotation continues with the last known nodes.
            var listAllNodeIds = _feederSyntheticLocationJob.GetListSyntheticLocationIds();
            if (listAllNodeIds.Count == 0)
            {
                // Don't Refresh; just return.
                return 0;
            }

            RefreshTargetNodesWithBitFlaggedFeoNodes(listAllNodeIds);

            return ListFeoNodeIds.Count;
        }


        /// <summary>
        /// Searches through a list of all Synthetic-Location-Id's filtered by FEO.
        /// </summary>
        /// <param name="listAllNodeIds">The given list of all Synthetic-Location-Id's known.</param>
        private void RefreshTargetNodesWithBitFlaggedFeoNodes(IList<short16> listAllNodeIds)
        {
            // The list is cleared and refilled in place without _lockSyntheticNodeFeoJob, so a
            // concurrent reader may briefly see it empty or partly filled; GetNextFeoNodeId throws
            // when it is empty.
            ListFeoNodeIds.Clear();

            foreach (short16 id in listAllNodeIds)
            {
                FeederSyntheticLocation syntheticLocation = _feederSyntheticLocationJob[id];
                if ((syntheticLocation != null) &&                           // It could have gone missing
                     syntheticLocation.IsActive &&                           // Maybe the SyntheticLocation went inactive
                     syntheticLocation.IsSyntheticNetworkTypeBackbone &&     // Maybe the SyntheticLocation changed to non-Backbone network type.
                     syntheticLocation.IsTargetingMonitorType(4))            // Any Targeting changes should be caught by the FeederSyntheticLocationJob.
                {
                    ListFeoNodeIds.Add(id);
                }
            }
        }

        /// <summary>
        /// Finds the Synthetic Node of the back-end Machine associated with the data, 
        /// and then removes the data from that Node's persisted queue so the test will no longer be run.
        /// </summary>
        /// <param name="data">The data used to remove this test from the persistent queue.</param>
        /// <returns>Reports whether data was actually removed or not.</returns>
        internal override bool RemoveFromTestQueueManager(SyntheticNodeFeoJobData data)
        {
            // 1. Find the Synthetic Node of the Machine.
            short16? nodeId = _feederMachineJob[data.MachineId.GetValueOrDefault()]?.SyntheticLocationId;
            // A missing MachineId becomes 0; if that machine is unknown, or has no synthetic
            // location, nothing is removed and the method returns false.
            if (nodeId == null)
            {
                return false;
            }

            // 2. Remove it from Test Queue.
            bool retVal = _testQueueManagerJob.RemoveFeo(machineType:     (byte8)0, // synthetic-node
                                                        machineOrNodeId: nodeId.Value,
                                                        testId:          data.TestId,
                                                        isInstantaneous: data.IsInstantaneous);
            return retVal;
        }

        /// <summary>
        /// Creates new data-objects of the proper type.
        /// </summary>
        /// <param name="testId">The test-id of the new object.</param>
        /// <param name="isInstant">Indicates whether the test is instantaneous.</param>
        /// <param name="changeDate">The last time the test was changed.</param>
        /// <returns>The new object created.</returns>
        protected override SyntheticNodeFeoJobData CreateNewJobData(int64 testId, bool8 isInstant, DateTime changeDate)
        {
            return new SyntheticNodeFeoJobData(testId, isInstant, changeDate);
        }

        /// <summary>
        /// Detects whether a candidate test can be scheduled.
        /// </summary>
        /// <param name="test">The given candidate test.</param>
        /// <returns>Returns TRUE when it is ok to schedule this test, else returns FALSE.</returns>
        internal override bool CanTestBeScheduled(ScheduleServerFeederTest test)
        {
            // A test is rejected whenever no FEO nodes are known, even if its flags qualify it.
            return ((ListFeoNodeIds.Count > 0) &&
                    SyntheticUtility.HasMonitorTypeFeo(test.MonitorTypeBitFlags) &&
                    test.IsTargetingSyntheticPopulation);
        }

        /// <summary>
        /// This is used only for testing.
        /// It provides a jump-start of reseting the internal state to allow a more-easily repeatable test.
        /// </summary>
        internal void ResetFeoNodesForUnitTests()
        {
            _feoNodeIdsIdx = 0;
            ListFeoNodeIds.Clear();
        }
    }
}
