/*
 * A singleton feeder job loads schedules from the database, attaches their schedule items and
 * writes the result as a compressed dictionary file keyed by schedule id. A delta run reads rows
 * changed since the stored resume point plus recently deleted ids, while a full run reads every
 * valid schedule. Settings live in static fields filled by the ConfigParameter handlers from
 * AddParameters, and Initialize copies them into the instance. AddParameters must run before Init,
 * and Init before Initialize. On the reading side, GetSchedule resolves a schedule through a test
 * folder's parent chain and then the product, so the FeederProductJob and FeederTestFolderJob
 * singletons must already exist.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Keys are schedule ids, as used by this[scheduleId] in GetSchedule and GetMonitorItem.
    /// </summary>
    public class FeederScheduleJob : DictionaryDeltaFullFeederJob<int, FeederSchedule>
    {
        public const string ClassName = "FeederScheduleJob";
        /// <summary>
        /// Every parameter name below embeds this value, so "LastDeltaFeed{0}Utc" becomes
        /// "LastDeltaFeedScheduleUtc".
        /// </summary>
        private const string FeederJobType = "Schedule";
        /// <summary>
        /// The constructor passes this name to the base and sets IsCompressed, which matches the
        /// .gz suffix.
        /// </summary>
        private const string FeederFileName = "feeder_schedule.dat.gz";

        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);

        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);

        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
        private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);

        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);

        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);

        private static readonly string ParameterRunFreqSecRead = string.Format(CultureInfo.InvariantCulture, "RunFreqSecRead{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecReadDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the read feed for the {0}.", FeederJobType);

        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

        /// <summary>
        /// The same key registers the monitor's division parameter and later reads it back in
        /// GetCustomMonitorResults.
        /// </summary>
        private const string MonitorParameterDivisionId = "d";

        /// <summary>
        /// Kept by AddParameters so that UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can write
        /// values back by name. The delta, full and max-change-date entries are added only when
        /// isHost is false.
        /// </summary>
        private static ConfigParameterContainer _parameters;
        /// <summary>
        /// These statics start at the limits' defaults and change only through the OnSetValue
        /// handlers wired in AddParameters; Initialize copies them into the instance.
        /// </summary>
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;
        private static int _runFreqSecDeltaStatic = RunFreqSecDeltaLimitsHighPriority.DefaultInt;
        private static int _runFreqSecReadStatic = RunFreqSecReadLimitsHighPriority.DefaultInt;
        private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;

        /// <summary>
        /// Created once by Init under _lockSchedule and exposed through Instance.
        /// </summary>
        private static FeederScheduleJob _instance;
        private static object _lockSchedule = new object();

        /// <summary>
        /// Set in Initialize from FeederMachineJob.Instance without a null check, so DoWorkWriting
        /// tests it before sending files.
        /// </summary>
        private FeederMachineJob _feederMachineJob;
        private FeederTestFolderJob _feederTestFolderJob;
        private FeederProductJob _feederProductJob;

        public static FeederScheduleJob Instance => _instance;

        public override string MonitorDescription => string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip\nFurthermore, you can also search by division via the 'd' parameter.", FeederJobType);

        public override string MonitorName => "schedule";

        protected FeederScheduleJob(bool useConnection, bool useConnectionWithDictionary) : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
        }

        /// <summary>
        /// With isHost false, this registers the writer's settings: delta and full frequencies,
        /// last-feed times and the resume date. With isHost true, it registers only the read
        /// frequency. Both paths add the max-cached-metrics setting. Each parameter's handler
        /// copies its typed value into the matching static field.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;

            ConfigParameter parameter;
            if (!isHost)
            {
                parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, RunFreqSecDeltaLimitsHighPriority);
                parameter.OnSetValue += delegate (object sender, EventArgs e) { _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, RunFreqSecFullLimits);
                parameter.OnSetValue += delegate (object sender, EventArgs e) { _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(parameter);

                // A date parameter defaults to DateTime.MinValue; Initialize later passes it
                // through ChangeDateLimits.Validate before use.
                parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTimeExtended);
                parameter.OnSetValue += delegate (object sender, EventArgs e) { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTimeExtended);
                parameter.OnSetValue += delegate (object sender, EventArgs e) { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTimeExtended);
                parameter.OnSetValue += delegate (object sender, EventArgs e) { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(parameter);
            }
            else
            {
                parameter = new ConfigParameter(ParameterRunFreqSecRead, ParameterRunFreqSecReadDescription, RunFreqSecReadLimitsHighPriority);
                parameter.OnSetValue += delegate (object sender, EventArgs e) { _runFreqSecReadStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(parameter);
            }

            parameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits);
            parameter.OnSetValue += delegate (object sender, EventArgs e) { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(parameter);
        }

        /// <summary>
        /// Same as the two-argument overload with useConnectionWithDictionary set to false.
        /// </summary>
        public static FeederScheduleJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        public static FeederScheduleJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            // The lock makes the null check and the creation atomic. A second call throws
            // SingletonAlreadyInitializedException instead of returning the existing job, so the
            // monitor registration happens once.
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

        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;
            _feederMachineJob = FeederMachineJob.Instance;
            // With a connection (writer side), the three dates are validated and the results are
            // stored back into the statics as well as the instance, and the delta and full
            // frequencies are applied. Without one, only the read frequency is used.
            if (UseConnection)
            {
                _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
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

            // Readers, and writers that also keep the dictionary, need the product and test-folder
            // jobs for GetSchedule. A missing one throws SingletonNotInitializedException, so
            // those singletons must be initialized first.
            if (!UseConnection || UseConnectionWithDictionary)
            {
                _feederProductJob = FeederProductJob.Instance;
                if (_feederProductJob == null) throw new SingletonNotInitializedException("FeederProductJob");
                _feederTestFolderJob = FeederTestFolderJob.Instance;
                if (_feederTestFolderJob == null) throw new SingletonNotInitializedException("FeederTestFolderJob");
            }
            base.Initialize();
        }

        /// <summary>
        /// The header carries the Schedule class-type byte from FeederClassTypes.
        /// </summary>
        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader((byte)FeederClassTypes.Schedule);
        }

        protected override bool DoWorkWriting()
        {
            // A failed validation returns false before any file is written or sent.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob)) return false;

            bool success = base.DoWorkWriting();
            if (success && _feederMachineJob != null)
            {
                // After a successful write, one file goes to four server groups, combined through
                // the flags.
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName,
                    FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly |
                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic |
                    FeederMachineJob.SendToMachineFlags.ScheduleServersWpt |
                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
            }
            return success;
        }

        protected override void DoWorkWritingQuery()
        {
            // Read once so that the query choice, the deleted-id step and the final timestamp
            // update all follow the same mode.
            bool currentIsDelta = CurrentIsDelta;
            LoggerTimer timer = new LoggerTimer(Log, "(" + (currentIsDelta ? "delta" : "full") + ")");

            FeederSchedule feederSchedule;
            IDbConnection connection = Connection;
            IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(Connection);
            var scheduleQuery = context.Schedule;
            IQueryable<Schedule> schedules;

            // The upper bound sits DeltaFeedFutureBufferSec after the run start and is exclusive.
            // For example, a start of 12:00:00 with a 60-second buffer admits changes before
            // 12:01:00.
            DateTime utcQueryEnd = timer.UtcStartTime.AddSeconds(DeltaFeedFutureBufferSec);
            DateTime maxChangeDate = DateTime.MinValue, maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
            DateTime lastDeletedMaxChangeDate = DateTime.MinValue;
            List<long> feederScheduleDeletedIds = null;
            bool deltaFeed = false;
            // Despite the name, this moves the lower bound backwards. A previous resume point of
            // 10:00:00 with a 30-second buffer gives 09:59:30, so rows changed near the old
            // boundary are read again.
            DateTime maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);
            if (currentIsDelta)
            {
                // A delta run takes rows of any status changed in [lower, upper). A full run
                // ignores dates and takes only rows with the Valid status.
                schedules = scheduleQuery.Where((Schedule c) => (maxChangeDatePrevUtcPlusBuffer <= c.ChangeDate) && (c.ChangeDate < utcQueryEnd));
            }
            else
            {
                schedules = scheduleQuery.Where((Schedule c) => c.StatusTypeId == (int)DataStatusTypes.Valid);
            }
            foreach (Schedule schedule in schedules)
            {
                // Marks that the delta query returned at least one changed row; deleted ids added
                // later do not set it.
                if (currentIsDelta) deltaFeed = true;
                feederSchedule = new FeederSchedule(schedule);
                Add(feederSchedule);
                // Tracks the largest ChangeDate among queried rows only; deleted entries do not
                // affect it.
                if (feederSchedule.ChangeDate > maxChangeDate) maxChangeDate = feederSchedule.ChangeDate;
            }

            if (currentIsDelta)
            {
                // Deleted schedule ids come from the same time window. Each one is added as a
                // FeederSchedule built from the id alone, so the written delta carries the
                // removal.
                feederScheduleDeletedIds = GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.FeederSchedule, connection, Log, out lastDeletedMaxChangeDate);
                if (feederScheduleDeletedIds != null)
                {
                    foreach (long id in feederScheduleDeletedIds)
                    {
                        feederSchedule = new FeederSchedule((int)id);
                        Add(feederSchedule);
                    }
                }
            }

            int countList = CountList;
            // Work continues only for a non-empty list that comes from a full run or a delta with
            // real changes. A delta holding only deletions skips item loading, the resume-date
            // update and the last-feed update.
            if (countList > 0 && (!currentIsDelta || deltaFeed))
            {
                if (AssociatedObjectsOptimizedQueryEnabled)
                {
                    // The count is replaced by ProcessList's result, and a zero result skips item
                    // loading.
                    countList = ProcessList(countList, currentIsDelta);
                }

                if (countList > 0)
                {
                    if (AssociatedObjectsOptimizedQueryEnabled)
                    {
                        // The optimized path loads all items in one query on a fresh context,
                        // passing 60 as the second argument. The other path issues one query per
                        // active schedule.
                        DoQueryOptimizedScheduleAssociatedObjects(FeederUtilityEF.GetHawkDataContextEF(Connection, 60));
                    }
                    else
                    {
                        DoScheduleItemQuery();
                    }
                }
                // The resume point becomes the earlier of the run start and the newest change
                // date, so a future-dated row cannot push it past the start. For example, a start
                // of 12:00 with a newest change at 12:00:20 stores 12:00. Nothing is stored when
                // no row was read.
                if (!maxChangeDate.Equals(DateTime.MinValue)) UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(timer.UtcStartTime, maxChangeDate));
                // Records CurrentFeedTimeUtc as the last delta or full run, depending on the mode.
                UpdateLastFeedUtc(currentIsDelta);
                timer.Counter = CountList;
            }
            timer.Stop();
        }

        protected override DateTime GetChangeDate(FeederSchedule value)
        {
            return value.ChangeDate;
        }

        /// <summary>
        /// Monitor ids arrive as long and are narrowed to the int dictionary key.
        /// </summary>
        protected override object GetMonitorItem(long id)
        {
            return this[(int)id];
        }

        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            // Adds the division-id field to the monitor's search parameters; no extra table
            // records are returned.
            ApplyAdditionalMonitorParameterToDefaultMonitorParameters(new MonitorParameter(MonitorParameterDivisionId, "Division-ID", MonitorParameter.DataType.Integer));

            return null;
        }

        protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<FeederSchedule> listItems, ref string extraTitleInfo)
        {
            // A missing, unparsable or non-positive "d" leaves the list and the title unchanged.
            var divisionId = 0;
            if (parameters.TryGetValue(MonitorParameterDivisionId, out string id)) int.TryParse(id, out divisionId);
            if (0 < divisionId)
            {
                // An empty title gets ":division=5", while an existing one gets "|division=5"
                // appended.
                extraTitleInfo += "" + (!string.IsNullOrEmpty(extraTitleInfo) ? "|" : ":") + "division=" + divisionId;
                if (listItems == null) listItems = new List<FeederSchedule>();
                FeederSchedule feederSchedule;
                var count = listItems.Count;
                // A list with no items triggers a scan of the whole dictionary under
                // _lockDictionary. Otherwise the existing results are filtered in place.
                if (count == 0)
                {
                    lock (_lockDictionary)
                    {
                        foreach (var pair in _dictionary)
                        {
                            feederSchedule = pair.Value;
                            if (divisionId == feederSchedule.DivisionId) listItems.Add(feederSchedule);
                        }
                    }
                }
                else
                {
                    for (var i = 0; i < count; ++i)
                    {
                        feederSchedule = listItems[i];
                        if (divisionId != feederSchedule.DivisionId)
                        {
                            // Decrementing i after a removal re-checks the element that shifted
                            // into that slot. For [A(d1), B(d2), C(d1)] filtered by 1, B is
                            // removed at index 1, C moves to index 1 and is checked next, and the
                            // result is [A, C].
                            listItems.RemoveAt(i--);
                            --count;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolution runs in order: the schedule id directly, unless useParent is set; then the
        /// test folder, climbing parent folders recursively with scheduleId 0; then the product.
        /// isTestSchedule chooses the test or maintenance id at each level. Both ref flags carry
        /// across levels: each folder's UtilizeScheduleSettingParent overwrites useParent, and once
        /// isMissingSomething is set, the later steps are skipped.
        /// </summary>
        public FeederSchedule GetSchedule(int productId, int testFolderId, int scheduleId, bool isTestSchedule, ref bool isMissingSomething, ref bool useParent, Dictionary<int, bool> dictionaryTestFolderIds)
        {
            FeederSchedule feederSchedule = null;
            if (!useParent && 0 < scheduleId)
            {
                feederSchedule = this[scheduleId];
                // A requested schedule id that is absent marks the chain as incomplete rather than
                // falling back to a parent.
                if (feederSchedule == null) isMissingSomething = true;
            }

            // The folder step runs only when FeederTestFolderJob.ValidateTestFolderId accepts the
            // id against dictionaryTestFolderIds.
            if (!isMissingSomething && feederSchedule == null && useParent && FeederTestFolderJob.ValidateTestFolderId(testFolderId, dictionaryTestFolderIds))
            {
                FeederTestFolder testFolder = _feederTestFolderJob[testFolderId];
                if (testFolder != null)
                {
                    useParent = testFolder.UtilizeScheduleSettingParent;
                    scheduleId = isTestSchedule ? testFolder.TestScheduleId : testFolder.MaintenanceScheduleId;
                    if (!useParent && 0 < scheduleId) feederSchedule = this[scheduleId];
                    if (feederSchedule == null && useParent && 0 < testFolder.ParentId)
                    {
                        feederSchedule = GetSchedule(productId, testFolder.ParentId, 0, isTestSchedule, ref isMissingSomething, ref useParent, dictionaryTestFolderIds);
                    }
                }
                else
                {
                    isMissingSomething = true;
                }
            }

            // The product is the last fallback and applies only while useParent is still true
            // after the folder chain.
            if (!isMissingSomething && feederSchedule == null && useParent && 0 < productId)
            {
                FeederProduct feederProduct = _feederProductJob[productId];
                if (feederProduct != null)
                {
                    scheduleId = isTestSchedule ? feederProduct.TestScheduleId : feederProduct.MaintenanceScheduleId;
                    if (0 < scheduleId) feederSchedule = this[scheduleId];
                }
                else
                {
                    isMissingSomething = true;
                }
            }
            return feederSchedule;
        }

        /// <summary>
        /// Issues one database query per active schedule; inactive schedules get no items.
        /// </summary>
        private void DoScheduleItemQuery()
        {
            LoggerTimer timer = new LoggerTimer(Log);
            int count = _list.Count, i = 0;
            int scheduleId = 0;
            FeederSchedule feederSchedule;
            FeederScheduleItem feederScheduleItem;

            IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
            var scheduleItemQuery = context.ScheduleItem;
            // The lambda captures the local scheduleId, and the query is deferred. Each foreach
            // below therefore runs it again with the scheduleId value current at that moment.
            var scheduleItems = scheduleItemQuery.Where((ScheduleItem c) => c.ScheduleId == scheduleId);
            while (i < count)
            {
                feederSchedule = _list[i++];
                if (!feederSchedule.IsActive) continue;
                scheduleId = feederSchedule.Id;
                foreach (ScheduleItem scheduleItem in scheduleItems)
                {
                    feederScheduleItem = new FeederScheduleItem(scheduleItem);
                    feederSchedule.AddScheduleItem(feederScheduleItem);
                    ++timer.Counter;
                }
            }
            timer.Stop();
        }

        private void DoQueryOptimizedScheduleAssociatedObjects(IHawkDataContext context)
        {
            var countList = _list != null ? _list.Count : 0;
            if (countList == 0) return;
            LoggerTimer timer = new LoggerTimer(Log);

            var scheduleItemQuery = context.ScheduleItem.Select(c => c);
            // Only active schedules are keyed here. ToDictionary throws if two list entries share
            // an Id.
            Dictionary<int, FeederSchedule> scheduleDict = _list.Where(x => x.IsActive).ToDictionary(f => f.Id);

            // Up to MaxItemsForFullScan schedules, the query filters by their ids. Beyond that, it
            // reads the whole ScheduleItem table and drops unmatched rows through TryGetValue
            // below. countList includes inactive schedules.
            if (countList <= MaxItemsForFullScan) scheduleItemQuery = scheduleItemQuery.Where(item => scheduleDict.Keys.Contains(item.ScheduleId));
            foreach (var scheduleItem in scheduleItemQuery)
            {
                if (scheduleDict.TryGetValue(scheduleItem.ScheduleId, out var schedule))
                {
                    schedule.AddScheduleItem((new FeederScheduleItem(scheduleItem)));
                    ++timer.Counter;
                }
            }

            timer.Stop();
        }

        private void UpdateLastFeedUtc(bool isDelta)
        {
            // The value is written through the parameter container under the name registered in
            // AddParameters.
            if (isDelta) _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            else _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
        }

        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            // Both the instance property and the stored parameter are updated, so the next delta
            // run starts from this point.
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }
    }
}
