/*
 * Keeps a single process-wide queue of pending webhook synthetic tests on top of QueueJobPool,
 * which is given a cache file name, version and directory. When a Results object arrives through
 * Process, the matching queued test is taken out and handed, with the results, to the
 * ApiRealTimeSummaryQueueJobPool, so that pool must exist before Init is called. Queue access is
 * serialized on the base class's _lockQueue, and a network outage empties the queue. Two static
 * settings, the maximum test age and the parallel job count, are fed from configuration
 * parameters, and the pool reports its counters as an HTML monitor page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.TestEng.Legacy.Interfaces;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using MivoRia.Hawk.Synthetic.Library;

using MivoRia.Hawk.Synthetic.Library.Logging;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    internal class WebhookTestQueueJobPool : QueueJobPool<SyntheticNodeTest, WebhookTestJob>, MivoRia.Common.Interfaces.Core.IMonitorQuery
    {
        private const string ParameterMaxAgeSec = "WebhookTestMaxAgeSec";
        private const string ParameterMaxAgeSecDescription = "Specifies the max-#-of-seconds a test can be in queue after which it should be purged.";
        private const string ParameterMaxParallelJobs = "WebhookTestMaxParallelJobs";
        private const string ParameterMaxParallelJobsDescription = "Specifies the max-#-of-parallel jobs for handling Webhook tests.";

        private const string CacheFileNamePrefix = "webhook_test_queue_job_pool_cache";
        private const string CacheFileNameSuffix = ".dat.gz";
        private const string CacheFileName = CacheFileNamePrefix + CacheFileNameSuffix;
        private const byte CacheFileVersion = 1;

        /// <summary>
        /// The age limit feeds MaxTestAgeSec, which HasExceededMaxAge uses to purge stale tests;
        /// its DefaultInt is the starting value until the parameter is set.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxAgeSecLimits = new ConfigParameterIntegerLimits(900, 60, 3600);
        private static readonly ConfigParameterIntegerLimits ParameterMaxParallelJobsLimits = new ConfigParameterIntegerLimits(1, 1, 10);

        /// <summary>
        /// Guards only the creation of the singleton in Init; queue contents are guarded separately
        /// by _lockQueue.
        /// </summary>
        private static object _lockObject = new object();

        private static WebhookTestQueueJobPool _instance;

        /// <summary>
        /// The base constructor receives this value at construction, so the parameter must be set
        /// before Init for that call to see it.
        /// </summary>
        private static int _maxParallelJobsStatic = ParameterMaxParallelJobsLimits.DefaultInt;
        /// <summary>
        /// Read on every age check, so a new configured value applies to later checks without
        /// recreating the pool.
        /// </summary>
        private static Seconds _maxTestAge = new Seconds(ParameterMaxAgeSecLimits.DefaultInt);
        private ApiRealTimeSummaryQueueJobPool _apiRealTimeSummaryQueueJobPool;

        public static WebhookTestQueueJobPool Instance
        {
            get { return _instance; }
        }

        public static int MaxParallelJobsStatic
        {
            get { return _maxParallelJobsStatic; }
        }

        public static int MaxTestAgeSec
        {
            get { return (int)_maxTestAge; }
        }

        public string MonitorName
        {
            get { return "webhook-test-queue-job-pool"; }
        }

        public string MonitorDescription
        {
            get { return "Displays the status of the WebhookTestQueueJobPool."; }
        }

        #region constructors

        /// <summary>
        /// With applicationIndex -1 the cache file is "webhook_test_queue_job_pool_cache.dat.gz";
        /// with 2 it becomes "webhook_test_queue_job_pool_cache.2.dat.gz", so each application
        /// index gets its own cache file.
        /// </summary>
        protected WebhookTestQueueJobPool(int applicationIndex, INotifyNetworkOutage notifyNetworkOutage) :
            base(CacheFileVersion, -1 == applicationIndex ? CacheFileName : String.Format(CultureInfo.InvariantCulture, "{0}.{1}{2}", CacheFileNamePrefix, applicationIndex, CacheFileNameSuffix), FileUtility.DirectoryCache, _maxParallelJobsStatic)
        {
            if (null != notifyNetworkOutage)
            {
                notifyNetworkOutage.NetworkOutageDetected += NotifyNetworkOutage_NetworkOutageDetected;
            }

            // Process forwards every matched test to this pool, so construction fails early rather
            // than at the first result.
            _apiRealTimeSummaryQueueJobPool = ApiRealTimeSummaryQueueJobPool.Instance;
            if (null == _apiRealTimeSummaryQueueJobPool)
                throw new InvalidOperationException("The 'ApiRealTimeSummaryQueueJobPool' has not been instantiated.");
        }
        #endregion

        #region static methods

        /// <summary>
        /// Registers the age parameter for every instance but the parallel-jobs parameter only when
        /// isBrowserInstance is false, so browser instances keep the default job count.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isBrowserInstance)
        {
            ConfigParameter param = new ConfigParameter(ParameterMaxAgeSec, ParameterMaxAgeSecDescription, ParameterMaxAgeSecLimits);
            param.OnSetValue += param_OnSetValueMaxAgeSec;
            parameters.Add(param);

            if (!isBrowserInstance)
            {
                param = new ConfigParameter(ParameterMaxParallelJobs, ParameterMaxParallelJobsDescription, ParameterMaxParallelJobsLimits);
                param.OnSetValue += param_OnSetValueMaxParallelJobs;
                parameters.Add(param);
            }
        }

        /// <summary>
        /// Real-time API results are ignored here, and a result with no matching queued test is
        /// dropped without being forwarded.
        /// </summary>
        internal void Process(Results results)
        {
            if (null == results)
                return;

            if (results.MonitorTypeValue == AvailableMonitorType.SyntheticApiRealTime)
                return;

            SyntheticNodeTest test = GetAssociatedTest(results);
            if (null != test)
            {
                bool enqueued = _apiRealTimeSummaryQueueJobPool.Enqueue(results, test);
                if (enqueued)
                    Log?.From().Debug($"Enqueued test ({test})");
                else
                    Log?.From().Warn($"Failed to enqueue test ({test})");
            }
        }
        #endregion

        #region initializer

        public static WebhookTestQueueJobPool Init(INotifyNetworkOutage notifyNetworkOutage = null, ILogger logger = null)
        {
            // The logger is assigned only after construction, so nothing logged during
            // construction or the monitor registration can reach it.
            WebhookTestQueueJobPool wqjp = Init(-1, notifyNetworkOutage);
            wqjp.Log = logger;
            return wqjp;
        }

        public static WebhookTestQueueJobPool Init(INotifyNetworkOutage notifyNetworkOutage = null)
        {
            return Init(-1, notifyNetworkOutage);
        }

        /// <summary>
        /// Only the first call creates the pool and registers it with the monitor registry; any
        /// later call throws instead of returning the existing instance.
        /// </summary>
        public static WebhookTestQueueJobPool Init(int applicationIndex, INotifyNetworkOutage notifyNetworkOutage = null)
        {
            lock (_lockObject)
            {
                if (null == _instance)
                {
                    _instance = new WebhookTestQueueJobPool(applicationIndex, notifyNetworkOutage);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                    throw new InvalidOperationException("The 'WebhookTestQueueJobPool' has already been initialized.");
            }

            return _instance;
        }
        #endregion

        #region event handlers

        private static void param_OnSetValueMaxParallelJobs(object sender, EventArgs e)
        {
            // Assumes the sender is the ConfigParameter this handler was attached to in
            // AddParameters.
            _maxParallelJobsStatic = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMaxAgeSec(object sender, EventArgs e)
        {
            _maxTestAge = new Seconds(((ConfigParameter)sender).ValueInt);
        }

        /// <summary>
        /// On an outage every queued test is discarded rather than kept waiting for results.
        /// </summary>
        private void NotifyNetworkOutage_NetworkOutageDetected(object sender, EventArgs e)
        {
            DropAnyWaitingTests();
        }
        #endregion

        #region private methods

        private void DropAnyWaitingTests()
        {
            IEnumerable<SyntheticNodeTest> items = null;
            // The queue is copied and cleared under the lock, while flagging the change and
            // logging happen after the lock is released.
            lock (_lockQueue)
            {
                if (_queueData.Any())
                {
                    items = _queueData.ToList();
                    _queueData.Clear();
                }
            }

            if (null != items)
            {
                // Set only when something was actually removed, so an empty queue does not mark
                // the pool as changed.
                HasQueueChanged = true;
                LogTestsDropping(items);
            }
        }

        private void LogTestsDropping(IEnumerable<SyntheticNodeTest> items)
        {
            if (null != Log)
            {
                // Aggregate without a seed throws on an empty sequence; DropAnyWaitingTests passes
                // only a non-empty list.
                string s = items.Select(_test => $"    > {_test.TestId}").Aggregate((s1_, s2_) => s1_ + Environment.NewLine + s2_);
                Log.NetworkOutageDetailFrom(this, $"dropping {items.Count()} tests from webhook queue {Environment.NewLine}{s}");
            }
        }
        #endregion

        /// <summary>
        /// Finds the queued test that matches the results and removes it from the queue. Null if none matches.
        /// </summary>
        private SyntheticNodeTest GetAssociatedTest(Results results)
        {
            SyntheticNodeTest test = null;
            lock (_lockQueue)
            {
                if (_queueData.Any())
                {
                    // A match needs both the same TestId and a ReportWindowTime equal to the
                    // result's ReportTimestamp, so a result for another window of the same test is
                    // not matched.
                    test = _queueData.FirstOrDefault(t => t.TestId == results.TestId && t.ReportWindowTime == results.ReportTimestamp);
                    if (test == null)
                    {
                        if (null != Log)
                        {
                            StringBuilder logTestIds = new StringBuilder();

                            // This listing exists only for the debug message; each entry is
                            // written as TestId(ReportWindowTime), separated by commas.
                            if (_queueData.Count > 0)
                            {
                                foreach (SyntheticNodeTest t in _queueData)
                                {
                                    if (logTestIds.Length == 0)
                                        logTestIds.Append("Test IDs: ");
                                    else
                                        logTestIds.Append(", ");
                                    logTestIds.Append($"{t.TestId}({t.ReportWindowTime})");
                                }
                            }

                            Log.Debug($"{nameof(WebhookTestQueueJobPool)}.{nameof(GetAssociatedTest)} - " +
                                $"No test returned for the Result (with TestId={results.TestId}, ReportTimestamp={results.ReportTimestamp}). " +
                                $"The queue has total {_queueData.Count} tests. ({logTestIds}){Environment.NewLine}");
                        }
                    }
                    // Runs inside the lock held above, because RemoveTestFromQueue takes no lock
                    // itself; with no match it returns immediately and the queue is unchanged.
                    RemoveTestFromQueue(test);
                }
                else
                {
                    Log?.Debug($"{nameof(WebhookTestQueueJobPool)}.{nameof(GetAssociatedTest)} - " +
                        $"No test returned for the Result (with TestId={results.TestId}, ReportTimestamp={results.ReportTimestamp}). Queue empty.");
                }
            }

            return test;
        }

        /// <summary>
        /// A null test never counts as expired.
        /// </summary>
        private bool HasExceededMaxAge(SyntheticNodeTest test)
        {
            bool exceededMaxAge = false;
            if (null == test)
                return exceededMaxAge;

            DateTime dt = DateTime.UtcNow;
            // Example: with a limit of 900 seconds, a test whose report window is 960 seconds
            // before now is expired, and one at 900 seconds is not, because the comparison is
            // strictly greater.
            if ((dt - test.ReportWindowTime).TotalSeconds > MaxTestAgeSec)
                exceededMaxAge = true;

            return exceededMaxAge;
        }

        /// <summary>
        /// Requeues (by dequeuing and enqueuing) all elements in the queue till we find our test. This allows
        /// us to requeue all other elements in the queue in the same order. The (found) element is not requeued.
        /// </summary>
        private void RemoveTestFromQueue(SyntheticNodeTest testToRemove)
        {
            if (null == testToRemove)
                return;

            if (_queueData.Any())
            {
                StringBuilder logChunk = new StringBuilder();
                // Captured before the loop because the count changes as items are dequeued and
                // enqueued again.
                int count = _queueData.Count;
                for (int ii = 0; ii < count; ii++)
                {
                    SyntheticNodeTest test = _queueData.Dequeue();
                    if (null == test)
                        continue;

                    if (test.Equals(testToRemove))
                    {
                        break;
                    }
                    else if (HasExceededMaxAge(test))
                    {
                        Log?.Warn($"{nameof(WebhookTestQueueJobPool)}.{nameof(RemoveTestFromQueue)} - The test has " +
                            $"exceeded its max age of {MaxTestAgeSec} sec, hence removed from the queue ({test}).");
                        // An expired test is dropped by skipping the Enqueue below.
                        continue;
                    }

                    _queueData.Enqueue(test);
                    if (logChunk.Length != 0)
                        logChunk.Append(",");
                    // Only tests that were put back are recorded for the debug line.
                    logChunk.Append($"{test.TestId}({test.ReportWindowTime})");
                }

                if (logChunk.Length > 0)
                    Log?.Debug($"{nameof(WebhookTestQueueJobPool)}.{nameof(RemoveTestFromQueue)} - Requeued: {logChunk}");
            }
        }

        #region IMonitorQuery members

        /// <summary>
        /// Builds a key/value HTML table with the configured maximum age and the base class's
        /// current job and queue counts.
        /// </summary>
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            HtmlWriter hw = new HtmlWriter();
            MonitorFormat monitorFormat = MonitorFormat.Unknown;

            hw.Append(MonitorQuerySingleton.GetMonitorResultsTitle(monitorFormat, MonitorName));
            hw.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(monitorFormat));
            hw.TableKeyValueRecord("Max-Test-Age-Sec", _maxTestAge);
            hw.TableKeyValueRecord("Count-Jobs", CountJobs);
            hw.TableKeyValueRecord("Count-Queue", CountQueue);
            hw.TableEnd().BodyEndHtmlEnd();

            return hw.ToString();
        }

        #endregion
    }
}
