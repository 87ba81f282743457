#region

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

#endregion

namespace MivoRia.Common.FileSystem {
	/// <summary>
	/// Manages a queue of file-copy requests.
	/// This is a singleton object.
	/// This queue should only contain requests to write files on remote machines.
	/// A pool of threads exist to handle parallel file-copy requests.
	/// There is a configurable property to limit the number of parallel threads per remote machine.
	/// </summary>
	public class FileCopyQueueJobPool : QueueJobPool<FileCopyParameters, FileCopyJob>, IMonitorQuery
	{
		/// <summary>
		/// The kinds of state data that the monitor page can show.
		/// </summary>
		public enum MonitorShow : int
		{
			/// <summary>
			/// These numbers are used as the monitor page's 'show' value, parsed as a byte. They
			/// must stay within 0 to 255, and existing links depend on them keeping their values.
			/// </summary>
			JobPoolStats = 0,
			RetryMachines = 1,
			RetryMachinesFull = 2,
			UniqueCache = 3,
			ActiveMachineCounts = 4,
			ActiveLargeJobs = 5,
		}

		/// <summary>
		/// Represents the class name of this object. This value is used when throwing Singleton exceptions.
		/// </summary>
		public const string ClassName = nameof(FileCopyQueueJobPool);

		/// <summary>
		/// The machine-off-retry-queue parameter.
		/// </summary>
		public const string MonitorParameterMoveOutOfRetryQueue = "move_out_of_retry_queue";

		/// <summary>
		/// The parameter for monitoring show.
		/// </summary>
		public const string MonitorParameterShow = "show";

		/// <summary>
		/// The description string for the config-parameter for being active.
		/// </summary>
		private static readonly string ParameterIsActiveDescription =
			"If set, it'll activate the 'FileCopyQueueJobPool'." + Environment.NewLine +
			"Only turn this off as needed, namely for diagnostic / troubleshooting purposes.";

		/// <summary>
		/// The limit for the config-parameter for copying the large-file-min-size.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterLargeFileCopyQueueMinSizeLimits =
			new ConfigParameterIntegerLimits(
											50000000,
											10000000,
											1000000000L);

		/// <summary>
		/// The description string for the config-parameter for limiting the max size of the queue.
		/// </summary>
		private static readonly string ParameterMaxCacheSizeSizeDescription =
			"Specifies the max-#-of-file-copy-requests in the 'FileCopyQueueJobPool' before removing the oldest requests in the queue.";

		/// <summary>
		/// The monitor description string.
		/// </summary>
		private static readonly string MonitorDescriptionString =
			"Displays the current & most recent history of the state of the file-copy-queue. Use the 'move_out_of_retry_queue' to move a specific machine out of the retry queue into the main queue." +
			"<br/>Use the 'show' parameter to display different state data for the file-copy-queue, namely:" +
			"<br/>" + string.Join("<br/>", ((MonitorShow[])Enum.GetValues(typeof(MonitorShow)))
										.Cast<MonitorShow>()
										.Select(item => string.Format("&gt; {0} = {1}", (byte)item, item)));

		/// <summary>
		/// The limit for the percentage config-parameter for the max-#-of-parallel-file-copy-jobs for large files.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxParallelJobsForLargeFilePercentageLimits =
			new ConfigParameterIntegerLimits(25, 10, 90);

		/// <summary>
		/// The limit for the percentage config-parameter for the max-#-of-parallel-file-copy-jobs per-machine.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxParallelJobsMachinePercentageLimits =
			new ConfigParameterIntegerLimits(25, 10, 100);

		/// <summary>
		/// The limit for the config-parameter for retry.
		/// </summary>
		internal static readonly ConfigParameterIntegerLimits ParameterMaxRetryLimits =
			new ConfigParameterIntegerLimits(
											1440,
											0,
											10080); // a week

		/// <summary>
		/// The limit for the config-parameter for max-stats.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxStatsLimits =
			new ConfigParameterIntegerLimits(
										100,
										10,
										1000);

		/// <summary>
		/// The description string for the config-parameter for min-age-to-expire-active-copy-request.
		/// </summary>
		private static readonly string ParameterMinAgeToExpireActiveCopyRequestDescription =
			"Specifies the min-age (in seconds) to expire active copy requests in the 'FileCopyQueueJobPool'.\r\n" +
			"This is needed as a fail-safe in case somehow an active job took too long to get copied, and doesn't hold up other requests to the same remote machine, based on the 'FileCopyQueueMaxParallelJobsMachinePercentage' setting.";

		/// <summary>
		/// The limit for the config-parameter for min-age-to-expire-active-copy-request.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMinAgeToExpireActiveCopyRequestLimits =
			new ConfigParameterIntegerLimits(
											300, // 5min
											150, // 2min + 30s
											3600); // 1hr

		/// <summary>
		/// The limit for the minimum-copy-failures-in-a-row.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMinCopyFailuresInARowLimits =
			new ConfigParameterIntegerLimits(
											5,
											1,
											1000);

		/// <summary>
		/// The limit for the config-parameter for retry-run-frequency.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterRetryRunFrequencySecLimits =
			new ConfigParameterIntegerLimits(
											300,
											15,
											3600);

		/// <summary>
		/// The limit for the config-parameter for retry-sleep-time.
		/// </summary>
		internal static readonly ConfigParameterIntegerLimits ParameterRetrySleepSecLimits =
			new ConfigParameterIntegerLimits(
											60,
											15,
											300);

		/// <summary>
		/// The remote machine to verify connections in the retry queue.
		/// </summary>
		private const string ConnectivityCheckFilesPath = @"c:\";

		/// <summary>
		/// The file-name for the cache.
		/// </summary>
		private const string CacheFileName = "file_copy_queue_job_pool_cache.dat.gz";

		/// <summary>
		/// The current file-version.
		/// </summary>
		private const byte CurrentFileVersion = 1;

		/// <summary>
		/// The file-name for the stats-cache.
		/// </summary>
		private const string CacheStatsFileName = "file_copy_queue_job_pool_stats_cache.dat.gz";

		/// <summary>
		/// The current stats file-version.
		/// </summary>
		private const byte CurrentStatsFileVersion = 1;


		#region To be used with application check to determine whether to send an alert for having an issue connecting to remote machines over an extended time.

		/// <summary>
		/// The application check name for file-copy-queue-inaccessible-machine.
		/// </summary>
		private const string FileCopyQueueInaccessibleMachineCheck = "FileCopyQueueInaccessibleMachineCheck";

		#region TimeIntervalMetric keys

		/// <summary>
		/// Time interval metric key to count the number of expired active requests.
		/// </summary>
		private const string TimeIntervalKeyExpireActiveRequestHandling = "FileCopyQueueJobPool.ExpireActiveRequestHandling";

		/// <summary>
		/// Time interval metric key to count the number of items removed from retry queues.
		/// </summary>
		private const string TimeIntervalKeyRemoveByExpireRetryQueue = "FileCopyQueueJobPool.RemoveByExpireRetryQueue";

		/// <summary>
		/// Time interval metric key for removals applied by machine.
		/// </summary>
		private const string TimeIntervalKeyRemoveByMachine = "FileCopyQueueJobPool.RemoveByMachine";

		/// <summary>
		/// Time interval metric key to count the number of file removals by machine.
		/// </summary>
		private const string TimeIntervalKeyRemoveByMachineFiles = "FileCopyQueueJobPool.RemoveByMachineFiles";

		/// <summary>
		/// Time interval metric key to count the number of entries in the retry queue that's being handled.
		/// </summary>
		private const string TimeIntervalKeyRetryQueueHandling = "FileCopyQueueJobPool.RetryQueueHandling";

		/// <summary>
		/// Time interval metric key to count the number of machines that are still without a connection and there's no connectivity.
		/// </summary>
		private const string TimeIntervalKeyRetryQueueHandlingNoConnectivityMachineRemovals = "FileCopyQueueJobPool.RetryQueueHandlingNoConnectivityMachineRemovals";

		/// <summary>
		/// Time interval metric key to count the number of machines that had retry-queues and have reconnected.
		/// </summary>
		private const string TimeIntervalKeyRetryQueueHandlingReconnected = "FileCopyQueueJobPool.RetryQueueHandlingReconnected";

		/// <summary>
		/// Time interval metric key for counting unique-cache-fixes.
		/// </summary>
		private const string TimeIntervalKeyUniqueCacheFixes = "FileCopyQueueJobPool.UniqueCacheFixes";

		/// <summary>
		/// The description for time interval metric key to count the number of expired active requests.
		/// </summary>
		private static readonly string TimeIntervalKeyExpireActiveRequestHandlingDescription =
			$"Counts how many active requests that have lingered for too long that needed expiring, if any got expired, via the method '{nameof(FileCopyQueueJobPool)}.{nameof(DoExpireActiveRequestsHandling)}'.";

		/// <summary>
		/// The description for count of the number of items removed from retry queues.
		/// </summary>
		private static readonly string TimeIntervalKeyRemoveByExpireRetryQueueDescription =
			$"Counts how many file-copy items got removed from the retry file-copy-queues as per the items being too old, via the method '{nameof(FileCopyQueueJobPool)}.{nameof(ExpireRetryQueue)}'.";

		/// <summary>
		/// The description for removals applied by machine.
		/// </summary>
		private static readonly string TimeIntervalKeyRemoveByMachineDescription =
			$"Counts how many machines got removed from the file-copy-queues as per no longer being actively used, via the method '{nameof(FileCopyQueueJobPool)}.{nameof(RemoveByMachine)}'.";

		/// <summary>
		/// The description for file removals by machine.
		/// </summary>
		private static readonly string TimeIntervalKeyRemoveByMachineFilesDescription =
			$"Counts how many files got removed from the file-copy-queues as per their destination machines no longer being actively used, via the method '{nameof(FileCopyQueueJobPool)}.{nameof(RemoveByMachine)}'.";

		/// <summary>
		/// The description for count of the number of entries in the retry queue that's being handled.
		/// </summary>
		private static readonly string TimeIntervalKeyRetryQueueHandlingDescription =
			$"Counts how many machines have a lost connection and are getting retried for having connectivity, via the method '{nameof(FileCopyQueueJobPool)}.{nameof(DoRetryQueueHandling)}'.";

		/// <summary>
		/// The description for count of the number of machines that are still without a connection and there is no connectivity.
		/// </summary>
		private static readonly string TimeIntervalKeyRetryQueueHandlingNoConnectivityMachineRemovalsDescription =
			$"Counts how many machines that had a lost connection, and have expired out all of its file-copy items, have been removed due to fully expired items, via the method '{nameof(FileCopyQueueJobPool)}.{nameof(DoRetryQueueHandling)}'.";

		/// <summary>
		/// The description for count of the number of machines that had retry-queues and have reconnected.
		/// </summary>
		private static readonly string TimeIntervalKeyRetryQueueHandlingReconnectedDescription =
			$"Counts how many machines that had a lost connection have now re-established its connection, via the method '{nameof(FileCopyQueueJobPool)}.{nameof(DoRetryQueueHandling)}'." +
			$"If reconnected, it will re-apply all of its retry-queue data back into the main queue.";

		/// <summary>
		/// The description for counting unique-cache-fixes.
		/// </summary>
		private static readonly string TimeIntervalKeyUniqueCacheFixesDescription =
			"Counts how many times the unique cache was corrected due to being in an inconsistent state. Ideally this should be 0.";

		#endregion

		#endregion

		/// <summary>
		/// The parameter name for being active.
		/// </summary>
		private const string ParameterIsActive = "FileCopyQueueJobPoolIsActive";

		/// <summary>
		/// The default for the parameter for being active.
		/// </summary>
		private const bool ParameterIsActiveDefault = true;

		/// <summary>
		/// The parameter name for doing large file limiting via the DoLimitLargeFileJobs property.
		/// </summary>
		private const string ParameterDoLimitLargeFileJobs = "FileCopyQueueJobPoolDoLimitLargeFileJobs";

		/// <summary>
		/// The parameter for a description of DoLimitLargeFileJobs.
		/// </summary>
		private const string ParameterDoLimitLargeFileJobsDescription =
			"If set, it'll limit the number of jobs in the pool that can queue large files";

		/// <summary>
		/// The default for DoLimitLargeFileJobs.
		/// </summary>
		private const bool ParameterDoLimitLargeFileJobsDefault = false;

		/// <summary>
		/// The parameter name for the large file queue min size.
		/// </summary>
		private const string ParameterLargeFileCopyQueueMinSize = "FileCopyQueueJobPoolLargeFileCopyQueueMinSize";

		/// <summary>
		/// The parameter description for the parameter name for the large file queue min size.
		/// </summary>
		private const string ParameterLargeFileCopyQueueMinSizeDescription =
			"Specifies the file size above which Large File limiting will consider a file large";

		/// <summary>
		/// The parameter for max-cache-size.
		/// </summary>
		private const string ParameterMaxCacheSizeSize = "FileCopyQueueMaxCacheSize";

		/// <summary>
		/// The parameter for maximum-parallel-jobs.
		/// </summary>
		private const string ParameterMaxParallelJobs = "FileCopyQueueMaxParallelJobs";

		/// <summary>
		/// The description for the parameter for the max-#-of-parallel-jobs.
		/// </summary>
		private const string ParameterMaxParallelJobsDescription = "Specifies the max-#-of-parallel file-copy jobs to run.";

