/*
 * Keeps one process-wide pool of DNS-trace test jobs, which Init builds once and Instance then
 * reads; creation passes the cache file version, the file name and the parallel-job limit to the
 * base pool and registers the pool with the monitor query singleton.
 */
using System;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// This is a singleton that represents a pool of synthetic test job requests.
    /// </summary>
    public class DnsTraceTestJobPool : BaseTestJobPool<DnsTraceTestJob>
    {
        // Bump the file version in order to invalidate the existing cache(s).
        private const byte CurrentFileVersion = 62;
        private const string CacheFileName = "dns_trace_test_job_pool_cache.dat.gz";
        private static readonly Object _lockObject = new Object();
        private static DnsTraceTestJobPool _instance;
        
        /// <summary>
        /// Returns null until Init has run, and it takes no lock.
        /// </summary>
        public static DnsTraceTestJobPool Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Follows the node configuration's DNS monitor-type-group flag each time it is read.
        /// </summary>
        public override bool IsEnabled
        {
            get
            {
                return SyntheticNodeConfigurationJob.IsEnabledForMonitorTypeGroupDns;
            }
        }

        public override string MonitorDescription
        {
            get
            {
                return "Displays the current DNS-Trace job-pool size.";
            }
        }

        public override string MonitorName
        {
            get
            {
                return "dns-trace-test-job-pool";
            }
        }

        /// <summary>
        /// Protected, so outside code goes through Init, though a derived type could still call it.
        /// </summary>
        protected DnsTraceTestJobPool()
            : base(CurrentFileVersion, CacheFileName, SyntheticNodeUtility.MaxParallelJobsDnsTrace)
        { }

        /// <summary>
        /// Must be called exactly once: a second call throws InvalidOperationException inside the
        /// lock, so only the first caller creates and registers the pool.
        /// </summary>
        public static DnsTraceTestJobPool Init()
        {
            lock (_lockObject)
            {
                if (_instance == null)
                {
                    _instance = new DnsTraceTestJobPool();

                    // Add the job-pool to the query singleton.
                    MonitorQuerySingleton.Instance.Add((IMonitorQuery)_instance);
                }
                else
                    throw new InvalidOperationException("The 'DnsTraceTestJobPool' has already been instantiated.");
            }

            return _instance;
        }
    }
}
