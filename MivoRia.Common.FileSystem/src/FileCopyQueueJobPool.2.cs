/*
 * Queues requests to copy local files to remote machines as a single process-wide job pool.
 * Enqueue drops any request whose key is already tracked, and Dequeue releases that key. When the
 * pool has a separate retry queue, FailedCopy parks requests for failing machines in per-machine
 * retry queues, and SuccessfulCopy or the periodic connectivity probe in DoRetryQueueHandling
 * moves them back to the main queue. Each DoWork pass also expires old dedupe keys, and ReadWrite
 * persists the main queue together with any retry requests and records a stats snapshot for the
 * monitor page. Init must run once before SendLocalFileToRemoteMachine accepts requests, and
 * AddParameters wires configuration into the static settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.FileSystem
{
    /// <summary>
    /// Also answers monitor queries under the name "file-copy-queue"; Init registers the single
    /// instance with MonitorQuerySingleton so GetMonitorResults can be reached.
    /// </summary>
    public class FileCopyQueueJobPool : QueueJobPool<FileCopyParameters, FileCopyJob>, IMonitorQuery
    {
        /// <summary>
        /// Values of the monitor "show" parameter, which GetMonitorResults parses as a byte: 0
        /// shows the stored stats history, 1 lists retry machines with their counts, 2 adds every
        /// queued retry request, and 3 lists the dedupe keys with their create times.
        /// </summary>
        public enum MonitorShow : int { JobPoolStats = 0, RetryMachines, RetryMachinesFull, UniqueCache };

        public const string ClassName = "FileCopyQueueJobPool";

        public const string MonitorParameterShow = "show";

        #region Fields

        /// <summary>
        /// Path that HasConnectivity lists on a remote machine; a listing that completes without
        /// throwing counts as the machine being reachable.
        /// </summary>
        private const string ConnectivityCheckFilesPath = @"c:\";

        private const string CacheFileName = "file_copy_queue_job_pool_cache.dat.gz";
        private const byte CurrentFileVersion = 1;

        private const string CacheStatsFileName = "file_copy_queue_job_pool_stats_cache.dat.gz";
        private const byte CurrentStatsFileVersion = 1;

        private const string ParameterIsActive = "FileCopyQueueJobPoolIsActive";
        private static readonly string ParameterIsActiveDescription = string.Format("If set, it'll activate the '{0}'.{1}", ClassName, Environment.NewLine)
                                                                    + @"Only turn this off as needed, namely for diagnostic / troubleshooting purposes.";
        private const bool ParameterIsActiveDefault = true;

        private const string ParameterMaxCacheSizeSize = "FileCopyQueueMaxCacheSize";
        private static readonly string ParameterMaxCacheSizeSizeDescription = string.Format("Specifies the max-#-of-file-copy-requests in the '{0}' before removing the oldest requests in the queue.", ClassName);

        private const string ParameterMaxParallelJobs = "FileCopyQueueMaxParallelJobs";
        private const string ParameterMaxParallelJobsDescription = "Specifies the max-#-of-parallel file-copy jobs to run.";

        private const string ParameterMaxRetry = "FileCopyQueueMaxRetry";
        private const string ParameterMaxRetryDescription = "Specifies the max-#-of-retries before giving up on doing a file-copy.";
        /// <summary>
        /// Its DefaultInt seeds _maxRetry until configuration supplies a value; MaxTooOldSec
        /// multiplies the retry count by the retry sleep.
        /// </summary>
        internal static readonly ConfigParameterIntegerLimits ParameterMaxRetryLimits = new ConfigParameterIntegerLimits(1440, 0, 10080);

        private const string ParameterMaxStats = "FileCopyQueueMaxStats";
        private const string ParameterMaxStatsDescription = "Specifies the max-#-of-stats to cache in memory & disk, for monitoring purposes.";
        private static readonly ConfigParameterIntegerLimits ParameterMaxStatsLimits = new ConfigParameterIntegerLimits(100, 10, 1000);

        /// <summary>
        /// Age threshold read by DoUniqueCacheExpiration on every DoWork pass; the constructor also
        /// uses it to derive the default run frequency.
        /// </summary>
        private const string ParameterMinAgeToExpireUniqueCacheItem = "FileCopyQueueMinAgeToExpireUniqueCacheItem";
        private static readonly string ParameterMinAgeToExpireUniqueCacheItemDescription = $@"Specifies the min-age (in seconds) to expire unique items in the '{ClassName}'." + "\r\n"
                                                                                         + @"This is needed to ensure we don't cache unique items forever, particularly for feeder files that are lack a unique timestamp in the file name (e.g.: 'division_global_variable_data.dat.gz', 'feeder_report_synthetic_locdation_division_stats.dat.gz')," + "\r\n"
                                                                                         + @"which can ultimately impact receiving such unique feeder files on machines that have a temporary lack of connectivity, let alone keep ephemeral file-copy requests in memory for as long as the process is running.";
        private static readonly ConfigParameterIntegerLimits ParameterMinAgeToExpireUniqueCacheItemLimits = new ConfigParameterIntegerLimits(300, 150, 3600);

        /// <summary>
        /// Once a machine's retry queue holds this many requests, Enqueue sends new requests for
        /// that machine straight to its retry queue, and FailedCopy moves the machine's main-queue
        /// requests there as well.
        /// </summary>
        private const string ParameterMinCopyFailuresInARow = "FileCopQueueMinCopyFailuresInARow";
        private const string ParameterMinCopyFailuresInARowDescription = @"Specifies the minimum number of copy failures in a row before marking the machine as failing.";
        private static readonly ConfigParameterIntegerLimits ParameterMinCopyFailuresInARowLimits = new ConfigParameterIntegerLimits(5, 1, 1000);

        private const string ParameterRetrySleepSec = "FileCopyQueueMaxRetrySleepSec";
        private const string ParameterRetrySleepSecDescription = "Specifies the #-of-seconds to wait between file-copy retries.";
        internal static readonly ConfigParameterIntegerLimits ParameterRetrySleepSecLimits = new ConfigParameterIntegerLimits(60, 15, 300);

        private const string ParameterUseStreaming = "FileCopyQueueUseStreaming";
        private const string ParameterUseStreamingDescription = "If set, it'll cause file-copy transfers to occur via streaming rather than by chunking.";
        private const bool ParameterUseStreamingDefault = false;

        private const string ParameterRetryRunFrequencySec = "FileCopyQueueRetryRunFrequencySec";
        private const string ParameterRetryRunFrequencySecDescription = @"Specifies the number of seconds before retrying any file-copies in the retry queue.";
        private static readonly ConfigParameterIntegerLimits ParameterRetryRunFrequencySecLimits = new ConfigParameterIntegerLimits(300, 15, 3600);

        private const string ParameterUseRetryQueue = "FileCopyQueueUseRetryQueue";
        private const string ParameterUseRetryQueueDescription = @"Specifies whether the file copies should store failed copies in a separate queue.";
        private const bool ParameterUseRetryQueueDefault = true;

        private const string FileCopyQueueInaccessibleMachineCheck = "FileCopyQueueInaccessibleMachineCheck";

        /// <summary>
        /// Guards creation and reset of _instance, and every add to or read of _listStats.
        /// </summary>
        private static object _lockFileCopyQueue = new object();

        private static FileCopyQueueJobPool _instance = null;
        /// <summary>
        /// These static settings start at their defaults and are overwritten by the OnSetValue
        /// handlers registered in AddParameters; most are read on each use, but the run frequency
        /// and queue size are copied only once, in the constructor.
        /// </summary>
        private static bool _isActive = ParameterIsActiveDefault;
        private static int _maxCacheSize = ParameterMaxQueueSizeLimits.DefaultInt;
        private static int _maxParallelFileCopyJobs = ParallelJobLimits.DefaultInt;
        private static int _maxRetry = ParameterMaxRetryLimits.DefaultInt;
        private static int _maxStats = ParameterMaxStatsLimits.DefaultInt;
        private static int _minAgeToExpireUniqueCacheItem = ParameterMinAgeToExpireUniqueCacheItemLimits.DefaultInt;
        private static int _minCopyFailuresInARow = ParameterMinCopyFailuresInARowLimits.DefaultInt;
        private static int _retryRunFrequencySec = ParameterRetryRunFrequencySecLimits.DefaultInt;
        private static int _retrySleepSec = ParameterRetrySleepSecLimits.DefaultInt;
        private static bool _useRetryQueue = ParameterUseRetryQueueDefault;
        private static bool _useStreaming = ParameterUseStreamingDefault;

        /// <summary>
        /// Earliest UTC time DoRetryQueueHandling may probe retry machines; it is set
        /// RetryRunFrequencySec ahead at construction, after every read and on every probe run.
        /// </summary>
        private DateTime _nextRetryQueueProcessTime = default(DateTime);
        /// <summary>
        /// Makes the first ReadWrite call load the saved stats history before the first new
        /// snapshot is appended.
        /// </summary>
        private bool _isFirstIteration = true;
        /// <summary>
        /// Set once at the start of each DoWork pass so that expiration and retry handling compare
        /// against the same instant.
        /// </summary>
        private DateTime _utcNow = default(DateTime);
        /// <summary>
        /// History of queue-size snapshots, persisted to its own cache file and sized by _maxStats
        /// when the pool is built.
        /// </summary>
        private ListJob<FileCopyQueueJobPoolStats> _listStats = null;

        /// <summary>
        /// Dedupe index that maps a lowercase request key to the request's create time. It holds
        /// keys for requests in the main queue and in the retry queues. An entry blocks Enqueue of
        /// an equal request until Dequeue, overflow trimming or age expiration removes it.
        /// </summary>
        private Dictionary<string, DateTime> _dictionaryFileCopyParameters = null;

        /// <summary>
        /// Per-machine retry queues keyed by machine name; null when the pool was built without a
        /// separate retry queue, which is exactly what HasSeparateRetryQueue tests.
        /// </summary>
        private Dictionary<string, Queue<FileCopyParameters>> _machineRetryQueue = null;
        #endregion

        #region Properties
        public static FileCopyQueueJobPool Instance
        {
            get { return _instance;  }
        }

        public static bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }

        /// <summary>
        /// The setter clamps through ParameterMaxQueueSizeLimits.Validate; the value reaches the
        /// queue itself only when the constructor copies it into MaxQueueSize.
        /// </summary>
        public static int MaxCacheSize
        {
            get
            {
                return _maxCacheSize;
            }
            set
            {
                _maxCacheSize = ParameterMaxQueueSizeLimits.Validate(value);
            }
        }

        public static int MaxParallelFileCopyJobs
        {
            get { return _maxParallelFileCopyJobs; }
        }

        public static int MaxRetry
        {
            get { return _maxRetry; }
        }

        public static int MaxStats
        {
            get { return _maxStats; }
        }

        /// <summary>
        /// Upper bound in seconds over all retries, e.g. a 60-second retry sleep with 1440 retries
        /// gives 86,400 seconds.
        /// </summary>
        public static int MaxTooOldSec
        {
            get { return _retrySleepSec * _maxRetry; }
        }

        public static int MinCopyFailuresInARow
        {
            get { return _minCopyFailuresInARow; }
        }
        
        public static int RetryRunFrequencySec
        {
            get { return _retryRunFrequencySec; }
        }

        public static int RetrySleepSec
        {
            get { return _retrySleepSec; }
        }

        public static bool UseRetryQueue
        {
            get { return _useRetryQueue; }
        }

        public static bool UseStreaming
        {
            get { return _useStreaming; }
        }

        // IMonitorQuery impl
        public string MonitorName
        {
            get { return @"file-copy-queue"; }
        }

        /// <summary>
        /// Help text for the monitor page, built fresh on each read.
        /// </summary>
        public string MonitorDescription
        {
            get
            {
                StringBuilder stringBuilder = new StringBuilder();
                LinkedList<string> listMonitorShowDescriptions = new LinkedList<string>();

                stringBuilder.Append(@"Displays the current & most recent history of the state of the file-copy-queue."
                                     + string.Format("Use the '{0}' parameter to display different state data for the file-copy-queue, namely:<br/>", MonitorParameterShow));
                // Emits one line per MonitorShow value, number then name, e.g. "&gt; 3 =
                // UniqueCache", and joins the lines with HTML line breaks.
                foreach (MonitorShow monitorShow in Enum.GetValues(typeof(MonitorShow)))
                {
                    listMonitorShowDescriptions.AddLast(string.Format("&gt; {0} = {1}", (byte)monitorShow, monitorShow));
                }
                stringBuilder.Append(string.Join(@"<br/>", listMonitorShowDescriptions));

                return stringBuilder.ToString();
            }
        }
        #endregion

        #region Computed Properties
        /// <summary>
        /// Fixed for the lifetime of the instance, because _machineRetryQueue is assigned only in
        /// the constructor.
        /// </summary>
        public bool HasSeparateRetryQueue
        {
            get { return _machineRetryQueue != null; }
        }

        public int CountRetryMachines
        {
            get
            {
                lock (_lockQueue)
                {
                    return _machineRetryQueue != null ? _machineRetryQueue.Count : 0;
                }
            }
        }

        /// <summary>
        /// Sums the sizes of all per-machine retry queues under the queue lock; re-entering
        /// _lockQueue through CountRetryMachines works because C# locks are re-entrant on the same
        /// thread.
        /// </summary>
        public int CountRetryQueue
        {
            get
            {
                int retVal = 0;
                lock (_lockQueue)
                {
                    if (CountRetryMachines > 0) // optimization: if there are no machines with retry-queues, there is nothing todo, given a null or 0-size _machineRetryQueue is impossible
                    {
                        foreach (KeyValuePair<string, Queue<FileCopyParameters>> machineRetryQueue in _machineRetryQueue)
                        {
                            retVal += machineRetryQueue.Value.Count;
                        }
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// Number of requests currently blocked from re-entry, counting both main-queue and
        /// retry-queue entries plus keys not yet expired.
        /// </summary>
        public int CountUniqueCachedItems
        {
            get
            {
                lock (_lockQueue)
                {
                    return _dictionaryFileCopyParameters.Count;
                }
            }
        }

        /// <summary>
        /// Optional sink; SuccessfulCopy reports a machine as reachable, and FailedCopy reports it
        /// as unreachable, but FailedCopy does so only when a separate retry queue exists.
        /// </summary>
        public IApplicationCheck ApplicationCheck { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Builds a pool with one parallel job and whatever retry-queue setting is current at the
        /// time of the call.
        /// </summary>
        protected FileCopyQueueJobPool(string dirCache)
            : this(dirCache, 1, _useRetryQueue)
        {
        }

        protected FileCopyQueueJobPool(string dirCache, int maxParallelJobs, bool useSeparateRetryQueue)
            : base(CurrentFileVersion, CacheFileName, dirCache, maxParallelJobs)
        {
            // Stats are kept in a separate list and file so the history survives restarts
            // independently of the request queue.
            _listStats = new ListJob<FileCopyQueueJobPoolStats>(CurrentStatsFileVersion, CacheStatsFileName, dirCache, _maxStats);

            _dictionaryFileCopyParameters = new Dictionary<string, DateTime>(1 + 2 * MaxQueueSize);
            if (useSeparateRetryQueue)
            {
                // The first retry probe waits a full RetryRunFrequencySec after construction.
                _nextRetryQueueProcessTime = DateTime.UtcNow.AddSeconds(RetryRunFrequencySec);
                _machineRetryQueue = new Dictionary<string, Queue<FileCopyParameters>>();
            }

            // simple heuristic to determine default RunFrequency, which is less than the _minAgeToExpireUniqueCacheItem and _retryRunFrequencySec
            RunFrequencySec = (Math.Min(_retryRunFrequencySec, _minAgeToExpireUniqueCacheItem) / 2);

            // The run frequency set just above is half the smaller of the retry and expiry
            // intervals, using integer division, e.g. min(300, 300) / 2 = 150 seconds, so DoWork
            // runs at least twice per interval. This line then copies the configured cache size
            // into the base queue limit that TrimQueueSize and MoveMainQueueToRetryQueue read.
            MaxQueueSize = MaxCacheSize;
        }

        /// <summary>
        /// Uses the shared cache directory and keeps the configured parallel-job count.
        /// </summary>
        public static FileCopyQueueJobPool Init()
        {
            return Init(FileUtility.DirectoryCache, 0);
        }

        public static FileCopyQueueJobPool Init(string dirCache)
        {
            return Init(dirCache, 0);
        }

        public static FileCopyQueueJobPool Init(string dirCache, int maxParallelJobs)
        {
            return Init(dirCache, maxParallelJobs, _useRetryQueue);
        }

        /// <summary>
        /// Creates and registers the singleton under _lockFileCopyQueue, so concurrent callers
        /// cannot build two instances; a second call throws instead of returning the existing
        /// instance.
        /// </summary>
        public static FileCopyQueueJobPool Init(string dirCache, int maxParallelJobs, bool useSeparateRetryQueue)
        {
            lock (_lockFileCopyQueue)
            {
                if (_instance == null)
                {
                    // Zero or a negative value keeps the configured job count; a positive value is
                    // validated and replaces the static setting, so MaxParallelFileCopyJobs
                    // reports it afterwards.
                    if (maxParallelJobs > 0)
                    {
                        _maxParallelFileCopyJobs = ParallelJobLimits.Validate(maxParallelJobs);
                    }

                    _instance = new FileCopyQueueJobPool(dirCache, MaxParallelFileCopyJobs, useSeparateRetryQueue);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            return _instance;
        }

        /// <summary>
        /// Only drops the static reference so Init can run again; the previous instance is neither
        /// stopped here nor removed from MonitorQuerySingleton.
        /// </summary>
        public static void Term()
        {
            lock (_lockFileCopyQueue)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// Registers every tunable with the container. Each OnSetValue handler writes the matching
        /// static field, so values set after Init take effect wherever the field is read live.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            ConfigParameter configParameter = new ConfigParameter(ParameterIsActive, ParameterIsActiveDescription, ParameterIsActiveDefault);
            configParameter.OnSetValue += delegate (object sender, EventArgs e)
            {
                _isActive = ((ConfigParameter)sender).ValueBool;
            };
            parameters.Add(configParameter);

            configParameter = new ConfigParameter(ParameterMaxParallelJobs, ParameterMaxParallelJobsDescription, ParallelJobLimits);
            configParameter.OnSetValue += delegate (object sender, EventArgs e)
            {
                _maxParallelFileCopyJobs = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(configParameter);

            // Goes through the MaxCacheSize setter, so configured values pass the same limits
            // validation as direct assignments.
            parameters.Add(new IntConfigParameter(ParameterMaxCacheSizeSize, ParameterMaxCacheSizeSizeDescription, ParameterMaxQueueSizeLimits, x => MaxCacheSize = x));

            configParameter = new ConfigParameter(ParameterMaxRetry, ParameterMaxRetryDescription, ParameterMaxRetryLimits);
            configParameter.OnSetValue += delegate (object sender, EventArgs e)
            {
                _maxRetry = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(configParameter);

            configParameter = new ConfigParameter(ParameterMaxStats, ParameterMaxStatsDescription, ParameterMaxStatsLimits);
            configParameter.OnSetValue += delegate (object sender, EventArgs e)
            {
                _maxStats = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(configParameter);

            parameters.Add(new IntConfigParameter(ParameterMinAgeToExpireUniqueCacheItem, ParameterMinAgeToExpireUniqueCacheItemDescription, ParameterMinAgeToExpireUniqueCacheItemLimits, x => _minAgeToExpireUniqueCacheItem = x));

            configParameter = new ConfigParameter(ParameterMinCopyFailuresInARow, ParameterMinCopyFailuresInARowDescription, ParameterMinCopyFailuresInARowLimits);
            configParameter.OnSetValue += delegate (object sender, EventArgs e)
            {
                _minCopyFailuresInARow = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(configParameter);

            configParameter = new ConfigParameter(ParameterRetryRunFrequencySec, ParameterRetryRunFrequencySecDescription, ParameterRetryRunFrequencySecLimits);
            configParameter.OnSetValue += delegate (object sender, EventArgs e)
            {
                _retryRunFrequencySec = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(configParameter);

            configParameter = new ConfigParameter(ParameterRetrySleepSec, ParameterRetrySleepSecDescription, ParameterRetrySleepSecLimits);
            configParameter.OnSetValue += delegate (object sender, EventArgs e)
            {
                _retrySleepSec = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(configParameter);

            configParameter = new ConfigParameter(ParameterUseRetryQueue, ParameterUseRetryQueueDescription, ParameterUseRetryQueueDefault);
            configParameter.OnSetValue += delegate (object sender, EventArgs e)
            {
                _useRetryQueue = ((ConfigParameter)sender).ValueBool;
            };
            parameters.Add(configParameter);

            configParameter = new ConfigParameter(ParameterUseStreaming, ParameterUseStreamingDescription, ParameterUseStreamingDefault);
            configParameter.OnSetValue += delegate (object sender, EventArgs e)
            {
                _useStreaming = ((ConfigParameter)sender).ValueBool;
            };
            parameters.Add(configParameter);
        }

        /// <summary>
        /// Convenience overloads: the follow-up file defaults to none and source deletion after the
        /// copy defaults to true.
        /// </summary>
        public static void SendLocalFileToRemoteMachine(string remoteMachine, string localFile)
        {
            SendLocalFileToRemoteMachine(remoteMachine, localFile, null, true);
        }

        public static void SendLocalFileToRemoteMachine(string remoteMachine, string localFile, string localFileNext)
        {
            SendLocalFileToRemoteMachine(remoteMachine, localFile, localFileNext, true);
        }

        public static void SendLocalFileToRemoteMachine(string remoteMachine, string localFile, bool deleteSourceFileAfterCopyToRemote)
        {
            SendLocalFileToRemoteMachine(remoteMachine, localFile, null, deleteSourceFileAfterCopyToRemote);
        }

        public static void SendLocalFileToRemoteMachine(string remoteMachine, string localFile, string localFileNext, bool deleteSourceFileAfterCopyToRemote)
        {
            // Silently ignores the request when the pool is inactive, either name is empty, the
            // target is this machine (compared case-insensitively), the local file is missing, or
            // Init has not run.
            if (_isActive &&
                !string.IsNullOrEmpty(remoteMachine) &&
                !string.IsNullOrEmpty(localFile) &&
                !string.Equals(Environment.MachineName, remoteMachine, StringComparison.OrdinalIgnoreCase) &&
                File.Exists(localFile) &&
                _instance != null)
            {
                FileCopyParameters copyRequest = new FileCopyParameters(remoteMachine, localFile, true, deleteSourceFileAfterCopyToRemote);
                copyRequest.UseStream = _useStreaming;

                // The follow-up file is chained as NextCopy only if it exists at this moment;
                // otherwise the main file is sent alone.
                if (!string.IsNullOrEmpty(localFileNext) && File.Exists(localFileNext))
                {
                    FileCopyParameters copyRequestNext = new FileCopyParameters(remoteMachine, localFileNext, true, deleteSourceFileAfterCopyToRemote);
                    copyRequestNext.UseStream = _useStreaming;
                    copyRequest.NextCopy = copyRequestNext;
                }

                _instance.Enqueue(copyRequest, true);
            }
        }
        #endregion

        #region Overridden methods
        /// <summary>
        /// The dedupe key is the request's ToString text lowercased with the invariant culture, so
        /// two requests whose text differs only in letter case count as duplicates.
        /// </summary>
        private static string GetKey(FileCopyParameters item)
        {
            return item.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// Returns true only when the request was accepted. Inactive pools, empty machine names and
        /// requests whose key is already tracked return false, and nothing is queued for them.
        /// </summary>
        public override bool Enqueue(FileCopyParameters item, bool doResume)
        {
            if (!_isActive)
            {
                return false;
            }

            bool retVal = false;
            DateTime dtItem;

            string key = GetKey(item);
            string machineName = item.MachineName;

            // for test-code
            Queue<FileCopyParameters> retryQueue = null;

            if (string.IsNullOrEmpty(machineName))
            {
                return false;
            }

            lock (_lockQueue)
            {
                // A machine counts as failing once its retry queue has reached
                // MinCopyFailuresInARow, e.g. with a threshold of 5, a queue holding 5 requests
                // routes this request to the retry queue instead of the main queue.
                bool isFailingMachine = (HasSeparateRetryQueue &&
                                         _machineRetryQueue.TryGetValue(machineName, out retryQueue) &&
                                         retryQueue.Count >= MinCopyFailuresInARow); // for test-code
                if (!_dictionaryFileCopyParameters.TryGetValue(key, out dtItem))
                {
                    retVal = true;
                    if (!HasSeparateRetryQueue)
                    {
                        base.Enqueue(item, doResume);
                    }
                    else
                    {
                        // Trimming runs before the add so that, when room is short, the retry
                        // queues and then the oldest main-queue requests make space for the
                        // incoming one.
                        TrimQueueSize();
                        if (isFailingMachine)
                        {
                            EnqueueRetry(machineName, retryQueue, item);
                        }
                        else
                        {
                            base.Enqueue(item, doResume);
                        }
                    }

                    // The create time stored here is what DoUniqueCacheExpiration later compares
                    // against its cutoff.
                    _dictionaryFileCopyParameters.Add(key, item.CreateTimeUtc);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns null when the pool is inactive or the main queue is empty; retry queues are
        /// never dequeued from directly.
        /// </summary>
        public override FileCopyParameters Dequeue()
        {
            if (!_isActive)
            {
                return null;
            }

            FileCopyParameters retVal = null;

            lock (_lockQueue)
            {
                retVal = base.Dequeue();

                if (retVal != null)
                {
                    // Releasing the key lets the same file be requested again while this copy is
                    // in flight; FailedCopy relies on the key being absent to re-track the
                    // request.
                    _dictionaryFileCopyParameters.Remove(GetKey(retVal));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Persists or restores the queue, then appends a stats snapshot. Loading replaces all
        /// in-memory retry state with what the file holds.
        /// </summary>
        public override void ReadWrite(bool read)
        {
            int countRetryQueue = 0;

            // Reads, and writes for pools without retry queues, go straight to the base
            // serializer; only writes that have retry queues need the merge below.
            if (read || !HasSeparateRetryQueue)
            {
                lock (_lockQueue)
                {
                    base.ReadWrite(read);

                    if (read)
                    {
                        if (HasSeparateRetryQueue)
                        {
                            // Loaded requests all sit in the main queue, so any old per-machine
                            // queues are dropped and the probe timer restarts.
                            _machineRetryQueue.Clear();
                            _nextRetryQueueProcessTime = DateTime.UtcNow.AddSeconds(RetryRunFrequencySec);
                        }

                        // Rebuilds the dedupe index from the loaded queue using each request's
                        // saved create time, so requests saved long ago may lose their keys on the
                        // first expiration pass.
                        _dictionaryFileCopyParameters.Clear();
                        foreach (FileCopyParameters copyRequest in _queueData)
                        {
                            _dictionaryFileCopyParameters.Add(GetKey(copyRequest), copyRequest.CreateTimeUtc);
                        }
                    }
                }
            }
            else
            {
                // intentionally ignore "unprocessed retry requests" on startup if there is a separate retry queue,
                // since there is more work to be done to better support this option ("only retry to reach a machine continuously down for long periods")
                lock (_lockQueue)
                {
                    countRetryQueue = CountRetryQueue;
                    if (countRetryQueue == 0)
                    {
                        // With no retry requests, the main queue alone is written unchanged.
                        base.ReadWrite(read);
                    }
                    else
                    {
                        // Builds a combined queue: main-queue requests first, then each machine's
                        // retry requests in dictionary order, so a later read brings the retry
                        // requests back into the main queue.
                        Queue<FileCopyParameters> normalizedQueue = new Queue<FileCopyParameters>(_queueData.Count + countRetryQueue);
                        foreach (FileCopyParameters copyRequest in _queueData)
                        {
                            normalizedQueue.Enqueue(copyRequest);
                        }

                        foreach (KeyValuePair<string, Queue<FileCopyParameters>> machineRetryQueue in _machineRetryQueue)
                        {
                            foreach (FileCopyParameters copyRequest in machineRetryQueue.Value)
                            {
                                normalizedQueue.Enqueue(copyRequest);
                            }
                        }

                        // The base serializer writes whatever _queueData holds, so the combined
                        // queue is swapped in for the call and the real queue is put back in the
                        // finally block, even when writing throws.
                        Queue<FileCopyParameters> oldQueue = _queueData;
                        try
                        {
                            _queueData = normalizedQueue;
                            base.ReadWrite(read);
                        }
                        finally
                        { // even on failure, to minimize risk and also well after the base.ReadWrite call since that's what will use this read/write trick
                            _queueData = oldQueue;
                        }
                    }
                }
            }

            // we can do this outside of the above lock, because ListJob is thread safe (happy me)
            if (_isFirstIteration)
            {
                // The flag is cleared before loading, so a failed load is not repeated on later
                // calls.
                _isFirstIteration = false;
                _listStats.ReadWrite(true);
            }

            // intentionally don't lock to avoid deadlines (it;s ok if this isn't 100% accurate, metrics-wise)
            int countQueue = CountQueue;
            // countRetryQueue is filled only on the write path that has retry queues; reads and
            // pools without a retry queue record a retry count of zero.
            lock (_lockFileCopyQueue)
            {
                _listStats.Add(new FileCopyQueueJobPoolStats(DateTime.UtcNow, countQueue, countRetryQueue));
            }
        }

        /// <summary>
        /// Renders an HTML page: a summary table of current counts, a rule, then the section chosen
        /// by the "show" parameter.
        /// </summary>
        public string GetMonitorResults(IDictionary<string, string> parameters)
        {
            HtmlWriter htmlWriter = new HtmlWriter();
            MonitorFormat monitorFormat = MonitorFormat.Web;

            // parameter "show" must be provided to display anything other than the job-pool-stats
            MonitorShow monitorShow = MonitorShow.JobPoolStats;
            string monitorParameterShow = null;        
            string monitorNameFinal = MonitorName;
            // A "show" value that is missing or not a byte leaves the default stats section; a
            // valid one is appended to the title, e.g. "2" gives "file-copy-queue:show=2" and the
            // full retry-machine listing.
            if (parameters != null &&
                parameters.TryGetValue(MonitorParameterShow, out monitorParameterShow) &&
                byte.TryParse(monitorParameterShow, out byte monitorParameterShowValue))
            {
                monitorParameterShow = string.Format(":{0}={1}", MonitorParameterShow, monitorParameterShowValue);
                monitorNameFinal += monitorParameterShow;
                // A byte outside 0 to 3 still casts and matches no case in the switch, so only the
                // summary table is rendered.
                monitorShow = (MonitorShow)monitorParameterShowValue;
            }

            htmlWriter.Append(MonitorQuerySingleton.GetMonitorResultsTitle(monitorFormat, monitorNameFinal));

            // general high-level stats
            if (HasSeparateRetryQueue)
            {
                // Pools with retry queues show four key/value counts; pools without one show only
                // the main queue count.
                htmlWriter
                    .Table().TableKeyValueHeader()
                    .TableKeyValueRecord("Current-Queue-Count", CountQueue)
                    .TableKeyValueRecord("Current-Unique-Count", CountUniqueCachedItems)
                    .TableKeyValueRecord("Current-Retry-Machines-Count", CountRetryMachines)
                    .TableKeyValueRecord("Current-Retry-Queue-Count", CountRetryQueue)
                    .TableEnd();
            }
            else
            {
                htmlWriter
                    .Table().Tr().Th("Current-Queue-Count").TrEnd()
                    .Tr().Td(CountQueue).TrEnd().TableEnd();
            }

            htmlWriter.Hr();

            switch (monitorShow)
            {
                case MonitorShow.JobPoolStats: // by default show the job pool stats
                {
                    // The stats list is read under the same lock that guards its writes in
                    // ReadWrite.
                    lock (_lockFileCopyQueue)
                    {
                        htmlWriter.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _listStats.ListData, true));
                    }
                }
                break;

                case MonitorShow.RetryMachines:
                case MonitorShow.RetryMachinesFull:
                {
                    // When there are no retry queues, these show values render nothing below the
                    // summary.
                    if (_machineRetryQueue != null)
                    {
                        bool isMonitorShowFull = (monitorShow == MonitorShow.RetryMachinesFull);

                        htmlWriter.Table().Tr().Th("Machine").Th("Retry-Queue-Count");
                        if (isMonitorShowFull)
                        {
                            htmlWriter.Th("Retry-Details");
                        }
                        htmlWriter.TrEnd();

                        lock (_lockQueue)
                        {
                            foreach (KeyValuePair<string, Queue<FileCopyParameters>> machineRetryQueue in _machineRetryQueue)
                            {
                                Queue<FileCopyParameters> retryQueue = machineRetryQueue.Value;
                                // Guards against a null queue value, in which case the row shows a
                                // count of zero.
                                int countRetryQueue = retryQueue?.Count ?? 0;
                                htmlWriter.Tr().Td(machineRetryQueue.Key).Td(countRetryQueue);
                                if (isMonitorShowFull)
                                {
                                    if (countRetryQueue > 0)
                                    {
                                        htmlWriter.Td();
                                        int index = 0;
                                        foreach (FileCopyParameters copyRequest in retryQueue)
                                        {
                                            // The pivoted header is written before the first
                                            // request and the footer after the last one, e.g. with
                                            // 3 queued requests the output is header, content,
                                            // content, content, footer.
                                            if (index++ == 0)
                                            {
                                                htmlWriter.Append(copyRequest.GetMonitorHeaderPivoted(monitorFormat));
                                            }
                                            htmlWriter.Append(copyRequest.GetMonitorContentPivoted(monitorFormat));
                                            if (index == countRetryQueue)
                                            {
                                                htmlWriter.Append(copyRequest.GetMonitorFooter(monitorFormat));
                                            }
                                        }
                                        htmlWriter.TdEnd();
                                    }
                                    else
                                    {
                                        htmlWriter.Td("&nbsp;");
                                    }
                                }
                                htmlWriter.TrEnd();
                            }
                        }
                        htmlWriter.TableEnd();
                    }
                }
                break;

                case MonitorShow.UniqueCache:
                {
                    lock (_lockQueue)
                    {
                        // Keys are copied and sorted so rows appear in a stable order; each row is
                        // numbered from 1.
                        int countUnique = _dictionaryFileCopyParameters.Count;
                        if (countUnique > 0)
                        {
                            List<string> listUniqueKeys = new List<string>(countUnique);
                            listUniqueKeys.AddRange(_dictionaryFileCopyParameters.Keys);
                            listUniqueKeys.Sort();

                            htmlWriter.Table().Tr().Th("#").Th("Create-Date (UTC)").Th("Key").TrEnd();
                            for (int i = 0; i < countUnique; i += 1)
                            {
                                string key = listUniqueKeys[i];
                                // The lookup always finds the key, because the keys came from this
                                // dictionary under the same lock.
                                _dictionaryFileCopyParameters.TryGetValue(key, out DateTime createTimeUtc);
                                htmlWriter
                                    .Tr().Td(string.Format("{0}", i + 1)).Td(DateTimeUtility.GetString(createTimeUtc, DateTimeUtility.Format.IsoMillisecondsUtc)).Td(key).TrEnd();
                            }
                            htmlWriter.TableEnd();
                        }
                    }
                }
                break;
            }

            htmlWriter.BodyEndHtmlEnd();
            return htmlWriter.ToString();
        }
        #endregion

        #region Other methods
        /// <summary>
        /// Invoked when a copy succeeds
        /// </summary>
        public void SuccessfulCopy(FileCopyParameters item)
        {
            // On success, the machine's whole retry queue, if any, is appended to the end of the
            // main queue and its entry removed, so the machine stops counting as failing.
            string machineName = item.MachineName;

            // test-code
            if (HasSeparateRetryQueue)
            {
                lock (_lockQueue)
                {
                    if (!string.IsNullOrEmpty(machineName) &&
                        _machineRetryQueue.TryGetValue(machineName, out Queue<FileCopyParameters> retryQueue))
                    {
                        _machineRetryQueue.Remove(machineName);
                        MoveQueueToMainQueue(retryQueue);
                    }
                }
            }

            // Reports the machine as reachable even when the pool has no retry queue or no retry
            // entry for the machine.
            ApplicationCheck?.Add(FileCopyQueueInaccessibleMachineCheck, machineName, true);
        }

        /// <summary>
        /// Invoked when a copy fails
        /// </summary>
        /// <param name="item"></param>
        public void FailedCopy(FileCopyParameters item)
        {
            // Requests with no machine name are ignored, and nothing is reported for them.
            string machineName = item.MachineName;
            if (string.IsNullOrEmpty(machineName))
            {
                return;
            }

            if (HasSeparateRetryQueue)
            {
                Queue<FileCopyParameters> retryQueue = null;

                string key = GetKey(item);
                lock (_lockQueue)
                {
                    // if we need to retry this, do not admin it to the list
                    if (!_dictionaryFileCopyParameters.TryGetValue(key, out DateTime dtItem))
                    {
                        // Runs only when no equal request is tracked; since Dequeue removed the
                        // key, a just-failed request normally passes, while one already
                        // re-requested meanwhile is left alone.
                        if (!_machineRetryQueue.TryGetValue(machineName, out retryQueue))
                        {
                            retryQueue = new Queue<FileCopyParameters>();
                            _machineRetryQueue.Add(machineName, retryQueue);
                        }

                        // The main queue is moved only when the count equals the threshold
                        // exactly, e.g. with 5 it happens on the sixth failure, when 5 requests
                        // are already waiting; from then on Enqueue routes new requests to the
                        // retry queue.
                        if (retryQueue.Count == MinCopyFailuresInARow) // test-code
                        {
                            MoveMainQueueToRetryQueue(machineName, retryQueue);
                        }

                        // test-code
                        TrimQueueSize();

                        // The failed request goes to the back of the machine's retry queue and is
                        // tracked again, so an equal new request is rejected until the retry is
                        // handled.
                        EnqueueRetry(machineName, retryQueue, item);
                        _dictionaryFileCopyParameters.Add(key, item.CreateTimeUtc);
                    }
                }

                ApplicationCheck?.Add(FileCopyQueueInaccessibleMachineCheck, machineName, false);
            }
            else
            {
                // Without retry queues, the failed request simply goes back into the main queue
                // through the normal dedupe path, with doResume false.
                Enqueue(item, false); // see "test-code" note in Enqueue about doResume=false => "nothing changed since we just dequeued/failed it"
            }
        }

        /// <summary>
        /// Renames requests in the main queue (exact, case-sensitive match) and moves the source
        /// machine's retry requests into the target machine's retry queue, creating it if needed;
        /// the emptied source entry stays in the retry dictionary.
        /// </summary>
        public void ChangeMachineNameForTesting(string fromMachine, string toMachine)
        {
            lock (_lockQueue)
            {
                foreach (FileCopyParameters copyRequest in _queueData)
                {
                    if (copyRequest.MachineName.Equals(fromMachine))
                    {
                        copyRequest.MachineName = toMachine;
                    }
                }

                if (HasSeparateRetryQueue && _machineRetryQueue.TryGetValue(fromMachine, out Queue<FileCopyParameters> fromMachineRetryQueue))
                {
                    if (!_machineRetryQueue.TryGetValue(toMachine, out Queue<FileCopyParameters> toMachineRetryQueue))
                    {
                        toMachineRetryQueue = new Queue<FileCopyParameters>();
                        _machineRetryQueue.Add(toMachine, toMachineRetryQueue);
                    }

                    while (fromMachineRetryQueue.Count > 0)
                    {
                        FileCopyParameters copyRequest = fromMachineRetryQueue.Dequeue();
                        copyRequest.MachineName = toMachine;
                        toMachineRetryQueue.Enqueue(copyRequest);
                    }
                }
            }
        }

        /// <summary>
        /// One work pass: the base work runs first, then dedupe-key expiration, then retry-queue
        /// handling, and all of it is skipped while the pool is inactive.
        /// </summary>
        protected override void DoWork()
        {
            if (!_isActive)
            {
                return;
            }

            // base implementation has built-in debouncing/semaphore read/write to serialize
            base.DoWork();

            // Both follow-up steps read this timestamp rather than the clock.
            _utcNow = DateTime.UtcNow;

            // expire "unique cache items", because, as alluded to in the ParameterMinAgeToExpireUniqueCacheItemDescription header description, we can't let these grow unbounded;
            // mitigate unexpected condition that a unique item can't be removed, and also have a way to tweak/adapt this solution over time
            DoUniqueCacheExpiration();

            DoRetryQueueHandling();
        }

        /// <summary>
        /// At most once per RetryRunFrequencySec, probes each retry machine and returns the queued
        /// requests of every reachable machine to the main queue.
        /// </summary>
        private void DoRetryQueueHandling()
        {
            if (!HasSeparateRetryQueue || (_utcNow < _nextRetryQueueProcessTime))
            {
                // not yet time to check for movement of items in the retry machine queue
                return;
            }

            // The timer counts machines that were moved back and is stopped only when there were
            // retry machines to probe.
            LoggerTimer timer = new LoggerTimer(Log); // intentionally track like this, since we only newly enter the retry queue in-memory on the timer interval, processing is a no-op so don't bother w/ delta-counter and log work
            bool isResume = false;
            // The next run is scheduled before probing, so a slow or failing probe pass does not
            // run again on the next DoWork.
            _nextRetryQueueProcessTime = _utcNow.AddSeconds(RetryRunFrequencySec);

            string machineName = string.Empty;
            int countRetryMachines = 0;
            lock (_lockQueue)
            {
                countRetryMachines = _machineRetryQueue.Count;
                if (countRetryMachines > 0)
                {
                    List<string> listMachinesToRemove = new List<string>(countRetryMachines);

                    foreach (KeyValuePair<string, Queue<FileCopyParameters>> retryQueue in _machineRetryQueue)
                    {
                        machineName = retryQueue.Key;

                        // Each probe lists a remote directory while _lockQueue is held, so
                        // Enqueue, Dequeue and the other locked calls wait for all probes to
                        // finish.
                        if (HasConnectivity(machineName))
                        {
                            MoveQueueToMainQueue(retryQueue.Value);
                            listMachinesToRemove.Add(machineName);

                            ++timer.Counter;
                            isResume = true;
                        }
                    }

                    // Entries are removed after the loop, because removing from a Dictionary while
                    // enumerating it throws InvalidOperationException.
                    if (timer.Counter > 0)
                    {
                        // do this after the enumeration as to not invoke mutating _machineRetryQueue during the enumeration in the above (lest an error occur)
                        foreach (string machineNameToRemove in listMachinesToRemove)
                        {
                            _machineRetryQueue.Remove(machineNameToRemove);
                        }
                    }
                }
            }

            if (countRetryMachines > 0)
            {
                timer.Stop();
            }

            // Resume runs after the lock is released, and only if some requests were returned to
            // the main queue.
            if (isResume)
            {
                Resume();
            }
        }

        /// <summary>
        /// Removes dedupe keys older than the configured minimum age; only the keys go, and the
        /// queued requests stay where they are, so an equal request can be queued again after
        /// expiry.
        /// </summary>
        private void DoUniqueCacheExpiration()
        {
            // intentionally log an info-level message if work was done
            LoggerTimer timer = new LoggerTimer(Log);
            int countUnique = 0;
            // Cutoff example: with a 300-second age and _utcNow at 12:10:00, keys created at or
            // before 12:05:00 are removed.
            DateTime dtCutoffCreateTimeUtc = _utcNow.AddSeconds(-_minAgeToExpireUniqueCacheItem);
            lock (_lockQueue)
            {
                countUnique = _dictionaryFileCopyParameters.Count;
                if (countUnique > 0)
                {
                    List<string> keysToRemove = new List<string>(countUnique);

                    foreach (KeyValuePair<string, DateTime> uniqueCacheItem in _dictionaryFileCopyParameters)
                    {
                        if (uniqueCacheItem.Value <= dtCutoffCreateTimeUtc)
                        {
                            ++timer.Counter;
                            keysToRemove.Add(uniqueCacheItem.Key);
                        }
                    }

                    // Removal happens after the scan for the same reason as in
                    // DoRetryQueueHandling: the dictionary cannot change during enumeration.
                    if (timer.Counter > 0)
                    {
                        foreach (string keyToRemove in keysToRemove)
                        {
                            _dictionaryFileCopyParameters.Remove(keyToRemove);
                        }
                    }
                }
            }

            if (countUnique > 0)
            {
                timer.Stop();
            }
        }

        /// <summary>
        /// Any exception from the remote listing, whatever its cause, is treated as no
        /// connectivity.
        /// </summary>
        private bool HasConnectivity(string machine)
        {
            try
            {
                FileSystemUtility.GetFiles(machine, new FileSearchRequest(ConnectivityCheckFilesPath), Log);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// After base setup, the loaded stats are sorted and given the pool's logger.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            _listStats.Sort();
            _listStats.Log = Log;
        }

        /// <summary>
        /// Appends every request in the given queue to the tail of the main queue in order, leaving
        /// the given queue empty; their dedupe keys stay, since the requests are still queued.
        /// </summary>
        private void MoveQueueToMainQueue(Queue<FileCopyParameters> queue)
        {
            lock (_lockQueue)
            {
                while (queue.Count > 0)
                {
                    FileCopyParameters copyRequest = queue.Dequeue();
                    _queueData.Enqueue(copyRequest);
                }
            }
        }

        /// <summary>
        /// Rebuilds the main queue, sending this machine's requests (exact, case-sensitive name
        /// match) to its retry queue and keeping all others in their original order.
        /// </summary>
        private void MoveMainQueueToRetryQueue(string machineName, Queue<FileCopyParameters> retryQueue)
        {
            lock (_lockQueue)
            {
                Queue<FileCopyParameters> workQueue = _queueData;
                _queueData = new Queue<FileCopyParameters>(MaxQueueSize);
                while (workQueue.Count > 0)
                {
                    FileCopyParameters copyRequest = workQueue.Dequeue();
                    if (machineName.Equals(copyRequest.MachineName))
                    {
                        retryQueue.Enqueue(copyRequest);
                    }
                    else
                    {
                        _queueData.Enqueue(copyRequest);
                    }
                }
            }
        }
                                
        /// <summary>
        /// Makes room for one incoming request while treating main-queue and retry requests as
        /// sharing MaxQueueSize; afterwards main plus retry counts fall below the limit unless only
        /// main-queue requests remain.
        /// </summary>
        private void TrimQueueSize()
        {
            int maxQueueSize = MaxQueueSize;
            lock (_lockQueue)
            {
                // A full or over-full main queue takes the severe path: all retry requests are
                // dropped, then the oldest main requests are dropped until one slot is free, e.g.
                // with a limit of 100 and 100 queued, one request is dropped.
                int countAvailableMainQueue = maxQueueSize - _queueData.Count;
                if (countAvailableMainQueue <= 0)
                {
                    // optimization: if there is no available main-queue space, just nuke the contents of all retry queues as part of pruning abandoned work, intentionally done after persisting a deep-queue across restarts in the first place
                    ClearRetryQueues();

                    // if the main queue is empty after clearing all the retry queues, good enough, proceed with normal dequeuing logic to trim it down to allow for an incoming request
                    // this case was hit during regression testing, once we added back enforcing memory-queue limits after allowing Enqueue to overflow
                    while (_queueData.Count >= maxQueueSize)
                    {
                        HandleOverflowDequeuedItem(_queueData.Dequeue());
                    }
                    return;
                }

                // absent condition, would otherwise be optimization that first checks present the # of items in the retry queue, before doing Linq queries and such, before we figure out that there isn't enough to really dip down into the retry queue to nuke their contents anyways
                int countRetryQueue = CountRetryQueue;
                // Trimming is needed only when main plus retry requests reach the limit. Each pass
                // drops the oldest request from every machine's queue. E.g. a limit of 100, a main
                // queue of 97 (room 3), and retry queues A=4 and B=1: pass one leaves A=3 and
                // removes B, for a total of 3; pass two leaves A=2, for a total of 2, and stops.
                if (countRetryQueue >= countAvailableMainQueue)
                {
                    List<string> machinesToRemove = new List<string>(); // used to clear out retry machine-queues with 0 size at the end of each iteration

                    // keep going through the retry queues until we have enough space to accomodate the incoming enqueue request
                    do
                    {
                        foreach (KeyValuePair<string, Queue<FileCopyParameters>> machineRetryQueue in _machineRetryQueue)
                        {
                            Queue<FileCopyParameters> retryQueue = machineRetryQueue.Value;
                            if (retryQueue.Count > 0)
                            {
                                HandleOverflowDequeuedItem(retryQueue.Dequeue());
                                countRetryQueue -= 1;
                            }

                            if (retryQueue.Count == 0)
                            {
                                machinesToRemove.Add(machineRetryQueue.Key); // prepare to clear out retry machine-queues with 0 size at the end of each iteration, after we exit enumerating over the dictionary of retry machine=queues
                            }
                        }

                        // optimization: only clear out the _machinRetryQueue that are empty after we are sure we are done enumerating over the dict and its dependency on queue contents
                        int countToRemove = machinesToRemove.Count;
                        if (countToRemove > 0)
                        {
                            for (int i = 0; i < countToRemove; i += 1)
                            {
                                _machineRetryQueue.Remove(machinesToRemove[i]);
                            }
                            machinesToRemove.Clear();
                        }
                    }
                    while (countRetryQueue >= countAvailableMainQueue && _machineRetryQueue.Count > 0);
                }
            }
        }

        /// <summary>
        /// Drops every retry request and releases its dedupe key, then forgets all retry machines;
        /// a null or empty retry dictionary is a no-op.
        /// </summary>
        private void ClearRetryQueues()
        {
            lock (_lockQueue)
            {
                int countRetryMachines = _machineRetryQueue?.Count ?? 0;
                if (countRetryMachines > 0)
                {
                    foreach (Queue<FileCopyParameters> retryQueue in _machineRetryQueue.Values)
                    {
                        while (retryQueue.Count > 0)
                        {
                            HandleOverflowDequeuedItem(retryQueue.Dequeue());
                        }
                    }
                    _machineRetryQueue.Clear();
                }
            }
        }

        /// <summary>
        /// Dropped requests release their dedupe keys, so an equal request can be queued again
        /// later; a null item is ignored.
        /// </summary>
        protected override void HandleOverflowDequeuedItem(FileCopyParameters item)
        {
            // intentionally lazy-remove the overflow item, off the lock
            if (item != null)
            {
                _dictionaryFileCopyParameters.Remove(GetKey(item));
            }
        }

        /// <summary>
        /// The indexer assignment adds the machine's entry if it is missing and otherwise keeps it
        /// pointing at the same queue.
        /// </summary>
        private void EnqueueRetry(string machineName, Queue<FileCopyParameters> retryQueue, FileCopyParameters item)
        {
            retryQueue.Enqueue(item);
            _machineRetryQueue[machineName] = retryQueue;
        }
        #endregion
    }
}