		/// <summary>
		/// The parameter for max-parallel-jobs-for-large-files as a percentage.
		/// </summary>
		private const string ParameterMaxParallelJobsForLargeFilePercentage =
			"FileCopyQueueJobPoolMaxParallelJobsForLargeFilePercentage";

		/// <summary>
		/// The description for the parameter for the max-#-of-parallel-jobs-for-large-files as a percentage.
		/// </summary>
		private const string ParameterMaxParallelJobsForLargeFilePercentageDescription =
			"Specifies the max-%-of-parallel file-copy jobs to run on large files.";

		/// <summary>
		/// The parameter for max-parallel-jobs-per-machine as a percentage.
		/// </summary>
		private const string ParameterMaxParallelJobsMachinePercentage = "FileCopyQueueMaxParallelJobsMachinePercentage";

		/// <summary>
		/// The description for the parameter for the max-#-of-parallel-jobs-per-machine as a percentage.
		/// </summary>
		private const string ParameterMaxParallelJobsMachinePercentageDescription =
			"Specifies the max-%-of-parallel-file-copy jobs to run per machine out of the total number of parallel jobs.";

		/// <summary>
		/// The parameter for max-retry.
		/// </summary>
		private const string ParameterMaxRetry = "FileCopyQueueMaxRetry";

		/// <summary>
		/// The parameter description for maximum-retry.
		/// </summary>
		private const string ParameterMaxRetryDescription = "Specifies the max-#-of-retries before giving up on doing a file-copy.";

		/// <summary>
		/// The parameter for max-stats.
		/// </summary>
		private const string ParameterMaxStats = "FileCopyQueueMaxStats";

		/// <summary>
		/// The description for parameter for maximum-stats.
		/// </summary>
		private const string ParameterMaxStatsDescription = "Specifies the max-#-of-stats to cache in memory & disk, for monitoring purposes.";

		/// <summary>
		/// The parameter for min-age-to-expire-active-copy-request.
		/// </summary>
		private const string ParameterMinAgeToExpireActiveCopyRequest = "FileCopyQueueMinAgeToExpireActiveCopyRequest";

		/// <summary>
		/// The parameter to place machines that have had 'FileCopyQueueMinCopyFailuresInARow' copy-failures out of the main queue and into the retry queue.
		/// </summary>
		private const string ParameterMinCopyFailuresInARow = "FileCopQueueMinCopyFailuresInARow";

		/// <summary>
		/// The parameter description for 'FileCopQueueMinCopyFailuresInARow'.
		/// </summary>
		private const string ParameterMinCopyFailuresInARowDescription =
			"Specifies the minimum number of copy failures in a row before marking the machine as failing.";

		/// <summary>
		/// The parameter for the frequency of retrying the file-copies in the retry queue.
		/// </summary>
		private const string ParameterRetryRunFrequencySec = "FileCopyQueueRetryRunFrequencySec";

		/// <summary>
		/// The parameter description for 'FileCopyQueueRetryRunFrequencySec'.
		/// </summary>
		private const string ParameterRetryRunFrequencySecDescription =
			"Specifies the number of seconds before retrying any file-copies in the retry queue.";

		/// <summary>
		/// The parameter for retry-sleep-time.
		/// </summary>
		private const string ParameterRetrySleepSec = "FileCopyQueueMaxRetrySleepSec";

		/// <summary>
		/// The parameter description for 'FileCopyQueueMaxRetrySleepSec'.
		/// </summary>
		private const string ParameterRetrySleepSecDescription =
			"Specifies the #-of-seconds to wait between file-copy retries.";

		/// <summary>
		/// The parameter for whether to use streams (for better performance) or chunks (for more control).
		/// </summary>
		private const string ParameterUseStreaming = "FileCopyQueueUseStreaming";

		/// <summary>
		/// The parameter for whether to use streams (for better performance) or chunks (for more control).
		/// </summary>
		private const string ParameterUseStreamingDescription =
			"If set, it'll cause file-copy transfers to occur via streaming rather than by chunking.";

		/// <summary>
		/// The default for whether to use streams.
		/// </summary>
		private const bool ParameterUseStreamingDefault = false;

		/// <summary>
		/// The parameter for the if-the-factory-should-use-a-retry-queue.
		/// </summary>
		private const string ParameterUseRetryQueue = "FileCopyQueueUseRetryQueue";

		/// <summary>
		/// The description-string for the if-the-factory-should-use-a-retry-queue parameter.
		/// </summary>
		private const string ParameterUseRetryQueueDescription =
			"Specifies whether the file copies should store failed copies in a separate queue.";

		/// <summary>
		/// The default for whether to use a retry queue.
		/// </summary>
		private const bool ParameterUseRetryQueueDefault = true;

		/// <summary>
		/// The singleton object.
		/// </summary>
		private static FileCopyQueueJobPool _instance;

		/// <summary>
		/// Whether it's active.
		/// </summary>
		private static bool _isActive = true;

		/// <summary>
		/// Whether to limit jobs with large files.
		/// </summary>
		private static bool _doLimitLargeFileJobs = false;

		/// <summary>
		/// Whether to use a retry queue.
		/// </summary>
		private static bool _useRetryQueue = true; // old default

		/// <summary>
		/// Whether to use stream or chunks for copying.
		/// </summary>
		private static bool _useStreaming = false;


		/// <summary>
		/// The file-copy-queue lock object.
		/// </summary>
		private static object _lockFileCopyQueue = new object();

		/// <summary>
		/// The max-size of the queue.
		/// </summary>
		private static int _maxCacheSize = ParameterMaxQueueSizeLimits.DefaultInt;

		/// <summary>
		/// The maximum number of parallel file-copy-jobs.
		/// </summary>
		private static int _maxParallelFileCopyJobs = ParallelJobLimits.DefaultInt;

		/// <summary>
		/// The file-size above which large-file limiting logic will start to consider a file large.
		/// </summary>
		public static int LargeFileMinSize { get; private set; } = ParameterLargeFileCopyQueueMinSizeLimits.DefaultInt;

		/// <summary>
		/// Calculated from the 'FileCopyQueueMaxParallelJobs' &
		/// 'FileCopyQueueJobPoolMaxParallelJobsForLargeFilePercentage' parameters
		/// The maximum number of parallel file-copy-jobs that are considered to handle large files.
		/// </summary>
		private static int _maxParallelFileCopyJobsForLargeFiles = 1; // Must always be at least 1, so that there's always a slot open for large files.

		/// <summary>
		/// The percent (0-100) of the parallel jobs allowed to handle large files.
		/// </summary>
		private static int _maxParallelFileCopyJobsForLargeFilesPercentage = ParameterMaxParallelJobsForLargeFilePercentageLimits.DefaultInt;

		/// <summary>
		/// Calculated from the 'FileCopyQueueMaxParallelJobs' & 'FileCopyQueueMaxParallelJobsMachinePercentage' parameters
		/// The maximum number of parallel file-copy-jobs per-machine.
		/// </summary>
		private static int _maxParallelFileCopyJobsPerMachine = 1; // Must always be at least 1, so that there's always a slot open for work.

		/// <summary>
		/// The percent (0-100) of the parallel jobs allowed per-machine.
		/// </summary>
		private static int _maxParallelFileCopyJobsPerMachinePercentage = ParameterMaxParallelJobsMachinePercentageLimits.DefaultInt;

		/// <summary>
		/// The maximum number of retries.
		/// </summary>
		private static int _maxRetry = ParameterMaxRetryLimits.DefaultInt;

		/// <summary>
		/// The maximum number of stats to keep in the cache.
		/// </summary>
		private static int _maxStats = ParameterMaxStatsLimits.DefaultInt;

		/// <summary>
		/// The age (in seconds) to remove active file-copy requests.
		/// </summary>
		private static int _minAgeToExpireActiveCopyRequest = ParameterMinAgeToExpireActiveCopyRequestLimits.DefaultInt;

		/// <summary>
		/// The min-copy-failures-in-a-row to place machines in retry queues.
		/// </summary>
		private static int _minCopyFailuresInARow = ParameterMinCopyFailuresInARowLimits.DefaultInt;

		/// <summary>
		/// The frequency in seconds to run any retries.
		/// </summary>
		private static int _retryRunFrequencySec = ParameterRetryRunFrequencySecLimits.DefaultInt;

		/// <summary>
		/// The sleep-time (in seconds) to wait between retries.
		/// </summary>
		private static int _retrySleepSec = ParameterRetrySleepSecLimits.DefaultInt;

		/// <summary>
		/// Whether the stats have yet to be read from disk.
		/// </summary>
		private bool _isFirstIteration = true;

		/// <summary>
		/// The next time to run the retry-queue
		/// </summary>
		private DateTime _nextRetryQueueProcessTime;

		/// <summary>
		/// The now value in UTC, to be used where actively handling data.
		/// </summary>
		private DateTime _utcNow;


		/// <summary>
		/// The list of stats.
		/// </summary>
		private ListJob<FileCopyQueueJobPoolStats> _listStats;

		/// <summary>
		/// The dictionary of all items in the queue for fast random access & retrieval.
		/// Key: [GetKey(request)]
		/// Value: [request]
		/// </summary>
		private Dictionary<string, FileCopyParameters> _dictionaryFileCopyParameters;

		/// <summary>
		/// Tracks which requests are currently being handled for what machines. This helps to throttle the max-#-of-requests per-machine.
		/// Object does not own the lifetimes of these objects.
		/// Key: [request.MachineName]
		/// Value: dictionary of requests that are actively being handled.
		/// </summary>
		private Dictionary<string, HashSet<FileCopyParameters>> _dictionaryMachineToActiveRequests =
			new Dictionary<string, HashSet<FileCopyParameters>>();

		/// <summary>
		/// Stores the active requests that are considered large files. This set is not stored on disk.
		/// </summary>
		private HashSet<FileCopyParameters> SetLargeFileJobs { get; set; } = new HashSet<FileCopyParameters>();

		/// <summary>
		/// Queue of requests per-machine.
		/// Key: [FileCopyParameters.MachineName]
		/// Value: queue of requests for the machine.
		/// </summary>
		private Dictionary<string, Queue<FileCopyParameters>> _machineRetryQueue;

		/// <summary>
		/// The timespan object to limit how old a request is allowed to be.
		/// Used to purge requests that are too old based on 'FileCopyQueueMaxRetry'.
		/// </summary>
		private TimeSpan _spanTooOld;

		#region CONSTRUCTORS

		/// <summary>
		/// Protected constructor.
		/// </summary>
		/// <param name="dirCache"></param>
		protected FileCopyQueueJobPool(string dirCache) : this(dirCache, 1, _useRetryQueue)
		{
		}

		/// <summary>
		/// Protected constructor.
		/// </summary>
		/// <param name="dirCache"></param>
		/// <param name="maxParallelJobs">Specifies the number of parallel jobs.</param>
		/// <param name="useSeparateRetryQueue">Specifies whether to use a separate file-copy-queue for retries.</param>
		protected FileCopyQueueJobPool(string dirCache, int maxParallelJobs, bool useSeparateRetryQueue)
			: base(CurrentFileVersion,
				CacheFileName,
				dirCache,
				maxParallelJobs)
		{
			// The stats list is given the MaxStats value current at construction (default 100,
			// range 10 to 1000) and uses its own cache file.
			_listStats = new ListJob<FileCopyQueueJobPoolStats>(
																CurrentStatsFileVersion,
																CacheStatsFileName,
																dirCache,
																_maxStats);

			// The capacity comes from the MaxQueueSize the base holds at this point, because
			// MaxCacheSize is assigned below. It is only an initial size.
			_dictionaryFileCopyParameters = new Dictionary<string, FileCopyParameters>(1 + 2 * MaxQueueSize);

			// Without a separate retry queue _machineRetryQueue stays null. HasSeparateRetryQueue,
			// ReadWrite, FinalizeEnqueue and FailedCopy all branch on that null.
			if (useSeparateRetryQueue)
			{
				_nextRetryQueueProcessTime = DateTime.UtcNow.AddSeconds(RetryRunFrequencySec);
				_machineRetryQueue = new Dictionary<string, Queue<FileCopyParameters>>();
			}

			// The worker period is half the shorter of the retry frequency and the active-request
			// expiry age. With the defaults of 300 and 300 it is 150 s. The smallest allowed
			// inputs, 15 and 150, give 7 s, because the division is done on integers. Both values
			// are read only here, so changing either setting later does not alter the period.
			RunFrequencySec = Math.Min(
										_retryRunFrequencySec, // Frequency of potential disconnected connections getting reconnected, and move retry-queue data back to the main queue.
										_minAgeToExpireActiveCopyRequest) / 2; // Frequency of potential stale file-copy requests.

			MaxQueueSize = MaxCacheSize; // To ensure MaxQueueSize gets set in the base object & not just to _queueData.MaxQueueSize.

			// Requests older than retry-sleep times max-retry seconds count as too old. The
			// defaults give 60 × 1440 = 86,400 s, which is one day. At a 60 s sleep the maximum of
			// 10,080 gives 604,800 s, a week. The widest settings give 300 × 10,080 = 3,024,000 s.
			// With MaxRetry at 0 the span is zero. The span is fixed at construction, so later
			// changes to either setting only show up in MaxTooOldSec.
			_spanTooOld = new TimeSpan(0, 0, MaxTooOldSec);
		}

		#endregion

		#region GETTERS & SETTERS

