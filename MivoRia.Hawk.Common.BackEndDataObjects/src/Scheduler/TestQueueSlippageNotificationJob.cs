/*
 * Collects schedule-slippage counts into time-interval entries, keeps them in a bounded list
 * cached to a compressed file, sends e-mail alerts and hourly summaries when slippage crosses the
 * configured thresholds, and answers monitor queries in HTML or JSON. Init creates the single
 * instance, and AddParameters wires configuration parameters to static volatile fields. Producers
 * call AddSlippage, which finds or appends the current interval entry through GetMostRecentStats
 * under the inherited _lockList. The periodic DoWork pass waits for the feeder's first feed, reads
 * or writes the cache, then runs CheckForSlippageNotification. That method copies what it needs
 * under the lock and hands e-mails to the pool after releasing it. Initialize must create the
 * e-mail pool before any send happens.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Net;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    /// <summary>
    /// Interval entries live in the inherited _listData and are guarded by the inherited _lockList.
    /// Implementing IMonitorQuery lets Init register the instance with MonitorQuerySingleton, which
    /// routes query requests to GetMonitorResults.
    /// </summary>
    public class TestQueueSlippageNotificationJob :
        ListJob<TestQueueSlippageNotificationJobStats>, IMonitorQuery
    {
        #region public data members

        /// <summary>
        /// Used as the name in the exception that Init throws on a second call, and in the message
        /// of the blocked Add override.
        /// </summary>
        public const string ClassName = "TestQueueSlippageNotificationJob";
        /// <summary>
        /// Passed to the base constructor together with the cache file name and directory.
        /// </summary>
        public const byte CurrentFileVersion = 1;
        /// <summary>
        /// Returned by MonitorName and written into the query links that GetMonitoringLink builds.
        /// </summary>
        public const string MonitorNameFixed = "test-queue-slippage-notification";

        #endregion // public data members

        #region private data members

        /// <summary>
        /// Stored under FileUtility.DirectoryCache and handled through ReadWrite in DoWork, on the
        /// first working pass and then at most every 5 minutes.
        /// </summary>
        private const string CacheFileName = "test_queue_slippage_notification_job_cache.dat.gz";
        /// <summary>
        /// A null default means there are no recipients until the parameter is set. SendEmailStatus
        /// and SendEmailAlert both return early while _emailTo is null.
        /// </summary>
        private static readonly string[] ParameterEmailToDefault = null;
        /// <summary>
        /// Given to the EmailJobPool in Initialize, separate from the stats cache file above.
        /// </summary>
        private const string EmailCacheFileName = "test_queue_slippage_notification_job_email_cache.dat.gz";
        /// <summary>
        /// Keys that GetMonitorResults reads from its parameters dictionary. GetJsonSlippageUrl and
        /// GetMonitoringLink write some of them back as key=value pairs joined by '|'.
        /// </summary>
        private const string MonitorParameterAggHour = "hour";
        private const string MonitorParameterFormatJson = "json";
        private const string MonitorParameterStart = "start";
        private const string MonitorParameterEnd = "end";
        private const string MonitorParameterViewSingleTable = "singletable";
        private const string MonitorParameterHideTestIds = "hide";
        private const string MonitorParameterIndex = "index";
        private const string MonitorParameterMonitorSetId = "m";
        private const string MonitorParameterSyntheticLocationId = "n";
        private const string MonitorParameterRequestSlippageOnly = "reqslippageonly";

        /// <summary>
        /// Configuration parameter names. AddParameters registers each one with a handler that
        /// copies its value into the matching static field.
        /// </summary>
        private const string ParameterEmailFrom = "TestQueueSlippageNotificationEmailFrom";
        private const string ParameterEmailFromDefault = "status.dev@alerts.example";
        private const string ParameterEmailFromDescription =
            @"Specifies the email-address from which to send the latest set of schedule-server slippage information (provided there is any slippage).";
        private const string ParameterEmailTo = "TestQueueSlippageNotificationEmailTo";
        private const string ParameterEmailToDescription =
            @"Specifies the email-address(es) in which to send the latest set of schedule-server slippage information (provided there is any slippage).";

        /// <summary>
        /// The run frequency is counted in 5-minute steps. A value of 3 gives 15-minute intervals
        /// and 12 gives one-hour intervals.
        /// </summary>
        private const string ParameterRunFreq5MinuteInterval = "TestQueueSlippageNotificationRunFreq5MinuteInterval";
        private const string ParameterRunFreq5MinuteIntervalDescription =
            @"Specifies the #-of-5-minute-intervals for to collect & notify of any relevant test-queue-slippage." + "\r\n" +
            @"Valid values are 1, 2, 3, 4, 6, and 12.";
        /// <summary>
        /// The limits span 1 to 12. The RunFreq5MinuteInterval setter narrows this further to the
        /// divisors of 12.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterRunFreq5MinuteIntervalLimts =
            new ConfigParameterIntegerLimits(
                minValue: 1L,
                defaultValue: 1L,
                maxValue: 12L);
        /// <summary>
        /// Values are in seconds: at least 300 (5 minutes), 900 (15 minutes) by default, and at
        /// most 10800 (3 hours).
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterWaitSecBetweenAlertsLimits =
            new ConfigParameterIntegerLimits(
                minValue: 5 * 60,
                defaultValue: 15 * 60,
                maxValue: 3 * 60 * 60);
        /// <summary>
        /// Caps the number of interval entries. At a run frequency of 1, the default of 100 entries
        /// covers about 8 hours 20 minutes when every interval has an entry.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxStatsLimits =
            new ConfigParameterIntegerLimits(
                minValue: 50L,
                defaultValue: 100L,
                maxValue: 1000L);
        /// <summary>
        /// Read back through the public MaxTestIds property.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxTestIdsLimits =
            new ConfigParameterIntegerLimits(
                minValue: 3L,
                defaultValue: 10L,
                maxValue: 100L);
        /// <summary>
        /// Per-item count threshold, passed to GetTotalSlippageStats when the alert interval is
        /// checked.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterThresholdLimits =
            new ConfigParameterIntegerLimits(
                minValue: 1L,
                defaultValue: 10L,
                maxValue: 10000L);
        /// <summary>
        /// Per-item percentage threshold, passed to GetTotalSlippageStats together with the count
        /// threshold.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterThresholdPercentageLimits =
            new ConfigParameterIntegerLimits(
                minValue: 0L,
                defaultValue: 5L,
                maxValue: 50L);
        /// <summary>
        /// Compared with the sum of request and response slippage across all items of the alert
        /// interval.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterThresholdTotalLimits =
            new ConfigParameterIntegerLimits(
                minValue: 1L,
                defaultValue: 50L,
                maxValue: 10000L);
        /// <summary>
        /// Compared with GetSlippagePercentage over the combined counts. An alert from the totals
        /// needs both this and the total count threshold to be reached.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterThresholdTotalPercentageLimits =
            new ConfigParameterIntegerLimits(
                minValue: 0L,
                defaultValue: 2L,
                maxValue: 25L);
        /// <summary>
        /// When set, CheckForSlippageNotification returns at its first step, so neither alerts nor
        /// hourly summaries are produced.
        /// </summary>
        private const string ParameterSuppressEmail = "TestQueueSlippageNotificationSuppressEmail";
        private const string ParameterSuppressEmailDescription =
            @"If set, then no slippage email notifications will be sent.";
        private const string ParameterThreshold = "TestQueueSlippageThreshold";
        private const string ParameterThresholdDescription =
            @"Specifies the min-#-of-slippage (request or response, for a particular queue) to cause a notification to get sent.";
        private const string ParameterThresholdPercentage = "TestQueueSlippageThresholdPercentage";
        private const string ParameterThresholdPercentageDescription =
            @"Specifies the min-%-of-slippage (request or response, for a particular queue) to cause a notification to get sent.";
        private const string ParameterThresholdTotal = "TestQueueSlippageThresholdTotal";
        private const string ParameterThresholdTotalDescription =
            @"Specifies the min-#-of-total-slippage (request or response, across all queues) to cause a notification to get sent.";
        private const string ParameterThresholdTotalPercentage = "TestQueueSlippageThresholdTotalPercentage";
        private const string ParameterThresholdTotalPercentageDescription =
            @"Specifies the min-%-of-total-slippage (request or response, across all queues) to cause a notification to get sent.";
        private const string ParameterWaitSecBetweenAlerts = "TestQueueSlippageNotificationWaitSecBetweenAlerts";
        private const string ParameterWaitSecBetweenAlertsDescription =
            @"Specifies the delay (in seconds) between consecutive alerts.";
        private const string ParameterMaxStats = "TestQueueSlippageNotificationMaxStats";
        private const string ParameterMaxStatsDescription =
            @"Specifies the max-#-of-slippage-notification stats to keep cached.";
        private const string ParameterMaxTestIds = "TestQueueSlippageNotificationMaxTestIds";
        private const string ParameterMaxTestIdsDescription =
            @"Specifies the max-#-of-test-ids that had response slippage to cache.";
        /// <summary>
        /// Guards only singleton creation in Init. Access to the interval list goes through the
        /// inherited _lockList.
        /// </summary>
        private static readonly object _lockTestQueueSlippageNotification = new object();

        /// <summary>
        /// Set once by Init and read through Instance. It stays null until Init runs.
        /// </summary>
        private static TestQueueSlippageNotificationJob _instance;
        /// <summary>
        /// The configuration values are static and volatile because the OnSetValue handlers write
        /// them while DoWork and AddSlippage read them. Each field starts at its limits' default.
        /// </summary>
        private static volatile int _runFreq5MinuteInterval = ParameterRunFreq5MinuteIntervalLimts.DefaultInt;

        private static volatile int _waitSecBetweenAlerts = ParameterWaitSecBetweenAlertsLimits.DefaultInt;
        private static volatile bool _suppressEmail;
        private static volatile int _maxStats = ParameterMaxStatsLimits.DefaultInt;
        private static volatile int _maxTestIds = ParameterMaxTestIdsLimits.DefaultInt;
        private static volatile int _threshold = ParameterThresholdLimits.DefaultInt;
        private static volatile int _thresholdPercentage = ParameterThresholdPercentageLimits.DefaultInt;
        private static volatile int _thresholdTotal = ParameterThresholdTotalLimits.DefaultInt;
        private static volatile int _thresholdTotalPercentage = ParameterThresholdTotalPercentageLimits.DefaultInt;
        private static volatile string _emailFrom = ParameterEmailFromDefault;
        private static volatile string[] _emailTo = ParameterEmailToDefault;
        /// <summary>
        /// Set at the start of every DoWork pass. The interval checks and the alert throttle in
        /// that pass all measure against this single timestamp.
        /// </summary>
        private DateTime _utcNow;
        /// <summary>
        /// The current and previous intervals are compared to detect an interval change. Starting
        /// at MinValue makes the first unsuppressed check count as a change.
        /// </summary>
        private DateTime _utcIntervalCurrent = DateTime.MinValue;
        private DateTime _utcIntervalPrevious = DateTime.MinValue;
        /// <summary>
        /// The hour of the last summary. Starting at MinValue makes the first interval change
        /// attempt a summary, which is sent only if the preceding hour has entries.
        /// </summary>
        private DateTime _utcIntervalNotificationPrevious = DateTime.MinValue;
        /// <summary>
        /// Time of the last sent alert. CheckForSlippageNotification resets it to MinValue when the
        /// alert interval is found without any slippage.
        /// </summary>
        private DateTime _utcLastAlert = DateTime.MinValue;
        /// <summary>
        /// Time of the last ReadWrite in DoWork, used for the 5-minute gap between cache writes.
        /// </summary>
        private DateTime _utcLastSerialization = DateTime.MinValue;
        /// <summary>
        /// Created and started in Initialize. Both e-mail paths queue their messages here instead
        /// of sending inline.
        /// </summary>
        private EmailJobPool _emailJobPool;
        /// <summary>
        /// The percentage of entries GetMostRecentStats removes from the front when the list
        /// reaches _maxStats.
        /// </summary>
        private int _maxReductionPercentage;

        #endregion // private data members

        #region public properties

        /// <summary>
        /// Null until Init has run.
        /// </summary>
        public static TestQueueSlippageNotificationJob Instance => _instance;
        /// <summary>
        /// Written by the configuration handler and open to direct assignment. Both go through the
        /// validating setter.
        /// </summary>
        public static int RunFreq5MinuteInterval
        {
            get => _runFreq5MinuteInterval;
            set
            {
                // Only divisors of 12 are accepted, so the 5-minute intervals tile an hour
                // exactly. Any other value falls back to the default of 1 rather than throwing.
                switch (value)
                {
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
        /// Exposes the configured limit on test ids that have response slippage.
        /// </summary>
        public static int MaxTestIds => _maxTestIds;
        public string MonitorName => MonitorNameFixed;
        /// <summary>
        /// Help text shown with the monitor. The parameter letters it lists match the
        /// MonitorParameter constants that GetMonitorResults parses.
        /// </summary>
        public string MonitorDescription =>
            @"Displays the slippage-notification stats via the recency parameter 'index'.<br/>" +
            @"Use the parameter 'm' to limit the search to a specific monitor-type-group (0=SNB, 2=SNO, 3=SNE, 9=TRACERT, 10=DNSTRACE).<br/>" +
            @"Use the parameter 'n' to limit the search to a specific synthetic-location.<br/>" +
            @"Use the parameter 'hide=1' to hide the limited set of test-Ids that had response slippage.<br/>" +
            @"Use the parameter 'start' to limit the search to a particular start date (inclusive, fmt=YYYYMMDDHHMI).<br/>" +
            @"Use the parameter 'end' to limit the search to a particular end date (inclusive, fmt=YYYYMMDDHHMI).<br/>" +
            @"Use the parameter 'hour=1' to aggregate the date limited results by hour.<br/>" +
            @"Use the parameter 'reqslippageonly=1' to return records where only total request slippage is found.<br/>" +
            @"Use the parameter 'json=1' to return the results in a JSON dictionary.<br/>" +
            @"Use the parameter 'singletable=1' to hide the summary table and show the results in a single table. This must be used with the 'start' or 'end' parameters." +
            @"";

        #endregion // public properties

        #region protected constructor

        /// <summary>
        /// The base list size is taken from _maxStats when the job is built. Later changes to
        /// _maxStats affect only the trimming in GetMostRecentStats.
        /// </summary>
        protected TestQueueSlippageNotificationJob() : base(
            CurrentFileVersion,
            CacheFileName,
            FileUtility.DirectoryCache,
            _maxStats)
        {
            // The reduction percentage is read once here. A later change on the base is not seen
            // by GetMostRecentStats.
            _maxReductionPercentage = this.MaxListSizeReductionPercentage;
        }

        #endregion // protected constructor

        /// <summary>
        /// Creates and registers the single instance. A second call throws
        /// SingletonAlreadyInitializedException.
        /// </summary>
        public static TestQueueSlippageNotificationJob Init()
        {
            // The lock stops two concurrent Init calls from both seeing _instance as null and
            // creating two instances.
            lock (_lockTestQueueSlippageNotification)
            {
                if (_instance == null)
                {
                    _instance = new TestQueueSlippageNotificationJob();
                    // Registration makes GetMonitorResults reachable through the monitor query
                    // mechanism under MonitorName.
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
        /// Static, so the parameters can be registered before Init runs. Each handler casts the
        /// sender back to ConfigParameter and stores one value, and only RunFreq5MinuteInterval
        /// goes through extra validation.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            // The sender address must be non-null and non-empty. It is used as the From address of
            // both alert and summary e-mails.
            var param = new ConfigParameter(
                name: ParameterEmailFrom,
                description: ParameterEmailFromDescription,
                valueDefault: ParameterEmailFromDefault,
                extraConditions: ConfigParameter.ExtraConditions.NotEmpty | ConfigParameter.ExtraConditions.NotNull);
            param.OnSetValue += param_OnSetValueEmailFrom;
            parameters.Add(param);
            // The recipient list is an array of strings. Both e-mail paths join it with ';' into a
            // single To field.
            param = new ConfigParameter(
                name: ParameterEmailTo,
                description: ParameterEmailToDescription,
                valueDefault: ParameterEmailToDefault,
                valueType: MivoRia.Common.Core.Configuration.ConfigParameter.ParameterType.ArrayString,
                inputType: ConfigParameter.InputTypes.MultipleItemCombo,
                extraConditions: ConfigParameter.ExtraConditions.NotEmpty | ConfigParameter.ExtraConditions.NotNull,
                actionUri: null);
            param.OnSetValue += param_OnSetValueEmailTo;
            parameters.Add(param);
            // The handler for this one assigns through the RunFreq5MinuteInterval property, so
            // values that do not divide 12 become 1.
            param = new ConfigParameter(
                name: ParameterRunFreq5MinuteInterval,
                description: ParameterRunFreq5MinuteIntervalDescription,
                limits: ParameterRunFreq5MinuteIntervalLimts);
            param.OnSetValue += param_OnSetValueRunFreq5MinuteInterval;
            parameters.Add(param);
            param = new ConfigParameter(
                name: ParameterMaxStats,
                description: ParameterMaxStatsDescription,
                limits: ParameterMaxStatsLimits);
            param.OnSetValue += param_OnSetValueMaxStats;
            parameters.Add(param);
            param = new ConfigParameter(
                name: ParameterMaxTestIds,
                description: ParameterMaxTestIdsDescription,
                limits: ParameterMaxTestIdsLimits);
            param.OnSetValue += param_OnSetValueMaxTestIds;
            parameters.Add(param);
            // A boolean parameter that defaults to false, so e-mails are sent unless it is
            // switched on.
            param = new ConfigParameter(
                name: ParameterSuppressEmail,
                description: ParameterSuppressEmailDescription,
                valueDefault: false);
            param.OnSetValue += param_OnSetValueSuppressEmail;
            parameters.Add(param);
            param = new ConfigParameter(
                name: ParameterThreshold,
                description: ParameterThresholdDescription,
                limits: ParameterThresholdLimits);
            param.OnSetValue += param_OnSetValueThreshold;
            parameters.Add(param);
            param = new ConfigParameter(
                name: ParameterThresholdPercentage,
                description: ParameterThresholdPercentageDescription,
                limits: ParameterThresholdPercentageLimits);
            param.OnSetValue += param_OnSetValueThresholdPercentage;
            parameters.Add(param);
            param = new ConfigParameter(
                name: ParameterThresholdTotal,
                description: ParameterThresholdTotalDescription,
                limits: ParameterThresholdTotalLimits);
            param.OnSetValue += param_OnSetValueThresholdTotal;
            parameters.Add(param);
            param = new ConfigParameter(
                name: ParameterThresholdTotalPercentage,
                description: ParameterThresholdTotalPercentageDescription,
                limits: ParameterThresholdTotalPercentageLimits);
            param.OnSetValue += param_OnSetValueThresholdTotalPercentage;
            parameters.Add(param);
            param = new ConfigParameter(
                name: ParameterWaitSecBetweenAlerts,
                description: ParameterWaitSecBetweenAlertsDescription,
                limits: ParameterWaitSecBetweenAlertsLimits);
            param.OnSetValue += param_OnSetValueWaitSecBetweenAlerts;
            parameters.Add(param);
        }
        /// <summary>
        /// This floors utcNow to the start of its interval. With a run frequency of 3 (15 minutes),
        /// 10:37 becomes 10:30. A frequency of 12 covers a whole hour, so the hour itself is
        /// returned.
        /// </summary>
        public static DateTime GetCurrentInterval(DateTime utcNow)
        {
            // The result is built from the date, hour and minute only, so seconds and ticks are
            // dropped. With a frequency of 2, 10:37 becomes 10:30 because 37 % 10 is 7. With 12,
            // the modulo form would also give the hour, since minute % 60 equals the minute.
            var hour = utcNow.Date.AddHours(utcNow.Hour);
            return
                _runFreq5MinuteInterval < 12 ?
                    hour.AddMinutes(utcNow.Minute - (utcNow.Minute % (_runFreq5MinuteInterval * 5))) :
                    hour;
        }
        /// <summary>
        /// Returns urlPrefix followed by start, end, hour and json=1 as key=value pairs joined by
        /// '|'. This is the same form GetMonitorResults parses, with both times written as
        /// YYYYMMDDHHMI.
        /// </summary>
        public static string GetJsonSlippageUrl(
            string urlPrefix,
            DateTime utcNow,
            bool byHour,
            int additionalPeriodsToLookback)
        {
            DateTime utcStart;
            if (byHour)
            {
                // In hour mode the start is on an hour boundary while the end keeps utcNow's
                // minutes. The result covers the partial current hour plus the requested number of
                // whole hours.
                var hoursLookback = Math.Max(1, Math.Min(24, additionalPeriodsToLookback));
                utcStart = utcNow.Date.AddHours(utcNow.Hour - hoursLookback);
            }
            else
            { //minutes
                // Lookback is clamped to 5–60 minutes, or to 1–24 hours in hour mode. At 10:37
                // with 3 hours, start is 07:00. With 10 minutes, start is 10:27.
                var minutesLookback = Math.Max(5, Math.Min(60, additionalPeriodsToLookback));
                utcStart = utcNow.Date.AddHours(utcNow.Hour).AddMinutes(utcNow.Minute - minutesLookback);
            }
            // The hour flag is written as 0 or 1. GetMonitorResults turns hour aggregation on only
            // for "1".
            var urlSlippage = string.Format(CultureInfo.InvariantCulture,
                "{0}{1}={2}|{3}={4}|{5}={6}|{7}=1",
                urlPrefix,
                MonitorParameterStart,
                DateTimeUtility.GetString(utcStart, DateTimeUtility.Format.YYYYMMDDHHMI),
                MonitorParameterEnd,
                DateTimeUtility.GetString(utcNow, DateTimeUtility.Format.YYYYMMDDHHMI),
                MonitorParameterAggHour,
                byHour ? 1 : 0,
                MonitorParameterFormatJson);
            return urlSlippage;
        }

        #region private-static param func members

        /// <summary>
        /// Each handler copies the parameter's current value into its static field. The new value
        /// takes effect on the next read by DoWork, AddSlippage or the query.
        /// </summary>
        private static void param_OnSetValueSuppressEmail(object sender, EventArgs e)
        {
            _suppressEmail = ((ConfigParameter)sender).ValueBool;
        }
        private static void param_OnSetValueEmailFrom(object sender, EventArgs e)
        {
            _emailFrom = ((ConfigParameter)sender).ValueString;
        }
        private static void param_OnSetValueEmailTo(object sender, EventArgs e)
        {
            _emailTo = ((ConfigParameter)sender).ValueStringArray;
        }
        private static void param_OnSetValueRunFreq5MinuteInterval(object sender, EventArgs e)
        {
            // Assigned through the property so that the divisor-of-12 check applies.
            RunFreq5MinuteInterval = ((ConfigParameter)sender).ValueInt;
        }
        private static void param_OnSetValueMaxStats(object sender, EventArgs e)
        {
            // After lowering it below the current count, each following AddSlippage call trims
            // another slice through GetMostRecentStats until the count falls under the new cap.
            _maxStats = ((ConfigParameter)sender).ValueInt;
        }
        private static void param_OnSetValueMaxTestIds(object sender, EventArgs e)
        {
            _maxTestIds = ((ConfigParameter)sender).ValueInt;
        }
        private static void param_OnSetValueThresholdTotalPercentage(object sender, EventArgs e)
        {
            _thresholdTotalPercentage = ((ConfigParameter)sender).ValueInt;
        }
        private static void param_OnSetValueThresholdPercentage(object sender, EventArgs e)
        {
            _thresholdPercentage = ((ConfigParameter)sender).ValueInt;
        }
        private static void param_OnSetValueThresholdTotal(object sender, EventArgs e)
        {
            _thresholdTotal = ((ConfigParameter)sender).ValueInt;
        }
        private static void param_OnSetValueThreshold(object sender, EventArgs e)
        {
            _threshold = ((ConfigParameter)sender).ValueInt;
        }
        private static void param_OnSetValueWaitSecBetweenAlerts(object sender, EventArgs e)
        {
            _waitSecBetweenAlerts = ((ConfigParameter)sender).ValueInt;
        }

        #endregion // private-static param func members

        #region JobBase members

        /// <summary>
        /// Returns false while it is waiting for the feeder's first feed, and true once a cache
        /// pass and the slippage check have run.
        /// </summary>
        public override bool DoWork()
        {
            _utcNow = DateTime.UtcNow;
            //wait until the feeder job is initially complete
            var isFirstIteration = IsFirstIteration;
            // On the first iteration, work waits until the feeder has finished its first feed.
            // Meanwhile the job polls every 20 seconds, then restores the previous frequency.
            if (isFirstIteration && FeederSyntheticLocationJob.Instance != null)
            {
                if (!FeederSyntheticLocationJob.Instance.IsFirstFeedComplete)
                {
                    // This check keeps the 20-second switch from being applied again once
                    // RunFrequencySec and RunFrequencySecPrevious differ.
                    if (RunFrequencySec == RunFrequencySecPrevious)
                    {
                        RunFrequencySec = 20;
                    }
                    return false;
                }
                else if (RunFrequencySec != RunFrequencySecPrevious)
                {
                    RunFrequencySec = RunFrequencySecPrevious;
                }
            }
            // The cache is read or written on the first iteration and then at most every 5
            // minutes. IsFirstIteration is cleared only after that first ReadWrite.
            if (isFirstIteration || (_utcNow - _utcLastSerialization).TotalMinutes >= 5)
            {
                this.ReadWrite(false);
                // Stamped with this pass's _utcNow, so the 5-minute gap is measured between pass
                // start times.
                _utcLastSerialization = _utcNow;
                if (isFirstIteration)
                {
                    IsFirstIteration = false;
                }
            }
            // Called on every working pass, but it does real work only when the computed interval
            // has changed since the previous call.
            CheckForSlippageNotification();
            return true;
        }

        #endregion // JobBase members

        #region IMonitorQuery members

        /// <summary>
        /// There are two selection modes. Index mode shows one entry counted back from the newest.
        /// Range mode shows every entry whose interval lies between start and end, optionally
        /// merged by hour. Either result is rendered as HTML tables or written as JSON.
        /// </summary>
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            var sb = new HtmlWriter();
            var monitorFormat = MonitorFormat.Html;
            var hourAgg = false;
            var formatJson = false;
            byte? monitorTypeId = null;
            short? syntheticLocationId = null;
            var viewSingleTable = false;
            var hideTestIds = false;
            var hasStart = false;
            var hasEnd = false;
            var showRequestSlippageOnly = false;
            var utcStart = DateTime.MinValue;
            var utcEnd = DateTime.MinValue;
            Func<TestQueueSlippageNotificationJobStatsItem, bool> filterExpr = null;
            // A snapshot taken outside the lock. Range mode reads the count again under _lockList
            // before scanning.
            var totalCount = Count;
            var listQueryCount = 0;
            var queryIndex = 0;
            List<TestQueueSlippageNotificationJobStats> listStats = null;
            StringBuilder sbTitle = null;
            TestQueueSlippageNotificationJobStats stats = null;
            if (parameters != null)
            {
                // An index outside 1..Count-1 is ignored and stays 0, meaning the newest entry. A
                // non-zero index turns off the start/end/hour parsing below.
                if (parameters.TryGetValue(MonitorParameterIndex, out string strValue) &&
                    int.TryParse(strValue, out int index) && 0 < index && index < totalCount)
                {
                    queryIndex = index;
                }
                // Location ids from 1 to 32767 are accepted. Zero, negative, larger or unparsable
                // values leave the filter off.
                if (parameters.TryGetValue(MonitorParameterSyntheticLocationId, out strValue) &&
                    int.TryParse(strValue, out index) && 0 < index && index <= short.MaxValue)
                {
                    syntheticLocationId = (short)index;
                }
                if (parameters.TryGetValue(MonitorParameterMonitorSetId, out strValue) &&
                    int.TryParse(strValue, out index) && 0 <= index)
                {
                    monitorTypeId = (byte)index;
                }
                if (queryIndex == 0)
                {
                    if (parameters.TryGetValue(MonitorParameterStart, out strValue))
                    {
                        // A returned DateTime.MinValue counts as no start, so range mode turns on
                        // only when the converter yields a real time.
                        utcStart = DateTimeUtility.ConvertStringToDateTimeUtc(strValue, false);
                        hasStart = !utcStart.Equals(DateTime.MinValue);
                    }
                    if (parameters.TryGetValue(MonitorParameterEnd, out strValue))
                    {
                        utcEnd = DateTimeUtility.ConvertStringToDateTimeUtc(strValue, false);
                        hasEnd = !utcEnd.Equals(DateTime.MinValue);
                    }
                    // Hour aggregation is parsed only in this branch, so it is never enabled
                    // together with a non-zero index.
                    if (parameters.TryGetValue(MonitorParameterAggHour, out strValue) &&
                        string.Equals(strValue, "1"))
                    {
                        hourAgg = true;
                        if (hasStart)
                        {
                            // With hour aggregation, start is floored to the hour so the first
                            // hour bucket is complete.
                            utcStart = utcStart.Date.AddHours(utcStart.Hour);
                        }
                    }
                }
                if (parameters.TryGetValue(MonitorParameterFormatJson, out strValue) &&
                    string.Equals(strValue, "1"))
                {
                    formatJson = true;
                }
                // These flags, like json and hour, turn on only for the exact text "1".
                hideTestIds = parameters.TryGetValue(MonitorParameterHideTestIds, out strValue) &&
                    string.Equals(strValue, "1");
                viewSingleTable = parameters.TryGetValue(MonitorParameterViewSingleTable, out strValue) &&
                    string.Equals(strValue, "1");
                showRequestSlippageOnly = parameters.TryGetValue(MonitorParameterRequestSlippageOnly, out strValue) &&
                    string.Equals(strValue, "1");
                if (showRequestSlippageOnly)
                {
                    // The same predicate is passed to both the HTML content and the JSON writer,
                    // so both formats filter the same items.
                    filterExpr = (item) => item.HasSlippageRequestOnly;
                }
            }
            if (!formatJson)
            {
                #region build title

                // A title suffix is built only when some option is active. Its form is a colon
                // followed by comma-separated options.
                if (syntheticLocationId.HasValue || monitorTypeId.HasValue || 0 < queryIndex || hideTestIds || hasStart || hasEnd || showRequestSlippageOnly)
                {
                    sbTitle = new StringBuilder();
                    // After the colon the length is 1, so the Length > 1 checks put no comma
                    // before the first option. With m=2 and index=3 the suffix reads
                    // ":monitor=2,index=3".
                    sbTitle.Append(":");
                    if (monitorTypeId.HasValue)
                    {
                        sbTitle.AppendFormat(CultureInfo.InvariantCulture,
                            "{0}monitor={1}",
                            (sbTitle.Length > 1) ? "," : string.Empty,
                            monitorTypeId.Value);
                    }
                    if (syntheticLocationId.HasValue)
                    {
                        sbTitle.AppendFormat(CultureInfo.InvariantCulture,
                            "{0}location={1}",
                            (sbTitle.Length > 1) ? "," : string.Empty,
                            syntheticLocationId.Value);
                    }
                    if (0 < queryIndex)
                    {
                        sbTitle.AppendFormat(CultureInfo.InvariantCulture,
                            "{0}index={1}",
                            (sbTitle.Length > 1) ? "," : string.Empty,
                            queryIndex);
                    }
                    if (hideTestIds)
                    {
                        sbTitle.AppendFormat(CultureInfo.InvariantCulture,
                            "{0}{1}=1",
                            (sbTitle.Length > 1) ? "," : string.Empty,
                            MonitorParameterHideTestIds);
                    }
                    if (hasStart)
                    {
                        sbTitle.AppendFormat(CultureInfo.InvariantCulture,
                            "{0}start={1}",
                            (sbTitle.Length > 1) ? "," : string.Empty,
                            DateTimeUtility.GetString(utcStart, DateTimeUtility.Format.YYYYMMDDHHMISS));
                    }
                    if (hasEnd)
                    {
                        sbTitle.AppendFormat(CultureInfo.InvariantCulture,
                            "{0}end={1}",
                            (sbTitle.Length > 1) ? "," : string.Empty,
                            DateTimeUtility.GetString(utcEnd, DateTimeUtility.Format.YYYYMMDDHHMISS));
                    }
                    if (hourAgg && (hasStart || hasEnd))
                    {
                        sbTitle.AppendFormat(CultureInfo.InvariantCulture,
                            "{0}hour=1",
                            (sbTitle.Length > 1) ? "," : string.Empty);
                    }
                    if (showRequestSlippageOnly)
                    {
                        sbTitle.AppendFormat(CultureInfo.InvariantCulture,
                            "{0}{1}=1",
                            (sbTitle.Length > 1) ? "," : string.Empty,
                            MonitorParameterRequestSlippageOnly);
                    }
                    if (viewSingleTable)
                    {
                        sbTitle.Append((sbTitle.Length > 1 ? "," : string.Empty) + "singletable=1");
                    }
                }

                #endregion // build title
            }
            // Index mode applies when no valid start or end was parsed. This includes every
            // request with a non-zero index, because parsing was skipped for those.
            if (!hasStart && !hasEnd)
            {
                // Index 0 is the newest entry, and higher indexes go back in time. With 10 entries
                // and index 2, list position 7 is read.
                var listIndex = totalCount - 1 - queryIndex;
                // On an empty list, listIndex is -1, so stats stays null and the page shows only
                // the count.
                var isValidIndex = 0 <= listIndex && listIndex < totalCount;
                // In index mode, stats is the live list entry and not a copy, which is why the
                // HTML rendering below takes _lockList.
                stats = isValidIndex ? this[listIndex] : null;
            }
            else
            {
                if (!hasEnd)
                {
                    // An end missing while start is given defaults to now.
                    utcEnd = DateTime.UtcNow;
                }
                if (0 < totalCount)
                {
                    lock (_lockList)
                    {
                        totalCount = _listData.Count;
                        var index = (totalCount - 1);
                        // The scan runs backwards over an ascending list and stops at the first
                        // entry before start. Matches are copied while the lock is held.
                        for (; index >= 0; index--)
                        {
                            var entry = _listData[index];
                            var utcStats = entry.TimeIntervalUtc;
                            if (utcStart > utcStats)
                            {
                                break;
                            }
                            // Both bounds are inclusive. An entry stamped exactly at start or at
                            // end is included.
                            if (utcEnd >= utcStats)
                            {
                                listStats = listStats ?? new List<TestQueueSlippageNotificationJobStats>();
                                listStats.Add(new TestQueueSlippageNotificationJobStats(entry, false));
                            }
                        }
                    }
                }
                listQueryCount = listStats?.Count ?? 0;
                // Sorting needs at least two entries. A single match is already in order.
                if (1 < listQueryCount)
                {
                    // The backward scan collects entries newest first. Sorting puts them back in
                    // time order, which the hour merge below relies on.
                    listStats.Sort();
                }
                if (0 < listQueryCount && hourAgg)
                {
                    TestQueueSlippageNotificationJobStats statsAgg = null;
                    for (var x = 0; x < listQueryCount; x++)
                    {
                        var entry = listStats[x];
                        var utcHour = entry.TimeIntervalUtc;
                        utcHour = utcHour.Date.AddHours(utcHour.Hour);
                        // After sorting, entries in the same hour are adjacent. The first one is
                        // relabelled to the hour and absorbs the rest, which are removed. x--
                        // keeps the index on the next element.
                        if (statsAgg == null || statsAgg.TimeIntervalUtc < utcHour)
                        {
                            // The list holds copies made during the scan, so relabelling an entry
                            // to its hour does not change the cached _listData entry.
                            entry.TimeIntervalUtc = utcHour;
                            statsAgg = entry;
                        }
                        else
                        {
                            statsAgg.Aggregate(entry);
                            listStats.RemoveAt(x--);
                            listQueryCount--;
                        }
                    }
                }
            }
            if (!formatJson)
            {
                #region output query details

                // The heading links to this monitor and appends any title suffix built above.
                sb.Append(MonitorQuerySingleton.GetMonitorResultsTitle(
                    monitorFormat,
                    (sbTitle != null) ? string.Format(CultureInfo.InvariantCulture,
                        "{0}{1}",
                        MonitorQuerySingleton.GetMonitorAnchor(this),
                        sbTitle.ToString()) : MonitorQuerySingleton.GetMonitorAnchor(this)));
                sb.Table();
                // Shows the total number of cached entries, not the number of matches. In range
                // mode this is the count read under the lock.
                sb.TableKeyValueRecord("Count", totalCount.ToString("n0", CultureInfo.InvariantCulture));
                if (stats != null)
                {
                    // "prev" goes to index - 1, which is a newer entry, and "next" goes to index +
                    // 1, which is an older one. Each link is shown only when that index exists.
                    sb.TableKeyValueRecord("Index", string.Format(CultureInfo.InvariantCulture,
                        "{0} {1} {2}",
                        queryIndex,
                        queryIndex > 0 ? GetMonitoringLink("prev", queryIndex - 1, monitorTypeId, syntheticLocationId, hideTestIds, showRequestSlippageOnly) : string.Empty,
                        queryIndex < totalCount - 1 ? GetMonitoringLink("next", queryIndex + 1, monitorTypeId, syntheticLocationId, hideTestIds, showRequestSlippageOnly) : string.Empty));
                    // The link keeps the current index and filters but flips the
                    // request-slippage-only flag, so the same entry can be viewed with and without
                    // the filter.
                    sb.TableKeyValueRecord("Request-Slippage-Only", GetMonitoringLink(
                        showRequestSlippageOnly ? "hide" : "show",
                        queryIndex, monitorTypeId, syntheticLocationId, hideTestIds, !showRequestSlippageOnly));
                    sb.TableEnd();
                    sb.Hr();
                    lock (_lockList)
                    {
                        sb.Append(stats.GetMonitorHeader(monitorFormat));
                        sb.Append(stats.GetMonitorContent(
                            monitorFormat,
                            false,
                            !hideTestIds,
                            syntheticLocationId,
                            monitorTypeId,
                            out bool hasHtml,
                            true,
                            false,
                            filterExpr));
                        sb.Append(stats.GetMonitorFooter(monitorFormat));
                    }
                }
                else if (0 < listQueryCount)
                {
                    sb.TableEnd();
                    var outputHeaderAndFooter = false;
                    string outputFooter = null;
                    for (var x = 0; x < listQueryCount; x++)
                    {
                        stats = listStats[x];
                        // Without singletable, each interval gets its own rule, header and footer.
                        // With it, one shared header and footer frame the content of all
                        // intervals.
                        if (!viewSingleTable)
                        {
                            sb.Hr();
                            sb.Append(stats.GetMonitorHeader(monitorFormat));
                        }
                        else if (!outputHeaderAndFooter)
                        {
                            #region output stats summary and table header only once

                            // The shared header and footer come from the first item of the first
                            // interval that has items. If no interval has items, neither is
                            // written.
                            var query = stats.DictionaryItems.Values.FirstOrDefault();
                            if (query != null)
                            {
                                outputHeaderAndFooter = true;
                                sb.Hr();
                                sb.Append(query.GetMonitorHeader(monitorFormat, false, viewSingleTable));
                                outputFooter = query.GetMonitorFooter(monitorFormat);
                            }

                            #endregion // output stats summary and table header only once
                        }
                        // In index mode the third argument comes from hideTestIds. Here it is
                        // fixed to false, and the singletable flag is passed through.
                        sb.Append(stats.GetMonitorContent(
                            monitorFormat,
                            false,
                            false,
                            syntheticLocationId,
                            monitorTypeId,
                            out bool hasHtml,
                            true,
                            viewSingleTable,
                            filterExpr));
                        if (!viewSingleTable)
                        {
                            sb.Append(stats.GetMonitorFooter(monitorFormat));
                        }
                    }
                    if (outputFooter != null)
                    {
                        sb.Append(outputFooter);
                    }
                }
                else
                {
                    // With no index hit and no range match, only the count table is written.
                    sb.TableEnd();
                }
                sb.BodyEndHtmlEnd();

                #endregion // output query details
            }
            else
            {
                JsonObject kv;
                if (stats != null)
                {
                    stats.Write(out kv, filterExpr);
                }
                else if (listStats != null)
                {
                    // In range mode with a JSON result, each interval is written separately and
                    // then collected into one JSON list.
                    listQueryCount = listStats?.Count ?? 0;
                    if (0 < listQueryCount)
                    {
                        var jsonList = new List<JsonObject>(totalCount);
                        foreach (var statsEntry in listStats)
                        {
                            statsEntry.Write(out kv, filterExpr);
                            // JSON range results leave out any interval whose "i" array is missing
                            // or empty after filtering.
                            if (kv.DictionaryObject.TryGetValue("i", out JsonObject e))
                            {
                                if (0 < (e.ArrayObject?.Count ?? 0))
                                {
                                    jsonList.Add(kv);
                                }
                            }
                        }
                        kv = new JsonObject(jsonList);
                    }
                    else
                    {
                        kv = new JsonObject();
                    }
                }
                else
                {
                    // JSON with neither an index hit nor range matches returns a JSON null. A
                    // range with no matches returns an empty object.
                    kv = JsonObject.Null;
                }
                sb.Append(kv.ToString());
                // The JSON body is returned as application/json in utf-8. HTML output leaves the
                // response content type unchanged.
                responseContext.SetContentType(
                    "application/json",
                    "utf-8");
            }
            return sb.ToString();
        }

        #endregion // IMonitorQuery members

        #region CacheTable<TestQueueSlippageNotificationJobStats> members

        /// <summary>
        /// Direct adds are blocked so that every entry goes through GetMostRecentStats, which keeps
        /// the list in time order and within size.
        /// </summary>
        public override void Add(TestQueueSlippageNotificationJobStats item, bool doWrite)
        {
            throw new InvalidOperationException(
                $@"Only the '{ClassName}' can add items to its cache.  Use the 'AddSlippage' method instead.");
        }

        #endregion // CacheTable<TestQueueSlippageNotificationJobStats> members

        /// <summary>
        /// Overrides the base initialization so the e-mail pool exists before the base setup
        /// continues.
        /// </summary>
        protected override void Initialize()
        {
            // One job per thread. Unsent e-mails are kept in EmailCacheFileName. The pool is
            // started before base initialization runs.
            _emailJobPool = new EmailJobPool(
                EmailUtility.Host,
                EmailUtility.Port,
                1,
                EmailCacheFileName);
            _emailJobPool.Log = Log;
            _emailJobPool.Start();
            base.Initialize();
        }
        public void AddSlippage(
            DateTime utcNow,
            byte queueMonitorTypeId,
            short syntheticLocationId,
            ScheduleSlippage slippage,
            long testId,
            int count = 1)
        {
            // Counts of zero or less are ignored and do not create an interval entry.
            if (count > 0)
            {
                lock (_lockList)
                {
                    // This may trim the oldest entries and append a new interval entry before the
                    // count is recorded. All of that happens under the same lock as the add.
                    var stats = GetMostRecentStats(utcNow);
                    stats.AddSlippage(queueMonitorTypeId, syntheticLocationId, slippage, testId, count);
                }
            }
        }
        /// <summary>
        /// Each count is recorded under its own slippage kind. OK results are stored as
        /// ScheduleSlippage.Undefined. All of them go into one interval under a single lock.
        /// </summary>
        public void AddSlippage(
            DateTime utcNow,
            byte queueMonitorTypeId,
            short syntheticLocationId,
            int countOkSlippage,
            int countRequestSlippage,
            int countResponseRecoveredSlippage,
            int countResponseRetrySlippage,
            int countResponseSlippage,
            long testId)
        {
            lock (_lockList)
            {
                // The entry is fetched before any count is checked. A call with every count at
                // zero still creates the interval entry, which the single-slippage overload does
                // not do.
                var stats = GetMostRecentStats(utcNow);
                if (countOkSlippage > 0)
                {
                    stats.AddSlippage(queueMonitorTypeId, syntheticLocationId, slippage: ScheduleSlippage.Undefined, testId, countOkSlippage);
                }
                if (countRequestSlippage > 0)
                {
                    stats.AddSlippage(queueMonitorTypeId, syntheticLocationId, slippage: ScheduleSlippage.RequestSlippage, testId, countRequestSlippage);
                }
                if (countResponseRecoveredSlippage > 0)
                {
                    stats.AddSlippage(queueMonitorTypeId, syntheticLocationId, slippage: ScheduleSlippage.ResponseRecovered, testId, countResponseRecoveredSlippage);
                }
                if (countResponseRetrySlippage > 0)
                {
                    stats.AddSlippage(queueMonitorTypeId, syntheticLocationId, slippage: ScheduleSlippage.ResponseRetry, testId, countResponseRetrySlippage);
                }
                if (countResponseSlippage > 0)
                {
                    stats.AddSlippage(queueMonitorTypeId, syntheticLocationId, slippage: ScheduleSlippage.ResponseSlippage, testId, countResponseSlippage);
                }
            }
        }
        /// <summary>
        /// Builds a query link back to this monitor that keeps the current filters. Start, end and
        /// hour are not carried over, because the index view ignores them.
        /// </summary>
        private string GetMonitoringLink(
            string anchorText,
            int index,
            byte? monitorSetId,
            short? nodeId,
            bool hideTestIds,
            bool showRequestSlippageOnly)
        {
            // With index 2, m=0 and hide set, the link target is
            // "./query?name=test-queue-slippage-notification&parameters=index=2|m=0|hide=1".
            return HtmlUtility.Anchor(string.Format(CultureInfo.InvariantCulture,
                "./query?name={0}&parameters={1}={2}{3}{4}{5}{6}",
                MonitorName, MonitorParameterIndex, index,
                monitorSetId.HasValue ? string.Format(CultureInfo.InvariantCulture,
                    "|{0}={1}",
                    MonitorParameterMonitorSetId, monitorSetId.Value) : string.Empty,
                nodeId.HasValue ? string.Format(CultureInfo.InvariantCulture,
                    "|{0}={1}",
                    MonitorParameterSyntheticLocationId, nodeId.Value) : string.Empty,
                hideTestIds ? "|hide=1" : string.Empty,
                showRequestSlippageOnly ? $"|{MonitorParameterRequestSlippageOnly}=1" : string.Empty), anchorText);
        }
        /// <summary>
        /// The caller must hold _lockList. This returns the entry for utcNow's interval and appends
        /// a new one when utcNow is past the last entry. An earlier utcNow is counted into the last
        /// entry.
        /// </summary>
        private TestQueueSlippageNotificationJobStats GetMostRecentStats(DateTime utcNow)
        {
            var utcInterval = GetCurrentInterval(utcNow);
            TestQueueSlippageNotificationJobStats stats = null;
            var count = _listData.Count;
            // This trims the oldest entries from the front before appending. With 100 entries and
            // a 10% reduction, 10 are removed. Math.Max makes sure at least one goes even when the
            // percentage rounds to 0.
            if (count >= _maxStats)
            {
                var items = Math.Max(1, (int)(((double)count * _maxReductionPercentage) / 100.0));
                _listData.RemoveRange(0, items);
                count = _listData.Count;
            }
            if (0 < count)
            {
                stats = _listData[count - 1];
            }
            // An equal interval reuses the last entry. At a frequency of 1, calls at 10:01 and
            // 10:04 both map to 10:00 and share one entry.
            if (stats == null || utcInterval > stats.TimeIntervalUtc)
            {
                stats = new TestQueueSlippageNotificationJobStats(utcInterval, 0);
                _listData.Add(stats);
            }
            return stats;
        }
        private void CheckForSlippageNotification()
        {
            // Returning here also skips the interval bookkeeping, so the first check after
            // suppression is lifted compares against the last interval seen before it.
            if (_suppressEmail)
            {
                return;
            }
            _utcIntervalPrevious = _utcIntervalCurrent;
            _utcIntervalCurrent = GetCurrentInterval(_utcNow);
            if (_utcIntervalCurrent.Equals(_utcIntervalPrevious))
            {
                return;
            }
            // With a frequency of 3 and a current interval of 10:15, alert is 10:00, last5Min is
            // 10:10, hour is 10:00 and hourFirst is 9:00. With a frequency of 12 and a current
            // interval of 11:00, alert is 10:00 and last5Min is 10:55, so hour is 10:00 and the
            // summary covers 9:00 to 9:59.
            var utcIntervalLast5Min = _utcIntervalCurrent.AddMinutes(-5);
            // Runs once per interval change. The alert looks at the interval that just ended. With
            // a run frequency of 1 and a current interval of 10:05: alert = 10:00, last5Min =
            // 10:00, hour = 10:00, hourFirst = 9:00, so the summary covers the 9:00–9:59 entries.
            var utcIntervalAlert = _utcIntervalCurrent.AddMinutes(-5 * _runFreq5MinuteInterval);
            var utcIntervalHour = utcIntervalLast5Min.Date.AddHours(utcIntervalLast5Min.Hour);
            var utcIntervalHourFirst = utcIntervalHour.AddHours(-1);
            // The summary goes out only when the hour changes, so it is sent at most once per hour
            // whatever the run frequency.
            bool hasIntervalLast5Min = false, doEmailNotification = !_utcIntervalNotificationPrevious.Equals(utcIntervalHour);
            TestQueueSlippageNotificationJobStats statsLast5Min = null, statsAlert = null;
            List<TestQueueSlippageNotificationJobStats> listJobStats = null;
            int countItems, countRequestSlippage, countResponseSlippageRecovered, countResponseSlippageRetry, countResponseSlippage, count;
            lock (_lockList)
            {
                count = _listData.Count;
                if (0 < count)
                {
                    //find the 5 minute segment that 'would' have been the most relevant
                    statsLast5Min = _listData[count - 1];
                    if (statsLast5Min.TimeIntervalUtc.Equals(utcIntervalAlert))
                    {
                        hasIntervalLast5Min = true;
                    }
                    else if (1 < count)
                    {
                        statsLast5Min = _listData[count - 2];
                        if (statsLast5Min.TimeIntervalUtc.Equals(utcIntervalAlert))
                        {
                            hasIntervalLast5Min = true;
                        }
                    }
                    if (hasIntervalLast5Min)
                    {
                        // This returns how many items crossed the per-item count and percentage
                        // thresholds. Through out parameters it also gives the totals that the
                        // combined check below uses.
                        var countItemsWithSlippage = statsLast5Min.GetTotalSlippageStats(_threshold, _thresholdPercentage,
                            out countRequestSlippage, out countResponseSlippage, out countItems, out countResponseSlippageRecovered,
                            out countResponseSlippageRetry);
                        // An alert fires when any single item crosses the per-queue thresholds, or
                        // when the combined request and response slippage crosses both the total
                        // count and the total percentage thresholds.
                        if (0 < countItemsWithSlippage || (
                            _thresholdTotal <= (countRequestSlippage + countResponseSlippage) &&
                            _thresholdTotalPercentage <= TestQueueSlippageNotificationJobStatsItem.GetSlippagePercentage(
                                countRequestSlippage, countResponseSlippage, countResponseSlippageRecovered, countResponseSlippageRetry))
                        )
                        {
                            // The entry is copied while the lock is held, so the e-mail can be
                            // built from it after the lock is released while AddSlippage keeps
                            // writing to the list.
                            statsAlert = new TestQueueSlippageNotificationJobStats(statsLast5Min, true);
                        }
                    }
                    if (doEmailNotification)
                    {
                        // The capacity of 12 matches the number of 5-minute entries one hour can
                        // hold at a frequency of 1.
                        listJobStats = new List<TestQueueSlippageNotificationJobStats>(12);
                        // This is set before any stats are collected, so an hour with no entries
                        // still counts as notified and is not retried.
                        _utcIntervalNotificationPrevious = utcIntervalHour;
                        for (var index = count - 1; index >= 0; index--)
                        {
                            var stats = _listData[index];
                            // The list is in ascending time order, so the backward scan can stop
                            // at the first entry before hourFirst.
                            if (stats.TimeIntervalUtc < utcIntervalHourFirst)
                            {
                                break;
                            }
                            // Only entries from hourFirst up to, but not including, hour are kept.
                            // They are collected newest first.
                            if (stats.TimeIntervalUtc < utcIntervalHour)
                            {
                                // Only the newest entry can still be written by AddSlippage, so
                                // only that one is copied. Older entries are passed as they are.
                                listJobStats.Add(index < count - 1 ? stats : new TestQueueSlippageNotificationJobStats(stats, true));
                            }
                        }
                    }
                }
            }
            // Both e-mails are built and queued after the lock is released, using copies or
            // entries that AddSlippage no longer writes to.
            if (statsAlert != null)
            {
                SendEmailAlert(statsAlert);
            }
            else if (hasIntervalLast5Min)
            {
                // The alert interval had no qualifying slippage. Clearing the throttle lets the
                // next alert go out at once, without waiting _waitSecBetweenAlerts.
                _utcLastAlert = DateTime.MinValue;
            }
            // An hour with no entries produces no summary, even though it was already marked as
            // notified.
            if (listJobStats != null && 0 < listJobStats.Count)
            {
                SendEmailStatus(utcIntervalHourFirst, listJobStats);
            }
        }
        /// <summary>
        /// Receives the start of the summarized hour. That time stamps the merged entry and the CSV
        /// file name.
        /// </summary>
        private void SendEmailStatus(DateTime utcIntervalHour, List<TestQueueSlippageNotificationJobStats> listJobStats)
        {
            // With no recipients configured, nothing is sent.
            if (_emailTo == null)
            {
                return;
            }
            var logger = Log as Logger;
            var subject = logger.GetEmailSubject("INFO: ", "Node Slippage Details");
            var sbHtml = new HtmlWriter(1024);
            var sbCsv = new StringBuilder(64 * 1024);
            var itemCount = 0;
            foreach (var entry in listJobStats)
            {
                var count = entry.CountItems;
                if (count > itemCount)
                {
                    itemCount = count;
                }
            }
            // The hourly entries are merged into one entry stamped with the start of the hour. The
            // size hint comes from the largest item count among them.
            var statsAgg = new TestQueueSlippageNotificationJobStats(utcIntervalHour, 1 + (2 * itemCount));
            foreach (var entry in listJobStats)
            {
                statsAgg.Aggregate(entry);
            }
            var monitorFormat = MonitorFormat.Html;
            sbHtml.HtmlBody();
            sbHtml.Append(statsAgg.GetMonitorHeader(monitorFormat));
            sbHtml.Append(statsAgg.GetMonitorContent(
                monitorFormat,
                true,
                false,
                default(short?),
                default(byte?),
                out bool hasHtml,
                false,
                false,
                null));
            sbHtml.BodyEndHtmlEnd();
            // The HTML body is always sent. All recipients are joined with ';' into one To field.
            var message = new EmailMessage(_emailFrom, string.Join(";", _emailTo), subject, sbHtml.ToString(), true);
            // The CSV attachment is built only when the HTML part had content. Its file name
            // carries the hour start.
            if (hasHtml)
            {
                // The CSV pass reuses the merged entry with different flags. Its footer is
                // included, which the HTML body does not add.
                monitorFormat = MonitorFormat.Csv;
                sbCsv.Append(statsAgg.GetMonitorHeader(monitorFormat));
                sbCsv.Append(statsAgg.GetMonitorContent(
                    monitorFormat,
                    true,
                    true,
                    default(short?),
                    default(byte?),
                    out hasHtml,
                    true,
                    false,
                    null));
                sbCsv.Append(statsAgg.GetMonitorFooter(monitorFormat));
                message.AddAttachment(new EmailMessageAttachment(
                    string.Format(CultureInfo.InvariantCulture,
                        "scheduleserver_slippage_details_{0}.csv",
                        DateTimeUtility.GetString(statsAgg.TimeIntervalUtc, DateTimeUtility.Format.YYYYMMDDHHMISS)),
                    "text/csv",
                    sbCsv.ToString()));
            }
            // The message is queued in the pool, whose unsent e-mails are kept in
            // EmailCacheFileName.
            _emailJobPool.Send(message);
        }
        /// <summary>
        /// Receives a copy of the alert interval taken under the lock. With no recipients it
        /// returns before the throttle check, so _utcLastAlert stays unchanged.
        /// </summary>
        private void SendEmailAlert(TestQueueSlippageNotificationJobStats jobStats)
        {
            if (_emailTo == null)
            {
                return;
            }
            // Alerts are throttled to one per _waitSecBetweenAlerts. MinValue means no alert is
            // pending, so the next one goes out at once.
            if (_utcLastAlert.Equals(DateTime.MinValue) ||
                (_utcNow - _utcLastAlert).TotalSeconds >= _waitSecBetweenAlerts)
            {
                var message = jobStats.GetMonitorContentForAlerts();
                // The throttle time is recorded only when an alert is actually sent, so an empty
                // message does not delay the next real alert.
                if (!string.IsNullOrEmpty(message))
                {
                    _utcLastAlert = _utcNow;
                    var logger = Log as Logger;
                    var subject = logger.GetEmailSubject("INFO: ", "Node Slippage Alert");
                    var email = new EmailMessage(_emailFrom, string.Join(";", _emailTo), subject, message, true);
                    // Alerts are marked high priority. Hourly summaries keep the default priority.
                    email.Priority = MailPriority.High;
                    _emailJobPool.Send(email);
                }
            }
        }
    }
}
