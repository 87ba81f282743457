using System;
using MivoRia.Common.Core.Monitor;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Common.Interfaces.Core;
using Newtonsoft.Json.Linq;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    ///     The <c>SingleObjectWinHttpJobPool</c> class is a singleton class extending <c>BaseTestJobPool&lt;SingleObjectWinHttpJob&gt;</c> and provides the <c>MonitorQuery</c> results for the current Single-Object WinHttp job-pool size.
    /// </summary>
    public class SingleObjectWinHttpJobPool : BaseTestJobPool<SingleObjectWinHttpJob>
    {
        private const string CacheFileName = "single_object_win_http_job_pool_cache.dat.gz";
        /// <summary>
        /// The version is handed to the base pool along with the cache file name, so a cache
        /// written under a different value is not loaded as current.
        /// </summary>
        private const byte CurrentFileVersion = 62; // INCREMENT THIS VALUE TO INVALIDATE THE ON-DISK CACHE. SUCH AN INCREMENT WILL TRIGGER A WHOLE-SCALE RECONCILIATION.

        /// <summary>
        /// Stays null until Init succeeds, so reading Instance before Init returns null rather than
        /// creating a pool.
        /// </summary>
        private static SingleObjectWinHttpJobPool _instance;

        /// <summary>
        ///     Gets the <c>SingleObjectWinHttpJobPool</c> instance.
        /// </summary>
        public static SingleObjectWinHttpJobPool Instance
        {
            get { return _instance; }
        }

        /// <summary>
        ///     The <c>IsEnabled</c> property gets a value reflecting whether or not the Single-Object <c>TestJobPool</c> is enabled.
        /// </summary>
        public override bool IsEnabled
        {
            get
            {
                // Read on every access, so the pool follows the current configuration instead of a
                // value fixed at construction.
                return SyntheticNodeConfigurationJob.IsEnabledForMonitorTypeGroupSingleObject;
            }
        }

        /// <summary>
        ///     Gets the 'monitor name' for query result purposes.
        /// </summary>
        public override string MonitorName
        {
            // Fixed name under which query results for this pool are reported; callers looking the
            // monitor up by name depend on this exact string.
            get { return "single-object-win-http-job-pool"; }
        }

        /// <summary>
        ///     Gets the 'monitor description' for query result purposes.
        /// </summary>
        public override string MonitorDescription
        {
            get { return "Displays the current Single-Object WinHttp job-pool size."; }
        }

        /// <summary>
        ///     This constructor is <c>protected</c>. It invokes the base constructor with three parameters: <c>SingleObjectWinHttpJobPool.CurrentFileVersion</c>, <c>SingleObjectWinHttpJobPool.CacheFileName</c>, and <c>SyntheticNodeUtility.MaxParallelJobsSingleObject</c>.
        /// </summary>
        protected SingleObjectWinHttpJobPool()
            : base(CurrentFileVersion, CacheFileName, SyntheticNodeUtility.MaxParallelJobsSingleObject) { }

        /// <summary>
        ///     The <c>Init</c> method instantiates <c>SingleObjectWinHttpJobPool.Instance</c> (if it hasn't been instantiated), adds it as one of those monitors that can be queried, and finally returns it.
        /// </summary>
        /// <returns>The initialized <c>SingleObjectWinHttpJobPool</c>.</returns>
        /// <exception cref="System.InvalidOperationException">The <c>SingleObjectWinHttpJobPool</c> has already been instantiated.</exception>
        public static SingleObjectWinHttpJobPool Init()
        {
            // Init may be called from several threads; the lock makes the null check and
            // assignment one step, so only one pool is ever created and every later call throws.
            lock (_lockObject)
            {
                if (null != _instance)
                {
                    throw new InvalidOperationException("The 'SingleObjectWinHttpJobPool' has already been instantiated.");
                }

                _instance = new SingleObjectWinHttpJobPool();

                // Registering inside the lock means a pool that is queryable has always finished
                // construction, and a failed second Init never adds a duplicate monitor.
                MonitorQuerySingleton.Instance.Add(_instance);                
            }

            return _instance;
        }

        /// <summary>
        /// Static field initializers run before any static method, so the lock object exists before
        /// Init first uses it.
        /// </summary>
        private static object _lockObject = new object();
    }
}
