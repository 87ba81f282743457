/*
 * Keeps a single process-wide queue of webhook SyntheticNodeTest items, worked by WebhookTestJob
 * instances and saved to a gzipped cache file. Init creates the one instance, which needs
 * ApiRealTimeSummaryQueueJobPool to exist already, and registers it as a monitor. AddParameters
 * wires config values into static fields, and the base pool gets the parallel-job count that is in
 * effect when Init runs. When a result arrives, Process finds the queued test with the same TestId
 * and report time, takes it out of the queue while purging other tests older than the max age, and
 * hands the pair to the summary pool. A network outage event empties the queue and logs the
 * dropped IDs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using MivoRia.Agent.Domain.ValueTypes;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;
using MivoRia.Hawk.Synthetic.Library.Logging;
using MivoRia.Hawk.Synthetic.Library;
using MivoRia.Agent.Monitor.Sdk;

namespace MivoRia.Hawk.Synthetic.Library
{
    public class WebhookTestQueueJobPool : QueueJobPool<SyntheticNodeTest, WebhookTestJob>, IMonitorQuery
    {
        #region Private members

        private const string ParameterMaxAgeSec = "WebhookTestMaxAgeSec";
		private const string ParameterMaxAgeSecDescription = "Specifies the max-#-of-seconds a test can be in queue after which it should be purged.";
        private static readonly ConfigParameterIntegerLimits ParameterMaxAgeSecLimits = new ConfigParameterIntegerLimits(900, 60, 3600);

        private const string ParameterMaxParallelJobs = "WebhookTestMaxParallelJobs";
		private const string ParameterMaxParallelJobsDescription = "Specifies the max-#-of-parallel jobs for handling Webhook tests.";
        private static readonly ConfigParameterIntegerLimits ParameterMaxParallelJobsLimits = new ConfigParameterIntegerLimits(1, 1, 10);

		private const string CacheFileNamePrefix = "webhook_test_queue_job_pool_cache";
        private const string CacheFileNameSuffix = ".dat.gz";
        private const string CacheFileName = CacheFileNamePrefix + CacheFileNameSuffix;
        private const byte CacheFileVersion = 1;

        private static WebhookTestQueueJobPool _instance = null;
        private static object _lockObject = new object();
        /// <summary>
        /// Read only by the constructor, so a value set after Init does not reach the base pool
        /// through this class; for browser instances the parameter is never registered, so
        /// DefaultInt stays.
        /// </summary>
        private static int _maxParallelJobsStatic = ParameterMaxParallelJobsLimits.DefaultInt;
        /// <summary>
        /// Replaced as a whole by param_OnSetValueMaxAgeSec and read again at every age check, so a
        /// new value takes effect on the next purge.
        /// </summary>
        private static Seconds _maxTestAge = new Seconds(ParameterMaxAgeSecLimits.DefaultInt);

        private ApiRealTimeSummaryQueueJobPool _apiRealTimeSummaryQueueJobPool = null;
        #endregion Private members

        #region IMonitorQuery implementation members

        public static WebhookTestQueueJobPool Instance
        {
            get { return _instance; }
        }

        public static int MaxParallelJobsStatic { get { return _maxParallelJobsStatic; } }
        /// <summary>
        /// Converts the Seconds value via long to int; HasExceededMaxAge compares each test's age
        /// against this.
        /// </summary>
        public static int MaxTestAgeSec { get { return (int)(long)_maxTestAge; } }
        public string MonitorName { get { return "webhook-test-queue-job-pool"; } }
        public string MonitorDescription { get { return "Displays the status of the WebhookTestQueueJobPool."; } }

        #endregion IMonitorQuery implementation members

        #region Constructors
        /// <summary>
        /// An applicationIndex of -1 gives the cache file webhook_test_queue_job_pool_cache.dat.gz,
        /// while index 2 gives webhook_test_queue_job_pool_cache.2.dat.gz, so separate application
        /// instances keep separate caches. Being protected, instances come only from Init, and
        /// ApiRealTimeSummaryQueueJobPool must be initialized first or this throws.
        /// </summary>
        protected WebhookTestQueueJobPool(int applicationIndex, INotifyNetworkOutage notifyNetworkOutage)
            : base(CacheFileVersion, (-1 == applicationIndex) ? CacheFileName : String.Format(CultureInfo.InvariantCulture, "{0}.{1}{2}", CacheFileNamePrefix, applicationIndex, CacheFileNameSuffix), FileUtility.DirectoryCache, _maxParallelJobsStatic)
        {
            if (notifyNetworkOutage != null)
            {
                // Without a notifier the outage handler is never attached, so queued tests stay
                // until they are matched or purged by age.
                notifyNetworkOutage.NetworkOutageDetected += this.NotifyNetworkOutage_NetworkOutageDetected;
            }

            _apiRealTimeSummaryQueueJobPool = ApiRealTimeSummaryQueueJobPool.Instance;
            if (_apiRealTimeSummaryQueueJobPool == null)
                throw new InvalidOperationException("The '" + nameof(ApiRealTimeSummaryQueueJobPool) + "' has not been instantiated.");
        }

        #endregion Constructors

        #region Public static methods

        /// <summary>
        /// The max-age parameter is registered for every instance and the parallel-jobs parameter
        /// only for non-browser instances. Both handlers write static fields; max age is read at
        /// each age check, while the parallel-job count matters only if it is set before Init.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isBrowserInstance)
        {
            var parameter = new ConfigParameter(ParameterMaxAgeSec, ParameterMaxAgeSecDescription, ParameterMaxAgeSecLimits);
            parameter.OnSetValue += param_OnSetValueMaxAgeSec;
            parameters.Add(parameter);

            if (!isBrowserInstance)
            {
                parameter = new ConfigParameter(ParameterMaxParallelJobs, ParameterMaxParallelJobsDescription, ParameterMaxParallelJobsLimits);
                parameter.OnSetValue += param_OnSetValueMaxParallelJobs;
                parameters.Add(parameter);
            }
        }

        #endregion Public static methods

        #region Internal methods

        /// <summary>
        /// Null results and WebPagePerfEvents results are ignored without touching the queue.
        /// Otherwise the matched test, if any, is already out of the queue before it is sent to the
        /// summary pool, so a failed Enqueue only logs a warning and the test is not put back.
        /// </summary>
        internal void Process(Results results)
        {
            if (results == null)
                return;

            if (results.MonitorTypeValue == AvailableMonitorType.WebPagePerfEvents)
                return;

            // Get the Test associated with this Results...
            SyntheticNodeTest test = GetAssociatedTest(results);
            if (test != null)
            {
                bool b = _apiRealTimeSummaryQueueJobPool.Enqueue(results, test);
                if (!b)
                    base.Log?.From().Warn(String.Format("Failed to enqueue test ({0})", test));
                else
                    base.Log?.From().Debug(String.Format("Enqueued test ({0})", test));
            }
        }
        #endregion Internal methods

        #region Public static methods

        public static WebhookTestQueueJobPool Init(INotifyNetworkOutage notifyNetworkOutage = null)
        {
            return Init(-1, notifyNetworkOutage);
        }

        /// <summary>
        /// The lock makes creation happen once; any later call throws, even with a different
        /// applicationIndex. Registering with MonitorQuerySingleton exposes GetMonitorResults under
        /// MonitorName.
        /// </summary>
        public static WebhookTestQueueJobPool Init(int applicationIndex, INotifyNetworkOutage notifyNetworkOutage = null)
        {
            lock (_lockObject)
            {
                if (_instance == null)
                {
                    _instance = new WebhookTestQueueJobPool(applicationIndex, notifyNetworkOutage);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else throw new InvalidOperationException("The '" + nameof(WebhookTestQueueJobPool) + "' has already been initialized.");
            }
            return _instance;
        }

        #endregion Public static methods

        #region Private methods

        private static void param_OnSetValueMaxParallelJobs(object sender, EventArgs e)
        {
            _maxParallelJobsStatic = ((ConfigParameter)sender).ValueInt;
        }
        private static void param_OnSetValueMaxAgeSec(object sender, EventArgs e)
        {
            _maxTestAge = new Seconds(((ConfigParameter)sender).ValueInt);
        }

        private void NotifyNetworkOutage_NetworkOutageDetected(object sender, System.EventArgs e)
        {
            DropAnyWaitingTests();
        }

        /// <summary>
        /// The queue is copied with ToList before Clear because the log needs the dropped items
        /// after the queue is empty; HasQueueChanged and the logging run after the lock is
        /// released, and only when something was dropped.
        /// </summary>
        private void DropAnyWaitingTests()
        {
            IEnumerable<SyntheticNodeTest> results = null;

            lock (_lockQueue)
            {
                if (_queueData.Any()) {

                    results = _queueData.ToList();

                    // We need to clear the queue & then log a message saying that we are dropping the queued
                    // released tests due to network outage.
                    _queueData.Clear();
                }
            }

            if (results != null)
            {
                HasQueueChanged = true; // This will cause the queue's state to be stored to the cache...

                LogTestsDropping(results);
            }
        }

        /// <summary>
        /// Aggregate has no seed and throws on an empty sequence, so items must be non-empty;
        /// DropAnyWaitingTests passes only a snapshot taken while the queue had entries. Two tests
        /// with IDs 5 and 7 give the lines '    &gt; 5' and '    &gt; 7' joined by a newline.
        /// </summary>
        private void LogTestsDropping(IEnumerable<SyntheticNodeTest> items)
        {
            if (Log != null)
            {
                string itemsList = items
                                    .Select(_test => $"    > {_test.TestId}")
                                    .Aggregate((s1_, s2_) => s1_ + System.Environment.NewLine + s2_);

                Log.NetworkOutageDetailFrom(this,
                    $"dropping {items.Count()} tests from webhook queue {System.Environment.NewLine}{itemsList}");
            }
        }

        /// <summary>
        /// A match needs both the same TestId and exact equality between the test's
        /// ReportWindowTime and the result's ReportTimestamp. Lookup and removal run under one hold
        /// of _lockQueue, which RemoveTestFromQueue relies on because it takes no lock itself.
        /// </summary>
        private SyntheticNodeTest GetAssociatedTest(Results results)
        {
            SyntheticNodeTest test = null;

            lock (_lockQueue)
            {
                if (_queueData.Any())
                {
                    // Get the SyntheticNodeTest associated with this SyntheticNodeResults...
                    test = _queueData.FirstOrDefault(_ => (_.TestId == results.TestId) && (_.ReportWindowTime == results.ReportTimestamp));
                    if (test == null && Log != null)
                    {                        
                        // Collect the key details of test present in the queue for debugging
                        StringBuilder sb = new StringBuilder();
                        if (_queueData.Count > 0)
                        {
                            foreach (SyntheticNodeTest lTest in _queueData)
                            {
                                if (sb.Length == 0) {
                                    sb.Append("Test IDs: ");
                                }
                                else {
                                    sb.Append(", ");
                                }
                                sb.Append($"{lTest.TestId}({lTest.ReportWindowTime})");
                            }
                        }
                        
                        Log.Debug("WebhookTestQueueJobPool.GetAssociatedTest - " + 
                            $"No test returned for the Result (with TestId={results.TestId}, ReportTimestamp={results.ReportTimestamp}). " + 
                            $"The queue has total {_queueData.Count} tests. ({sb}){System.Environment.NewLine}");
                    }
      
                    // For a null test RemoveTestFromQueue returns at once, so expired tests are
                    // purged only when a match was found.
                    RemoveTestFromQueue(test); // since either case we have the test id in hand (removing it from the queue)
                }
                else if (Log != null) Log.Debug("WebhookTestQueueJobPool.GetAssociatedTest - " +
                    $"No test returned for the Result (with TestId={results.TestId}, ReportTimestamp={results.ReportTimestamp}). Queue empty.");
            }

            return test;
        }

        /// <summary>
        /// DateTime subtraction ignores Kind, so ReportWindowTime is compared with UtcNow as if it
        /// were UTC. The check is strictly greater: with MaxTestAgeSec at 900, a test 900 s old
        /// stays and one 901 s old is expired. A null test counts as not expired.
        /// </summary>
        private bool HasExceededMaxAge(SyntheticNodeTest test)
        {
            bool b = false;

            if (test == null)
                return (b);

            DateTime utcNow = DateTime.UtcNow;

            double d = (utcNow - test.ReportWindowTime).TotalSeconds;
            if (d > MaxTestAgeSec)
                b = true;

            return (b);
        }

        /// <summary>
        /// Rotates the queue once: each item is dequeued and re-enqueued at the back unless it is
        /// null, the target, or past max age. The loop stops at the target, so items after it are
        /// not age-checked and the order changes, as when [A, B, T, C] becomes [C, A, B]. Callers
        /// must hold _lockQueue.
        /// </summary>
        private void RemoveTestFromQueue(SyntheticNodeTest testToRemove)
        {
            if (testToRemove == null)
                return;

            if (_queueData.Any())
            {
                StringBuilder sb = new StringBuilder();              

                // Re-queue all the pending items from the webhook queue; But if item has exceeded the 'MaxAge', drop such an item...
                // NOTE:  The queue count can only decrease while we are in this loop, hence we can do it this way...
                int count = _queueData.Count;
                for (int i = 0; i < count; i++)
                {
                    SyntheticNodeTest test = _queueData.Dequeue();
                    if (test ==  null)
                        continue;

                    // Equals decides the match here, not the TestId and timestamp test used by
                    // GetAssociatedTest, which found testToRemove inside this same queue.
                    bool isEqual = test.Equals(testToRemove);
                    bool hasExceed = HasExceededMaxAge(test);

                    if (isEqual)
                        break;

                    if (hasExceed)
                    {
                        // Since the 'test' has exceeded the 'MaxAge', drop it...
                        if (Log != null)
                        {
                            Log.Warn("WebhookTestQueueJobPool.RemoveTestFromQueue - The test has " +
                                $"exceeded its max age of {MaxTestAgeSec} sec, hence removed from the queue ({test}).");
                        }

                        continue;
                    }

                    // The 'test' is not same as the one we are looking for, so re-queue it...
                    _queueData.Enqueue(test);

                    if (sb.Length != 0) sb.Append(",");
                    sb.Append($"{test.TestId}({test.ReportWindowTime})");
                }

                if (sb.Length > 0 && Log != null)
                {
                    Log.Debug($"{nameof(WebhookTestQueueJobPool)}.{nameof(RemoveTestFromQueue)} - Requeued: {sb}");
                }
            }
        }

        /// <summary>
        /// Builds an HTML page with the default MonitorFormat: a title and a key-value header, then
        /// rows for the max test age, the job count and the queue length.
        /// </summary>
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            var wr = new MivoRia.Common.Core.Web.HtmlWriter();
            var monitorFormat = default(MonitorFormat);

            wr.Append(MonitorQuerySingleton.GetMonitorResultsTitle(monitorFormat, MonitorName));
            wr.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(monitorFormat));

            wr.TableKeyValueRecord("Max-Test-Age-Sec", _maxTestAge);
            wr.TableKeyValueRecord("Count-Jobs", CountJobs);
            wr.TableKeyValueRecord("Count-Queue", CountQueue);

            wr.TableEnd().BodyEndHtmlEnd();
            return wr.ToString();
        }
        #endregion Private methods
    }
}
