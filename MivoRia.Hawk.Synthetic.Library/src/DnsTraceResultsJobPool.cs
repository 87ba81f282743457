/*
 * Runs a single process-wide pool of DNS-Trace result jobs on top of BaseResultsJobPool and
 * reports on it through the monitor query service. AddParameters registers a per-core queue-size
 * setting whose callback writes a static field. The constructor reads that static field, so a
 * configured value only takes effect if it is applied before Init creates the instance. Init
 * builds the one instance under a lock, picks its cache file and registers it for monitoring.
 * GetMonitorResults then renders an HTML table with the queue and job counts and the three
 * DnsTraceUtility cache levels, optionally narrowed by a 'host' parameter.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Globalization;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

#endregion

namespace MivoRia.Hawk.Synthetic.Library
{
    public class DnsTraceResultsJobPool : BaseResultsJobPool<DnsTraceResultsJob>
    {
        #region Constants

        /// <summary>
        /// Cache file used when Init is given no index or an index of -1.
        /// </summary>
        private const string CacheFileName = "dns_trace_results_job_pool_cache.dat.gz";
        /// <summary>
        /// Indexed cache file name; the index fills the {0} placeholder with invariant-culture
        /// formatting.
        /// </summary>
        private const string CacheFileNameFormat = "dns_trace_results_job_pool_cache_{0}.dat.gz";
        /// <summary>
        /// The same version byte is passed for both version arguments of the base constructor.
        /// </summary>
        private const byte CurrentFileVersion = 0x01;

        private const string ParameterMaxQueueSize = "MaxQueueSizeDnsTraceResults";
        private const string ParameterMaxQueueSizeDescription = "Specifies the max-#-of-items to queue up at a time for DNS-Trace result jobs, per core.  If set to zero, then no DNS-Trace results jobs will run.";
        /// <summary>
        /// The default from these limits seeds _maxQueueSizeStatic until the configuration callback
        /// overwrites it.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterDnsTraceResultsMaxQueueSizeLimits = new ConfigParameterIntegerLimits(5, 0, 100);

        private const string MonitorParameterHost = "host";

        #endregion

        #region Data-Members

        /// <summary>
        /// Set once by Init and never cleared; Instance returns null until Init has run.
        /// </summary>
        private static DnsTraceResultsJobPool _instance;
        /// <summary>
        /// Guards the null check and the creation in Init so that concurrent callers cannot build
        /// two pools.
        /// </summary>
        private static object _lockObject = new object();

        /// <summary>
        /// Written by the IntConfigParameter callback registered in AddParameters and read only by
        /// the constructor.
        /// </summary>
        private static int _maxQueueSizeStatic = ParameterDnsTraceResultsMaxQueueSizeLimits.DefaultInt;

        #endregion

        #region Properties

        public static DnsTraceResultsJobPool Instance {
            get { return _instance; }
        }

        public static int MaxQueueSizeDnsTraceResultsJobs {
            get {
                return _maxQueueSizeStatic;
            }
        }

        public override string MonitorDescription {
            get { return "Displays the current Results, the DNS-Trace job-pool size, plus cached DnsTraceUtility info.<br/>Use the parameter 'host' to lookup cached host level info from either the 2nd or 3rd level caches."; }
        }

        public override string MonitorName {
            get { return "dns-trace-results-job-pool"; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Parallel jobs scale with the configured cores and are capped at MaxAllowedJobs. Queue
        /// size is cores times the per-core setting, so a setting of 0 gives an empty queue and no
        /// DNS-Trace result jobs run. Without any configuration, one core is assumed.
        /// </summary>
        protected DnsTraceResultsJobPool(string cacheFileName) : base(CurrentFileVersion, cacheFileName, CurrentFileVersion) {
            SyntheticNodeConfigurationData config = SyntheticNodeConfigurationJob.ConfigurationDataCurrent;

            // For example, 4 cores and a per-core setting of 5 give a MaxQueueSize of 20.
            int coresPerMachineToUse = (null == config) ? 1 : config.CoresPerMachineToUse;

            MaxParallelJobs = Math.Min(coresPerMachineToUse * MaxJobsPerCore, MaxAllowedJobs);

            // The per-core value is read once, at construction. A later change to the parameter
            // does not resize this instance's queue.
            MaxQueueSize = coresPerMachineToUse * _maxQueueSizeStatic;
        }

        /// <summary>
        /// The lambda only updates the static field, so a pool that already exists keeps the queue
        /// size it was built with.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isService) {
            // Registers the shared base-pool parameters before the DNS-Trace queue-size parameter.
            BaseResultsJobPool<DnsTraceResultsJob>.AddParameters(parameters);

            (
                new IntConfigParameter(ParameterMaxQueueSize, ParameterMaxQueueSizeDescription, ParameterDnsTraceResultsMaxQueueSizeLimits, ConfigParameter.InputTypes.HarmonyNM, (v_) => _maxQueueSizeStatic = v_)
            ).AddTo(parameters);
        }

        /// <summary>
        /// Uses -1, which selects the unindexed default cache file name.
        /// </summary>
        public static DnsTraceResultsJobPool Init() {
            return Init(-1);
        }

        /// <summary>
        /// A fileIndex of -1 selects the default cache file. Any other value gives an indexed name,
        /// so several pools can keep separate caches. For example, index 2 gives
        /// dns_trace_results_job_pool_cache_2.dat.gz.
        /// </summary>
        public static DnsTraceResultsJobPool Init(int fileIndex) {
            // A second call throws instead of returning the existing pool, so each process may
            // call Init only once.
            lock (_lockObject) {
                if (null == _instance) {
                    _instance = new DnsTraceResultsJobPool(-1 == fileIndex ? CacheFileName : string.Format(CultureInfo.InvariantCulture, CacheFileNameFormat, fileIndex));
                    // Registration lets the monitor query service reach GetMonitorResults by
                    // MonitorName.
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else {
                    throw new InvalidOperationException("The 'DnsTraceTestResultsJobPool' has already been instantiated.");
                }
            }

            // Read outside the lock; _instance is never reset after it is set, so the value
            // returned is the instance created here.
            return _instance;
        }

        public override string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext) {
            HtmlWriter htmlWriter = new HtmlWriter();

            MonitorFormat monitorFormat = MonitorFormat.Default;

            htmlWriter.Append(MonitorQuerySingleton.GetMonitorResultsTitle(monitorFormat, MonitorName));

            string host = null;
            {
                string outValue;

                // A null dictionary or a missing 'host' key leaves host null, and the cache
                // sections then show only their counts.
                if ((null != parameters) && parameters.TryGetValue(MonitorParameterHost, out outValue)) {
                    host = outValue;
                }
            }

            htmlWriter.Table().TableKeyValueHeader();

            htmlWriter.TableKeyValueRecord("Max-Queue", MaxQueueSize);

            htmlWriter.TableKeyValueRecord("Count-Jobs", CountJobs);

            htmlWriter.TableKeyValueRecord("Count-Queue", CountQueue);

            {
                DnsTraceDataLevel dataLevel;
                DateTime utc;

                // The first-level cache takes no host argument, so this section does not change
                // with the 'host' parameter.
                DnsTraceUtility.GetFirstLevelCacheData(out dataLevel, out utc);

                htmlWriter.Tr().Td("First-Level-Dns-Trace-Cache").Td();

                // With no first-level data, a space fills the cell so the row still has a value
                // column.
                if (null != dataLevel) {
                    htmlWriter.Table().TableKeyValueHeader();
                    htmlWriter.TableKeyValueRecord("Age (UTC)", DateTimeUtility.GetString(utc, DateTimeUtility.Format.LogDebugFormat));
                    htmlWriter.TableKeyValueRecord("Details", MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, dataLevel));
                    htmlWriter.TableEnd();
                }
                else {
                    htmlWriter.Space();
                }

                htmlWriter.TdEnd().TrEnd();
            }

            // Shared by the second-level and third-level blocks, and each cache call overwrites
            // both values.
            int countLevelCache;
            DnsTraceDataLevel dnsTraceDataLevel;
            {
                // A host with no dot, such as a bare label, is looked up in the second-level
                // cache. A host containing a dot goes to the third-level cache. The cache counts
                // are shown even when no host is given.
                string parsedHostOnly = (!string.IsNullOrEmpty(host) && !host.Contains(".")) ? host : null;

                htmlWriter.Tr().Td("Second-Level-Dns-Trace-Cache").Td();

                DnsTraceUtility.GetSecondLevelCacheData(out countLevelCache, parsedHostOnly, out dnsTraceDataLevel);

                htmlWriter.Table().TableKeyValueHeader();

                htmlWriter.TableKeyValueRecord("Count", countLevelCache);

                if (null != dnsTraceDataLevel) {
                    htmlWriter.TableKeyValueRecord("Host-Part", host);
                    htmlWriter.TableKeyValueRecord("Details", MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, dnsTraceDataLevel));
                }

                htmlWriter.TableEnd().TdEnd().TrEnd();
            }
            {
                string parsedHostOnly = (!string.IsNullOrEmpty(host) && host.Contains(".")) ? host : null;

                htmlWriter.Tr().Td("Third-Level-Dns-Trace-Cache").Td();

                DnsTraceUtility.GetThirdLevelCacheData(out countLevelCache, parsedHostOnly, out dnsTraceDataLevel);

                htmlWriter.Table().TableKeyValueHeader();

                htmlWriter.TableKeyValueRecord("Count", countLevelCache);

                if (null != dnsTraceDataLevel) {
                    htmlWriter.TableKeyValueRecord("Host-Part", host);
                    htmlWriter.TableKeyValueRecord("Details", MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, dnsTraceDataLevel));
                }

                htmlWriter.TableEnd().TdEnd().TrEnd();
            }

            // Closes the outer key/value table opened before Max-Queue, then ends the HTML body
            // and document.
            htmlWriter.TableEnd().BodyEndHtmlEnd();

            return htmlWriter.ToString();
        }

        #endregion
    }
}
