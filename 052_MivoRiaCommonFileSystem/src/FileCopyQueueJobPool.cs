/*
 * Runs a singleton queue that copies local files to remote machines, throttling copies per machine
 * and for large files, with an optional per-machine retry queue for machines that keep failing.
 * Callers add work through SendLocalFileToRemoteMachine or Enqueue. The base pool's workers pull
 * through Dequeue, which dispatches an item only when its machine has a free slot, and results
 * come back through SuccessfulCopy, FailedCopy and RemoveFromActiveRequests. A unique dictionary
 * keyed by GetKey mirrors the queued items in the main and retry queues so duplicates are merged,
 * and the paths here that drop an item also remove its key. DoWork moves retry queues back once a
 * machine answers and expires in-flight copies that lingered too long, while ReadWrite persists
 * the main and retry queues together with a rolling stats list; Init must run before anything is
 * queued.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

using static System.Environment;

namespace MivoRia.Common.FileSystem
{
  /// <summary>
  /// Relies on the main queue _queueData, its lock _lockQueue, MaxQueueSize, Log and the worker
  /// loop from QueueJobPool. It implements IMonitorQuery so the monitor page can render its state
  /// and act on it through GetMonitorResults.
  /// </summary>
  public class FileCopyQueueJobPool : QueueJobPool<FileCopyParameters, FileCopyJob>, IMonitorQuery
  {
    public const string ClassName = nameof(FileCopyQueueJobPool);
    /// <summary>
    /// Monitor query parameter naming a machine whose retry queue should be moved back into the
    /// main queue; it is ignored when the show parameter parses as a byte.
    /// </summary>
    public const string MonitorParameterMoveOutOfRetryQueue = "move_out_of_retry_queue";
    public const string MonitorParameterShow = "show";

    const string ParameterIsActive = "FileCopyQueueJobPoolIsActive";
    const bool ParameterIsActiveDefault = true;
    const string ParameterDoLimitLargeFileJobs = "FileCopyQueueJobPoolDoLimitLargeFileJobs";
    const string ParameterDoLimitLargeFileJobsDescription = "If set, it'll limit the number of jobs in the pool that can queue large files";
    const bool ParameterDoLimitLargeFileJobsDefault = false;
    const string ParameterLargeFileCopyQueueMinSize = "FileCopyQueueJobPoolLargeFileCopyQueueMinSize";
    const string ParameterLargeFileCopyQueueMinSizeDescription = "Specifies the file size above which Large File limiting will consider a file large";
    /// <summary>
    /// Feeds MaxCacheSize, which the constructor copies into the base MaxQueueSize; a later change
    /// only updates the static value.
    /// </summary>
    const string ParameterMaxCacheSizeSize = "FileCopyQueueMaxCacheSize";
    const string ParameterMaxParallelJobs = "FileCopyQueueMaxParallelJobs";
    const string ParameterMaxParallelJobsDescription = "Specifies the max-#-of-parallel file-copy jobs to run.";
    const string ParameterMaxParallelJobsForLargeFilePercentage = "FileCopyQueueJobPoolMaxParallelJobsForLargeFilePercentage";
    const string ParameterMaxParallelJobsForLargeFilePercentageDescription = "Specifies the max-%-of-parallel file-copy jobs to run on large files.";
    const string ParameterMaxParallelJobsMachinePercentage = "FileCopyQueueMaxParallelJobsMachinePercentage";
    const string ParameterMaxParallelJobsMachinePercentageDescription = "Specifies the max-%-of-parallel-file-copy jobs to run per machine out of the total number of parallel jobs.";
    const string ParameterMaxRetry = "FileCopyQueueMaxRetry";
    const string ParameterMaxRetryDescription = "Specifies the max-#-of-retries before giving up on doing a file-copy.";
    const string ParameterMaxStats = "FileCopyQueueMaxStats";
    const string ParameterMaxStatsDescription = "Specifies the max-#-of-stats to cache in memory & disk, for monitoring purposes.";
    const string ParameterMinAgeToExpireActiveCopyRequest = "FileCopyQueueMinAgeToExpireActiveCopyRequest";
    /// <summary>
    /// Threshold on a machine's retry-queue length. Once it is reached, new requests for that
    /// machine go straight to its retry queue, and FailedCopy pulls the machine's main-queue items
    /// across.
    /// </summary>
    const string ParameterMinCopyFailuresInARow = "FileCopQueueMinCopyFailuresInARow";
    const string ParameterMinCopyFailuresInARowDescription = "Specifies the minimum number of copy failures in a row before marking the machine as failing.";
    const string ParameterRetryRunFrequencySec = "FileCopyQueueRetryRunFrequencySec";
    const string ParameterRetryRunFrequencySecDescription = "Specifies the number of seconds before retrying any file-copies in the retry queue.";
    const string ParameterRetrySleepSec = "FileCopyQueueMaxRetrySleepSec";
    const string ParameterRetrySleepSecDescription = "Specifies the #-of-seconds to wait between file-copy retries.";
    const string ParameterUseStreaming = "FileCopyQueueUseStreaming";
    const string ParameterUseStreamingDescription = "If set, it'll cause file-copy transfers to occur via streaming rather than by chunking.";
    const bool ParameterUseStreamingDefault = false;
    const string ParameterUseRetryQueue = "FileCopyQueueUseRetryQueue";
    const string ParameterUseRetryQueueDescription = "Specifies whether the file copies should store failed copies in a separate queue.";
    const bool ParameterUseRetryQueueDefault = true;
    /// <summary>
    /// Check name under which ApplicationCheck records whether a remote machine was reachable.
    /// </summary>
    const string FileCopyQueueInaccessibleMachineCheck = "FileCopyQueueInaccessibleMachineCheck";

    /// <summary>
    /// NewLine comes from the static using of System.Environment.
    /// </summary>
    static readonly string ParameterIsActiveDescription = "If set, it'll activate the 'FileCopyQueueJobPool'." + NewLine +
      "Only turn this off as needed, namely for diagnostic / troubleshooting purposes.";

    /// <summary>
    /// Limits for LargeFileMinSize, which IsLargeFile compares against FileInfo.Length, so these
    /// values are byte counts.
    /// </summary>
    static readonly MivoRia.Common.Core.Configuration.ConfigParameterIntegerLimits 
      ParameterLargeFileCopyQueueMinSizeLimits = new MivoRia.Common.Core.Configuration.ConfigParameterIntegerLimits(50000000, 10000000, 1000000000);
    static readonly string ParameterMaxCacheSizeSizeDescription = "Specifies the max-#-of-file-copy-requests in the 'FileCopyQueueJobPool' "
      + "before removing the oldest requests in the queue.";

    static readonly MivoRia.Common.Core.Configuration.ConfigParameterIntegerLimits ParameterMaxParallelJobsForLargeFilePercentageLimits = new ConfigParameterIntegerLimits(25, 10, 90);
    static readonly MivoRia.Common.Core.Configuration.ConfigParameterIntegerLimits ParameterMaxParallelJobsMachinePercentageLimits = new ConfigParameterIntegerLimits(25, 10, 100);

    /// <summary>
    /// Together with ParameterRetrySleepSecLimits it bounds MaxTooOldSec, which is RetrySleepSec
    /// multiplied by MaxRetry and sets the age past which queued items are dropped.
    /// </summary>
    internal static readonly MivoRia.Common.Core.Configuration.ConfigParameterIntegerLimits ParameterMaxRetryLimits = new ConfigParameterIntegerLimits(1440, 0, 10080);
    static readonly MivoRia.Common.Core.Configuration.ConfigParameterIntegerLimits ParameterMaxStatsLimits = new ConfigParameterIntegerLimits(100, 10, 1000);

    static readonly string ParameterMinAgeToExpireActiveCopyRequestDescription = "Specifies the min-age (in seconds) to expire active copy requests in the 'FileCopyQueueJobPool'."
      + "\r\nThis is needed as a fail-safe in case somehow an active job took too long to get copied, and doesn't hold up other requests to the same remote machine, "
      + "based on the 'FileCopyQueueMaxParallelJobsMachinePercentage' setting.";

    /// <summary>
    /// These values are in seconds, and the arithmetic spells out minutes: for example, 2 * 60 + 30
    /// is 150 seconds.
    /// </summary>
    static readonly MivoRia.Common.Core.Configuration.ConfigParameterIntegerLimits ParameterMinAgeToExpireActiveCopyRequestLimits = new ConfigParameterIntegerLimits(5 * 60, 2 * 60 + 30, 60 * 60);

    static readonly MivoRia.Common.Core.Configuration.ConfigParameterIntegerLimits ParameterMinCopyFailuresInARowLimits = new ConfigParameterIntegerLimits(5, 1, 1000);
    static readonly MivoRia.Common.Core.Configuration.ConfigParameterIntegerLimits ParameterRetryRunFrequencySecLimits = new ConfigParameterIntegerLimits(5 * 60, 15, 60 * 60);
    internal static readonly MivoRia.Common.Core.Configuration.ConfigParameterIntegerLimits ParameterRetrySleepSecLimits = new ConfigParameterIntegerLimits(60, 15, 5 * 60);

    /// <summary>
    /// Built once when the type loads. The enum list pairs each MonitorShow value with its byte
    /// number, which is the form the show parameter must take because GetMonitorResults parses it
    /// with byte.TryParse.
    /// </summary>
    static readonly string MonitorDescriptionString = "Displays the current & most recent history of the state of the file-copy-queue. Use "
      + $"the '{MonitorParameterMoveOutOfRetryQueue}' to move a specific machine out of the retry queue into the main queue." + "<br/>"
      + $"Use the '{MonitorParameterShow}' parameter to display different state data for the file-copy-queue, namely:" + "<br/>"
      + string.Join("<br/>", Enum.GetValues(typeof(MonitorShow)).Cast<MonitorShow>().Select(item => $"&gt; {(byte)item} = {item}"));
    /// <summary>
    /// Selects the detail view that GetMonitorResults renders. Callers pass the value as a byte, so
    /// reordering or inserting members changes what a given number selects.
    /// </summary>
    public enum MonitorShow
    {
      JobPoolStats,
      RetryMachines,
      RetryMachinesFull,
      UniqueCache,
      ActiveMachineCounts,
      ActiveLargeJobs
    }

    #region TimeIntervalKeys

    /// <summary>
    /// Each key/description pair below is passed to TimeIntervalMetricJob.AddMetric; the
    /// descriptions use nameof, so they follow renames of the methods they cite.
    /// </summary>
    static readonly string TimeIntervalKeyExpireActiveRequestHandlingDescription = "Counts how many active requests that have lingered for too long that needed expiring, " 
      + $"if any got expired, via the method '{ClassName}.{nameof(DoExpireActiveRequestsHandling)}'.";
    const string TimeIntervalKeyExpireActiveRequestHandling = ClassName + ".ExpireActiveRequestHandling";

    static readonly string TimeIntervalKeyRemoveByExpireRetryQueueDescription = "Counts how many file-copy items got removed from the retry file-copy-queues as per the items being too old, " 
      + $"via the method '{ClassName}.{nameof(ExpireRetryQueue)}'.";
    const string TimeIntervalKeyRemoveByExpireRetryQueue = ClassName + ".RemoveByExpireRetryQueue";

    static readonly string TimeIntervalKeyRemoveByMachineDescription = "Counts how many machines got removed from the file-copy-queues as per no longer being actively used, " 
      + $"via the method '{ClassName}.{nameof(RemoveByMachine)}'.";
    const string TimeIntervalKeyRemoveByMachine = ClassName + "." + nameof(RemoveByMachine);

    static readonly string TimeIntervalKeyRemoveByMachineFilesDescription = "Counts how many files got removed from the file-copy-queues as per their destination machines no longer being actively used, " 
      + $"via the method '{ClassName}.{nameof(RemoveByMachine)}'.";
    const string TimeIntervalKeyRemoveByMachineFiles = ClassName + ".RemoveByMachineFiles";

    static readonly string TimeIntervalKeyRetryQueueHandlingDescription = "Counts how many machines have a lost connection and are getting retried for having connectivity, " 
      + $"via the method '{ClassName}.{nameof(DoRetryQueueHandling)}'.";
    const string TimeIntervalKeyRetryQueueHandling = ClassName + ".RetryQueueHandling";

    static readonly string TimeIntervalKeyRetryQueueHandlingNoConnectivityMachineRemovalsDescription = "Counts how many machines that had a lost connection, and have expired out all of its file-copy items, " 
      + $"have been removed due to fully expired items, via the method '{ClassName}.{nameof(DoRetryQueueHandling)}'.";
    const string TimeIntervalKeyRetryQueueHandlingNoConnectivityMachineRemovals = ClassName + ".RetryQueueHandlingNoConnectivityMachineRemovals";

    static readonly string TimeIntervalKeyRetryQueueHandlingReconnectedDescription = "Counts how many machines that had a lost connection have now re-established its connection, " 
      + $"via the method '{ClassName}.{nameof(DoRetryQueueHandling)}'." 
      + "If reconnected, it will re-apply all of its retry-queue data back into the main queue.";
    const string TimeIntervalKeyRetryQueueHandlingReconnected = ClassName + ".RetryQueueHandlingReconnected";

    static readonly string TimeIntervalKeyUniqueCacheFixesDescription = "Counts how many times the unique cache was corrected due to being in an inconsistent state. Ideally this should be 0.";
    const string TimeIntervalKeyUniqueCacheFixes = ClassName + ".UniqueCacheFixes";

    #endregion

    #region Private Data
    /// <summary>
    /// Static switch read by Dequeue, EnqueueInternal, DoWork and SendLocalFileToRemoteMachine.
    /// When it is false nothing is queued, dispatched or processed, but the queues keep their
    /// contents.
    /// </summary>
    static bool _isActive = true;

    static bool _doLimitLargeFileJobs = false;

    static bool _useRetryQueue = true;

    static bool _useStreaming = false;

    /// <summary>
    /// Static lock that guards singleton creation and teardown in Init and Term, and guards the
    /// stats list in ReadWrite and the monitor; the queues themselves use the base class's
    /// _lockQueue.
    /// </summary>
    static object _lockFileCopyQueue = new object();
    static int _maxCacheSize = ParameterMaxQueueSizeLimits.DefaultInt;
    static int _maxParallelFileCopyJobs = ParallelJobLimits.DefaultInt;
    /// <summary>
    /// Derived counts, recomputed from the matching percentage fields whenever the total or the
    /// percentage changes; 1 is only the value before the first computation.
    /// </summary>
    static int _maxParallelFileCopyJobsForLargeFiles = 1;
    static int _maxParallelFileCopyJobsForLargeFilesPercentage = ParameterMaxParallelJobsForLargeFilePercentageLimits.DefaultInt;
    static int _maxParallelFileCopyJobsPerMachine = 1;
    static int _maxParallelFileCopyJobsPerMachinePercentage = ParameterMaxParallelJobsMachinePercentageLimits.DefaultInt;
    static int _maxRetry = ParameterMaxRetryLimits.DefaultInt;
    static int _maxStats = ParameterMaxStatsLimits.DefaultInt;
    static int _minAgeToExpireActiveCopyRequest = ParameterMinAgeToExpireActiveCopyRequestLimits.DefaultInt;
    static int _minCopyFailuresInARow = ParameterMinCopyFailuresInARowLimits.DefaultInt;
    static int _retryRunFrequencySec = ParameterRetryRunFrequencySecLimits.DefaultInt;
    static int _retrySleepSec = ParameterRetrySleepSecLimits.DefaultInt;

    const string ConnectivityCheckFilesPath = @"c:\";
    const string CacheFileName = "file_copy_queue_job_pool_cache.dat.gz";
    const byte CurrentFileVersion = 1;

    const string CacheStatsFileName = "file_copy_queue_job_pool_stats_cache.dat.gz";
    const byte CurrentStatsFileVersion = 1;

    /// <summary>
    /// Makes the first ReadWrite call load the saved stats list from disk before appending to it.
    /// </summary>
    bool _isFirstIteration = true;
    /// <summary>
    /// _utcNow holds the time of the last DoRetryQueueHandling or DoExpireActiveRequestsHandling
    /// pass, and RemoveByMachine reuses it as its metric timestamp.
    /// </summary>
    DateTime _nextRetryQueueProcessTime, _utcNow;
    ListJob<FileCopyQueueJobPoolStats> _listStats;
    /// <summary>
    /// Unique cache mapping each GetKey string to its queued item. It covers the main queue and the
    /// retry queues but not dispatched items, because Dequeue removes those; EnqueueInternal uses
    /// it to merge duplicates.
    /// </summary>
    Dictionary<string, FileCopyParameters> _dictionaryFileCopyParameters;
    /// <summary>
    /// Per-machine retry queues. The field is null when the pool is built without a separate retry
    /// queue, and HasSeparateRetryQueue tests exactly that.
    /// </summary>
    Dictionary<string, Queue<FileCopyParameters>> _machineRetryQueue;
    /// <summary>
    /// In-flight copies per machine, used to enforce MaxParallelFileCopyJobsPerMachine. Dequeue
    /// adds an entry on dispatch; RemoveFromActiveRequests removes it, or
    /// DoExpireActiveRequestsHandling does after MinAgeToExpireActiveCopyRequest seconds.
    /// </summary>
    Dictionary<string, HashSet<FileCopyParameters>> _dictionaryMachineToActiveRequests = new Dictionary<string, HashSet<FileCopyParameters>>();
    /// <summary>
    /// Fixed at construction from MaxTooOldSec, so later changes to MaxRetry or RetrySleepSec do
    /// not change how IsRemovable judges age.
    /// </summary>
    TimeSpan _spanTooOld;
    static FileCopyQueueJobPool _instance;
    #endregion

    #region Public Properties
    public static bool DoLimitLargeFileJobs
    {
      get { return _doLimitLargeFileJobs; }
      // Turning the limit off empties the set of active large jobs. If the limit is turned back
      // on, the large-file slot count then starts from zero rather than from stale entries.
      set 
      {
        _doLimitLargeFileJobs = value;
        
        if (!_doLimitLargeFileJobs)
        {
          _instance?.ClearSetLargeFileJobs();
        }
      }
    }

    public static FileCopyQueueJobPool Instance { get { return _instance; } }

    public static bool IsActive
    {
      get { return _isActive; }
      set { _isActive = value; }
    }

    /// <summary>
    /// Size in bytes at or above which IsLargeFile treats a file as large; it is set through
    /// configuration or the unit-test helper.
    /// </summary>
    public static int LargeFileMinSize { get; private set; } = ParameterLargeFileCopyQueueMinSizeLimits.DefaultInt;

    public static int MaxCacheSize
    {
      get { return _maxCacheSize; }
      set { _maxCacheSize = ParameterMaxQueueSizeLimits.Validate(value); }
    }

    public static int MaxParallelFileCopyJobs
    {
      get { return _maxParallelFileCopyJobs; }
      // Set through configuration or Init. The value is validated against ParallelJobLimits, then
      // the per-machine and large-file counts are recomputed so they stay proportional to the new
      // total.
      private set
      { 
        _maxParallelFileCopyJobs = ParallelJobLimits.Validate(value);
        UpdatePercentageJobsParameters();
      }
    }

    public static int MaxParallelFileCopyJobsPerMachine
    {
      get { return _maxParallelFileCopyJobsPerMachine; }
      // The value is a percentage of the total job count, not a count. With a total of 8 at 25%
      // the result is round(2.0) = 2. A total of 10 at 25% gives 2.5, which Math.Round rounds to
      // even, giving 2. A total of 3 at 10% gives 0.3, which rounds to 0 and is raised to the
      // floor of 1.
      private set 
      { 
        _maxParallelFileCopyJobsPerMachine = (int) Math.Max(1, Math.Round(_maxParallelFileCopyJobs * value / 100.0));
        _maxParallelFileCopyJobsPerMachinePercentage = value;
      }
    }

    public static int MaxParallelFileCopyJobsForLargeFiles
    {
      get { return _maxParallelFileCopyJobsForLargeFiles; }
      // Uses the same percentage-to-count rule as the per-machine setter; for example, a total of
      // 20 at 25% allows 5 large-file jobs, and never fewer than 1.
      private set 
      {
        _maxParallelFileCopyJobsForLargeFiles = (int) Math.Max(1, Math.Round(_maxParallelFileCopyJobs * value / 100.0));
        _maxParallelFileCopyJobsForLargeFilesPercentage = value;
      }
    }

    public static int MaxRetry { get { return _maxRetry; } }
    public static int MaxStats { get { return _maxStats; } }
    /// <summary>
    /// Seconds after which a queued item counts as too old; for example, a sleep of 60 and 1440
    /// retries give 86,400 seconds, one day. Only the constructor reads it.
    /// </summary>
    public static int MaxTooOldSec { get { return _retrySleepSec * _maxRetry; } }
    public static int MinAgeToExpireActiveCopyRequest { get { return _minAgeToExpireActiveCopyRequest; } }
    public static int MinCopyFailuresInARow { get { return _minCopyFailuresInARow; } }
    public static int RetryRunFrequencySec { get { return _retryRunFrequencySec; } }
    public static int RetrySleepSec { get { return _retrySleepSec; } }
    public static bool UseRetryQueue { get { return _useRetryQueue; } }
    public static bool UseStreaming { get { return _useStreaming; } }
    #endregion

    #region Public Methods
    public string MonitorName { get { return "file-copy-queue"; } }
    public string MonitorDescription { get { return MonitorDescriptionString; } }

    public IApplicationCheck ApplicationCheck { get; set; }
    /// <summary>
    /// Number of machines that currently have an in-flight copy set in
    /// _dictionaryMachineToActiveRequests.
    /// </summary>
    public int CountActiveMachines
    {
      get
      {
        lock (_lockQueue)
        {
          return _dictionaryMachineToActiveRequests.Count;
        }
      }
    }

    /// <summary>
    /// Sums the in-flight sets of all machines under the queue lock, so the total reflects a single
    /// moment.
    /// </summary>
    public int CountActiveMachineJobs
    {
      get
      {
        int result = 0;
        lock (_lockQueue)
        {
          foreach (var activeRequestsPerMachine in _dictionaryMachineToActiveRequests.Values)
          {
            result += activeRequestsPerMachine.Count;
          }
        }

        return result;
      }
    }
    
    public int CountActiveLargeFiles
    {
      get
      {
        lock (_lockQueue)
        {
          return SetLargeFileJobs.Count;
        }
      }
    }

    public int CountRetryMachines
    {
      get 
      { 
        lock (_lockQueue)
        {
          return _machineRetryQueue?.Count ?? 0;
        }
      }
    }

    /// <summary>
    /// Total items across all retry queues. The nested CountRetryMachines call takes _lockQueue
    /// again, which is allowed because C# locks are re-entrant on the same thread.
    /// </summary>
    public int CountRetryQueue
    {
      get
      {
        int result = 0;

        lock (_lockQueue)
        {
          if (0 < CountRetryMachines)
          {
            foreach (var pair in _machineRetryQueue)
            {
              result += pair.Value.Count;
            }
          }
        }

        return result;
      }
    }

    public int CountUniqueCachedItems
    {
      get { lock (_lockQueue) { return _dictionaryFileCopyParameters.Count; } }
    }
    
    /// <summary>
    /// Fixed for the instance's lifetime, because _machineRetryQueue is assigned only in the
    /// constructor.
    /// </summary>
    public bool HasSeparateRetryQueue { get { return _machineRetryQueue != null; } }
    #endregion

    #region Public Methods
    /// <summary>
    /// Uses the default cache directory and keeps the current MaxParallelFileCopyJobs, since 0
    /// means no override.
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
    /// Creates the singleton once; a second call throws SingletonAlreadyInitializedException until
    /// Term runs. A positive maxParallelJobs goes through the validating setter first, so the
    /// derived per-machine and large-file counts match it. The instance is then registered with the
    /// monitor.
    /// </summary>
    public static FileCopyQueueJobPool Init(string dirCache, int maxParallelJobs, bool useSeparateRetryQueue)
    {
      lock (_lockFileCopyQueue)
      {
        if (_instance != null)
        {
          throw new SingletonAlreadyInitializedException(ClassName);
        }
        
        if (0 < maxParallelJobs)
        {
          MaxParallelFileCopyJobs = maxParallelJobs;
        }

        _instance = new FileCopyQueueJobPool(dirCache, _maxParallelFileCopyJobs, useSeparateRetryQueue);
        MonitorQuerySingleton.Instance.Add(_instance);
      }

      return _instance;
    }

    /// <summary>
    /// Clears the queue state and releases the singleton so that Init can build a new one.
    /// </summary>
    public static void Term()
    {
      lock (_lockFileCopyQueue)
      {
        _instance.ClearInternal();
        _instance = null;
      }
    }

    /// <summary>
    /// Registers each tunable with the configuration container. Entries routed through properties
    /// (large-file limit, total jobs, both percentages, cache size) get validation and
    /// recalculation from those setters, while the rest write the static fields directly. None of
    /// them re-derive _spanTooOld or RunFrequencySec on an existing instance.
    /// </summary>
    public static void AddParameters(ConfigParameterContainer parameters)
    {
      var isActiveParameter = new ConfigParameter(ParameterIsActive, ParameterIsActiveDescription, ParameterIsActiveDefault);
      isActiveParameter.OnSetValue += (sender, e) => { _isActive = ((ConfigParameter) sender).ValueBool; };
      parameters.Add(isActiveParameter);

      parameters.Add(new BoolConfigParameter(ParameterDoLimitLargeFileJobs, ParameterDoLimitLargeFileJobsDescription, ParameterDoLimitLargeFileJobsDefault, (x => { DoLimitLargeFileJobs = x; })));
      parameters.Add(new IntConfigParameter(ParameterMaxParallelJobs, ParameterMaxParallelJobsDescription, ParallelJobLimits, x => { MaxParallelFileCopyJobs = x; }));
      parameters.Add(new IntConfigParameter(ParameterLargeFileCopyQueueMinSize, ParameterLargeFileCopyQueueMinSizeDescription, ParameterLargeFileCopyQueueMinSizeLimits, x => { LargeFileMinSize = x; }));
      parameters.Add(new IntConfigParameter(ParameterMaxParallelJobsForLargeFilePercentage, ParameterMaxParallelJobsForLargeFilePercentageDescription, ParameterMaxParallelJobsForLargeFilePercentageLimits, x => { MaxParallelFileCopyJobsForLargeFiles = x; }));
      parameters.Add(new IntConfigParameter(ParameterMaxParallelJobsMachinePercentage, ParameterMaxParallelJobsMachinePercentageDescription, ParameterMaxParallelJobsMachinePercentageLimits, x => { MaxParallelFileCopyJobsPerMachine = x; }));
      parameters.Add(new IntConfigParameter(ParameterMaxCacheSizeSize, ParameterMaxCacheSizeSizeDescription, ParameterMaxQueueSizeLimits, x => { MaxCacheSize = x; }));

      var param = new ConfigParameter(ParameterMaxRetry, ParameterMaxRetryDescription, ParameterMaxRetryLimits);
      param.OnSetValue += (sender, e) => { _maxRetry = ((ConfigParameter) sender).ValueInt; };
      parameters.Add(param);

      param = new ConfigParameter(ParameterMaxStats, ParameterMaxStatsDescription, ParameterMaxStatsLimits);
      param.OnSetValue += (sender, e) => { _maxStats = ((ConfigParameter) sender).ValueInt; };
      parameters.Add(param);

      parameters.Add(new IntConfigParameter(ParameterMinAgeToExpireActiveCopyRequest, ParameterMinAgeToExpireActiveCopyRequestDescription, ParameterMinAgeToExpireActiveCopyRequestLimits, x => { _minAgeToExpireActiveCopyRequest = x; }));
      
      param = new ConfigParameter(ParameterMinCopyFailuresInARow, ParameterMinCopyFailuresInARowDescription, ParameterMinCopyFailuresInARowLimits);
      param.OnSetValue += (sender, e) => { _minCopyFailuresInARow = ((ConfigParameter) sender).ValueInt; };
      parameters.Add(param);

      param = new ConfigParameter(ParameterRetryRunFrequencySec, ParameterRetryRunFrequencySecDescription, ParameterRetryRunFrequencySecLimits);
      param.OnSetValue += (sender, e) => { _retryRunFrequencySec = ((ConfigParameter) sender).ValueInt; };
      parameters.Add(param);

      param = new ConfigParameter(ParameterRetrySleepSec, ParameterRetrySleepSecDescription, ParameterRetrySleepSecLimits);
      param.OnSetValue += (sender, e) => { _retrySleepSec = ((ConfigParameter) sender).ValueInt; };
      parameters.Add(param);

      param = new ConfigParameter(ParameterUseRetryQueue, ParameterUseRetryQueueDescription, ParameterUseRetryQueueDefault);
      param.OnSetValue += (sender, e) => { _useRetryQueue = ((ConfigParameter) sender).ValueBool; };
      parameters.Add(param);

      param = new ConfigParameter(ParameterUseStreaming, ParameterUseStreamingDescription, ParameterUseStreamingDefault);
      param.OnSetValue += (sender, e) => { _useStreaming = ((ConfigParameter) sender).ValueBool; };
      parameters.Add(param);
    }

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

    /// <summary>
    /// Does nothing unless the pool is active and initialized, both names are non-empty, the target
    /// is not this machine (compared case-insensitively) and the local file exists. An optional
    /// follow-up file for the same machine is attached as NextCopy only if it exists at this
    /// moment; RemoveFromActiveRequests can later move it into the finished copy's active slot.
    /// </summary>
    public static void SendLocalFileToRemoteMachine(string remoteMachine, string localFile, string localFileNext, bool deleteSourceFileAfterCopyToRemote)
    {
      if (_isActive)
      {
        if (!string.IsNullOrEmpty(remoteMachine) && !string.IsNullOrEmpty(localFile) && !string.Equals(MachineName, remoteMachine, StringComparison.OrdinalIgnoreCase) && File.Exists(localFile) && _instance != null)
        {
          var copy = new FileCopyParameters(remoteMachine, localFile, true, deleteSourceFileAfterCopyToRemote);
          copy.UseStream = _useStreaming;

          if (!string.IsNullOrEmpty(localFileNext) && File.Exists(localFileNext))
          {
            var next = new FileCopyParameters(remoteMachine, localFileNext, true, deleteSourceFileAfterCopyToRemote);
            next.UseStream = _useStreaming;
            copy.NextCopy = next;
          }

          // Goes through Enqueue, which runs the in-queue check. A duplicate already sitting in a
          // queue only gets its creation time refreshed and is not queued twice.
          _instance.Enqueue(copy, true);
        }
      }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Keys are the lowercased ToString of the parameters, so two requests whose text differs only
    /// in letter case count as the same item in the unique cache.
    /// </summary>
    static string GetKey(FileCopyParameters item)
    {
      return item.ToString().ToLowerInvariant();
    }

    protected FileCopyQueueJobPool(string dirCache)
      : this(dirCache, 1, _useRetryQueue)
    { 
    }

    /// <summary>
    /// Sets up the stats list and the unique cache, creates the retry-queue dictionary only when
    /// asked, and schedules the first retry pass RetryRunFrequencySec seconds ahead.
    /// </summary>
    protected FileCopyQueueJobPool(string dirCache, int maxParallelJobs, bool useSeparateRetryQueue)
      : base(CurrentFileVersion, CacheFileName, dirCache, maxParallelJobs)
    { 
      _listStats = new ListJob<FileCopyQueueJobPoolStats>(CurrentFileVersion, CacheStatsFileName, dirCache, _maxStats);
      _dictionaryFileCopyParameters = new Dictionary<string, FileCopyParameters>(1 + (2 * MaxQueueSize));

      if (useSeparateRetryQueue)
      {
        _nextRetryQueueProcessTime = DateTime.UtcNow.AddSeconds(_retryRunFrequencySec);
        _machineRetryQueue = new Dictionary<string, Queue<FileCopyParameters>>();
      }

      // RunFrequencySec is half the shorter of the retry interval and the active-request expiry
      // age; for example, 300 and 300 give 150, and 300 and 150 give 75.
      RunFrequencySec = Math.Min(_retryRunFrequencySec, _minAgeToExpireActiveCopyRequest) / 2;
      // MaxCacheSize is only copied here, so changing it afterwards does not resize this
      // instance's queue.
      MaxQueueSize = MaxCacheSize;
      _spanTooOld = new TimeSpan(0, 0, MaxTooOldSec);
    }

    private HashSet<FileCopyParameters> SetLargeFileJobs { get; set; } = new HashSet<FileCopyParameters>();

    /// <summary>
    /// Re-applies the stored percentages through the private setters so that their counts follow
    /// the current total.
    /// </summary>
    static void UpdatePercentageJobsParameters()
    { 
      MaxParallelFileCopyJobsPerMachine = _maxParallelFileCopyJobsPerMachinePercentage;
      MaxParallelFileCopyJobsForLargeFiles = _maxParallelFileCopyJobsForLargeFilesPercentage;
    }

    /// <summary>
    /// The public enqueue always asks for the in-queue check, so an existing queued copy is
    /// refreshed rather than duplicated.
    /// </summary>
    public override bool Enqueue(FileCopyParameters item, bool doResume)
    {
      return EnqueueInternal(item, doResume, false, true);
    }

    public override FileCopyParameters Dequeue()
    {
      if (!_isActive) return null;

      return Dequeue(DateTime.UtcNow);
    }

    /// <summary>
    /// Scans at most one full pass of the main queue for an item that can start now. Removable
    /// items are dropped, and IsRemovable has already removed their keys. Any other item is
    /// dispatched only if its machine is below MaxParallelFileCopyJobsPerMachine and, when
    /// large-file limiting applies to it, the large-file set is below its limit; otherwise it goes
    /// back to the tail. Meeting the first non-removable item a second time means every other item
    /// was tried, so the scan stops.
    /// </summary>
    internal FileCopyParameters Dequeue(DateTime utcNow)
    {
      FileCopyParameters result = null;
      FileCopyParameters throttledFileCopyRequest = null;

      lock (_lockQueue)
      {
        // The count is captured before the loop because re-enqueued items would otherwise be
        // visited again without end.
        for (int count = CountQueue, j = 0; j < count; j++)
        {
          FileCopyParameters item = base.Dequeue();
        
          if (item == null)
          {
            break;
          }

          if (!IsRemovable(item, utcNow))
          {
            // The throttled item is put back before breaking so that it is not lost.
            if (item == throttledFileCopyRequest)
            {
              EnqueueInternal(item, false, false, false);
              break;
            }

            if (throttledFileCopyRequest == null)
            {
              throttledFileCopyRequest = item;
            }
            var machineName = item.MachineName;

            _dictionaryMachineToActiveRequests.TryGetValue(machineName, out HashSet<FileCopyParameters> activeRequestsPerMachine);
            var machineJobCount = activeRequestsPerMachine?.Count ?? 0;
            var machineSlots = MaxParallelFileCopyJobsPerMachine - machineJobCount;
            var largeFileSlots = true;
            // IsLargeFile runs for every non-removable candidate, even with limiting off; it reads
            // the file's size from disk and records the size and the flag on the item.
            var isLargeFile = IsLargeFile(item);
            var doLimitLargeFileJobs = DoLimitLargeFileJobs && isLargeFile;

            if (doLimitLargeFileJobs)
            {
              // Example: with a limit of 2 and two active large jobs, 2 > 2 is false, so a third
              // large file waits while small files can still be dispatched.
              largeFileSlots = MaxParallelFileCopyJobsForLargeFiles > SetLargeFileJobs.Count;
            }

            if (machineSlots > 0 && largeFileSlots)
            {
              if (activeRequestsPerMachine == null)
              {
                activeRequestsPerMachine = new HashSet<FileCopyParameters>();
                _dictionaryMachineToActiveRequests[machineName] = activeRequestsPerMachine;
              }

              activeRequestsPerMachine.Add(item);

              if (doLimitLargeFileJobs)
              {
                SetLargeFileJobs.Add(item);
              }

              // Dispatching drops the key from the unique cache, so a new request for the same
              // file while this copy runs is queued again rather than merged.
              // DoExpireActiveRequestsHandling ages items by DequeueTimeUtc.
              _dictionaryFileCopyParameters.Remove(GetKey(item));
              item.DequeueTimeUtc = utcNow;

              result = item;
              break;
            }
            else
            {
              // The machine's or the large-file slots are full, so the item goes back. With the
              // in-queue check off and its key still cached, EnqueueInternal re-queues it through
              // FinalizeEnqueue, which sends it to the machine's retry queue if that machine has
              // reached MinCopyFailuresInARow.
              EnqueueInternal(item, false, false, false);
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Persists or restores the queue. A read loads the main queue, clears the retry queues and
    /// rebuilds the unique cache from what was loaded. A write with pending retry items saves them
    /// together with the main queue, so after a reload they all sit in the main queue. Each call
    /// then appends one stats record.
    /// </summary>
    public override void ReadWrite(bool read)
    {
      var countRetries = 0;

      if (read || !HasSeparateRetryQueue)
      {
        lock (_lockQueue)
        {
          base.ReadWrite(read);

          if (read)
          {
            if (HasSeparateRetryQueue)
            {
              _machineRetryQueue.Clear();
              _nextRetryQueueProcessTime = DateTime.UtcNow.AddSeconds(RetryRunFrequencySec);
            }

            _dictionaryFileCopyParameters.Clear();
            foreach (var item in _queueData)
            {
              _dictionaryFileCopyParameters[GetKey(item)] = item;
            }
          }
        }
      }
      else
      {
        lock (_lockQueue)
        {
          countRetries = CountRetryQueue;
          if (countRetries == 0)
          {
            base.ReadWrite(false);
          }
          else
          { 
            // The combined queue holds the same item references. The original _queueData is
            // restored in finally even if the base write throws, so the live queue does not stay
            // replaced.
            var combinedQueue = new Queue<FileCopyParameters>(_queueData.Count + countRetries);
            foreach (var item in _queueData)
            {
              combinedQueue.Enqueue(item);
            }

            foreach (var pair in _machineRetryQueue)
            {
              foreach (var item in pair.Value)
              {
                combinedQueue.Enqueue(item);
              }
            }

            var currentQueueData = _queueData;
          
            try
            {
              _queueData = combinedQueue;
              base.ReadWrite(false);
            }
            finally
            {
              _queueData = currentQueueData;
            }
          }
        }
      }
      
      // The saved stats are loaded only on the first call, before the first record is added, so
      // new records are appended to the saved history.
      if (_isFirstIteration)
      {
        _isFirstIteration = false;
        _listStats.ReadWrite(true);
      }

      // countRetries stays 0 on reads and when there is no separate retry queue, so those stats
      // records show no retry items.
      var countPool = CountQueue;
      lock (_lockFileCopyQueue)
      {
        _listStats.Add(new FileCopyQueueJobPoolStats(DateTime.UtcNow, countPool, countRetries));
      }
    }

    /// <summary>
    /// Builds the monitor HTML: a summary of counts and limits, an optional move-out-of-retry
    /// action, the parameter form, then the view chosen by show. A show value that parses as a byte
    /// takes precedence, and the move parameter is read only when show is absent or not a byte, so
    /// a request carrying both performs no move. A byte outside MonitorShow matches no case and
    /// renders no detail view.
    /// </summary>
    public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
    {
      var result = new HtmlWriter();

      var format = MonitorFormat.Raw;
      var show = MonitorShow.JobPoolStats;
      string monitorPath = null;
      string monitorParameterMoveOutOfRetryQueue = null;
      string monitorParameterShow = null;

      var hasSeparateRetryQueue = HasSeparateRetryQueue;
      
      if (parameters != null && parameters.TryGetValue(MonitorParameterShow, out monitorParameterShow) && byte.TryParse(monitorParameterShow, out byte showByte))
      {
        show = (MonitorShow) showByte;
        monitorPath = $"{MonitorParameterShow}={show}";
      }
      else if (parameters != null && parameters.TryGetValue(MonitorParameterMoveOutOfRetryQueue, out monitorParameterMoveOutOfRetryQueue))
      { 
        monitorPath = MonitorParameterMoveOutOfRetryQueue + "=" + monitorParameterMoveOutOfRetryQueue;
      }

      result.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, monitorPath == null ? MonitorName : MonitorQuerySingleton.GetMonitorAnchor(this) + ":" + monitorPath));

      // The counts are read under one lock so that the summary rows agree with each other.
      lock (_lockQueue)
      {
        result.Table().TableKeyValueHeader()
          .TableKeyValueRecord("Current-Active-Machine-Jobs-Count", CountActiveMachineJobs)
          .TableKeyValueRecord("Current-Active-Machines-Count", CountActiveMachines)
          .TableKeyValueRecord("Current-Queue-Count", CountQueue)
          .TableKeyValueRecord("Current-Queue-Count (large)", CountActiveLargeFiles)
          .TableKeyValueRecord("Current-Unique-Count", CountUniqueCachedItems);

        if (hasSeparateRetryQueue)
        {
          result.TableKeyValueRecord("Current-Retry-Machines-Count", CountRetryMachines)
            .TableKeyValueRecord("Current-Retry-Queue-Count", CountRetryQueue);
        }
      }

      result.TableKeyValueRecord("Max-Jobs (total)", _maxParallelFileCopyJobs)
        .TableKeyValueRecord("Max-Jobs (per-machine)", MaxParallelFileCopyJobsPerMachine)
        .TableKeyValueRecord("Max-Jobs (for-large-files)", MaxParallelFileCopyJobsForLargeFiles);

      result.TableEnd().Hr();

      // The machine's retry queue is removed first, then MoveRetryQueueToMainQueue expires stale
      // items before appending the rest. Count-Moved is therefore the count before expiry and can
      // exceed what reached the main queue.
      if (!string.IsNullOrEmpty(monitorParameterMoveOutOfRetryQueue))
      {
        var count = 0;

        lock (_lockQueue)
        {
          if (hasSeparateRetryQueue && _machineRetryQueue.TryGetValue(monitorParameterMoveOutOfRetryQueue, out Queue<FileCopyParameters> retryQueue))
          {
            _machineRetryQueue.Remove(monitorParameterMoveOutOfRetryQueue);
            count = retryQueue.Count;
            MoveRetryQueueToMainQueue(monitorParameterMoveOutOfRetryQueue, retryQueue, DateTime.UtcNow);
          }
        }

        result.Table().Tr().Th("Move-Out-Of-Retry-Queue", 2).TrEnd();
        result.TableKeyValueRecord("Machine", monitorParameterMoveOutOfRetryQueue);
        result.TableKeyValueRecord("Count-Moved", count);
        result.Hr();
      }

      var parameterMoveOutOfRetryQueue = new MonitorParameter(MonitorParameterMoveOutOfRetryQueue, "Move-out-of-Retry-Queue");
      var parameterShow = new MonitorParameter(MonitorParameterShow, "Show", MonitorParameter.DataType.Enumeration, ((int) show).ToString());
      // The retry views are offered only when the pool has a separate retry queue; the other views
      // are always listed.
      parameterShow.AssignSelectOptionsViaEnum<MonitorShow>(x => hasSeparateRetryQueue || x == MonitorShow.JobPoolStats || x == MonitorShow.UniqueCache || x == MonitorShow.ActiveMachineCounts || x == MonitorShow.ActiveLargeJobs);

      result
        .Append(MonitorParameter.CreateScriptForSearchOnClick(this, true))
        .Append(parameterMoveOutOfRetryQueue.CreateTableRecordForSearchOnClick(false))
        .Append(parameterShow.CreateTableRecordForSearchOnClick(true))
        .Hr();

      switch (show)
      {
        case MonitorShow.JobPoolStats:
          lock (_lockFileCopyQueue)
          {
            result.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listStats.ListData));
          }
          break;
        case MonitorShow.RetryMachines:
        case MonitorShow.RetryMachinesFull:
        {
          // Without retry queues the retry views render nothing below the form.
          if (_machineRetryQueue == null)
          {
            break;
          }

          var isFull = show == MonitorShow.RetryMachinesFull;

          result.Table().Tr().Th("Machine").Th("Retry-Queue-Count");
          if (isFull) result.Th("Retry-Details");
          result.TrEnd();

          lock (_lockQueue)
          {
            foreach (var pair in _machineRetryQueue)
            {
              var queue = pair.Value;
              var count = queue?.Count ?? 0;
              result.Tr().Td(pair.Key).Td(count);

              if (isFull)
              {
                if (0 < count)
                {
                  result.Td();
                  var index = 0;

                  foreach (var item in queue)
                  {
                    // The header is written before the first item and the footer after the last,
                    // with the precomputed count used to detect the last item.
                    if (index++ == 0)
                    {
                      result.Append(item.GetMonitorHeaderPivoted(format));
                    }

                    result.Append(item.GetMonitorContentPivoted(format));

                    if (index == count)
                    {
                      result.Append(item.GetMonitorFooter(format));
                    }
                  }
                  result.TdEnd();
                }
                else
                {
                  result.Td("&nbsp;");
                }
              }

              result.TrEnd();
            }
          }

          result.TableEnd();
          break;
        }
        case MonitorShow.UniqueCache:
        {
          lock (_lockQueue)
          {
            var countUnique = _dictionaryFileCopyParameters.Count;
            if (0 < countUnique)
            {
              // Keys are copied and sorted so that rows appear in key order, and each lookup finds
              // its entry because the lock is held throughout.
              var keyList = new List<string>(countUnique);
              keyList.AddRange(_dictionaryFileCopyParameters.Keys);
              keyList.Sort();

              result.Table().Tr()
                .Th("#")
                .Th("Create-Date<br/>(UTC)")
                .Th("Attempts")
                .Th("Previous-Attempt<br/>(UTC)")
                .Th("Key")
                .TrEnd();

              for (int index = 0; index < countUnique; index++)
              {
                var key = keyList[index];

                _dictionaryFileCopyParameters.TryGetValue(key, out FileCopyParameters copyParameters);

                result.Tr()
                  .Td($"{index + 1}")
                  .Td(DateTimeUtility.GetString(copyParameters.CreateTimeUtc, DateTimeUtility.Format.Date_Time))
                  .Td(copyParameters.AttemptCount)
                  .Td(DateTimeUtility.GetString(copyParameters.PreviousAttemptTime, DateTimeUtility.Format.Time))
                  .Td(key)
                  .TrEnd();
              }
              result.TableEnd();
            }
          }
          break;
        }
        case MonitorShow.ActiveMachineCounts:
        {
          lock (_lockQueue)
          {
            // Machine names are copied to a list first, and each row is then looked up through
            // TryGetValue.
            var machines = _dictionaryMachineToActiveRequests.Keys.ToList();
            var machineCount = machines.Count;
            if (0 < machineCount)
            {
              result.Table().Tr().Th("Machine").Th("Count").Th("Requests").TrEnd();
              foreach (var machine in machines)
              {
                if (_dictionaryMachineToActiveRequests.TryGetValue(machine, out HashSet<FileCopyParameters> requests))
                {
                  var count = requests?.Count ?? 0;
                  result.Tr().Td(machine).Td(count, "right").Td();
                  if (0 < count)
                  {
                    result.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(MonitorFormat.Raw, requests));
                  }
                  else
                  {
                    result.Space();
                  }
                  result.TdEnd().TrEnd();
                }
              }

              result.TableEnd();
            }
          }
          break;
        }
        case MonitorShow.ActiveLargeJobs:
        {
          lock (_lockQueue)
          {
            // Uses the same header, item and footer pattern as the full retry view, driven by the
            // large-file set's count.
            var countLargeActive = CountActiveLargeFiles;
            if (0 < countLargeActive)
            {
              var index = 0;

              foreach (var item in SetLargeFileJobs)
              {
                if (index++ == 0)
                {
                  result.Append(item.GetMonitorHeaderPivoted(format));
                }

                result.Append(item.GetMonitorContentPivoted(format));

                if (index == countLargeActive)
                {
                  result.Append(item.GetMonitorFooter(format));
                }
              }
            }
          }
          break;
        }
      }

      result.BodyEndHtmlEnd();
      return result.ToString();
    }

    /// <summary>
    /// Collects queued items (main or retry, as mirrored in the unique cache) created at least
    /// minAgeSecToExpire seconds ago, without removing them. When none qualify, the list stays null
    /// and the result is false; dispatched items have already left the cache. For example, 3600
    /// selects items created an hour or more ago.
    /// </summary>
    public bool GetPotentialRemovals(int minAgeSecToExpire, out List<FileCopyParameters> listPendingRemovals)
    {
      listPendingRemovals = null;

      var utcNow = DateTime.UtcNow.AddSeconds(-minAgeSecToExpire);

      lock (_lockQueue)
      {
        foreach (var item in _dictionaryFileCopyParameters.Values)
        {
          if (item.CreateTimeUtc <= utcNow)
          {
            if (listPendingRemovals == null) listPendingRemovals = new List<FileCopyParameters>();
            listPendingRemovals.Add(item);
          }
        }
      }

      return listPendingRemovals != null;
    }

    /// <summary>
    /// Compares FilePathLocal using exact, case-sensitive string equality across the main queue,
    /// every retry queue and all in-flight copies.
    /// </summary>
    public bool IsFileInQueue(string fileName)
    {
      lock (_lockQueue)
      {
        if (_queueData.Any(f => f.FilePathLocal == fileName))
        {
          return true;
        }

        if (HasSeparateRetryQueue)
        {
          foreach (var retryQueue in _machineRetryQueue.Values)
          {
            if (retryQueue.Any(f => f.FilePathLocal == fileName))
            {
              return true;
            }
          }
        }

        if (_dictionaryMachineToActiveRequests != null)
        {
          foreach (var machineActiveRequests in _dictionaryMachineToActiveRequests.Values)
          {
            if (machineActiveRequests.Any(f => f.FilePathLocal == fileName))
            {
              return true;
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Removes the given requests, matched by GetKey, from the retry queues and then from the main
    /// queue, and returns how many keys left the unique cache. Keys are grouped by machine so that
    /// each retry queue is scanned at most once.
    /// </summary>
    public int Remove(List<FileCopyParameters> listRemovals)
    {
      var count = listRemovals?.Count ?? 0;
      if (count == 0) return 0;

      var result = 0;
      Queue<FileCopyParameters> retryQueue = null;
      int retryQueueCount;
      var machineRetryKeys = new HashSet<string>();
      var machineKeys = new HashSet<string>();
      var dictionaryMachineToKeys = new Dictionary<string, HashSet<string>>();
      string machineName, key;

      foreach (var item in listRemovals)
      {
        machineName = item.MachineName;
        key = GetKey(item);

        // machineRetryKeys starts with every requested key; keys found in a retry queue are taken
        // out of it below, and whatever remains is searched for in the main queue.
        machineRetryKeys.Add(key);

        if (!dictionaryMachineToKeys.TryGetValue(machineName, out machineKeys))
        {
          machineKeys = new HashSet<string>();
          dictionaryMachineToKeys.Add(machineName, machineKeys);
        }

        machineKeys.Add(key);
      }

      lock (_lockQueue)
      {
        // Retry queues are searched first; when there are none, every requested key goes to the
        // main-queue pass.
        if (0 < (_machineRetryQueue?.Count ?? 0))
        {
          foreach (var machineKeysPair in dictionaryMachineToKeys)
          {
            machineName = machineKeysPair.Key;

            if (_machineRetryQueue.TryGetValue(machineName, out retryQueue))
            {
              var machineQueueCount = retryQueue.Count;
              machineKeys = machineKeysPair.Value;

              // Rotates the queue: each item is dequeued and then either dropped on a match or
              // re-enqueued at the tail. Breaking early after the last match leaves the queue
              // rotated; for example, removing b from [a,b,c] leaves [c,a].
              for (int index = 0; index < machineQueueCount; index++)
              {
                var item = retryQueue.Dequeue();
                key = GetKey(item);

                if (!machineKeys.Remove(key))
                {
                  retryQueue.Enqueue(item);
                  continue;
                }

                machineRetryKeys.Remove(key);

                if (_dictionaryFileCopyParameters.Remove(key))
                {
                  result++;
                }

                if (machineKeys.Count == 0)
                {
                  break;
                }
              }

              if (retryQueue.Count == 0)
              {
                _machineRetryQueue.Remove(machineName);
              }
            }
          }
        }

        if (0 < machineRetryKeys.Count)
        {
          // The retryQueue variable now refers to the main queue. This rotation always runs the
          // full count, so the kept items stay in their original order.
          retryQueue = _queueData;
          retryQueueCount = retryQueue.Count;

          for (int index = 0; index < retryQueueCount; index++)
          {
            var item = retryQueue.Dequeue();
            key = GetKey(item);

            if (!machineRetryKeys.Contains(key))
            {
              retryQueue.Enqueue(item);
              continue;
            }

            if (_dictionaryFileCopyParameters.Remove(key))
            {
              result++;
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// For each named machine, discards its retry queue and all of its main-queue items together
    /// with their keys, and returns how many files were dropped; in-flight copies are untouched.
    /// MoveMainQueueToRetryQueue is called without a retry queue, which makes it discard items
    /// rather than move them.
    /// </summary>
    public int RemoveByMachine(List<string> listMachineNames)
    {
      var count = listMachineNames?.Count ?? 0;

      if (count == 0)
      {
        return 0;
      }

      var logger = new LoggerTimer(Log);
      var result = 0;
      for (int index = 0; index < count; index++)
      {
        var machineName = listMachineNames[index];

        if (!string.IsNullOrEmpty(machineName))
        {
          lock (_lockQueue)
          {
            if (HasSeparateRetryQueue && _machineRetryQueue.TryGetValue(machineName, out Queue<FileCopyParameters> retryQueue))
            {
              _machineRetryQueue.Remove(machineName);
              var retryCount = retryQueue.Count;
              if (0 < retryCount)
              {
                result += retryCount;

                foreach (var item in retryQueue)
                {
                  _dictionaryFileCopyParameters.Remove(GetKey(item));
                }
              }
            }

            result += MoveMainQueueToRetryQueue(machineName);
          }
        }
      }

      logger.Counter = count;

      if (0 < result)
      {
        logger.Suffix = $"queued_file_removals={result}";
      }

      logger.Stop();

      var timeInterval = TimeIntervalMetricJob.Instance;
      if (timeInterval != null)
      {
        // _utcNow is the time of the last work pass, so these metrics carry that timestamp rather
        // than the time of this call.
        timeInterval.AddMetric(TimeIntervalKeyRemoveByMachine, _utcNow, 0, true, count, false, null, null, TimeIntervalKeyRemoveByMachineDescription);
        timeInterval.AddMetric(TimeIntervalKeyRemoveByMachineFiles, _utcNow, 0, true, result, false, null, null, TimeIntervalKeyRemoveByMachineFilesDescription);
      }

      return result;
    }

    /// <summary>
    /// Central enqueue. It first picks the target: the machine's retry queue once that queue holds
    /// at least MinCopyFailuresInARow items or when forced, otherwise the main queue. A new key is
    /// simply queued. For a known key with the check on, it searches the machine's retry queue and
    /// then the main queue, and if the item is found only the creation time of the queued and
    /// cached items is refreshed. If it is not found, or the check is off, the item is queued
    /// again.
    /// </summary>
    bool EnqueueInternal(FileCopyParameters item, bool doResume = false, bool forceIntoRetryQueue = false, bool doInQueueAlreadyCheck = false)
    {
      if (!_isActive) return false;

      bool result = false;
      FileCopyParameters dictionaryItem;
      bool isRetry = false;
      var key = GetKey(item);
      var machineName = item.MachineName;

      Queue<FileCopyParameters> retryQueue = null;

      if (string.IsNullOrEmpty(machineName))
      {
        return false;
      }

      lock (_lockQueue)
      {
        if (HasSeparateRetryQueue)
        {
          // Example with MinCopyFailuresInARow at 5: a machine whose retry queue holds 4 items
          // still gets new items in the main queue, but at 5 or more they go to its retry queue.
          isRetry = _machineRetryQueue.TryGetValue(machineName, out retryQueue) && retryQueue.Count >= MinCopyFailuresInARow;

          if (!isRetry && forceIntoRetryQueue)
          {
            isRetry = true;

            // A forced retry creates an empty queue for the machine when none exists.
            if (retryQueue == null) 
            {
              retryQueue = new Queue<FileCopyParameters>();
              _machineRetryQueue.Add(machineName, retryQueue);
            }
          }
        }
      
        if (!_dictionaryFileCopyParameters.TryGetValue(key, out dictionaryItem))
        {
          result = FinalizeEnqueue(item, doResume, isRetry, key, machineName, retryQueue);
          return result;
        }

        var isInQueue = false;
        if (doInQueueAlreadyCheck)
        {
          Queue<FileCopyParameters> checkQueue = null;

          for (int index = 0; index < 2; index++)
          {
            if (index == 0)
            {
              // Null-conditional: without a retry dictionary checkQueue stays null, and only the
              // main queue is searched.
              _machineRetryQueue?.TryGetValue(item.MachineName, out checkQueue);
            }
            else
            {
              checkQueue = _queueData;
            }

            if (checkQueue != null && checkQueue.Count != 0)
            { 
              foreach (var queueItem in checkQueue)
              {
                if (key == GetKey(queueItem))
                {
                  isInQueue = true;
                  queueItem.CreateTimeUtc = item.CreateTimeUtc;
                  dictionaryItem.CreateTimeUtc = item.CreateTimeUtc;
                  break;
                }
              }

              if (isInQueue)
              { 
                result = true;
                break;
              }
            }
          }
        }

        // Reached when the cache had the key but neither queue held it, which is logged and
        // counted as a cache fix when the check ran. It is also reached when the check was
        // skipped, as Dequeue does when it puts an item back.
        if (!isInQueue)
        {
          if (doInQueueAlreadyCheck)
          {
            Log?.Warn($"{ClassName}.{nameof(EnqueueInternal)} - An item in the unique dictionary was not in either queue (machine-name={item.MachineName}, file-path-local={item.FilePathLocal}).");
            TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyUniqueCacheFixes, DateTime.UtcNow, 0, true, 1, false, null, null, TimeIntervalKeyUniqueCacheFixesDescription);
          }

          result = FinalizeEnqueue(item, doResume, isRetry, key, machineName, retryQueue);
        }
      }

      return result;
    }

    /// <summary>
    /// Queues the item, records it in the unique cache and always returns true. With retry queues
    /// it first calls TrimQueueSize to make room, which can drop retry items or the head of the
    /// main queue.
    /// </summary>
    bool FinalizeEnqueue(FileCopyParameters item, bool doResume, bool isRetry, string key, string machineName, Queue<FileCopyParameters> retryQueue)
    {
      bool result = true;

      if (!HasSeparateRetryQueue)
      {
        base.Enqueue(item, doResume);
      }
      else
      {
        TrimQueueSize();
        
        if (isRetry)
        {
          EnqueueRetry(machineName, retryQueue, item);
        }
        else
        {
          base.Enqueue(item, doResume);
        }
      }

      // Overwrites any cached entry, so the cache points at the instance that was just queued.
      _dictionaryFileCopyParameters[key] = item;

      return result;
    }

    /// <summary>
    /// On a successful copy, the machine's retry queue, if any, is removed and its unexpired items
    /// are appended to the main queue. Without retry queues nothing happens.
    /// </summary>
    internal void SuccessfulCopy(FileCopyParameters item, DateTime utcNow)
    {
      var machineName = item.MachineName;

      if (string.IsNullOrEmpty(machineName)) return;

      if (HasSeparateRetryQueue)
      {
        lock (_lockQueue)
        {
          if (_machineRetryQueue.TryGetValue(machineName, out Queue<FileCopyParameters> retryQueue))
          {
            _machineRetryQueue.Remove(machineName);
            MoveRetryQueueToMainQueue(machineName, retryQueue, utcNow);
          }
        }
      }
    }

    /// <summary>
    /// Re-queues a failed copy. With retry queues it acts only if the key is not already cached,
    /// and it puts the item in the machine's retry queue. When that queue already holds exactly
    /// MinCopyFailuresInARow items, the machine's main-queue items are moved across first, with
    /// expired ones dropped. With the threshold at 5 and nothing else touching the queue, failures
    /// one to five fill it to 5 and the sixth triggers the move. Without retry queues it uses
    /// Enqueue with the in-queue check.
    /// </summary>
    internal void FailedCopy(FileCopyParameters item)
    {
      var machineName = item.MachineName;

      if (string.IsNullOrEmpty(machineName)) return;

      if (HasSeparateRetryQueue)
      {
        Queue<FileCopyParameters> retryQueue;
        var key = GetKey(item);

        lock (_lockQueue)
        {
          if (!_dictionaryFileCopyParameters.TryGetValue(key, out FileCopyParameters dictionaryItem))
          {
            if (!_machineRetryQueue.TryGetValue(machineName, out retryQueue))
            {
              retryQueue = new Queue<FileCopyParameters>();
              _machineRetryQueue.Add(machineName, retryQueue);
            }

            // Because the test is exact equality, the move does not repeat on later failures while
            // the queue stays larger than the threshold.
            if (retryQueue.Count == MinCopyFailuresInARow)
            {
              MoveMainQueueToRetryQueue(machineName, retryQueue);
            }

            TrimQueueSize();
            EnqueueRetry(machineName, retryQueue, item);
            // Add is used rather than the indexer because the key was just confirmed absent under
            // the same lock.
            _dictionaryFileCopyParameters.Add(key, item);
          }
        }
      }
      else
      {
        Enqueue(item, false);
      }
    }

    internal void AddApplicationCheckForInaccessibleMachine(FileCopyParameters item, bool isSuccess) { AddApplicationCheckForInaccessibleMachine(item.MachineName, isSuccess); }

    /// <summary>
    /// Records reachability per machine under a single check name; a null ApplicationCheck or an
    /// empty name makes the call a no-op.
    /// </summary>
    internal void AddApplicationCheckForInaccessibleMachine(string machineName, bool isSuccess)
    {
      if (!string.IsNullOrEmpty(machineName))
      {
        ApplicationCheck?.Add(FileCopyQueueInaccessibleMachineCheck, machineName, isSuccess);
      }
    }

    /// <summary>
    /// Test helper that renames a machine across main-queue items, in-flight sets and retry queues;
    /// Equals here is an ordinal, case-sensitive comparison.
    /// </summary>
    public void ChangeMachineNameForTesting(string fromMachine, string toMachine)
    {
      lock (_lockQueue)
      {
        foreach (var item in _queueData)
        {
          if (item.MachineName.Equals(fromMachine))
          {
            item.MachineName = toMachine;
          }
        }

        // The active set moves to the new name, replacing any set the new name already had; the
        // items inside it keep their old MachineName.
        if (_dictionaryMachineToActiveRequests.TryGetValue(fromMachine, out HashSet<FileCopyParameters> activeRequests))
        {
          _dictionaryMachineToActiveRequests[toMachine] = activeRequests;
          _dictionaryMachineToActiveRequests.Remove(fromMachine);
        }

        if (HasSeparateRetryQueue && _machineRetryQueue.TryGetValue(fromMachine, out Queue<FileCopyParameters> retryQueue))
        {
          // Retry items are renamed one by one and appended to any queue the new name already has.
          if (!_machineRetryQueue.TryGetValue(toMachine, out Queue<FileCopyParameters> toRetryQueue))
          {
            toRetryQueue = new Queue<FileCopyParameters>();
            _machineRetryQueue.Add(toMachine, toRetryQueue);
          }

          while (retryQueue.Count > 0)
          {
            var item = retryQueue.Dequeue();
            item.MachineName = toMachine;
            toRetryQueue.Enqueue(item);
          }
        }
      }
    }

    /// <summary>
    /// Unlike Enqueue, this skips the in-queue check and can force the item into the retry queue.
    /// </summary>
    public bool EnqueueForTesting(FileCopyParameters item, bool doResume, bool forceIntoRetryQueue)
    {
      return EnqueueInternal(item, doResume, forceIntoRetryQueue);
    }

    /// <summary>
    /// Puts an entry into the unique cache without queueing it, creating the cached-but-not-queued
    /// state that EnqueueInternal logs and repairs.
    /// </summary>
    public void InsertIntoDictionaryForUnitTest(FileCopyParameters item)
    {
      _dictionaryFileCopyParameters[GetKey(item)] = item;
    }

    /// <summary>
    /// The two job arguments are percentages passed to the private setters, which convert them to
    /// counts against the current total. The per-machine percentage applies only when large-file
    /// limiting is turned on.
    /// </summary>
    public void SetLargeFileConfigsForUnitTest(bool doLargeFiles, int minFileSize, int jobProportionForLargeFiles, int jobProportionPerMachine)
    {
      DoLimitLargeFileJobs = doLargeFiles;
      LargeFileMinSize = minFileSize;
      MaxParallelFileCopyJobsForLargeFiles = jobProportionForLargeFiles;

      if (doLargeFiles)
      {
        MaxParallelFileCopyJobsPerMachine = jobProportionPerMachine;
      }
    }
    #endregion

    #region Protected Methods
    /// <summary>
    /// Each worker pass runs the base processing, then the retry pass (which returns at once until
    /// its scheduled time), then expiry of in-flight copies older than
    /// MinAgeToExpireActiveCopyRequest. Nothing runs while the pool is inactive.
    /// </summary>
    protected override void DoWork()
    { 
      if (!_isActive)
      { 
        return;
      }

      base.DoWork();
      DoRetryQueueHandling();
      DoExpireActiveRequestsHandling();
    }
    #endregion

    #region Private Work
    /// <summary>
    /// Runs at most once per RetryRunFrequencySec. Each machine with a retry queue gets a
    /// connectivity test. Reachable machines have their retry queues moved to the main queue.
    /// Unreachable ones are reported to ApplicationCheck and have stale items expired, and their
    /// retry queue is dropped once it empties.
    /// </summary>
    void DoRetryQueueHandling()
    { 
      _utcNow = DateTime.UtcNow;

      if (!HasSeparateRetryQueue || _utcNow < _nextRetryQueueProcessTime)
      {
        return;
      }

      var logger = new LoggerTimer(base.Log);
      // The next run is scheduled before any work, so even a pass that finds no machines waits a
      // full interval before running again.
      _nextRetryQueueProcessTime = _utcNow.AddSeconds(RetryRunFrequencySec);

      string machineName;
      List<string> machines;
      // Machine names are copied under the lock so that the connectivity checks, which reach other
      // machines, run without holding it.
      lock (_lockQueue)
      {
        machines = _machineRetryQueue.Count > 0 ? _machineRetryQueue.Keys.ToList() : null;
      }

      int machineCount = machines?.Count ?? 0;
      if (machineCount == 0)
      {
        return;
      }

      int restored = 0;
      int machinesRemoved = 0;

      for (int index = 0; index < machineCount; index++)
      {
        machineName = machines[index];
        
        var hasConnectivity = HasConnectivity(machineName);
        if (!hasConnectivity)
        {
          AddApplicationCheckForInaccessibleMachine(machineName, false);
        }
        
        lock (_lockQueue)
        {
          // Looked up again because another thread may have removed or moved this machine's queue
          // while the lock was released.
          if (!_machineRetryQueue.TryGetValue(machineName, out Queue<FileCopyParameters> retryQueue))
          {
            continue;
          }

          if (!hasConnectivity)
          {
            ExpireRetryQueue(machineName, retryQueue, _utcNow);
            if (retryQueue.Count == 0)
            {
              _machineRetryQueue.Remove(machineName);
              machinesRemoved++;
            }
            continue;
          }

          // Moving the items and removing the key happen under the same lock, so no enqueue sees
          // the machine in between.
          MoveRetryQueueToMainQueue(machineName, retryQueue, _utcNow);
          _machineRetryQueue.Remove(machineName);
          restored++;
        }
      }

      var timeInterval = TimeIntervalMetricJob.Instance;
      if (timeInterval != null)
      { 
        timeInterval.AddMetric(TimeIntervalKeyRetryQueueHandling, _utcNow, 0, true, machineCount, false, null, null, TimeIntervalKeyRetryQueueHandlingDescription);
      }

      logger.Counter = machineCount;
      if (0 < restored)
      { 
        logger.Suffix = $"connections={restored}";

        if (timeInterval != null)
        { 
          timeInterval.AddMetric(TimeIntervalKeyRetryQueueHandlingReconnected, _utcNow, 0, true, restored, false, null, null, TimeIntervalKeyRetryQueueHandlingReconnectedDescription);
        }
      }

      if (0 < machinesRemoved)
      {
        if (0 < (logger.Suffix?.Length ?? 0)) logger.Suffix += "; ";
        logger.Suffix += $"no_connectivity_removals={machinesRemoved}";
        
        if (timeInterval != null)
        { 
          timeInterval.AddMetric(TimeIntervalKeyRetryQueueHandlingNoConnectivityMachineRemovals, _utcNow, 0, true, machinesRemoved, false, null, null, TimeIntervalKeyRetryQueueHandlingNoConnectivityMachineRemovalsDescription);
        }
      }

      logger.Stop();

      if (0 < restored)
      {
        // there are resultant files, so unpause all associated jobs
        Resume();
      }
    }

    /// <summary>
    /// Drops in-flight copies dequeued at least MinAgeToExpireActiveCopyRequest seconds ago from
    /// the per-machine and large-file sets, freeing their slots for Dequeue, and removes machines
    /// left with no active copies. With 300 seconds at time T, anything dispatched at or before T
    /// minus 300 seconds is expired. Only the tracking entries are removed here, and logging and
    /// the metric happen only when something expired.
    /// </summary>
    void DoExpireActiveRequestsHandling()
    { 
      _utcNow = DateTime.UtcNow;
      var logger = new LoggerTimer(base.Log);
      var utcMin = _utcNow.AddSeconds(-_minAgeToExpireActiveCopyRequest);
      int result = 0;
      int removedMachines = 0;

      lock (_lockQueue)
      {
        List<string> machinesToRemove = null;
        foreach (var pair in _dictionaryMachineToActiveRequests)
        {
          var activeRequest = pair.Value;
          // Expired items are collected first because removing from a HashSet while enumerating it
          // throws.
          List<FileCopyParameters> toRemove = null; 

          foreach (var copyRequest in activeRequest)
          {
            if (copyRequest.DequeueTimeUtc <= utcMin)
            {
              if (toRemove == null)
              {
                toRemove = new List<FileCopyParameters>();
              }

              toRemove.Add(copyRequest);
            }
          }

          if (toRemove != null)
          {
            foreach (var item in toRemove)
            {
              if (activeRequest.Remove(item)) result++;
              SetLargeFileJobs.Remove(item);
            }

            if (activeRequest.Count == 0)
            {
              if (machinesToRemove == null)
              {
                machinesToRemove = new List<string>();
              }
              machinesToRemove.Add(pair.Key);
            }
          }
        }

        // Emptied machines are removed after the outer loop for the same reason, since the
        // dictionary is still being enumerated inside it.
        if (machinesToRemove != null)
        {
          removedMachines = machinesToRemove.Count;
          foreach (var item in machinesToRemove)
          {
            _dictionaryMachineToActiveRequests.Remove(item);
          }
        }
      }

      if (0 < result)
      {
        var timeInterval = TimeIntervalMetricJob.Instance;
        if (timeInterval != null)
        { 
          timeInterval.AddMetric(TimeIntervalKeyExpireActiveRequestHandling, _utcNow, 0, true, result, false, null, null, TimeIntervalKeyExpireActiveRequestHandlingDescription);
        }

        logger.Counter = result;
        if (0 < removedMachines)
        {
          logger.Suffix = $"machines_removed={removedMachines:n0}";
        }

        logger.Stop();
      }
    }
    
    /// <summary>
    /// A machine counts as reachable if a file listing of c:\ on it succeeds; any exception counts
    /// as unreachable.
    /// </summary>
    bool HasConnectivity(string machine)
    {
      try
      {
        var request = new FileSearchRequest(ConnectivityCheckFilesPath);
        var output = FileSystemUtility.GetFiles(machine, request, Log);
        return output.IsOk;
      }
      catch (Exception)
      {
        return false;
      }
    }
    #endregion

    #region Protected Methods
    /// <summary>
    /// After the base initialization, sorts the loaded stats and gives the list the pool's logger.
    /// </summary>
    protected override void Initialize()
    {
      base.Initialize();
      _listStats.Sort();
      _listStats.Log = Log;
    }

    protected override void Terminate()
    {
      base.Terminate();
      ClearInternal();
    }

    /// <summary>
    /// Empties the main queue, the unique cache, the in-flight sets and the large-file set together
    /// under the queue lock; the retry queues are left as they are.
    /// </summary>
    public void ClearInternal()
    {
      lock (_lockQueue)
      {
        base.ClearQueue();
        _dictionaryFileCopyParameters.Clear();
        _dictionaryMachineToActiveRequests.Clear();
        SetLargeFileJobs.Clear();
      }
    }
    #endregion

    #region Private Queue Methods

    /// <summary>
    /// Expires stale items first, then appends the rest directly to the main queue in order,
    /// bypassing EnqueueInternal and TrimQueueSize, because the items already have their cache
    /// keys. The caller removes the machine's entry from _machineRetryQueue, as each caller here
    /// does.
    /// </summary>
    private int MoveRetryQueueToMainQueue(string machineName, Queue<FileCopyParameters> retryQueue, DateTime utcNow)
    {
      FileCopyParameters item;
      int result = 0;

      lock (_lockQueue)
      {
        ExpireRetryQueue(machineName, retryQueue, utcNow);

        while (retryQueue.Count > 0)
        {
          item = retryQueue.Dequeue();
          _queueData.Enqueue(item);
          result++;
        }
      }

      if (0 < result)
      {
        Log?.Info($"{ClassName}.{nameof(MoveRetryQueueToMainQueue)} - machine: {machineName}; items: {result:n0}");
      }

      return result;
    }

    /// <summary>
    /// Makes one full rotation of the queue. Items that IsRemovable accepts are dropped, and their
    /// keys with them, while the rest are re-enqueued in order. Returns the number dropped.
    /// </summary>
    private int ExpireRetryQueue(string machineName, Queue<FileCopyParameters> retryQueue, DateTime utcNow)
    {
      FileCopyParameters item;
      int result = 0;
      lock (_lockQueue)
      { 
        for (int count = retryQueue.Count, j = 0; j < count; j++)
        {
          item = retryQueue.Dequeue();
          if (!IsRemovable(item, utcNow))
          {
            retryQueue.Enqueue(item);
          }
          else
          {
            result++;
          }
        }
      }

      if (0 < result)
      {
        Log?.Warn($"{ClassName}.{nameof(ExpireRetryQueue)} - machine: {machineName}; items_removed: {result:n0}");
        
        var timeInterval = TimeIntervalMetricJob.Instance;
        if (timeInterval != null)
        {
          timeInterval.AddMetric(TimeIntervalKeyRemoveByExpireRetryQueue, utcNow, 0, true, result, false, null, null, TimeIntervalKeyRemoveByExpireRetryQueueDescription);
        }
      }
      
      return result;
    }

    /// <summary>
    /// Rebuilds the main queue without the machine's items, matching names with an ordinal,
    /// case-sensitive Equals. With a retry queue, the machine's items that are not removable move
    /// into it in order. Without one, as RemoveByMachine calls it, they are all discarded along
    /// with their keys. Returns every item taken out for the machine, whether moved or discarded.
    /// </summary>
    private int MoveMainQueueToRetryQueue(string machineName, Queue<FileCopyParameters> retryQueue = null)
    {
      int resultAll = 0;
      var utcNow = DateTime.UtcNow;
      int countExpired = 0;
      string logValue;

      lock (_lockQueue)
      {
        // A fresh queue replaces _queueData rather than editing it in place, since a Queue cannot
        // drop items from its middle.
        var oldQueue = _queueData;
        _queueData = new Queue<FileCopyParameters>(MaxQueueSize);

        foreach (FileCopyParameters item in oldQueue)
        {
          if (machineName.Equals(item.MachineName))
          {
            if (retryQueue != null && !IsRemovable(item, utcNow)) 
            { 
              retryQueue.Enqueue(item);
            }
            else
            {
              if (retryQueue != null)
              {
                countExpired++;
              }
              
              _dictionaryFileCopyParameters.Remove(GetKey(item));
            }

            resultAll++;
          }
          else
          {
            _queueData.Enqueue(item);
          }
        }
      }

      logValue = $"{ClassName}.{nameof(MoveMainQueueToRetryQueue)} - machine: {machineName}; items: {resultAll:n0}";

      if (0 >= countExpired)
      {
        Log?.Info(logValue);
      }
      else
      {
        Log?.Warn(logValue + $"; expired: {countExpired:n0}");
      }

      return resultAll;
    }

    /// <summary>
    /// Makes room before one more item is queued. If the main queue is full or over, every retry
    /// queue is discarded and the oldest main items are dropped until the queue is below
    /// MaxQueueSize. Otherwise, if retry items alone would fill the free space (galaxySize), they
    /// are dropped round-robin, one from the head of each machine's queue per pass, until they fit.
    /// Dropped items leave the cache through HandleOverflowDequeuedItem.
    /// </summary>
    private void TrimQueueSize()
    {
      int maxQueueSize = MaxQueueSize;
      lock (_lockQueue)
      {
        // Example: MaxQueueSize 100 with 100 queued gives 0, so retries are cleared and one head
        // item is dropped, leaving 99. With 90 queued it gives 10, and if retry items total 12
        // across three machines of 4 each, one pass drops 3, leaving 9, and the loop stops.
        var galaxySize = maxQueueSize - _queueData.Count;

        if (galaxySize <= 0)
        { 
          ClearRetryQueues();

          while (_queueData.Count >= maxQueueSize)
          {
            // queue is at capacity, so nix the head-of-the-line job-request
            HandleOverflowDequeuedItem(_queueData.Dequeue());
          }

          return;
        }

        int countRetryQueue = CountRetryQueue;
        if (countRetryQueue >= galaxySize)
        {
          Queue<FileCopyParameters> machineRetryQueue;
          List<string> machineRetryQueuesEmpty = new List<string>();
          int countEmpty;

          do
          {
            foreach (var pair in _machineRetryQueue)
            {
              machineRetryQueue = pair.Value;
              if (machineRetryQueue.Count > 0)
              {
                HandleOverflowDequeuedItem(machineRetryQueue.Dequeue());
                countRetryQueue--;
              }

              if (machineRetryQueue.Count == 0)
              {
                machineRetryQueuesEmpty.Add(pair.Key);
              }
            }

            countEmpty = machineRetryQueuesEmpty.Count;
            // Emptied queues are removed after the foreach, because removing keys from a
            // Dictionary while enumerating it throws.
            if (0 < countEmpty)
            {
              for (int index = 0; index < countEmpty; index++)
              {
                _machineRetryQueue.Remove(machineRetryQueuesEmpty[index]);
              }
              machineRetryQueuesEmpty.Clear();
            }
          } while (countRetryQueue >= galaxySize && 0 < _machineRetryQueue.Count);
        }
      }
    }

    /// <summary>
    /// Drops every retry item through the overflow hook, so their cache keys go too, then empties
    /// the dictionary.
    /// </summary>
    private void ClearRetryQueues()
    {
      lock (_lockQueue)
      {
        if ((_machineRetryQueue?.Count ?? 0) > 0)
        {
          foreach (var pair in _machineRetryQueue)
          {
            var machineRetryQueue = pair.Value;

            while (machineRetryQueue.Count > 0)
            {
              HandleOverflowDequeuedItem(machineRetryQueue.Dequeue());
            }
          }

          _machineRetryQueue.Clear();
        }
      }
    }

    /// <summary>
    /// Called for the items dropped to make room in TrimQueueSize and ClearRetryQueues, and the
    /// base class can also call it as an override. It keeps the unique cache in step by removing
    /// the key.
    /// </summary>
    protected override void HandleOverflowDequeuedItem(FileCopyParameters item)
    {
      if (item != null)
      { 
        _dictionaryFileCopyParameters.Remove(GetKey(item));
      }
    }

    private void ClearSetLargeFileJobs()
    {
      lock (_lockQueue)
      {
        SetLargeFileJobs.Clear();
      }
    }

    /// <summary>
    /// Frees an in-flight copy's slot. If doNextCopyCheck is set and the item has a NextCopy, the
    /// follow-up takes the slot on the same machine and inherits large-file tracking if the
    /// finished item had it. Otherwise the machine entry is removed once its set is empty, and
    /// unknown machines are ignored.
    /// </summary>
    public void RemoveFromActiveRequests(FileCopyParameters item, bool doNextCopyCheck = false)
    {
      var machineName = item.MachineName;

      lock (_lockQueue)
      {
        if (_dictionaryMachineToActiveRequests.TryGetValue(machineName, out HashSet<FileCopyParameters> activeRequest))
        {
          activeRequest.Remove(item);
          var doLargeFileCheck = SetLargeFileJobs.Remove(item);

          if(doNextCopyCheck && item.NextCopy != null)
          {
            activeRequest.Add(item.NextCopy);
            if (doLargeFileCheck) SetLargeFileJobs.Add(item.NextCopy);
          }
          else if (activeRequest.Count == 0)
          {
            _dictionaryMachineToActiveRequests.Remove(machineName);
          }
        }
      }
    }

    /// <summary>
    /// Assigning the mapping as well as enqueuing covers a queue the caller created but has not yet
    /// registered.
    /// </summary>
    private void EnqueueRetry(string machineName, Queue<FileCopyParameters> retryQueue, FileCopyParameters item)
    {
      retryQueue.Enqueue(item);
      _machineRetryQueue[machineName] = retryQueue;
    }

    /// <summary>
    /// A missing file gets size 0, so it is not large while LargeFileMinSize is positive; the size
    /// and the flag are written onto the item as a side effect.
    /// </summary>
    internal bool IsLargeFile(FileCopyParameters item)
    {
      var file = new FileInfo(item.FilePathLocal);
      var size = file.Exists ? file.Length : 0;
      var isLarge = size >= LargeFileMinSize;

      item.IsLargeFile = isLarge;
      item.FileSize = size;

      return isLarge;
    }

    /// <summary>
    /// An item is removable when it sends to a remote machine and its local file is gone, when
    /// IsTooOld finds it older than _spanTooOld, or when it reports itself expired. A removable
    /// item's key is removed from the unique cache here, so callers, which hold _lockQueue, only
    /// have to drop the item.
    /// </summary>
    internal bool IsRemovable(FileCopyParameters item, DateTime utcNow)
    {
      var removable = false;
      
      if (item.SendToRemote && !File.Exists(item.FilePathLocal))
      {
        removable = true;
      }
      else if (item.IsTooOld(utcNow, _spanTooOld))
      {
        removable = true;
      }
      else if (item.IsExpired)
      {
        removable = true;
      }

      if (removable)
      {
        _dictionaryFileCopyParameters.Remove(GetKey(item));
      }

      return removable;
    }
    #endregion
  }
}
