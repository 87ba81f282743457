/*
 * Runs a single, process-wide pool that queues web endpoint data items and hands them out to
 * parallel jobs, keeping items that share a message key in send order. Dequeue drops expired
 * items. It returns the first item whose retry wait has passed and that has no older same-key item
 * pending, still queued and unattempted, or sent successfully within the delay window; every other
 * item goes back to the tail. A dequeued item stays in a reference-based pending set until
 * UpdateStatus, Enqueue or RemoveFromPendingMessages handles it, or until DoWork's periodic
 * cleanup drops it after the pending timeout. Settings are static properties filled by the
 * callbacks that AddParameters registers, so they should be loaded before Init, whose constructor
 * reads the parallel-job and queue-size values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Net;

/// <summary>
/// Also answers monitor queries; Init registers the single instance with the monitor singleton.
/// </summary>
public class WebEndpointQueueJobPool : QueueJobPool<WebEndpointData, WebEndpointJob>, IMonitorQuery
{
	public const string ClassName = "WebEndpointQueueJobPool";

	private const string ParameterIsActive = "WebEndpointQueueJobPoolIsActive";

	private const string ParameterIsActiveDescription = "Controls whether or not the 'WebEndpointQueueJobPool' is running or not.  If changed, it'll require restarting the given service using this.";

	private const bool ParameterIsActiveDefault = true;

	private const string ParameterMaxAttempts = "WebEndpointQueueJobPoolMaxAttempts";

	private const string ParameterMaxAttemptsDescription = "Specifies the max-#-of-attempts for any given result to do an API-Alert post.";

	private const string ParameterMaxParallelJobs = "WebEndpointQueueJobPoolMaxParallelJobs";

	private const string ParameterMaxParallelJobsDescription = "Specifies the max-#-of-parallel jobs for handling API-Alert posts.";

	private const string ParameterMaxAgeSec = "WebEndpointQueueJobPoolMaxAgeSec";

	private const string ParameterMaxAgeSecDescription = "Specifies the max-#-of-seconds old an API-Alert result can be before no longer bother trying to send the results to a particular API posting server.";

	private const string ParameterMaxRetryWaitSec = "WebEndpointQueueJobPoolMaxRetryWaitSec";

	private const string ParameterMaxRetryWaitSecDescription = "Specifies the max-#-of-seconds to wait for retrying an API-Alert post after having previously failed.";

	private const string ParameterMaxQueueSize = "WebEndpointQueueJobPoolMaxQueueSize";

	private const string ParameterMaxQueueSizeDescription = "Specifies the max-#-of-HTTP-endpoint data objects that can be queued before the oldest alerts start getting droped from the cache, no longer attempting to send the test-results to a particular API posting server.";

	private const string ParameterPendingMessagesDelayFactor = "WebEndpointQueueJobPoolPendingMessagesDelayFactor";

	private const string ParameterPendingMessagesDelayFactorDescription = "Specifies the number of milliseconds between matching messages can be sent.\r\nThe purpose is to ensure that recipients of Alert-API messages don't wind up getting alerts out of order (such as 'Improved' before 'Warning', when the 'Warning' came first).";

	private const string ParameterPendingMessagesTimeout = "WebEndpointQueueJobPoolPendingMessagesTimeout";

	private const string ParameterPendingMessagesTimeoutDescription = "Specifies the number of seconds before a message that has started from the queue can assumed to be finished. This is a safety mechanism in case a message fails to report whether it finished sending the message.";

	public const string ParameterShowApi = "WebEndpointQueueJobPoolShow";

	public const string ParameterShowApiDescription = "If set, it'll log the API post-data.";

	private const string ParameterTimeout = "WebEndpointQueueJobPoolTimeout";

	private const string ParameterTimeoutDescription = "Specifies the number of seconds before an HTTP request can timeout.";

	/// <summary>
	/// The DefaultInt of each limit below seeds the matching static property until a config
	/// callback overwrites it.
	/// </summary>
	private static readonly ConfigParameterIntegerLimits ParameterMaxAttemptsLimits = new ConfigParameterIntegerLimits(10L, 1L, 100L);

	private static readonly ConfigParameterIntegerLimits ParameterMaxParallelJobsLimits = new ConfigParameterIntegerLimits(1L, 1L, 10L);

	private static readonly ConfigParameterIntegerLimits ParameterMaxAgeSecLimits = new ConfigParameterIntegerLimits(3600L, 300L, 86400L);

	private static readonly ConfigParameterIntegerLimits ParameterMaxRetryWaitSecLimits = new ConfigParameterIntegerLimits(60L, 60L, 900L);

	/// <summary>
	/// Used only for the max-queue-size config parameter; MaxCacheSize starts from the base class's
	/// limits until that parameter's callback runs.
	/// </summary>
	private static readonly ConfigParameterIntegerLimits ParameterMaxQueueSizeLimitsOverride = new ConfigParameterIntegerLimits(10000L, 100L, 100000L);

	private static readonly ConfigParameterIntegerLimits ParameterPendingMessagesDelayFactorLimits = new ConfigParameterIntegerLimits(250L, 15L, 15000L);

	private static readonly ConfigParameterIntegerLimits ParameterPendingMessagesTimeoutLimits = new ConfigParameterIntegerLimits(60L, 15L, 300L);

	private static readonly ConfigParameterIntegerLimits ParameterTimeoutLimits = new ConfigParameterIntegerLimits(60L, 15L, 300L);

	private const string CacheFileNamePrefix = "web_endpoint_queue_job_pool_cache";

	private const string CacheFileNameSuffix = ".dat.gz";

	private const string CacheFileName = "web_endpoint_queue_job_pool_cache.dat.gz";

	/// <summary>
	/// The constructor passes the literal 1 as the base version argument, so that literal must
	/// change along with this constant.
	/// </summary>
	private const byte CacheFileVersion = 1;

	private static WebEndpointQueueJobPool _instance;

	private static object _lockObject = new object();

	/// <summary>
	/// Shared counter behind GetNextOrderNumber; Initialize raises it to the largest reloaded
	/// MessageOrder so new numbers continue above cached items.
	/// </summary>
	private static long _queueOrderNumber;

	public static bool IsActive { get; private set; } = true;


	public static int MaxAttempts { get; private set; } = ParameterMaxAttemptsLimits.DefaultInt;


	/// <summary>
	/// Read only when the pool is constructed, so later changes do not affect an existing instance.
	/// </summary>
	public static int MaxParallelJobsStatic { get; private set; } = ParameterMaxParallelJobsLimits.DefaultInt;


	public static int MaxAgeSec { get; private set; } = ParameterMaxAgeSecLimits.DefaultInt;


	/// <summary>
	/// Copied into MaxQueueSize by the constructor; changing it afterwards does not resize a
	/// running pool.
	/// </summary>
	public static int MaxCacheSize { get; private set; } = QueueJobPool<WebEndpointData, WebEndpointJob>.ParameterMaxQueueSizeLimits.DefaultInt;


	public static int MaxRetryWaitSec { get; private set; } = ParameterMaxRetryWaitSecLimits.DefaultInt;


	public static int PendingMessagesDelayFactorMSec { get; private set; } = ParameterPendingMessagesDelayFactorLimits.DefaultInt;


	public static int PendingMessagesTimeoutSecs { get; private set; } = ParameterPendingMessagesTimeoutLimits.DefaultInt;


	public static int TimeoutSecs { get; private set; } = ParameterTimeoutLimits.DefaultInt;


	public static bool ShowApi { get; private set; }

	public static WebEndpointQueueJobPool Instance => _instance;

	/// <summary>
	/// Takes _lockQueue; callers already holding it, such as GetMonitorResults, re-enter safely
	/// because C# lock is re-entrant.
	/// </summary>
	public int CountHistoricalMessagesTimestamps
	{
		get
		{
			lock (_lockQueue)
			{
				return _dictionaryHistoricalMessageTimestamps.Count;
			}
		}
	}

	public int CountPendingMessages
	{
		get
		{
			lock (_lockQueue)
			{
				return _setPendingMessages.Count;
			}
		}
	}

	public DateTime PreviousPendingCleanup { get; private set; }

	/// <summary>
	/// When set, Dequeue and RemoveFromPendingMessages use it in place of DateTime.UtcNow, but
	/// DoWork's cleanup still uses the real clock.
	/// </summary>
	public DateTime? UtcNowOverride { get; set; }

	/// <summary>
	/// Maps a message key to the time of its last successful send; HasOlderMessage uses it to space
	/// same-key sends by PendingMessagesDelayFactorMSec.
	/// </summary>
	private Dictionary<string, DateTime> _dictionaryHistoricalMessageTimestamps = new Dictionary<string, DateTime>();

	/// <summary>
	/// Reference equality: two data objects with equal values are separate pending entries, and
	/// removal needs the same instance that Dequeue added.
	/// </summary>
	private HashSet<WebEndpointData> _setPendingMessages = new HashSet<WebEndpointData>(System.Collections.Generic.ReferenceEqualityComparer.Instance);

	public string MonitorName => "web-endpoint-queue-job-pool";

	public string MonitorDescription => "Displays the status of the 'WebEndpointQueueJobPool'";

	/// <summary>
	/// Protected so that Init is the way to create the pool.
	/// </summary>
	protected WebEndpointQueueJobPool()
		: base(1, "web_endpoint_queue_job_pool_cache.dat.gz", FileUtility.DirectoryCache, MaxParallelJobsStatic)
	{
		MaxQueueSize = MaxCacheSize;
	}

	/// <summary>
	/// Each callback writes a static property; MaxCacheSize and MaxParallelJobsStatic only take
	/// effect for a pool constructed after they are set.
	/// </summary>
	public static void AddParameters(ConfigParameterContainer parameters)
	{
		parameters.Add(new BoolConfigParameter("WebEndpointQueueJobPoolIsActive", "Controls whether or not the 'WebEndpointQueueJobPool' is running or not.  If changed, it'll require restarting the given service using this.", defaultValue: true, delegate(bool x)
		{
			IsActive = x;
		}));
		parameters.Add(new IntConfigParameter("WebEndpointQueueJobPoolMaxAgeSec", "Specifies the max-#-of-seconds old an API-Alert result can be before no longer bother trying to send the results to a particular API posting server.", ParameterMaxAgeSecLimits, delegate(int x)
		{
			MaxAgeSec = x;
		}));
		parameters.Add(new IntConfigParameter("WebEndpointQueueJobPoolMaxQueueSize", "Specifies the max-#-of-HTTP-endpoint data objects that can be queued before the oldest alerts start getting droped from the cache, no longer attempting to send the test-results to a particular API posting server.", ParameterMaxQueueSizeLimitsOverride, delegate(int x)
		{
			MaxCacheSize = x;
		}));
		parameters.Add(new IntConfigParameter("WebEndpointQueueJobPoolMaxParallelJobs", "Specifies the max-#-of-parallel jobs for handling API-Alert posts.", ParameterMaxParallelJobsLimits, delegate(int x)
		{
			MaxParallelJobsStatic = x;
		}));
		parameters.Add(new IntConfigParameter("WebEndpointQueueJobPoolMaxRetryWaitSec", "Specifies the max-#-of-seconds to wait for retrying an API-Alert post after having previously failed.", ParameterMaxRetryWaitSecLimits, delegate(int x)
		{
			MaxRetryWaitSec = x;
		}));
		parameters.Add(new IntConfigParameter("WebEndpointQueueJobPoolMaxAttempts", "Specifies the max-#-of-attempts for any given result to do an API-Alert post.", ParameterMaxAttemptsLimits, delegate(int x)
		{
			MaxAttempts = x;
		}));
		parameters.Add(new IntConfigParameter("WebEndpointQueueJobPoolPendingMessagesDelayFactor", "Specifies the number of milliseconds between matching messages can be sent.\r\nThe purpose is to ensure that recipients of Alert-API messages don't wind up getting alerts out of order (such as 'Improved' before 'Warning', when the 'Warning' came first).", ParameterPendingMessagesDelayFactorLimits, delegate(int x)
		{
			PendingMessagesDelayFactorMSec = x;
		}));
		parameters.Add(new IntConfigParameter("WebEndpointQueueJobPoolPendingMessagesTimeout", "Specifies the number of seconds before a message that has started from the queue can assumed to be finished. This is a safety mechanism in case a message fails to report whether it finished sending the message.", ParameterPendingMessagesTimeoutLimits, delegate(int x)
		{
			PendingMessagesTimeoutSecs = x;
		}));
		parameters.Add(new BoolConfigParameter("WebEndpointQueueJobPoolShow", "If set, it'll log the API post-data.", defaultValue: false, delegate(bool x)
		{
			ShowApi = x;
		}));
		parameters.Add(new IntConfigParameter("WebEndpointQueueJobPoolTimeout", "Specifies the number of seconds before an HTTP request can timeout.", ParameterTimeoutLimits, delegate(int x)
		{
			TimeoutSecs = x;
		}));
	}

	/// <summary>
	/// A second call throws SingletonAlreadyInitializedException instead of returning the existing
	/// instance.
	/// </summary>
	public static WebEndpointQueueJobPool Init()
	{
		lock (_lockObject)
		{
			if (_instance == null)
			{
				_instance = new WebEndpointQueueJobPool();
				MonitorQuerySingleton.Instance.Add(_instance);
			}
			else
			{
				throw new SingletonAlreadyInitializedException("WebEndpointQueueJobPool");
			}
			return _instance;
		}
	}

	public static void LogApiPostData(Logger log, string postData)
	{
		LoggerOptions loggerOptions = LoggerOptions.PrependDateTime;
		loggerOptions |= LoggerOptions.PrependFullyQualifiedModuleName;
		log.Info("<< API >>\r\n{0}", loggerOptions, postData);
	}

	/// <summary>
	/// Interlocked gives concurrent callers unique, increasing numbers; after startup the first
	/// value is one above the highest reloaded MessageOrder.
	/// </summary>
	public static long GetNextOrderNumber()
	{
		return Interlocked.Increment(ref _queueOrderNumber);
	}

	/// <summary>
	/// Reads MaxAgeSec and MaxAttempts under _lockObject, then lets the item decide whether it has
	/// expired.
	/// </summary>
	private static bool IsReadyForRemoval(DateTime utcNow, WebEndpointData item)
	{
		lock (_lockObject)
		{
			return item.IsReadyForRemoval(utcNow, MaxAgeSec, MaxAttempts);
		}
	}

	/// <summary>
	/// Always renders HTML; the request parameters and response context are not consulted.
	/// </summary>
	public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
	{
		HtmlWriter htmlWriter = new HtmlWriter();
		MonitorFormat monitorFormat = MonitorFormat.Html;
		htmlWriter.Append(MonitorQuerySingleton.GetMonitorResultsTitle(monitorFormat, MonitorName));
		htmlWriter.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(monitorFormat));
		htmlWriter.TableKeyValueRecord("Count-Jobs", CountJobs);
		htmlWriter.TableKeyValueRecord("Max-Age-Sec", MaxAgeSec);
		lock (_lockQueue)
		{
			htmlWriter.TableKeyValueRecord("Max-Queue-Size", MaxQueueSize);
			htmlWriter.TableKeyValueRecord("Count-Queue", CountQueue);
			htmlWriter.TableKeyValueRecord("Count-Pending-Messages", CountPendingMessages);
			htmlWriter.TableKeyValueRecord("Count-Historical-Message-Timestamps", $"{CountHistoricalMessagesTimestamps:n0}");
		}
		htmlWriter.TableEnd();
		return htmlWriter.ToString();
	}

	/// <summary>
	/// Loops over the queue under _lockQueue. A null from the base means the queue is empty.
	/// Expired items are dropped by not re-enqueuing them. A sendable item is stamped, marked
	/// pending and has its attempt count raised. Any other item is re-enqueued at the tail with
	/// doResume false, and the first such item acts as a sentinel. For example, with queue [A,B]
	/// and neither ready: A goes to the tail, then B, then A comes round again, is re-enqueued and
	/// the loop stops. The queue ends as [B,A] and null is returned.
	/// </summary>
	public override WebEndpointData Dequeue()
	{
		WebEndpointData webEndpointData = null;
		WebEndpointData webEndpointData2 = null;
		WebEndpointData webEndpointData3 = null;
		// Captured once so every expiry, readiness and ordering check in this call uses the same
		// instant.
		DateTime utcNow = UtcNowOverride ?? DateTime.UtcNow;
		lock (_lockQueue)
		{
			while (true)
			{
				webEndpointData2 = base.Dequeue();
				if (webEndpointData2 == null)
				{
					break;
				}
				if (IsReadyForRemoval(utcNow, webEndpointData2))
				{
					continue;
				}
				if (ShouldSendMessage(webEndpointData2, utcNow))
				{
					webEndpointData2.DequeuedTimestampUtc = utcNow;
					_setPendingMessages.Add(webEndpointData2);
					webEndpointData = webEndpointData2;
					webEndpointData.IncrementAttempts(utcNow);
					break;
				}
				// Calls base.Enqueue directly: the item was just taken off the queue and is not
				// pending, so the override's pending-set removal is not needed.
				base.Enqueue(webEndpointData2, doResume: false);
				if (webEndpointData3 != null)
				{
					if (webEndpointData3 == webEndpointData2)
					{
						break;
					}
				}
				else
				{
					webEndpointData3 = webEndpointData2;
				}
			}
		}
		return webEndpointData;
	}

	/// <summary>
	/// Clears the item from the pending set before re-queuing, so a retried item no longer counts
	/// as in flight and cannot block newer same-key items through the pending check.
	/// </summary>
	public override bool Enqueue(WebEndpointData item, bool doResume)
	{
		if (item == null) return false;
		else
		{
			lock (_lockQueue)
			{
				_setPendingMessages.Remove(item);
			}
			return base.Enqueue(item, doResume);
		}
	}

	/// <summary>
	/// Cleanup runs before each base work cycle, but its own throttle limits how often it actually
	/// scans.
	/// </summary>
	protected override void DoWork()
	{
		CleanupPendingMessages(DateTime.UtcNow);
		base.DoWork();
	}

	/// <summary>
	/// After the base load, the items are sorted by WebEndpointData's own ordering and reversed,
	/// and the first MaxQueueSize of them become the new queue. _queueOrderNumber is raised before
	/// the capacity check, so it covers the kept items plus the first item past capacity.
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();
		lock (_lockQueue)
		{
			Queue<WebEndpointData> queue = new Queue<WebEndpointData>(MaxQueueSize);
			List<WebEndpointData> list = _queueData.ToList();
			list.Sort();
			list.Reverse();
			foreach (WebEndpointData item in list)
			{
				if (item.MessageOrder > _queueOrderNumber)
					_queueOrderNumber = item.MessageOrder;
				if (queue.Count < MaxQueueSize)
					queue.Enqueue(item);
				else
				{
					break;
				}
			}
			_queueData = queue;
		}
	}

	/// <summary>
	/// Delegates to the item's own retry-wait rule, using MaxRetryWaitSec.
	/// </summary>
	public bool IsReadyForPushAttempt(DateTime utcNow, WebEndpointData item)
	{
		return item.IsReadyForAttempt(utcNow, MaxRetryWaitSec);
	}

	/// <summary>
	/// On failure, the warning is logged only when CountAttempts equals MaxAttempts exactly, and
	/// ret_code appears only for a nonzero status. A failed item that has not expired, judged at
	/// its last attempt time, is re-queued, or only released from pending when
	/// allowEnqueueUponFailure is false. Success or expiry releases it from pending, and a
	/// timestamp is recorded only on success.
	/// </summary>
	public void UpdateStatus(WebEndpointData item, bool isSuccess, ushort? endpointFailureHttpStatus = null, bool allowEnqueueUponFailure = true)
	{
		string url = item.Url;
		DateTime lastAttemptTimestampUtc = item.LastAttemptTimestampUtc;
		if (!isSuccess && item.CountAttempts == MaxAttempts)
		{
			Log?.Warn("WebEndpointQueueJobPool.UpdateStatus - Endpoint failure to \"{0}\" after {1} attempt(s), " + (endpointFailureHttpStatus.GetValueOrDefault() != 0 ? "ret_code={2}" : string.Empty) + ", last_attempt_utc={3}.", url, item.CountAttempts, endpointFailureHttpStatus, DateTimeUtility.GetString(lastAttemptTimestampUtc, DateTimeUtility.Format.YYYYMMDDHHMISS));
		}
		if (!isSuccess && !IsReadyForRemoval(lastAttemptTimestampUtc, item))
		{
			if (allowEnqueueUponFailure) Enqueue(item, false);
			else RemoveFromPendingMessages(item, false);
		}
		else
		{
			RemoveFromPendingMessages(item, isSuccess);
		}
	}

	/// <summary>
	/// Returns whether this exact instance was pending. When isSendSuccess is true it stamps the
	/// key's send time even if the instance was not found.
	/// </summary>
	public bool RemoveFromPendingMessages(WebEndpointData data, bool isSendSuccess = false)
	{
		lock (_lockQueue)
		{
			if (isSendSuccess)
			{
				_dictionaryHistoricalMessageTimestamps[data.MessageKey] = UtcNowOverride ?? DateTime.UtcNow;
			}
			return _setPendingMessages.Remove(data);
		}
	}

	/// <summary>
	/// The order check is skipped when the retry wait has not passed.
	/// </summary>
	private bool ShouldSendMessage(WebEndpointData msg, DateTime utcNow)
	{
		return IsReadyForPushAttempt(utcNow, msg) && !HasOlderMessage(msg, utcNow);
	}

	/// <summary>
	/// Called from Dequeue while _lockQueue is held. Three checks can block an item. First, a
	/// same-key success less than PendingMessagesDelayFactorMSec ago: with 250 ms, a success at
	/// 12:00:00.000 blocks until 12:00:00.250. A negative gap, meaning a timestamp later than
	/// utcNow, does not block.
	/// </summary>
	private bool HasOlderMessage(WebEndpointData msg, DateTime utcNow)
	{
		string messageKey = msg.MessageKey;
		long messageOrder = msg.MessageOrder;
		if (_dictionaryHistoricalMessageTimestamps.TryGetValue(messageKey, out var value))
		{
			double totalMilliseconds = (utcNow - value).TotalMilliseconds;
			if (totalMilliseconds >= 0.0 && totalMilliseconds < (double)PendingMessagesDelayFactorMSec)
			{
				return true;
			}
		}
		foreach (WebEndpointData item in _setPendingMessages)
		{
			// An older item with the same key that is still in flight blocks this one until its
			// status is reported or it times out.
			if (messageKey == item.MessageKey && item.MessageOrder < messageOrder)
			{
				return true;
			}
		}
		// Only never-attempted older items block here, so an older same-key item waiting out a
		// retry does not hold back newer ones.
		foreach (WebEndpointData queueDatum in _queueData)
		{
			if (messageKey == queueDatum.MessageKey && queueDatum.MessageOrder < messageOrder && queueDatum.CountAttempts == 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Throttled to about half the timeout, using integer division: with 60 it scans at most every
	/// 30 s, and with 15 it uses -15/2 = -7, so every 7 s. Items dequeued more than
	/// PendingMessagesTimeoutSecs ago are collected first and removed afterwards, because a HashSet
	/// cannot be modified while it is enumerated.
	/// </summary>
	private void CleanupPendingMessages(DateTime utcNow)
	{
		lock (_lockQueue)
		{
			if (PreviousPendingCleanup > utcNow.AddSeconds(-PendingMessagesTimeoutSecs / 2))
			{
				return;
			}
			// The timestamp is updated before the empty check, so an empty set still resets the
			// throttle interval.
			PreviousPendingCleanup = utcNow;
			if (CountPendingMessages == 0)
			{
				return;
			}
			DateTime dateTime = utcNow.AddSeconds(-PendingMessagesTimeoutSecs);
			List<WebEndpointData> list = null;
			foreach (WebEndpointData item in _setPendingMessages)
			{
				if (item.DequeuedTimestampUtc < dateTime)
				{
					if (list == null)
					{
						list = new List<WebEndpointData>();
					}
					list.Add(item);
				}
			}
			if (list != null)
			{
				foreach (WebEndpointData item2 in list)
				{
					_setPendingMessages.Remove(item2);
				}
			}
		}
	}
}