		/// <summary>
		/// Sets _doLimitLargeFileJobs. Set this parameter to control whether the queue object limits the number of concurrent large file jobs.
		/// This can have an impact on queue performance if the queue is very large (millions of items). See FileCopy_JobQueue-Stats run count & min/avg/max
		/// </summary>
		public static bool DoLimitLargeFileJobs
		{
			get
			{
				return _doLimitLargeFileJobs;
			}
			set
			{
				// Turning limiting off empties the large-file set. Turning it back on starts from
				// an empty set, so large files already running are not counted. _instance is null
				// when config is applied before Init.
				_doLimitLargeFileJobs = value;
				if (!_doLimitLargeFileJobs)
				{
					// No need to do it if they don't want it anymore.
					_instance?.ClearSetLargeFileJobs();
				}
			}
		}

		/// <summary>
		/// Gets the singleton object.
		/// </summary>
		public static FileCopyQueueJobPool Instance
		{
			get
			{
				return _instance;
			}
		}

		/// <summary>
		/// Gets or sets whether the queue is active.
		/// If set active, it'll run normally.
		/// If not active, it will not do any work.
		/// </summary>
		public static bool IsActive
		{
			get
			{
				return _isActive;
			}
			set
			{
				_isActive = value;
			}
		}

		/// <summary>
		/// Gets or sets the max-size of the queue.
		/// If the queue hits the max-size, it will throw away the oldest items on the queue.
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

		/// <summary>
		/// The set of parallel jobs is limited to a certain range.
		/// </summary>
		public static int MaxParallelFileCopyJobs
		{
			get
			{
				return _maxParallelFileCopyJobs;
			}
			private set
			{
				_maxParallelFileCopyJobs = ParallelJobLimits.Validate(value);
				// Both derived counts depend on the total, so they are recomputed whenever it
				// changes. The total must be assigned before this call, or the counts would be
				// based on the old total.
				UpdatePercentageJobsParameters();
			}
		}

		/// <summary>
		/// The set of parallel jobs per-machine limited to a certain range.
		/// </summary>
		public static int MaxParallelFileCopyJobsPerMachine
		{
			get
			{
				return _maxParallelFileCopyJobsPerMachine;
			}
			private set
			{
				// Converts a percentage into a job count: round(total × percent / 100), never
				// below 1. Math.Round rounds halves to even. For example, 10 jobs at 25% gives 2.5
				// → 2, 14 jobs at 25% gives 3.5 → 4, and 3 jobs at 25% gives 0.75 → 1. The setter
				// takes a percentage, but the getter returns the resulting count.
				_maxParallelFileCopyJobsPerMachine = (int) Math.Max(1, Math.Round(_maxParallelFileCopyJobs * value / 100.0));
				_maxParallelFileCopyJobsPerMachinePercentage = value; // To persist it, for easier diagnostics.
			}
		}

		/// <summary>
		/// The set of parallel jobs for large files limited to a certain range.
		/// </summary>
		public static int MaxParallelFileCopyJobsForLargeFiles
		{
			get
			{
				return _maxParallelFileCopyJobsForLargeFiles;
			}
			private set
			{
				// This uses the same rounding as the per-machine count. For example, 10 jobs at
				// the default 25% gives 2, and 20 jobs at 90% gives 18. Anything below one becomes
				// 1, so a large file can always start.
				_maxParallelFileCopyJobsForLargeFiles = (int) Math.Max(1, Math.Round(_maxParallelFileCopyJobs * value / 100.0));
				_maxParallelFileCopyJobsForLargeFilesPercentage = value; // To persist it, for easier diagnostics.
			}
		}

		/// <summary>
		/// The maximum number of retries.
		/// Used to purge requests that are too old.
		/// </summary>
		public static int MaxRetry
		{
			get
			{
				return _maxRetry;
			}
		}

		/// <summary>
		/// The maximum number of stats to cache.
		/// </summary>
		public static int MaxStats
		{
			get
			{
				return _maxStats;
			}
		}

		/// <summary>
		/// Gets the maximum number of seconds considered too old. Used to purge this value after too many retries.
		/// Used to purge requests that are too old.
		/// </summary>
		public static int MaxTooOldSec
		{
			get
			{
				// The defaults give 60 × 1440 = 86,400 s. The constructor turns this value into
				// the too-old span once.
				return _retrySleepSec * _maxRetry;
			}
		}

		/// <summary>
		/// The min-age (in seconds) to remove active file-copy requests.
		/// </summary>
		public static int MinAgeToExpireActiveCopyRequest
		{
			get
			{
				return _minAgeToExpireActiveCopyRequest;
			}
		}

		/// <summary>
		/// The parameter gets the min-copy-failures the deem the machine failing and put in a retry queue.
		/// </summary>
		public static int MinCopyFailuresInARow
		{
			get
			{
				return _minCopyFailuresInARow;
			}
		}

		/// <summary>
		/// Gets the #-of-seconds before retrying all item in the queue.
		/// </summary>
		public static int RetryRunFrequencySec
		{
			get
			{
				return _retryRunFrequencySec;
			}
		}

		/// <summary>
		/// Gets the #-of-seconds to wait before retrying to connect or write to a remote machine.
		/// </summary>
		public static int RetrySleepSec
		{
			get
			{
				return _retrySleepSec;
			}
		}

		/// <summary>
		/// Gets whether the queue should store failures in a separate queue.
		/// </summary>
		public static bool UseRetryQueue
		{
			get
			{
				return _useRetryQueue;
			}
		}

		/// <summary>
		/// Gets whether to do streams or chunks.
		/// </summary>
		public static bool UseStreaming
		{
			get
			{
				return _useStreaming;
			}
		}

		/// <summary>
		/// Gets the monitor name.
		/// </summary>
		public string MonitorName
		{
			get
			{
				return "file-copy-queue";
			}
		}

		/// <summary>
		/// Gets the monitor description.
		/// </summary>
		public string MonitorDescription
		{
			get
			{
				return MonitorDescriptionString;
			}
		}

		/// <summary>
		/// Gets or sets the application check used to track inaccessible machines.
		/// </summary>
		public IApplicationCheck ApplicationCheck { get; set; }

		/// <summary>
		/// Gets the number of machines with active requests.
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
		/// Gets the number of active requests over all machines.
		/// </summary>
		public int CountActiveMachineJobs
		{
			get
			{
				int count = 0;
				lock (_lockQueue)
				{
					foreach (HashSet<FileCopyParameters> requests in _dictionaryMachineToActiveRequests.Values)
					{
						count += requests.Count;
					}
				}
				return count;
			}
		}

		/// <summary>
		/// Gets the number of active large-file requests.
		/// </summary>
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

		/// <summary>
		/// Gets the number of machines in the retry queue.
		/// </summary>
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
		/// Gets the number of items over all retry queues.
		/// </summary>
		public int CountRetryQueue
		{
			get
			{
				int count = 0;
				lock (_lockQueue)
				{
					// CountRetryMachines returns 0 when no retry dictionary exists, which keeps
					// the loop off a null reference.
					if (0 < CountRetryMachines)
					{
						foreach (KeyValuePair<string, Queue<FileCopyParameters>> kv in _machineRetryQueue)
						{
							count += kv.Value.Count;
						}
					}
				}
				return count;
			}
		}

		/// <summary>
		/// Gets the number of items in the unique dictionary.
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
		/// Gets whether a separate retry queue is used.
		/// </summary>
		public bool HasSeparateRetryQueue
		{
			get
			{
				return _machineRetryQueue != null;
			}
		}

		#endregion

		#region Initialize & Terminate

		/// <summary>
		/// Creates the singleton object.
		/// </summary>
		/// <returns></returns>
		public static FileCopyQueueJobPool Init()
		{
			return Init(FileUtility.DirectoryCache, 0);
		}

		/// <summary>
		/// Creates the singleton object.
		/// </summary>
		/// <param name="dirCache">The working directory for the cache-file</param>
		/// <returns></returns>
		public static FileCopyQueueJobPool Init(string dirCache)
		{
			return Init(dirCache, 0);
		}

		/// <summary>
		/// Creates the singleton object.
		/// </summary>
		/// <param name="dirCache">The working directory for the cache-file</param>
		/// <param name="maxParallelJobs">Specifies the max-parallel-jobs.</param>
		/// <returns></returns>
		public static FileCopyQueueJobPool Init(string dirCache, int maxParallelJobs)
		{
			// _useRetryQueue is read now, so the retry-queue setting must be applied before Init
			// to take effect.
			return Init(dirCache, maxParallelJobs, _useRetryQueue);
		}

		/// <summary>
		/// Creates the singleton object.
		/// </summary>
		/// <param name="dirCache">The working directory for the cache-file</param>
		/// <param name="maxParallelJobs">Specifies the max-parallel-jobs.</param>
		/// <param name="useSeparateRetryQueue">True to use a separate queue file retry logic.</param>
		/// <returns></returns>
		public static FileCopyQueueJobPool Init(string dirCache, int maxParallelJobs, bool useSeparateRetryQueue)
		{
			lock (_lockFileCopyQueue)
			{
				if (_instance == null)
				{
					// A non-positive value keeps the configured total.
					if (0 < maxParallelJobs)
					{
						MaxParallelFileCopyJobs = maxParallelJobs;
					}
					_instance = new FileCopyQueueJobPool(dirCache, _maxParallelFileCopyJobs, useSeparateRetryQueue);
					MonitorQuerySingleton.Instance.Add(_instance);
				}
				else
				{
					// A second Init throws until Term has run.
					throw new SingletonAlreadyInitializedException(ClassName);
				}
			}

			return _instance;
		}

		/// <summary>
		/// Cleans up the singleton object.
		/// </summary>
		public static void Term()
		{
			lock (_lockFileCopyQueue)
			{
				_instance.ClearInternal();
				_instance = null;
			}
		}

		#endregion

		#region Config Parameters

		/// <summary>
		/// Gets the config-parameters.
		/// </summary>
		/// <param name="parameters"></param>
		public static void AddParameters(ConfigParameterContainer parameters)
		{
			// Each handler writes its static field. The worker period and the too-old span are
			// derived from these settings only when the singleton is constructed.
			ConfigParameter param = new ConfigParameter(
				ParameterIsActive,
				ParameterIsActiveDescription,
				ParameterIsActiveDefault);
			param.OnSetValue += (sender, e) =>
			{
				_isActive = ((ConfigParameter)sender).ValueBool;
			};
			parameters.Add(param);

			parameters.Add(new BoolConfigParameter(ParameterDoLimitLargeFileJobs,
													ParameterDoLimitLargeFileJobsDescription,
													ParameterDoLimitLargeFileJobsDefault,
													value => DoLimitLargeFileJobs = value));

			parameters.Add(new IntConfigParameter(
													ParameterMaxParallelJobs,
													ParameterMaxParallelJobsDescription,
													ParallelJobLimits,
													value => MaxParallelFileCopyJobs = value));

			parameters.Add(new IntConfigParameter(
													ParameterLargeFileCopyQueueMinSize,
													ParameterLargeFileCopyQueueMinSizeDescription,
													ParameterLargeFileCopyQueueMinSizeLimits,
													value => LargeFileMinSize = value));

			parameters.Add(new IntConfigParameter(
													ParameterMaxParallelJobsForLargeFilePercentage,
													ParameterMaxParallelJobsForLargeFilePercentageDescription,
													ParameterMaxParallelJobsForLargeFilePercentageLimits,
													value => MaxParallelFileCopyJobsForLargeFiles = value));

			parameters.Add(new IntConfigParameter(
													ParameterMaxParallelJobsMachinePercentage,
													ParameterMaxParallelJobsMachinePercentageDescription,
													ParameterMaxParallelJobsMachinePercentageLimits,
													value => MaxParallelFileCopyJobsPerMachine = value));

			parameters.Add(new IntConfigParameter(
													ParameterMaxCacheSizeSize,
													ParameterMaxCacheSizeSizeDescription,
													ParameterMaxQueueSizeLimits,
													value => MaxCacheSize = value));

			param = new ConfigParameter(
				ParameterMaxRetry,
				ParameterMaxRetryDescription,
				ParameterMaxRetryLimits);
			param.OnSetValue += (sender, e) =>
			{
				_maxRetry = ((ConfigParameter)sender).ValueInt;
			};
			parameters.Add(param);

			param = new ConfigParameter(
				ParameterMaxStats,
				ParameterMaxStatsDescription,
				ParameterMaxStatsLimits);
			param.OnSetValue += (sender, e) =>
			{
				_maxStats = ((ConfigParameter)sender).ValueInt;
			};
			parameters.Add(param);

			parameters.Add(new IntConfigParameter(
													ParameterMinAgeToExpireActiveCopyRequest,
													ParameterMinAgeToExpireActiveCopyRequestDescription,
													ParameterMinAgeToExpireActiveCopyRequestLimits,
													value => _minAgeToExpireActiveCopyRequest = value));

			param = new ConfigParameter(
				ParameterMinCopyFailuresInARow,
				ParameterMinCopyFailuresInARowDescription,
				ParameterMinCopyFailuresInARowLimits);
			param.OnSetValue += (sender, e) =>
			{
				_minCopyFailuresInARow = ((ConfigParameter)sender).ValueInt;
			};
			parameters.Add(param);

			param = new ConfigParameter(
				ParameterRetryRunFrequencySec,
				ParameterRetryRunFrequencySecDescription,
				ParameterRetryRunFrequencySecLimits);
			param.OnSetValue += (sender, e) =>
			{
				_retryRunFrequencySec = ((ConfigParameter)sender).ValueInt;
			};
			parameters.Add(param);

			param = new ConfigParameter(
				ParameterRetrySleepSec,
				ParameterRetrySleepSecDescription,
				ParameterRetrySleepSecLimits);
			param.OnSetValue += (sender, e) =>
			{
				_retrySleepSec = ((ConfigParameter)sender).ValueInt;
			};
			parameters.Add(param);

			param = new ConfigParameter(
				ParameterUseRetryQueue,
				ParameterUseRetryQueueDescription,
				ParameterUseRetryQueueDefault);
			param.OnSetValue += (sender, e) =>
			{
				_useRetryQueue = ((ConfigParameter)sender).ValueBool;
			};
			parameters.Add(param);

			param = new ConfigParameter(
				ParameterUseStreaming,
				ParameterUseStreamingDescription,
				ParameterUseStreamingDefault);
			param.OnSetValue += (sender, e) =>
			{
				_useStreaming = ((ConfigParameter)sender).ValueBool;
			};
			parameters.Add(param);
		}

