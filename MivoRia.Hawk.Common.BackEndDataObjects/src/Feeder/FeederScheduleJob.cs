/*
 * Keeps an in-memory, id-keyed cache of schedules loaded from the database, writes it to a
 * compressed feeder file, ships that file to schedule and partition-updater servers, and answers
 * lookups and monitor queries against it. Configuration parameters registered by AddParameters
 * push their values into static fields through OnSetValue handlers. Initialize copies those
 * statics into the single instance created by Init, so registration and configuration must happen
 * before Initialize runs. Each writing run loads either changed and deleted schedules (delta) or
 * all rows with status zero (full), attaches schedule items to them, and writes the feed times
 * back into the parameters. GetSchedule resolves a schedule by walking from an explicit id to test
 * folders, their parents and finally the product.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Singleton feeder job that maps int schedule ids to FeederSchedule objects; the base class
    /// supplies the dictionary, the list and the delta/full run cycle used below.
    /// </summary>
    public class FeederScheduleJob : DictionaryDeltaFullFeederJob<int, FeederSchedule>
    {
        public const string ClassName = "FeederScheduleJob";

        /// <summary>
        /// Every parameter name and description, and the monitor name, is built from this value.
        /// For example, ParameterLastDeltaFeedUtc becomes "LastDeltaFeedScheduleUtc" and
        /// MonitorName returns "schedule".
        /// </summary>
        private const string FeederJobType = "Schedule";
        private const string FeederFileName = "feeder_schedule.dat.gz";
        /// <summary>
        /// Query-string key used for division filtering in monitor searches.
        /// </summary>
        private const string MonitorParameterDivisionId = "d";

        #region Static Parameters
        /// <summary>
        /// The names below are the keys for reading and writing values in _parameters, so changing
        /// FeederJobType renames every stored setting.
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
            string.Format(CultureInfo.InvariantCulture,
                "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);

        /// <summary>
        /// Persisted high-water mark of row change dates. The next delta query starts from this
        /// value minus DeltaFeedBackwardsBufferSec.
        /// </summary>
        private static readonly string ParameterMaxChangeDatePrevUtc =
            string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);

        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(
            CultureInfo.InvariantCulture,
            "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.",
            FeederJobType);

        private static readonly string ParameterRunFreqSecDelta =
            string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);

        private static readonly string ParameterRunFreqSecDeltaDescription =
            string.Format(CultureInfo.InvariantCulture,
                "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);


        private static readonly string ParameterRunFreqSecRead =
            string.Format(CultureInfo.InvariantCulture, "RunFreqSecRead{0}", FeederJobType);

        private static readonly string ParameterRunFreqSecReadDescription =
            string.Format(CultureInfo.InvariantCulture,
                "Specifies the frequency for running the read feed for the {0}.", FeederJobType);

        private static readonly string ParameterRunFreqSecFull =
            string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);

        private static readonly string ParameterRunFreqSecFullDescription =
            string.Format(CultureInfo.InvariantCulture,
                "Specifies the frequency for running the full feed for the {0}.", FeederJobType);
        #endregion

        #region Parameters
        /// <summary>
        /// Container passed to AddParameters. It is kept so that UpdateLastFeedUtc and
        /// UpdateMaxChangeDatePrevUtc can write results back by name.
        /// </summary>
        private static ConfigParameterContainer _parameters;

        /// <summary>
        /// These defaults hold until the matching parameter's OnSetValue handler overwrites them;
        /// Initialize reads them once.
        /// </summary>
        private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;

        private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimitsHighPriority.DefaultInt;

        private static int _runFreqSecReadStatic = DeltaFullFeederJob.RunFreqSecReadLimitsHighPriority.DefaultInt;

        private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

        /// <summary>
        /// Stay DateTime.MinValue until configured. Initialize passes them through
        /// ChangeDateLimits.Validate before copying them to the instance.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;
        #endregion

        private static FeederScheduleJob _instance;

        public static FeederScheduleJob Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Set in Initialize. The machine job is always taken; the test-folder and product jobs are
        /// taken only for readers or dictionary-connected writers, and GetSchedule depends on them.
        /// </summary>
        private FeederMachineJob _feederMachineJob;
        private FeederTestFolderJob _feederTestFolderJob;
        private FeederProductJob _feederProductJob;

        public override string MonitorDescription
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture,
                    "Displays either the {0} totals or a specific {0}'s detailed information " +
                    " via the parameter 'id', provided that the process is not a feeder process.\n" +
                    "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n" +
                    "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip\n" +
                    "Furthermore, you can also search by division via the '" + MonitorParameterDivisionId +
                    "' parameter.", FeederJobType);
            }
        }

        public override string MonitorName
        {
            get { return FeederJobType.ToLowerInvariant(); }
        }

        /// <summary>
        /// Protected so that Init is the only way to create the shared instance. Compression is
        /// enabled to match the .gz file name.
        /// </summary>
        protected FeederScheduleJob(bool useConnection, bool useConnectionWithDictionary) : base(useConnection,
            useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
        }

        /// <summary>
        /// Registers this job's settings and wires each one to its static field. It must run before
        /// Init so that Initialize sees the configured values.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;

            ConfigParameter parameter;

            // Non-host writers register the delta and full frequencies plus the three persisted
            // timestamps; hosts register only the read frequency. The cached-metrics parameter is
            // registered in both cases.
            if (!isHost)
            {
                parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription,
                    DeltaFullFeederJob.RunFreqSecDeltaLimitsHighPriority);
                parameter.OnSetValue += (sender, e) => _runFreqSecDeltaStatic = ((ConfigParameter) sender).ValueInt;
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription,
                    DeltaFullFeederJob.RunFreqSecFullLimits);
                parameter.OnSetValue += (sender, e) => _runFreqSecFullStatic = ((ConfigParameter) sender).ValueInt;
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.DateTimeUtc);
                parameter.OnSetValue += (sender, e) => _lastDeltaFeedUtcStatic = ((ConfigParameter) sender).ValueDateTime;
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.DateTimeUtc);
                parameter.OnSetValue += (sender, e) => _lastFullFeedUtcStatic = ((ConfigParameter) sender).ValueDateTime;
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.DateTimeUtc);
                parameter.OnSetValue +=
                    (sender, e) => _maxChangeDatePrevUtcStatic = ((ConfigParameter) sender).ValueDateTime;
                parameters.Add(parameter);
            }
            else
            {
                parameter = new ConfigParameter(ParameterRunFreqSecRead, ParameterRunFreqSecReadDescription,
                    DeltaFullFeederJob.RunFreqSecReadLimitsHighPriority);
                parameter.OnSetValue += (sender, e) => _runFreqSecReadStatic = ((ConfigParameter) sender).ValueInt;
                parameters.Add(parameter);
            }

            parameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription,
                FeederJob.MaxCachedMetricLimits);
            parameter.OnSetValue += (sender, e) => _maxCachedMetricsStatic = ((ConfigParameter) sender).ValueInt;
            parameters.Add(parameter);
        }

        public static FeederScheduleJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Creates the singleton under _lockSchedule and registers it with the monitor. A second
        /// call throws SingletonAlreadyInitializedException instead of returning the existing
        /// instance.
        /// </summary>
        public static FeederScheduleJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            // objects needed for single/multi thread locks
            lock (_lockSchedule)
            {
                if (_instance == null)
                {
                    _instance = new FeederScheduleJob(useConnection, useConnectionWithDictionary);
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
        /// Copies the static configuration into instance properties. Writers (UseConnection) get
        /// validated timestamps and delta/full frequencies, while readers get only the read
        /// frequency.
        /// </summary>
        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;

            _feederMachineJob = FeederMachineJob.Instance;

            if (UseConnection)
            {
                _lastDeltaFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

                LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
                RunFreqSecDelta = _runFreqSecDeltaStatic;
                RunFreqSecFull = _runFreqSecFullStatic;
            }
            else
            {
                RunFrequencySec = _runFreqSecReadStatic;
            }

            // Readers and dictionary-connected writers need the product and test-folder jobs for
            // GetSchedule, so both singletons must already exist or this throws.
            if (!UseConnection || UseConnectionWithDictionary)
            {
                _feederProductJob = FeederProductJob.Instance;
                if (_feederProductJob == null)
                {
                    throw new SingletonNotInitializedException("FeederProductJob");
                }

                _feederTestFolderJob = FeederTestFolderJob.Instance;
                if (_feederTestFolderJob == null)
                {
                    throw new SingletonNotInitializedException("FeederTestFolderJob");
                }
            }

            // Base initialization runs last so that it sees the properties set above.
            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(2);
        }

        protected override bool DoWorkWriting()
        {
            // Freeze if feeder machines have not been loaded
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                // Returning false skips this run's writing while MachineJobUtility reports the
                // machine job as not ready.
                return false;
            }

            var result = base.DoWorkWriting();

            if (result && _feederMachineJob != null)
            {
                // The output file is pushed only after a successful write. It goes to schedule
                // servers (synthetic-only and WPT) and to partition-updater services (synthetic
                // and real-user).
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName,
                    FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly |
                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic |
                    FeederMachineJob.SendToMachineFlags.ScheduleServersWpt |
                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
            }

            return result;
        }

        protected override void DoWorkWritingQuery()
        {
            // CurrentIsDelta is stored as entireRun, so entireRun true means a delta run and false
            // means a full run.
            var entireRun = CurrentIsDelta;
            var logger = Log;
            var timer = new LoggerTimer(logger,
                "(" + (entireRun ? "delta" : "full") + ")");
            var dbConn = Connection;
            var context = dbConn.GetHawkDataContextEF(300);
            var query = context.Schedule;

            var primaryQueryEnd = timer.UtcStartTime.AddSeconds(DeltaFeedFutureBufferSec);
            var utcMaxChangeDate = DateTime.MinValue;
            var maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
            var maxChangeDateRemovedUtc = DateTime.MinValue;
            List<long> removedList = null;
            var forceRetrieval = false;

            // Delta window example: with MaxChangeDatePrevUtc at 10:00:00 and a 60-second
            // backwards buffer, rows changed from 09:59:00 up to the run start plus
            // DeltaFeedFutureBufferSec are read. Rows near the previous mark are therefore read
            // again.
            var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);

            // Full runs ignore change dates and load every row whose StatusTypeId is 0.
            IEnumerable<Schedule> enumer = (entireRun
                ? query.Where(c => (c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < primaryQueryEnd))
                : query.Where(c => (c.StatusTypeId == 0)));

            foreach (var row in enumer)
            {
                if (entireRun)
                {
                    // Set only when a delta run actually returned changed rows; the check below
                    // relies on it.
                    forceRetrieval = true;
                }

                var newItem = new FeederSchedule(row);

                Add(newItem);

                // Tracks the newest change date seen in this run for the high-water mark.
                if (newItem.ChangeDate > utcMaxChangeDate)
                {
                    utcMaxChangeDate = newItem.ChangeDate;
                }
            }

            if (entireRun)
            {
                // Ids deleted within the same window, taken from the change log, are added as
                // schedules built from the id alone.
                removedList = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer,
                    primaryQueryEnd, AvailableObjectType.Schedule, dbConn,
                    logger, ref maxChangeDateRemovedUtc, true);
                if (removedList != null)
                {
                    foreach (var id in removedList)
                    {
                        var newItem = new FeederSchedule((int) id);
                        Add(newItem);
                    }
                }
            }

            var count = CountList;

            // Full runs continue whenever anything was added. Delta runs continue only when
            // changed rows were read, so a delta window holding only deletions skips item loading
            // and the timestamp updates.
            if (0 < count && (!entireRun || forceRetrieval))
            {
                if (AssociatedObjectsOptimizedQueryEnabled)
                {
                    // With the optimized query enabled, ProcessList may reduce the count first; a
                    // result of zero skips item loading.
                    count = ProcessList(count, entireRun);
                }
                if (count > 0)
                {
                    if (AssociatedObjectsOptimizedQueryEnabled)
                    {
                        // Optimzied query
                        DoQueryOptimizedScheduleAssociatedObjects(dbConn.GetHawkDataContextEF(60));
                    }
                    else
                    {
                        DoScheduleItemQuery();
                    }
                }

                // utcMaxChangeDate stays MinValue when no rows were read, which leaves the mark
                // unchanged. Otherwise it is capped at the run start: a row dated 10:05 in a run
                // that started at 10:04 stores 10:04.
                if (!utcMaxChangeDate.Equals(DateTime.MinValue))
                {
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(timer.UtcStartTime, utcMaxChangeDate));
                }

                UpdateLastFeedUtc(entireRun);

                // Reports the final list size, including id-only deletions, to the timer log.
                timer.Counter = CountList;
            }

            timer.Stop();
        }

        protected override DateTime GetChangeDate(FeederSchedule value)
        {
            // Supplies the change date the base class uses for this item type.
            return value.ChangeDate;
        }

        protected override object GetMonitorItem(long id)
        {
            // Monitor ids arrive as long and are cast to the int dictionary key.
            return this[(int) id];
        }

        #region Monitor Overrides
        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            // Adds the Division-ID search field to the default monitor parameters.
            ApplyAdditionalMonitorParameterToDefaultMonitorParameters(
                new MonitorParameter(MonitorParameterDivisionId, "Division-ID",
                    MonitorParameter.DataType.Int));

            return null;
        }

        /// <summary>
        /// Applies the optional division filter on top of any earlier monitor matches and appends
        /// it to the title.
        /// </summary>
        protected override void GetCustomMonitorResults(IDictionary<string, string> parameters,
            ref List<FeederSchedule> listItems, ref string extraTitleInfo)
        {
            var divisionId = 0;
            string divisionIdParamStr;
            if (parameters.TryGetValue(MonitorParameterDivisionId, out divisionIdParamStr))
            {
                // A missing or unparsable value leaves divisionId at 0, which disables the filter.
                int.TryParse(divisionIdParamStr, out divisionId);
            }

            if (0 < divisionId)
            {
                // Example: an empty extraTitleInfo becomes ":division=5", and "id=3" becomes
                // "id=3|division=5".
                extraTitleInfo = string.Format(CultureInfo.InvariantCulture, "{0}{1}division={2}", extraTitleInfo,
                    !string.IsNullOrEmpty(extraTitleInfo) ? "|" : ":", divisionId);

                if (listItems == null)
                {
                    listItems = new List<FeederSchedule>();
                }

                FeederSchedule item;
                var count = listItems.Count;

                // When there are no earlier matches, the whole dictionary is scanned under
                // _lockDictionary; otherwise the existing results are narrowed in place.
                if (count == 0)
                {
                    lock (_lockDictionary)
                    {
                        foreach (var kvp in _dictionary)
                        {
                            item = kvp.Value;
                            if (divisionId == item.DivisionId)
                            {
                                listItems.Add(item);
                            }
                        }
                    }
                }
                else
                {
                    for (var i = 0; i < count; i++)
                    {
                        item = listItems[i];
                        if (divisionId != item.DivisionId)
                        {
                            // Decrementing i and count after RemoveAt makes the loop check the
                            // item that shifted into this slot.
                            listItems.RemoveAt(i--);
                            count--;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Resolves a test or maintenance schedule in order: explicit scheduleId, then the test
        /// folder and its ancestors, then the product. The useParent flag switches from one level
        /// to the next. Once a required schedule, folder or product is absent, isMissingSomething
        /// is set and every later step is skipped, so callers get null.
        /// </summary>
        public FeederSchedule GetSchedule(int productId, int testFolderId, int scheduleId, bool isTestSchedule,
            ref bool isMissingSomething, ref bool useParent, Dictionary<int, bool> dictionaryTestFolderIds)
        {
            FeederSchedule schedule = null;

            // An explicit id is used only when the caller has not asked for the parent. A missing
            // cache entry is reported as missing, not as empty.
            if (!useParent && 0 < scheduleId)
            {
                schedule = this[scheduleId];
                if (schedule == null)
                {
                    isMissingSomething = true;
                }
            }

            if (!isMissingSomething && schedule == null && useParent &&
                FeederTestFolderJob.ValidateTestFolderId(testFolderId, dictionaryTestFolderIds))
            {
                var testFolder = _feederTestFolderJob[testFolderId];
                if (testFolder != null)
                {
                    // The folder's own setting decides whether to use its schedule or continue
                    // upward. For example, with UtilizeScheduleSettingParent true and ParentId 7,
                    // the lookup recurses into folder 7 with scheduleId 0.
                    useParent = testFolder.UtilizeScheduleSettingParent;
                    scheduleId = isTestSchedule ? testFolder.TestScheduleId : testFolder.MaintenanceScheduleId;
                    if (!useParent && 0 < scheduleId)
                    {
                        schedule = this[scheduleId];
                    }

                    if (schedule == null && useParent && 0 < testFolder.ParentId)
                    {
                        // The recursion passes scheduleId 0 so that the explicit-id step is
                        // skipped, and it shares the ref flags, so a parent's decision carries
                        // back to the product step.
                        schedule = GetSchedule(productId, testFolder.ParentId, 0, isTestSchedule, ref isMissingSomething,
                            ref useParent, dictionaryTestFolderIds);
                    }
                }
                else
                {
                    isMissingSomething = true;
                }
            }

            // Reached only if every folder level deferred upward. The product's schedule id is
            // used directly, with no further fallback.
            if (!isMissingSomething && schedule == null && useParent && 0 < productId)
            {
                var product = _feederProductJob[productId];
                if (product != null)
                {
                    scheduleId = isTestSchedule ? product.TestScheduleId : product.MaintenanceScheduleId;
                    if (0 < scheduleId)
                    {
                        schedule = this[scheduleId];
                    }
                }
                else
                {
                    isMissingSomething = true;
                }
            }

            return schedule;
        }

        /// <summary>
        /// Loads schedule items for each active schedule with one database query per schedule.
        /// </summary>
        private void DoScheduleItemQuery()
        {
            var timer = new LoggerTimer(Log);
            var totalItr = _list.Count;
            var itr = 0;
            var scheduleId = 0;
            FeederSchedule item;
            FeederScheduleItem element;
            var dataContext = Connection.GetHawkDataContextEF(60);
            var query = dataContext.ScheduleItem;
            // The query captures the scheduleId variable, not its value, so each enumeration below
            // runs again with the id assigned just before it.
            var queryNoFilter = query.Where(c => (c.ScheduleId == scheduleId));
            while (itr < totalItr)
            {
                item = _list[itr++];
                if (item.IsActive)
                {
                    scheduleId = item.Id;

                    foreach (var row in queryNoFilter)
                    {
                        element = new FeederScheduleItem(row);
                        item.AddScheduleItem(element);
                        timer.Counter++;
                    }
                }
            }

            timer.Stop();
        }

        /// <summary>
        /// Loads schedule items for all active schedules in one query and attaches each item to its
        /// schedule through a dictionary.
        /// </summary>
        private void DoQueryOptimizedScheduleAssociatedObjects(IHawkDataContext context)
        {
            int count = _list?.Count ?? 0;
            if (count == 0)
            {
                return;
            }

            var timer = new LoggerTimer(Log);

            IQueryable<ScheduleItem> query = context.ScheduleItem.Select(c => c);

            // ToDictionary requires distinct Ids among active schedules; a duplicate would throw
            // ArgumentException.
            var scheduleDict = _list.Where(x => x.IsActive).ToDictionary(f => f.Id);

            // Up to MaxItemsForFullScan schedules (counting inactive ones), the ids are sent to
            // the database as a filter. Beyond that, the whole ScheduleItem table is read and
            // filtered in memory below.
            if (count <= MaxItemsForFullScan)
            {
                query = query.Where(item => scheduleDict.Keys.Contains(item.ScheduleId));
            }

            foreach (var item in query)
            {
                // Drops items whose schedule is not in this run's active set, which matters when
                // the table is read unfiltered.
                if (scheduleDict.TryGetValue(item.ScheduleId, out var schedule))
                {
                    schedule.AddScheduleItem(new FeederScheduleItem(item));
                    timer.Counter++;
                }
            }

            timer.Stop();
        }

        /// <summary>
        /// Writes CurrentFeedTimeUtc to the delta or full timestamp parameter. It relies on the
        /// non-host registration in AddParameters having added these keys.
        /// </summary>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
            {
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            }
            else
            {
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
            }
        }

        /// <summary>
        /// Updates both the instance property and the persisted parameter, so the next run and the
        /// next Initialize resume from the same mark.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        /// <summary>
        /// Guards Init so that concurrent callers cannot both create an instance.
        /// </summary>
        private static object _lockSchedule = new object();
    }
}
