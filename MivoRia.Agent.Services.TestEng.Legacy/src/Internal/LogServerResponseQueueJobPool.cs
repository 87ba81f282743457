/*
 * Queues synthetic test results for upload to the Log-Server on top of
 * ResultsResponseQueueJobPool, and holds the settings for that work in static fields.
 * AddParameters registers config parameters whose OnSetValue handlers write those static fields.
 * Init then builds the single instance, which reads the parallel-job count and the cache size at
 * that moment. So parameters should be applied before Init for those two values to shape the pool.
 * Both Enqueue overloads reset a flag on every result before handing it to the base queue.
 * GetMonitorResults renders the current limits and counts as an HTML key-value table.
 */
using MivoRia.Hawk.Synthetic.Library;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal;

using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.MicroserviceProcess.Messaging;
using MivoRia.Agent.Services.Messages;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using System.IO.Abstractions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;
using System.Linq;

internal class LogServerResponseQueueJobPool : ResultsResponseQueueJobPool<LogServerResponseJob>, IMonitorQuery
{
    #region Static Constants:
    /// <summary>
    /// Parameter keys, descriptions and defaults that AddParameters turns into ConfigParameter
    /// entries; each boolean default also seeds the matching static field below.
    /// </summary>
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
    private const string ParameterMaxCommEngResponseWaitSec = "LogServerResponseMaxCommEngResponseWaitSec";
    private const string ParameterMaxCommEngResponseWaitSecDescription = "Specifies the maximum number of seconds the LogServerResponseJob objects will wait for a response from the Harmony CommEng before requeuing test results for retry.";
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
    /// <summary>
    /// Prefix and suffix are kept apart so the constructor can put an application index between
    /// them. CacheFileName is the form used when there is no index.
    /// </summary>
    private const string CacheFileNamePrefix = "log_server_response_queue_job_pool_cache";
    private const string CacheFileNameSuffix = ".dat.gz";
    private const string CacheFileName = CacheFileNamePrefix + CacheFileNameSuffix;
    /// <summary>
    /// Handed to the base pool together with the cache file name and directory.
    /// </summary>
    private const byte CacheFileVersion = 1;
    #endregion

    #region Per-Instance Static Fields:
    /// <summary>
    /// Null until Init succeeds, and it is written only inside Init under _lockObject. Callers of
    /// Instance before Init get null.
    /// </summary>
    private static LogServerResponseQueueJobPool _instance;
    public static LogServerResponseQueueJobPool Instance => _instance;
    #endregion

    #region Static Fields:
    /// <summary>
    /// Range handed to the CommEng wait parameter: 45 seconds by default, 5 to 300.
    /// MaxCommEngResponseWaitSec starts at this default until the handler runs.
    /// </summary>
    private static readonly ConfigParameterIntegerLimits ParameterMaxCommEngResponseWaitSecLimits = new ConfigParameterIntegerLimits(
        defaultValue: 45,
        minValue: 5,
        maxValue: 300
    );
    /// <summary>
    /// Starts true, the same as ParameterGzipScheduledTestResultsDefault. Besides the public
    /// setter, the gzip parameter handler writes it, and that parameter is registered for browser
    /// and regular instances alike.
    /// </summary>
    public static bool GzipScheduledTestResults { get; set; } = true;
    /// <summary>
    /// Range for the parallel-job count: default 1, from 1 to 10. The value is read once, in the
    /// constructor's base call.
    /// </summary>
    private static readonly ConfigParameterIntegerLimits ParameterMaxParallelJobsLimits = new ConfigParameterIntegerLimits(
        defaultValue: 1,
        minValue: 1,
        maxValue: 10
    );
    /// <summary>
    /// The chosen value is kept as a Seconds in _maxTestResultsAge and reaches the base pool
    /// through the MaxTestResultsAge override.
    /// </summary>
    private static readonly ConfigParameterIntegerLimits ParameterMaxTestResultsAgeSecLimits = new ConfigParameterIntegerLimits(
        defaultValue: 3600,      // 1 hour.
        minValue: 300,        // 5 minutes.
        maxValue: 86400       // 1 day.
    );
    /// <summary>
    /// Range for the queue limit. The constructor copies the current value into MaxQueueSize: 10000
    /// by default, and anywhere from 1000 to 100000.
    /// </summary>
    private static readonly ConfigParameterIntegerLimits ParameterMaxTestResultsCacheSizeLimits = new ConfigParameterIntegerLimits(
        defaultValue: 10000,
        minValue: 1000,
        maxValue: 100000
    );
    private static readonly ConfigParameterIntegerLimits ParameterMaxWaterfallsLimits = new ConfigParameterIntegerLimits(
        defaultValue: 20,
        minValue: 1,
        maxValue: 100
    );

