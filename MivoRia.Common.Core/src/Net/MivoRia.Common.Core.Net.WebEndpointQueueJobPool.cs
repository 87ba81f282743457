/*
 * Runs a single job pool that queues web endpoint posts, hands them to workers one at a time, and
 * keeps posts that share a message key going out in order. Callbacks registered by AddParameters
 * fill static settings, and Init reads some of them when it builds the one instance. Dequeue skips
 * expired items, rotates items that are not yet due to the back of the queue, and moves the chosen
 * item into the pending set. UpdateStatus later either re-queues that item or releases it from the
 * pending set, stamping its key on success. HasOlderMessage reads the pending set, the queue and
 * those stamps to hold back newer messages, and DoWork periodically drops pending entries whose
 * outcome was never reported.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace MivoRia.Common.Core.Net
{
	/// <summary>
	/// Implements IMonitorQuery so Init can register the instance with the monitor singleton, which
	/// exposes the queue counters through GetMonitorResults.
	/// </summary>
	public class WebEndpointQueueJobPool : QueueJobPool<WebEndpointData, WebEndpointJob>, IMonitorQuery
	{
		#region Constants... etc.

		public const string ClassName = "WebEndpointQueueJobPool";

		private const string ParameterIsActive = "WebEndpointQueueJobPoolIsActive";
		private const string ParameterIsActiveDescription = "Controls whether or not the 'WebEndpointQueueJobPool' is running or not.  If changed, it'll require restarting the given service using this.";
		private const bool ParameterIsActiveDefault = true;

		private const string ParameterMaxAttempts = "WebEndpointQueueJobPoolMaxAttempts";
		private const string ParameterMaxAttemptsDescription = "Specifies the max-#-of-attempts for any given result to do an API-Alert post.";
		private static readonly ConfigParameterIntegerLimits ParameterMaxAttemptsLimits = new ConfigParameterIntegerLimits(10, 1, 100);

		private const string ParameterMaxParallelJobs = "WebEndpointQueueJobPoolMaxParallelJobs";
		private const string ParameterMaxParallelJobsDescription = "Specifies the max-#-of-parallel jobs for handling API-Alert posts.";
		private static readonly ConfigParameterIntegerLimits ParameterMaxParallelJobsLimits = new ConfigParameterIntegerLimits(1, 1, 10);

		private const string ParameterMaxAgeSec = "WebEndpointQueueJobPoolMaxAgeSec";
		private const string ParameterMaxAgeSecDescription = "Specifies the max-#-of-seconds old an API-Alert result can be before no longer bother trying to send the results to a particular API posting server.";
		private static readonly ConfigParameterIntegerLimits ParameterMaxAgeSecLimits = new ConfigParameterIntegerLimits(3600, 300, 86400);

		private const string ParameterMaxRetryWaitSec = "WebEndpointQueueJobPoolMaxRetryWaitSec";
		private const string ParameterMaxRetryWaitSecDescription = "Specifies the max-#-of-seconds to wait for retrying an API-Alert post after having previously failed.";
		private static readonly ConfigParameterIntegerLimits ParameterMaxRetryWaitSecLimits = new ConfigParameterIntegerLimits(60, 60, 900);

		private const string ParameterMaxQueueSize = "WebEndpointQueueJobPoolMaxQueueSize";
		private const string ParameterMaxQueueSizeDescription = "Specifies the max-#-of-HTTP-endpoint data objects that can be queued before the oldest alerts start getting droped from the cache, no longer attempting to send the test-results to a particular API posting server.";
		/// <summary>
		/// AddParameters registers these limits for the queue size, while MaxCacheSize takes its
		/// starting value from ParameterMaxQueueSizeLimits instead.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxQueueSizeLimitsOverride = new ConfigParameterIntegerLimits(10_000, 100, 100_000);

		private const string ParameterPendingMessagesDelayFactor = "WebEndpointQueueJobPoolPendingMessagesDelayFactor";
		private const string ParameterPendingMessagesDelayFactorDescription = "Specifies the number of milliseconds between matching messages can be sent.\r\nThe purpose is to ensure that recipients of Alert-API messages don't wind up getting alerts out of order (such as 'Improved' before 'Warning', when the 'Warning' came first).";
		private static readonly ConfigParameterIntegerLimits ParameterPendingMessagesDelayFactorLimits = new ConfigParameterIntegerLimits(250, 15, 15_000);

		private const string ParameterPendingMessagesTimeout = "WebEndpointQueueJobPoolPendingMessagesTimeout";
		private const string ParameterPendingMessagesTimeoutDescription = "Specifies the number of seconds before a message that has started from the queue can assumed to be finished. This is a safety mechanism in case a message fails to report whether it finished sending the message.";
		private static readonly ConfigParameterIntegerLimits ParameterPendingMessagesTimeoutLimits = new ConfigParameterIntegerLimits(60, 15, 300);

		public const string ParameterShowApi = "WebEndpointQueueJobPoolShow";
		public const string ParameterShowApiDescription = "If set, it'll log the API post-data.";

		private const string ParameterTimeout = "WebEndpointQueueJobPoolTimeout";
		private const string ParameterTimeoutDescription = "Specifies the number of seconds before an HTTP request can timeout.";
		private static readonly ConfigParameterIntegerLimits ParameterTimeoutLimits = new ConfigParameterIntegerLimits(60, 15, 300);

		/// <summary>
		/// The base constructor receives this name together with CacheFileVersion and
		/// FileUtility.DirectoryCache.
		/// </summary>
		private const string CacheFileNamePrefix = "web_endpoint_queue_job_pool_cache";
		private const string CacheFileNameSuffix = ".dat.gz";
		private const string CacheFileName = CacheFileNamePrefix + CacheFileNameSuffix;
		private const byte CacheFileVersion = 1;

		#endregion Constants... etc.

		#region Static folder things...

		/// <summary>
		/// Static lock that guards singleton creation in Init and the removal checks in
		/// IsReadyForRemoval; Dequeue takes it while it already holds _lockQueue.
		/// </summary>
		private static object _lockObject = new object();
		private static WebEndpointQueueJobPool _instance = null;
		/// <summary>
		/// Last order number handed out; GetNextOrderNumber increments it atomically, and
		/// Initialize raises it to the highest MessageOrder it finds so new numbers stay above the
		/// restored ones.
		/// </summary>
		private static long _queueOrderNumber = 0;

		public static WebEndpointQueueJobPool Instance { get { return _instance; } }

		#region Static Properties...

		/// <summary>
		/// These are static so configuration callbacks can set them before any instance exists.
		/// </summary>
		public static bool IsActive { get; private set; } = ParameterIsActiveDefault;
		public static int MaxAttempts { get; private set; } = ParameterMaxAttemptsLimits.DefaultInt;
		public static int MaxParallelJobsStatic { get; private set; } = ParameterMaxParallelJobsLimits.DefaultInt;
		public static int MaxAgeSec { get; private set; } = ParameterMaxAgeSecLimits.DefaultInt;
		public static int MaxCacheSize { get; private set; } = ParameterMaxQueueSizeLimits.DefaultInt;
		public static int MaxRetryWaitSec { get; private set; } = ParameterMaxRetryWaitSecLimits.DefaultInt;
		public static int PendingMessagesDelayFactorMSec { get; private set; } = ParameterPendingMessagesDelayFactorLimits.DefaultInt;
		public static int PendingMessagesTimeoutSecs { get; private set; } = ParameterPendingMessagesTimeoutLimits.DefaultInt;
		public static bool ShowApi { get; private set; }
		public static int TimeoutSecs { get; private set; } = ParameterTimeoutLimits.DefaultInt;

		#endregion Static Properties...

		/// <summary>
		/// Reads MaxParallelJobsStatic and MaxCacheSize only here, so those parameter values must
		/// be applied before Init; later changes to them don't reach this instance.
		/// </summary>
		protected WebEndpointQueueJobPool()
			: base(CacheFileVersion, CacheFileName, FileUtility.DirectoryCache, MaxParallelJobsStatic)
		{
			MaxQueueSize = MaxCacheSize;
		}

		/// <summary>
		/// Each callback writes one static property; apart from the two read by the constructor,
		/// the properties are read at the point of use, so later updates take effect there.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters)
		{
			parameters.Add(new BoolConfigParameter(ParameterIsActive, ParameterIsActiveDescription, ParameterIsActiveDefault, (x) => IsActive = x));
			parameters.Add(new IntConfigParameter(ParameterMaxAgeSec, ParameterMaxAgeSecDescription, ParameterMaxAgeSecLimits, (x) => MaxAgeSec = x));
			parameters.Add(new IntConfigParameter(ParameterMaxQueueSize, ParameterMaxQueueSizeDescription, ParameterMaxQueueSizeLimitsOverride, (x) => MaxCacheSize = x));
			parameters.Add(new IntConfigParameter(ParameterMaxParallelJobs, ParameterMaxParallelJobsDescription, ParameterMaxParallelJobsLimits, (x) => MaxParallelJobsStatic = x));
			parameters.Add(new IntConfigParameter(ParameterMaxRetryWaitSec, ParameterMaxRetryWaitSecDescription, ParameterMaxRetryWaitSecLimits, (x) => MaxRetryWaitSec = x));
			parameters.Add(new IntConfigParameter(ParameterMaxAttempts, ParameterMaxAttemptsDescription, ParameterMaxAttemptsLimits, (x) => MaxAttempts = x));
			parameters.Add(new IntConfigParameter(ParameterPendingMessagesDelayFactor, ParameterPendingMessagesDelayFactorDescription, ParameterPendingMessagesDelayFactorLimits, (x) => PendingMessagesDelayFactorMSec = x));
			parameters.Add(new IntConfigParameter(ParameterPendingMessagesTimeout, ParameterPendingMessagesTimeoutDescription, ParameterPendingMessagesTimeoutLimits, (x) => PendingMessagesTimeoutSecs = x));
			parameters.Add(new BoolConfigParameter(ParameterShowApi, ParameterShowApiDescription, false, (x) => ShowApi = x));
			parameters.Add(new IntConfigParameter(ParameterTimeout, ParameterTimeoutDescription, ParameterTimeoutLimits, (x) => TimeoutSecs = x));
		}

		/// <summary>
		/// Creates the instance once under _lockObject and registers it for monitoring; a second
		/// call throws SingletonAlreadyInitializedException instead of returning the existing
		/// instance, so later callers use Instance.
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
					throw new SingletonAlreadyInitializedException(ClassName);
				}
			}

			return _instance;
		}

		public static void LogApiPostData(Log.Logger log, string postData)
		{
			const LoggerOptions options = LoggerOptions.CompressUyFilter;

			log.Info("<< API >>\r\n{0}", options, postData);
		}

		/// <summary>
		/// Returns 1 on the first call if nothing was restored; if Initialize found orders up to
		/// 42, the next call returns 43.
		/// </summary>
		public static long GetNextOrderNumber()
		{
			return Interlocked.Increment(ref _queueOrderNumber);
		}

		/// <summary>
		/// Applies WebEndpointData.IsReadyForRemoval with the current MaxAgeSec and MaxAttempts,
		/// serialized by the static _lockObject.
		/// </summary>
		private static bool IsReadyForRemoval(DateTime utcNow, WebEndpointData item)
		{
			bool result;

			lock (_lockObject)
			{
				result = item.IsReadyForRemoval(utcNow, MaxAgeSec, MaxAttempts);
			}

			return result;
		}

		public string MonitorName { get { return "web-endpoint-queue-job-pool"; } }

		public string MonitorDescription { get { return "Displays the status of the 'WebEndpointQueueJobPool'"; } }

		/// <summary>
		/// Always renders HTML; the queue counters are read under a single hold of _lockQueue so
		/// they reflect the same moment, and the count properties can re-enter that lock on the
		/// same thread.
		/// </summary>
		public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
		{
			HtmlWriter html = new HtmlWriter();
			MonitorFormat format = MonitorFormat.Html;

			html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorName));
			html.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(format));

			html.TableKeyValueRecord("Count-Jobs", CountJobs);
			html.TableKeyValueRecord("Max-Age-Sec", MaxAgeSec);

			lock (_lockQueue)
			{
				html.TableKeyValueRecord("Max-Queue-Size", MaxQueueSize);
				html.TableKeyValueRecord("Count-Queue", CountQueue);
				html.TableKeyValueRecord("Count-Pending-Messages", CountPendingMessages);
				html.TableKeyValueRecord("Count-Historical-Message-Timestamps", $"{CountHistoricalMessagesTimestamps:n0}");
			}

			html.TableEnd();

			return html.ToString();
		}

		/// <summary>
		/// Returns the first item that may be sent now, or null when the queue is empty or holds
		/// nothing sendable; utcNow is fixed for the whole scan, so every item is judged against
		/// the same time.
		/// </summary>
		public override WebEndpointData Dequeue()
		{
			WebEndpointData result = null;
			WebEndpointData data = null;
			WebEndpointData firstPeek = null;
			DateTime utcNow = UtcNowOverride ?? DateTime.UtcNow;

			lock (_lockQueue)
			{
				while (true)
				{
					data = base.Dequeue();

					if (data == null)
					{
						break;
					}

					// ignore/skip over anything that should be removed - we don't want to hang on to something for far too long...
					if (IsReadyForRemoval(utcNow, data))
					{
						// drop it on the floor
						continue;
					}

					// Stamping DequeuedTimestampUtc lets CleanupPendingMessages expire the entry
					// later, and adding the item to the pending set makes HasOlderMessage hold
					// back newer messages with the same key.
					if (ShouldSendMessage(data, utcNow))
					{
						data.DequeuedTimestampUtc = utcNow;
						_setPendingMessages.Add(data);
						result = data;
						// The attempt counts as soon as the item is handed out, before any outcome
						// is reported.
						result.IncrementAttempts(utcNow);
						break;
					}

					// it shouldn't be sent yet, put it back...
					base.Enqueue(data, false);

					// Items that are not due go back through base.Enqueue, which skips this
					// class's pending-set removal. Example: with A, B and C all not due, A is put
					// back and remembered, then B and C are put back, then A is met again and the
					// loop stops, leaving the order A, B, C.
					if (firstPeek != null)
					{
						if (ReferenceEquals(firstPeek, data))
						{
							// looped through the entire queue, didn't find anything to send
							break;
						}
					}
					else
					{
						firstPeek = data;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Refuses null. Removing the item from the pending set first means a re-queued failure no
		/// longer counts as in flight, and because it has already been attempted, its queued copy
		/// won't block newer messages with its key.
		/// </summary>
		public override bool Enqueue(WebEndpointData item, bool doResume)
		{
			if (item == null)
			{
				return false;
			}

			lock (_lockQueue)
			{
				// make sure that it's really removed from the pending list...
				_ = _setPendingMessages.Remove(item);
			}

			return base.Enqueue(item, doResume);
		}

		/// <summary>
		/// Uses the real clock rather than UtcNowOverride, and releases stale pending entries
		/// before the base pass runs.
		/// </summary>
		protected override void DoWork()
		{
			DateTime utcNow = DateTime.UtcNow;

			CleanupPendingMessages(utcNow);

			base.DoWork();
		}

		/// <summary>
		/// Rebuilds _queueData after base initialization: items are sorted by WebEndpointData's own
		/// ordering, reversed, and cut to MaxQueueSize. For example, 12,000 items with a cap of
		/// 10,000 keep the first 10,000 of the reversed list, and the rest are discarded.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();

			lock (_lockQueue)
			{
				// remove anything that is too old...
				Queue<WebEndpointData> queueUpdating = new Queue<WebEndpointData>(MaxQueueSize);

				List<WebEndpointData> list = _queueData.ToList();

				// sort in reverse - so that we can keep the most recent queue entries...
				list.Sort();
				list.Reverse();

				// now add the <data> into the queue, only the most recent <max-queue-size/capacity>...
				foreach (WebEndpointData item in list)
				{
					// This check runs before the capacity check, so the item that triggers the cut
					// is also counted, but items after it are not scanned.
					if (item.MessageOrder > _queueOrderNumber)
					{
						_queueOrderNumber = item.MessageOrder;
					}

					if (queueUpdating.Count >= MaxQueueSize)
					{
						break;
					}

					queueUpdating.Enqueue(item);
				}

				_queueData = queueUpdating;
			}
		}

		#region Enforce ordered delivery

		/// <summary>
		/// Time of the last successful send for each MessageKey; HasOlderMessage uses it to space
		/// out messages that share a key.
		/// </summary>
		private Dictionary<string, DateTime> _dictionaryHistoricalMessageTimestamps = new Dictionary<string, DateTime>();
		/// <summary>
		/// Items handed out by Dequeue whose outcome is not yet reported; with reference equality,
		/// only the exact instance counts and can be removed.
		/// </summary>
		private HashSet<WebEndpointData> _setPendingMessages = new HashSet<WebEndpointData>(Utility.ReferenceEqualityComparer.Instance);
		/// <summary>
		/// Set on each cleanup pass that gets past the throttle, even when nothing is pending.
		/// </summary>
		public DateTime PreviousPendingCleanup { get; private set; }

		/// <summary>
		/// When set, Dequeue and RemoveFromPendingMessages use this time instead of the clock;
		/// DoWork still uses the real clock.
		/// </summary>
		public DateTime? UtcNowOverride { get; set; }

		/// <summary>
		/// Leaves the retry-wait rule to the item, passing the current MaxRetryWaitSec.
		/// </summary>
		public bool IsReadyForPushAttempt(DateTime utcNow, WebEndpointData item)
		{
			return item.IsReadyForAttempt(utcNow, MaxRetryWaitSec);
		}

		/// <summary>
		/// Called after a send. A failure still within limits is re-queued, or only released from
		/// the pending set when allowEnqueueUponFailure is false. A success or an exhausted failure
		/// is released, and a success also stamps its key. The warning is logged only when
		/// CountAttempts equals MaxAttempts exactly, and the ret_code part appears only for a
		/// nonzero status.
		/// </summary>
		public void UpdateStatus(WebEndpointData item, bool isSuccess, ushort? endpointFailureHttpStatus = default, bool allowEnqueueUponFailure = true)
		{
			string url = item.Url;
			DateTime lastUtcAttempt = item.LastAttemptTimestampUtc;

			if (!isSuccess && item.CountAttempts == MaxAttempts)
			{
				Log?.Warn($"{nameof(WebEndpointQueueJobPool)}.{nameof(UpdateStatus)} - Endpoint failure to \"{{0}}\" after {{1}} attempt(s), " + (endpointFailureHttpStatus.GetValueOrDefault() != 0 ? "ret_code={2}" : string.Empty) + ", last_attempt_utc={3}.", url, item.CountAttempts, endpointFailureHttpStatus, DateTimeUtility.GetString(lastUtcAttempt, DateTimeUtility.Format.YYYYMMDDHHMISS));
			}

			// Age is measured at lastUtcAttempt rather than the current time, so the item is
			// judged by when it was last tried.
			if (!isSuccess && !IsReadyForRemoval(lastUtcAttempt, item))
			{
				if (allowEnqueueUponFailure)
				{
					Enqueue(item, false);
				}
				else
				{
					RemoveFromPendingMessages(item, false);
				}
			}
			else
			{
				RemoveFromPendingMessages(item, isSuccess);
			}
		}

		public int CountHistoricalMessagesTimestamps
		{
			get
			{
				int result;

				lock (_lockQueue)
				{
					result = _dictionaryHistoricalMessageTimestamps.Count;
				}

				return result;
			}
		}

		public int CountPendingMessages
		{
			get
			{
				int result;

				lock (_lockQueue)
				{
					result = _setPendingMessages.Count;
				}

				return result;
			}
		}

		/// <summary>
		/// Returns whether that exact instance was pending; a successful send stamps the key even
		/// if the item was no longer in the set.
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
		/// An item is sendable only when its retry wait has passed and no earlier message with the
		/// same key still has priority.
		/// </summary>
		private bool ShouldSendMessage(WebEndpointData msg, DateTime utcNow)
		{
			bool result;

			result = IsReadyForPushAttempt(utcNow, msg) && !HasOlderMessage(msg, utcNow);

			return result;
		}

		/// <summary>
		/// Any one of three checks blocks msg: a success for its key less than
		/// PendingMessagesDelayFactorMSec ago; an older pending message with its key; or an older
		/// queued message with its key that has never been attempted. With 250 ms, a success 100 ms
		/// ago blocks, but one 300 ms ago does not, nor does a negative delta. It reads shared
		/// collections without locking, so callers hold _lockQueue.
		/// </summary>
		private bool HasOlderMessage(WebEndpointData msg, DateTime utcNow)
		{
			bool result = false;
			string msgKey = msg.MessageKey;
			long msgOrder = msg.MessageOrder;

			if (_dictionaryHistoricalMessageTimestamps.TryGetValue(msgKey, out var lastTimestampUtc))
			{
				TimeSpan delta = utcNow - lastTimestampUtc;
				double deltaMSecs = delta.TotalMilliseconds;

				if ((deltaMSecs >= 0) && (deltaMSecs < PendingMessagesDelayFactorMSec))
				{
					return true;
				}
			}

			// An older message with the same key that is still in flight blocks this one until
			// its status is reported or it times out.
			foreach (var hasPendingMsg in _setPendingMessages)
			{
				if (msgKey == hasPendingMsg.MessageKey)
				{
					if (hasPendingMsg.MessageOrder < msgOrder)
					{
						return true;
					}
				}
			}

			// A queued older message blocks only until it has been tried once, so a failing send
			// cannot hold its key until it expires.
			foreach (var hasQueueMsg in _queueData)
			{
				if (msgKey == hasQueueMsg.MessageKey)
				{
					if (hasQueueMsg.MessageOrder < msgOrder)
					{
						if (hasQueueMsg.CountAttempts == 0)
						{
							return true;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Runs at most once per half timeout, computed with integer division. With 60 seconds it
		/// scans every 30 seconds and drops pending items dequeued more than 60 seconds ago; with
		/// 15 seconds the interval is 7. Dropped entries stop blocking newer messages with their
		/// key but are not re-queued here.
		/// </summary>
		private void CleanupPendingMessages(DateTime utcNow)
		{
			lock (_lockQueue)
			{
				if (PreviousPendingCleanup > utcNow.AddSeconds(-(PendingMessagesTimeoutSecs / 2)))
				{
					return;
				}
				PreviousPendingCleanup = utcNow;

				if (CountPendingMessages == 0)
				{
					return;
				}

				var staleTimestamp = utcNow.AddSeconds(-PendingMessagesTimeoutSecs);
				List<WebEndpointData> toRemove = null;

				// Stale items are collected first and removed afterwards, because a HashSet can't
				// be modified while it is being enumerated.
				foreach (var item in _setPendingMessages)
				{
					if (item.DequeuedTimestampUtc < staleTimestamp)
					{
						if (toRemove == null)
						{
							toRemove = new List<WebEndpointData>();
						}

						toRemove.Add(item);
					}
				}

				if (toRemove != null)
				{
					foreach (var item in toRemove)
					{
						_setPendingMessages.Remove(item);
					}
				}
			}
		}

		#endregion Enforce ordered delivery

		#endregion Static folder things...
	}
}