		#endregion

		#region Primary Methods


		/// <summary>
		/// Creates a new file copy request.
		/// Make the decision as to the remote machine.
		/// If the local machine, take no action, as it's already there.
		/// </summary>
		/// <param name="remoteMachine">The remote machine to copy the local file to.</param>
		/// <param name="localFile">The file path on the local machine (including the file name).</param>
		public static void SendLocalFileToRemoteMachine(string remoteMachine, string localFile)
		{
			SendLocalFileToRemoteMachine(remoteMachine, localFile, null, true);
		}

		/// <summary>
		/// Creates a new file copy request.
		/// Make the decision as to the remote machine.
		/// If the local machine, take no action, as it's already there.
		/// </summary>
		/// <param name="remoteMachine">The remote machine to copy the local file to.</param>
		/// <param name="localFile">The file path on the local machine (including the file name).</param>
		/// <param name="localFileNext">An additional (chained) file to copy after the first one has copied.</param>
		public static void SendLocalFileToRemoteMachine(string remoteMachine, string localFile, string localFileNext)
		{
			SendLocalFileToRemoteMachine(remoteMachine, localFile, localFileNext, true);
		}

		/// <summary>
		/// Creates a new file copy request.
		/// Make the decision as to the remote machine.
		/// If the local machine, take no action, as it's already there.
		/// </summary>
		/// <param name="remoteMachine">The remote machine to copy the local file to.</param>
		/// <param name="localFile">The file path on the local machine (including the file name).</param>
		/// <param name="deleteSourceFileAfterCopyToRemote">True to have the copy automatically (atomically) delete the source file after successfully copying it to a remote machine..</param>
		public static void SendLocalFileToRemoteMachine(string remoteMachine, string localFile, bool deleteSourceFileAfterCopyToRemote)
		{
			SendLocalFileToRemoteMachine(remoteMachine, localFile, null, deleteSourceFileAfterCopyToRemote);
		}


		/// <summary>
		/// Creates a new file copy request.
		/// Make the decision as to the remote machine.
		/// If the local machine, take no action, as it's already there.
		/// </summary>
		/// <param name="remoteMachine">The remote machine to copy the local file to.</param>
		/// <param name="localFile">The file path on the local machine (including the file name).</param>
		/// <param name="localFileNext">An additional (chained) file to copy after the first one has copied.</param>
		/// <param name="deleteSourceFileAfterCopyToRemote">True to have the copy automatically (atomically) delete the source file after successfully copying it to a remote machine..</param>
		public static void SendLocalFileToRemoteMachine(string remoteMachine, string localFile, string localFileNext, bool deleteSourceFileAfterCopyToRemote)
		{
			// Requests are silently ignored in these cases: the pool is inactive, the singleton
			// does not exist, either argument is empty, the target is this machine (compared
			// case-insensitively), or the local file is missing.
			if (_isActive &&
				!string.IsNullOrEmpty(remoteMachine) &&
				!string.IsNullOrEmpty(localFile) &&
				!string.Equals(Environment.MachineName, remoteMachine, StringComparison.OrdinalIgnoreCase) &&
				File.Exists(localFile)
				&& _instance != null)
			{
				// It's not local, so do a copy.
				FileCopyParameters parameters = new FileCopyParameters(
																		remoteMachine,
																		localFile,
																		true,
																		deleteSourceFileAfterCopyToRemote);
				parameters.UseStream = _useStreaming;

				// The next file is chained only if it exists now. It shares the delete flag and
				// the streaming setting.
				if (!string.IsNullOrEmpty(localFileNext) &&
					File.Exists(localFileNext))
				{
					FileCopyParameters parametersNext = new FileCopyParameters(
																				remoteMachine,
																				localFileNext,
																				true,
																				deleteSourceFileAfterCopyToRemote);
					parametersNext.UseStream = _useStreaming;
					parameters.NextCopy = parametersNext;
				}
				_instance.Enqueue(parameters, true);
			}
		}

		/// <summary>
		/// Defines the unique-key for an item as the file-path, because the 'GetHashCode()' for 'FileCopyParameters'
		/// is only defined off of the machine-name & relative-file-path variables.
		/// </summary>
		/// <param name="item"></param>
		private static string GetKey(FileCopyParameters item)
		{
			// Keys are lowercased with the invariant culture, so requests whose ToString differs
			// only in letter case count as the same request.
			return item.ToString().ToLowerInvariant();
		}

		/// <summary>
		/// Updates 'MaxParallelFileCopyJobsPerMachine' and 'MaxParallelFileCopyJobsForLargeFiles' using 'MaxParallelFileCopyJobs' and the respective percentages of jobs.
		/// MaxParallelFileCopyJobs must already be set, as it's used to determine 'MaxParallelFileCopyJobsPerMachine' and 'MaxParallelFileCopyJobsForLargeFiles'.
		/// </summary>
		private static void UpdatePercentageJobsParameters()
		{
			// Feeding the stored percentages back through their setters recomputes both counts
			// from the current total.
			MaxParallelFileCopyJobsPerMachine = _maxParallelFileCopyJobsPerMachinePercentage; // To redo it with the right values.
			MaxParallelFileCopyJobsForLargeFiles = _maxParallelFileCopyJobsForLargeFilesPercentage; // To redo it with the right values.
		}

		#endregion

		/// <summary>
		/// Overrides the 'Enqueue' method to also perform count-related tracking of queue items.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="doResume">True to signal set there are jobs in the queue.</param>
		/// <returns></returns>
		public override bool Enqueue(FileCopyParameters item, bool doResume)
		{
			return EnqueueInternal(item, doResume, false, true);
		}

		/// <summary>
		/// Dequeue handles the insertion of the item into _dictionaryMachineToActiveRequests.
		/// </summary>
		/// <returns></returns>
		public override FileCopyParameters Dequeue()
		{
			if (!_isActive)
			{
				return null;
			}

			return Dequeue(DateTime.UtcNow);
		}

		/// <summary>
		/// Dequeue handles the insertion of the item into _dictionaryMachineToActiveRequests.
		/// The specific utc-now is used to track how long an item sits in the queue, which is sometimes needed.
		/// </summary>
		/// <returns></returns>
		internal FileCopyParameters Dequeue(DateTime utcNow)
		{
			// Scans at most the number of items queued on entry. Removable items are dropped.
			// Items blocked by the per-machine or large-file limit go to the back of the queue.
			// The first item that can run is marked active and returned. The method returns null
			// when nothing can run.
			FileCopyParameters parameters = null;
			FileCopyParameters itemUnavailable = null; // This is used to track the first item unavailable so that the queue-loop doesn't keep dequeueing & enqueueing items that can't be done forever.
			lock (_lockQueue)
			{
				int queueCount = CountQueue;
				for (int i = 0; i < queueCount; ++i)
				{
					parameters = base.Dequeue();

					if (parameters == null)
					{
						// No more jobs for now.
						break;
					}
					// IsRemovable also deletes the item's unique-dictionary key, so a dropped item
					// leaves no stale key behind.
					if (IsRemovable(parameters, utcNow))
					{
						// Toss it.
						continue;
					}

					if (parameters == itemUnavailable)
					{
						// To prevent doing dequeue->enqueue->dequeue->enqueue forever. This handles the last-item-standing case.
						EnqueueInternal(parameters);
						break;
					}

					// This marks the first item that survives IsRemovable, whether or not it can
					// run. If that item runs, the method returns before the marker is used again.
					if (itemUnavailable == null)
					{
						// Track the first item that was not used, once we loop back
						// around to it, we need to be done.
						itemUnavailable = parameters;
					}

					string machineName = parameters.MachineName;
					HashSet<FileCopyParameters> hashRequests;
					_dictionaryMachineToActiveRequests.TryGetValue(machineName, out hashRequests);
					int machineRequestCount = hashRequests?.Count ?? 0;
					// A value of zero or less means the machine already has its full share of
					// active jobs.
					int maxParallelJobsPermachineAvailable = _maxParallelFileCopyJobsPerMachine - machineRequestCount;

					bool isLargeFileAllowed = true;

					// The file size is read from disk on every inspection, including repeat
					// inspections of blocked items. It is stored on the item even when large-file
					// limiting is off.
					bool isLargeFile = IsLargeFile(parameters);

					bool greyFailWithoutLock = DoLimitLargeFileJobs && // Only limit large files if large-file limiting is on.
												isLargeFile; // If this is not a large file, then there's no limit.

					// Only active large jobs are compared against the limit. With the default 25%
					// of 10 jobs, at most 2 large files run at once.
					if (greyFailWithoutLock)
					{
						// Only allow it if there's a large-file slot available.
						isLargeFileAllowed = _maxParallelFileCopyJobsForLargeFiles > SetLargeFileJobs.Count;
					}

					if (0 < maxParallelJobsPermachineAvailable &&
						isLargeFileAllowed)
					{
						if (hashRequests == null)
						{
							hashRequests = new HashSet<FileCopyParameters>();
							_dictionaryMachineToActiveRequests[machineName] = hashRequests;
						}
						// Membership in this set is what limits the machine. Entries leave it
						// through RemoveFromActiveRequests or DoExpireActiveRequestsHandling.
						hashRequests.Add(parameters);

						if (greyFailWithoutLock)
						{
							// Track the large file until it's removed from the active requests.
							SetLargeFileJobs.Add(parameters);
						}

						// The key is removed while the copy runs. A new request for the same file
						// is then queued on its own instead of being merged into the copy in
						// progress. FailedCopy uses this to drop a failed item when a newer
						// request for it is already queued.
						_dictionaryFileCopyParameters.Remove(GetKey(parameters));

						// DoExpireActiveRequestsHandling measures an active request's age from
						// this stamp.
						parameters.DequeueTimeUtc = utcNow;
						return parameters;
					}

					// Re-queue it.
					EnqueueInternal(parameters);
				}
			}

			return null;
		}

		/// <summary>
		/// Overridden so that the count-tracking hashes are updated correctly.
		/// Currently we don't save the count-tracking disctionaries.
		/// </summary>
		/// <param name="read"></param>
		/// <exception cref="Exception"></exception>
		public override void ReadWrite(bool read)
		{
			// This stays 0 on reads and when there is no separate retry queue, so those stats
			// entries record no retry items.
			int retryCount = 0; // Using 0 as default to indicate no retry items.

			// Reads, and writes without a retry queue, go straight to the base file I/O while the
			// queue lock is held. Enqueues and dequeues wait until it finishes.
			if (read || !HasSeparateRetryQueue)
			{
				lock (_lockQueue)
				{
					base.ReadWrite(read);

					if (read)
					{
						if (HasSeparateRetryQueue)
						{
							// Retry queues are never read back from the file. Writes append retry
							// items to the main queue, so after a restart they return as ordinary
							// main-queue items. The retry timer restarts from now.
							_machineRetryQueue.Clear();
							_nextRetryQueueProcessTime = DateTime.UtcNow.AddSeconds(RetryRunFrequencySec);
						}

						// The unique dictionary is rebuilt from the loaded main queue. Active
						// requests and the large-file set are never saved, so nothing loaded is
						// marked active.
						_dictionaryFileCopyParameters.Clear();

						// Add each item in the queue to the dictionary.
						foreach (FileCopyParameters item in _queueData)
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
					// Store the main queue in a new queue for file IO.
					retryCount = CountRetryQueue;
					if (retryCount == 0)
					{
						base.ReadWrite(false);
					}
					else
					{
						// Main-queue items are written first, then each machine's retry items.
						// After a reload, retry items therefore sit behind all pending main items.
						Queue<FileCopyParameters> queueCombined = new Queue<FileCopyParameters>(_queueData.Count + retryCount);

						// Fill in the queue with the main queue.
						foreach (FileCopyParameters item in _queueData)
						{
							queueCombined.Enqueue(item);
						}

						// Fill in the queue with the retry queue.
						foreach (KeyValuePair<string, Queue<FileCopyParameters>> queue in _machineRetryQueue)
						{
							foreach (FileCopyParameters item in queue.Value)
							{
								queueCombined.Enqueue(item);
							}
						}

						// Assign the new combined-queue temporarily to _queueData for the file IO.
						Queue<FileCopyParameters> queueOrig = _queueData;
						try
						{
							// The combined queue is swapped in only for the base write, and the
							// finally block restores the original even if the write throws. The
							// lock keeps other threads from seeing the swapped queue.
							_queueData = queueCombined;
							base.ReadWrite(false);
						}
						finally
						{
							// Put back the original main queue.
							_queueData = queueOrig;
						}
					}
				}
			}

			// Stats are loaded from disk on the first call only, whether that call reads or
			// writes.
			if (_isFirstIteration)
			{
				// Only do this once.
				_isFirstIteration = false;
				_listStats.ReadWrite(true);
			}

			// This is read after the queue lock is released, so it can differ from what was just
			// written.
			int count = base.CountQueue;

			// The stats list is guarded by the static lock that Init and Term also use, not by the
			// queue lock.
			lock (_lockFileCopyQueue)
			{
				// Always make a stats entry
				_listStats.Add(new FileCopyQueueJobPoolStats(DateTime.UtcNow, count, retryCount), true);
			}
		}

		/// <summary>
		/// Returns a representation of the queue as a string.
		/// </summary>
		/// <param name="parameters"></param>
		/// <param name="responseContext"></param>
		/// <returns></returns>
		public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
		{
			HtmlWriter html = new HtmlWriter();

			MonitorFormat format = MonitorFormat.Normal;
			MonitorShow enumShow = MonitorShow.JobPoolStats;
			string monitorAnchor = null;

			string retryMachine = null;
			string strShow;
			bool hasSeparateRetryQueue = HasSeparateRetryQueue;

			if (parameters != null)
			{
				// 'show' takes precedence over 'move_out_of_retry_queue': when a valid show value
				// is present, the move is not performed. Any byte is accepted; a number with no
				// MonitorShow name falls through to the stats view.
				if (parameters.TryGetValue(MonitorParameterShow, out strShow) &&
					byte.TryParse(strShow, out byte byteShow))
				{
					// They want to switch to a specific stat.
					enumShow = (MonitorShow)byteShow;
					monitorAnchor = string.Format("{0}={1}", MonitorParameterShow, enumShow);
				}
				else if (parameters.TryGetValue(MonitorParameterMoveOutOfRetryQueue, out retryMachine))
				{
					monitorAnchor = MonitorParameterMoveOutOfRetryQueue + "=" + retryMachine;
				}
			}

			html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format,
																	monitorAnchor == null ?
																	MonitorName :
																	MonitorQuerySingleton.GetMonitorAnchor(this) + ":" + monitorAnchor));