    /// <summary>
    /// These flags start at their defaults and, in the shown code, change only through the
    /// OnSetValue handlers wired in AddParameters. In a browser instance the first three are never
    /// registered, so they keep their defaults.
    /// </summary>
    private static bool _allowMultipleResponses = ParameterAllowMultipleResponsesDefault;
    private static bool _doHexDumpForSingleWaterfallResults = ParameterDoHexDumpForSingleWaterfallResultDefault;
    private static bool _doHexDumpForMultipleWaterfallResults = ParameterDoHexDumpForMultipleWaterfallResultDefault;
    private static bool _retryAllFailures = ParameterRetryAllFailuresDefault;

    /// <summary>
    /// Guards only the check-and-create step in Init. The parameter handlers write the static
    /// fields without taking this lock.
    /// </summary>
    private static object _lockObject = new object();
    /// <summary>
    /// The parallel-job and cache-size handlers only overwrite these fields. An instance that
    /// already exists keeps the values it was built with.
    /// </summary>
    private static int _maxParallelJobsStatic = ParameterMaxParallelJobsLimits.DefaultInt;
    /// <summary>
    /// Read through MaxTestResultsAge each time the property is used, so a later handler update
    /// shows on the next read.
    /// </summary>
    private static Seconds _maxTestResultsAge = new Seconds(ParameterMaxTestResultsAgeSecLimits.DefaultInt);
    private static int _maxTestResultsCacheSize = ParameterMaxTestResultsCacheSizeLimits.DefaultInt;
    private static int _maxWaterfalls = ParameterMaxWaterfallsLimits.DefaultInt;
    #endregion

    #region Per-Instance Fields And Properties:
    #region Interface IMonitorQuery: 
    /// <summary>
    /// Key under which the pool is added to MonitorQuerySingleton in Init; GetMonitorResults also
    /// uses it as the page title.
    /// </summary>
    public string MonitorName => "log-server-response-queue-job-pool";
    public string MonitorDescription => "Displays the status of the LogServerResponseQueueJobPool.";
    #endregion
    /// <summary>
    /// Private setter, so this changes only through the CommEng wait parameter handler.
    /// </summary>
    public static int MaxCommEngResponseWaitSec { get; private set; } = ParameterMaxCommEngResponseWaitSecLimits.DefaultInt;
    /// <summary>
    /// Supplies the age limit the base class works with, backed by the static field so one setting
    /// covers the instance.
    /// </summary>
    protected override Seconds MaxTestResultsAge => _maxTestResultsAge;
    public IDynamicResponseMessagingGateway DynamicResponseMessagingGateway { get; }
    public IRequestContentMessageFactory RequestContentMessageFactory { get; }
    public IAgentLoggerFactory AgentLoggerFactory { get; }
    public static bool AllowMultipleResponses => _allowMultipleResponses;
    public static bool DoHexDumpForSingleWaterfallResults => _doHexDumpForSingleWaterfallResults;
    public static bool DoHexDumpForMultipleWaterfallResults => _doHexDumpForMultipleWaterfallResults;
    public static int MaxParallelJobsStatic => _maxParallelJobsStatic;
    /// <summary>
    /// Converts the stored Seconds back to an int for callers that want a plain number, for example
    /// 3600 for the default hour.
    /// </summary>
    public static int MaxTestResultsAgeSec => (int)_maxTestResultsAge;
    public static int MaxTestResultsCacheSize => _maxTestResultsCacheSize;
    public static int MaxWaterfalls => _maxWaterfalls;
    public static bool RetryAllFailures => _retryAllFailures;
    #endregion

