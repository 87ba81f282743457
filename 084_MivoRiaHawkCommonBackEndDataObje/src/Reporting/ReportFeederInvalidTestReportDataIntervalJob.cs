/*
 * Loads invalid test report data intervals into an in-memory feeder dictionary through the generic
 * base job, and exposes the job as a process-wide singleton created by Init. GetQuery supplies the
 * Entity Framework query the base runs: delta loads take rows changed since the previous maximum
 * change date, and full loads take successful rows; both are limited to the date window of
 * _invalidDataContainerNew. Initialize runs after data retrieval and resolves the other feeder
 * singletons, so those must be initialized first. GetTestDictionaryForDataCleanup gathers entries
 * that still need cleanup for a partition, widens the date range until no further already-cleaned
 * overlapping intervals are found, and groups the result by test into date containers.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Log;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces.DataTypes;

using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
    /// <summary>
    /// Summary description for ReportFeederInvalidTestReportDataIntervalJob.
    /// </summary>
    public class ReportFeederInvalidTestReportDataIntervalJob : ReportFeederDataIntervalBaseJob<InvalidTestReportDataInterval, ReportFeederInvalidTestReportDataInterval>
    {
        #region Private members

        /// <summary>
        /// Passed to the base constructor by Init as the feeder file name.
        /// </summary>
        private const string FeederFileName = "interval_test_report_data_interval.dat.gz";

        /// <summary>
        /// Shared by AddParameters, which registers these limits, and the constructor, which passes
        /// DefaultInt to the base as the maximum-days value.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxDaysLimits = new ConfigParameterIntegerLimits(365, 40, 1500);
        /// <summary>
        /// Assigned once by Init under the lock; until then Instance returns null.
        /// </summary>
        private static ReportFeederInvalidTestReportDataIntervalJob _instance;

        /// <summary>
        /// Resolved in Initialize. The client and product jobs stay null outside the updater
        /// service, which is why their lookups use the null-conditional operator.
        /// </summary>
        FeederClientJob _feederClientJob;
        FeederProductJob _feederProductJob;
        ReportFeederTestFlyweightJob _feederTestFlyweightJob;

        ReportFeederDivisionJob _feederDivisionJob;

        #endregion

        #region Properties

        /// <summary>
        /// Singleton property for ReportFeederInvalidTestReportDataIntervalJob.
        /// </summary>
        public static ReportFeederInvalidTestReportDataIntervalJob Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// AvailableObjectType.
        /// </summary>
        protected override AvailableObjectType ObjectType 
        {
            get { return AvailableObjectType.ReportInvalidTestReportDataInterval; }
        }

        /// <summary>
        /// MonitorRecordName and MonitorName are the names this job reports under once Init has
        /// registered it with MonitorQuerySingleton.
        /// </summary>
        public override string MonitorRecordName
        {
            get { return "invalid-data-interval"; }
        }

        public override string MonitorName
        {
            get { return "invalid-test-report-data-interval"; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Protected ReportFeederInvalidTestReportDataIntervalJob Constructor.
        /// </summary>
        /// <remarks>
        /// Protected ReportFeederInvalidTestReportDataIntervalJob Constructor.
        /// </remarks>
        /// <param name='useConnection'>
        /// Use a connection rather than a data reader for queries.
        /// </param>
        /// <param name='useConnectionWithDictionary'>
        /// Use a connection rather than a data reader for dictionary queries.
        /// </param>
        /// <param name='isUpdaterService'>
        /// True if the service is an updater service.
        /// </param>
        /// <param name='feederFileName'>
        /// Name of the feeder file.
        /// </param>
        protected ReportFeederInvalidTestReportDataIntervalJob(bool useConnection, bool useConnectionWithDictionary, bool isUpdaterService, string feederFileName)
            : base(useConnection, useConnectionWithDictionary, isUpdaterService,
                feederFileName, ParameterMaxDaysLimits.DefaultInt)
        {
        }

        #endregion

        #region Init methods

        /// <summary>
        /// Static method to add parameters.
        /// </summary>
        /// <param name="parameters">
        /// Parameters collection to be populated.
        /// </param>
        /// <param name="isHost">
        /// True if host.
        /// </param>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            // Uses the same limits object as the constructor, so the registered parameter and the
            // default passed to the base stay consistent.
            AddParametersInternal(parameters, isHost, ParameterMaxDaysLimits);
        }

        /// <summary>
        /// Initialize the singleton ReportFeederInvalidTestReportDataIntervalJob.
        /// Must be called before Instance property operational.
        /// </summary>
        /// <param name='useConnection'>
        /// Use a connection rather than a data reader for queries.
        /// </param>
        /// <param name='useConnectionWithDictionary'>
        /// Use a connection rather than a data reader for dictionary queries.
        /// </param>
        /// <param name='isUpdaterService'>
        /// True if the service is an updater service.
        /// </param>
        /// <returns>
        /// ReportFeederInvalidTestReportDataIntervalJob.
        /// </returns>
        public static ReportFeederInvalidTestReportDataIntervalJob Init(bool useConnection, bool useConnectionWithDictionary, bool isUpdaterService)
        {
            // Holding the lock makes the null check and the assignment one step, so two concurrent
            // callers cannot both construct an instance; any later call throws
            // SingletonAlreadyInitializedException.
            lock (_lockInvalidTestReportDataInterval)
            {
                if (_instance == null)
                {
                    _instance = new ReportFeederInvalidTestReportDataIntervalJob(useConnection, useConnectionWithDictionary,
                        isUpdaterService, FeederFileName);
                    
                    // Registration happens only on the first, successful construction.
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
        /// Factory overrides the base uses to wrap a loaded row or to create an entry from an id
        /// alone.
        /// </summary>
        protected override ReportFeederInvalidTestReportDataInterval CreateFeederDataInterval(InvalidTestReportDataInterval item)
        {
            return new ReportFeederInvalidTestReportDataInterval(item);
        }

        protected override ReportFeederInvalidTestReportDataInterval CreateFeederDataInterval(int id)
        {
            return new ReportFeederInvalidTestReportDataInterval(id);
        }

        #endregion

        #region GetQuery method

        protected override IQueryable<InvalidTestReportDataInterval> GetQuery(IDbConnection conn, bool isDelta, DateTime maxChangeDatePrevUtc, DateTime utcNow)
        {
            // The context is opened on the caller's connection with the job's QueryTimeout.
            IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(conn, QueryTimeout);

            IQueryable<InvalidTestReportDataInterval> returnValue = context.InvalidTestReportDataInterval;

            if (isDelta)
            {
                // Delta load: the change-date window is half-open, from the previous maximum up to
                // but not including utcNow, so a row changed exactly at utcNow falls into the next
                // run. No status filter is applied. The interval must overlap the container's
                // window: it starts before the day after UtcDateMax and ends on or after
                // UtcDateMin.
                returnValue = returnValue.Where(c =>
                    ((c.ChangeDate >= maxChangeDatePrevUtc && c.ChangeDate < utcNow)
                    && (c.IntervalStart < _invalidDataContainerNew.UtcDateMax.AddDays(1))
                    && (c.IntervalEnd >= _invalidDataContainerNew.UtcDateMin))
                );
            }
            else
            {
                // Full load: only rows with Success status. The same overlap test is used, except
                // that the upper bound is inclusive.
                returnValue = returnValue.Where(c =>
                 ((c.StatusTypeId == (int)AvailableStatusType.Success)
                    && (c.IntervalStart <= _invalidDataContainerNew.UtcDateMax.AddDays(1))
                    && (c.IntervalEnd >= _invalidDataContainerNew.UtcDateMin)));
            }

            return returnValue;
        }

        #endregion

        /// <summary>
        /// Called after the data is retrieved. Do additional initialization of the FeederJob.
        /// </summary>
        protected override void Initialize()
        {
            // The base initialization runs first so the base state is ready before the dependent
            // jobs are looked up.
            base.Initialize();

            // Client and product lookups are needed only on the updater service; elsewhere those
            // fields remain null and the matching helpers report no match.
            if (IsUpdaterService)
            {
                _feederClientJob = FeederClientJob.Instance;
                if (_feederClientJob == null)
                    throw new SingletonNotInitializedException(nameof(FeederClientJob));

                _feederProductJob = FeederProductJob.Instance;
                if (_feederProductJob == null)
                    throw new SingletonNotInitializedException(nameof(FeederProductJob));
            }

            // The division and test flyweight jobs are required in every mode, because partition
            // matching and cleanup grouping read them unconditionally.
            _feederDivisionJob = ReportFeederDivisionJob.Instance;
            if (_feederDivisionJob == null)
                throw new SingletonNotInitializedException(nameof(ReportFeederDivisionJob));

            _feederTestFlyweightJob = ReportFeederTestFlyweightJob.Instance;
            if (_feederTestFlyweightJob == null)
                throw new SingletonNotInitializedException(nameof(ReportFeederTestFlyweightJob));
        }

        /// <summary>
        /// Returns false when the client job is absent, the client id is unknown or the client
        /// belongs to a different partition.
        /// </summary>
        private bool DoesClientMatchPartition(int clientId, int partitionId)
        {
            var fc = _feederClientJob?[clientId];

            var result = (fc != null && fc.PartitionId == partitionId);
            return result;
        }

        /// <summary>
        /// Returns false when the division id is unknown or its partition differs.
        /// </summary>
        private bool DoesDivisionMatchPartition(int divisionId, int partitionId)
        {
            var fd = _feederDivisionJob[divisionId];

            var result = (fd != null && fd.PartitionId == partitionId);
            return result;
        }

        /// <summary>
        /// A partitionId of 0 means all partitions. Agent and ManagedAgent entries match every
        /// partition. Client and Division entries are checked directly, while Product and Test
        /// entries are checked through their owning DivisionId. Non-positive ids, unresolved
        /// objects and any other object type give false.
        /// </summary>
        private bool DoesInvalidDataMatchPartition(ReportFeederInvalidTestReportDataInterval invalidData, int partitionId)
        {
            if (partitionId == 0)
                return true;

            var result = false;

            var id = invalidData.ObjectId;

            switch (invalidData.ObjectType)
            {
                case AvailableObjectType.Agent:
                case AvailableObjectType.ManagedAgent:
                    result = true;
                    break;

                case AvailableObjectType.Client:
                    if (0 < id)
                        result = DoesClientMatchPartition((int)id, partitionId);
                    break;

                case AvailableObjectType.Division:
                    if (0 < id)
                        result = DoesDivisionMatchPartition((int)id, partitionId);
                    break;

                case AvailableObjectType.Product:
                    if (0 < id)
                    {
                        var fp = _feederProductJob?[(int)id];
                        if (fp != null)
                            result = DoesDivisionMatchPartition(fp.DivisionId, partitionId);
                    }
                    break;

                case AvailableObjectType.Test:
                    if (0 < id)
                    {
                        var f = _feederTestFlyweightJob[id];
                        if (f != null)
                            result = DoesDivisionMatchPartition(f.DivisionId, partitionId);
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Return a valid invalid test dictionary or null.
        /// </summary>
        /// <param name="listUncleanedInvalidData">List will be cleared and filled with the uncleaned invalid data.</param>
        /// <returns>Dictionary or null.</returns>
        public SortedDictionary<ReportFeederTestFlyweight, InvalidTestReportDataIntervalDateContainerBase<ReportFeederInvalidTestReportDataInterval>> GetTestDictionaryForDataCleanup(List<ReportFeederInvalidTestReportDataInterval> listUncleanedInvalidData, int partitionId)
        {
            // The timer's start time is also the reference point for the 23-hour recent-cleanup
            // window below.
            var loggerTimer = new LoggerTimer(Log);
            var utcStart = loggerTimer.UtcStartTime;

            var keys = GetDictionaryKeys();
            var lenKeys = keys?.Length ?? 0;

            // An empty feeder dictionary returns null before the list is cleared, so the caller's
            // list keeps its earlier contents in that case.
            if (lenKeys == 0)
                return null;

            listUncleanedInvalidData.Clear();
            ReportFeederInvalidTestReportDataInterval invalidData;

            int idxKeys, idxUncleaned;
            var utcMax = DateTime.MinValue;
            var utcMin = DateTime.MinValue;

            // First pass: collect new entries and track the earliest IntervalStart and latest
            // IntervalEnd among them.
            for (idxKeys = 0; idxKeys < lenKeys; idxKeys++)
            {
                invalidData = this[keys[idxKeys]];
                if (invalidData == null)
                    continue;

                var cleanedUtc = invalidData.CleanupDate;

                // A CleanupDate of DateTime.MinValue means the entry was never cleaned, so it is
                // taken if it matches the partition. A cleaned entry is taken only when it is an
                // Agent or ManagedAgent cleaned less than 23 hours before utcStart. For example,
                // an agent entry cleaned 10 hours ago is taken again, while one cleaned 30 hours
                // ago is skipped.
                if (cleanedUtc.Equals(DateTime.MinValue))
                {
                    // Not matching partition id?
                    if (!DoesInvalidDataMatchPartition(invalidData, partitionId))
                        continue;
                }
                else
                {
                    // Only looking for new items or re-processed items that
                    // therefore also have a ValidTestReportDataInterval entry.

                    var objectType = invalidData.ObjectType;

                    if ((utcStart - cleanedUtc).TotalHours >= 23d
                        || objectType != AvailableObjectType.Agent && objectType != AvailableObjectType.ManagedAgent
                        )
                    {
                        continue;
                    }
                }

                listUncleanedInvalidData.Add(invalidData);

                // utcMin uses DateTime.MinValue as an "unset" marker, so the first collected entry
                // always sets it.
                if (utcMin.Equals(DateTime.MinValue)
                    || invalidData.IntervalStart < utcMin)
                {
                    utcMin = invalidData.IntervalStart;
                }
                if (invalidData.IntervalEnd > utcMax)
                {
                    utcMax = invalidData.IntervalEnd;
                }
            }

            var new_uncleans = listUncleanedInvalidData.Count;

            if (new_uncleans == 0)
                return null;

            // Second, find the already cleaned intervals that overlap the date range.
            utcMin = utcMin.Date;
            // The range is widened to whole days. For example, 10:30 on the first day through
            // 14:00 two days later becomes midnight of the first day through 23:59:59 of the third
            // day.
            utcMax = utcMax.AddDays(1).Date.AddSeconds(-1);

            var isReadNeeded = false;

            // Loop until no more matches.
            var utcMinChk = utcMin;
            var utcMaxChk = utcMax;

            // The set holds ids already in the list, so each entry is added at most once; it is
            // seeded with the first-pass entries.
            var removeKeys = new Dictionary<int, bool>(1 + 4 * new_uncleans);

            for (idxUncleaned = 0; idxUncleaned < new_uncleans; idxUncleaned++)
            {
                removeKeys[listUncleanedInvalidData[idxUncleaned].Id] = true;
            }

            // Each pass adds cleaned, non-revoked entries that overlap [utcMin, utcMax]. When an
            // added interval reaches beyond the current range, another pass runs with the wider
            // range, because the newly added interval may overlap further entries. The loop ends
            // when a pass widens nothing or every key has been taken.
            while (true)
            {
                for (idxKeys = 0; idxKeys < lenKeys; idxKeys++)
                {
                    var id = keys[idxKeys];

                    if (removeKeys.TryGetValue(id, out var _))
                        continue;

                    invalidData = this[id];
                    // The overlap test accepts a start inside the range, an end inside the range,
                    // or an interval that spans the whole range.
                    var isMatch = invalidData != null
                        && !invalidData.CleanupDate.Equals(DateTime.MinValue)
                        && !invalidData.RevokeCleanup
                        && (invalidData.IntervalStart >= utcMin && invalidData.IntervalStart <= utcMax
                        || invalidData.IntervalEnd >= utcMin && invalidData.IntervalEnd <= utcMax
                        || invalidData.IntervalStart < utcMin && invalidData.IntervalEnd > utcMax);

                    if (isMatch)
                    {
                        removeKeys.Add(id, true);

                        listUncleanedInvalidData.Add(invalidData);

                        if (invalidData.IntervalStart < utcMinChk)
                        {
                            isReadNeeded = true;
                            utcMinChk = invalidData.IntervalStart;
                        }

                        if (invalidData.IntervalEnd > utcMaxChk)
                        {
                            isReadNeeded = true;
                            utcMaxChk = invalidData.IntervalEnd;
                        }
                    }
                }

                // Stopping once removeKeys holds every key avoids a pass with nothing left to
                // examine.
                if (!isReadNeeded || lenKeys == removeKeys.Count)
                {
                    break;
                }

                isReadNeeded = false;

                // The extended bounds are rounded to whole days in the same way as the initial
                // range, and they only ever widen utcMin and utcMax.
                utcMinChk = utcMinChk.Date;
                if (utcMinChk < utcMin)
                    utcMin = utcMinChk;

                utcMaxChk = utcMaxChk.AddDays(1).Date.AddSeconds(-1);
                if (utcMaxChk > utcMax)
                    utcMax = utcMaxChk;
            }

            var len = listUncleanedInvalidData.Count;

            // Entries added by the overlap loop count as reprocesses; the rest are new.
            var reprocesses = len - new_uncleans;



            var dictReturn = new SortedDictionary<ReportFeederTestFlyweight, InvalidTestReportDataIntervalDateContainerBase<ReportFeederInvalidTestReportDataInterval>>();

            // Second phase: each test flyweight gets the collected entries that apply to it.
            var testKeys = _feederTestFlyweightJob.GetDictionaryKeys();
            var lenTestKeys = testKeys?.Length ?? 0;

            var now = DateTime.UtcNow;
            var utcNowStart = now.Date;

            for (idxKeys = 0; idxKeys < lenTestKeys; idxKeys++)
            {
                var testKey = testKeys[idxKeys];

                var test = _feederTestFlyweightJob[testKey];
                if (test == null)
                    continue;

                var division = test.Division;
                // A missing division is looked up by DivisionId and cached on the test; tests
                // whose division cannot be found are skipped.
                if (division == null)
                {
                    division = _feederDivisionJob[test.DivisionId];
                    if (division == null)
                        continue;
                    test.Division = division;
                }

                // A client is looked up only when the division's parent is a client and the client
                // job exists, that is, on the updater service.
                var client = division.IsParentClient ? _feederClientJob?[(int)division.ObjectId] : null;

                // Storage days come from the client's waterfall storage setting when available,
                // otherwise from the division's MaxTestReportDays5Min. Tests with zero or negative
                // days are skipped, as are tests outside the requested partition when partitionId
                // is positive.
                var waterfallStorageDays = client?.Storage?.WaterfallStorageDays ?? division.MaxTestReportDays5Min;

                if (0 >= waterfallStorageDays
                    || 0 < partitionId && division.PartitionId != partitionId)
                {
                    continue;
                }

                List<ReportFeederInvalidTestReportDataInterval> listSet = null;

                for (idxUncleaned = 0; idxUncleaned < len; idxUncleaned++)
                {
                    invalidData = listUncleanedInvalidData[idxUncleaned];

                    // The entry's IsMatch is given the division's parent type and id, the
                    // division, the product and the test key; only entries it accepts are grouped
                    // under this test.
                    if (invalidData.IsMatch((AvailableObjectType)division.ObjectTypeId, division.ObjectId, test.DivisionId, test.ProductId, null, testKey))
                    {
                        if (listSet == null)
                            listSet = new List<ReportFeederInvalidTestReportDataInterval>();

                        listSet.Add(invalidData);
                    }
                }

                if (listSet != null)
                {
                    // Each container starts at midnight of the current UTC day and spans the
                    // test's storage days, then is populated with that test's matching entries.
                    var container = new InvalidTestReportDataIntervalDateContainerBase<ReportFeederInvalidTestReportDataInterval>(utcNowStart, waterfallStorageDays);

                    container.Populate(null, listSet);

                    if (0 < listSet.Count)
                        dictReturn[test] = container;
                }
            }

            // The log records the number of tests returned, together with the new and reprocessed
            // counts.
            loggerTimer.Counter = dictReturn.Count;
            loggerTimer.Suffix = $"new={new_uncleans}, reprocess={reprocesses}";
            loggerTimer.Stop();

            // An empty result is returned as null, matching the earlier early exits.
            return (0 < dictReturn.Count) ? dictReturn : null;
        }
    }
}
