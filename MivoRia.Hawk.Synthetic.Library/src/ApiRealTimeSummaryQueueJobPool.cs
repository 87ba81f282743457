/*
 * Queues real-time API summary posts for synthetic test results and decides, per attempt, which
 * queued item may be pushed next. Enqueue wraps a result in an observer. Dequeue drops items that
 * are too old or have too many attempts, and hands those not yet sent to the log server. It passes
 * over items whose URL or own retry wait has not elapsed and returns the first ready item after
 * counting an attempt. UpdateStatus takes an item's push outcome, posts it to the log server on
 * success or after enough failures, and re-enqueues failed items. It also moves the URL between
 * per-division bad and ok tables, which later readiness checks consult under the static lock.
 * Config callbacks write the static limits, and Init must create the single instance before
 * Instance returns anything.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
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
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Synthetic.Library
{
	/// <summary>
	/// Items are observers built from test results and jobs are ApiRealTimeSummaryJob.
	/// IMonitorQuery exposes a small HTML status page once Init has registered the instance.
	/// </summary>
	public class ApiRealTimeSummaryQueueJobPool : QueueJobPool<SyntheticNodeRealTimeApiDataObserver, ApiRealTimeSummaryJob> , IMonitorQuery
	{
		#region ConfigurationTest Parameters

		public const string ParameterShowApi = "ShowApi";
		public const string ParameterShowApiDescription = "If set, it'll log the API post-data.";

		private const string ParameterDisableApi = "ApiRealTimeSummaryDisableApi";
		private const string ParameterDisableApiDescription =
			"If set, push API monitor will ignore all queued tasks (ApiRealTimeSummaryQueueJobPool will ignore Enqueue()).";
		private const bool ParameterDisableApiDefault = false;

		private const string ParameterMaxAttempts = "ApiRealTimeSummaryMaxAttempts";
		private const string ParameterMaxAttemptsDescription = "Specifies the max-#-of-attempts for any given result to do an API Real-Time Summary post.";
		/// <summary>
		/// Following the limits' order of default, minimum and maximum, this allows 10 attempts by
		/// default, within a range of 1 to 100.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxAttemptsLimits = new ConfigParameterIntegerLimits(10, 1, 100);

		private const string ParameterMaxParallelJobs = "ApiRealTimeSummaryMaxParallelJobs";
		private const string ParameterMaxParallelJobsDescription = "Specifies the max-#-of-parallel jobs for handling API Real-Time Summary posts.";
		/// <summary>
		/// One parallel job by default, with at most 10.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxParallelJobsLimits = new ConfigParameterIntegerLimits(1, 1, 10);

		private const string ParameterMaxResultsAgeSec = "ApiRealTimeSummaryMaxResultsAgeSec";
		private const string ParameterMaxResultsAgeSecDescription =
			"Specifies the max-#-of-seconds old an API Real-Time Summary result can be before no longer bother trying to send the results to a particular API posting server.";
		private static readonly ConfigParameterIntegerLimits ParameterMaxResultsAgeSecLimits = new ConfigParameterIntegerLimits(3600, 300, 86400); // default limits: 1 hour, 5 minutes, and 1 day

		private const string ParameterMaxRetryWaitSec = "ApiRealTimeSummaryMaxRetryWaitSec";
		private const string ParameterMaxRetryWaitSecDescription =
			"Specifies the max-#-of-seconds to wait for retrying an API Real-Time Summary post after having previously failed.";
		private static readonly ConfigParameterIntegerLimits ParameterMaxRetryWaitSecLimits = new ConfigParameterIntegerLimits(60, 60, 900); // default limits: 1 minute, 1 minutes, and 15 minutes

		private const string ParameterMaxResultsCacheSize = "ApiRealTimeSummaryMaxResultsCacheSize";
		private const string ParameterMaxResultsCacheSizeDescription =
			"Specifies the max-#-of-API-Real-Time-Summary results that can be cached before the oldest results start getting dropped from the cache, no longer attempting to send the test-results to a particular API posting server.";
		private static readonly ConfigParameterIntegerLimits ParameterMaxResultsCacheSizeLimits = new ConfigParameterIntegerLimits(10000, 100, 100000); // default limits: 10,000, 100, and 100,000

		private const string ParameterMinAttemptsToPostToLogServer = "ApiRealTimeSummaryMinAttemptsToPostToLogServer";
		private const string ParameterMinAttemptsToPostToLogServerDescription =
			"Specifies the min-#-of-attempts before sending the API Real-Time Summary results to the LogServer.\n" +
			"This is to help speed up the gap between failing out of API Real-Time Summary posts and potentially receiving an alert about the issue.";
		private static readonly ConfigParameterIntegerLimits ParameterMinAttemptsToPostToLogServerLimits = new ConfigParameterIntegerLimits(3, 1, 5); // default limits: 3, 1, and 5

		private const string ParameterMaxConnectionPhaseDurationSec = "ApiRealTimeSummaryMaxConnectionPhaseDurationSec";
		private const string ParameterMaxConnectionPhaseDurationSecDescription =
			"Specifies the max duration (in secs) of the connection phase for any given result to do an API Real-Time Summary post.";
		/// <summary>
		/// The connection phase defaults to 5 seconds, within a range of 1 to 30.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxConnectionPhaseDurationSecLimits = new ConfigParameterIntegerLimits(5, 1, 30);

		private const string ParameterMaxTransferDurationSec = "ApiRealTimeSummaryMaxTransferDurationSec";
		private const string ParameterMaxTransferDurationSecDescription =
			"Specifies the max duration (in secs) for any given result to do an API Real-Time Summary post.";
		/// <summary>
		/// The whole transfer defaults to 30 seconds, within a range of 5 to 60.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxTransferDurationSecLimits = new ConfigParameterIntegerLimits(30, 5, 60);

		#endregion

		/// <summary>
		/// Holds the time of the last recorded failure and the number of failures for one URL. The
		/// same object moves between the bad and ok tables, so its counts carry across recoveries.
		/// </summary>
		private class UrlTimestampCounter
		{
			private int _counter;
			public int Counter
			{
				get { return _counter; }
			}

			private DateTime _timestamp;
			public DateTime Timestamp
			{
				get { return _timestamp; }
			}

			public UrlTimestampCounter()
			{
			}

			public UrlTimestampCounter(DateTime timestamp, int counter)
			{
				_timestamp = timestamp;
				_counter = counter;
			}

			/// <summary>
			/// Both fields change together, so the counter always pairs with the time of the latest
			/// failure.
			/// </summary>
			public void IncrementCounter(DateTime timestamp)
			{
				_timestamp = timestamp;
				_counter++;
			}
		}

		/// <summary>
		/// Tracks, for one division, which push URLs are failing (bad) and which recovered after
		/// failing (ok). A URL sits in at most one of the two tables, because each transition
		/// removes it from the other. Every caller holds _lockObject before calling in, because the
		/// dictionaries are not thread-safe.
		/// </summary>
		private class DivisionUrlTimestampCounters
		{
			/// <summary>
			/// An ok entry expires this many minutes after its Timestamp. That Timestamp is the
			/// last failure, not the recovery, because recovery moves the object without updating
			/// it.
			/// </summary>
			private const short DefaultMinutesToAdd = 10;
			private int _divisionId;

			private Dictionary<string, UrlTimestampCounter> _dictionaryBadUrls = new Dictionary<string, UrlTimestampCounter>(11);
			private Dictionary<string, UrlTimestampCounter> _dictionaryOkUrls = new Dictionary<string, UrlTimestampCounter>(11);

			public DivisionUrlTimestampCounters(int divisionId)
			{
				_divisionId = divisionId;
			}

			/// <summary>
			/// A URL that is not bad is ready when the item's own retry wait has elapsed or the URL
			/// is in the ok table. A bad URL must first pass the URL-level wait, computed from its
			/// failure count and last failure time, and then the same item-level check.
			/// </summary>
			public bool IsReadyForPushAttempt(DateTime utcNow, string url, SyntheticNodeRealTimeApiDataObserver item)
			{
				bool ret = false;

				UrlTimestampCounter badUrl;
				if (!_dictionaryBadUrls.TryGetValue(url, out badUrl))
				{
					// not found in the bad dictionary

					ret = item.IsReadyForPushAttempt(utcNow, ApiRealTimeSummaryQueueJobPool._maxRetryWaitSec) || _dictionaryOkUrls.TryGetValue(url, out badUrl);
				}
				else
				{
					// found in the bad dictionary

					if (SyntheticNodeRealTimeApiDataObserver.IsReadyForPushAttempt(utcNow, ApiRealTimeSummaryQueueJobPool._maxRetryWaitSec, badUrl.Timestamp, badUrl.Counter))
					{
						ret = item.IsReadyForPushAttempt(utcNow, ApiRealTimeSummaryQueueJobPool._maxRetryWaitSec) || _dictionaryOkUrls.TryGetValue(url, out badUrl);
					}
				}

				return ret;
			}

			/// <summary>
			/// Transitions: a new URL that fails enters the bad table with count 1. An ok URL that
			/// fails moves back to bad with its old count and timestamp, unchanged. A bad URL that
			/// fails again has its count and timestamp bumped. A bad URL that succeeds moves to ok.
			/// Success on a URL not in the bad table changes nothing.
			/// </summary>
			public void UpdateStatus(string url, bool isSuccess, DateTime timestamp)
			{
				UrlTimestampCounter badUrl;
				if (!_dictionaryBadUrls.TryGetValue(url, out badUrl))
				{
					// was not previously flagged as a bad url

					if (!isSuccess)
					{
						// this is a bad url!

						if (!_dictionaryOkUrls.TryGetValue(url, out badUrl))
						{
							// this url was not found in ok urls: new-up a bad url

							badUrl = new UrlTimestampCounter(timestamp, 1);
						}
						else
						{
							// this url was found in ok urls: remove it from teh ok urls

							_dictionaryOkUrls.Remove(url);
						}

						_dictionaryBadUrls[url] = badUrl;
					}
				}
				else
				{
					// was previously flagged as a bad url

					if (isSuccess)
					{
						// this url has now recovered from being a bad url and is now an ok url

						// remove this from the bad urls dictionary
						_dictionaryBadUrls.Remove(url);

						// but push it to the ok urls so we can still call clearlayer: this assumes that clearlayer is not a stateless implementation(!)
						_dictionaryOkUrls[url] = badUrl;
					}
					else
					{
						badUrl.IncrementCounter(timestamp);
					}
				}
			}

			/// <summary>
			/// Adds the number of expired ok entries to the caller's running total and returns
			/// whether any were removed. For example, an entry stamped 12:00 is removed at 12:10 or
			/// later, because the comparison uses &gt;=.
			/// </summary>
			public bool CleanOldOkUrls(DateTime utcNow, ref int countToRemove)
			{
				UrlTimestampCounter badUrl;

				// Keys are gathered first because a Dictionary cannot be changed while it is being
				// enumerated.
				List<string> listKeysToRemove = new List<string>();

				foreach (KeyValuePair<string, UrlTimestampCounter> kvp in _dictionaryOkUrls)
				{
					badUrl = kvp.Value;

					if (utcNow >= badUrl.Timestamp.AddMinutes(DefaultMinutesToAdd))
					{
						listKeysToRemove.Add(kvp.Key);
					}
				}

				int count = listKeysToRemove.Count;
				if (0 < count)
				{
					for (int i = 0; i < count; i++)
					{
						_dictionaryOkUrls.Remove(listKeysToRemove[i]);
					}

					countToRemove += count;
				}

				return 0 < count;
			}
		}

		/// <summary>
		/// Stays null until Init runs.
		/// </summary>
		public static ApiRealTimeSummaryQueueJobPool Instance
		{
			get { return _instance; }
		}
		private static ApiRealTimeSummaryQueueJobPool _instance;

		public static bool ShowApi
		{
			get { return _showApi; }
		}
		private static bool _showApi;

		public static bool IsDisableApi
		{
			get { return _disableApi; }
		}
		private static bool _disableApi;

		public static int MaxAttempts
		{
			get { return _maxAttempts; }
		}
		/// <summary>
		/// These limits are written by config callbacks and read by pool threads, often outside the
		/// lock, so they are volatile.
		/// </summary>
		private static volatile int _maxAttempts = ParameterMaxAttemptsLimits.DefaultInt;

		public static int MaxParallelJobsStatic
		{
			get { return _maxParallelJobsStatic; }
		}

		/// <summary>
		/// Only the constructor passes this value to the base, when Init runs. A value set later
		/// does not reach the base through this path.
		/// </summary>
		private static volatile int _maxParallelJobsStatic = ParameterMaxParallelJobsLimits.DefaultInt;

		public static int MaxResultsAgeSec
		{
			get { return _maxResultsAgeSec; }
		}
		private static volatile int _maxResultsAgeSec = ParameterMaxResultsAgeSecLimits.DefaultInt;

		public static int MaxResultsCacheSize
		{
			get { return _maxResultsCacheSize; }
		}
		/// <summary>
		/// The constructor copies this to MaxQueueSize once. A later change updates only this field
		/// and the value shown on the monitor page.
		/// </summary>
		private static volatile int _maxResultsCacheSize = ParameterMaxResultsCacheSizeLimits.DefaultInt;

		public static int MaxRetryWaitSec
		{
			get { return _maxRetryWaitSec; }
		}
		private static volatile int _maxRetryWaitSec = ParameterMaxRetryWaitSecLimits.DefaultInt;

		public static byte MinAttemptsToPostToLogServer
		{
			get { return _minAttemptsToPostToLogServer; }
		}
		private static volatile byte _minAttemptsToPostToLogServer = ((byte)ParameterMinAttemptsToPostToLogServerLimits.DefaultInt); // default limits

		public static int MaxConnectionPhaseDurationSec
		{
			get { return _maxConnectionPhaseDurationSec; }
		}
		private static volatile int _maxConnectionPhaseDurationSec = ParameterMaxConnectionPhaseDurationSecLimits.DefaultInt;

		public static int MaxTransferDurationSec
		{
			get { return _maxTransferDurationSec; }
		}
		private static volatile int _maxTransferDurationSec = ParameterMaxTransferDurationSecLimits.DefaultInt;

		/// <summary>
		/// Static lock guarding singleton creation, the division table with its URL tables, and the
		/// removal check's read of item state.
		/// </summary>
		private static object _lockObject = new object();

		public string MonitorName
		{
			get { return "api-real-time-summary-queue-job-pool"; }
		}

		public string MonitorDescription
		{
			get { return "Displays the status of the ApiRealTimeSummaryQueueJobPool."; }
		}

		/// <summary>
		/// Keyed by division id and filled lazily. This class only ever adds entries to it, and it
		/// clears only the ok URLs inside each entry.
		/// </summary>
		private Dictionary<int, DivisionUrlTimestampCounters> _divisionUrlTimestampCounters = new Dictionary<int, DivisionUrlTimestampCounters>(201);

		/// <summary>
		/// The cache file name depends on the index: -1 gives
		/// api_real_time_summary_queue_job_pool_cache.dat.gz, and index 2 gives
		/// api_real_time_summary_queue_job_pool_cache.2.dat.gz. Callers create instances through
		/// Init.
		/// </summary>
		protected ApiRealTimeSummaryQueueJobPool(int applicationIndex)
			: base(CacheFileVersion, -1 == applicationIndex ? CacheFileName : string.Format(CultureInfo.InvariantCulture, "{0}.{1}{2}", CacheFileNamePrefix, applicationIndex, CacheFileNameSuffix), FileUtility.DirectoryCache, _maxParallelJobsStatic)
		{
			base.MaxQueueSize = _maxResultsCacheSize;
		}

		#region Config Parameters

		/// <summary>
		/// In test mode, the six retry, age, cache and attempt limits are not registered, so their
		/// static defaults stay in force. Show-API, disable-API and the two duration limits are
		/// registered in every mode.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters, bool isBrowserInstance)
		{
			ConfigParameter parameter;

			if (!BaseJob.IsInTestMode)
			{
				#region ApiRealTimeSummaryMaxResultsAgeSec

				parameter = new ConfigParameter(ParameterMaxResultsAgeSec, ParameterMaxResultsAgeSecDescription, ParameterMaxResultsAgeSecLimits);
				// Every callback writes a static field, so a new value applies to the process-wide
				// instance, not to one parameter container.
				parameter.OnSetValue += (sender_, e_) =>
				{
					ApiRealTimeSummaryQueueJobPool._maxResultsAgeSec = ((ConfigParameter)sender_).ValueInt;
				};

				parameters.Add(parameter);

				#endregion

				#region ApiRealTimeSummaryMaxResultsCacheSize

				parameter = new ConfigParameter(ParameterMaxResultsCacheSize, ParameterMaxResultsCacheSizeDescription, ParameterMaxResultsCacheSizeLimits);
				parameter.OnSetValue += (sender_, e_) =>
				{
					ApiRealTimeSummaryQueueJobPool._maxResultsCacheSize = ((ConfigParameter)sender_).ValueInt;
				};
				parameters.Add(parameter);

				#endregion

				#region ApiRealTimeSummaryMaxParallelJobs

				// When this is a browser instance, the parameter is not registered, so the static
				// default of one parallel job remains.
				if (!isBrowserInstance)
				{
					// don't allow browser instances to have multiple parallel jobs: we don't want to get caught in 'Synthetic.Browser' monitors logging API messages

					parameter = new ConfigParameter(ParameterMaxParallelJobs, ParameterMaxParallelJobsDescription, ParameterMaxParallelJobsLimits);
					parameter.OnSetValue += (sender_, e_) =>
					{
						ApiRealTimeSummaryQueueJobPool._maxParallelJobsStatic = ((ConfigParameter)sender_).ValueInt;
					};
					parameters.Add(parameter);
				}

				#endregion

				#region ApiRealTimeSummaryMaxRetryWaitSec

				parameter = new ConfigParameter(ParameterMaxRetryWaitSec, ParameterMaxRetryWaitSecDescription, ParameterMaxRetryWaitSecLimits);
				parameter.OnSetValue += (sender_, e_) =>
				{
					ApiRealTimeSummaryQueueJobPool._maxRetryWaitSec = ((ConfigParameter)sender_).ValueInt;
				};
				parameters.Add(parameter);

				#endregion

				#region ApiRealTimeSummaryMaxAttempts

				parameter = new ConfigParameter(ParameterMaxAttempts, ParameterMaxAttemptsDescription, ParameterMaxAttemptsLimits);
				parameter.OnSetValue += (sender_, e_) =>
				{
					ApiRealTimeSummaryQueueJobPool._maxAttempts = ((ConfigParameter)sender_).ValueInt;
				};
				parameters.Add(parameter);

				#endregion

				#region ApiRealTimeSummaryMinAttemptsToPostToLogServer

				parameter = new ConfigParameter(ParameterMinAttemptsToPostToLogServer, ParameterMinAttemptsToPostToLogServerDescription, ParameterMinAttemptsToPostToLogServerLimits);
				parameter.OnSetValue += (sender, e) =>
				{
					// Read as a byte to match the byte-typed field.
					ApiRealTimeSummaryQueueJobPool._minAttemptsToPostToLogServer = ((ConfigParameter)sender).ValueByte;
				};
				parameters.Add(parameter);

				#endregion
			}

			#region ApiRealTimeSummaryShowApi

			parameter = new ConfigParameter(ParameterShowApi, ParameterShowApiDescription, false, ConfigParameter.ParameterType.BooleanOneOrZero);
			parameter.OnSetValue += (sender_, e_) =>
			{
				ApiRealTimeSummaryQueueJobPool._showApi = ((ConfigParameter)sender_).ValueBool;
			};
			parameters.Add(parameter);

			#endregion

			#region ApiRealTimeSummaryDisableApi

			parameter = new ConfigParameter(ParameterDisableApi, ParameterDisableApiDescription, ParameterDisableApiDefault);
			parameter.OnSetValue += (sender, e) =>
			{
				ApiRealTimeSummaryQueueJobPool._disableApi = ((ConfigParameter)sender).ValueBool;
			};
			parameters.Add(parameter);

			#endregion

			#region ApiRealTimeSummaryMaxConnectionPhaseDurationSec

			// Unlike the parameters above, IntConfigParameter passes the validated int straight to
			// the callback and adds itself to the container.
			new IntConfigParameter(ParameterMaxConnectionPhaseDurationSec, ParameterMaxConnectionPhaseDurationSecDescription, ParameterMaxConnectionPhaseDurationSecLimits, ConfigParameter.InputTypes.Other, (v_) =>
			{
				_maxConnectionPhaseDurationSec = v_;
			}).AddTo(parameters);

			#endregion

			#region ApiRealTimeSummaryMaxTransferDurationSec

			new IntConfigParameter(ParameterMaxTransferDurationSec, ParameterMaxTransferDurationSecDescription, ParameterMaxTransferDurationSecLimits, ConfigParameter.InputTypes.Other, (v_) =>
			{
				_maxTransferDurationSec = v_;
			}).AddTo(parameters);

			#endregion
		}

		#endregion

		public static ApiRealTimeSummaryQueueJobPool Init()
		{
			// Index -1 selects the unnumbered cache file name.
			return Init(-1);
		}
		/// <summary>
		/// A second call throws even with a different index. The lock ensures that concurrent
		/// callers create only one instance, and registration makes GetMonitorResults reachable.
		/// </summary>
		public static ApiRealTimeSummaryQueueJobPool Init(int applicationIndex)
		{
			lock (_lockObject)
			{
				if (null != _instance)
					throw new InvalidOperationException("The 'ApiRealTimeSummaryQueueJobPool' has already been initialized.");

				_instance = new ApiRealTimeSummaryQueueJobPool(applicationIndex);
				MonitorQuerySingleton.Instance.Add(_instance);
			}

			return _instance;
		}

		private const string CacheFileNamePrefix = "api_real_time_summary_queue_job_pool_cache";
		private const string CacheFileNameSuffix = ".dat.gz";
		private const string CacheFileName = CacheFileNamePrefix + CacheFileNameSuffix;

		private const byte CacheFileVersion = 1;

		#region static functions

		public static void LogApiPostData(Logger log, string postData)
		{
			LoggerOptions loggerOptions = LoggerOptions.LogFileAndEventLog;

			// Test mode adds console output to the file and event log targets.
			if (BaseJob.IsInTestMode)
				loggerOptions |= LoggerOptions.Console;

			log.Info("<< API >>\r\n{0}", loggerOptions, postData);
		}

		public static void LogApiPostData(Logger log, Results results, SyntheticNodeTest test)
		{
			// A throwaway observer is built only to render the post data. It is never enqueued.
			SyntheticNodeRealTimeApiDataObserver observer = new SyntheticNodeRealTimeApiDataObserver();
			observer.Update(results, test, SyntheticNodeConfigurationJob.ConfigurationDataCurrent);
			string postData = observer.GetPostData();

			LogApiPostData(log, postData);
		}

		/// <summary>
		/// Function responsible for posting the API Real-Time Summary data to the Log Server.
		/// </summary>
		public static void PostApiRealTimeSummaryToLogServer(SyntheticNodeRealTimeApiDataObserver observer)
		{
			// The flag is set before the remaining checks, so an item with no pool, no API data or
			// no metric still counts as posted and is never posted again.
			if (observer.IsAlreadyPosted)
				return;

			observer.IsAlreadyPosted = true;

			LogServerResponseQueueJobPool logServerResponseQueueJobPool = LogServerResponseQueueJobPool.Instance;
			if (null == logServerResponseQueueJobPool || !observer.HasApiData)
			{
				return;
			}

			SyntheticNodeWaterfallMetric apiMetric = observer.ApiMetric;
			if (null == apiMetric)
			{
				return;
			}

			SyntheticNodeSingleObjectTestResultsData testResultsData = new SyntheticNodeSingleObjectTestResultsData(true);
			testResultsData.PageMetric = apiMetric;
			// The last push attempt time stands in as the runtime and as the results timestamp, so
			// the log server sees when the post was last tried.
			testResultsData.ActualRuntime = observer.LastPushAttemptTimestampUtc;
			testResultsData.ActualRuntimeForSNAPIRT = new Nullable<DateTime>(observer.ActualRuntimeForSNAPIRT);
			testResultsData.ReportWindowTime = observer.ApiDataReportWindow;
			testResultsData.SyntheticLocationId = observer.ApiDataSyntheticLocationId;
			testResultsData.TotalTimeMSec = apiMetric.LoadTimeMSecNormalizedFull;

			Results results = new Results();
			results.MonitorTypeValue = SyntheticNodeRealTimeApiDataObserver.ApiMonitorType;
			results.Timestamp = observer.LastPushAttemptTimestampUtc;
			results.TestId = observer.ApiDataTestId;
			results.ResultsData = testResultsData;

			// Alerts are evaluated only when the observer carries alert group items. A temporary
			// test object carries them and the API monitor type into CheckAlerts.
			if (0 < observer.CountApiAlertGroupItems)
			{
				SyntheticNodeTest alertTest = new SyntheticNodeTest();
				AvailableMonitorType monitorType = SyntheticNodeRealTimeApiDataObserver.ApiMonitorType;
				alertTest.ListAlertGroupItems = observer.ListApiAlertGroupItems;
				alertTest.MonitorTypeBitFlags = SyntheticNodeUtility.ConvertMonitorTypeToMonitorTypeBitFlags(monitorType);

				testResultsData.CheckAlerts(alertTest, monitorType);
			}

			logServerResponseQueueJobPool.Enqueue(results);
		}

		#endregion

		/// <summary>
		/// Ignores both arguments and renders a fixed four-row table. The cache size shown is the
		/// current config value, which can differ from the MaxQueueSize set at construction.
		/// </summary>
		public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
		{
			HtmlWriter html = new HtmlWriter();

			MonitorFormat mf = MonitorFormat.Html;
			html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(mf, MonitorName));
			html.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(mf));

			html.TableKeyValueRecord("Max-Test-Results-Age-Sec", _maxResultsAgeSec);
			html.TableKeyValueRecord("Max-Test-Results-Cache-Size", _maxResultsCacheSize);
			html.TableKeyValueRecord("Count-Jobs", CountJobs);
			html.TableKeyValueRecord("Count-Queue", CountQueue);

			html.TableEnd().BodyEndHtmlEnd();

			return html.ToString();
		}

		#region QueueJobPool<T> implementation

		/// <summary>
		/// Rotates through the queue. For example, with [A not ready, B ready], A is re-enqueued
		/// and remembered, then B is returned, leaving [A]. With [A, C] both not ready, A and C are
		/// re-enqueued, A comes round again and is re-enqueued before the loop stops, and the call
		/// returns null with the queue as [C, A].
		/// </summary>
		public override SyntheticNodeRealTimeApiDataObserver Dequeue()
		{
			SyntheticNodeRealTimeApiDataObserver ret = null;
			SyntheticNodeRealTimeApiDataObserver item = null;
			SyntheticNodeRealTimeApiDataObserver itemFirst = null;

			// One timestamp is used for the whole pass, so every item is judged against the same
			// moment.
			DateTime utcNow = DateTime.UtcNow;

			while (true)
			{
				item = base.Dequeue();
				if (null == item)
				{
					// nothing to dequeue

					break;
				}

				// This check also posts a dropped, unposted item to the log server, so giving up
				// on the API post still leaves a record there.
				if (IsReadyForRemoval(utcNow, item))
				{
					// handle removing attempts to contact a bad clearlayer link:
					// do this by dropping results that are too old and too many attempts

					// drop this one and look for the next one to process

					continue;
				}

				if (IsReadyForPushAttempt(utcNow, item))
				{
					// we're ready to try [to contact a clearlayer link]

					ret = item;

					// never had timestamps before: set timestamps
					ret.IncrementAttempts(utcNow);
					break;
				}

				// re-enqueue this one: it needs to wait for later processing
				Enqueue(item, false);
				// The check comes after the re-enqueue, so the first deferred item is put back
				// before the loop ends and nothing is lost.
				if (null == itemFirst)
				{
					// this is the first re-enqueued item we've encountered
					itemFirst = item;
				}
				else if (itemFirst == item)
				{
					// we've crawled all the jobs

					break;
				}
			}

			return ret;
		}

		/// <summary>
		/// Expired ok-URL entries are cleared before the base processing runs each time DoWork is
		/// called.
		/// </summary>
		protected override void DoWork()
		{
			this.CleanOldOkUrls();

			base.DoWork();
		}

		#endregion

		/// <summary>
		/// Returns false without queueing when the test has no real-time API URL or the API is
		/// disabled. The observer captures the configuration data current at enqueue time.
		/// </summary>
		public bool Enqueue(Results results, SyntheticNodeTest test)
		{
			bool ret = false;

			if (test.HasApiPostUrlRealTime && !_disableApi)
			{
				// initialize the results observer
				SyntheticNodeRealTimeApiDataObserver observer = new SyntheticNodeRealTimeApiDataObserver();
				observer.Update(results, test, SyntheticNodeConfigurationJob.ConfigurationDataCurrent);

				ret = Enqueue(observer);
			}

			return ret;
		}

		/// <summary>
		/// Success, or any outcome in test mode, posts to the log server and does not re-enqueue.
		/// On failure, an item past its age or attempt limit is posted by the removal check and
		/// dropped. Any other failed item is re-enqueued, and it may be posted early for alerting.
		/// In every case, the URL tables are updated with the item's last push attempt time.
		/// </summary>
		internal void UpdateStatus(SyntheticNodeRealTimeApiDataObserver item, bool isSuccess)
		{
			string url = item.Url;
			DateTime lastPushAttemptTimestampUtc = item.LastPushAttemptTimestampUtc;
			
			DivisionUrlTimestampCounters divisionUrlTimestampCounters;
			int divisionId = item.ApiDataDivisionId;
			byte countPushAttemptsBeforeAlert = item.CountPushAttemptsBeforeAlert;
			ILogger log = this.Log;

			if (isSuccess || BaseJob.IsInTestMode)
			{
				PostApiRealTimeSummaryToLogServer(item);
			}
			else if(!IsReadyForRemoval(lastPushAttemptTimestampUtc, item))
			{
				// make sure the value is right..

				if(FeederDivision.ApiPostUrlRealTimeNumOfAttemptsBeforeAlertLimits.Min > countPushAttemptsBeforeAlert ||
					FeederDivision.ApiPostUrlRealTimeNumOfAttemptsBeforeAlertLimits.Max < countPushAttemptsBeforeAlert)
				{
					// A division value outside FeederDivision's allowed range falls back to the
					// configured minimum (default 3). With 3, the item is posted once
					// CountPushAttempts reaches 3.
					countPushAttemptsBeforeAlert = _minAttemptsToPostToLogServer;
				}

				// in case attempts went over the minimum attempts before alerting, post results to log server
				if (!item.IsAlreadyPosted && countPushAttemptsBeforeAlert <= item.CountPushAttempts)
				{
					PostApiRealTimeSummaryToLogServer(item);
					if (null != log)
					{
						log.Info(string.Format("ApiRealTimeSummaryQueueJobPool.UpdateStatus(Post Api-Real-Time-Summary to log server after {0} attempts for alerting purpose due to post failure), div_id={1}, id={2}, m={3}, url={4}, last_push_attempt_time_stamp_utc={5}, count_push_attempts={6}", countPushAttemptsBeforeAlert, divisionId, item.ApiDataTestId, item.ApiDataMonitorType, url, DateTimeUtility.GetString(lastPushAttemptTimestampUtc, DateTimeUtility.Format.Detail), item.CountPushAttempts));
					}
				}

				base.Enqueue(item, false);
			}

			// Uses the same lock as the readiness checks, so Dequeue never reads a URL table that
			// is half updated.
			lock (_lockObject)
			{
				TryGetDivisionUrlTimestampCounters(divisionId, out divisionUrlTimestampCounters);

				divisionUrlTimestampCounters.UpdateStatus(url, isSuccess, lastPushAttemptTimestampUtc);
			}
		}

		/// <summary>
		/// Combines the item's own age and attempt limits with the configured maximums. The post to
		/// the log server runs after the lock is released.
		/// </summary>
		private static bool IsReadyForRemoval(DateTime utcNow, SyntheticNodeRealTimeApiDataObserver item)
		{
			bool ret;
			bool isAlreadyPosted;
			bool isReadyForPostToLogServer;

			lock (_lockObject)
			{
				ret = item.IsReadyForRemoval(utcNow, _maxResultsAgeSec, _maxAttempts);
				isAlreadyPosted = item.IsAlreadyPosted;

				isReadyForPostToLogServer = ret && !isAlreadyPosted;
			}

			if (isReadyForPostToLogServer)
			{
				PostApiRealTimeSummaryToLogServer(item);
			}

			return ret;
		}

		/// <summary>
		/// The timer's start time serves as "now". Its Counter counts the divisions that lost at
		/// least one entry, and countToRemove totals the URLs removed, which is logged only when
		/// something was removed.
		/// </summary>
		private void CleanOldOkUrls()
		{
			LoggerTimer loadTimeLogger = new LoggerTimer(Log);
			DateTime utcNow = loadTimeLogger.UtcStartTime;

			DivisionUrlTimestampCounters divisionUrlTimestampCounters;

			List<string> listKeysToRemove = new List<string>();

			int countToRemove = 0;
			lock (_lockObject)
			{
				foreach (KeyValuePair<int, DivisionUrlTimestampCounters> kvp in _divisionUrlTimestampCounters)
				{
					divisionUrlTimestampCounters = kvp.Value;
					if(divisionUrlTimestampCounters.CleanOldOkUrls(utcNow, ref countToRemove))
					{
						++loadTimeLogger.Counter;
					}
				}
			}

			if (0 < loadTimeLogger.Counter)
			{
				loadTimeLogger.Suffix = string.Format(CultureInfo.InvariantCulture, "old-ok-urls-cleaned={0}", countToRemove);

				loadTimeLogger.Stop();
			}
		}

		/// <summary>
		/// An item with a null or empty URL is never ready. Dequeue keeps re-enqueuing it until the
		/// removal check drops it.
		/// </summary>
		private bool IsReadyForPushAttempt(DateTime utcNow, SyntheticNodeRealTimeApiDataObserver item)
		{
			bool ret = false;

			string url = item.Url;
			if (!string.IsNullOrEmpty(url))
			{
				int divisionId = item.ApiDataDivisionId;

				DivisionUrlTimestampCounters divisionUrlTimestampCounters;

				lock (_lockObject)
				{
					TryGetDivisionUrlTimestampCounters(divisionId, out divisionUrlTimestampCounters);

					ret = divisionUrlTimestampCounters.IsReadyForPushAttempt(utcNow, url, item);
				}
			}

			return ret;
		}

		/// <summary>
		/// Always yields a non-null entry, adding a new one on a miss. Callers must hold
		/// _lockObject because the dictionary is shared across threads.
		/// </summary>
		private void TryGetDivisionUrlTimestampCounters(int divisionId, out DivisionUrlTimestampCounters divisionUrlTimestampCounters)
		{
			if(!_divisionUrlTimestampCounters.TryGetValue(divisionId, out divisionUrlTimestampCounters))
			{
				// not found: create a new one
				divisionUrlTimestampCounters = new DivisionUrlTimestampCounters(divisionId);
				_divisionUrlTimestampCounters.Add(divisionId, divisionUrlTimestampCounters);
			}
		}
	}
}
