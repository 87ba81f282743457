/*
 * Collects schedule-slippage counts per queue and synthetic location into time-ordered interval
 * buckets, sends alert and hourly status emails from them, and serves them as an HTML or JSON
 * monitor page. Other threads feed counts through AddSlippage, which under _lockList picks or
 * appends the bucket for the current run interval via GetMostRecentStats and trims the oldest
 * buckets. The worker thread's DoWork calls ReadWrite(false) every five minutes and runs
 * CheckForSlippageNotification, which snapshots buckets under the lock and emails them outside it.
 * Init must run once before Instance is used, and AddParameters wires configuration values into
 * static volatile fields that every path reads.
 */
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Net;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.DataObjects;
using MivoRia.Common.Core.Monitor;
using System;
using System.Text;
using MivoRia.Common.Core.Log;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces;
using System.Net.Mail;
using System.Globalization;
namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler {
	/// <summary>
	/// TestQueueSlippageNotificationJob is a singleton class that uses its own thread to periodically collect slippage data 
	/// on all test-queues and sending possibly sending an email-notification (if any slippage is detected).
	/// </summary>
	public class TestQueueSlippageNotificationJob : ListJob<TestQueueSlippageNotificationJobStats>, IMonitorQuery {
		#region Public Constants
		/// <summary>
		/// Passed to SingletonAlreadyInitializedException when Init is called a second time.
		/// </summary>
		public const string ClassName = "TestQueueSlippageNotificationJob";
		public const byte CurrentFileVersion = 1;
		/// <summary>
		/// Returned by MonitorName; GetMonitoringLink uses that property as the name in the query
		/// URLs it builds.
		/// </summary>
		public const string MonitorNameFixed = "test-queue-slippage-notification";
		#endregion

		#region Private Data Members
		private const string CacheFileName = "test_queue_slippage_notification_job_cache.dat.gz"; // assumes that DirectoryCache is paired with this filename
		private const string EmailCacheFileName = "test_queue_slippage_notification_job_email_cache.dat.gz"; // assumes that DirectoryCache is paired with this filename

		// (Monitor) Parameters
		private const string MonitorParameterAggHour = "hour";
		/// <summary>
		/// Parameter keys are read from the monitor query dictionary by GetMonitorResults, and
		/// several are also written into URLs by GetJsonSlippageUrl and GetMonitoringLink, so
		/// renaming one changes both sides.
		/// </summary>
		private const string MonitorParameterFormatJson = "json";
		private const string MonitorParameterStart = "start";
		private const string MonitorParameterEnd = "end";
		private const string MonitorParameterViewSingleTable = "singletable";
		private const string MonitorParameterHideTestIds = "hide";
		private const string MonitorParameterIndex = "index";
		private const string MonitorParameterMonitorSetId = "m";
		private const string MonitorParameterSyntheticLocationId = "n";
		private const string MonitorParameterRequestSlippageOnly = "reqslippageonly";

		// Parameters that can be configured by user-settable config-file (got at runtime)
		private const string ParameterEmailFrom = "TestQueueSlippageNotificationEmailFrom";
		private const string ParameterEmailFromDefault = "status@alerts.example";
		private const string ParameterEmailFromDescription = "Specifies the email-address from which to send the latest set of schedule-server slippage information (provided there is any slippage).";
		private const string ParameterEmailTo = "TestQueueSlippageNotificationEmailTo";
		private static readonly string[] ParameterEmailToDefault = null;
		private const string ParameterEmailToDescription = "Specifies the email-address(es) in which to send the latest set of schedule-server slippage information (provided there is any slippage).";
		private const string ParameterRunFreq5MinuteInterval = "TestQueueSlippageNotificationRunFreq5MinuteInterval";
		/// <summary>
		/// The setter of RunFreq5MinuteInterval narrows the accepted values further to 1, 2, 3, 4,
		/// 6 and 12.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterRunFreq5MinuteIntervalLimts = new ConfigParameterIntegerLimits(1, 1, 12);
		private const string ParameterRunFreq5MinuteIntervalDescription = "Specifies the #-of-5-minute-intervals for to collect & notify of any relevant test-queue-slippage.\r\nValid values are 1, 2, 3, 4, 6, and 12.";
		private const string ParameterWaitSecBetweenAlerts = "TestQueueSlippageNotificationWaitSecBetweenAlerts";
		/// <summary>
		/// Compared against the seconds since the last alert in SendEmailAlert; it throttles only
		/// alerts, not hourly status emails.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterWaitSecBetweenAlertsLimits = new ConfigParameterIntegerLimits(900, 300, 10800);
		private const string ParameterWaitSecBetweenAlertsDescription = "Specifies the delay (in seconds) between consecutive alerts.";
		private const string ParameterMaxStats = "TestQueueSlippageNotificationMaxStats";
		private static readonly ConfigParameterIntegerLimits ParameterMaxStatsLimits = new ConfigParameterIntegerLimits(100, 50, 1000);
		private const string ParameterMaxStatsDescription = "Specifies the max-#-of-slippage-notification stats to keep cached.";
		private const string ParameterMaxTestIds = "TestQueueSlippageNotificationMaxTestIds";
		private static readonly ConfigParameterIntegerLimits ParameterMaxTestIdsLimits = new ConfigParameterIntegerLimits(10, 3, 100);
		private const string ParameterMaxTestIdsDescription = "Specifies the max-#-of-test-ids that had response slippage to cache.";
		private const string ParameterSuppressEmail = "TestQueueSlippageNotificationSuppressEmail";
		private const string ParameterSuppressEmailDescription = "If set, then no slippage email notifications will be sent.";
		private const string ParameterThreshold = "TestQueueSlippageThreshold";
		private static readonly ConfigParameterIntegerLimits ParameterThresholdLimits = new ConfigParameterIntegerLimits(10, 1, 10000);
		private const string ParameterThresholdDescription = "Specifies the min-#-of-slippage (request or response, for a particular queue) to cause a notification to get sent.";
		private const string ParameterThresholdPercentage = "TestQueueSlippageThresholdPercentage";
		private static readonly ConfigParameterIntegerLimits ParameterThresholdPercentageLimits = new ConfigParameterIntegerLimits(5, 0, 50);
		private const string ParameterThresholdPercentageDescription = "Specifies the min-%-of-slippage (request or response, for a particular queue) to cause a notification to get sent.";
		private const string ParameterThresholdTotal = "TestQueueSlippageThresholdTotal";
		private static readonly ConfigParameterIntegerLimits ParameterThresholdTotalLimits = new ConfigParameterIntegerLimits(50, 1, 10000);
		private const string ParameterThresholdTotalDescription = "Specifies the min-#-of-total-slippage (request or response, across all queues) to cause a notification to get sent.";
		private const string ParameterThresholdTotalPercentage = "TestQueueSlippageThresholdTotalPercentage";
		private static readonly ConfigParameterIntegerLimits ParameterThresholdTotalPercentageLimits = new ConfigParameterIntegerLimits(2, 0, 25);
		private const string ParameterThresholdTotalPercentageDescription = "Specifies the min-%-of-total-slippage (request or response, across all queues) to cause a notification to get sent.";

		// Private lock-objects of class and instance
		private static object _lockTestQueueSlippageNotification = new object();

		/// <summary>
		/// Set once inside Init under _lockTestQueueSlippageNotification and never cleared.
		/// </summary>
		private static TestQueueSlippageNotificationJob _instance; // singleton instance

		// WorkerThread-only access
		private DateTime _utcNow;
		/// <summary>
		/// CheckForSlippageNotification shifts the current interval into the previous one on each
		/// call and returns early while they are equal, so the notification logic runs only once
		/// per run interval.
		/// </summary>
		private DateTime _utcIntervalCurrent;
		private DateTime _utcIntervalPrevious;
		/// <summary>
		/// Start of the hour for which the last status email was prepared; it starts at
		/// DateTime.MinValue, so the first new run interval always prepares a status email.
		/// </summary>
		private DateTime _utcIntervalNotificationPrevious;
		/// <summary>
		/// DateTime.MinValue means no alert is being throttled; SendEmailAlert sets it when an
		/// alert goes out and CheckForSlippageNotification resets it once slippage is no longer
		/// over threshold.
		/// </summary>
		private DateTime _utcLastAlert;
		/// <summary>
		/// Starts at DateTime.MinValue, so DoWork calls ReadWrite on its first pass and then
		/// whenever five minutes have passed since this time.
		/// </summary>
		private DateTime _utcLastSerialization;

		// Parameter-interdependent, but initially set as implemented...
		private EmailJobPool _emailJobPool = null;
		/// <summary>
		/// Percentage of the list removed by GetMostRecentStats once the list reaches _maxStats.
		/// </summary>
		private int _maxReductionPercentage;

		// các config param
		private static volatile int _runFreq5MinuteInterval = ParameterRunFreq5MinuteIntervalLimts.DefaultInt;
		private static volatile int _waitSecBetweenAlerts = ParameterWaitSecBetweenAlertsLimits.DefaultInt;
		private static volatile int _maxStats = ParameterMaxStatsLimits.DefaultInt;
		private static volatile int _maxTestIds = ParameterMaxTestIdsLimits.DefaultInt;
		private static volatile bool _suppressEmail = false;
		private static volatile int _threshold = ParameterThresholdLimits.DefaultInt;
		private static volatile int _thresholdPercentage = ParameterThresholdPercentageLimits.DefaultInt;
		private static volatile int _thresholdTotal = ParameterThresholdTotalLimits.DefaultInt;
		private static volatile int _thresholdTotalPercentage = ParameterThresholdTotalPercentageLimits.DefaultInt;
		private static volatile string _emailFrom = ParameterEmailFromDefault;
		/// <summary>
		/// A null list makes SendEmailStatus and SendEmailAlert return without sending anything, so
		/// no email goes out until recipients are configured.
		/// </summary>
		private static volatile string[] _emailTo = ParameterEmailToDefault;
		#endregion

		#region Class Properties
		/// <summary>
		/// Gets the singleton-instance of the TestQueueSlippageNotificationJob.  It must first have been Init'd.
		/// </summary>
		public static TestQueueSlippageNotificationJob Instance {
			// Null until Init has run.
			get {
				return _instance;
			}
		}

		/// <summary>
		/// Gets or sets the run-frequency (must be a valid choice in ParameterRunFreq5MinuteIntervalLimts).
		/// </summary>
		public static int RunFreq5MinuteInterval {
			get {
				return _runFreq5MinuteInterval;
			}
			// Only divisors of 12 are accepted, so intervals of value × 5 minutes tile an hour
			// evenly; for example 5 would give 25-minute slots at :00, :25 and :50 with a short
			// last slot, so it falls back to the default instead.
			set {
				switch (value) {
					case 1:
					case 2:
					case 3:
					case 4:
					case 6:
					case 12:
						_runFreq5MinuteInterval = value;
						break;
					default:
						_runFreq5MinuteInterval = ParameterRunFreq5MinuteIntervalLimts.DefaultInt;
						break;
				}
			}
		}

		/// <summary>
		/// Gets the max-#-of-test-ids.
		/// </summary>
		public static int MaxTestIds {
			get {
				return _maxTestIds;
			}
		}
		/// <summary>
		/// Gets the Monitor Name
		/// </summary>
		public string MonitorName {
			get {
				return MonitorNameFixed;
			}
		}

		/// <summary>
		/// Gets the Monitor Description
		/// </summary>
		public string MonitorDescription {
			get {
				return "Displays the slippage-notification stats via the recency parameter 'index'." +
					"<br/>Use the parameter 'm' to limit the search to a specific monitor-type-group (0=SNB, 2=SNO, 3=SNE, 9=TRACERT, 10=DNSTRACE)." +
					"<br/>Use the parameter 'n' to limit the search to a specific synthetic-location." +
					"<br/>Use the parameter 'hide=1' to hide the limited set of test-Ids that had response slippage." +
					"<br/>Use the parameter 'start' to limit the search to a particular start date (inclusive, fmt=YYYYMMDDHHMI)." +
					"<br/>Use the parameter 'end' to limit the search to a particular end date (inclusive, fmt=YYYYMMDDHHMI)." +
					"<br/>Use the parameter 'hour=1' to aggregate the date limited results by hour." +
					"<br/>Use the parameter 'reqslippageonly=1' to return records where only total request slippage is found." +
					"<br/>Use the parameter 'json=1' to return the results in a JSON dictionary." +
					"<br/>Use the parameter 'singletable=1' to hide the summary table and show the results in a single table. This must be used with the 'start' or 'end' parameters.";
			}
		}
		#endregion

		#region Private Constructors
		/// <summary>
		/// Initialize a new instance of this class.
		/// </summary>
		protected TestQueueSlippageNotificationJob() : base(1, CacheFileName, FileUtility.DirectoryCache, _maxStats) {
			// Read once here; GetMostRecentStats uses this copy, while the list-size limit it
			// compares against is the live _maxStats field.
			_maxReductionPercentage = MaxListSizeReductionPercentage;
		}
		#endregion

		#region Public Class Methods
		/// <summary>
		/// Creates the singleton and registers it with MonitorQuerySingleton while holding the
		/// class lock, so a concurrent or later second call waits and then gets
		/// SingletonAlreadyInitializedException instead of a second instance;
		/// MonitorQuerySingleton.Instance must already exist before this is called.
		/// </summary>
		public static TestQueueSlippageNotificationJob Init() {
			lock (_lockTestQueueSlippageNotification) {
				if (_instance == null) {
					_instance = new TestQueueSlippageNotificationJob();
					// Add to query only when monitor query singleton has been instantiated--do NOT instantiate it here!
					MonitorQuerySingleton.Instance.Add(_instance);
				} else {
					throw new SingletonAlreadyInitializedException(ClassName);
				}
			}

			return _instance;
		}
		/// <summary>
		/// Gets the TestQueueSlippageNotificationJob configuration parameters into the format used by HawkMonitorJobDataContract.
		/// </summary>
		/// <param name="parameters">a container that holds the configuration parameters</param>
		public static void AddParameters(ConfigParameterContainer parameters) {
			// Registers eleven parameters, each with an OnSetValue handler that copies the new
			// value into the matching static field; the single param variable is reused, and each
			// object is added to the container before it is replaced.
			ConfigParameter param = null;

			param = new ConfigParameter(ParameterEmailFrom, ParameterEmailFromDescription, ParameterEmailFromDefault, ConfigParameter.ExtraConditions.DuringConstruction);
			param.OnSetValue += new EventHandler(param_OnSetValueEmailFrom);
			parameters.Add(param);

			// Email recipients are a string array whose default is null, which keeps the email
			// senders inactive until a value is set.
			param = new ConfigParameter(ParameterEmailTo, ParameterEmailToDescription, ParameterEmailToDefault, ConfigParameter.ParameterType.StringArray, ConfigParameter.InputTypes.Text, ConfigParameter.ExtraConditions.DuringConstruction, null);
			param.OnSetValue += new EventHandler(param_OnSetValueEmailTo);
			parameters.Add(param);

			// Its handler goes through the RunFreq5MinuteInterval property, so values within the
			// integer limits but not dividing 12 are replaced by the default.
			param = new ConfigParameter(ParameterRunFreq5MinuteInterval, ParameterRunFreq5MinuteIntervalDescription, ParameterRunFreq5MinuteIntervalLimts);
			param.OnSetValue += new EventHandler(param_OnSetValueRunFreq5MinuteInterval);
			parameters.Add(param);

			param = new ConfigParameter(ParameterMaxStats, ParameterMaxStatsDescription, ParameterMaxStatsLimits);
			param.OnSetValue += new EventHandler(param_OnSetValueMaxStats);
			parameters.Add(param);

			param = new ConfigParameter(ParameterMaxTestIds, ParameterMaxTestIdsDescription, ParameterMaxTestIdsLimits);
			param.OnSetValue += new EventHandler(param_OnSetValueMaxTestIds);
			parameters.Add(param);

			param = new ConfigParameter(ParameterSuppressEmail, ParameterSuppressEmailDescription, false);
			param.OnSetValue += new EventHandler(param_OnSetValueSuppressEmail);
			parameters.Add(param);

			param = new ConfigParameter(ParameterThreshold, ParameterThresholdDescription, ParameterThresholdLimits);
			param.OnSetValue += new EventHandler(param_OnSetValueThreshold);
			parameters.Add(param);

			param = new ConfigParameter(ParameterThresholdPercentage, ParameterThresholdPercentageDescription, ParameterThresholdPercentageLimits);
			param.OnSetValue += new EventHandler(param_OnSetValueThresholdPercentage);
			parameters.Add(param);

			param = new ConfigParameter(ParameterThresholdTotal, ParameterThresholdTotalDescription, ParameterThresholdTotalLimits);
			param.OnSetValue += new EventHandler(param_OnSetValueThresholdTotal);
			parameters.Add(param);

			param = new ConfigParameter(ParameterThresholdTotalPercentage, ParameterThresholdTotalPercentageDescription, ParameterThresholdTotalPercentageLimits);
			param.OnSetValue += new EventHandler(param_OnSetValueThresholdTotalPercentage);
			parameters.Add(param);

			param = new ConfigParameter(ParameterWaitSecBetweenAlerts, ParameterWaitSecBetweenAlertsDescription, ParameterWaitSecBetweenAlertsLimits);
			param.OnSetValue += new EventHandler(param_OnSetValueWaitSecBetweenAlerts);
			parameters.Add(param);
		}


		/// <summary>
		/// Truncates to the hour, then floors the minutes to a multiple of the run frequency × 5;
		/// for example 10:37 with frequency 3 (15 minutes) gives 37 − 37 % 15 = 30, so 10:30, while
		/// frequency 12 leaves just the hour, 10:00. Seconds are always dropped.
		/// </summary>
		public static DateTime GetCurrentInterval(DateTime utcNow) {
			DateTime utcInterval = utcNow.Date.AddHours(utcNow.Hour); // convert to date+hh

			// Reads the live static frequency, so changing the setting moves interval boundaries
			// for every later bucket and notification check.
			if (_runFreq5MinuteInterval < 12)
				utcInterval = utcInterval.AddMinutes(utcNow.Minute - (utcNow.Minute % (_runFreq5MinuteInterval * 5))); // 5-minute increments

			return utcInterval;
		}

		/// <summary>
		/// Builds a pipe-separated parameter string of start, end, hour and json for this monitor,
		/// which GetMonitorResults parses back.
		/// </summary>
		public static string GetJsonSlippageUrl(string urlPrefix, DateTime utcNow, bool byHour, int additionalPeriodsToLookback) {
			DateTime utcStart;

			if (byHour) {
				// Lookback is clamped to 1..24 hours and counted from the start of the current
				// hour; at 01:20 with 3 the start becomes 22:00 of the previous day because
				// AddHours accepts the negative offset.
				int hoursAgo = Math.Max(1, Math.Min(24, additionalPeriodsToLookback));
				utcStart = utcNow.Date.AddHours(utcNow.Hour - hoursAgo);
			} else {
				// Here the lookback is a count of minutes clamped to 5..60, not of five-minute
				// periods; at 10:37:12 with 10 the start becomes 10:27:00.
				int fiveMinutesAgo = Math.Max(5, Math.Min(60, additionalPeriodsToLookback));
				utcStart = utcNow.Date.AddHours(utcNow.Hour).AddMinutes(utcNow.Minute - fiveMinutesAgo);
			}

			// The end is utcNow unrounded, and the hour value is 0 or 1; GetMonitorResults
			// aggregates only when it is exactly "1".
			string jsonUrl = string.Format(CultureInfo.InvariantCulture, "{0}{1}={2}|{3}={4}|{5}={6}|{7}=1", urlPrefix, MonitorParameterStart, DateTimeUtility.GetString(utcStart, DateTimeUtility.Format.yyyyMMddHHmmss),
				MonitorParameterEnd, DateTimeUtility.GetString(utcNow, DateTimeUtility.Format.yyyyMMddHHmmss), MonitorParameterAggHour, (byHour ? 1 : 0), MonitorParameterFormatJson);

			return jsonUrl;
		}
		#endregion

		#region Private Class EventHandlers
		private static void param_OnSetValueSuppressEmail(object sender, EventArgs e) {
			_suppressEmail = ((ConfigParameter)sender).ValueBool;
		}
		private static void param_OnSetValueEmailFrom(object sender, EventArgs e) {
			_emailFrom = ((ConfigParameter)sender).ValueString;
		}
		private static void param_OnSetValueEmailTo(object sender, EventArgs e) {
			_emailTo = ((ConfigParameter)sender).ValueStringArray;
		}
		/// <summary>
		/// Goes through the property setter rather than the field so the divisor check applies.
		/// </summary>
		private static void param_OnSetValueRunFreq5MinuteInterval(object sender, EventArgs e) {
			RunFreq5MinuteInterval = ((ConfigParameter)sender).ValueInt;
		}
		private static void param_OnSetValueMaxStats(object sender, EventArgs e) {
			// Takes effect the next time GetMostRecentStats compares the list size against it.
			_maxStats = ((ConfigParameter)sender).ValueInt;
		}
		private static void param_OnSetValueMaxTestIds(object sender, EventArgs e) {
			_maxTestIds = ((ConfigParameter)sender).ValueInt;
		}
		private static void param_OnSetValueThresholdTotalPercentage(object sender, EventArgs e) {
			_thresholdTotalPercentage = ((ConfigParameter)sender).ValueInt;
		}
		private static void param_OnSetValueThresholdPercentage(object sender, EventArgs e) {
			_thresholdPercentage = ((ConfigParameter)sender).ValueInt;
		}
		private static void param_OnSetValueThresholdTotal(object sender, EventArgs e) {
			_thresholdTotal = ((ConfigParameter)sender).ValueInt;
		}
		private static void param_OnSetValueThreshold(object sender, EventArgs e) {
			_threshold = ((ConfigParameter)sender).ValueInt;
		}
		private static void param_OnSetValueWaitSecBetweenAlerts(object sender, EventArgs e) {
			_waitSecBetweenAlerts = ((ConfigParameter)sender).ValueInt;
		}
		#endregion

		#region Overridden Methods
		/// <summary>
		/// Does work (get executed in its thread loop). dll exception handled in base method ThreadEntryPoint()
		/// </summary>
		/// <returns>true to tell the thread that work has been done, false if no work was done.</returns>
		public override bool DoWork() {
			// Captured once per pass; CheckForSlippageNotification and the alert throttle in
			// SendEmailAlert both use this same instant.
			_utcNow = DateTime.UtcNow;
			bool firstIteration = IsFirstIteration;

			// While the feeder job exists and has not finished its first feed, the first pass is
			// deferred; IsFirstIteration stays true, so this check repeats on each pass.
			if (firstIteration && FeederSyntheticLocationJob.Instance != null) {
				if (!FeederSyntheticLocationJob.Instance.IsFirstFeedComplete) {
					// Shortens the run frequency to 20 seconds only if it still equals its
					// previous value, so repeated deferrals do not overwrite it again.
					if (RunFrequencySec == RunFrequencySecPrevious)
						RunFrequencySec = 20; // sooner than normal

					return false;
				} else if (RunFrequencySec != RunFrequencySecPrevious) {
					RunFrequencySec = RunFrequencySecPrevious;
				}
			}

			// ReadWrite(false) runs on the first pass and then at most once every five minutes of
			// worker time.
			if (firstIteration || (_utcNow - _utcLastSerialization).TotalMinutes >= 5) {
				ReadWrite(false);
				_utcLastSerialization = _utcNow;

				// Cleared only after the first ReadWrite, which also ends the feeder-wait check
				// above.
				if (firstIteration)
					IsFirstIteration = false;
			}

			// Called on every pass; it returns early unless a new run interval has begun.
			CheckForSlippageNotification();

			return true;
		}

		/// <summary>
		/// Parses the query parameters, selects either one cached bucket by recency index or all
		/// buckets within a date range, optionally merges them by hour, then renders an HTML page
		/// or a JSON document.
		/// </summary>
		public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext) {
			HtmlWriter h = new HtmlWriter();
			MonitorFormat monitorFormat = MonitorFormat.HTML;

			#region Parse URL Parameters
			bool aggregateByHour = false;
			bool formatAsJson = false;
			bool hasParamStartDate = false;
			bool hasParamEndDate = false;
			bool hideTestIds = false;
			bool showAsSingleTable = false;
			bool slippageRequestOnly = false;
			int i;
			byte? monitorSetId = null;
			DateTime utcParamEndDate = DateTime.MinValue;
			DateTime utcParamStartDate = DateTime.MinValue;
			DateTime utc;
			Func<TestQueueSlippageNotificationJobStatsItem, bool> qualifierFunc = null;
			// Snapshot of the cached bucket count; the date-range path re-reads it under the lock
			// before scanning.
			int listCount = Count; // this global property is thread-safe
			int listStatCount = 0;
			int getIndex = 0;
			List<TestQueueSlippageNotificationJobStats> listJobStats = null;
			TestQueueSlippageNotificationJobStats oneJobStats = null;
			short? syntheticLocationId = null;
			string firstValue;
			StringBuilder sbExtra = null;

			if (parameters != null) {
				// Only 1..listCount−1 is accepted; anything else, including 0, leaves the index at
				// 0, which selects the newest bucket.
				if (parameters.TryGetValue(MonitorParameterIndex, out firstValue) && int.TryParse(firstValue, out i)) {
					if (0 < i && i < listCount)
						getIndex = i;
				}

				// Kept to 1..32767 so the cast to short cannot overflow.
				if (parameters.TryGetValue(MonitorParameterSyntheticLocationId, out firstValue) && int.TryParse(firstValue, out i) && i > 0 && i <= 32767)
					syntheticLocationId = (short)i;

				if (parameters.TryGetValue(MonitorParameterMonitorSetId, out firstValue) && int.TryParse(firstValue, out i) && i >= 0)
					monitorSetId = (byte)i;

				// Dates and hour aggregation are parsed only without an index, so an index wins
				// over a date range.
				if (getIndex == 0) {
					if (parameters.TryGetValue(MonitorParameterStart, out firstValue)) {
						// A result equal to DateTime.MinValue is treated as no start date.
						utcParamStartDate = DateTimeUtility.ConvertStringToDateTimeUtc(firstValue, false);
						hasParamStartDate = !utcParamStartDate.Equals(DateTime.MinValue);
					}

					if (parameters.TryGetValue(MonitorParameterEnd, out firstValue)) {
						utcParamEndDate = DateTimeUtility.ConvertStringToDateTimeUtc(firstValue, false);
						hasParamEndDate = !utcParamEndDate.Equals(DateTime.MinValue);
					}

					if (parameters.TryGetValue(MonitorParameterAggHour, out firstValue) && string.Equals(firstValue, "1")) {
						// The start is floored to its hour so the first hourly bucket is complete;
						// 10:37 becomes 10:00.
						aggregateByHour = true;
						if (hasParamStartDate)
							utcParamStartDate = utcParamStartDate.Date.AddHours(utcParamStartDate.Hour);
					}
				}

				if (parameters.TryGetValue(MonitorParameterFormatJson, out firstValue) && string.Equals(firstValue, "1")) {
					formatAsJson = true;
				}

				hideTestIds = (parameters.TryGetValue(MonitorParameterHideTestIds, out firstValue) && string.Equals(firstValue, "1"));
				showAsSingleTable = (parameters.TryGetValue(MonitorParameterViewSingleTable, out firstValue) && string.Equals(firstValue, "1"));
				slippageRequestOnly = (parameters.TryGetValue(MonitorParameterRequestSlippageOnly, out firstValue) && string.Equals(firstValue, "1"));

				// The filter is later passed to GetMonitorContent and Write so only items with
				// request slippage alone are shown.
				if (slippageRequestOnly)
					qualifierFunc = x => x.HasSlippageRequestOnly;
			}

			// Summarize the applied parameters for the title
			if (!formatAsJson && (syntheticLocationId != null || monitorSetId != null || getIndex > 0 || hideTestIds || hasParamStartDate || hasParamEndDate || slippageRequestOnly)) {
				// The title suffix is built only for HTML, as ":key=value,key=value"; a comma is
				// added only once the builder holds more than the leading colon.
				sbExtra = new StringBuilder();
				sbExtra.Append(":");

				if (monitorSetId != null)
					sbExtra.AppendFormat(CultureInfo.InvariantCulture, "{0}monitor={1}", (sbExtra.Length > 1 ? "," : string.Empty), monitorSetId.Value);

				if (syntheticLocationId != null)
					sbExtra.AppendFormat(CultureInfo.InvariantCulture, "{0}location={1}", (sbExtra.Length > 1 ? "," : string.Empty), syntheticLocationId.Value);

				if (getIndex > 0)
					sbExtra.AppendFormat(CultureInfo.InvariantCulture, "{0}index={1}", (sbExtra.Length > 1 ? "," : string.Empty), getIndex);

				if (hideTestIds)
					sbExtra.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}=1", (sbExtra.Length > 1 ? "," : string.Empty), MonitorParameterHideTestIds);

				if (hasParamStartDate)
					sbExtra.AppendFormat(CultureInfo.InvariantCulture, "{0}start={1}", (sbExtra.Length > 1 ? "," : string.Empty), DateTimeUtility.GetString(utcParamStartDate, DateTimeUtility.Format.yyyyMMddHHmm));

				if (hasParamEndDate)
					sbExtra.AppendFormat(CultureInfo.InvariantCulture, "{0}end={1}", (sbExtra.Length > 1 ? "," : string.Empty), DateTimeUtility.GetString(utcParamEndDate, DateTimeUtility.Format.yyyyMMddHHmm));

				if (aggregateByHour && (hasParamStartDate || hasParamEndDate))
					sbExtra.AppendFormat(CultureInfo.InvariantCulture, "{0}hour=1", (sbExtra.Length > 1 ? "," : string.Empty));

				if (slippageRequestOnly)
					sbExtra.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}=1", (sbExtra.Length > 1 ? "," : string.Empty), MonitorParameterRequestSlippageOnly);

			// Sits inside the summary block, so singletable appears in the title only when another
			// listed parameter also started the suffix.
			if (showAsSingleTable) sbExtra.Append($"{(sbExtra.Length > 1 ? "," : string.Empty)}{MonitorParameterViewSingleTable}=1");
			}
			#endregion

			#region Generate the listJobStats to Process
			// If no dates are specified, just get one
			if (!hasParamStartDate && !hasParamEndDate) {
				// Recency index 0 maps to the last, newest entry; with 10 buckets and index 3 this
				// picks element 6.
				i = (listCount - 1) - getIndex;

				if (0 > i || i >= listCount)
					oneJobStats = null;
				else
					oneJobStats = this[i];
			} else {
				// A missing end means up to now.
				if (!hasParamEndDate)
					utcParamEndDate = DateTime.UtcNow;

				if (listCount > 0) {
					// The scan runs newest to oldest and stops at the first bucket older than the
					// start, which is valid only while _listData stays in ascending time order.
					lock (_lockList) {
						listCount = _listData.Count;

						// List is a sorted by date; use that
						for (i = listCount - 1; i >= 0; i--) {
							TestQueueSlippageNotificationJobStats jobStats = _listData[i];
							utc = jobStats.TimeIntervalUtc;

							if (utcParamStartDate <= utc) {
								if (utcParamEndDate >= utc) {
									if (listJobStats == null)
										listJobStats = new List<TestQueueSlippageNotificationJobStats>();

									// A new stats object is built from each match, and the hour
									// aggregation below changes TimeIntervalUtc and merges entries
									// on those objects, not on the ones held in _listData.
									listJobStats.Add(new TestQueueSlippageNotificationJobStats(jobStats, false));
								}
							} else {
								break;
							}
						}
					}
				}

				listStatCount = (listJobStats == null ? 0 : listJobStats.Count);

				if (1 < listStatCount)
					listJobStats.Sort(); // descending

				// If Aggregating by Hour, alter TimeIntervalUtc to be consistent w.r.t. hour-granularity (i.e. minute, second, millisecond = 0),
				if (listStatCount > 0 && aggregateByHour) {
					TestQueueSlippageNotificationJobStats jobStatsAggregate = null;

					for (i = 0; i < listStatCount; i++) {
						TestQueueSlippageNotificationJobStats jobStats = listJobStats[i];
						utc = jobStats.TimeIntervalUtc;
						utc = utc.Date.AddHours(utc.Hour); // convert to date+hh

						if (jobStatsAggregate == null || jobStatsAggregate.TimeIntervalUtc < utc) {
							jobStats.TimeIntervalUtc = utc;
							jobStatsAggregate = jobStats;
						} else {
							jobStatsAggregate.Aggregate(jobStats);
							listJobStats.RemoveAt(i--);
							listStatCount--;
						}
					}
				}
			}
			#endregion

			#region Render listJobStats
			if (!formatAsJson) {
				h.Append(MonitorQuerySingleton.GetMonitorResultsTitle(monitorFormat, (sbExtra != null ? string.Format(CultureInfo.InvariantCulture, "{0}{1}", MonitorQuerySingleton.GetMonitorAnchor(this), sbExtra.ToString()) : MonitorQuerySingleton.GetMonitorAnchor(this))));
				h.Table();
				// Shows the total cached count, not the number of buckets matched.
				h.TableKeyValueRecord("Count", listCount.ToString("n0", CultureInfo.InvariantCulture));

				if (oneJobStats != null) {
					// Prev points to the next newer bucket (index − 1) and next to the older one,
					// each shown only if such a bucket exists.
					h.TableKeyValueRecord("Index", string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}",
						getIndex, (getIndex > 0 ? GetMonitoringLink("prev", getIndex - 1, monitorSetId, syntheticLocationId, hideTestIds, slippageRequestOnly) : string.Empty),
						(getIndex < listCount - 1 ? GetMonitoringLink("next", getIndex + 1, monitorSetId, syntheticLocationId, hideTestIds, slippageRequestOnly) : string.Empty)));

					// The link flips the request-slippage-only flag for the same index; its text
					// is the hide parameter's name while the filter is on and "show" while it is
					// off.
					h.TableKeyValueRecord("Request-Slippage-Only", GetMonitoringLink(slippageRequestOnly ? MonitorParameterHideTestIds : "show", getIndex, monitorSetId, syntheticLocationId, hideTestIds, !slippageRequestOnly));

					h.TableEnd();
					h.Hr();

					lock (_lockList) // render contents w.r.t. updates to jobStats contents
					{
						h.Append(oneJobStats.GetMonitorHeader(monitorFormat));
						h.Append(oneJobStats.GetMonitorContent(monitorFormat, false, !hideTestIds, syntheticLocationId, monitorSetId, out hideTestIds, true, false, qualifierFunc));
						h.Append(oneJobStats.GetMonitorFooter(monitorFormat));
					}
				} else if (listStatCount > 0) {
					h.TableEnd();

					// In single-table mode the header and footer come from the first bucket that
					// has any item; every bucket's rows go between them, and the footer is
					// appended once after the loop.
					bool hasShownHeaderContextForSingleTable = false;
					string hackFooter = null;

					for (i = 0; i < listStatCount; i++) {
						TestQueueSlippageNotificationJobStats jobStats = listJobStats[i];

						if (!showAsSingleTable) {
							h.Hr();
							h.Append(jobStats.GetMonitorHeader(monitorFormat));
						} else if (!hasShownHeaderContextForSingleTable) {
							// A bucket with no items yields null here, so the header is taken from
							// a later bucket instead.
							TestQueueSlippageNotificationJobStatsItem jobStatsItem = jobStats.DictionaryItems.Values.FirstOrDefault();

							// This hack doesn't work well if null TestQueueSlippageNotificationJobStatsItem comes back...
							if (jobStatsItem != null) {
								hasShownHeaderContextForSingleTable = true;

								h.Hr();
								h.Append(jobStatsItem.GetMonitorHeader(monitorFormat, false, showAsSingleTable));
								hackFooter = jobStatsItem.GetMonitorFooter(monitorFormat);
							}
						}

						h.Append(jobStats.GetMonitorContent(monitorFormat, false, false, syntheticLocationId, monitorSetId, out hideTestIds, true, showAsSingleTable, qualifierFunc));

						if (!showAsSingleTable)
							h.Append(jobStats.GetMonitorFooter(monitorFormat));
					}

					if (hackFooter != null)
						h.Append(hackFooter);
				} else {
					h.TableEnd();
				}

				h.BodyEndHtmlEnd();
			} else {
				// Json format
				JsonObject jsonObject;

				// JSON output is one object for an indexed bucket, an array for a date range, an
				// empty object when a range list is empty and JsonObject.Null when no range
				// matched.
				if (oneJobStats != null) {
					oneJobStats.Write(out jsonObject, qualifierFunc);
				} else if (listJobStats != null) {
					listStatCount = listJobStats.Count;

					if (listStatCount > 0) {
						List<JsonObject> jsonObjects = new List<JsonObject>(listCount);

						foreach (TestQueueSlippageNotificationJobStats jobStats in listJobStats) {
							jobStats.Write(out jsonObject, qualifierFunc);

							// Only keep intervals that have items
							if (jsonObject.DictionaryObject.TryGetValue("i", out JsonObject jsonItems) && (jsonItems.ArrayObject?.Count ?? 0) > 0)
								jsonObjects.Add(jsonObject);
						}

						jsonObject = new JsonObject(jsonObjects);
					} else {
						jsonObject = new JsonObject();
					}
				} else {
					jsonObject = JsonObject.Null;
				}

				h.Append(jsonObject.ToString());
				// The content type is set only for JSON; HTML output leaves the response context
				// unchanged.
				responseContext.SetContentType("application/json", "utf-8");
			}
			#endregion

			return h.ToString();
		}

		
		/// <summary>
		/// Blocks the base Add so entries arrive only through AddSlippage, where GetMostRecentStats
		/// chooses the interval bucket under _lockList.
		/// </summary>
		public override void Add(TestQueueSlippageNotificationJobStats item, bool doWrite) {
			throw new InvalidOperationException("Only the 'TestQueueSlippageNotificationJob' can add items to its cache.  Use the 'AddSlippage' method instead.");
		}

		protected override void Initialize() {
			// The email pool exists only after Initialize has run, and SendEmailStatus and
			// SendEmailAlert depend on it.
			_emailJobPool = new EmailJobPool(EmailUtility.Host, EmailUtility.Port, 1, EmailCacheFileName);
			_emailJobPool.Log = Log;
			_emailJobPool.Start();

			base.Initialize();
		}
		#endregion

		#region Add Slippage
		/// <summary>
		/// Counts of zero or less are ignored; otherwise the bucket is chosen and updated in one
		/// locked step, so a trim or new bucket cannot happen between them.
		/// </summary>
		public void AddSlippage(DateTime utcNow, byte queueMonitorTypeId, short syntheticLocationId, ScheduleSlippage slippage, long testId, int count = 1) {
			if (count > 0) {
				lock (_lockList) {
					TestQueueSlippageNotificationJobStats jobStats = GetMostRecentStats(utcNow);
					jobStats.AddSlippage(queueMonitorTypeId, syntheticLocationId, slippage, testId, count);
				}
			}
		}

		/// <summary>
		/// Each positive count is recorded under its ScheduleSlippage category and zero or negative
		/// counts are skipped; all five land in the same bucket because they share one lock and one
		/// GetMostRecentStats call.
		/// </summary>
		public void AddSlippage(DateTime utcNow, byte queueMonitorTypeId, short syntheticLocationId,
			int countOkSlippage, int countRequestSlippage, int countResponseRecoveredSlippage,
			int countResponseRetrySlippage, int countResponseSlippage, long testId) {
			lock (_lockList) {
				TestQueueSlippageNotificationJobStats jobStats = GetMostRecentStats(utcNow);

				if (countOkSlippage > 0)
					jobStats.AddSlippage(queueMonitorTypeId, syntheticLocationId, MivoRia.Hawk.Common.Interfaces.DataObjects.ScheduleSlippage.ExecutionsAtIntendedTimeInterval, testId, countOkSlippage);

				if (countRequestSlippage > 0)
					jobStats.AddSlippage(queueMonitorTypeId, syntheticLocationId, MivoRia.Hawk.Common.Interfaces.DataObjects.ScheduleSlippage.ExecutionsAfterIntendedTimeInterval, testId, countRequestSlippage);

				if (countResponseRecoveredSlippage > 0)
					jobStats.AddSlippage(queueMonitorTypeId, syntheticLocationId, MivoRia.Hawk.Common.Interfaces.DataObjects.ScheduleSlippage.ResponseExecutionsNotReceivedRecovered, testId, countResponseRecoveredSlippage);

				if (countResponseRetrySlippage > 0)
					jobStats.AddSlippage(queueMonitorTypeId, syntheticLocationId, MivoRia.Hawk.Common.Interfaces.DataObjects.ScheduleSlippage.ResponseExecutionsNotReceivedRetried, testId, countResponseRetrySlippage);

				if (countResponseSlippage > 0)
					jobStats.AddSlippage(queueMonitorTypeId, syntheticLocationId, MivoRia.Hawk.Common.Interfaces.DataObjects.ScheduleSlippage.ResponseExecutionsNotReceived, testId, countResponseSlippage);
			}
		}
		#endregion

		#region Private MonitorURL Helpers
		/// <summary>
		/// Produces a relative query link such as
		/// "./query?name=…&amp;parameters=index=2|m=0|n=7|hide=1", appending the m, n, hide and
		/// reqslippageonly parts only when set.
		/// </summary>
		private string GetMonitoringLink(string anchorText, int index, byte? monitorSetId, short? nodeId, bool hideTestIds, bool showRequestSlippageOnly) {
			return HtmlUtility.Anchor(string.Format(CultureInfo.InvariantCulture, "./query?name={0}&parameters={1}={2}{3}{4}{5}{6}", MonitorName, MonitorParameterIndex, index,
				(monitorSetId.HasValue ? string.Format(CultureInfo.InvariantCulture, "|{0}={1}", MonitorParameterMonitorSetId, monitorSetId.Value) : string.Empty),
				(nodeId.HasValue ? string.Format(CultureInfo.InvariantCulture, "|{0}={1}", MonitorParameterSyntheticLocationId, nodeId.Value) : string.Empty),
				(hideTestIds ? "|hide=1" : string.Empty), (showRequestSlippageOnly ? "|reqslippageonly=1" : string.Empty)), anchorText);
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// The caller must hold _lockList. The oldest buckets are trimmed first, then the newest
		/// bucket is reused unless the current interval is later, in which case a new bucket is
		/// appended; counts for a time older than the newest bucket therefore land in the newest
		/// bucket.
		/// </summary>
		private TestQueueSlippageNotificationJobStats GetMostRecentStats(DateTime utcNow) {
			DateTime utcInterval = GetCurrentInterval(utcNow);

			TestQueueSlippageNotificationJobStats jobStats = null;
			int count, reducedTotal;

			// Check the max-size equal to maxSize.  If code to here, we want to reduce.
			count = _listData.Count;

			if (count >= _maxStats) {
				// Removes at least one bucket; with 100 buckets and a reduction percentage of 10,
				// the oldest 10 are dropped.
				reducedTotal = Math.Max(1, (int)(((double)count * _maxReductionPercentage) / 100));
				_listData.RemoveRange(0, reducedTotal);

				count = _listData.Count;
			}

			if (0 < count)
				jobStats = _listData[count - 1];

			if (jobStats == null || utcInterval > jobStats.TimeIntervalUtc) {
				jobStats = new TestQueueSlippageNotificationJobStats(utcInterval, 0);
				_listData.Add(jobStats);
			}

			return jobStats;
		}


		/// <summary>
		/// Runs once per new run interval and decides whether the interval that just finished
		/// warrants an alert and whether a full hour is ready for a status email. Both snapshots
		/// are taken under _lockList and emailed after the lock is released. Suppressing email also
		/// stops the interval fields from advancing.
		/// </summary>
		private void CheckForSlippageNotification() {
			if (_suppressEmail)
				return;

			_utcIntervalPrevious = _utcIntervalCurrent;
			_utcIntervalCurrent = GetCurrentInterval(_utcNow);

			if (_utcIntervalCurrent.Equals(_utcIntervalPrevious)) // don't bother until we've reached a new run-interval...
				return;

			// With frequency 1 at 10:05:20: current 10:05, recent 10:00, emailUtcIntervalCurrent
			// 10:00, its hour 10:00, previous hour 09:00. If the last notified hour was 09:00, a
			// status email now covers entries from 09:00 up to but not including 10:00.
			DateTime emailUtcIntervalCurrent = _utcIntervalCurrent.AddMinutes(-5); // interval considered "recent"
			DateTime utcIntervalRecent = _utcIntervalCurrent.AddMinutes(-(5 * _runFreq5MinuteInterval)); // interval considered "recent"
			DateTime emailUtcIntervalCurrentHour = emailUtcIntervalCurrent.Date.AddHours(emailUtcIntervalCurrent.Hour); // interval considered the 'hour' for emailUtcIntervalCurrent
			DateTime emailUtcIntervalPreviousHour = emailUtcIntervalCurrentHour.AddHours(-1);
			bool sendAlert = false; // send alert if there is any/some queue-slippage
			bool sendStatus = !_utcIntervalNotificationPrevious.Equals(emailUtcIntervalCurrentHour); // send status if on next-hour since previous notification-interval (always need to do this up to the most recent completed hour)
			TestQueueSlippageNotificationJobStats jobStatsCurrent = null;
			TestQueueSlippageNotificationJobStats jobStatsRecent = null;
			List<TestQueueSlippageNotificationJobStats> jobStatsList = null;
			int countOkSlippageTotal, countRequestSlippageTotal, countResponseRecoveredSlippageTotal, countResponseRetrySlippageTotal, countResponseSlippageTotal, numOfItemsWithSlippage, count;

			lock (_lockList) {
				count = _listData.Count;

				// If list empty don't bother
				if (0 < count) {
					// The last entry may be the interval now in progress, because AddSlippage
					// creates it on demand, so the second-last entry is checked too.
					jobStatsCurrent = _listData[count - 1]; // last known complete-interval

					// If list doesn't have jobStats > 1 interval ago, then no alert
					if (jobStatsCurrent.TimeIntervalUtc.Equals(utcIntervalRecent)) {
						sendAlert = true;
					} else if (1 < count) {
						jobStatsCurrent = _listData[count - 2]; // most recent complete-interval

						if (jobStatsCurrent.TimeIntervalUtc.Equals(utcIntervalRecent))
							sendAlert = true;
					}

					if (sendAlert) {
						// Check if any threshold met
						numOfItemsWithSlippage = jobStatsCurrent.GetTotalSlippageStats(_threshold, _thresholdPercentage,
							out countOkSlippageTotal, out countRequestSlippageTotal, out countResponseRecoveredSlippageTotal,
							out countResponseRetrySlippageTotal, out countResponseSlippageTotal);

						// An alert is prepared when any single item passes the per-item
						// thresholds, or when ok plus request counts reach the total threshold and
						// the overall slippage percentage reaches the total percentage threshold.
						if (numOfItemsWithSlippage > 0 || (_thresholdTotal <= countOkSlippageTotal + countRequestSlippageTotal && _thresholdTotalPercentage <= TestQueueSlippageNotificationJobStatsItem.GetSlippagePercentage(countOkSlippageTotal, countRequestSlippageTotal, countResponseRetrySlippageTotal, countResponseSlippageTotal))) {
							// A new stats object is built while the lock is held, and
							// SendEmailAlert later renders that object outside the lock.
							jobStatsRecent = new TestQueueSlippageNotificationJobStats(jobStatsCurrent, true);
						}
					}

					// Get Hourly stats list if time to Send Email...
					if (sendStatus) {
						jobStatsList = new List<TestQueueSlippageNotificationJobStats>(12);
						// Recorded before the list is built, so this hour is not reported again
						// even if it turns out to have no entries.
						_utcIntervalNotificationPrevious = emailUtcIntervalCurrentHour;

						// Walks newest to oldest, keeps entries in the previous hour, and stops at
						// the first one older than it.
						for (int i = count - 1; i >= 0; i--) {
							jobStatsCurrent = _listData[i];

							if (jobStatsCurrent.TimeIntervalUtc >= emailUtcIntervalPreviousHour) {
								if (jobStatsCurrent.TimeIntervalUtc < emailUtcIntervalCurrentHour)
									jobStatsList.Add((i < (count - 1) ? jobStatsCurrent : new TestQueueSlippageNotificationJobStats(jobStatsCurrent, true)));
							} else {
								// No need to continue...
								break;
							}
						}
					}
				}
			}

			// Send Email only
			if (jobStatsRecent != null)
				SendEmailAlert(jobStatsRecent);
			else if (sendAlert) // i.e. no problem anymore, allow the next threshold-met to trigger alert
				_utcLastAlert = DateTime.MinValue;

			if (jobStatsList != null && jobStatsList.Count > 0)
				SendEmailStatus(emailUtcIntervalPreviousHour, jobStatsList);
		}

		/// <summary>
		/// Merges all of the hour's buckets into one stats object stamped with the given hour and
		/// emails it as HTML; when rendering reports hidden test ids, the same data is also
		/// attached as a CSV file. Recipients are joined with ";".
		/// </summary>
		private void SendEmailStatus(DateTime utcIntervalHour, List<TestQueueSlippageNotificationJobStats> listJobStats) {
			if (_emailTo == null)
				return;

			Logger logger = Log as Logger;

			string subject = logger.GetEmailSubject("INFO: ", "Node Slippage Details");
			HtmlWriter sbEmailBody = new HtmlWriter(1024);
			StringBuilder sbCsv = new StringBuilder(1024 * 64);
			int maxItemCount = 0;

			foreach (TestQueueSlippageNotificationJobStats jobStats in listJobStats) {
				int count = jobStats.CountItems;
				if (count > maxItemCount)
					maxItemCount = count;
			}

			// Starts empty at the hour being reported; each bucket of the hour is merged into it
			// below.
			TestQueueSlippageNotificationJobStats jobStatsAggregate = new TestQueueSlippageNotificationJobStats(utcIntervalHour, 1 + 2 * maxItemCount);

			foreach (TestQueueSlippageNotificationJobStats jobStats in listJobStats) {
				jobStatsAggregate.Aggregate(jobStats);
			}

			// Email
			MonitorFormat monitorFormat = MonitorFormat.HTML;
			sbEmailBody.HtmlBody();
			sbEmailBody.Append(jobStatsAggregate.GetMonitorHeader(monitorFormat));
			sbEmailBody.Append(jobStatsAggregate.GetMonitorContent(monitorFormat, true, false, null, null, out bool hideTestIds, false, false, null));
			sbEmailBody.BodyEndHtmlEnd();

			EmailMessage emailMessage = new EmailMessage(_emailFrom, string.Join(";", _emailTo), subject, sbEmailBody.ToString(), true);

			// if appropriate, email csv results
			if (hideTestIds) {
				monitorFormat = MonitorFormat.Text;
				sbCsv.Append(jobStatsAggregate.GetMonitorHeader(monitorFormat));
				sbCsv.Append(jobStatsAggregate.GetMonitorContent(monitorFormat, true, true, null, null, out hideTestIds, true, false, null));
				sbCsv.Append(jobStatsAggregate.GetMonitorFooter(monitorFormat));

				// The attachment name carries the reported hour in yyyyMMddHHmm form.
				emailMessage.AddAttachment(new EmailMessageAttachment(string.Format(CultureInfo.InvariantCulture, "scheduleserver_slippage_details_{0}.csv", DateTimeUtility.GetString(jobStatsAggregate.TimeIntervalUtc, DateTimeUtility.Format.yyyyMMddHHmm)), "text/csv", sbCsv.ToString()));
			}

			_emailJobPool.Send(emailMessage);
		}


		/// <summary>
		/// Sends at most one alert per _waitSecBetweenAlerts; with 900 seconds, an alert sent at
		/// 10:05 blocks further alerts until 10:20 unless CheckForSlippageNotification resets
		/// _utcLastAlert in between.
		/// </summary>
		private void SendEmailAlert(TestQueueSlippageNotificationJobStats jobStats) {
			if (_emailTo == null)
				return;

			if (_utcLastAlert.Equals(DateTime.MinValue)
				|| (_utcNow - _utcLastAlert).TotalSeconds >= _waitSecBetweenAlerts) {
				string body = jobStats.GetMonitorContentForAlerts();

				// An empty alert body sends nothing and leaves the throttle time unchanged, so the
				// next qualifying interval can still alert.
				if (!string.IsNullOrEmpty(body)) {
					_utcLastAlert = _utcNow;

					Logger logger = Log as Logger;
					string subject = logger.GetEmailSubject("INFO: ", "Node Slippage Alert");
					EmailMessage emailMessage = new EmailMessage(_emailFrom, string.Join(";", _emailTo), subject, body, true);

					emailMessage.Priority = MailPriority.High;
					_emailJobPool.Send(emailMessage);
				}
			}
		}
		#endregion
	}
}