    #region Constructors And Destructor:
    /// <summary>
    /// Protected, so the usual path to an instance is Init. The cache file name depends on
    /// applicationIndex: -1 gives "log_server_response_queue_job_pool_cache.dat.gz", while 3 gives
    /// "log_server_response_queue_job_pool_cache.3.dat.gz". That way separate application indexes
    /// keep separate cache files in FileUtility.DirectoryCache. The parallel-job count passed to
    /// the base is the static value current at this call.
    /// </summary>
    protected LogServerResponseQueueJobPool(int applicationIndex,
                                            Interfaces.INotifyNetworkOutage notifyNetworkOutage,
                                            IDynamicResponseMessagingGateway dynamicResponseMessagingGateway,
                                            IRequestContentMessageFactory requestContentMessageFactory,
                                            ILogger logger,
                                            IAgentLoggerFactory agentLoggerFactory)
        : base(CacheFileVersion,
               (-1 == applicationIndex)
                 ? CacheFileName
                 : string.Format(CultureInfo.InvariantCulture, "{0}.{1}{2}", CacheFileNamePrefix, applicationIndex, CacheFileNameSuffix),
               MivoRia.Common.Core.IO.FileUtility.DirectoryCache,
               _maxParallelJobsStatic,
               notifyNetworkOutage)
    {
        // Queue limit taken from the static cache size at construction, for example 10000 unless
        // the parameter was set first.
        MaxQueueSize = _maxTestResultsCacheSize;
        DynamicResponseMessagingGateway = dynamicResponseMessagingGateway;
        RequestContentMessageFactory = requestContentMessageFactory;
        // Log is assigned here rather than through the base constructor, so it is not yet set
        // while the base constructor runs.
        Log = logger;
        AgentLoggerFactory = agentLoggerFactory;
    }
    /// <summary>
    /// Registers ten parameters. Age, cache size, gzip and retry-all-failures are registered for
    /// every instance. The other six are registered only when isBrowserInstance is false, so in a
    /// browser instance those settings stay at their defaults. Each parameter has its handler
    /// attached before it is added to the container.
    /// </summary>
    public static void AddParameters(ConfigParameterContainer parameters, bool isBrowserInstance)
    {
        // One variable is reused for every block. Each block finishes with the container before
        // the next assignment.
        ConfigParameter parameter;
        
        {
            parameter = new ConfigParameter(ParameterMaxTestResultsAgeSec,
                                            ParameterMaxTestResultsAgeSecDescription,
                                            ParameterMaxTestResultsAgeSecLimits);
            parameter.OnSetValue += new EventHandler(param_OnSetValueMaxTestResultsAgeSec);
            parameters.Add(parameter);
        }
        {
            parameter = new ConfigParameter(ParameterMaxTestResultsCacheSize,
                                            ParameterMaxTestResultsCacheSizeDescription,
                                            ParameterMaxTestResultsCacheSizeLimits);
            parameter.OnSetValue += new EventHandler(param_OnSetValueMaxTestResultsCacheSize);
            parameters.Add(parameter);
        }
        // The remaining non-browser blocks follow the same pattern. Each one has its own guard, so
        // blocks can be moved or removed independently.
        if (!isBrowserInstance)
        {
            parameter = new ConfigParameter(ParameterAllowMultipleResponses,
                                            ParameterAllowMultipleResponsesDescription,
                                            ParameterAllowMultipleResponsesDefault);
            // The lambda casts sender to ConfigParameter, so it relies on being raised by the
            // parameter it was attached to.
            parameter.OnSetValue += new EventHandler((sender, e) => { _allowMultipleResponses = ((ConfigParameter)sender).ValueBool; });
            parameters.Add(parameter);
        }
        if (!isBrowserInstance)
        {
            parameter = new ConfigParameter(ParameterDoHexDumpForSingleWaterfallResult,
                                            ParameterDoHexDumpForSingleWaterfallResultDescription,
                                            ParameterDoHexDumpForSingleWaterfallResultDefault);
            parameter.OnSetValue += new EventHandler((sender, e) => { _doHexDumpForSingleWaterfallResults = ((ConfigParameter)sender).ValueBool; });
            parameters.Add(parameter);
        }
        if (!isBrowserInstance)
        {
            parameter = new ConfigParameter(ParameterDoHexDumpForMultipleWaterfallResult,
                                            ParameterDoHexDumpForMultipleWaterfallResultDescription,
                                            ParameterDoHexDumpForMultipleWaterfallResultDefault);
            parameter.OnSetValue += new EventHandler((sender, e) => { _doHexDumpForMultipleWaterfallResults = ((ConfigParameter)sender).ValueBool; });
            parameters.Add(parameter);
        }
        if (!isBrowserInstance)
        {
            parameter = new ConfigParameter(ParameterMaxCommEngResponseWaitSec,
                                            ParameterMaxCommEngResponseWaitSecDescription,
                                            ParameterMaxCommEngResponseWaitSecLimits);
            // Writes through the private setter of the public static property.
            parameter.OnSetValue += new EventHandler((sender, e) => { MaxCommEngResponseWaitSec = ((ConfigParameter)sender).ValueInt; });
            parameters.Add(parameter);
        }
        if (!isBrowserInstance)
        {
            parameter = new ConfigParameter(ParameterMaxParallelJobs,
                                            ParameterMaxParallelJobsDescription,
                                            ParameterMaxParallelJobsLimits);
            parameter.OnSetValue += new EventHandler(param_OnSetValueMaxParallelJobs);
            parameters.Add(parameter);
        }
        if (!isBrowserInstance)
        {
            parameter = new ConfigParameter(ParameterMaxWaterfalls,
                                            ParameterMaxWaterfallsDescription,
                                            ParameterMaxWaterfallsLimits);
            parameter.OnSetValue += new EventHandler((sender, e) => { _maxWaterfalls = ((ConfigParameter)sender).ValueInt; });
            parameters.Add(parameter);
        }
        {
            parameter = new ConfigParameter(ParameterGzipScheduledTestResults,
                                            ParameterGzipScheduledTestResultsDescription,
                                            ParameterGzipScheduledTestResultsDefault);
            parameter.OnSetValue += new EventHandler((sender, e) => { GzipScheduledTestResults = ((ConfigParameter)sender).ValueBool; });
            parameters.Add(parameter);
        }
        // Common to both regular and browser instances.
        {
            parameter = new ConfigParameter(ParameterRetryAllFailures,
                                            ParameterRetryAllFailuresDescription,
                                            ParameterRetryAllFailuresDefault);
            parameter.OnSetValue += new EventHandler(param_OnSetValueRetryAllFailures);
            parameters.Add(parameter);
        }
    }
    /// <summary>
    /// Convenience overload that passes -1, which selects the cache file name with no application
    /// index.
    /// </summary>
    public static LogServerResponseQueueJobPool Init(Interfaces.INotifyNetworkOutage notifyNetworkOutage = null,
                                                     IDynamicResponseMessagingGateway dynamicResponseMessagingGateway = null,
                                                     IRequestContentMessageFactory requestContentMessageFactory = null,
                                                     ILogger logger = default,
                                                     IAgentLoggerFactory agentLoggerFactory = default)
        => Init(-1, notifyNetworkOutage, dynamicResponseMessagingGateway, requestContentMessageFactory, logger, agentLoggerFactory);

