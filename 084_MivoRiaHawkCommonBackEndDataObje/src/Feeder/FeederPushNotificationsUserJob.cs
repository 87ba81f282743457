/*
 * Builds a per-user feed of push-notification device registrations from the database and writes it
 * as a compressed feeder file, either as a full snapshot or as a delta of recent changes, then
 * sends the file to partition updater services. A single instance is created through Init and
 * registered with the monitor query. AddParameters binds configuration values to static fields,
 * and Initialize copies them onto the instance. On the writing path, DoWorkWritingQuery groups
 * device rows into one record per user, attaches unacknowledged alert counts, and stores the feed
 * times and resume change-date back into the parameters. The pre-finalize hooks merge delta
 * records into existing entries and prune full snapshots of users with no active devices.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Version;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder {
    public class FeederPushNotificationsUserJob :
        DictionaryDeltaFullFeederJob<int, FeederPushNotificationsUser> {
        #region Constants

        public const string ClassName = "FeederPushNotificationsUserJob";

        private const string FeederJobType = "PushNotificationsUser";

        private const string ParameterMaxDaysOldAlertNotificationsUnacknowledged =
            FeederJobType + ".MaxDaysOldAlertNotifiationsUnacknowledged";

        private const string ParameterMaxDaysOldAlertNotificationsUnacknowledgedDescription =
            "Specifies the maximum #-of-days old to query for the the count (per user) of records in the MOBILE_USER_ALERT_NOTIFICATION table that haven't been acknowledged.\r\n" +
            "This is used for assigning the 'Badge' number in the given user's mobile-application.";

        private const string FeederFileName = "feeder_push_notifications_user.dat.gz";

        /// <summary>
        /// Parameter names are composed from FeederJobType, so this one becomes
        /// "LastDeltaFeedPushNotificationsUserUtc"; the other names below follow the same pattern.
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc =
            string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);

        private static readonly string ParameterLastDeltaFeedUtcDescription =
            string.Format(CultureInfo.InvariantCulture,
                "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);

        private static readonly string ParameterLastFullFeedUtc =
            string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);

        private static readonly string ParameterLastFullFeedUtcDescription =
            string.Format(CultureInfo.InvariantCulture,
                "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);

        private static readonly string ParameterMaxCachedMetrics =
            string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);

        private static readonly string ParameterMaxCachedMetricsDescription =
            string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.",
                FeederJobType);

        private static readonly string ParameterMaxChangeDatePrevUtc =
            string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);

        private static readonly string ParameterMaxChangeDatePrevUtcDescription =
            string.Format(CultureInfo.InvariantCulture,
                "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.",
                FeederJobType);

        private static readonly string ParameterRunFreqSecDelta =
            string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);

        private static readonly string ParameterRunFreqSecDeltaDescription =
            string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.",
                FeederJobType);

        private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecDeltaLimits =
            new ConfigParameterIntegerLimits(90L, 60L, 900L);

        private static readonly string ParameterRunFreqSecFull =
            string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);

        private static readonly string ParameterRunFreqSecFullDescription =
            string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.",
                FeederJobType);

        private static readonly string ParameterRunFreqSecRead =
           string.Format(CultureInfo.InvariantCulture, "RunFreqSecRead{0}", FeederJobType);

        private static readonly string ParameterRunFreqSecReadDescription =
           string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the read feed for the {0}.",
               FeederJobType);

        private static readonly ConfigParameterIntegerLimits ParameterMaxDaysOldAlertNotificationsUnacknowledgedLimits =
            new ConfigParameterIntegerLimits(7L, 1L, 30L);

        /// <summary>
        /// These statics hold limit defaults until a parameter's OnSetValue handler overwrites
        /// them. Initialize then copies them onto the instance, so they must be set before
        /// Initialize runs.
        /// </summary>
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;

        private static int _maxDaysOldAlertNotificationsUnacknowledged =
            ParameterMaxDaysOldAlertNotificationsUnacknowledgedLimits.DefaultInt;

        private static int _runFreqSecDeltaStatic = ParameterRunFreqSecDeltaLimits.DefaultInt;

        private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;

        private static int _runFreqSecReadStatic = RunFreqSecReadLimitsHighPriority.DefaultInt;

        #endregion Constants

        #region Properties

        public static FeederPushNotificationsUserJob Instance => _instance;

        public override string MonitorDescription =>
            string.Format(
                CultureInfo.InvariantCulture,
                "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\n" +
                "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n" +
                "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip",
                FeederJobType);

        public override string MonitorName => "push-notifications-user";

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Compression is switched on to match the ".gz" output file name passed to the base
        /// constructor.
        /// </summary>
        protected FeederPushNotificationsUserJob(bool useConnection, bool useConnectionWithDictionary) : base(
            useConnection, useConnectionWithDictionary, FeederFileName) => IsCompressed = true;

        #endregion Constructors

        #region Methods

        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true) {
            // The container is kept so UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can write
            // values back by name. Those names are registered only in the non-host branch below.
            _parameters = parameters;
            ConfigParameter configParameter;

            // Non-host processes register the writer-side settings: delta and full frequencies,
            // the read-only feed timestamps, the resume change-date and the alert look-back in
            // days. Host processes register only the read frequency.
            if (!isHost) { // non-host processes get a handful of other parameters
                configParameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription,
                    ParameterRunFreqSecDeltaLimits);
                configParameter.OnSetValue += (sender, e) => _runFreqSecDeltaStatic =
                    ((ConfigParameter) sender).ValueInt;
                parameters.Add(configParameter);

                configParameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription,
                    RunFreqSecFullLimits);
                configParameter.OnSetValue += (sender, e) => _runFreqSecFullStatic =
                    ((ConfigParameter) sender).ValueInt;
                parameters.Add(configParameter);

                configParameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription,
                    DateTime.MinValue,
                    ConfigParameter.InputTypes.ReadOnly);
                configParameter.OnSetValue += (sender, e) => _lastDeltaFeedUtcStatic =
                    ((ConfigParameter) sender).ValueDateTime;
                parameters.Add(configParameter);

                configParameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription,
                    DateTime.MinValue,
                    ConfigParameter.InputTypes.ReadOnly);
                configParameter.OnSetValue += (sender, e) => _lastFullFeedUtcStatic =
                    ((ConfigParameter) sender).ValueDateTime;
                parameters.Add(configParameter);

                configParameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc,
                    ParameterMaxChangeDatePrevUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.ReadOnly);
                configParameter.OnSetValue += (sender, e) => _maxChangeDatePrevUtcStatic =
                    ((ConfigParameter) sender).ValueDateTime;
                parameters.Add(configParameter);

                configParameter = new ConfigParameter(ParameterMaxDaysOldAlertNotificationsUnacknowledged,
                    ParameterMaxDaysOldAlertNotificationsUnacknowledgedDescription, ParameterMaxDaysOldAlertNotificationsUnacknowledgedLimits);
                configParameter.OnSetValue += (sender, e) => _maxDaysOldAlertNotificationsUnacknowledged =
                    ((ConfigParameter)sender).ValueInt;
                parameters.Add(configParameter);
            } else {
                configParameter = new ConfigParameter(ParameterRunFreqSecRead, ParameterRunFreqSecReadDescription, RunFreqSecReadLimitsHighPriority);
                configParameter.OnSetValue += (sender, e) => _runFreqSecReadStatic =
                    ((ConfigParameter)sender).ValueInt;
                parameters.Add(configParameter);
            }

            // Both host and non-host processes register the cached-metrics limit.
            configParameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription,
                MaxCachedMetricLimits);
            configParameter.OnSetValue += (sender, e) => _maxCachedMetricsStatic =
                ((ConfigParameter) sender).ValueInt;
            parameters.Add(configParameter);
        }

        /// <summary>
        /// Convenience overload that passes false for useConnectionWithDictionary.
        /// </summary>
        public static FeederPushNotificationsUserJob Init(bool useConnection) =>
            Init(useConnection, false);

        /// <summary>
        /// Creation happens under a lock, so concurrent callers cannot create two instances. A
        /// second call throws SingletonAlreadyInitializedException instead of returning the
        /// existing instance.
        /// </summary>
        public static FeederPushNotificationsUserJob Init(bool useConnection, bool useConnectionWithDictionary) {
            lock (_lockAlertGroup) {
                if (_instance == null) {
                    _instance = new FeederPushNotificationsUserJob(useConnection, useConnectionWithDictionary);
                    MonitorQuerySingleton.Instance.Add(_instance);
                } else {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            return _instance;
        }

        /// <summary>
        /// The cached-metrics limit is applied in every process. Only connected (writing) processes
        /// take the persisted dates and the delta/full frequencies, and the dates are passed
        /// through ChangeDateLimits.Validate first. Other processes take only the read frequency.
        /// All of this is assigned before base.Initialize is called.
        /// </summary>
        protected override void Initialize() {
            MaxCachedMetrics = _maxCachedMetricsStatic;
            if (UseConnection) {
                _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
                LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
                RunFreqSecDelta = _runFreqSecDeltaStatic;
                RunFreqSecFull = _runFreqSecFullStatic;
            } else {
                RunFrequencySec = _runFreqSecReadStatic;
            }

            // This may be null; DoWorkWriting checks for that before sending the file.
            _feederMachineJob = FeederMachineJob.Instance;
            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader() =>
            new DeltaFullFeederFileHeader(1);

        /// <summary>
        /// Returns false without writing if machine-job validation fails. The written file is sent
        /// to the servers only when the base write reports success and a machine job is available.
        /// </summary>
        protected override bool DoWorkWriting() {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob)) return false;

            var results = base.DoWorkWriting();
            if (results && _feederMachineJob != null) {
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName,
                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices);
            }

            return results;
        }

        protected override void DoWorkWritingQuery() {
            // The mode is captured once, so the query choice and the final bookkeeping agree even
            // if CurrentIsDelta changes during the run.
            var isDelta = CurrentIsDelta;
            var loggerTimer = new LoggerTimer(Log, string.Concat("(", isDelta ? "delta" : "full", ")"));

            var connection = Connection;
            var dbContext = FeederUtilityEF.GetHawkDataContextEF(Connection, query_timeout_sec: 300);

            var pushNotificationUsers = dbContext.PushNotificationsUser;
            var userAccesses = dbContext.UserAccess;

            FeederPushNotificationsUser feederPushNotificationsUser = null;
            IQueryable<FeederPushNotificationsUser.DeviceDataFull> queryDeviceDataFull;


            // This is the upper bound for delta rows: the run's start time pushed forward by
            // DeltaFeedFutureBufferSec.
            var utcQueryEnd = loggerTimer.UtcStartTime.AddSeconds(DeltaFeedFutureBufferSec);
            var maxChangeDateThis = DateTime.MinValue;
            // The lower bound is moved back by DeltaFeedBackwardsBufferSec, so rows changed near
            // the previous cutoff are read again. For example, with a 30-second buffer and a
            // previous value of 12:00:00, the query starts at 11:59:30.
            var maxChangeDatePrevUtcPlusBuffer = MaxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);
            var devicesModified = false;
            // Holds the last UserId seen and starts at 0. A row whose UserId differs from it
            // starts a new per-user record.
            var userIdDispose = 0;

            if (isDelta) {
                // The delta query takes every row changed inside the window, whatever its status,
                // and computes the device and user active flags from the status columns. This lets
                // deactivations reach consumers. Ordering by UserId keeps each user's rows
                // together for the grouping loop.
                queryDeviceDataFull =
                    from c in pushNotificationUsers
                    join d in userAccesses on c.UserId equals d.Id
                    where c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer &&
                          c.ChangeDate < utcQueryEnd
                    orderby c.UserId
                    select new FeederPushNotificationsUser.DeviceDataFull {
                        UserId = c.UserId,
                        Email = d.Email,
                        IsActive = c.StatusTypeId == (int)StatusType.Active,
                        IsActiveUser = d.StatusTypeId == (int)StatusType.Active,
                        Token = c.DeviceToken,
                        RegistrationDate = c.RegistrationDate,
                        ChangeDate = c.ChangeDate,
                        OSType = (AvailableOperatingSystemType)c.OperatingSystemTypeId
                    };
            }
            else {
                // The full query has no date filter and keeps only active devices of active users,
                // so both flags are fixed to true. It uses the same UserId ordering.
                queryDeviceDataFull =
                    from c in pushNotificationUsers
                    join d in userAccesses on c.UserId equals d.Id
                    where c.StatusTypeId == (int)StatusType.Active && d.StatusTypeId == (int)StatusType.Active
                    orderby c.UserId
                    select new FeederPushNotificationsUser.DeviceDataFull {
                        UserId = c.UserId,
                        Email = d.Email,
                        IsActive = true,
                        IsActiveUser = true,
                        Token = c.DeviceToken,
                        RegistrationDate = c.RegistrationDate,
                        ChangeDate = c.ChangeDate,
                        OSType = (AvailableOperatingSystemType)c.OperatingSystemTypeId
                    };
            }

            // Because rows arrive sorted by UserId, a change of id closes the current user and
            // opens a new one. For example, rows for users 5, 5, 8 produce two records, and user 5
            // holds two devices.
            foreach (var deviceDataFull in queryDeviceDataFull) {
                // Any row returned in delta mode counts as a modification that triggers the
                // bookkeeping below.
                if (isDelta) {
                    devicesModified = true;
                }
                var feedIdThis = deviceDataFull.UserId;
                if (feedIdThis != userIdDispose) {
                    userIdDispose = feedIdThis;
                    feederPushNotificationsUser = new FeederPushNotificationsUser(
                        feedIdThis, deviceDataFull.Email, deviceDataFull.IsActiveUser);
                    Add(feederPushNotificationsUser);
                }

                feederPushNotificationsUser.Add(deviceDataFull);
                if (deviceDataFull.ChangeDate > maxChangeDateThis)
                    maxChangeDateThis = deviceDataFull.ChangeDate;
            }

            // Since && binds tighter than ||, this reads (full run with at least one record) or
            // (delta run that returned rows). An empty run leaves the feed times, the resume date
            // and the alert counts untouched.
            if (0 < CountList && !isDelta || devicesModified) {
                // The resume date is capped at utcQueryEnd. In a full run, which has no upper date
                // filter, a row dated 12:05:00 against a query end of 12:04:30 stores 12:04:30.
                if (!maxChangeDateThis.Equals(DateTime.MinValue))
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcQueryEnd, maxChangeDateThis));

                // query the number of unacknowledged mobile-user-notifications (per user) :
                DoQueryMobileUserAlertNotifications();

                UpdateLastFeedUtc(isDelta);
                loggerTimer.Counter = CountList; // set the number of children affected..
            }

            loggerTimer.Stop();
        }

        /// <summary>
        /// Returns the latest ChangeDate across the user's devices, or DateTime.MinValue when the
        /// user has none.
        /// </summary>
        protected override DateTime GetChangeDate(FeederPushNotificationsUser value) {
            var dateTime = DateTime.MinValue;
            for (int count = value.CountDeviceData, c = 0; c < count; c++)
                dateTime = DateTimeUtility.Max(dateTime, value.ListDeviceData[c].ChangeDate);
            return dateTime;
        }

        protected override object GetMonitorItem(long id) => this[(int) id];

        /// <summary>
        /// The lookup and merge run under the dictionary lock. A user already present has their
        /// previous device data merged into the delta record via UpdateDeviceDataViaDelta. A new
        /// user, or a missing dictionary, only has inactive devices dropped.
        /// </summary>
        protected override void PreFinalizeDictionaryDeltaItem(FeederPushNotificationsUser item) {
            FeederPushNotificationsUser itemPrev = null;
            var key = item.UserId;

            lock (_lockDictionary) {
                if (_dictionary?.TryGetValue(key, out itemPrev) == true) item.UpdateDeviceDataViaDelta(itemPrev);
                else item.RemoveInactiveDevices();
            }
        }

        /// <summary>
        /// Removes users that are inactive, have no devices, or are left with none after inactive
        /// devices are dropped. A null or empty dictionary returns immediately.
        /// </summary>
        protected override void PreFinalizeDictionaryFull(IDictionary<int, FeederPushNotificationsUser> dictionaryFull) {
            var count = dictionaryFull != null ? dictionaryFull.Count : 0;
            if (count == 0) return;

            // Keys are collected first and removed afterwards, because removing entries from a
            // Dictionary while enumerating it is not allowed.
            var keysEmpty = new LinkedList<int>();
            foreach (var kv in dictionaryFull) {
                var item = kv.Value;
                var isEmpty = !item.IsActive || item.CountDeviceData == 0;
                // The device count is checked again only when RemoveInactiveDevices reports a
                // positive number.
                if (!isEmpty && 0 < item.RemoveInactiveDevices())
                    isEmpty = item.CountDeviceData == 0;

                if (isEmpty) keysEmpty.AddLast(kv.Key);
            }

            foreach (var key in keysEmpty) {
                dictionaryFull.Remove(key);
            }
        }

        /// <summary>
        /// Queries the count per user the number of unacknowledged mobile-user-alert-notifications.
        /// </summary>
        private void DoQueryMobileUserAlertNotifications() {
            var loggerTimer = new LoggerTimer(Log);
            // The look-back window is the configured number of days before the start time. With 7
            // days, only notifications changed at or after the start time minus 7 days are
            // counted.
            var minTimestampSince = loggerTimer.UtcStartTime.AddDays(-_maxDaysOldAlertNotificationsUnacknowledged);

            // This uses a shorter query timeout than the main device query, 150 seconds against
            // 300.
            var dbContext =
                FeederUtilityEF.GetHawkDataContextEF(Connection, query_timeout_sec: 150);

            var mobileUserAlertNotifications = dbContext.MobileUserAlertNotification;

            int userId = 0, count = 0 ,i = 0;
            var countPushNotificationsUsers = _list.Count;

            // The query captures the local userId. Because LINQ execution is deferred, each
            // Count() below runs again with the current userId, giving one database count per
            // active user from a single query definition.
            var query = from c in mobileUserAlertNotifications
                where c.UserId == userId && minTimestampSince <= c.ChangeDate && c.AcknowledgedTimestamp == null
                select c;

            while (i < countPushNotificationsUsers) {
                var pushNotificationsUser = _list[i++];
                // Inactive users are skipped, so their existing count is left unchanged.
                if (!pushNotificationsUser.IsActive) continue;

                userId = pushNotificationsUser.UserId;
                count = query.Count();
                if(0 < count) {
                    loggerTimer.Counter++;
                    // The count is clamped to the ushort range, so 70000 unacknowledged rows are
                    // stored as 65535. The logger counter tallies users with at least one
                    // unacknowledged notification.
                    pushNotificationsUser.CountAlertNotificationsUnacknowledged = (ushort) Math.Min(ushort.MaxValue,
                        count);
                }
                else {
                    pushNotificationsUser.CountAlertNotificationsUnacknowledged = 0;
                }
            }

            loggerTimer.Stop();
        }

        /// <summary>
        /// Records this run's feed time in either the delta or the full parameter, matching the
        /// mode that just ran.
        /// </summary>
        private void UpdateLastFeedUtc(bool isDelta) {
            if (isDelta) _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            else _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
        }

        /// <summary>
        /// Updates both the live value used by the next delta query and the persisted parameter, so
        /// the resume point survives beyond this instance.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value) {
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        #endregion Methods

        #region Fields

        /// <summary>
        /// Assigned once by Init under _lockAlertGroup.
        /// </summary>
        private static FeederPushNotificationsUserJob _instance;

        /// <summary>
        /// Supplied by AddParameters and used to write values back by parameter name.
        /// </summary>
        private static ConfigParameterContainer _parameters;

        /// <summary>
        /// Set by the parameter handler registered in AddParameters and validated in Initialize.
        /// The same applies to the next two fields.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;

        private static DateTime _lastFullFeedUtcStatic;

        private static DateTime _maxChangeDatePrevUtcStatic;

        #endregion Fields

        /// <summary>
        /// Guards singleton creation in Init.
        /// </summary>
        private static object _lockAlertGroup = new object();

        /// <summary>
        /// Resolved in Initialize. When present, DoWorkWriting uses it both for validation and for
        /// sending the written file.
        /// </summary>
        private FeederMachineJob _feederMachineJob;
    }
}
