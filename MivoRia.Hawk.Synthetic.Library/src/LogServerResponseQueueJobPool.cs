/*
 * Queues test results for the log server on top of ResultsResponseQueueJobPool, and exposes its
 * settings and queue counts as a monitor. The settings live in static fields that ConfigParameter
 * OnSetValue handlers, registered in AddParameters, update. The constructor copies the
 * parallel-job count and cache size into the base pool, so those values must be set before Init
 * for this instance to use them. Init creates the one instance and registers it with the monitor
 * singleton. Each Enqueue override clears a flag on every result through
 * BaseResultsJob.SetMivoRiaFlag and then hands the results to the base queue.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// The class implements IMonitorQuery so MonitorQuerySingleton can ask it for a status report
    /// by its MonitorName.
    /// </summary>
    public class LogServerResponseQueueJobPool : ResultsResponseQueueJobPool<LogServerResponseJob>, IMonitorQuery
    {
        // Parameter Names
        // - Limits
        private const string ParameterAllowMultipleResponses = "LogServerResponseAllowMultipleResponses";
        private const string ParameterAllowMultipleResponsesDescription = "If set, it'll allow the sending of multiple 'Result' objects to the 'LogServer' in a single post.<br/>For instant-test results, those are still to be sent to the 'CaptureServer' one at a time.";
        private const bool ParameterAllowMultipleResponsesDefault = true;
        private const string ParameterDoHexDumpForSingleWaterfallResult = "LogServerResponseDoHexDumpForSingleWaterfall";
        private const string ParameterDoHexDumpForSingleWaterfallResultDescription = "If set, enable hex dump of single waterfall result to log file";
        private const bool ParameterDoHexDumpForSingleWaterfallResultDefault = false;
        private const string ParameterDoHexDumpForMultipleWaterfallResult = "LogServerResponseDoHexDumpForMultipleWaterfall";
        private const string ParameterDoHexDumpForMultipleWaterfallResultDescription = "If set, enable hex dump of multiple waterfall result to log file";
        private const bool ParameterDoHexDumpForMultipleWaterfallResultDefault = false;
        private const string ParameterGzipScheduledTestResults = "LogServerResponseGzipScheduledTestResults";
        private const string ParameterGzipScheduledTestResultsDescription = "If set, uploading synthetic data to Log server in GZIP compressed format, default is enabled";
        private const bool ParameterGzipScheduledTestResultsDefault = true;
        private const string ParameterMaxParallelJobs = "LogServerResponseMaxParallelJobs";
        private const string ParameterMaxParallelJobsDescription = "Specifies the max-#-of-parallel jobs for handling Log-Server responses.";
        private const string ParameterMaxTestResultsAgeSec = "LogServerResponseMaxTestResultsAgeSec";
        private const string ParameterMaxTestResultsAgeSecDescription = "Specifies the max-#-of-seconds old a test-result can be before no longer bother trying to send the results to the Log-Server.";
        private const string ParameterMaxTestResultsCacheSize = "LogServerResponseMaxTestResultsCacheSize";
        private const string ParameterMaxTestResultsCacheSizeDescription = "Specifies the max-#-of-test-results that can be cached before the oldest test-results start getting dropped from the cache, no longer attempting to send the test-results to the Log-Server.";
        private const string ParameterMaxWaterfalls = "LogServerResponseMaxWaterfalls";
        private const string ParameterMaxWaterfallsDescription = "Specifies the max-#-of-parallel jobs for handling Log-Server responses.";
        private const string ParameterRetryAllFailures = "LogServerResponseRetryAllFailures";
        private const string ParameterRetryAllFailuresDescription = "If set, re-queue any failures (not just WinHttp request failures) when sending data to the Log-Server.<br/>This is useful in the case the Log-Server is still running, but cannot log any test-results (due to IO or possible Feeder failures).";
        private const bool ParameterRetryAllFailuresDefault = true;
        private const string CacheFileNamePrefix = "log_server_response_queue_job_pool_cache";
        private const string CacheFileNameSuffix = ".dat.gz";
        /// <summary>
        /// This is the prefix and the suffix joined with no separator, giving
        /// "log_server_response_queue_job_pool_cache.dat.gz". The constructor uses it only when the
        /// application index is -1.
        /// </summary>
        private const string CacheFileName = "log_server_response_queue_job_pool_cache" + ".dat.gz";
        // Cache File-Version.
        private const byte CacheFileVersion = 1;
        // Parameter Limits
        private static readonly ConfigParameterIntegerLimits ParameterMaxParallelJobsLimits = new ConfigParameterIntegerLimits(1, 1, 10);
        private static readonly ConfigParameterIntegerLimits ParameterMaxTestResultsAgeSecLimits = new ConfigParameterIntegerLimits(3600, 300, 24 * 3600); // 1 hour, 5 minutes, or 24 hours
        private static readonly ConfigParameterIntegerLimits ParameterMaxTestResultsCacheSizeLimits = new ConfigParameterIntegerLimits(10000, 1000, 100000); // 10K queue is about 75 MB or so; 100K queue is about 1/2 GB, taking up to 5 seconds to load.
        /// <summary>
        /// The waterfall count defaults to 20 and ranges from 1 to 100.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxWaterfallsLimits = new ConfigParameterIntegerLimits(20, 1, 100);

        // Parameter Values.
        private static bool _allowMultipleResponses = true;
        private static bool _doHexDumpForSingleWaterfallResults = false;
        private static bool _doHexDumpForMultipleWaterfallResults = false;
        private static bool _retryAllFailures = true;
        /// <summary>
        /// This object guards only the check-and-create step in Init.
        /// </summary>
        private static object _lockObject = new object();
        private static LogServerResponseQueueJobPool _instance = null;
        /// <summary>
        /// The constructor reads this value once and passes it to the base pool. This code does not
        /// pass a later parameter change to an instance that already exists.
        /// </summary>
        private static int _maxParallelJobsStatic = ParameterMaxParallelJobsLimits.DefaultInt;
        private static Seconds _maxTestResultsAge = new Seconds(ParameterMaxTestResultsAgeSecLimits.DefaultInt);
        /// <summary>
        /// The constructor copies this value into MaxQueueSize once. A later change only updates
        /// the static field and the monitor report.
        /// </summary>
        private static int _maxTestResultsCacheSize = ParameterMaxTestResultsCacheSizeLimits.DefaultInt;
        private static int _maxWaterfalls = ParameterMaxWaterfallsLimits.DefaultInt;

        // Public Properties.
        public static LogServerResponseQueueJobPool Instance => _instance;
        public static bool AllowMultipleResponses => _allowMultipleResponses;
        public static bool DoHexDumpForSingleWaterfallResults => _doHexDumpForSingleWaterfallResults;
        public static bool DoHexDumpForMultipleWaterfallResults => _doHexDumpForMultipleWaterfallResults;
        public static int MaxParallelJobsStatic => _maxParallelJobsStatic;
        /// <summary>
        /// The Seconds value is cast to long and then to int. The largest allowed value, 86400,
        /// fits in an int.
        /// </summary>
        public static int MaxTestResultsAgeSec => (int)(long)_maxTestResultsAge;
        public static int MaxTestResultsCacheSize => _maxTestResultsCacheSize;
        public static int MaxWaterfalls => _maxWaterfalls;
        public static bool RetryAllFailures => _retryAllFailures;
        // Base-Class Parameter-Value Access Properties.
        protected override Seconds MaxTestResultsAge => _maxTestResultsAge;

        // IMonitorQuery Implementation.
        public string MonitorName => "log-server-response-queue-job-pool";
        public string MonitorDescription => "Displays the status of the LogServerResponseQueueJobPool.";

        /// <summary>
        /// The constructor is protected, so instances are created only through Init or a subclass.
        /// An index of -1 picks the shared cache file name. Any other index adds the index to the
        /// name, so index 2 gives "log_server_response_queue_job_pool_cache.2.dat.gz", and each
        /// application gets its own file in FileUtility.DirectoryCache.
        /// </summary>
        protected LogServerResponseQueueJobPool(int applicationIndex, INotifyNetworkOutage notifyNetworkOutage)
            : base(CacheFileVersion, (-1 == applicationIndex) ? CacheFileName : string.Format(CultureInfo.InvariantCulture, "{0}.{1}{2}", CacheFileNamePrefix, applicationIndex, CacheFileNameSuffix), FileUtility.DirectoryCache, _maxParallelJobsStatic, notifyNetworkOutage)
        {
            // The queue limit comes from the static value that is current at construction time.
            MaxQueueSize = _maxTestResultsCacheSize;
        }
        /// <summary>
        /// The age, cache-size, gzip and retry parameters are registered for every instance. For a
        /// browser instance, the multiple-response, hex-dump, parallel-job and waterfall parameters
        /// are not registered, so their static fields keep their defaults.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isBrowserInstance)
        {
            var param = new ConfigParameter(ParameterMaxTestResultsAgeSec, ParameterMaxTestResultsAgeSecDescription, ParameterMaxTestResultsAgeSecLimits);
            param.OnSetValue += param_OnSetValueMaxTestResultsAgeSec;
            parameters.Add(param);

            param = new ConfigParameter(ParameterMaxTestResultsCacheSize, ParameterMaxTestResultsCacheSizeDescription, ParameterMaxTestResultsCacheSizeLimits);
            param.OnSetValue += param_OnSetValueMaxTestResultsCacheSize;
            parameters.Add(param);

            if (!isBrowserInstance) {
                param = new ConfigParameter(ParameterAllowMultipleResponses, ParameterAllowMultipleResponsesDescription, ParameterAllowMultipleResponsesDefault);
                // Each handler casts the sender to ConfigParameter and copies its value into the
                // matching static field, so the new value is seen on the next read.
                param.OnSetValue += (sender, e) => _allowMultipleResponses = ((ConfigParameter)sender).ValueBool;
                parameters.Add(param);
                param = new ConfigParameter(ParameterDoHexDumpForSingleWaterfallResult, ParameterDoHexDumpForSingleWaterfallResultDescription, ParameterDoHexDumpForSingleWaterfallResultDefault);
                param.OnSetValue += (sender, e) => _doHexDumpForSingleWaterfallResults = ((ConfigParameter)sender).ValueBool;
                parameters.Add(param);
                param = new ConfigParameter(ParameterDoHexDumpForMultipleWaterfallResult, ParameterDoHexDumpForMultipleWaterfallResultDescription, ParameterDoHexDumpForMultipleWaterfallResultDefault);
                param.OnSetValue += (sender, e) => _doHexDumpForMultipleWaterfallResults = ((ConfigParameter)sender).ValueBool;
                parameters.Add(param);

                param = new ConfigParameter(ParameterMaxParallelJobs, ParameterMaxParallelJobsDescription, ParameterMaxParallelJobsLimits);
                param.OnSetValue += param_OnSetValueMaxParallelJobs;
                parameters.Add(param);

                param = new ConfigParameter(ParameterMaxWaterfalls, ParameterMaxWaterfallsDescription, ParameterMaxWaterfallsLimits);
                param.OnSetValue += (sender, e) => _maxWaterfalls = ((ConfigParameter)sender).ValueInt;
                parameters.Add(param);
            }
            param = new ConfigParameter(ParameterGzipScheduledTestResults, ParameterGzipScheduledTestResultsDescription, ParameterGzipScheduledTestResultsDefault);
            // GzipScheduledTestResults has a public setter, so this parameter and direct code
            // assignments both write the same property, and whichever runs last wins.
            param.OnSetValue += (sender, e) => GzipScheduledTestResults = ((ConfigParameter)sender).ValueBool;
            parameters.Add(param);
            param = new ConfigParameter(ParameterRetryAllFailures, ParameterRetryAllFailuresDescription, ParameterRetryAllFailuresDefault);
            param.OnSetValue += param_OnSetValueRetryAllFailures;
            parameters.Add(param);
        }
        /// <summary>
        /// With no index, the pool passes -1, which selects the shared cache file name.
        /// </summary>
        public static LogServerResponseQueueJobPool Init(INotifyNetworkOutage notifyNetworkOutage = null)
        {
            return Init(-1, notifyNetworkOutage);
        }
        public static LogServerResponseQueueJobPool Init(int applicationIndex, INotifyNetworkOutage notifyNetworkOutage = null)
        {
            // The null check and the creation happen under one lock, so two threads calling at the
            // same time cannot both create an instance. The second call throws instead.
            lock (_lockObject) {
                if (_instance != null) {
                    throw new InvalidOperationException("The 'LogServerResponseQueueJobPool' has already been initialized.");
                }
                _instance = new LogServerResponseQueueJobPool(applicationIndex, notifyNetworkOutage);
                // The monitor is registered only after construction finishes, so queries never
                // reach a partly built instance.
                MonitorQuerySingleton.Instance.Add(_instance);
            }
            return _instance;
        }
        private static void MarkReadyForWebhookHandling(Results item)
        {
            // Every result entering the queue gets this flag set to false before the base class
            // stores it.
            BaseResultsJob.SetMivoRiaFlag(item, false);
        }
        private static void param_OnSetValueMaxParallelJobs(object sender, EventArgs e)
        {
            _maxParallelJobsStatic = ((ConfigParameter)sender).ValueInt;
        }
        private static void param_OnSetValueMaxTestResultsCacheSize(object sender, EventArgs e)
        {
            _maxTestResultsCacheSize = ((ConfigParameter)sender).ValueInt;
        }
        private static void param_OnSetValueMaxTestResultsAgeSec(object sender, EventArgs e)
        {
            // The integer from the parameter is wrapped in Seconds, and the base class reads that
            // value through MaxTestResultsAge.
            _maxTestResultsAge = new Seconds(((ConfigParameter)sender).ValueInt);
        }
        private static void param_OnSetValueRetryAllFailures(object sender, EventArgs e)
        {
            _retryAllFailures = ((ConfigParameter)sender).ValueBool;
        }
        public static bool GzipScheduledTestResults { get; set; } = true;
        // Overriden Base-Class Methods.
        public override bool Enqueue(Results item, bool doResume)
        {
            MarkReadyForWebhookHandling(item);
            return base.Enqueue(item, doResume);
        }
        public override int Enqueue(IList<Results> listItems, bool doResume)
        {
            // Every item is flagged before the base class sees any of them. A null list would
            // throw at this foreach before anything is queued.
            foreach (var item in listItems) {
                MarkReadyForWebhookHandling(item);
            }
            // The base call's return value is passed straight back to the caller.
            return base.Enqueue(listItems, doResume);
        }
        // IMonitorQuery Implementation.
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            var html = new HtmlWriter();
            // The output format is fixed to Text, so the title and the key-value header are built
            // for text output even though an HtmlWriter collects them.
            var monitorFormat = MonitorFormat.Text;
            html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(monitorFormat, MonitorName));
            html.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(monitorFormat));
            // The age and cache size shown are the current static settings. These can differ from
            // what the instance was built with if the settings changed after Init.
            html.TableKeyValueRecord("Max-Test-Results-Age-Sec", _maxTestResultsAge);
            html.TableKeyValueRecord("Max-Test-Results-Cache-Size", _maxTestResultsCacheSize);
            // CountJobs and CountQueue come from the base pool and show its live job and queue
            // counts.
            html.TableKeyValueRecord("Count-Jobs", CountJobs);
            html.TableKeyValueRecord("Count-Queue", CountQueue);
            // The key-value table is closed first and then the body and document, so the string
            // returned below is a complete document.
            html.TableEnd()
                .BodyEndHtmlEnd();
            return html.ToString();
        }
    }
}
