/*
 * Singleton pool for TraceRouteResultsJob instances, sized from the configured core count and a
 * per-core queue limit. AddParameters() registers the queue-size setting. The constructor reads
 * that value, so it must be set before Init() to affect MaxQueueSize. Init() creates the single
 * instance, picks its cache file name and registers it for monitor queries; a second call throws.
 */
using System;
using System.Diagnostics;
using System.Globalization;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;



namespace MivoRia.Hawk.Synthetic.Library
    {
    /// <summary>
    /// Job pool used to handle trace-route jobs.
    /// </summary>
    public class TraceRouteResultsJobPool : BaseResultsJobPool<TraceRouteResultsJob>
        {
        #region Private member variables
        private static readonly ConfigParameterIntegerLimits ParameterTraceRouteResultsMaxQueueSizeLimits = new ConfigParameterIntegerLimits(5, 0, 100);
        private const string CacheFileName = "trace_route_results_job_pool_cache.dat.gz";
        private const string CacheFileNameFormat = "trace_route_results_job_pool_cache_{0}.dat.gz";

        // Label Name ================================================================================
        private const string ParameterMaxQueueSize = "MaxQueueSizeTraceRouteResults";

        // Label Description ================================================================================
        private const string ParameterMaxQueueSizeDescription = "Specifies the max-#-of-items to queue up at a time for Trace-Route results jobs, per core.  If set to zero, then no Trace-Route results jobs will run.";

        private static object _lockObject = new object();
        /// <summary>
        /// Updated by the config parameter's setter. Only the constructor reads it, so later
        /// changes do not resize a pool that already exists.
        /// </summary>
        private static int _maxQueueSizeStatic = ParameterTraceRouteResultsMaxQueueSizeLimits.DefaultInt;

        private const byte CurrentFileVersion = (byte)1;
        #endregion


        #region Properties
        private static TraceRouteResultsJobPool _instance;
        /// <summary>
        /// See 'TraceRouteResultsJobPool.Init()'.
        /// </summary>
        public static TraceRouteResultsJobPool Instance { get { return _instance; } }


        /// <summary>
        /// The max number of items to queue up at a time for trace-route jobs.
        /// </summary>
        public static int MaxQueueSizeTraceRouteResultsJobs
            { get { return _maxQueueSizeStatic; } }


        /// <summary>
        /// See: 'IMonitorQuery'.
        /// </summary>
        public override string MonitorDescription
            { get { return "Displays the current Results, Trace-Route job-pool size."; } }

        /// <summary>
        /// See: 'IMonitorQuery'.
        /// </summary>
        public override string MonitorName
            { get { return "trace-route-results-job-pool"; } }
        #endregion


        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        protected TraceRouteResultsJobPool(string cacheFileName)
            : base(1, cacheFileName, 1)
            {
            // Init the core count.
            SyntheticNodeConfigurationData configData = SyntheticNodeConfigurationJob.ConfigurationDataCurrent;
            // Falls back to one core until the configuration has been retrieved. Example: 4 cores
            // with a per-core queue size of 5 give a MaxQueueSize of 20.
            int cores = (null == configData) ? 1 : configData.CoresPerMachineToUse;
            // Example: 4 cores with a MaxJobsPerCore of 2 give 8 parallel jobs, capped at
            // MaxAllowedJobs.
            MaxParallelJobs = Math.Min(cores * MaxJobsPerCore, MaxAllowedJobs);

            // Init the work-load size.
            MaxQueueSize = cores * _maxQueueSizeStatic;
            }
        #endregion


        #region Public methods
        public static void AddParameters(ConfigParameterContainer parameters, bool isService)
            {
            // The cast selects the base one-argument overload, which registers the shared pool
            // parameters before the trace-route queue-size parameter.
            AddParameters(parameters as ConfigParameterContainer);

            // The setter lambda writes the static field that the constructor later multiplies by
            // the core count.
            new IntConfigParameter(ParameterMaxQueueSize,
                        ParameterMaxQueueSizeDescription,
                        ParameterTraceRouteResultsMaxQueueSizeLimits,
                        ConfigParameter.InputTypes.Range,
                        (v_) => _maxQueueSizeStatic = v_).AddTo(parameters);
            }

        
        /// <summary>
        /// Returns: the singleton instance.
        /// </summary>
        public static TraceRouteResultsJobPool Init() { return Init(-1); }
        public static TraceRouteResultsJobPool Init(int fileIndex)
            {
            lock (_lockObject)
                {
                // Only the first call creates the pool. The lock keeps concurrent calls from both
                // creating one, and any later call throws.
                if (null == _instance)
                    {
                    // Index -1 uses the default cache file. Any other index, for example 2, gives
                    // trace_route_results_job_pool_cache_2.dat.gz, so separate pools keep separate
                    // caches.
                    _instance = new TraceRouteResultsJobPool(((-1 == fileIndex) ? CacheFileName : String.Format(CultureInfo.InvariantCulture, CacheFileNameFormat, fileIndex)));

                    // Registered with the monitor-query singleton, which reports it under
                    // MonitorName.
                    MonitorQuerySingleton.Instance.Add(_instance);
                    }
                else { throw new InvalidOperationException("The 'TraceRouteTestResultsJobPool' has already been instantiated."); }
                }

            return _instance;
            }
        #endregion
        }
    }