			lock (_lockQueue)
			{
				// The count properties take _lockQueue again. Monitor locks are reentrant, so this
				// nesting does not block.
				html.Table()
					.TableKeyValueHeader()
					.TableKeyValueRecord("Current-Active-Machine-Jobs-Count", CountActiveMachineJobs)
					.TableKeyValueRecord("Current-Active-Machines-Count", CountActiveMachines)
					.TableKeyValueRecord("Current-Queue-Count", CountQueue)
					.TableKeyValueRecord("Current-Queue-Count (large)", CountActiveLargeFiles)
					.TableKeyValueRecord("Current-Unique-Count", CountUniqueCachedItems);
				if (hasSeparateRetryQueue)
				{
					html.TableKeyValueRecord("Current-Retry-Machines-Count", CountRetryMachines)
						.TableKeyValueRecord("Current-Retry-Queue-Count", CountRetryQueue);
				}
			}

			html.TableKeyValueRecord("Max-Jobs (total)", _maxParallelFileCopyJobs)
				.TableKeyValueRecord("Max-Jobs (per-machine)", MaxParallelFileCopyJobsPerMachine)
				.TableKeyValueRecord("Max-Jobs (for-large-files)", MaxParallelFileCopyJobsForLargeFiles);

			html.TableEnd()
				.Hr();

			// Opening the page with this parameter changes state. The machine's whole retry queue,
			// after too-old items are expired, goes to the back of the main queue.
			if (!string.IsNullOrEmpty(retryMachine))
			{
				// Move the specific machine from the retry queue to the main queue.
				int countMoved = 0;
				lock (_lockQueue)
				{
					Queue<FileCopyParameters> queue;
					if (_machineRetryQueue != null &&
						_machineRetryQueue.TryGetValue(retryMachine, out queue))
					{
						_machineRetryQueue.Remove(retryMachine);
						// This is taken before MoveRetryQueueToMainQueue expires items, so
						// Count-Moved can exceed the number actually moved.
						countMoved = queue.Count;
						MoveRetryQueueToMainQueue(retryMachine, queue, DateTime.UtcNow);
					}
				}

				html.Table()
					.Tr()
						.Th("Move-Out-Of-Retry-Queue", 2)
					.TrEnd()
					.TableKeyValueRecord("Machine", retryMachine)
					.TableKeyValueRecord("Count-Moved", countMoved)
					.Hr();
			}

			// Insert the select-list:
			MonitorParameter paramListMachines = new MonitorParameter(MonitorParameterMoveOutOfRetryQueue, "Move-out-of-Retry-Queue");

			MonitorParameter paramChooseShow = new MonitorParameter(MonitorParameterShow, "Show", MonitorParameter.DataType.INT, ((int)enumShow).ToString());
			// Retry views are offered only when a separate retry queue exists; without one they
			// would render nothing.
			paramChooseShow.AssignSelectOptionsViaEnum<MonitorShow>(x => hasSeparateRetryQueue ||
																				x == MonitorShow.JobPoolStats ||
																				x == MonitorShow.UniqueCache ||
																				x == MonitorShow.ActiveMachineCounts ||
																				x == MonitorShow.ActiveLargeJobs);

			html.Append(MonitorParameter.CreateScriptForSearchOnClick(this))
				.Append(paramListMachines.CreateTableRecordForSearchOnClick())
				.Append(paramChooseShow.CreateTableRecordForSearchOnClick(true))
				.Hr();

			#region Write-out the per-page data:

