/*
 * Builds and serves an in-memory dictionary of test flyweights keyed by test id. A writer process
 * fills it from the Test table by delta or full queries, adds deleted ids from the change log and
 * attaches synthetic location and group associations. The result is written to a compressed feeder
 * file, and reader processes load that file back. Static configuration values reach the job
 * through parameter handlers registered by AddParameters and are copied into the instance by
 * Initialize. Init creates the single instance and must run only once, and the dependent feeder
 * singletons must exist before Initialize runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Alerts
{
    [Obsolete("With the 'AlertNotificationService' being deprecated in the 2021 Cassiopeia release, we can remove the use of this class.")]
    public class AlertFeederTestFlyweightJob : DictionaryDeltaFullFeederJob<long, AlertFeederTestFlyweight>, IFeederTestJob
    {
        public const string ClassName = "AlertFeederTestFlyweightJob";
        private const string FeederJobType = "AlertTestFlyweight";
        private const string FeederFileName = "alert_feeder_test_flyweight.dat.gz";
        /// <summary>
        /// Parameter names and descriptions are built from FeederJobType, so this one becomes
        /// "LastDeltaFeedAlertTestFlyweightUtc". The same names are used both to register the
        /// parameters and to look them up later in UpdateLastFeedUtc and
        /// UpdateMaxChangeDatePrevUtc.
        /// </summary>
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
        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);
        /// <summary>
        /// These statics are written by the OnSetValue handlers added in AddParameters and are read
        /// once by Initialize. A value set after Initialize does not reach the instance properties
        /// through this path.
        /// </summary>
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;
        /// <summary>
        /// The container passed to AddParameters is kept so that feed timestamps can be written
        /// back into it after each successful writing query.
        /// </summary>
        private static ConfigParameterContainer _parameters;
        private static int _runFreqSecDeltaStatic = RunFreqSecDeltaLimits.DefaultInt;
        private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;
        /// <summary>
        /// Guards the check-and-create sequence in Init so that two concurrent callers cannot both
        /// create an instance.
        /// </summary>
        private static object _lockTest = new object();
        private static AlertFeederTestFlyweightJob _instance;
        /// <summary>
        /// Resolved from the other feeder singletons in Initialize, which throws if any of them is
        /// missing. Of these, only _feederMachineJob is used in this class, in DoWorkWriting.
        /// </summary>
        private FeederClientJob _feederClientJob;
        private FeederDivisionJob _feederDivisionJob;
        private FeederMachineJob _feederMachineJob;
        private FeederProductJob _feederProductJob;
        private FeederScheduleJob _feederScheduleJob;
        private FeederSyntheticLocationJob _feederSyntheticLocationJob;
        private FeederSyntheticLocationGroupJob _feederSyntheticLocationGroupJob;
        private FeederTestFolderJob _feederTestFolderJob;

        public static AlertFeederTestFlyweightJob Instance
        {
            get { return _instance; }
        }
        /// <summary>
        /// Explicit interface implementation that passes the base dictionary count through to
        /// IFeederTest consumers.
        /// </summary>
        int IFeederTestJob.CountDictionary { get { return base.CountDictionary; } }
        public override string MonitorName { get { return "alert-test-flyweight"; } }
        public override string MonitorDescription { get { return string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information " +
                                                                                                 " via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML (like 'json').", FeederJobType); } }
        /// <summary>
        /// The constructor is protected, so outside subclasses the only way to create an instance
        /// is Init. IsCompressed is set to true to match the .gz feeder file name passed to the
        /// base.
        /// </summary>
        protected AlertFeederTestFlyweightJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, AlertFeederTestFlyweightJob.FeederFileName)
        {
            IsCompressed = true;
        }
        /// <summary>
        /// When isHost is true, only the max-cached-metrics parameter is registered. The
        /// run-frequency and timestamp parameters exist only when isHost is false, and the writing
        /// path later indexes _parameters by those names.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;

            ConfigParameter runFreqSecDelta;
            ConfigParameter runFreqSecFull;
            ConfigParameter lastDeltaFeedUtc;
            ConfigParameter lastFullFeedUtc;
            ConfigParameter maxChangeDatePrevUtc;

            if (!isHost)
            {
                runFreqSecDelta = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, RunFreqSecDeltaLimits);
                // Each handler casts the sender back to ConfigParameter and copies its typed value
                // into the matching static. Initialize picks these statics up.
                runFreqSecDelta.OnSetValue += (sender, e) => { _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(runFreqSecDelta);
                runFreqSecFull = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, RunFreqSecFullLimits);
                runFreqSecFull.OnSetValue += (sender, e) => { _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(runFreqSecFull);
                lastDeltaFeedUtc = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                lastDeltaFeedUtc.OnSetValue += (sender, e) => { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(lastDeltaFeedUtc);
                lastFullFeedUtc = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                lastFullFeedUtc.OnSetValue += (sender, e) => { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(lastFullFeedUtc);
                maxChangeDatePrevUtc = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                maxChangeDatePrevUtc.OnSetValue += (sender, e) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(maxChangeDatePrevUtc);
            }

            var maxCachedMetrics = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits);
            maxCachedMetrics.OnSetValue += (sender, e) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(maxCachedMetrics);
        }
        /// <summary>
        /// A second call throws SingletonAlreadyInitializedException. On success, the instance is
        /// registered with the monitor query singleton, so monitor lookups by id reach
        /// GetMonitorItem.
        /// </summary>
        public static AlertFeederTestFlyweightJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockTest)
            {
                if (_instance == null)
                {
                    _instance = new AlertFeederTestFlyweightJob(useConnection, useConnectionWithDictionary);
                    MonitorQuerySingleton.Instance.Add((IMonitorQuery)_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            return _instance;
        }
        /// <summary>
        /// Counts Test rows whose ChangeDate lies in the inclusive window. A row counts as an
        /// insert if it was created inside the window and as an update otherwise. For example, with
        /// the window 10:00–10:05, a row created at 09:00 and changed at 10:02 is an update, while
        /// one created at 10:01 is an insert.
        /// </summary>
        public static void GetModifiedTestCounters(DateTime utcMinChangeDate, DateTime utcMaxChangeDate, IDbConnection connection, ILogger log, out int countInserts, out int countUpdates, out int countDeletes)
        {
            var logTimer = new LoggerTimer(log);
            var dataContext = FeederUtilityEF.GetHawkDataContextEF(connection);
            var testTable = dataContext.Test;

            countInserts = 0;
            countUpdates = 0;
            countDeletes = 0;

            foreach (Test test in testTable.Where(c => c.ChangeDate >= utcMinChangeDate && c.ChangeDate <= utcMaxChangeDate))
            {
                if (test.CreateDate >= utcMinChangeDate)
                {
                    ++countInserts;
                }
                else
                {
                    ++countUpdates;
                }
            }

            var utcResult = DateTime.MinValue;
            // The deletion window is widened by 1 ms before the minimum and 1 minute after the
            // maximum, so deletes can count rows just outside the change window. utcResult is
            // filled by the call but not used afterwards. A null list leaves countDeletes at zero.
            var list = ChangeLogUtilityEF.GetMostRecentDeletedObjects(utcMinChangeDate.AddMilliseconds(-1), utcMaxChangeDate.AddMinutes(1), AvailableObjectType.Test, connection, log, ref utcResult);
            if (list != null)
            {
                countDeletes = list.Count;
            }

            logTimer.Suffix = string.Format(CultureInfo.InvariantCulture, "inserts={0}, updates={1}, deletes={2}", countInserts, countUpdates, countDeletes);
            logTimer.Stop();
        }
        /// <summary>
        /// Persisted dates are passed through ChangeDateLimits.Validate before they are assigned,
        /// so out-of-range stored values are corrected first. base.Initialize runs last, after
        /// every property is set and every dependency has been checked.
        /// </summary>
        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;
            _lastDeltaFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
            _lastFullFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
            _maxChangeDatePrevUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
            LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
            LastFullFeedUtc = _lastFullFeedUtcStatic;
            MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
            RunFreqSecDelta = _runFreqSecDeltaStatic;
            RunFreqSecFull = _runFreqSecFullStatic;

            // Each dependency is fetched from its static Instance, and a null throws
            // SingletonNotInitializedException. Those jobs must therefore be initialized before
            // this one.
            _feederClientJob = FeederClientJob.Instance;
            if (_feederClientJob == null)
            {
                throw new SingletonNotInitializedException("FeederClientJob");
            }
            _feederDivisionJob = FeederDivisionJob.Instance;
            if (_feederDivisionJob == null)
            {
                throw new SingletonNotInitializedException("FeederDivisionJob");
            }
            _feederMachineJob = FeederMachineJob.Instance;
            if (_feederMachineJob == null)
            {
                throw new SingletonNotInitializedException("FeederMachineJob");
            }
            _feederProductJob = FeederProductJob.Instance;
            if (_feederProductJob == null)
            {
                throw new SingletonNotInitializedException("FeederProductJob");
            }
            _feederScheduleJob = FeederScheduleJob.Instance;
            if (_feederScheduleJob == null)
            {
                throw new SingletonNotInitializedException("FeederScheduleJob");
            }
            _feederSyntheticLocationJob = FeederSyntheticLocationJob.Instance;
            if (_feederSyntheticLocationJob == null)
            {
                throw new SingletonNotInitializedException("FeederSyntheticLocationJob");
            }
            _feederSyntheticLocationGroupJob = FeederSyntheticLocationGroupJob.Instance;
            if (_feederSyntheticLocationGroupJob == null)
            {
                throw new SingletonNotInitializedException("FeederSyntheticLocationGroupJob");
            }
            _feederTestFolderJob = FeederTestFolderJob.Instance;
            if (_feederTestFolderJob == null)
            {
                throw new SingletonNotInitializedException("FeederTestFolderJob");
            }

            base.Initialize();
        }
        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader((byte)8);
        }
        /// <summary>
        /// MaxChangeDatePrevUtc is captured before the base read replaces the dictionary. The
        /// newest ChangeDate found after the read then raises it, and it is never lowered. For
        /// example, a previous value of 08:00 with loaded items at 07:50 and 08:10 yields 08:10.
        /// </summary>
        protected override bool DoWorkReading()
        {
            var maxChangeDatePrev = MaxChangeDatePrevUtc;
            var result = base.DoWorkReading();

            // The dictionary is scanned under _lockDictionary so it cannot be swapped or changed
            // by other threads during the scan.
            lock (_lockDictionary)
            {
                if (0 < CountDictionary)
                {
                    foreach (KeyValuePair<long, AlertFeederTestFlyweight> metric in _dictionary)
                    {
                        var changeDate = metric.Value.ChangeDate;
                        if (changeDate > maxChangeDatePrev)
                        {
                            maxChangeDatePrev = changeDate;
                        }
                    }
                }
            }

            MaxChangeDatePrevUtc = maxChangeDatePrev;
            return result;
        }
        /// <summary>
        /// If the machine job rejects this job, writing is skipped and false is returned without
        /// querying or writing the file.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            return base.DoWorkWriting();
        }
        protected override void DoWorkWritingQuery()
        {
            // CurrentIsDelta is read once, so the query choice, the delete lookup and the
            // timestamp updates all follow the same mode for this run.
            var currentIsDelta = CurrentIsDelta;
            var logTimer = new LoggerTimer(Log, string.Concat("(", (currentIsDelta ? "delta" : "full"), ")"));
            AlertFeederTestFlyweight metric = null;
            var connection = Connection;
            var dataContext = FeederUtilityEF.GetHawkDataContextEF(connection);
            var testTable = dataContext.Test;
            IQueryable<Test> test = null;
            var currentFeedTimeUtcBackup = logTimer.UtcStartTime;
            // The upper bound of the delta window is the feed start time moved forward by
            // DeltaFeedFutureBufferSec. The same start time also caps how far the resume point can
            // advance.
            var utcQueryEnd = currentFeedTimeUtcBackup.AddSeconds(DeltaFeedFutureBufferSec);
            var utcMaxChangeDate = DateTime.MinValue;
            var maxChangeDatePrev = MaxChangeDatePrevUtc;
            var utcResult = DateTime.MinValue;
            var list = (List<long>)null;
            var received = false;

            // The lower bound moves back from the last resume point by DeltaFeedBackwardsBufferSec
            // so that rows near the boundary are read again. For example, a resume point of
            // 12:00:00 with a 30-second buffer gives 11:59:30.
            var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrev.AddSeconds(-DeltaFeedBackwardsBufferSec);
            if (currentIsDelta)
            {
                test = testTable.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd);
            }
            else
            {
                // A full feed ignores change dates and loads only tests whose status is Active.
                test = testTable.Where(c => c.StatusTypeId == (short)AvailableStatusType.Active);
            }

            foreach (Test data in test)
            {
                // received is set only for changed rows in a delta. Deleted ids added below do not
                // set it.
                if (currentIsDelta)
                {
                    received = true;
                }
                metric = new AlertFeederTestFlyweight(data);
                Add(metric);
                // Tracks the newest ChangeDate among the queried rows. It stays at MinValue when
                // no row came back.
                if (data.ChangeDate > utcMaxChangeDate)
                {
                    utcMaxChangeDate = data.ChangeDate;
                }
            }

            if (currentIsDelta)
            {
                // Deleted test ids from the change log, over the same buffered window, are added
                // as flyweights built from the id alone.
                list = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.Test, connection, Log, ref utcResult, true);
                if (list != null)
                {
                    foreach (var item in list)
                    {
                        metric = new AlertFeederTestFlyweight(item);
                        Add(metric);
                    }
                }
            }

            // Associations are loaded and timestamps advanced only when items were collected and,
            // for a delta, at least one changed row was read. A delta holding only deletions
            // leaves the resume point and the last-feed time unchanged.
            if ((0 < CountList) && (!currentIsDelta || received))
            {
                // Groups are queried before locations. Both walk the collected list and touch only
                // active items.
                DoQueryAssociatedSyntheticLocationGroups();
                DoQueryAssociatedSyntheticLocations();

                if (!utcMaxChangeDate.Equals(DateTime.MinValue))
                {
                    // The new resume point is the earlier of the feed start time and the newest
                    // change date. A row dated in the future therefore cannot push the next
                    // delta's starting point past the current run.
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(currentFeedTimeUtcBackup, utcMaxChangeDate));
                }

                UpdateLastFeedUtc(currentIsDelta);
                logTimer.Counter = CountList;
            }
            logTimer.Stop();
        }
        protected override DateTime GetChangeDate(AlertFeederTestFlyweight value)
        {
            return value.ChangeDate;
        }
        protected override object GetMonitorItem(long id)
        {
            return this[id];
        }
        public IFeederTest GetTest(long testId)
        {
            return this[testId];
        }
        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it without holding
        /// _lockDictionary. It returns null when no dictionary has been loaded. Capacity is set to
        /// 1 + 2 × count, for example 201 for 100 entries.
        /// </summary>
        public IDictionary<long, IFeederTest> GetDictionaryData()
        {
            IDictionary<long, IFeederTest> metrics = null;
            lock (_lockDictionary)
            {
                if (_dictionary != null)
                {
                    metrics = new Dictionary<long, IFeederTest>(1 + 2 * _dictionary.Count);
                    foreach (KeyValuePair<long, AlertFeederTestFlyweight> metric in _dictionary)
                    {
                        metrics[metric.Key] = metric.Value;
                    }
                }
            }

            return metrics;
        }
        /// <summary>
        /// Runs one association query per active list item, filtered by the Test object type and
        /// the item's id. The loop stops adding for an item as soon as AddSyntheticLocationId
        /// returns false. The timer counter counts only the ids that were accepted.
        /// </summary>
        private void DoQueryAssociatedSyntheticLocations()
        {
            var logTimer = new LoggerTimer(Log);
            var connection = Connection;
            var dataContext = FeederUtilityEF.GetHawkDataContextEF(connection);
            var locationAssociations = dataContext.AssociatedSyntheticLocation;
            var testId = 0L;
            // The list length is read once, so only the items present when the method starts are
            // processed.
            var maxCountList = _list.Count;
            var count = 0;

            while (count < maxCountList)
            {
                var data = _list[count++];
                if (data.IsActive)
                {
                    testId = data.Id;
                    foreach (var test in locationAssociations.Where(c => c.ObjectTypeId == (short)AvailableObjectType.Test && c.ObjectId == testId))
                    {
                        if (!data.AddSyntheticLocationId(test.SyntheticLocationId))
                        {
                            break;
                        }
                        ++logTimer.Counter;
                    }
                }
            }

            logTimer.Stop();
        }
        /// <summary>
        /// Same per-item pattern as DoQueryAssociatedSyntheticLocations, applied to synthetic
        /// location group associations and AddSyntheticLocationGroupId.
        /// </summary>
        private void DoQueryAssociatedSyntheticLocationGroups()
        {
            var logTimer = new LoggerTimer(Log);
            var connection = Connection;
            var dataContext = FeederUtilityEF.GetHawkDataContextEF(connection);
            var locationGroupAssociations = dataContext.AssociatedSyntheticLocationGroup;
            var testId = 0L;
            var maxCountList = _list.Count;
            var count = 0;

            while (count < maxCountList)
            {
                var data = _list[count++];
                if (data.IsActive)
                {
                    testId = data.Id;
                    foreach (var test in locationGroupAssociations.Where(c => c.ObjectTypeId == (short)AvailableObjectType.Test && c.ObjectId == testId))
                    {
                        if (!data.AddSyntheticLocationGroupId(test.SyntheticLocationGroupId))
                        {
                            break;
                        }
                        ++logTimer.Counter;
                    }
                }
            }

            logTimer.Stop();
        }
        /// <summary>
        /// Stores CurrentFeedTimeUtc in the delta or full timestamp parameter, depending on the run
        /// mode. The indexed entry exists only if AddParameters ran with isHost false.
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
        /// Updates both the instance property used by the next run and the stored parameter, so the
        /// resume point can be reloaded through the parameter's handler.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }
    }
}
