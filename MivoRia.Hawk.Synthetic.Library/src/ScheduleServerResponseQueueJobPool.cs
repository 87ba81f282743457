/*
 * Holds the single process-wide queue of test results waiting for upload to the schedule server,
 * and exposes its settings and status. Init creates the instance once under a lock, names its
 * cache file after an optional application index, and registers it for monitor queries;
 * ScheduleServerResponseJob then reaches it through Instance. Three configuration parameters write
 * static fields through OnSetValue handlers. The constructor copies the current cache size and
 * parallel-job count into the new pool, while MaxTestResultsAge reads its static field on every
 * access. Network outage events toggle a flag so that HarmonyAgentUtility.NotifyNetworkOutage is
 * called once per outage, until the backoff period ends.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;
using MivoRia.Hawk.Synthetic.Library.Logging;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Hawk.Synthetic.Library.Utility;

namespace MivoRia.Hawk.Synthetic.Library
{
    public class ScheduleServerResponseQueueJobPool : ResultsResponseQueueJobPool<ScheduleServerResponseJob>,
                                                      IMonitorQuery
    {
        /// <summary>
        /// These limits bound the three parameters: parallel jobs from 1 to 2 with default 1,
        /// result age from 300 s to 86400 s with default 3600 s, and cache size from 1000 to 100000
        /// with default 10000.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxParallelJobsLimits = new ConfigParameterIntegerLimits(minValue: 1, defaultValue: 1, maxValue: 2);
        private static readonly ConfigParameterIntegerLimits ParameterMaxTestResultsAgeSecLimits = new ConfigParameterIntegerLimits(minValue: 300, defaultValue: 3600, maxValue: 24*60*60);
        private static readonly ConfigParameterIntegerLimits ParameterMaxTestResultsCacheSizeLimits = new ConfigParameterIntegerLimits(minValue: 1000, defaultValue: 10000, maxValue: 100000);

        private const string ParameterMaxParallelJobs = "ScheduleServerResponseMaxParallelJobs";
        private const string ParameterMaxParallelJobsDescription = "Specifies the max-#-of-parallel jobs for handling Schedule-Server responses.";
        private const string ParameterMaxTestResultsAgeSec = "ScheduleServerResponseMaxTestResultsAgeSec";
        private const string ParameterMaxTestResultsAgeSecDescription = "Specifies the max-#-of-seconds old a test-result can be before no longer bother trying to send the results to the Schedule-Server.";
        private const string ParameterMaxTestResultsCacheSize = "ScheduleServerResponseMaxTestResultsCacheSize";
        private const string ParameterMaxTestResultsCacheSizeDescription = "Specifies the max-#-of-test-results that can be cached before the oldest test-results start getting dropped from the cache, no longer attempting to send the test-results to the Schedule-Server.";

        /// <summary>
        /// The cache file lives under FileUtility.DirectoryCache; prefix and suffix are kept apart
        /// so an application index can be placed between them.
        /// </summary>
        private const string CacheFileNamePrefix = "schedule_server_response_queue_job_pool_cache";
        private const string CacheFileNameSuffix = ".dat.gz";
        private const string CacheFileName = CacheFileNamePrefix + CacheFileNameSuffix;
        private const byte CacheFileVersion = 1;

        private static object _lockObject = new object();
        private static ScheduleServerResponseQueueJobPool _instance;
        /// <summary>
        /// Static defaults stay in use until a parameter handler overwrites them; the parallel-job
        /// count and cache size reach the instance only if they are set before Init.
        /// </summary>
        private static int _maxParallelJobsStatic = ParameterMaxParallelJobsLimits.DefaultInt;
        private static int _maxTestResultsCacheSize = ParameterMaxTestResultsCacheSizeLimits.DefaultInt;
        private static Seconds _maxTestResultsAge = new Seconds(ParameterMaxTestResultsAgeSecLimits.DefaultInt); 

        /// <summary>
        /// True from the first outage notification until the backoff-expiry event, so repeated
        /// outage events do not send the notification again.
        /// </summary>
        private bool _isOutageNotifiedToHarmony;


        public static ScheduleServerResponseQueueJobPool Instance
        {
            get { return _instance; }
        }

        public static int MaxParallelJobsStatic
        {
            get { return _maxParallelJobsStatic; }
        }

        /// <summary>
        /// Read from the static field on each access, so a change to the age parameter also applies
        /// to the existing pool.
        /// </summary>
        protected override Seconds MaxTestResultsAge
        {
            get
            {
                return _maxTestResultsAge;
            }
        }

        public string MonitorName
        {
            get { return "schedule-server-response-queue-job-pool"; }
        }

        public string MonitorDescription
        {
            get { return "Displays the status of the ScheduleServerResponseListJobPool."; }
        }

        /// <summary>
        /// For example, applicationIndex -1 gives
        /// schedule_server_response_queue_job_pool_cache.dat.gz, and index 2 gives
        /// schedule_server_response_queue_job_pool_cache.2.dat.gz.
        /// </summary>
        protected ScheduleServerResponseQueueJobPool(int applicationIndex, INotifyNetworkOutage notifyNetworkOutage)
            : base(fileVersion: CacheFileVersion,
                   fileName: -1 == applicationIndex? CacheFileName: string.Format(CultureInfo.InvariantCulture, @"{0}.{1}{2}", CacheFileNamePrefix, applicationIndex, CacheFileNameSuffix),
                   directoryPath: FileUtility.DirectoryCache,
                   maxParallelJobs: _maxParallelJobsStatic,
                   notifyNetworkOutage: notifyNetworkOutage
                   )
        {
            // Set once from the static value; the cache-size handler later updates only the static
            // field.
            MaxQueueSize = _maxTestResultsCacheSize;


            if (notifyNetworkOutage != null)
            {
                // The handlers are attached only when an outage source is given; without one the
                // outage flag never changes.
                notifyNetworkOutage.NetworkOutageDetected += NotifyNetworkOutage_NetworkOutageDetected;
                notifyNetworkOutage.NetworkOutageBackoffTimeExpired += NotifyNetworkOutage_NetworkOutageBackoffTimeExpired;
            }
        }

        /// <summary>
        /// Registers the age and cache-size parameters for every instance kind. The parallel-job
        /// parameter is added only when isBrowserInstance is false, and otherwise the default of 1
        /// stays in place.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isBrowserInstance)
        {
            var param = new ConfigParameter(name: ParameterMaxTestResultsAgeSec, description: ParameterMaxTestResultsAgeSecDescription, limits: ParameterMaxTestResultsAgeSecLimits);
            param.OnSetValue += param_OnSetValueMaxTestResultsAgeSec;
            parameters.Add(param);

            param = new ConfigParameter(name: ParameterMaxTestResultsCacheSize, description: ParameterMaxTestResultsCacheSizeDescription, limits: ParameterMaxTestResultsCacheSizeLimits);
            param.OnSetValue += param_OnSetValueMaxTestResultsCacheSize;
            parameters.Add(param);

            if (!isBrowserInstance)
            {
                param = new ConfigParameter(name: ParameterMaxParallelJobs, description: ParameterMaxParallelJobsDescription, limits: ParameterMaxParallelJobsLimits);
                param.OnSetValue += param_OnSetValueMaxParallelJobs;
                parameters.Add(param);
            }
        }

        public static ScheduleServerResponseQueueJobPool Init(INotifyNetworkOutage notifyNetworkOutage = null)
        {
            return Init(applicationIndex: -1, notifyNetworkOutage: notifyNetworkOutage);
        }

        /// <summary>
        /// A second call with any index throws instead of replacing the instance, so Init belongs
        /// to start-up only.
        /// </summary>
        public static ScheduleServerResponseQueueJobPool Init(int applicationIndex, INotifyNetworkOutage notifyNetworkOutage = null)
        {
            lock (_lockObject)
            {
                if (_instance == null)
                {
                    _instance = new ScheduleServerResponseQueueJobPool(applicationIndex: applicationIndex, notifyNetworkOutage: notifyNetworkOutage);
                    // Registration happens inside the lock, and only for the newly created
                    // instance.
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new InvalidOperationException("The 'ScheduleServerResponseListJobPool' has already been initialized.");
                }
            }

            return _instance;
        }

        private static void param_OnSetValueMaxParallelJobs(object sender, EventArgs e)
        {
            var param = (ConfigParameter) sender;
            // Only the static field changes; a pool that is already built keeps the count it was
            // given at construction.
            _maxParallelJobsStatic = param.ValueInt;
        }

        private static void param_OnSetValueMaxTestResultsCacheSize(object sender, EventArgs e)
        {
            var param = (ConfigParameter) sender;
            _maxTestResultsCacheSize = param.ValueInt;
        }

        private static void param_OnSetValueMaxTestResultsAgeSec(object sender, EventArgs e)
        {
            var param = (ConfigParameter) sender;
            // Wrapped in Seconds and picked up by MaxTestResultsAge on its next read.
            _maxTestResultsAge = new Seconds(param.ValueInt);
        }

        /// <summary>
        /// Renders the configured age and cache size, plus the live job and queue counts, as an
        /// HTML key-value table.
        /// </summary>
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            var html = new HtmlWriter();

            var format = MonitorFormat.Html;
            html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorName));
            html.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(format));

            html.TableKeyValueRecord("Max-Test-Results-Age-Sec", _maxTestResultsAge);
            html.TableKeyValueRecord("Max-Test-Results-Cache-Size", _maxTestResultsCacheSize);
            html.TableKeyValueRecord("Count-Jobs", CountJobs);
            html.TableKeyValueRecord("Count-Queue", CountQueue);

            html.TableEnd().BodyEndHtmlEnd();

            var s = html.ToString();
            return s;
        }

        private void NotifyNetworkOutage_NetworkOutageDetected(object sender, EventArgs e)
        {
            try
            {
                if (!_isOutageNotifiedToHarmony)
                {
                    // The flag is set before notifying, so a failed notification is not tried
                    // again until the backoff-expiry event resets it.
                    _isOutageNotifiedToHarmony = true;
                    Log.From()
                    .NetworkOutageBegin("Sending Network Outage detected notification to Harmony.");
                    HarmonyAgentUtility.NotifyNetworkOutage();
                }
            }
            catch (Exception exception)
            {
                // Failures are logged and swallowed, so the exception does not reach the code that
                // raised the event.
                Log?.From().Error(exception, "Failed to notify network outage to Harmony.");
            }
        }

        private void NotifyNetworkOutage_NetworkOutageBackoffTimeExpired(object sender, EventArgs e)
        {
            // Re-arms the notification for the next detected outage.
            _isOutageNotifiedToHarmony = false;
        }
    }
}
