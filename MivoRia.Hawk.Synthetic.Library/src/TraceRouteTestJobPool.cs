/*
 * Holds one process-wide pool of trace-route test jobs on top of the generic base pool, which
 * receives a cache file name, a file version and the parallel-job limit for trace-route. Init must
 * run once before TraceRouteTestJob.Initialize reads Instance, and a second call throws. Init also
 * registers the pool with the monitor query singleton.
 */
using System;
using MivoRia.Common.Core.Monitor;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Synthetic.Library
{
    public class TraceRouteTestJobPool : BaseTestJobPool<TraceRouteTestJob>
    {
        #region field

        private static object _lockObject = new object();

        private static TraceRouteTestJobPool _instance;

        const string CacheFileName = "trace_route_test_job_pool_cache.dat.gz";
        const byte CurrentFileVersion = 62;

        #endregion

        #region public properties and methods

        public static TraceRouteTestJobPool Instance
        {
            get { return _instance; }
        }

        public override bool IsEnabled
        {
            get { return SyntheticNodeConfigurationJob.IsEnabledForMonitorTypeGroupTraceRoute; }
        }

        public override string MonitorDescription
        {
            get { return "Displays the current Trace-Route job-pool size."; }
        }

        public override string MonitorName
        {
            get { return "trace-route-test-job-pool"; }
        }

        /// <summary>
        /// The lock makes concurrent first calls create a single instance; the Instance getter
        /// reads the field without taking the lock.
        /// </summary>
        public static TraceRouteTestJobPool Init()
        {
            lock (_lockObject)
            {
                if (_instance == null)
                {
                    _instance = new TraceRouteTestJobPool();
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new InvalidOperationException("The 'TraceRouteTestJobPool' has already been instantiated.");
                }
            }

            return _instance;
        }

        #endregion

        #region protected instance methods

        /// <summary>
        /// Protected, so code outside this class and its subclasses obtains the pool through Init.
        /// </summary>
        protected TraceRouteTestJobPool()
            : base(CurrentFileVersion, CacheFileName, SyntheticNodeUtility.MaxParallelJobsTraceRoute)
        {
            // no op
        }

        #endregion
    }
}
