/*
 * Queues real-time API summary posts per test result and hands them to worker jobs only when the
 * target URL is not in a failure back-off. Failed URLs are tracked per division in two
 * dictionaries: one for bad URLs and one for URLs that recovered from failure. All of these share
 * the static _lockObject. Dequeue cycles through the queue once per call and drops stale or
 * over-attempted items, sending each dropped item to the log server queue. UpdateStatus is called
 * with each push outcome. It either posts the item to the log server, or posts it early for
 * alerting and puts it back in the queue, and then records the URL's new state. Init must run
 * once, after the configuration parameters are set, because the constructor reads the static
 * limits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Threading;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Interfaces.Core;

using MivoRia.Hawk.Synthetic.Library;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal {
    /// <summary>
    ///  <para>
    ///   The purpose of this queue job pool class is:
    ///    o To send API real-time-summary results to a server only if the URL is 'reachable', instead of just locking up from a loop of bad timeouts.
    ///     + When the URL is not reachable, this queue job pool will:
    ///      = Put the API data back into the queue.
    ///      = Retain the timestamp and the count of failed attempts for the URL.
    ///      = Wait to re-attempt another URL request for <see cref="ApiRealTimeSummaryQueueJobPool.MaxRetryWaitSec" />.
    ///     + To boot, this queue job pool will:
    ///      = Remove the stale data (test-results) from the queue, posting it to the log server.
    ///      = Remove the cache data of 'ok' URLs that haven't been updated for a while.
    ///    o To minimize timeouts.
    ///   </para>
    ///
    ///   <para>
    ///    1st-hardcoded-policy:
    ///     Max cache size of API Real-Time Summary data.
    ///   </para>
    ///   <para>
    ///    2nd-hardcoded-policy:
    ///     Max cache age of API Real-Time Summary data.
    ///     if data in queue becomes stale:
    ///      remove & post stale data from queue
    ///   </para>
    ///   <para>
    ///    New Policy: If API post fails, we just need to move the attempt count and update the timestamp of the latest attempt and move along.
    ///   </para>
    /// </summary>
    internal class ApiRealTimeSummaryQueueJobPool : QueueJobPool<SyntheticNodeRealTimeApiDataObserver, ApiRealTimeSummaryJob>, IMonitorQuery {
        public const string ParameterShowApi = "ShowApi";
        public const string ParameterShowApiDescription = "If set, it'll log the API post-data.";
        /// <summary>
        /// When set to true, the OnSetValue handler sets _disableApi, and the Enqueue(Results,
        /// SyntheticNodeTest) overload then accepts nothing and returns false.
        /// </summary>
        private const string ParameterDisableApi = "ApiRealTimeSummaryDisableApi";
        private const string ParameterDisableApiDescription = "If set, push API monitor will ignore all queued tasks (ApiRealTimeSummaryQueueJobPool will ignore Enqueue()).";
        private const bool ParameterDisableApiDefault = false;
        private const string ParameterMaxAttempts = "ApiRealTimeSummaryMaxAttempts";
        private const string ParameterMaxAttemptsDescription = "Specifies the max-#-of-attempts for any given result to do an API Real-Time Summary post.";
        private const string ParameterMaxParallelJobs = "ApiRealTimeSummaryMaxParallelJobs";
        private const string ParameterMaxParallelJobsDescription = "Specifies the max-#-of-parallel jobs for handling API Real-Time Summary posts.";
        private const string ParameterMaxResultsAgeSec = "ApiRealTimeSummaryMaxResultsAgeSec";
        private const string ParameterMaxResultsAgeSecDescription = "Specifies the max-#-of-seconds old an API Real-Time Summary result can be before no longer bother trying to send the results to a particular API posting server.";
        private const string ParameterMaxRetryWaitSec = "ApiRealTimeSummaryMaxRetryWaitSec";
        private const string ParameterMaxRetryWaitSecDescription = "Specifies the max-#-of-seconds to wait for retrying an API Real-Time Summary post after having previously failed.";
        private const string ParameterMaxResultsCacheSize = "ApiRealTimeSummaryMaxResultsCacheSize";
        private const string ParameterMaxResultsCacheSizeDescription = "Specifies the max-#-of-API-Real-Time-Summary results that can be cached before the oldest results start getting dropped from the cache, no longer attempting to send the test-results to a particular API posting server.";
        private const string ParameterMinAttemptsToPostToLogServer = "ApiRealTimeSummaryMinAttemptsToPostToLogServer";
        private const string ParameterMinAttemptsToPostToLogServerDescription = "Specifies the min-#-of-attempts before sending the API Real-Time Summary results to the LogServer.\nThis is to help speed up the gap between failing out of API Real-Time Summary posts and potentially receiving an alert about the issue.";

        #region cache constants

        // cache
        private const string CacheFileNamePrefix = "api_real_time_summary_queue_job_pool_cache";
        private const string CacheFileNameSuffix = ".dat.gz";
        private const string CacheFileName = CacheFileNamePrefix + CacheFileNameSuffix; // be explicit if the caching mechanism ever goes to something more than .dat or .dat.gz
        /// <summary>
        /// Passed to the base pool together with the cache file name and the DirectoryCache folder.
        /// </summary>
        private const byte CacheFileVersion = 1;

        #endregion cache constants

        /// <summary>
        /// The first argument is the value read through DefaultInt to seed the static fields below.
        /// The other two bracket the allowed range, e.g. max attempts default 10 within 1 to 100,
        /// and retry wait default 60 s within 60 to 900 s.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxAttemptsLimits = new ConfigParameterIntegerLimits(10, 1, 100);
        private static readonly ConfigParameterIntegerLimits ParameterMaxParallelJobsLimits = new ConfigParameterIntegerLimits(1, 1, 10);
        private static readonly ConfigParameterIntegerLimits ParameterMaxResultsAgeSecLimits = new ConfigParameterIntegerLimits(1 * 60 * 60, 5 * 60, 24 * 60 * 60);
        private static readonly ConfigParameterIntegerLimits ParameterMaxRetryWaitSecLimits = new ConfigParameterIntegerLimits(1 * 60, 1 * 60, 15 * 60);
        private static readonly ConfigParameterIntegerLimits ParameterMaxResultsCacheSizeLimits = new ConfigParameterIntegerLimits(10 * 1000, 100, 100 * 1000);
        private static readonly ConfigParameterIntegerLimits ParameterMinAttemptsToPostToLogServerLimits = new ConfigParameterIntegerLimits(3, 1, 5);

        /// <summary>
        /// Holds, for one URL, the time of its latest recorded failure and how many failures have
        /// been counted. The parameterless constructor leaves both at default(DateTime) and 0.
        /// </summary>
        private class UrlTimestampCounter {
            private DateTime _timestamp;
            private int _counter;

            public int Counter { get { return _counter; } }
            public DateTime Timestamp { get { return _timestamp; } }

            public UrlTimestampCounter() {
            }

            public UrlTimestampCounter(DateTime timestamp, int counter) {
                _timestamp = timestamp;
                _counter = counter;
            }

            /// <summary>
            /// Records one more failure and moves the timestamp to it. The counter has no upper
            /// bound here.
            /// </summary>
            public void IncrementCounter(DateTime timestamp) {
                _timestamp = timestamp;
                _counter++;
            }
        }

        /// <summary>
        /// Per-division URL state. A URL is either in the bad dictionary (failing), in the ok
        /// dictionary (recovered after a failure), or in neither. URLs that always succeed are
        /// never stored. Callers must hold _lockObject because the dictionaries are not
        /// synchronized.
        /// </summary>
        private class DivisionUrlTimestampCounters {
            /// <summary>
            /// Capacity 11 is only an initial size. Both dictionaries grow as URLs are added.
            /// </summary>
            private Dictionary<string, UrlTimestampCounter> _dictionaryBadUrls = new Dictionary<string, UrlTimestampCounter>(11);
            // NOTE: Ok Urls will be cleaned up via timer/service.
            private Dictionary<string, UrlTimestampCounter> _dictionaryOkUrls = new Dictionary<string, UrlTimestampCounter>(11);

            /// <summary>
            /// Minutes after its last failure timestamp that a recovered URL stays in the ok
            /// dictionary before CleanOldOkUrls drops it.
            /// </summary>
            private const short DefaultMinutesToAdd = 10;

            private int _divisionId;

            public DivisionUrlTimestampCounters(int divisionId) {
                _divisionId = divisionId;
            }

            /// <summary>
            /// Returns false while the URL is bad and its back-off, computed by BaseApiDataObserver
            /// from the last failure time, the failure count and the static _maxRetryWaitSec, has
            /// not elapsed. Otherwise the item must itself be ready for a push, or the URL must be
            /// in the ok dictionary.
            /// </summary>
            public bool IsReadyForPushAttempt(DateTime utcNow, string url, SyntheticNodeRealTimeApiDataObserver item) {
                bool result = false;
                UrlTimestampCounter urlTimestampCounter;

                // Short-circuit order matters: when the URL is not in the bad dictionary,
                // urlTimestampCounter is null and the back-off check is skipped.
                if (false == _dictionaryBadUrls.TryGetValue(url, out urlTimestampCounter) ||
                    BaseApiDataObserver.IsReadyForPushAttempt(utcNow, _maxRetryWaitSec, urlTimestampCounter.Timestamp, urlTimestampCounter.Counter))
                    result = item.IsReadyForPushAttempt(utcNow, _maxRetryWaitSec) || _dictionaryOkUrls.TryGetValue(url, out urlTimestampCounter);

                return result;
            }

            /// <summary>
            /// Moves a URL between the two dictionaries. On failure, a URL that was in neither
            /// dictionary enters the bad one with count 1. A URL taken from the ok dictionary
            /// carries its old counter and timestamp over, not incremented. On success, a bad URL
            /// moves to ok. A URL that is not bad and succeeds changes nothing.
            /// </summary>
            public void UpdateStatus(string url, bool isSuccess, DateTime timestamp) {
                UrlTimestampCounter urlTimestampCounter;

                if (false == _dictionaryBadUrls.TryGetValue(url, out urlTimestampCounter))
                {
                    if (false == isSuccess)
                    {
                        // Reusing the ok entry keeps its earlier failure count, so the back-off
                        // continues from the previous level rather than restarting at 1.
                        if (!_dictionaryOkUrls.TryGetValue(url, out urlTimestampCounter))
                            urlTimestampCounter = new UrlTimestampCounter(timestamp, 1);
                        else
                            _dictionaryOkUrls.Remove(url);
                        _dictionaryBadUrls[url] = urlTimestampCounter;
                    }
                }
                else
                {
                    // moves to the OK urls when the URL succeeds, otherwise the counter gets incremented with the new timestamp
                    if (isSuccess)
                    {
                        // The same counter object moves across, so the ok entry keeps the last
                        // failure timestamp that CleanOldOkUrls ages against.
                        _dictionaryBadUrls.Remove(url);
                        _dictionaryOkUrls[url] = urlTimestampCounter;
                    }
                    else
                        urlTimestampCounter.IncrementCounter(timestamp);
                }
            }

            /// <summary>
            /// Drops recovered URLs whose last failure is at least DefaultMinutesToAdd minutes old.
            /// It adds the number dropped to countToRemove and returns true only if this division
            /// dropped any. Keys are gathered first because the dictionary cannot be modified while
            /// it is being enumerated.
            /// </summary>
            public bool CleanOldOkUrls(DateTime utcNow, ref int countToRemove) {
                UrlTimestampCounter urlTimestampCounter;
                List<string> strings = new List<string>();
                int total;

                foreach(KeyValuePair<string, UrlTimestampCounter> kvp in _dictionaryOkUrls) {
                    urlTimestampCounter = kvp.Value;
                    // Example: last failure at 12:00 and utcNow 12:10 gives 12:10 >= 12:10, so the
                    // URL is removed. At 12:09 it stays.
                    if (utcNow >= urlTimestampCounter.Timestamp.AddMinutes(DefaultMinutesToAdd))
                        strings.Add(kvp.Key);
                }
                if (0 < (total = strings.Count)) {
                    for(int i = 0; i < total; ++i)
                        _dictionaryOkUrls.Remove(strings[i]);
                    countToRemove += total;
                }

                return 0 < total;
            }
        }

        #region Service-Singleton-Policies

        /// <summary>
        /// Guards the division dictionaries, the swap of _syntheticNodeConfigurationData, the
        /// removal decision and the one-time creation of _instance.
        /// </summary>
        private static object _lockObject = new object();

        /// <summary>
        /// Volatile statics written by the OnSetValue handlers in AddParameters and read by worker
        /// threads without the lock. They start at each limit's default.
        /// </summary>
        private static volatile int _maxAttempts = ParameterMaxAttemptsLimits.DefaultInt;
        private static volatile byte _minAttemptsToPostToLogServer = (byte)ParameterMinAttemptsToPostToLogServerLimits.DefaultInt; 
        private static volatile int _maxParallelJobsStatic = ParameterMaxParallelJobsLimits.DefaultInt;
        private static volatile int _maxResultsAgeSec = ParameterMaxResultsAgeSecLimits.DefaultInt;
        private static volatile int _maxResultsCacheSize = ParameterMaxResultsCacheSizeLimits.DefaultInt;
        private static volatile int _maxRetryWaitSec = ParameterMaxRetryWaitSecLimits.DefaultInt;

        #endregion

        #region single-instance of this QueueJobPool for give policies in use

        /// <summary>
        /// Set once by Init, and null until then.
        /// </summary>
        private static ApiRealTimeSummaryQueueJobPool _instance;
        public static ApiRealTimeSummaryQueueJobPool Instance {
            get {
                return _instance;
            }
        }

        #endregion

        #region API node configuration data about the node (unique to instance of service)

        /// <summary>
        /// Static snapshot of node location data that is copied into every observer. It is rebuilt
        /// whenever NodePolicy raises PropertyChanged.
        /// </summary>
        private static SyntheticNodeConfigurationData _syntheticNodeConfigurationData;

        #endregion

        #region lowest level dictionary container
        
        /// <summary>
        /// Division id to URL state, filled lazily by TryGetDivisionUrlTimestampCounters and
        /// accessed only under _lockObject.
        /// </summary>
        private Dictionary<int, DivisionUrlTimestampCounters> _divisionUrlTimestampCounters = new Dictionary<int, DivisionUrlTimestampCounters>(201);

        #endregion

        #region Service-Jobs-Policies-Properties

        private static bool _showApi;
        private static bool _disableApi;

        public static bool ShowApi { get { return _showApi; } }
        public static bool IsDisableApi { get { return _disableApi; } }

        public static int MaxAttempts { get { return _maxAttempts; } }
        public static int MaxParallelJobsStatic { get { return _maxParallelJobsStatic; } }
        public static int MaxResultsAgeSec { get { return _maxResultsAgeSec; } }
        public static int MaxResultsCacheSize { get { return _maxResultsCacheSize; } }
        public static int MaxRetryWaitSec { get { return _maxRetryWaitSec; } }
        public static byte MinAttemptsToPostToLogServer { get { return _minAttemptsToPostToLogServer; } }

        #endregion

        #region Service-Jobs-Policies-Methods

        /// <summary>
        /// Registers the configuration parameters. Each OnSetValue handler writes straight into the
        /// matching static field, so a new value takes effect without a restart, except for
        /// MaxQueueSize and the parallel job count, which the constructor reads once.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isBrowserInstance) {
            ConfigParameter configParameter;

            // In test mode only ShowApi and DisableApi are registered, so the other policies keep
            // their defaults.
            if (false == BaseJob.IsInTestMode) {
                configParameter = new ConfigParameter(ParameterMaxResultsAgeSec, ParameterMaxResultsAgeSecDescription, ParameterMaxResultsAgeSecLimits);
                configParameter.OnSetValue += (sender_, e_) => { _maxResultsAgeSec = ((ConfigParameter)sender_).ValueInt; };
                parameters.Add(configParameter);

                configParameter = new ConfigParameter(ParameterMaxResultsCacheSize, ParameterMaxResultsCacheSizeDescription, ParameterMaxResultsCacheSizeLimits);
                configParameter.OnSetValue += (sender_, e_) => { _maxResultsCacheSize = ((ConfigParameter)sender_).ValueInt; };
                parameters.Add(configParameter);

                // Browser instances do not expose the parallel job count, so they keep the default
                // of 1.
                if (false == isBrowserInstance) {
                    configParameter = new ConfigParameter(ParameterMaxParallelJobs, ParameterMaxParallelJobsDescription, ParameterMaxParallelJobsLimits);
                    configParameter.OnSetValue += (sender_, e_) => { _maxParallelJobsStatic = ((ConfigParameter)sender_).ValueInt; };
                    parameters.Add(configParameter);
                }

                configParameter = new ConfigParameter(ParameterMaxRetryWaitSec, ParameterMaxRetryWaitSecDescription, ParameterMaxRetryWaitSecLimits);
                configParameter.OnSetValue += (sender_, e_) => { _maxRetryWaitSec = ((ConfigParameter)sender_).ValueInt; };
                parameters.Add(configParameter);

                configParameter = new ConfigParameter(ParameterMaxAttempts, ParameterMaxAttemptsDescription, ParameterMaxAttemptsLimits);
                configParameter.OnSetValue += (sender_, e_) => { _maxAttempts = ((ConfigParameter)sender_).ValueInt; };
                parameters.Add(configParameter);

                configParameter = new ConfigParameter(ParameterMinAttemptsToPostToLogServer, ParameterMinAttemptsToPostToLogServerDescription, ParameterMinAttemptsToPostToLogServerLimits);
                configParameter.OnSetValue += (sender, e) => { _minAttemptsToPostToLogServer = ((ConfigParameter)sender).ValueByte; };
                parameters.Add(configParameter);
            }

            configParameter = new ConfigParameter(ParameterShowApi, ParameterShowApiDescription, false, ConfigParameter.ParameterType.SERVICE);
            configParameter.OnSetValue += (sender_, e_) => { _showApi = ((ConfigParameter)sender_).ValueBool; };
            parameters.Add(configParameter);

            // NOTE: this is a Service parameter because it will also remove any potential 'post-ready' data from the queue.
            configParameter = new ConfigParameter(ParameterDisableApi, ParameterDisableApiDescription, ParameterDisableApiDefault);
            configParameter.OnSetValue += (sender, e) => { _disableApi = ((ConfigParameter)sender).ValueBool; };
            parameters.Add(configParameter);
        }

        /// <summary>
        /// Uses application index -1, which selects the cache file name without an index.
        /// </summary>
        public static ApiRealTimeSummaryQueueJobPool Init(INodePolicy2 nodePolicy = null, ILogger logger = null) {
            return Init(-1, nodePolicy, logger);
        }
        /// <summary>
        /// Creates the singleton and registers it as a monitor query. A second call throws
        /// InvalidOperationException instead of replacing the instance.
        /// </summary>
        public static ApiRealTimeSummaryQueueJobPool Init(int applicationIndex, INodePolicy2 nodePolicy = null, ILogger logger = null) {
            lock (_lockObject) {
                if (null == _instance) {
                    _instance = new ApiRealTimeSummaryQueueJobPool(applicationIndex, nodePolicy, logger);
                    MonitorQuerySingleton.Instance.Add(_instance);
                } else
                    throw new InvalidOperationException("The 'ApiRealTimeSummaryQueueJobPool' has already been initialized.");
            }

            return _instance;
        }

        /// <summary>
        /// Writes the post body at Info level with a UTC timestamp, and also to the console in test
        /// mode.
        /// </summary>
        public static void LogApiPostData(ILogger log, string postData) {
            LoggerOptions loggerOptions = LoggerOptions.LogTimeStamp;
            if (BaseJob.IsInTestMode)
                loggerOptions |= LoggerOptions.LogToConsole;
            loggerOptions |= LoggerOptions.LogTimeStampUtc;
            log.Info("<< API >>\r\n{0}", loggerOptions, postData);
        }

        /// <summary>
        /// Builds a temporary observer only to render its post data. Nothing is queued.
        /// </summary>
        public static void LogApiPostData(ILogger log, Results results, SyntheticNodeTest test) {
            SyntheticNodeRealTimeApiDataObserver observer = new SyntheticNodeRealTimeApiDataObserver();
            observer.Update(results, test, _syntheticNodeConfigurationData);

            string postData = observer.GetPostData();
            LogApiPostData(log, postData);
        }

        /// <summary>
        /// Sends one observer's API metric to the log server queue, at most once. The flag is set
        /// before the data checks, so an observer without API data, or one seen before
        /// LogServerResponseQueueJobPool exists, is still marked as posted and never retried.
        /// </summary>
        public static void PostApiRealTimeSummaryToLogServer(SyntheticNodeRealTimeApiDataObserver observer) {
            if (observer.IsAlreadyPosted)
                return;

            // Set first so that a repeat call from IsReadyForRemoval or UpdateStatus returns at
            // once.
            observer.IsAlreadyPosted = true;

            LogServerResponseQueueJobPool logServerResponseQueueJobPool = LogServerResponseQueueJobPool.Instance;
            SyntheticNodeWaterfallMetric waterfallMetric;

            // ensure that there is Api-Data
            if (null == logServerResponseQueueJobPool || false == observer.HasApiData || null == (waterfallMetric = observer.ApiMetric))
                return;

            // since this is the full-conversion API version of the data, all we need is the PageMetric and the ActualRuntime
            SyntheticNodeSingleObjectTestResultsData syntheticNodeSingleObjectTestResultsData = new SyntheticNodeSingleObjectTestResultsData(true);
            syntheticNodeSingleObjectTestResultsData.PageMetric = waterfallMetric;
            // The last push attempt time is shifted by the node-to-server offset from the current
            // configuration snapshot.
            syntheticNodeSingleObjectTestResultsData.ActualRuntime = AdjustTimestampViaNodeToServerOffset(observer.LastPushAttemptTimestampUtc, _syntheticNodeConfigurationData.SpanNodeToServerOffset);
            syntheticNodeSingleObjectTestResultsData.ActualRuntimeForSNAPIRT = observer.ActualRuntimeForSNAPIRT;
            syntheticNodeSingleObjectTestResultsData.ReportWindowTime = observer.ApiDataReportWindow;
            syntheticNodeSingleObjectTestResultsData.SyntheticLocationId = observer.ApiDataSyntheticLocationId;
            syntheticNodeSingleObjectTestResultsData.TotalTimeMSec = waterfallMetric.LoadTimeMSecNormalizedFull;

            Results results = new Results();
            results.MonitorTypeValue = AvailableMonitorType.WEB;
            results.Timestamp = observer.LastPushAttemptTimestampUtc;
            results.TestId = observer.ApiDataTestId;
            results.ResultsData = syntheticNodeSingleObjectTestResultsData;

            // Alert checks run only when the observer carries alert group items. They are limited
            // to WEB-type connections through the bit flags built below.
            if (0 < observer.CountApiAlertGroupItems) {
                SyntheticNodeTest syntheticNodeTest = new SyntheticNodeTest();
                AvailableMonitorType monitorType = AvailableMonitorType.WEB;

                // limit alerting checks to only those performed by 'monitorType' connections
                syntheticNodeTest.ListAlertGroupItems = observer.ListApiAlertGroupItems;
                syntheticNodeTest.MonitorTypeBitFlags = SyntheticNodeUtility.ConvertMonitorTypeToMonitorTypeBitFlags(monitorType);

                syntheticNodeSingleObjectTestResultsData.CheckAlerts(syntheticNodeTest, monitorType);
            }

            // Enqueued as a WEB result keyed by the observer's test id and last push attempt time.
            logServerResponseQueueJobPool.Enqueue(results);
        }

        public string MonitorName {
            get {
                return "api-real-time-summary-queue-job-pool";
            }
        }

        public string MonitorDescription {
            get {
                return "Displays the status of the ApiRealTimeSummaryQueueJobPool.";
            }
        }

        /// <summary>
        /// Always renders HTML showing the age and cache-size policies and the base pool's job and
        /// queue counts. The parameters argument is not read.
        /// </summary>
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext) {
            MonitorFormat monitorFormatForProcessor = MonitorFormat.Html;

            HtmlWriter htmlWriter = new HtmlWriter();

            htmlWriter.Append(MonitorQuerySingleton.GetMonitorResultsTitle(monitorFormatForProcessor, MonitorName));
            htmlWriter.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(monitorFormatForProcessor));

            htmlWriter.TableKeyValueRecord("Max-Test-Results-Age-Sec", _maxResultsAgeSec);
            htmlWriter.TableKeyValueRecord("Max-Test-Results-Cache-Size", _maxResultsCacheSize);

            htmlWriter.TableKeyValueRecord("Count-Jobs", base.CountJobs);
            htmlWriter.TableKeyValueRecord("Count-Queue", base.CountQueue);

            htmlWriter.TableEnd().BodyEndHtmlEnd();

            return htmlWriter.ToString();
        }

        #endregion

        #region Service-Jobs-Methods

        /// <summary>
        /// Cache file name example: index -1 gives
        /// api_real_time_summary_queue_job_pool_cache.dat.gz, and index 2 gives
        /// api_real_time_summary_queue_job_pool_cache.2.dat.gz. The parallel job count is the
        /// static value at construction time.
        /// </summary>
        protected ApiRealTimeSummaryQueueJobPool(int applicationIndex, INodePolicy2 nodePolicy, ILogger logger) : base(CacheFileVersion, -1 == applicationIndex ? CacheFileName : string.Format(CultureInfo.InvariantCulture, "{0}.{1}{2}", CacheFileNamePrefix, applicationIndex, CacheFileNameSuffix), FileUtility.DirectoryCache, _maxParallelJobsStatic) {
            // Read once here, so later changes to the cache-size parameter do not resize this
            // pool.
            MaxQueueSize = _maxResultsCacheSize; // new ApiRealTimeSummaryQueueJobPool 'MaxResultsCacheSize' policy

            NodePolicy = nodePolicy;
            InitializeSyntheticNodeConfigurationData();

            // nodePolicy must be non-null and implement INotifyPropertyChanged. The cast throws
            // otherwise, and the call just above has already dereferenced it.
            INotifyPropertyChanged inpc = (INotifyPropertyChanged)NodePolicy;
            inpc.PropertyChanged += NodePolicy_PropertyChanged;
            Log = logger;
        }
        
        public INodePolicy2 NodePolicy { get; }
        /// <summary>
        /// Rebuilds the shared configuration snapshot on any property change, whatever the property
        /// name.
        /// </summary>
        protected virtual void NodePolicy_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            InitializeSyntheticNodeConfigurationData();
        }

        /// <summary>
        /// Ages out recovered URLs on every work cycle, before the base pool dispatches jobs.
        /// </summary>
        protected override void DoWork() {
            CleanOldOkUrls();

            base.DoWork();
        }

        /// <summary>
        /// Returns the first queued item that is ready to push, or null. Items ready for removal
        /// are dropped (and posted to the log server). Items that are not ready go to the back of
        /// the queue. The first such item is remembered, and seeing it again means a full pass
        /// found nothing, which stops the loop. The chosen item gets its attempt count incremented
        /// with the shared timestamp.
        /// </summary>
        public override SyntheticNodeRealTimeApiDataObserver Dequeue() {
            SyntheticNodeRealTimeApiDataObserver nextItem = null;

            SyntheticNodeRealTimeApiDataObserver itemOld = null;
            SyntheticNodeRealTimeApiDataObserver itemCurrent = null;
            DateTime timestampUtc = DateTime.UtcNow;

            while (true) {
                itemCurrent = base.Dequeue();

                if (null == itemCurrent)
                    break;

                // A removed item is not put back, so it leaves the queue here. IsReadyForRemoval
                // has already posted it if needed.
                if (false == IsReadyForRemoval(timestampUtc, itemCurrent)) {
                    if (IsReadyForPushAttempt(timestampUtc, itemCurrent)) {
                        nextItem = itemCurrent;
                        nextItem.IncrementAttempts(timestampUtc);
                        break;
                    } else {
                        // Sending skipped items to the back lets later items be checked without
                        // losing the skipped ones.
                        base.Enqueue(itemCurrent, false);

                        // Example: the queue holds A and B, both waiting out a back-off. A is
                        // requeued and remembered, then B is requeued, then A returns and ends the
                        // pass with null.
                        if (null != itemOld) {
                            if (itemOld == itemCurrent)
                                break;
                        } else
                            itemOld = itemCurrent;
                    }
                }
            }

            return nextItem;
        }

        /// <summary>
        /// Wraps a result in a new observer using the current configuration snapshot. Returns false
        /// without queuing when the test has no real-time post URL or the API is disabled.
        /// </summary>
        public bool Enqueue(Results results, SyntheticNodeTest test) {
            bool result = false;

            if (test.HasApiPostUrlRealTime && false == _disableApi) {
                SyntheticNodeRealTimeApiDataObserver observer = new SyntheticNodeRealTimeApiDataObserver();
                observer.Update(results, test, _syntheticNodeConfigurationData);
                result = base.Enqueue(observer);
            }

            return result;
        }

        /// <summary>
        /// Applies a push outcome. On success or in test mode the item goes to the log server. On
        /// failure it is kept, unless it is due for removal, and it may be posted early for
        /// alerting. In every case the URL's division state is then updated using the item's last
        /// attempt time.
        /// </summary>
        internal void UpdateStatus(SyntheticNodeRealTimeApiDataObserver item, bool isSuccess) {
            string url = item.Url;
            DateTime timestampUtc = item.LastPushAttemptTimestampUtc;
            ApiRealTimeSummaryQueueJobPool.DivisionUrlTimestampCounters memory;
            int divisionId = item.ApiDataDivisionId;
            byte countPushAttemptsBeforeAlert = item.CountPushAttemptsBeforeAlert;
            ILogger logger = this.Log;

            // Post to Log-Server
            if (isSuccess || BaseJob.IsInTestMode)
                // Actual API has succeeded or running in test mode
                PostApiRealTimeSummaryToLogServer(item);
            else if (false == IsReadyForRemoval(timestampUtc, item)) {
                // A per-division attempts-before-alert value outside the FeederDivision limits
                // falls back to the service-level value. Example: 0 below the minimum becomes
                // _minAttemptsToPostToLogServer, default 3, so the third failed attempt posts to
                // the log server.
                if ((byte)FeederDivision.ApiPostUrlRealTimeNumOfAttemptsBeforeAlertLimits.Min > countPushAttemptsBeforeAlert || (byte)FeederDivision.ApiPostUrlRealTimeNumOfAttemptsBeforeAlertLimits.Max < countPushAttemptsBeforeAlert)
                    // from 'global' Service-node level
                    countPushAttemptsBeforeAlert = _minAttemptsToPostToLogServer;

                // Check if we need to post, usually this is a premature post that happened for alerting purpose (e.g. 2nd failed attempt)
                if (false == item.IsAlreadyPosted) {
                    // Posting here sets IsAlreadyPosted, so later failures and the eventual
                    // removal do not post the same item again.
                    if (item.CountPushAttempts >= countPushAttemptsBeforeAlert) {
                        PostApiRealTimeSummaryToLogServer(item);

                        if (null != logger)
                            logger.Info(string.Format("ApiRealTimeSummaryQueueJobPool.UpdateStatus(Post Api-Real-Time-Summary to log server after {0} attempts for alerting purpose due to post failure), div_id={1}, id={2}, m={3}, url={4}, last_push_attempt_time_stamp_utc={5}, count_push_attempts={6}", countPushAttemptsBeforeAlert, divisionId, item.ApiDataTestId, item.ApiDataMonitorType, url, DateTimeUtility.GetString(timestampUtc, DateTimeUtility.Format.DateTimeMivoriaDbWithMillisecondsSinceEpochUtc), item.CountPushAttempts));
                    }
                }

                // Push back in the queue
                Enqueue(item, false);
            }

            // Runs for successes and for removed items too, so the URL state reflects every
            // outcome.
            lock (_lockObject) {
                TryGetDivisionUrlTimestampCounters(divisionId, out memory);
                memory.UpdateStatus(url, isSuccess, timestampUtc);
            }
        }

        /// <summary>
        /// Asks the item whether it exceeded the age or attempt limits. If it did and it was not
        /// posted yet, it is posted to the log server. The decision is made under the lock, but the
        /// post happens after the lock is released.
        /// </summary>
        private static bool IsReadyForRemoval(DateTime utcNow, SyntheticNodeRealTimeApiDataObserver item) {
            bool result = false;
            bool postApiRealTimeSummaryToLogServer = false;

            // Both limits are read inside the lock so that the decision and the IsAlreadyPosted
            // check come from one consistent moment.
            lock (_lockObject) {
                result = item.IsReadyForRemoval(utcNow, _maxResultsAgeSec, _maxAttempts);
                postApiRealTimeSummaryToLogServer = result && false == item.IsAlreadyPosted;
            }

            // Call PostToLogServer(s)
            // Note: we're outside of lock (_lockObject) so no chance of deadlock.
            if (postApiRealTimeSummaryToLogServer)
                PostApiRealTimeSummaryToLogServer(item);

            return result;
        }

        /// <summary>
        /// Delegates to SyntheticNodeTest.GetAdjustedTimestamp, with the arguments passed as (span,
        /// timestamp).
        /// </summary>
        private static DateTime AdjustTimestampViaNodeToServerOffset(DateTime timestamp, TimeSpan span) {
            return SyntheticNodeTest.GetAdjustedTimestamp(span, timestamp);
        }

        /// <summary>
        /// Sweeps every division's recovered URLs under the lock. LoggerTimer's counter counts the
        /// divisions that dropped entries. Timing is logged only when at least one URL was removed,
        /// with the total in the suffix.
        /// </summary>
        private void CleanOldOkUrls() {
            LoggerTimer loggerTimer = new LoggerTimer(Log, null);
            DateTime utcNow = loggerTimer.UtcStartTime;
            DivisionUrlTimestampCounters counter;
            int countToRemove = 0;

            // Holding the lock for the whole sweep keeps UpdateStatus and IsReadyForPushAttempt
            // from changing the dictionaries while they are enumerated.
            lock (_lockObject) {
                foreach (KeyValuePair<int, DivisionUrlTimestampCounters> kvp in _divisionUrlTimestampCounters) {
                    counter = kvp.Value;
                    if (counter.CleanOldOkUrls(utcNow, ref countToRemove))
                        ++loggerTimer.Counter;
                }
            }

            // Log now
            if (0 < loggerTimer.Counter) {
                loggerTimer.Suffix = string.Format(CultureInfo.InvariantCulture, "old-ok-urls-cleaned={0}", countToRemove);
                loggerTimer.Stop();
            }
        }

        /// <summary>
        /// Builds a complete new snapshot and then assigns the reference, so readers of the static
        /// field see either the old object or the new one, never a half-built one.
        /// </summary>
        private void InitializeSyntheticNodeConfigurationData() {
            lock (_lockObject) {
                // ASN 0 is stored as null, and other values are cast to int.
                SyntheticNodeConfigurationData syntheticNodeConfigurationData = new SyntheticNodeConfigurationData() {
                    SyntheticLocationId = (short)NodePolicy.Location,
                    SyntheticLocationName = NodePolicy.LocationName,
                    AsnValue = NodePolicy.AsnNumber == 0 ? (int?)null : (int)NodePolicy.AsnNumber,
                    Latitude = NodePolicy.GeoLocation.X,
                    Longitude = NodePolicy.GeoLocation.Y,
                    IspName = NodePolicy.IspName,
                    CityName = NodePolicy.City,
                    CountryName = NodePolicy.Country,
                    ContinentId = NodePolicy.ContinentId,
                    SpanNodeToServerOffset = NodePolicy.SpanNodeToServerOffset,
                };

                _syntheticNodeConfigurationData = syntheticNodeConfigurationData;
            }
        }

        /// <summary>
        /// An item with a null or empty URL is never ready, so Dequeue keeps requeuing it until the
        /// age or attempt limits remove it. Otherwise the division's URL state decides, under the
        /// lock.
        /// </summary>
        private bool IsReadyForPushAttempt(DateTime utcNow, SyntheticNodeRealTimeApiDataObserver item) {
            bool result = false;
            string url = item.Url;

            if (string.IsNullOrEmpty(url))
                result = false;
            else {
                DivisionUrlTimestampCounters memory;
                int divisionId = item.ApiDataDivisionId;

                lock (_lockObject) {
                    TryGetDivisionUrlTimestampCounters(divisionId, out memory);
                    result = memory.IsReadyForPushAttempt(utcNow, url, item);
                }
            }

            return result;
        }
        /// <summary>
        /// Always yields a container: a missing division gets a new empty one, which is stored and
        /// returned. The caller must hold _lockObject.
        /// </summary>
        private void TryGetDivisionUrlTimestampCounters(int divisionId, out DivisionUrlTimestampCounters divisionUrlTimestampCounters) {
            if (!_divisionUrlTimestampCounters.TryGetValue(divisionId, out divisionUrlTimestampCounters)) {
                divisionUrlTimestampCounters = new DivisionUrlTimestampCounters(divisionId);
                _divisionUrlTimestampCounters.Add(divisionId, divisionUrlTimestampCounters);
            }
        }

        #endregion
    }
}