			switch (enumShow)
			{
				case MonitorShow.RetryMachines:
				case MonitorShow.RetryMachinesFull:
					if (_machineRetryQueue != null)
					{
						#region The MonitorShow.RetryMachines & MonitorShow.RetryMachinesFull cases:

						bool showFull = enumShow == MonitorShow.RetryMachinesFull;

						html.Table()
							.Tr()
							.Th("Machine")
							.Th("Retry-Queue-Count");
						if (showFull)
						{
							html.Th("Retry-Details");
						}
						html.TrEnd();

						lock (_lockQueue)
						{
							foreach (KeyValuePair<string, Queue<FileCopyParameters>> kv in _machineRetryQueue)
							{
								Queue<FileCopyParameters> queue = kv.Value;
								int queueCount = (queue == null) ? 0 : queue.Count;

								html.Tr()
									.Td(kv.Key)
									.Td(queueCount);

								if (showFull)
								{
									if (0 < queueCount)
									{
										html.Td();
										int index = 0;

										foreach (FileCopyParameters item in queue)
										{
											// The header comes before the first item and the
											// footer after the last, so all items share one
											// pivoted table.
											if (index++ == 0)
											{
												html.Append(item.GetMonitorHeaderPivoted(format));
											}

											html.Append(item.GetMonitorContentPivoted(format));

											if (index == queueCount)
											{
												html.Append(item.GetMonitorFooter(format));
											}
										}

										html.TdEnd();
									}
									else
									{
										html.Td("&nbsp;");
									}
								}

								html.TrEnd();
							}
						}
						html.TableEnd();

						#endregion
					}
					break;
				case MonitorShow.UniqueCache:
					lock (_lockQueue)
					{
						int count = _dictionaryFileCopyParameters.Count;

						if (0 < count)
						{
							List<string> lookups = new List<string>(count);
							lookups.AddRange(_dictionaryFileCopyParameters.Keys);
							// This uses the default culture-aware string comparer, and the row
							// numbers follow that order.
							lookups.Sort();

							html.Table()
								.Tr()
								.Th("#")
								.Th("Create-Date<br/>(UTC)")
								.Th("Attempts")
								.Th("Previous-Attempt<br/>(UTC)")
								.Th("Key")
								.TrEnd();

							for (int i = 0; i < count; ++i)
							{
								string key = lookups[i];
								// The value is looked up again because only the keys were copied.
								// The lock keeps every key present.
								_dictionaryFileCopyParameters.TryGetValue(key, out FileCopyParameters fcp);
								html.Tr()
									.Td(string.Format("{0}", i + 1))
									.Td(fcp.CreateTimeUtc.GetString(DateTimeUtility.Format.TIMESTAMP_COMPACT_MILLISECONDS))
									.Td(fcp.AttemptCount)
									.Td(fcp.PreviousAttemptTime.GetString(DateTimeUtility.Format.TIMESTAMP_TERSE))
									.Td(key)
									.TrEnd();
							}
							html.TableEnd();
						}
					}
					break;
				case MonitorShow.ActiveMachineCounts:
					lock (_lockQueue)
					{
						List<string> machines = _dictionaryMachineToActiveRequests.Keys.ToList();
						int machineCount = machines.Count;

						if (0 < machineCount)
						{
							html.Table()
								.Tr()
								.Th("Machine")
								.Th("Count")
								.Th("Requests")
								.TrEnd();

							foreach (string machine in machines)
							{
								HashSet<FileCopyParameters> requests;
								if (_dictionaryMachineToActiveRequests.TryGetValue(machine, out requests))
								{
									int count = requests?.Count ?? 0;
									html.Tr()
										.Td(machine)
										.Td(count, "right")
										.Td();
									if (0 < count)
									{
										html.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, requests));
									}
									else
									{
										html.Space();
									}
									html.TdEnd()
										.TrEnd();
								}
							}

							html.TableEnd();
						}
					}
					break;
				case MonitorShow.ActiveLargeJobs:
					lock (_lockQueue)
					{
						int itemCount = CountActiveLargeFiles;
						if (0 < itemCount)
						{
							int index = 0;
							foreach (FileCopyParameters item in SetLargeFileJobs)
							{
								if (index++ == 0)
								{
									html.Append(item.GetMonitorHeaderPivoted(format));
								}

								html.Append(item.GetMonitorContentPivoted(format));

								if (index == itemCount)
								{
									html.Append(item.GetMonitorFooter(format));
								}
							}
						}
					}
					break;
				// This branch covers JobPoolStats and any show value without a named case.
				default:
					lock (_lockFileCopyQueue)
					{
						html.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listStats.ListData, true));
					}
					break;
			}

			#endregion

			html.BodyEndHtmlEnd();

			return html.ToString();
		}

		/// <summary>
		/// This method works off of the max-cache-age parameter, which defines how old an item is allowed to be.
		/// If the item "create-date" is older than now-minus-N-seconds (based on said parameter value),
		/// then this method returns true to signal it's okay to remove it.
		/// This is useful for ensuring objects that just sit in queues as dead items don't stay around forever.
		/// </summary>
		/// <param name="minAgeSecToExpire"></param>
		/// <param name="listPendingRemovals"></param>
		/// <returns></returns>
		public bool GetPotentialRemovals(int minAgeSecToExpire, out List<FileCopyParameters> listPendingRemovals)
		{
			// Scans the unique dictionary, which holds items in the main and retry queues but not
			// active ones, because their keys are removed on dequeue. An item qualifies when
			// created at or before now minus minAgeSecToExpire. For example, with 3600 at 12:00,
			// items created at 11:00 or earlier qualify. Returns false, with a null list, when
			// none qualify.
			listPendingRemovals = null;

			DateTime dtThreshold = DateTime.UtcNow.AddSeconds(-minAgeSecToExpire);

			lock (_lockQueue)
			{
				foreach (FileCopyParameters item in _dictionaryFileCopyParameters.Values)
				{
					if (item.CreateTimeUtc <= dtThreshold)
					{
						if (listPendingRemovals == null)
						{
							listPendingRemovals = new List<FileCopyParameters>();
						}
						listPendingRemovals.Add(item);
					}
				}
			}

			return listPendingRemovals != null;
		}

		/// <summary>
		/// Gets whether the 'fileName' is in any of the queues.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public bool IsFileInQueue(string fileName)
		{
			// Compares FilePathLocal exactly and case-sensitively across the main queue, the retry
			// queues and the active sets. A chained next copy is only found once it is active.
			lock (_lockQueue)
			{
				// Check the main queue.
				if (_queueData.Any(f => f.FilePathLocal == fileName))
				{
					return true;
				}

				// Check the retry-queues.
				if (HasSeparateRetryQueue)
				{
					foreach (Queue<FileCopyParameters> queue in _machineRetryQueue.Values)
					{
						if (queue.Any(f => f.FilePathLocal == fileName))
						{
							return true;
						}
					}
				}

				// Check the active-queues.
				if (_dictionaryMachineToActiveRequests != null)
				{
					foreach (HashSet<FileCopyParameters> queue in _dictionaryMachineToActiveRequests.Values)
					{
						if (queue.Any(f => f.FilePathLocal == fileName))
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// This method removes items from the queue.
		/// As iteration is not guaranteed, it returns a re-constructed queue.
		/// Use this with caution as items that are in-process will not be removed.
		/// </summary>
		/// <param name="listRemovals"></param>
		/// <returns>The number of items removed.</returns>
		public int Remove(List<FileCopyParameters> listRemovals)
		{
			// Items are matched by GetKey, so a different object with the same key is also
			// removed. Active items are in no queue and stay. The returned count includes only
			// removals whose key was still in the unique dictionary.
			int removalCount = listRemovals?.Count ?? 0;
			if (removalCount == 0)
			{
				return 0;
			}

			int countRemoved = 0;
			Queue<FileCopyParameters> retryQueueMachine = null; // This variable needs to be external-to-lock to preserve the value because we don't know if the object is fully cleared out or not - this serves to prevent the need for an otherwise unnecessary "TryGet-call" inside & outside of the lock statement.
			int retryQueueCount;
			HashSet<string> hashKeysToRemove = new HashSet<string>();

			#region Get the per-machine segments for faster perf:

			// hashKeysToRemove is needed to request removal of items for the _dictionaryFileCopyParameters.
			Dictionary<string, HashSet<string>> dictMachineNameKeys = new Dictionary<string, HashSet<string>>();
			// Keys are grouped by machine, so only the retry queues of the named machines are
			// scanned, each one once.
			string machineName, itemKey;

			// Loop-through the removals & catalog-away the machines & associated keys.
			foreach (FileCopyParameters item in listRemovals)
			{
				machineName = item.MachineName;

				itemKey = GetKey(item);

				hashKeysToRemove.Add(itemKey);

				// Add the machine's key/file-name for a bulk-removal loop (faster than checking the files individually).
				if (!dictMachineNameKeys.TryGetValue(machineName, out HashSet<string> hashMachineKeys))
				{
					hashMachineKeys = new HashSet<string>();
					dictMachineNameKeys.Add(machineName, hashMachineKeys);
				}

				// The item was tossed in there to be removed this would be used in a case where we know what the item is.
				hashMachineKeys.Add(itemKey);
			}

			#endregion

			lock (_lockQueue)
			{
				#region The machine retry queue is tied into the unique checker via 'hashKeysToRemove':

				// Go through the queue retry and remove the items if found.
				if (0 < (_machineRetryQueue?.Count ?? 0))
				{
					foreach (KeyValuePair<string, HashSet<string>> kv in dictMachineNameKeys)
					{
						machineName = kv.Key;

						if (_machineRetryQueue.TryGetValue(machineName, out retryQueueMachine))
						{
							// Loop through the items in this machine queue to remove them.
							retryQueueCount = retryQueueMachine.Count;
							HashSet<string> hashFilesToRemoveOnMachine = kv.Value;
							// Each step takes an item from the front and puts kept items at the
							// back. If the loop stops early because all of the machine's keys were
							// found, the queue is left rotated rather than in its original order.
							for (int i = 0; i < retryQueueCount; ++i)
							{
								FileCopyParameters item = retryQueueMachine.Dequeue(); // Get the item out.
								itemKey = GetKey(item);
								if (!hashFilesToRemoveOnMachine.Remove(itemKey))
								{
									// Remove doesn't throw an exception if the item doesn't exist in the queue.
									retryQueueMachine.Enqueue(item); // Put it back into the queue.
								}
								else
								{
									// Keys found in a retry queue are removed from the main-queue
									// pass. If every key is found there, the main queue is not
									// scanned at all.
									hashKeysToRemove.Remove(itemKey);

									if (_dictionaryFileCopyParameters.Remove(itemKey))
									{
										countRemoved++;
									}

									if (hashFilesToRemoveOnMachine.Count == 0)
									{
										// The removals for this machines have been removed all the way, so let's break to stop and no longer check this machine.
										break;
									}
								}
							}

							if (retryQueueMachine.Count == 0)
							{
								// The queue is empty, so remove this queue.
								_machineRetryQueue.Remove(machineName);
							}
						}
					}
				}

				#endregion

				if (0 < hashKeysToRemove.Count)
				{
					#region Now we handle the main queue, only if there's items to be removed:

					// The variable is reused for the main queue. One full rotation over the
					// snapshot count keeps its order.
					retryQueueMachine = _queueData;
					retryQueueCount = retryQueueMachine.Count;
					for (int i = 0; i < retryQueueCount; ++i)
					{
						FileCopyParameters item = retryQueueMachine.Dequeue(); // Get the item out.
						string key = GetKey(item);
						if (!hashKeysToRemove.Contains(key))
						{
							retryQueueMachine.Enqueue(item); // Put it back into the queue.
						}
						else if (_dictionaryFileCopyParameters.Remove(key))
						{
							// Else...just clean up the dictionary for orphaned items.
							countRemoved++;
						}
					}

					#endregion
				}
			}

			return countRemoved;
		}

		/// <summary>
		/// Handles removing pending queued file-copy requests based on a list of machine names.
		/// </summary>
		/// <param name="listMachineNames"></param>
		/// <returns></returns>
		public int RemoveByMachine(List<string> listMachineNames)
		{
			// Drops all queued work for each named machine: first its whole retry queue, then its
			// main-queue items. Active requests are left alone, and empty names are skipped. The
			// lock is taken per machine, so other threads can run between machines.
			int machineCount = listMachineNames?.Count ?? 0;

			#region Validation:

			if (machineCount == 0)
			{
				return 0;
			}

			#endregion

			LoggerTimer timer = new LoggerTimer(Log);

			int countRemoved = 0;
			for (int i = 0; i < machineCount; ++i)
			{
				string machineName = listMachineNames[i];

				#region Validation:

				if (string.IsNullOrEmpty(machineName))
				{
					continue;
				}

				#endregion

				lock (_lockQueue)
				{
					#region Remove the machine's items from the retry queue & the main queue:

					// Go through the queue retry and remove the items if found.
					if (HasSeparateRetryQueue && _machineRetryQueue.TryGetValue(machineName, out Queue<FileCopyParameters> queueRetry))
					{
						// This machine was determined to be fully dead, so just remove the whole thing.
						_machineRetryQueue.Remove(machineName);
						int queueCount = queueRetry.Count;
						if (0 < queueCount)
						{
							countRemoved += queueCount;
							foreach (FileCopyParameters item in queueRetry)
							{
								_dictionaryFileCopyParameters.Remove(GetKey(item));
							}
						}
					}

					// The queue-data may actually have retry-queue items after a shut-down.
					countRemoved += MoveMainQueueToRetryQueue(machineName, null);

					#endregion
				}
			}

			timer.Counter = machineCount;
			if (0 < countRemoved)
			{
				timer.Suffix = $"queued_file_removals={countRemoved}";
			}
			timer.Stop();

			TimeIntervalMetricJob timeIntervalMetric = TimeIntervalMetricJob.Instance;
			if (timeIntervalMetric != null)
			{
				// _utcNow holds the time last stored by DoRetryQueueHandling or
				// DoExpireActiveRequestsHandling, not the time of this call.
				timeIntervalMetric.AddMetric(TimeIntervalKeyRemoveByMachine, _utcNow, 0, true, machineCount, false, null, null, TimeIntervalKeyRemoveByMachineDescription);
				timeIntervalMetric.AddMetric(TimeIntervalKeyRemoveByMachineFiles, _utcNow, 0, true, countRemoved, false, null, null, TimeIntervalKeyRemoveByMachineFilesDescription);
			}

			return countRemoved;
		}

		/// <summary>
		/// Toss the request into the queue after validation.
		/// Overload to handle whether to allow a resuming of the queue.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="doResume">True to signal set there are jobs in the queue.</param>
		/// <param name="forceIntoRetryQueue">True to force the item into the retry-queue. This is primarily used to handle retries on next-copy steps.</param>
		/// <param name="doInQueueAlreadyCheck">True to double check if the item is in the queue already.</param>
		private bool EnqueueInternal(FileCopyParameters item, bool doResume = false, bool forceIntoRetryQueue = false, bool doInQueueAlreadyCheck = false)
		{
			#region Validation:

			// The item is dropped, with a false result, when the pool is inactive or the machine
			// name is empty.
			if (!_isActive)
			{
				// We're inactive, so ditch it.
				return false;
			}

			#endregion

			bool added = false;

			// Force it into the retry-queue.
			bool isRetry = false;

			// The key is the string unique identifier for a request on the specific machine.
			string key = GetKey(item);
			string machineName = item.MachineName;

			Queue<FileCopyParameters> queueMachine = null;

			if (string.IsNullOrEmpty(machineName))
			{
				return false;
			}

			lock (_lockQueue)
			{
				if (HasSeparateRetryQueue)
				{
					// A machine's retry queue only captures new requests once it holds at least
					// MinCopyFailuresInARow items. Below that, default 5, new requests for the
					// machine still go to the main queue even though a retry queue exists.
					isRetry = _machineRetryQueue.TryGetValue(machineName, out queueMachine) &&
								!(queueMachine.Count < MinCopyFailuresInARow);

					// Forcing creates and registers the machine's retry queue if it is missing,
					// even below the failure threshold.
					if (!isRetry && forceIntoRetryQueue)
					{
						isRetry = true;

						// Force the creation of the queue here so that it's assigned in the finalize-enqueue method.
						if (queueMachine == null)
						{
							queueMachine = new Queue<FileCopyParameters>();
							_machineRetryQueue.Add(machineName, queueMachine);
						}
					}
				}

				// Parse the queue to add it.
				if (!_dictionaryFileCopyParameters.TryGetValue(key, out FileCopyParameters itemOriginal))
				{
					added = FinalizeEnqueue(item, doResume, isRetry, key, machineName, queueMachine);
				}
				else
				{
					// Get the item in either the main-queue or, if there a separate-retry-queue isn't blocking it, then the retry-queue.
					bool isInQueue = false;

					// With the check off, as on re-queues from Dequeue, an existing key is
					// enqueued again and its dictionary entry is overwritten with this item.
					if (doInQueueAlreadyCheck)
					{
						Queue<FileCopyParameters> queue = null;
						// The machine's retry queue is searched first, then the main queue.
						// Without a separate retry queue, the first pass finds no queue and does
						// nothing.
						for (int i = 0; i < 2; ++i)
						{
							if (i == 0)
							{
								// If it's the retry-queue for the machine, check it first.
								_machineRetryQueue?.TryGetValue(item.MachineName, out queue);
							}
							else
							{
								// If it's not there (or no separate retry queue), then check the main-queue next.
								queue = _queueData;
							}

							if (queue != null &&
								queue.Count != 0)
							{
								foreach (FileCopyParameters queueItem in queue)
								{
									if (key == GetKey(queueItem))
									{
										// Oh my...it must've been in the queue.
										isInQueue = true;
										// A duplicate is not added again. The queued item keeps
										// its place in the queue and takes the newer create time.
										// That resets its age for the too-old check and for
										// GetPotentialRemovals. The call still reports the item as
										// added.
										queueItem.CreateTimeUtc = item.CreateTimeUtc; // We want to preserve the new create-date for validation below.
										itemOriginal.CreateTimeUtc = item.CreateTimeUtc; // Again, to preserve validity below.
										break;
									}
								}

								if (isInQueue)
								{
									// I'm done looping by now.
									added = true;
									break;
								}
							}
						}
					}

					if (!isInQueue)
					{
						// The dictionary had the key, but neither queue held the item. It is
						// enqueued again and counted in the UniqueCacheFixes metric.
						if (doInQueueAlreadyCheck)
						{
							// This is very rare: the unique dictionary has the item, but it couldn't be found in either queue, so it gets enqueued again.
							Log?.Warn(
										  $"{nameof(FileCopyQueueJobPool)}.{nameof(EnqueueInternal)} - An item in the unique dictionary was not in either queue" +
										  $" (machine-name={item.MachineName}, file-path-local={item.FilePathLocal}).");
							TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyUniqueCacheFixes, DateTime.UtcNow, 0, true, 1, false, null, null, TimeIntervalKeyUniqueCacheFixesDescription);
						}

						added = FinalizeEnqueue(item, doResume, isRetry, key, machineName, queueMachine);
					}
				}
			}

			return added;
		}

		/// <summary>
		/// The FileCopyQueueJobPool requires a finalize-enqueue method to ensure that the tracking count-tracking dictionaries
		/// are updated & any existing pending old duplicate requests are removed to favor the newest request.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="doResume"></param>
		/// <param name="isRetry"></param>
		/// <param name="key"></param>
		/// <param name="machineName"></param>
		/// <param name="retryQueue"></param>
		/// <returns></returns>
		private bool FinalizeEnqueue(FileCopyParameters item, bool doResume, bool isRetry, string key, string machineName, Queue<FileCopyParameters> retryQueue)
		{
			// The result is always true. With a retry queue, room is made before adding. Without
			// one, only base.Enqueue runs.
			bool added = true;

			if (!HasSeparateRetryQueue)
			{
				base.Enqueue(item, doResume);
			}
			else
			{
				// If the file-copy-queue-factory has both a queue & retry-queue, then write code depending on the retry state;
				TrimQueueSize();

				// retryQueue can be null only when isRetry is false.
				if (isRetry)
				{
					EnqueueRetry(machineName, retryQueue, item);
				}
				else
				{
					base.Enqueue(item, doResume);
				}
			}

			// This serves to add or update the dictionary for quick-lookups to avoid duplicates.
			_dictionaryFileCopyParameters[key] = item;

			return added;
		}

		/// <summary>
		/// Move a machine's retry-queue to the main queue upon successful copy.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="utcNow"></param>
		internal void SuccessfulCopy(FileCopyParameters item, DateTime utcNow)
		{
			// One successful copy shows the machine is reachable. Its whole retry queue, minus
			// too-old items, goes to the back of the main queue. Nothing happens without a
			// separate retry queue.
			string machineName = item.MachineName;
			if (string.IsNullOrEmpty(machineName))
			{
				// Not valid.
				return;
			}

			// Run the machine-retry-queue back through the main queue.
			if (HasSeparateRetryQueue)
			{
				lock (_lockQueue)
				{
					// We need to eliminate the file from the retry queue as well, should it exist there, via refreshing the whole queue...
					if (_machineRetryQueue.TryGetValue(machineName, out Queue<FileCopyParameters> queue))
					{
						_machineRetryQueue.Remove(machineName);
						MoveRetryQueueToMainQueue(machineName, queue, utcNow);
					}
				}
			}
		}

		/// <summary>
		/// Handler for when a copy fails.
		/// Will enqueue into the retry queue if CountCopyFailuresInARow threshold is met
		/// </summary>
		internal void FailedCopy(FileCopyParameters item)
		{
			string machineName = item.MachineName;
			if (string.IsNullOrEmpty(machineName))
			{
				// Not valid.
				return;
			}

			// Without a separate retry queue, the failed item goes back through the
			// duplicate-checking Enqueue, without resuming the workers.
			if (HasSeparateRetryQueue)
			{
				string key = GetKey(item);

				lock (_lockQueue)
				{
					// When the key is present, a newer request for the same file is already
					// queued, so the failed copy is dropped in its favour.
					if (!_dictionaryFileCopyParameters.TryGetValue(key, out FileCopyParameters _))
					{
						// It's not already in the queue.
						if (!_machineRetryQueue.TryGetValue(machineName, out Queue<FileCopyParameters> queue))
						{
							queue = new Queue<FileCopyParameters>();
							_machineRetryQueue.Add(machineName, queue);
						}

						// This fires once, when the machine's retry queue holds exactly
						// MinCopyFailuresInARow failed items. With the default of 5, the sixth
						// failure moves all of the machine's main-queue items into the retry
						// queue. From then on EnqueueInternal sends the machine's new requests
						// there as well, because the queue is at or above the threshold.
						if (queue.Count == MinCopyFailuresInARow)
						{
							// Move the whole queue.
							MoveMainQueueToRetryQueue(machineName, queue);
						}

						// The queue is trimmed before the add so the new item has room.
						TrimQueueSize();

						// Ensure this gets handled appropriately.
						EnqueueRetry(machineName, queue, item);

						// No need to worry about 'this item' being expired already via the retry-queue processing logic,
						// because it was tested in FileCopyItem thread much earlier.
						_dictionaryFileCopyParameters.Add(key, item);
					}
				}
			}
			else
			{
				// Enqueue it in the main queue.
				Enqueue(item, false);
			}
		}

		/// <summary>
		/// Adds machine name based on the is success boolean.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="isSuccess"></param>
		internal void AddApplicationCheckForInaccessibleMachine(FileCopyParameters item, bool isSuccess)
		{
			AddApplicationCheckForInaccessibleMachine(item.MachineName, isSuccess);
		}

		/// <summary>
		/// Adds machine name based on the is success boolean.
		/// </summary>
		/// <param name="machineName"></param>
		/// <param name="isSuccess"></param>
		internal void AddApplicationCheckForInaccessibleMachine(string machineName, bool isSuccess)
		{
			// Empty names are ignored, and nothing is reported until ApplicationCheck is assigned.
			if (!string.IsNullOrEmpty(machineName))
			{
				ApplicationCheck?.Add(
									FileCopyQueueInaccessibleMachineCheck,
									machineName,
									isSuccess);
			}
		}

		#region Testing Methods

		/// <summary>
		/// This method only exists to facilitate end-to-end integration testing.
		/// To use this method for machine name changes, lock onto the queue object in the calling method.
		/// </summary>
		/// <param name="fromMachine"></param>
		/// <param name="toMachine"></param>
		public void ChangeMachineNameForTesting(string fromMachine, string toMachine)
		{
			lock (_lockQueue)
			{
				foreach (FileCopyParameters item in _queueData)
				{
					if (item.MachineName.Equals(fromMachine))
					{
						item.MachineName = toMachine;
					}
				}

				if (_dictionaryMachineToActiveRequests.TryGetValue(fromMachine, out HashSet<FileCopyParameters> set))
				{
					_dictionaryMachineToActiveRequests[toMachine] = set;
					_dictionaryMachineToActiveRequests.Remove(fromMachine);
				}

				if (HasSeparateRetryQueue)
				{
					if (_machineRetryQueue.TryGetValue(fromMachine, out Queue<FileCopyParameters> queue))
					{
						if (!_machineRetryQueue.TryGetValue(toMachine, out Queue<FileCopyParameters> queueNew))
						{
							// Add the queue for the new machine name.
							queueNew = new Queue<FileCopyParameters>();
							_machineRetryQueue.Add(toMachine, queueNew);
						}

						while (queue.Count > 0)
						{
							FileCopyParameters item = queue.Dequeue();
							item.MachineName = toMachine;
							queueNew.Enqueue(item);
						}
					}
				}
			}
		}

		/// <summary>
		/// Toss the request into the queue after validation.
		/// Overload to handle whether to allow a resuming of the queue.
		/// This method is testing heavily and does not need public use.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="doResume"></param>
		/// <param name="forceIntoRetryQueue"></param>
		public bool EnqueueForTesting(FileCopyParameters item, bool doResume, bool forceIntoRetryQueue)
		{
			return EnqueueInternal(item, doResume, forceIntoRetryQueue);
		}

		/// <summary>
		/// This is used to force an invalid item into the dictionary for testing only. If there's a legitimate need to use this code, then move it to an unadjusted method.
		/// </summary>
		/// <param name="item"></param>
		public void InsertIntoDictionaryForUnitTest(FileCopyParameters item)
		{
			_dictionaryFileCopyParameters[GetKey(item)] = item;
		}

		/// <summary>
		/// Sets config parameters for the large file logic to do unit testing.
		/// </summary>
		/// <param name="doLargeFiles"></param>
		/// <param name="minFileSize"></param>
		/// <param name="jobProportionForLargeFiles"></param>
		/// <param name="jobProportionPerMachine"></param>
		public void SetLargeFileConfigsForUnitTest(bool doLargeFiles, int minFileSize, int jobProportionForLargeFiles, int jobProportionPerMachine)
		{
			// This goes through the property setters, so the percentages become counts against the
			// current total. LargeFileMinSize skips its configured limits. The per-machine
			// percentage is applied only when large-file limiting is turned on.
			DoLimitLargeFileJobs = doLargeFiles;
			LargeFileMinSize = minFileSize;
			MaxParallelFileCopyJobsForLargeFiles = jobProportionForLargeFiles;
			if (doLargeFiles)
			{
				MaxParallelFileCopyJobsPerMachine = jobProportionPerMachine;
			}
		}

		#endregion

		#region Threading jobs methods

		/// <summary>
		/// Runs the threading job thread-logic, if active.
		/// If not, it will not do anything.
		/// </summary>
		protected override void DoWork()
		{
			// The order is base work first, then retry handling, then active-request expiry. When
			// the pool is inactive none of them run, so neither retries nor expiry happen.
			if (!_isActive)
			{
				return;
			}

			base.DoWork();

			DoRetryQueueHandling();

			DoExpireActiveRequestsHandling();
		}

		/// <summary>
		/// Handles logic for attempting to connect to machines in the retry-queue-collection with their connections being inactive.
		/// </summary>
		private void DoRetryQueueHandling()
		{
			_utcNow = DateTime.UtcNow;

			#region Validation:

			if (!HasSeparateRetryQueue ||
				_utcNow < _nextRetryQueueProcessTime)
			{
				// Only do this work every 'FileCopyQueueRetryRunFrequencySec' sec(s)
				return;
			}

			#endregion

			LoggerTimer timer = new LoggerTimer(Log);
			// The next run time is set before the work starts, so a slow or failing pass still
			// waits a full RetryRunFrequencySec before the next one.
			_nextRetryQueueProcessTime = _utcNow.AddSeconds(RetryRunFrequencySec); // Set the timer here, to not process it below again for a while.

			#region Process the retry-queue

			List<string> machines = null;

			// Store the machines that have an inactive connection overall to 'machines'
			lock (_lockQueue)
			{
				// Only the machine names are copied while the lock is held. The connectivity
				// checks below are network calls and run without the lock.
				machines = 0 < _machineRetryQueue.Count ?
							_machineRetryQueue.Keys.ToList() :
							null;
			}

			int count = machines?.Count ?? 0;
			if (count == 0)
			{
				return;
			}

			int reconnectedCount = 0,
				noConnectivityRemovalCount = 0;

			for (int i = 0; i < count; ++i)
			{
				string machine = machines[i];

				bool hasConnectivity = HasConnectivity(machine);
				if (!hasConnectivity)
				{
					AddApplicationCheckForInaccessibleMachine(machine, false);
				}

				lock (_lockQueue)
				{
					// The machine may have left the retry dictionary while the lock was free,
					// through a successful copy, a move from the monitor page or a trim, so it is
					// looked up again.
					if (_machineRetryQueue.TryGetValue(machine, out Queue<FileCopyParameters> queue))
					{
						// An unreachable machine keeps its retry queue until every item has
						// expired. Only then is its entry removed.
						if (!hasConnectivity)
						{
							// The machine has NO CONNECTIVITY, so expire out the items.
							ExpireRetryQueue(machine, queue, _utcNow);

							// Check the queue again to ensure it was fully removed.

							if (queue.Count == 0)
							{
								// If the queue is now empty, remove it from the retry-dictionary.
								_machineRetryQueue.Remove(machine);
								noConnectivityRemovalCount++;
							}
						}
						else
						{
							// The connection was available, so move the entire queue back into the main queue.
							MoveRetryQueueToMainQueue(machine, queue, _utcNow);
							_machineRetryQueue.Remove(machine);
							reconnectedCount++;
						}
					}
				}
			}

			TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyRetryQueueHandling, _utcNow, 0, true, count, false, null, null, TimeIntervalKeyRetryQueueHandlingDescription);

			timer.Counter = count;
			if (0 < reconnectedCount)
			{
				timer.Suffix = $"connections={reconnectedCount}";
				TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyRetryQueueHandlingReconnected, _utcNow, 0, true, reconnectedCount, false, null, null, TimeIntervalKeyRetryQueueHandlingReconnectedDescription);
			}
			if (0 < noConnectivityRemovalCount)
			{
				if (0 < (timer.Suffix?.Length ?? 0))
				{
					timer.Suffix += "; ";
				}
				timer.Suffix += $"no_connectivity_removals={noConnectivityRemovalCount}";
				TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyRetryQueueHandlingNoConnectivityMachineRemovals, _utcNow, 0, true, noConnectivityRemovalCount, false, null, null, TimeIntervalKeyRetryQueueHandlingNoConnectivityMachineRemovalsDescription);
			}

			timer.Stop();

			// Resume is needed because items moved from the retry queues were appended to the main
			// queue directly, not through Enqueue.
			if (0 < reconnectedCount)
			{
				// Items got moved back into the main queue, so signal there are jobs.
				Resume();
			}

			#endregion
		}

		/// <summary>
		/// Analyzes active-connection timestamps and expires ones past the min-age for active requests.
		/// </summary>
		private void DoExpireActiveRequestsHandling()
		{
			// An active request whose dequeue time is at least MinAgeToExpireActiveCopyRequest old
			// loses its per-machine and large-file slot. The default age is 300 s and the range is
			// 150 to 3600 s. Only the tracking is dropped here; the copy itself is not stopped.
			_utcNow = DateTime.UtcNow;

			LoggerTimer timer = new LoggerTimer(Log);
			DateTime dtThreshold = _utcNow.AddSeconds(-_minAgeToExpireActiveCopyRequest);
			int countActiveRequests = 0,
				countActiveMachines = 0;

			lock (_lockQueue)
			{
				List<string> expiredMachineCountersToRemove = null;

				foreach (KeyValuePair<string, HashSet<FileCopyParameters>> kv in _dictionaryMachineToActiveRequests)
				{
					HashSet<FileCopyParameters> hashItems = kv.Value;

					List<FileCopyParameters> expiredRequestsToRemove = null;

					// Expired entries are collected first, because a HashSet cannot change while
					// it is being enumerated. Emptied machines are removed only after the outer
					// loop for the same reason.
					foreach (FileCopyParameters item in hashItems)
					{
						if (item.DequeueTimeUtc <= dtThreshold)
						{
							if (expiredRequestsToRemove == null)
							{
								expiredRequestsToRemove = new List<FileCopyParameters>();
							}
							expiredRequestsToRemove.Add(item);
						}
					}

					if (expiredRequestsToRemove != null)
					{
						foreach (FileCopyParameters item in expiredRequestsToRemove)
						{
							if (hashItems.Remove(item))
							{
								countActiveRequests++;
							}
							SetLargeFileJobs.Remove(item);
						}

						if (hashItems.Count == 0)
						{
							if (expiredMachineCountersToRemove == null)
							{
								expiredMachineCountersToRemove = new List<string>();
							}
							expiredMachineCountersToRemove.Add(kv.Key);
						}
					}
				}

				if (expiredMachineCountersToRemove != null)
				{
					countActiveMachines = expiredMachineCountersToRemove.Count;
					foreach (string machine in expiredMachineCountersToRemove)
					{
						_dictionaryMachineToActiveRequests.Remove(machine);
					}
				}
			}

			// Nothing is logged or counted when nothing expired.
			if (0 < countActiveRequests)
			{
				TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyExpireActiveRequestHandling, _utcNow, 0, true, countActiveRequests, false, null, null, TimeIntervalKeyExpireActiveRequestHandlingDescription);

				timer.Counter = countActiveRequests;
				if (0 < countActiveMachines)
				{
					timer.Suffix = $"machines_removed={countActiveMachines:n0}";
				}

				timer.Stop();
			}
		}

		/// <summary>
		/// Gets whether the remote machine has an ability to connect.
		/// </summary>
		private bool HasConnectivity(string machine)
		{
			try
			{
				// Reachability is tested by listing the c:\ path on the machine. A failed response
				// or any exception counts as unreachable.
				FileSearchResponse response = FileSystemUtility.GetFiles(machine, new FileSearchRequest(ConnectivityCheckFilesPath), Log);
				return response.IsOk;
			}
			catch (Exception)
			{
				return false;
			}
		}

		#endregion

		#region Opener-Closer methods

		/// <summary>
		/// Initialize the thread.
		/// </summary>
		protected override void Initialize()
		{
			// Always call the base version first.
			base.Initialize();

			// The stats loaded from disk are sorted once, after the base initialization.
			_listStats.Sort();
			_listStats.Log = Log;
		}

		/// <summary>
		/// Clean up the thread-pool and save & clean-up the cache manager.
		/// </summary>
		protected override void Terminate()
		{
			base.Terminate();

			ClearInternal();
		}

		/// <summary>
		/// This method clears everything, including all the caches.
		/// </summary>
		public void ClearInternal()
		{
			lock (_lockQueue)
			{
				ClearQueue();
				_dictionaryFileCopyParameters.Clear();
				_dictionaryMachineToActiveRequests.Clear();
				SetLargeFileJobs.Clear();
			}
		}

		/// <summary>
		/// Take everything in the retry-queue and shove it back in the main-queue.
		/// </summary>
		/// <param name="machineName"></param>
		/// <param name="retryQueue"></param>
		/// <param name="utcNow"></param>
		/// <returns></returns>
		private int MoveRetryQueueToMainQueue(string machineName, Queue<FileCopyParameters> retryQueue, DateTime utcNow)
		{
			FileCopyParameters item;

			int countMoved = 0;

			lock (_lockQueue)
			{
				// First, remove all the expired items in the retry queue.
				ExpireRetryQueue(machineName, retryQueue, utcNow);

				while (retryQueue.Count > 0)
				{
					item = retryQueue.Dequeue();
					_queueData.Enqueue(item);
					countMoved++;
				}
			}

			if (0 < countMoved)
			{
				Log?.Info($"{ClassName}.{nameof(MoveRetryQueueToMainQueue)} - machine: {machineName}; items: {countMoved:n0}");
			}

			return countMoved;
		}

		/// <summary>
		/// This method is used to remove items in the retry-queue that are deemed too old & unviable. So...purge so they don't keep building forever.
		/// </summary>
		/// <param name="machineName"></param>
		/// <param name="retryQueue"></param>
		/// <param name="utcNow"></param>
		/// <returns></returns>
		private int ExpireRetryQueue(string machineName, Queue<FileCopyParameters> retryQueue, DateTime utcNow)
		{
			FileCopyParameters item;

			int queueCount;
			int countRemoved = 0;

			lock (_lockQueue)
			{
				// One rotation over the snapshot count keeps the surviving items in order.
				// IsRemovable also deletes each dropped item's unique key.
				queueCount = retryQueue.Count;

				for (int i = 0; i < queueCount; ++i)
				{
					item = retryQueue.Dequeue();

					if (!IsRemovable(item, utcNow))
					{
						retryQueue.Enqueue(item);
					}
					else
					{
						countRemoved++;
					}
				}
			}

			if (0 < countRemoved)
			{
				Log?.Warn($"{ClassName}.{nameof(ExpireRetryQueue)} - machine: {machineName}; items_removed: {countRemoved:n0}");
				TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyRemoveByExpireRetryQueue, utcNow, 0, true, countRemoved, false, null, null, TimeIntervalKeyRemoveByExpireRetryQueueDescription);
			}

			return countRemoved;
		}

		/// <summary>
		/// Takes the main-queue and moves the machine names into the machine-specific-queue and removes them from the main queue.
		/// </summary>
		/// <param name="machineName">The machine to handle.</param>
		/// <param name="retryQueue">An optional initialized queue to assigned the items in the main-queue to for the machine.</param>
		private int MoveMainQueueToRetryQueue(string machineName, Queue<FileCopyParameters> retryQueue)
		{
			int countMoved = 0;

			Queue<FileCopyParameters> queueOriginal;
			DateTime utcNow = DateTime.UtcNow;
			int countExpired = 0;

			string suffix;

			lock (_lockQueue)
			{
				// Assign the queue so that we can switch it in the synchronized segment and not hold up other consumers.
				queueOriginal = _queueData;

				_queueData = new Queue<FileCopyParameters>(MaxQueueSize);

				foreach (FileCopyParameters item in queueOriginal)
				{
					if (machineName.Equals(item.MachineName))
					{
						// With a null retryQueue every matching item is dropped. With a queue,
						// only removable items are dropped, and those are counted as expired.
						if (retryQueue != null &&
							!IsRemovable(item, utcNow))
						{
							// Enqueue to the retry queue.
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

						// Dropped items are counted here too, so RemoveByMachine can use the
						// result as its removal count.
						countMoved++;
					}
					else
					{
						// Enqueue to the main queue.
						_queueData.Enqueue(item);
					}
				}
			}

			suffix = $"{ClassName}.{nameof(MoveMainQueueToRetryQueue)} - machine: {machineName}; items: {countMoved:n0}";
			if (0 >= countExpired)
			{
				Log?.Info(suffix);
			}
			else
			{
				Log?.Warn(suffix + $"; expired: {countExpired:n0}");
			}

			return countMoved;
		}

		/// <summary>
		/// This method is used to ensure that the queue trims itself so that memory doesn't run-away with an exceptionally large number of items.
		/// </summary>
		private void TrimQueueSize()
		{
			int maxQueueSize = MaxQueueSize;
			#region Full Clear-out

			// Just clear it or copy it into an array and re-populate it...
			// Trim the retry queue before trimming the main queue.
			lock (_lockQueue)
			{
				// When the main queue is full, all retry queues are emptied and then the oldest
				// main items are dropped. For example, with a maximum of 100 and 100 queued, items
				// are dropped until 99 remain, leaving one slot for the incoming item.
				int freeSize = maxQueueSize - _queueData.Count;
				if (freeSize <= 0)
				{
					// At least 1 space needs to be available to store this request.
					ClearRetryQueues();

					while (_queueData.Count >= maxQueueSize)
					{
						HandleOverflowDequeuedItem(_queueData.Dequeue());
					}
					return;
				}
				#endregion

				#region Keep the queue but make room

				int retryQueueCount = CountRetryQueue;
				// Otherwise only retry items are trimmed. Each pass removes one item from the
				// front of each machine's retry queue until the retry total is below the free
				// main-queue space. For example, with a maximum of 100 and 90 queued, 10 slots are
				// free. With 12 retry items over 3 machines, one pass removes 3 and leaves 9, so
				// main plus retry stays under 100.
				if (retryQueueCount >= freeSize)
				{
					List<string> listMachineRemovals = new List<string>();

					do
					{
						// Store any empty machine queues to a removal-list for the retry-queue.
						Queue<FileCopyParameters> queueRetry;
						foreach (KeyValuePair<string, Queue<FileCopyParameters>> kv in _machineRetryQueue)
						{
							queueRetry = kv.Value;

							if (queueRetry.Count > 0)
							{
								HandleOverflowDequeuedItem(queueRetry.Dequeue());
								retryQueueCount--;
							}

							if (queueRetry.Count == 0)
							{
								// Empty queues are collected here and removed after the foreach,
								// because a dictionary cannot change while it is being enumerated.
								listMachineRemovals.Add(kv.Key);
							}
						}

						int removalCount = listMachineRemovals.Count;

						if (0 < removalCount)
						{
							for (int i = 0; i < removalCount; ++i)
							{
								_machineRetryQueue.Remove(listMachineRemovals[i]);
							}

							listMachineRemovals.Clear();
						}
					} while (retryQueueCount >= freeSize &&
								0 < _machineRetryQueue.Count);
				}

				// Note: If the retry-queue sets don't free up enough space, then the main-queue items won't be removed by that logic.
			}
			#endregion
		}

		/// <summary>
		/// Clears all of the machine retry queues.
		/// </summary>
		private void ClearRetryQueues()
		{
			lock (_lockQueue)
			{
				// Each dropped retry item also loses its unique key, through
				// HandleOverflowDequeuedItem.
				int queueCount = _machineRetryQueue?.Count ?? 0;
				if (0 < queueCount)
				{
					foreach (Queue<FileCopyParameters> retryQueue in _machineRetryQueue.Values)
					{
						#region Clear the queue

						while (retryQueue.Count > 0)
						{
							HandleOverflowDequeuedItem(retryQueue.Dequeue());
						}
						#endregion
					}

					_machineRetryQueue.Clear();
				}
			}
		}

		/// <summary>
		/// Ensure the machines-per-queue is updated.
		/// </summary>
		/// <param name="item"></param>
		protected override void HandleOverflowDequeuedItem(FileCopyParameters item)
		{
			// Keeps the unique dictionary in step with items dropped for space, so a later request
			// for the same file is accepted again.
			if (item != null)
			{
				_dictionaryFileCopyParameters.Remove(GetKey(item));
			}
		}

		/// <summary>
		/// This clears out the set of large-file jobs if it becomes no longer necessary.
		/// </summary>
		private void ClearSetLargeFileJobs()
		{
			lock (_lockQueue)
			{
				SetLargeFileJobs.Clear();
			}
		}

		/// <summary>
		/// This is to remove the specified file from the active requests set.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="doNextCopyCheck">True to check for a defined next copy, and remove the existing one and replace it with the 'Forward' enqueue on a successful transfer.</param>
		public void RemoveFromActiveRequests(FileCopyParameters item, bool doNextCopyCheck = false)
		{
			// On success with a chained next copy, the next copy takes the finished item's slot on
			// the same machine directly, without going through the queue. It also takes the
			// large-file slot if the finished item held one, whatever the next file's size. The
			// machine entry is then kept. Otherwise the machine's entry is removed once its set is
			// empty. A machine with no active set is ignored.
			string machineName = item.MachineName;
			lock (_lockQueue)
			{
				if (_dictionaryMachineToActiveRequests.TryGetValue(machineName, out HashSet<FileCopyParameters> machineRequests))
				{
					machineRequests.Remove(item);
					bool removalOccurred = SetLargeFileJobs.Remove(item);
					if (doNextCopyCheck && item.NextCopy != null)
					{
						machineRequests.Add(item.NextCopy);
						if (removalOccurred)
						{
							SetLargeFileJobs.Add(item.NextCopy);
						}
						return;
					}
					else if (machineRequests.Count == 0)
					{
						_dictionaryMachineToActiveRequests.Remove(machineName);
					}
				}
			}
		}

		/// <summary>
		/// Handles pushing an item to the retry queue.
		/// </summary>
		private void EnqueueRetry(string machineName, Queue<FileCopyParameters> retryQueue, FileCopyParameters item)
		{
			// Handle the new item.
			retryQueue.Enqueue(item);
			// Registers the queue under the machine name. When the entry already holds the same
			// queue, the assignment changes nothing.
			_machineRetryQueue[machineName] = retryQueue;
		}

		/// <summary>
		/// This method handles whether the specified file is considered a large-file, assuming the (private) filesize has been updated for this item.
		/// If yes, it will be set and returned as true, otherwise it will be set and returned as false.
		/// It will consider a large file a file greater-than-or-equal-to the LargeFileMinSize which is used in the brunt of the method logic.
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		internal bool IsLargeFile(FileCopyParameters item)
		{
			// A missing file counts as size 0, so it is never large under the configured minimum
			// of at least 10,000,000 bytes. The default threshold is 50,000,000 bytes, and a file
			// of exactly that size counts as large. The result and the size are written onto the
			// item.
			FileInfo fi = new FileInfo(item.FilePathLocal);
			long lengthFile = fi.Exists ? fi.Length : 0;
			bool largeFile = lengthFile >= LargeFileMinSize;
			item.IsLargeFile = largeFile;
			item.FileSize = lengthFile;

			return largeFile;
		}

		/// <summary>
		/// Validates whether to keep this item intact.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="utcNow"></param>
		/// <returns>True if the item is to be removed.</returns>
		internal bool IsRemovable(FileCopyParameters item, DateTime utcNow)
		{
			// Checks run in this order: local file gone (for SendToRemote items), older than the
			// too-old span, expired. A removable item also loses its unique key here, so callers
			// only have to drop it from their queue.
			bool removed = false;

			// Check for the file: If the file is from a remote-machine, then there should always be a message there (or a local file).
			if (item.SendToRemote &&
				!File.Exists(item.FilePathLocal))
			{
				removed = true;
			}
			else if (item.IsTooOld(utcNow, _spanTooOld))
			{
				// Don't wait around forever to figure out if they'll come back.
				removed = true;
			}
			else if (item.IsExpired)
			{
				// Make sure they can't ever push it back into the queue.
				removed = true;
			}

			if (removed)
			{
				_dictionaryFileCopyParameters.Remove(GetKey(item));
			}

			return removed;
		}
		#endregion
	}
}
