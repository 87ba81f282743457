/*
 * Keeps a dictionary of application checks, keyed by check name, where each container holds
 * per-breakdown sums of success flags or numeric values; the dictionary is saved to and loaded
 * from a cache file by the base dictionary job. Callers record values through the Add overloads,
 * and each DoWork run, under _lockDictionary, runs Cleanup when it is due, then seeds containers
 * for no-data checks from the feeder, then asks every container to evaluate its triggers.
 * SendNotification takes a breakdown and whether it improved, then queues one email per configured
 * recipient and, when an API token can be resolved, a JSON log record for the web endpoint queue
 * with a support link chosen from SupportUrlMappings. The job is a process-wide singleton created
 * once by Init, and configuration reaches it through static fields written by the callbacks
 * registered in AddParameters. As a monitor query it renders all checks, one check, or one
 * breakdown as HTML.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Install;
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
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    /// <summary>
    /// This stores success/failure checks (sum value)
    /// This periodically looks for things to check, for breakages
    /// </summary>
    public class ApplicationCheckJob : DictionaryJob<string, ApplicationCheckContainer>, IMonitorQuery, IApplicationCheck
    {
        /// <summary>
        /// Prefixes every configuration parameter name below, so the cleanup setting, for example,
        /// is registered as ApplicationCheckJobCleanupFrequencySecs.
        /// </summary>
        public const string ClassName = nameof(ApplicationCheckJob);

        /// <summary>
        /// Sender used for every notification email; the configured value replaces the default
        /// through the callback in AddParameters, which writes _fromEmail.
        /// </summary>
        private const string ParameterEmailFrom = $"{ClassName}NotificationEmailFrom";
        private const string ParameterEmailFromDefault = "noreply@mivoria.com";
        private const string ParameterEmailFromDescription = "Specifies the email 'from' address to use when sending out email notifications.";

        private const string ParameterCleanupFrequencySecs = $"{ClassName}CleanupFrequencySecs";
        /// <summary>
        /// Bounds for the cleanup interval, which DoWork compares against the elapsed seconds since
        /// the last cleanup.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterCleanupFrequencySecsLimits = new ConfigParameterIntegerLimits(3600, 300, 86400);
        private const string ParameterCleanupFrequencySecsDescription = "Specifies the number of minutes between data cleanups of this class's dictionary.";

        private const string ParameterCheckTriggerFrequencySecs = $"{ClassName}CheckTriggerFrequencySecs";
        /// <summary>
        /// Bounds for the job's run interval; the chosen value is copied into RunFrequencySec at
        /// construction and again whenever the parameter changes.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterCheckTriggerFrequencySecsLimits = new ConfigParameterIntegerLimits(60, 30, 300);
        private const string ParameterCheckTriggerFrequencySecsDescription = "Specifies the number of minutes between checks for triggers.";

        /// <summary>
        /// Public so other code can refer to the parameter name; the value is base64 ciphertext
        /// that SendNotification decrypts with the key parameter, and both must be non-empty for
        /// decryption to be tried.
        /// </summary>
        public const string ParameterLogicMonitorApiTokenData = $"{ClassName}LogicMonitorApiTokenData";
        private const string ParameterLogicMonitorApiTokenDataDescription = "Specifies the LogicMonitor API Token data (base64, Rijndael encrypted) to use for sending API data to LM.";
        /// <summary>
        /// Set only by the configuration callback; consulted by SendNotification only when
        /// LogicMonitorApiTokenForTesting is empty after trimming.
        /// </summary>
        public static string LogicMonitorApiTokenData
        {
            get;
            set;
        }

        /// <summary>
        /// Shared decryptor that SendNotification applies to the decoded token bytes with the
        /// decoded key bytes.
        /// </summary>
        public static readonly EncryptUtility EncryptSymmetricRinjdael = new EncryptUtility(EncryptUtility.Choice.SymmetricRinjdael, false);

        /// <summary>
        /// When non-empty after trimming, this token is used as it stands and the encrypted data
        /// and key are ignored.
        /// </summary>
        public static string LogicMonitorApiTokenForTesting
        {
            get;
            set;
        }

        public const string ParameterLogicMonitorApiTokenKey = $"{ClassName}LogicMonitorApiTokenKey";
        private const string ParameterLogicMonitorApiTokenKeyDescription = "Specifies the LogicMonitor API Token key (base64, Rijndael symmetric encrypted) to use for sending API data to LM.";
        /// <summary>
        /// Base64 key that pairs with LogicMonitorApiTokenData; if either is empty, no token is
        /// decrypted and the API notification is skipped.
        /// </summary>
        public static string LogicMonitorApiTokenKey
        {
            get;
            set;
        }

        private const string ParameterLogicMonitorApiUrl = $"{ClassName}LogicMonitorApiUrl";
        private const string ParameterLogicMonitorApiUrlDescription = "Specifies the LogicMonitor API URL to use for sending API data to LM.";
        private const string ParameterLogicMonitorApiUrlDefault = "https://mivoria.logicmonitor.com/rest/log/ingest";
        /// <summary>
        /// Endpoint that SendNotification posts to; if it is configured as empty, the API
        /// notification is skipped even when a token exists.
        /// </summary>
        public static string LogicMonitorApiUrl { get; set; } = ParameterLogicMonitorApiUrlDefault;
        /// <summary>
        /// Maps check names, ignoring case, to the application port and monitor query that
        /// GetSupportUrl turns into the support_url field. Checks that are not listed get a null
        /// link. Entries with a parametersBuilder compute query parameters from the breakdown being
        /// notified, and when the builder returns null no link is produced.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, SupportUrlMapping> SupportUrlMappings =
            new Dictionary<string, SupportUrlMapping>(StringComparer.OrdinalIgnoreCase)
            {
            { "PartitionHighPriorityMergeHeartbeat", new SupportUrlMapping(ApplicationPorts.PartitionUpdaterService, "partition-manager", parametersBuilder: BuildPartitionHighPriorityMergeParameters) },
            { "kafka-success-rate", new SupportUrlMapping(ApplicationPorts.PartitionUpdaterService, "kafka-uploader-processor") },
            { "LogAccumulatorDelayedReadFromLogServer", new SupportUrlMapping(ApplicationPorts.LogAccumulatorService, "log-accumulate") },
            { "LogAccumulatorIsAccumulatingHeartbeat", new SupportUrlMapping(ApplicationPorts.LogAccumulatorService, "log-accumulate") },
            { "FileCopyQueueInaccessibleMachineCheck", new SupportUrlMapping(ApplicationPorts.FeederService, "file-copy-queue") },
            { "ScheduleServerSync", new SupportUrlMapping(ApplicationPorts.ScheduleServer, "synchronizer") },
            { "CaptureServerObjectStorageUploadQueueUtilization", new SupportUrlMapping(ApplicationPorts.CaptureServer, "object-storage-upload-queue") },
            { "PartitionToSchedulerInstantTestCheck", new SupportUrlMapping(ApplicationPorts.PartitionUpdaterService, "application-check-job", parametersBuilder: BuildPartitionToSchedulerInstantTestParameters) }
            };

        /// <summary>
        /// Read-only description of a support link target: the application, its monitor query, and
        /// either fixed Parameters or a ParametersBuilder; GetSupportUrl uses the builder whenever
        /// one is set.
        /// </summary>
        private readonly struct SupportUrlMapping
        {
            public SupportUrlMapping(Tuple<string, int?> app, string monitorQuery, IEnumerable<KeyValuePair<string, string>> parameters = null, Func<ApplicationCheckBreakdown, IEnumerable<KeyValuePair<string, string>>> parametersBuilder = null)
            {
                App = app;
                MonitorQuery = monitorQuery;
                Parameters = parameters;
                ParametersBuilder = parametersBuilder;
            }

            /// <summary>
            /// Taken from ApplicationPorts and passed unchanged to MachineJobUtility when the link
            /// is built.
            /// </summary>
            public Tuple<string, int?> App { get; }

            public string MonitorQuery { get; }

            public IEnumerable<KeyValuePair<string, string>> Parameters { get; }

            public Func<ApplicationCheckBreakdown, IEnumerable<KeyValuePair<string, string>>> ParametersBuilder { get; }
        }

        /// <summary>
        /// Query keys that GetMonitorResults reads; BuildPartitionToSchedulerInstantTestParameters
        /// also emits them, so one support link points back into this job's own monitor page.
        /// </summary>
        internal const string MonitorCheckName = "c";

        internal const string MonitorBreakdownName = "b";

        /// <summary>
        /// The check dictionary is persisted under this name in the cache directory, while the
        /// email pool keeps its queued messages in the separate EmailCacheFileName.
        /// </summary>
        private const string Filename = "application_checks_cache.dat.gz";
        private const string EmailCacheFileName = "application_checks_cache_job_email_cache.dat.gz";

        /// <summary>
        /// Static, so the parameter callbacks can set them before Init runs; until configuration is
        /// applied they hold each limit's DefaultInt.
        /// </summary>
        private static int _cleanupFreqSecs = ParameterCleanupFrequencySecsLimits.DefaultInt;
        private static int _triggerFreqSecs = ParameterCheckTriggerFrequencySecsLimits.DefaultInt;

        /// <summary>
        /// Assigned once inside Init under _lockObject, so Instance returns null until Init has
        /// run.
        /// </summary>
        private static ApplicationCheckJob _instance;
        private static object _lockObject = new object();

        /// <summary>
        /// Recorded by SendNotification before its unit-test early return, so tests can see what
        /// would have been sent; Clear resets both this and _wasLastNotificationAnImprovement.
        /// </summary>
        private ApplicationCheckBreakdown _lastNotifiedCheck;
        private static string _fromEmail = ParameterEmailFromDefault;

        /// <summary>
        /// Dirty flag set by Add, CheckTriggers and Cleanup; ReadWrite writes the file only while
        /// it is set and clears it afterwards.
        /// </summary>
        private bool _hasChanged;
        private bool _isUnitTestMode;
        private bool _wasLastNotificationAnImprovement;
        /// <summary>
        /// Used as a set: only key presence matters and the bool value is ignored. Being
        /// concurrent, it lets Enable, Disable and IsCheckEnabled run without taking
        /// _lockDictionary.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _disabledChecksSet = new ConcurrentDictionary<string, bool>();

        /// <summary>
        /// Both stay at MinValue until first used, which forces a cleanup on the first DoWork and a
        /// feeder scan on the first PopulateNoDataChecks.
        /// </summary>
        private DateTime _dateLastCleanup;
        private DateTime _lastFeederTime;

        #region Job Pools

        /// <summary>
        /// Created in Initialize rather than in the constructor, so it exists only after the base
        /// job has initialized.
        /// </summary>
        private EmailJobPool _emailJobPool;

        private FeederApplicationCheckJob _feederApplicationCheckJob;
        private FeederMachineJob _feederMachineJob;

        private WebEndpointQueueJobPool _httpEndpointQueueJobPool;

        #endregion

        #region Metric Jobs

        private TimeIntervalMetricJob _timeIntervalJob;

        /// <summary>
        /// Each description is passed with the matching AddMetric call so the metric page can
        /// explain its counters.
        /// </summary>
        private static readonly string TimeIntervalMonitorDescriptionCleanup = "This measures the cleanup of the ApplicationCheckJob.<br/>The successes represent the number of times that cleanup ran (failures aren't applicable).<br/>The averaging counter represents the number of records removed (prior to the Wallaman Q1-2020 release, this was the number of total records held at the start of cleanup)";

        private static readonly string TimeIntervalMonitorDescriptionCheckTriggers = "This measures the checked triggers in the ApplicationCheckJob.<br/>The successes represent the number of times that CheckTriggers ran (failures aren't applicable).<br/>The averaging counter represents the number of records with affected triggers (prior to Wallaman Q1-2020 release, this was the number of total records held at the start of check triggers).";

        private static readonly string TimeIntervalMonitorDescriptionSendNotificationEmail = "This counts the times Email messages got queued up for application-check notifications, whereby the averaging-counter measures the number of emails that got issued per each notification in the ApplicationCheckJob.";

        private static readonly string TimeIntervalMonitorDescriptionSendNotificationLM = "This counts the times LM messages got queued up for application-check notifications in the ApplicationCheckJob.";

        #endregion

        #region Properties

        public static ApplicationCheckJob Instance
        {
            get
            {
                return _instance;
            }
        }

        public bool HasChanged => _hasChanged;

        public ApplicationCheckBreakdown LastNotifiedCheck { get => _lastNotifiedCheck; set => _lastNotifiedCheck = value; }

        public bool WasLastNotificationAnImprovement
        {
            get
            {
                return _wasLastNotificationAnImprovement;
            }
        }

        public bool IsUnitTestMode { get => _isUnitTestMode; set => _isUnitTestMode = value; }

        public string MonitorName
        {
            get
            {
                return "application-check-job";
            }
        }

        public string MonitorDescription
        {
            get
            {
                return $"Displays the application checks and their statistics for checks activated on this machine." +
                     $"\nUse {MonitorCheckName} to specify the check name.\nUse {MonitorBreakdownName} to specify the breakdown name.";
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Private, so Init is the only way to create the job; the run interval is read from
        /// _triggerFreqSecs, which may already hold a configured value.
        /// </summary>
        private ApplicationCheckJob() : base(Filename, FileUtility.DirectoryCache)
        {
            RunFrequencySec = _triggerFreqSecs;
        }

        /// <summary>
        /// Creates the singleton and registers it with MonitorQuerySingleton so GetMonitorResults
        /// can be reached; a second call throws SingletonAlreadyInitializedException instead of
        /// returning the existing instance.
        /// </summary>
        public static ApplicationCheckJob Init()
        {
            lock (_lockObject)
            {
                if (null == _instance)
                {
                    _instance = new ApplicationCheckJob();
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
        /// Registers six parameters whose callbacks write static fields, so they work before or
        /// after Init; only the trigger-interval callback also pushes the value into a live
        /// instance's RunFrequencySec.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            parameters.Add(new IntConfigParameter(ParameterCheckTriggerFrequencySecs, ParameterCheckTriggerFrequencySecsDescription, ParameterCheckTriggerFrequencySecsLimits, x => { _triggerFreqSecs = x; if (null != _instance) _instance.RunFrequencySec = _triggerFreqSecs; }));
            parameters.Add(new IntConfigParameter(ParameterCleanupFrequencySecs, ParameterCleanupFrequencySecsDescription, ParameterCleanupFrequencySecsLimits, x => _cleanupFreqSecs = x));
            parameters.Add(new StringConfigParameter(ParameterEmailFrom, ParameterEmailFromDescription, ParameterEmailFromDefault, x => _fromEmail = x));

            parameters.Add(new StringConfigParameter(ParameterLogicMonitorApiTokenData, ParameterLogicMonitorApiTokenDataDescription, string.Empty, x => LogicMonitorApiTokenData = x));
            parameters.Add(new StringConfigParameter(ParameterLogicMonitorApiTokenKey, ParameterLogicMonitorApiTokenKeyDescription, string.Empty, x => LogicMonitorApiTokenKey = x));
            parameters.Add(new StringConfigParameter(ParameterLogicMonitorApiUrl, ParameterLogicMonitorApiUrlDescription, ParameterLogicMonitorApiUrlDefault, x => LogicMonitorApiUrl = x));
        }

        public override bool DoWork()
        {
            return DoWork(DateTime.UtcNow);
        }

        /// <summary>
        /// Taking the time as an argument lets tests drive cleanup and trigger timing. With a
        /// 3600-second interval, a run 3599 seconds after the last cleanup skips it, and a run at
        /// 3600 seconds cleans and records utcNow. Cleanup runs before PopulateNoDataChecks and
        /// CheckTriggers, so triggers are evaluated on the pruned and reseeded dictionary. The
        /// result is always true.
        /// </summary>
        public bool DoWork(DateTime utcNow)
        {
            base.DoWork();

            if (_dateLastCleanup == DateTime.MinValue || (utcNow - _dateLastCleanup).TotalSeconds >= _cleanupFreqSecs)
            {
                Cleanup(utcNow);
                _dateLastCleanup = utcNow;
            }

            PopulateNoDataChecks();

            // Check triggers
            CheckTriggers(utcNow);

            return (true);
        }

        /// <summary>
        /// Along with the base data, clears the disabled-check set and the last-notification state,
        /// so a cleared job has no leftover enable or notify history.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _disabledChecksSet.Clear();
            _lastNotifiedCheck = null;
            _wasLastNotificationAnImprovement = false;
        }

        #endregion

        #region Job Overrides

        /// <summary>
        /// Order matters: FeederApplicationCheckJob must be initialized before this, or a
        /// SingletonNotInitializedException is thrown. FeederMachineJob may be null, and its users
        /// guard with null checks. IsUnitTestMode must be set before this runs to keep the email
        /// pool from starting.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            _timeIntervalJob = TimeIntervalMetricJob.Instance;

            _emailJobPool = new EmailJobPool(EmailUtility.Host, EmailUtility.Port, 1, EmailCacheFileName);
            if (!_isUnitTestMode)
            {
                _emailJobPool.Start();
            }

            _httpEndpointQueueJobPool = WebEndpointQueueJobPool.Instance;

            _feederApplicationCheckJob = FeederApplicationCheckJob.Instance;
            if (null == _feederApplicationCheckJob) throw new SingletonNotInitializedException(nameof(FeederApplicationCheckJob));

            _feederMachineJob = FeederMachineJob.Instance;
        }

        /// <summary>
        /// A read always goes to the base, while a write happens only when the dictionary is dirty.
        /// The flag is cleared in both cases, so a read also drops any pending change.
        /// </summary>
        public override void ReadWrite(bool read)
        {
            if (read || HasChanged)
            {
                base.ReadWrite(read);

                _hasChanged = false;
            }
        }

        #endregion

        #region IMonitorQuery

        /// <summary></summary>
        /// <param name="parameters">may contain 'c' (check name) and 'b' (breakdown)</param>
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            // The title starts as the monitor name and gains the check and then the breakdown
            // name; b is only read when c is present.
            string checkName = null;
            string breakdownName = null;
            string monitorTitle = MonitorName;
            MonitorFormat monitorFormat = MonitorFormat.HtmlTable;

            if (null != parameters && parameters.TryGetValue(MonitorCheckName, out checkName))
            {
                monitorTitle += ColonString + MonitorCheckName + EqualsString + checkName;
                if (parameters.TryGetValue(MonitorBreakdownName, out breakdownName))
                {
                    monitorTitle += CommaString + MonitorBreakdownName + EqualsString + breakdownName;
                }
            }

            HtmlWriter monitorWriter = new HtmlWriter();
            monitorWriter.Append(MonitorQuerySingleton.GetMonitorResultsTitle(monitorFormat, monitorTitle));

            lock (_lockDictionary)
            {
                ApplicationCheckContainer containerFound;
                ApplicationCheckBreakdown breakdownFound;
                // Three views: the single breakdown when both names resolve; the container
                // followed by its default breakdown (empty-string key) when only the check
                // resolves; otherwise a count plus a pivoted table of every container. An unknown
                // check name therefore falls back to the full list.
                if (!string.IsNullOrEmpty(checkName) && _dictionaryData.TryGetValue(checkName, out containerFound))
                {
                    if (!string.IsNullOrEmpty(breakdownName) && containerFound.TryGetValue(breakdownName, out breakdownFound))
                    {
                        monitorWriter.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, breakdownFound));
                    }
                    else
                    {
                        monitorWriter.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, containerFound));
                        if (containerFound.TryGetValue(string.Empty, out breakdownFound))
                        {
                            monitorWriter.Hr().Bold("Default Breakdown:").Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, breakdownFound));
                        }
                    }
                }
                else
                {
                    monitorWriter
                        .Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(monitorFormat))
                        .TableKeyValueRecord("Count", Count)
                        .TableEnd()
                        .Hr()
                        .Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(monitorFormat, _dictionaryData.Values));
                }
            }

            return (monitorWriter.ToString());
        }

        #endregion

        #region Add

        /// <summary>
        /// Adds a success (true) or failure (false)
        /// </summary>
        public void Add(string checkKey, bool isSuccess)
        {
            // Booleans become 1 or 0 so success counts land in the same sum as numeric values; an
            // empty breakdown name selects the default breakdown.
            Add(checkKey, string.Empty, Convert.ToInt32(isSuccess));
        }

        public void Add(string checkKey, string breakdown, bool isSuccess)
        {
            Add(checkKey, breakdown, Convert.ToInt32(isSuccess));
        }

        /// <summary>
        /// Adds a value to the sum
        /// </summary>
        public void Add(string checkKey, double value)
        {
            Add(checkKey, string.Empty, value, null);
        }

        public void Add(string checkKey, string breakdown, double value)
        {
            Add(checkKey, breakdown, value, null);
        }

        /// <summary>
        /// Adds a success (true) or failure (false)
        /// </summary>
        public void Add(string checkKey, bool isSuccess, DateTime? utcNowOverride)
        {
            Add(checkKey, string.Empty, Convert.ToInt32(isSuccess), utcNowOverride);
        }

        /// <summary>
        /// Adds a value to the sum
        /// </summary>
        public void Add(string checkKey, double value, DateTime? utcNowOverride)
        {
            Add(checkKey, string.Empty, value, utcNowOverride);
        }

        public void Add(string checkKey, string breakdown, bool isSuccess, DateTime? utcNowOverride)
        {
            Add(checkKey, breakdown, Convert.ToInt32(isSuccess), utcNowOverride);
        }

        /// <summary>
        /// Every overload ends here. The container is found or created under _lockDictionary, but
        /// the value is added after the lock is released. If _dictionaryData is null, the value is
        /// dropped and the dirty flag stays unset.
        /// </summary>
        public void Add(string checkKey, string breakdown, double value, DateTime? utcNowOverride)
        {
            ApplicationCheckContainer checkContainer = null;
            bool hasChanged = false;
            lock (_lockDictionary)
            {
                // The local hasChanged here only records whether the dictionary exists; it decides
                // whether the value is added below.
                hasChanged = null != _dictionaryData;
                if (hasChanged && !_dictionaryData.TryGetValue(checkKey, out checkContainer))
                {
                    checkContainer = new ApplicationCheckContainer(checkKey);
                    _dictionaryData[checkKey] = checkContainer;
                }
            }

            if (hasChanged)
            {
                checkContainer.Add(breakdown, value, utcNowOverride);
                _hasChanged = true;
            }
        }

        #endregion

        #region Create Notification

        /// <summary>
        /// Evaluates every container while holding _lockDictionary and counts those whose
        /// CheckTriggers returned true. A non-zero count marks the dictionary dirty, and the count
        /// becomes the metric's averaging counter, for example 2 when two checks changed trigger
        /// state.
        /// </summary>
        public void CheckTriggers(DateTime utcNow)
        {
            LoggerTimer loggerTimer = new LoggerTimer(Log);
            loggerTimer.Start();
            int count = 0;
            lock (_lockDictionary)
            {
                foreach (ApplicationCheckContainer checkContainer in _dictionaryData.Values)
                {
                    if (checkContainer.CheckTriggers(utcNow)) count++;
                }
            }
            if (0 < count) _hasChanged = true;

            loggerTimer.Counter = count;
            loggerTimer.Stop();

            _timeIntervalJob.AddMetric($"{nameof(ApplicationCheckJob)}-CheckTriggers", utcNow, 0, true, loggerTimer.Counter, false, null, null, TimeIntervalMonitorDescriptionCheckTriggers);
        }

        #endregion

        #region Create Notification

        /// <summary>
        /// Expands macros in the text by handing ApplyMacros to StringUtility.ComposeMacroData as
        /// the resolver; a keyword ApplyMacros does not know returns false with a null result.
        /// </summary>
        public string ComposeMessage(string message, ApplicationCheckBreakdown checkBreakdown)
        {
            return (StringUtility.ComposeMacroData(message, (string keyword, string[] parameters, out string result) => { return (ApplyMacros(checkBreakdown, keyword, parameters, out result)); }));
        }

        #endregion

        #region Enable / Disable

        /// <summary>
        /// Disabling twice is harmless because the key is overwritten; enabling an unknown name
        /// does nothing.
        /// </summary>
        public void DisableCheck(string checkName)
        {
            _disabledChecksSet[checkName] = true;
        }

        public void EnableCheck(string checkName)
        {
            _disabledChecksSet.TryRemove(checkName, out _);
        }

        public bool IsCheckEnabled(string checkName)
        {
            return (!_disabledChecksSet.ContainsKey(checkName));
        }

        /// <summary>
        /// Updates internal checks with no-data checks
        /// </summary>
        private void PopulateNoDataChecks()
        {
            // Uses the later of the full and delta feed times and rescans only when that time has
            // moved forward, so feeder checks are examined once per new feed rather than on every
            // run.
            DateTime lastFullFeedUTC = _feederApplicationCheckJob.LastFullFeedUtc;
            DateTime lastDeltaFeedUTC = _feederApplicationCheckJob.LastDeltaFeedUtc;

            DateTime lastFeederTimeNow = lastFullFeedUTC > lastDeltaFeedUTC ? lastFullFeedUTC : lastDeltaFeedUTC;
            if (_lastFeederTime == DateTime.MinValue || _lastFeederTime < lastFeederTimeNow)
            {
                _lastFeederTime = lastFeederTimeNow;
                int[] keysFeeder = _feederApplicationCheckJob.GetDictionaryKeys();
                int lengthFeeder = (null != keysFeeder ? keysFeeder.Length : 0);
                if (0 < lengthFeeder)
                {
                    lock (_lockDictionary)
                    {
                        for (int i = 0; i < lengthFeeder; i++)
                        {
                            FeederApplicationCheck feederCheck = _feederApplicationCheckJob[keysFeeder[i]];
                            if (null == feederCheck) continue; // strange

                            string checkName = feederCheck.Name;
                            // Only active checks marked DoCheckOnNoData that have no container yet
                            // get one with a default breakdown. This lets their triggers be
                            // evaluated even if Add was never called for them. Existing containers
                            // are left untouched, and the dirty flag is not set here.
                            if (feederCheck.DoCheckOnNoData && feederCheck.IsActive && !_dictionaryData.ContainsKey(checkName))
                            {
                                // The check is looked up again by name, and that entry must also
                                // be active and marked DoCheckOnNoData.
                                FeederApplicationCheck checkFound = _feederApplicationCheckJob.GetApplicationCheck(checkName);
                                if (null != checkFound && checkFound.DoCheckOnNoData && checkFound.IsActive)
                                    _dictionaryData[checkName] = ApplicationCheckContainer.CreateWithDefaultBreakdown(checkName);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Stores the breakdown and improvement flag before the unit-test return, then builds the
        /// subject and body once and shares them between email and the API. Nothing is sent when
        /// the breakdown has no FeederApplicationCheck. The subject gains an "(IMPROVED) " prefix
        /// for recoveries.
        /// </summary>
        internal void SendNotification(ApplicationCheckBreakdown checkBreakdown, bool isImproved)
        {
            _wasLastNotificationAnImprovement = isImproved;
            _lastNotifiedCheck = checkBreakdown;
            if (_isUnitTestMode) return;

            FeederApplicationCheck feederCheck = checkBreakdown.FeederApplicationCheck;
            if (null == feederCheck) return;

            string machineName = Environment.MachineName;
            string checkName = checkBreakdown.CheckName;
            string applicationName = _feederApplicationCheckJob.ApplicationType.ToString();

            string subject = $"{(isImproved ? "(IMPROVED) " : string.Empty)}{applicationName}: Check on {checkName} - {machineName}";
            var message = new StringBuilder();
            message.AppendLine($"Application Name: {applicationName}");
            message.AppendLine($"Machine Name: {machineName}");
            message.AppendLine($"Check Name: {checkName}");
            string breakdownDetails = checkBreakdown.BreakdownName;
            message.AppendLine($"Breakdown: {breakdownDetails}");
            string customMessage = feederCheck.Message;
            if (!string.IsNullOrEmpty(customMessage))
            {
                message.AppendLine(string.Empty);
                message.AppendLine(ComposeMessage(customMessage, checkBreakdown));
            }
            var utcNow = DateTime.UtcNow;

            string messageTextString = message.ToString();

            // Recipients are used only when DoNotificationEmail is set; with no recipients,
            // neither messages nor the email metric are produced.
            string[] notifyEmails = feederCheck.DoNotificationEmail ? feederCheck.ArrayEmails : null;
            int emailsCount = (null != notifyEmails ? notifyEmails.Length : 0);
            if (0 < emailsCount)
            {
                for (int i = 0; i < emailsCount; i++)
                {
                    // One message per recipient, keyed by check id and address and ordered by the
                    // pool's sequence, with the metric's averaging counter set to the number of
                    // recipients.
                    EmailMessage msg = new EmailMessage(_fromEmail, notifyEmails[i], subject, messageTextString)
                    {
                        MessageKey = $"{feederCheck.Id}|{notifyEmails[i]}",
                        MessageOrder = _emailJobPool.GetNextOrderNumber()
                    };
                    _emailJobPool.Enqueue(msg);
                }

                _timeIntervalJob.AddMetric($"{nameof(ApplicationCheckJob)}-SendNotification-Email", utcNow, 0, true, emailsCount, false, null, null, TimeIntervalMonitorDescriptionSendNotificationEmail);
            }

            // LM
            if (feederCheck.DoNotificationApi && null != _httpEndpointQueueJobPool)
            {
                var logicMonitorApiUrl = LogicMonitorApiUrl;
                // Token resolution order: the testing token first; otherwise both the configured
                // data and key are base64-decoded and decrypted as UTF-8. Any decode or decrypt
                // failure is logged as a warning and leaves the token empty, which skips the API
                // post.
                string logicMonitorApiToken = LogicMonitorApiTokenForTesting?.Trim();
                if (string.IsNullOrEmpty(logicMonitorApiToken))
                {
                    var logicMonitorApiTokenData = LogicMonitorApiTokenData?.Trim();
                    var logicMonitorApiTokenKey = LogicMonitorApiTokenKey?.Trim();
                    if (!string.IsNullOrEmpty(logicMonitorApiTokenData) && !string.IsNullOrEmpty(logicMonitorApiTokenKey))
                    {
                        // decrypt it
                        try
                        {
                            var dataBytes = Convert.FromBase64String(logicMonitorApiTokenData);
                            var keyBytes = Convert.FromBase64String(logicMonitorApiTokenKey);
                            var decryptedData = EncryptSymmetricRinjdael.Decrypt(dataBytes, keyBytes);
                            logicMonitorApiToken = Encoding.UTF8.GetString(decryptedData);
                        }
                        catch (Exception e)
                        {
                            Log?.Warn(Logger.GetExceptionMessage(e));
                        }
                    }
                }

                // Both the URL and a token are needed; the record is serialized as a one-element
                // JSON array with default serializer options.
                if (!string.IsNullOrEmpty(logicMonitorApiUrl) && !string.IsNullOrEmpty(logicMonitorApiToken))
                {
                    Dictionary<string, object> lmRecord = BuildApplicationCheckRecord(subject, messageTextString, isImproved, applicationName, machineName, GetSupportUrl(checkBreakdown, applicationName), checkName);
                    var lmMessages = new[] { lmRecord };
                    var lmMessagesString = JsonSerializer.Serialize(lmMessages, new JsonSerializerOptions());

                    string headersString;
                    string postDataString;
                    // A token starting with "CPID" is used verbatim as the header text. Any other
                    // token becomes "Authorization: Bearer <token>". In both cases a
                    // CRLF-separated Content-Type header is appended.
                    if (logicMonitorApiToken.StartsWith("CPID"))
                    {
                        // EI machine local web server web-api
                        headersString = logicMonitorApiToken;
                    }
                    else
                    {
                        var authenticationHeaderValue = new AuthenticationHeaderValue("Bearer", logicMonitorApiToken);
                        headersString = $"Authorization: {authenticationHeaderValue}".Trim();
                    }
                    headersString += "\r\nContent-Type: application/json";

                    postDataString = lmMessagesString;

                    // The message key pairs the check id with the URL, and the order number comes
                    // from the pool's static sequence.
                    var webEndpointData = new WebEndpointData
                    {
                        MessageKey = $"{feederCheck.Id}|{logicMonitorApiUrl}",
                        MessageOrder = WebEndpointQueueJobPool.GetNextOrderNumber(),
                        PostData = Encoding.UTF8.GetBytes(postDataString),
                        Url = logicMonitorApiUrl,
                        Headers = headersString
                    };
                    _httpEndpointQueueJobPool.Enqueue(webEndpointData);

                    // The averaging counter is always 0 here; the metric counts only how many API
                    // notifications were queued.
                    _timeIntervalJob.AddMetric($"{nameof(ApplicationCheckJob)}-SendNotification-LM", utcNow, 0, true, 0, false, null, null, TimeIntervalMonitorDescriptionSendNotificationLM);
                }
            }
        }

        /// <summary>
        /// Builds a flat field map for the log record; the message field repeats the subject, a
        /// blank line and the body. The timestamp uses the round-trip "O" format, which for a UTC
        /// DateTime ends in Z with seven fractional digits.
        /// </summary>
        private Dictionary<string, object> BuildApplicationCheckRecord(string subject, string body, bool isImproved, string applicationName, string machineName, string supportUrl, string checkName)
        {
            // Combine subject and body for a concise notification message
            string message = subject + Environment.NewLine + Environment.NewLine + body;

            // Create the Logic Monitor compatible log record
            var lines = new Dictionary<string, object>();

            // Add message field (required)
            lines["message"] = message;

            // Add timestamp in ISO 8601 format (Logic Monitor generated, UTC; designated with "Z").  Examples:
            // LM defaults fractional milliseconds to .000 if they are never provided
            // 2024-03-15T14:30:45Z
            // 2024-03-15T14:30Z
            // 2024-03-15T14:00Z
            // 2024-03-15T14:00:45.000Z
            // 2024-03-15T14:00:45.123Z
            lines["timestamp"] = DateTime.UtcNow.ToString("O");

            // Add severity level (WARNING for failures, custom "IMPROVED" for recoveries)
            lines["log_level"] = isImproved ? "IMPROVED" : "WARNING";

            // Add application and machine context for correlation
            lines["application_name"] = applicationName;
            // Both name fields are filled from the same values used in the subject, so the record
            // and the email agree.
            lines["machine_name"] = machineName;

            // Add environment context
            lines["environment"] = AutoInstall.ConfigType;

            // Add support URL for direct link to source data for alert resolution
            lines["support_url"] = supportUrl;

            // Add additional structured fields for better filtering in LM
            lines["check_name"] = checkName;

            // Alert state: "active" for new failures, "improved" for improved after failure
            lines["alert_state"] = isImproved ? "improved" : "active";

            // Source identification for alert routing
            lines["notification_source"] = "application_check";

            // Two single-key attribute maps, display name and hostname, both set to the local
            // machine name, are sent as the record's resource list.
            var hostnameAttributions = new List<Dictionary<string, string>>();

            var childApplicationDisplayName = new Dictionary<string, string>();
            childApplicationDisplayName["system.displayName"] = machineName;
            hostnameAttributions.Add(childApplicationDisplayName);

            var childHostname = new Dictionary<string, string>();
            childHostname["system.hostname"] = machineName;
            hostnameAttributions.Add(childHostname);

            lines["_lm.resourceId"] = hostnameAttributions;

            // The operator is sent as "OR" alongside the two attribute maps above.
            lines["_op"] = "OR";

            return lines;
        }

        /// <summary>
        /// Prevents recursion, and keeps the logic in 1 class, instead of inside some other class (that doesn't really care about macros, let alone support url, at all)
        /// </summary>
        private bool ApplyMacros(ApplicationCheckBreakdown checkBreakdown, string keyword, string[] parameters, out string result)
        {
            // Keywords match case-insensitively through ToLower, and "name" is an alias of
            // "checkname". Numeric values use the "n3" format, so 1234.5 renders as 1,234.500
            // under a culture that groups with commas.
            bool hasMatched = true;
            switch (keyword.ToLower())
            {
                case "applicationname":
                    result = _feederApplicationCheckJob.ApplicationType.ToString();
                    break;
                case "average":
                    result = checkBreakdown.Average.ToString("n3");
                    break;
                case "breakdownname":
                    result = checkBreakdown.BreakdownName;
                    break;
                case "checkname":
                case "name":
                    result = checkBreakdown.CheckName;
                    break;
                case "count":
                    result = checkBreakdown.Counter.ToString();
                    break;
                case "failures":
                    result = checkBreakdown.Failures.ToString();
                    break;
                case "initialtriggerutc":
                    result = DateTimeUtility.GetString(checkBreakdown.InitialTriggerTime, DateTimeUtility.Format.All);
                    break;
                case "machinename":
                    result = Environment.MachineName;
                    break;
                // The first parameter is itself macro-expanded, so the address can come from
                // another macro. It is then compared with each feeder machine's external and
                // internal IP, and the first match's name is used. The result stays "unknown
                // machine" when no parameter is given, when the machine job is null, or when
                // nothing matches.
                case "machinenamefromip":
                    result = "unknown machine";
                    if (0 < parameters.Length)
                    {
                        string ip = parameters[0];
                        if (!string.IsNullOrEmpty(ip))
                        {
                            ip = ComposeMessage(ip, checkBreakdown);
                            var keys = _feederMachineJob?.GetDictionaryKeys();
                            int len = (null != keys ? keys.Length : 0);
                            for (int i = 0; i < len; i++)
                            {
                                FeederMachine feederMachine = _feederMachineJob[keys[i]];
                                if (null != feederMachine && (feederMachine.IPAddressExternal == ip || feederMachine.IPAddress == ip))
                                {
                                    result = feederMachine.Name;
                                    break;
                                }
                            }
                        }
                    }
                    break;
                case "total":
                    result = checkBreakdown.TotalValue.ToString("n3");
                    break;
                default:
                    result = null;
                    hasMatched = false;
                    break;
            }
            return (hasMatched);
        }

        /// <summary>
        /// Finds the first active partition on this machine and returns the partition id with
        /// job=mergehigh. If no partition is found or its id is 0, it returns null, which
        /// GetSupportUrl treats as "no link".
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> BuildPartitionHighPriorityMergeParameters(ApplicationCheckBreakdown checkBreakdown)
        {
            var local = FeederPartitionJob.Instance?.LookupFirstMatchingPartitionOnCurrentMachine(partitionType: null, isActive: true);
            if ((local?.Id ?? 0) == 0) return null;
            return new[]
            {
                new KeyValuePair<string, string>("partition", $"{local.Id}"),
                new KeyValuePair<string, string>("job", "mergehigh"),
            };
        }

        /// <summary>
        /// Points the link at this job's own monitor with c set to the check name and b set to the
        /// breakdown; an empty breakdown gives null, so no link is built.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> BuildPartitionToSchedulerInstantTestParameters(ApplicationCheckBreakdown checkBreakdown)
        {
            var breakdownName = checkBreakdown?.BreakdownName;
            if (string.IsNullOrEmpty(breakdownName)) return null;
            return new[]
            {
                new KeyValuePair<string, string>(MonitorCheckName, "PartitionToSchedulerInstantTestCheck"),
                new KeyValuePair<string, string>(MonitorBreakdownName, breakdownName),
            };
        }

        /// <summary>
        /// Returns null unless the check name is mapped, the local machine is found in the feeder
        /// machine list with a non-empty IP, and any builder returns parameters. A mapping without
        /// a builder passes its fixed Parameters through, even when they are null.
        /// </summary>
        private string GetSupportUrl(ApplicationCheckBreakdown checkBreakdown, string applicationName)
        {
            var checkName = checkBreakdown?.CheckName;
            if (string.IsNullOrEmpty(checkName) || !SupportUrlMappings.TryGetValue(checkName, out var supportUrlMapping)) return null;

            FeederMachine machine = GetMachineByName(Environment.MachineName);
            var ip = machine?.IPAddress;
            if (!string.IsNullOrEmpty(ip))
            {
                var parameters = null != supportUrlMapping.ParametersBuilder ? supportUrlMapping.ParametersBuilder(checkBreakdown) : supportUrlMapping.Parameters;
                if (null == supportUrlMapping.ParametersBuilder || null != parameters)
                {
                    return MachineJobUtility.GetApplicationMonitoringLinkUrlFromIP(supportUrlMapping.App, supportUrlMapping.MonitorQuery, parameters, ip);
                }
            }

            return null;
        }

        /// <summary>
        /// Linear scan comparing names case-insensitively; returns the first match, or null for an
        /// empty name, a missing machine job, or no match.
        /// </summary>
        private FeederMachine GetMachineByName(string machineName)
        {
            if (string.IsNullOrEmpty(machineName)) return null;
            var keys = _feederMachineJob?.GetDictionaryKeys();
            int len = (null != keys ? keys.Length : 0);
            for (int i = 0; i < len; i++)
            {
                FeederMachine feederMachine = _feederMachineJob[keys[i]];
                if (null == feederMachine) continue;
                if (string.Equals(feederMachine.Name, machineName, StringComparison.OrdinalIgnoreCase)) return feederMachine;
            }
            return null;
        }

        /// <summary>
        /// Cleans up the dictionary
        /// </summary>
        private void Cleanup(DateTime utcNow)
        {
            LoggerTimer loggerTimer = new LoggerTimer(Log);
            loggerTimer.Start();
            int count;
            List<string> removalKeys = new List<string>();
            lock (_lockDictionary)
            {
                count = _dictionaryData.Count;
                foreach (KeyValuePair<string, ApplicationCheckContainer> kvp in _dictionaryData) // enumerate
                {
                    ApplicationCheckContainer container = kvp.Value;
                    container.Cleanup(utcNow);
                    if (0 == container.Count) removalKeys.Add(kvp.Key);
                }
                int removalKeysCount = removalKeys.Count;
                // Removing entries changes what ReadWrite would save, so the dictionary is marked
                // dirty only when something was actually removed.
                if (0 < removalKeysCount) _hasChanged = true;
                for (int i = 0; i < removalKeysCount; i++) _dictionaryData.Remove(removalKeys[i]);
            }

            loggerTimer.Counter = removalKeys.Count;

            loggerTimer.Stop();

            _timeIntervalJob.AddMetric($"{nameof(ApplicationCheckJob)}-Cleanup", utcNow, 0, true, loggerTimer.Counter, false, null, null, TimeIntervalMonitorDescriptionCleanup);
        }

        #endregion
    }
}