    /// <summary>
    /// Creates the instance at most once per process. A second call throws
    /// InvalidOperationException, even with a different applicationIndex or different dependencies.
    /// Creation and monitor registration both happen inside the lock, so two racing callers cannot
    /// both construct a pool.
    /// </summary>
    public static LogServerResponseQueueJobPool Init(int applicationIndex,
                                                     Interfaces.INotifyNetworkOutage notifyNetworkOutage = null,
                                                     IDynamicResponseMessagingGateway dynamicResponseMessagingGateway = null,
                                                     IRequestContentMessageFactory requestContentMessageFactory = null,
                                                     ILogger logger = default,
                                                     IAgentLoggerFactory agentLoggerFactory = default)

    {
        lock (_lockObject)
        {
            if (null == _instance)
            {
                _instance = new LogServerResponseQueueJobPool(applicationIndex,
                                                              notifyNetworkOutage,
                                                              dynamicResponseMessagingGateway,
                                                              requestContentMessageFactory,
                                                              logger,
                                                              agentLoggerFactory);
                // Adding the pool to MonitorQuerySingleton is what makes GetMonitorResults
                // reachable by monitor name.
                MonitorQuerySingleton.Instance.Add(_instance);
            }
            else
            {
                throw new System.InvalidOperationException($"The '{nameof(LogServerResponseQueueJobPool)}' has already been initialized.");
            }
        }
        // Reached only on the branch that just created the instance, because the other branch
        // throws.
        return _instance;
    }
    /// <summary>
    /// Resets the flag through SetMivoRiaFlag with the default value before the item is queued;
    /// both Enqueue overloads call this.
    /// </summary>
    static void MarkReadyForWebhookHandling(MivoRia.Hawk.Common.BackEndDataObjects.Common.Results item)
    {
        BaseResultsJob.SetMivoRiaFlag(item, default);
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
        // The int value is widened to long for the Seconds constructor, so a setting of 3600
        // becomes Seconds(3600).
        _maxTestResultsAge = new Seconds((long)((ConfigParameter)sender).ValueInt);
    }
    private static void param_OnSetValueRetryAllFailures(object sender, EventArgs e)
    {
        _retryAllFailures = ((ConfigParameter)sender).ValueBool;
    }
    #endregion

