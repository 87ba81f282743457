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
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
    /// <summary>
    /// Feeds the reporting view of the tests (ReportFeederTestFlyweight) from the test table in
    /// full and delta feeds. With AllowInactiveTests the full feed also takes tests made inactive
    /// within MaxInactiveChangeDateAgeInDays, so reports over recent data still find them; with
    /// LoadSyntheticLocationData the locations and location groups of each test are attached.
    /// </summary>
    public class ReportFeederTestFlyweightJob : DictionaryDeltaFullFeederJob<long, ReportFeederTestFlyweight>, IFeederTestJob
    {
        public const string ClassName = "ReportFeederTestFlyweightJob";
        private const string FeederJobType = "ReportTest";
        private const string FeederFileName = "report_feeder_test.dat.gz";

        /// <summary>
        /// Default 45 days; configured values are held between 1 and 400.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits MaxInactiveChangeDateAgeInDaysLimits = new ConfigParameterIntegerLimits(45, 1, 400);

        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
        private const string ParameterMaxInactiveChangeDateAgeInDays = "MaxInactiveChangeDateAgeInDays";

        private static readonly object _lockInstance = new object();
        private static ReportFeederTestFlyweightJob _instance;
        private static ConfigParameterContainer _parameters;
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;
        private static int _runFreqSecDeltaStatic = RunFreqSecDeltaLimits.DefaultInt;
        private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;

        protected ReportFeederTestFlyweightJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            // The feed file is written compressed, in line with the .gz suffix of FeederFileName.
            IsCompressed = true;
        }

        public static ReportFeederTestFlyweightJob Instance => _instance;

        /// <summary>Days an inactive test (or site) stays in the feeds after its last change.</summary>
        public static int MaxInactiveChangeDateAgeInDays { get; private set; } = MaxInactiveChangeDateAgeInDaysLimits.DefaultInt;

        public bool AllowInactiveTests { get; set; }
        public bool LoadSyntheticLocationData { get; set; }

        public override string MonitorName => "report-test";

        public override string MonitorDescription => string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information via the parameter 'id'; search by name via the parameter 'name'.", FeederJobType);

        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = false)
        {
            _parameters = parameters;
            ConfigParameter configParameter;
            // A host registers only the inactive-age and metric-cache parameters; the feed
            // frequencies and resume dates are not registered there.
            if (!isHost)
            {
                configParameter = new ConfigParameter(ParameterRunFreqSecDelta, "Frequency (sec) of the delta feed of the report tests.", RunFreqSecDeltaLimits);
                // Handlers write to statics because the parameters can be set before Init creates
                // the instance; Initialize copies the statics onto the instance.
                configParameter.OnSetValue += (sender, args) => { _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(configParameter);
                configParameter = new ConfigParameter(ParameterRunFreqSecFull, "Frequency (sec) of the full feed of the report tests.", RunFreqSecFullLimits);
                configParameter.OnSetValue += (sender, args) => { _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(configParameter);
                configParameter = new ConfigParameter(ParameterLastDeltaFeedUtc, "Most recent time (utc) of the delta feed of the report tests.", DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                configParameter.OnSetValue += (sender, args) => { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(configParameter);
                configParameter = new ConfigParameter(ParameterLastFullFeedUtc, "Most recent time (utc) of the full feed of the report tests.", DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                configParameter.OnSetValue += (sender, args) => { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(configParameter);
                configParameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, "Maximum change date (utc) of the last report-test feed; delta feeds resume from it.", DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                configParameter.OnSetValue += (sender, args) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(configParameter);
            }
            configParameter = new ConfigParameter(ParameterMaxInactiveChangeDateAgeInDays, "Days an inactive test or site stays in the feeds after its last change.", MaxInactiveChangeDateAgeInDaysLimits);
            configParameter.OnSetValue += (sender, args) => { MaxInactiveChangeDateAgeInDays = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(configParameter);
            configParameter = new ConfigParameter(ParameterMaxCachedMetrics, "Max number of cached report-test feeder metrics.", MaxCachedMetricLimits);
            configParameter.OnSetValue += (sender, args) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(configParameter);
        }

        public static ReportFeederTestFlyweightJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            // The lock makes concurrent Init calls create one instance; any later call throws.
            lock (_lockInstance)
            {
                if (_instance != null)
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
                _instance = new ReportFeederTestFlyweightJob(useConnection, useConnectionWithDictionary);
                MonitorQuerySingleton.Instance.Add(_instance);
            }
            return _instance;
        }

        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;
            // Stored dates go through ChangeDateLimits.Validate before they bound a query, which
            // also covers the DateTime.MinValue default.
            LastDeltaFeedUtc = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
            LastFullFeedUtc = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
            MaxChangeDatePrevUtc = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
            RunFreqSecDelta = _runFreqSecDeltaStatic;
            RunFreqSecFull = _runFreqSecFullStatic;
            // Runs last so the base sees the configured frequencies and dates.
            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(2);
        }

        protected override bool DoWorkWriting()
        {
            // Nothing is written unless validation passes, and the file goes to the partition
            // updater services only after a successful write.
            if (!MachineJobUtility.ValidateFeederJob(this, FeederMachineJob.Instance))
                return false;
            bool success = base.DoWorkWriting();
            if (success && FeederMachineJob.Instance != null)
                FeederMachineJob.Instance.SendFileToServers(DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices);
            return success;
        }

        protected override void DoWorkWritingQuery()
        {
            bool isDelta = CurrentIsDelta;
            ILogger logger = Log;
            var timer = new LoggerTimer(logger, "(" + (isDelta ? "delta" : "full") + ")");
            IDbConnection connection = Connection;
            IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(connection, 300);
            DateTime utcStartTime = timer.UtcStartTime;
            DateTime utcQueryEnd = utcStartTime.AddSeconds(DeltaFeedFutureBufferSec);
            // The delta window reaches DeltaFeedBackwardsBufferSec back before the last resume
            // date, so rows committed late with an older change date are still read. With a 60 s
            // buffer and a resume date of 12:00:00, the window starts at 11:59:00.
            DateTime maxChangeDatePrevUtcPlusBuffer = MaxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);
            // Inactive tests count as recent when changed within MaxInactiveChangeDateAgeInDays
            // before the query end; with 45 days, a test deactivated 46 days earlier is left out.
            DateTime minInactiveChangeDate = utcQueryEnd.AddDays(-MaxInactiveChangeDateAgeInDays);
            DateTime utcMaxChangeDate = DateTime.MinValue;
            DateTime utcMaxSecondaryChangeDate = DateTime.MinValue;
            bool isNewDataFound = false;

            IQueryable<Test> query;
            // A delta takes every changed test whatever its status, so deactivations reach the
            // report. A full feed takes active tests (StatusTypeId 0), plus recently changed
            // inactive ones when AllowInactiveTests is set.
            if (isDelta)
                query = context.Test.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd);
            else if (AllowInactiveTests)
                query = context.Test.Where(c => c.StatusTypeId == 0 || c.ChangeDate >= minInactiveChangeDate);
            else
                query = context.Test.Where(c => c.StatusTypeId == 0);

            var listAdded = new List<ReportFeederTestFlyweight>();
            foreach (Test record in query)
            {
                isNewDataFound = true;
                var test = new ReportFeederTestFlyweight(record);
                listAdded.Add(test);
                Add(test);
                if (record.ChangeDate > utcMaxChangeDate)
                    utcMaxChangeDate = record.ChangeDate;
            }

            // Only tests read in this run get locations; the id-only deletion entries added below
            // get none.
            if (LoadSyntheticLocationData && 0 < listAdded.Count)
            {
                LoadSyntheticLocations(context, listAdded);
            }

            if (isDelta)
            {
                // Each deleted test is fed as an id-only flyweight so consumers can drop it.
                List<long> deletedIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.Test, connection, logger, ref utcMaxSecondaryChangeDate, true);
                if (deletedIds != null)
                {
                    foreach (long deletedId in deletedIds)
                    {
                        Add(new ReportFeederTestFlyweight(deletedId));
                    }
                }
            }

            // A delta that found only deletions advances neither the resume date nor the last-feed
            // time, so the next delta reads the same window and those deletions again.
            if (0 < CountList && (!isDelta || isNewDataFound))
            {
                // The resume date is capped at the run start. Rows dated in the future (up to the
                // future buffer) therefore cannot move the next delta past rows changed meanwhile:
                // start 10:00:00 with max change 10:00:20 stores 10:00:00.
                if (!utcMaxChangeDate.Equals(DateTime.MinValue))
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcStartTime, utcMaxChangeDate));
                UpdateLastFeedUtc(isDelta);
                timer.Counter = CountList;
            }
            timer.Stop();
        }

        /// <summary>Attaches the locations and location groups associated with the fed tests.</summary>
        private static void LoadSyntheticLocations(IHawkDataContext context, List<ReportFeederTestFlyweight> tests)
        {
            // GroupBy keeps the last flyweight per id, so a repeated id cannot make ToDictionary
            // throw.
            var dictionaryTests = tests.GroupBy(t => t.Id).ToDictionary(g => g.Key, g => g.Last());
            var testIds = dictionaryTests.Keys.ToList();
            byte objectTypeTest = (byte)AvailableObjectType.Test;
            // Contains on the id list becomes an SQL IN filter; a full feed passes every fed test
            // id.
            foreach (var association in context.AssociatedSyntheticLocation.Where(a => a.ObjectTypeId == objectTypeTest && testIds.Contains(a.ObjectId)))
            {
                if (dictionaryTests.TryGetValue(association.ObjectId, out var test))
                    test.AddSyntheticLocationId(association.SyntheticLocationId);
            }
            foreach (var association in context.AssociatedSyntheticLocationGroup.Where(a => a.ObjectTypeId == objectTypeTest && testIds.Contains(a.ObjectId)))
            {
                if (dictionaryTests.TryGetValue(association.ObjectId, out var test))
                    test.AddSyntheticLocationGroupId(association.SyntheticLocationGroupId);
            }
        }

        /// <summary>The fed tests that carry the full test view (IFeederTest), by id.</summary>
        public IDictionary<long, IFeederTest> GetDictionaryData()
        {
            // Returns a snapshot taken under the dictionary lock. Entries that are not IFeederTest
            // are skipped, and the result is null when there is no dictionary yet.
            lock (_lockDictionary)
            {
                return _dictionary?.Where(pair => pair.Value is IFeederTest).ToDictionary(pair => pair.Key, pair => (IFeederTest)(object)pair.Value);
            }
        }

        public IFeederTest GetTest(long testId) => this[testId] as IFeederTest;

        protected override DateTime GetChangeDate(ReportFeederTestFlyweight value)
        {
            return value.ChangeDate;
        }

        protected override object GetMonitorItem(long id)
        {
            return this[id];
        }

        private void UpdateLastFeedUtc(bool isDelta)
        {
            // Without registered parameters, the feed time is not persisted.
            if (_parameters == null) return;
            _parameters[isDelta ? ParameterLastDeltaFeedUtc : ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
        }

        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            // The instance value changes even without parameters, so later deltas in this process
            // resume from it.
            MaxChangeDatePrevUtc = value;
            if (_parameters != null)
                _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }
    }
}