    #region Public Methods:
    /// <summary>
    /// The flag is reset before base.Enqueue, so the item reaches the queue already reset. The
    /// return value is whatever the base reports.
    /// </summary>
    public override bool Enqueue(Hawk.Common.BackEndDataObjects.Common.Results item, bool doResume)
    {
        MarkReadyForWebhookHandling(item);
        return base.Enqueue(item, doResume);
    }
    /// <summary>
    /// Every item in the list is reset first, even if the base then takes fewer of them. A null
    /// list fails in the foreach before the base is reached.
    /// </summary>
    public override int Enqueue(System.Collections.Generic.IList<Hawk.Common.BackEndDataObjects.Common.Results> listItems, bool doResume)
    {
        foreach (Hawk.Common.BackEndDataObjects.Common.Results item in listItems)
        {
            MarkReadyForWebhookHandling(item);
        }
        return base.Enqueue(listItems, doResume);
    }
    /// <summary>
    /// Both arguments are ignored, and the output is always HTML. The page shows four rows: the age
    /// and cache-size limits from the static fields, then CountJobs and CountQueue from the base
    /// pool.
    /// </summary>
    public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
    {
        HtmlWriter html = new HtmlWriter();
        // The format is fixed, so the title and header helpers are always asked for their HTML
        // form.
        MonitorFormat monitorFormat = MonitorFormat.Html;

        html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(monitorFormat, MonitorName));
        html.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(monitorFormat));

        html.TableKeyValueRecord("Max-Test-Results-Age-Sec", _maxTestResultsAge);
        html.TableKeyValueRecord("Max-Test-Results-Cache-Size", _maxTestResultsCacheSize);
        html.TableKeyValueRecord("Count-Jobs", CountJobs);
        html.TableKeyValueRecord("Count-Queue", CountQueue);

        // Closes the key-value table and the page before the builder is turned into the returned
        // string.
        html.TableEnd()
            .BodyEndHtmlEnd();

        return html.ToString();
    }
    #endregion
}
