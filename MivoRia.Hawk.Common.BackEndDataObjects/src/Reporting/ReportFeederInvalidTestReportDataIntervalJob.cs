/*
 * Loads invalid test-report data intervals from the Hawk database as a single shared job instance
 * and, for data cleanup, groups those intervals by test. Init creates that instance and registers
 * it with MonitorQuerySingleton. Initialize then resolves the division and test flyweight jobs,
 * plus the client and product jobs when running as updater service; the partition and capture
 * checks look data up in these jobs. GetQuery selects either recently changed rows or all status-0
 * rows, each limited to the date window of _invalidDataContainerNew.
 * GetTestDictionaryForDataCleanup picks unclean intervals, widens their date range with
 * overlapping cleaned intervals until it stops growing, and builds a date container per captured
 * test.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
    public class ReportFeederInvalidTestReportDataIntervalJob : ReportFeederDataIntervalBaseJob<InvalidTestReportDataInterval, ReportFeederInvalidTestReportDataInterval>
    {
        private const string FeederFileName = "interval_test_report_data_interval.dat.gz";

        /// <summary>
        /// Limits for the max-days parameter: its DefaultInt is what the constructor passes to the
        /// base, and the whole set goes to AddParametersInternal in AddParameters.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxDaysLimits = new ConfigParameterIntegerLimits(365, 40, 1500);

        /// <summary>
        /// Null until Init succeeds; Init assigns it exactly once and throws on any later call.
        /// </summary>
        private static ReportFeederInvalidTestReportDataIntervalJob _instance;

        /// <summary>
        /// Assigned only when IsUpdaterService is true, so it stays null otherwise and every lookup
        /// through it is null-guarded.
        /// </summary>
        private FeederClientJob _feederClientJob;

        /// <summary>
        /// Like _feederClientJob, set only for the updater service; Product-typed invalid data
        /// cannot match a partition without it.
        /// </summary>
        private FeederProductJob _feederProductJob;

        /// <summary>
        /// Always required: Initialize throws if the test flyweight singleton has not been created
        /// first.
        /// </summary>
        private ReportFeederTestFlyweightJob _feederTestFlyweightJob;

        private ReportFeederDivisionJob _feederDivisionJob;

        public static ReportFeederInvalidTestReportDataIntervalJob Instance
        {
            get
            {
                return _instance;
            }
        }

        protected override AvailableObjectType ObjectType
        {
            get
            {
                return AvailableObjectType.TestReportInterval;
            }
        }

        public override string MonitorRecordName
        {
            get
            {
                return "invalid-data-interval";
            }
        }

        public override string MonitorName
        {
            get
            {
                return "invalid-test-report-data-interval";
            }
        }

        /// <summary>
        /// Protected so the instance is normally obtained through Init, which supplies
        /// FeederFileName.
        /// </summary>
        protected ReportFeederInvalidTestReportDataIntervalJob(bool useConnection, bool useConnectionWithDictionary, bool isUpdaterService, string feederFileName)
            : base(useConnection, useConnectionWithDictionary, isUpdaterService, feederFileName, ParameterMaxDaysLimits.DefaultInt)
        {
        }

        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            AddParametersInternal(parameters, isHost, ParameterMaxDaysLimits);
        }

        public static ReportFeederInvalidTestReportDataIntervalJob Init(bool useConnection, bool useConnectionWithDictionary, bool isUpdaterService)
        {
            // Check and assignment sit under one lock so two concurrent Init calls cannot both
            // create and register an instance.
            lock (_lockInvalidTestReportDataInterval)
            {
                if (_instance == null)
                {
                    _instance = new ReportFeederInvalidTestReportDataIntervalJob(useConnection, useConnectionWithDictionary, isUpdaterService, FeederFileName);
                    // Registration happens only on the creating call, so the monitor never holds a
                    // duplicate of this job.
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return _instance;
        }

        protected override ReportFeederInvalidTestReportDataInterval CreateFeederDataInterval(InvalidTestReportDataInterval item)
        {
            return new ReportFeederInvalidTestReportDataInterval(item);
        }

        protected override ReportFeederInvalidTestReportDataInterval CreateFeederDataInterval(int id)
        {
            return new ReportFeederInvalidTestReportDataInterval(id);
        }

        protected override IQueryable<InvalidTestReportDataInterval> GetQuery(IDbConnection conn, bool isDelta, DateTime maxChangeDatePrevUtc, DateTime utcNow)
        {
            IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(conn, 300);
            IQueryable<InvalidTestReportDataInterval> query = context.InvalidTestReportDataInterval;
            IQueryable<InvalidTestReportDataInterval> predicate = null;
            // Delta mode takes rows changed in the half-open span from maxChangeDatePrevUtc up to
            // utcNow, so a row stamped exactly at utcNow is left for the next delta. Both branches
            // also keep only intervals that overlap the container's date window, extended by one
            // day past UtcDateMax.
            if (isDelta)
            {
                predicate = query.Where(c => c.ChangeDate >= maxChangeDatePrevUtc && c.ChangeDate < utcNow && c.IntervalStart < _invalidDataContainerNew.UtcDateMax.AddDays(1) && c.IntervalEnd >= _invalidDataContainerNew.UtcDateMin);
            }
            else
            {
                // Full mode ignores change dates and keeps only rows with StatusTypeId 0; here the
                // start bound is inclusive (<=) while the delta branch uses <.
                predicate = query.Where(c => c.StatusTypeId == 0 && c.IntervalStart <= _invalidDataContainerNew.UtcDateMax.AddDays(1) && c.IntervalEnd >= _invalidDataContainerNew.UtcDateMin);
            }

            return predicate;
        }

        protected override void Initialize()
        {
            // Base initialization runs first; the dependent singletons below must already exist,
            // or the matching SingletonNotInitializedException is thrown with the missing job's
            // name.
            base.Initialize();
            if (IsUpdaterService)
            {
                _feederClientJob = FeederClientJob.Instance;
                if (_feederClientJob == null)
                {
                    throw new SingletonNotInitializedException("FeederClientJob");
                }

                _feederProductJob = FeederProductJob.Instance;
                if (_feederProductJob == null)
                {
                    throw new SingletonNotInitializedException("FeederProductJob");
                }
            }

            _feederDivisionJob = ReportFeederDivisionJob.Instance;
            if (_feederDivisionJob == null)
            {
                throw new SingletonNotInitializedException("ReportFeederDivisionJob");
            }

            _feederTestFlyweightJob = ReportFeederTestFlyweightJob.Instance;
            if (_feederTestFlyweightJob == null)
            {
                throw new SingletonNotInitializedException("ReportFeederTestFlyweightJob");
            }
        }

        private bool DoesClientMatchPartition(int clientId, int partitionId)
        {
            // False when the client job is absent (not updater service) or the client id is
            // unknown.
            var fc = (_feederClientJob != null ? _feederClientJob[clientId] : null);
            var isMatch = (fc != null && fc.PartitionId == partitionId);
            return isMatch;
        }

        private bool DoesDivisionMatchPartition(int divisionId, int partitionId)
        {
            var fd = _feederDivisionJob[divisionId];
            var isMatch = (fd != null && fd.PartitionId == partitionId);
            return isMatch;
        }

        /// <summary>
        /// A partitionId of 0 means no slicing, so every interval matches. Otherwise NotUsed and
        /// NotSpecified intervals match any partition, Client and Division intervals match by their
        /// own PartitionId, and Product and Test intervals resolve to their division first.
        /// Example: a Product interval for product 12 whose DivisionId is 3, with division 3 in
        /// partition 2, matches partitionId 2. Non-positive ids, unknown objects and any other
        /// object type do not match.
        /// </summary>
        private bool DoesInvalidDataMatchPartition(ReportFeederInvalidTestReportDataInterval invalidData, int partitionId)
        {
            if (partitionId == 0)
            {
                return true;
            }

            var isMatch = false;
            var id = invalidData.ObjectId;
            switch (invalidData.ObjectType)
            {
                case AvailableObjectType.NotUsed:
                case AvailableObjectType.NotSpecified:
                    isMatch = true;
                    break;

                case AvailableObjectType.Client:
                    if (0 < id)
                    {
                        isMatch = DoesClientMatchPartition((int) id, partitionId);
                    }

                    break;

                case AvailableObjectType.Division:
                    if (0 < id)
                    {
                        isMatch = DoesDivisionMatchPartition((int) id, partitionId);
                    }

                    break;

                case AvailableObjectType.Product:
                    if (0 < id)
                    {
                        var fp = (_feederProductJob != null ? _feederProductJob[(int) id] : null);
                        if (fp != null)
                        {
                            isMatch = DoesDivisionMatchPartition(fp.DivisionId, partitionId);
                        }
                    }

                    break;

                case AvailableObjectType.Test:
                    if (0 < id)
                    {
                        var ft = _feederTestFlyweightJob[id];
                        if (ft != null)
                        {
                            isMatch = DoesDivisionMatchPartition(ft.DivisionId, partitionId);
                        }
                    }

                    break;
            }

            return isMatch;
        }

        /// <summary>
        /// return dictionary of ReportFeederTestFlyweight, InvalidTestReportDataIntervalDateContainerBase{T} for each feeder with max capture days > 0
        /// if there is a list of uncleaned invalid data (marked for consideration), include all invalid data for that feeder including cleaned
        /// if uncleaned data detected, also include cleaned data that overlaps its date range, except data with "RevokeCleanup"
        /// </summary>
        /// <param name="listUncleanedInvalidData">output list of invalid data marked for consideration (unclean)</param>
        /// <param name="partitionId">when nonzero, process only feeders in that partition (slicing)</param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1002")]
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public SortedDictionary<ReportFeederTestFlyweight, InvalidTestReportDataIntervalDateContainerBase<ReportFeederInvalidTestReportDataInterval>> GetTestDictionaryForDataCleanup(List<ReportFeederInvalidTestReportDataInterval> listUncleanedInvalidData, int partitionId)
        {
            // The timer's start time is the "now" used for the 23-hour cleanup window below.
            var logger = new LoggerTimer(Log);
            var utcNow = logger.UtcStartTime;
            int[] keys = GetDictionaryKeys();
            int countAllFeeders = (keys != null ? keys.Length : 0);
            // Returning here leaves listUncleanedInvalidData untouched; it is cleared only once
            // this job holds at least one key.
            if (countAllFeeders == 0)
            {
                return null;
            }

            listUncleanedInvalidData.Clear();

            // count, min, and max of invalid data marked for consideration (unclean)
            // including data that just became analyzed invalid (cleanup date not set)
            // or cleaned in the last day without a specific object type
            ReportFeederInvalidTestReportDataInterval invalidDataConsidered;
            int i, j;
            var maxInvalidDateConsidered = DateTime.MinValue;
            var minInvalidDateConsidered = DateTime.MinValue;
            for (i = 0; i < countAllFeeders; ++i)
            {
                invalidDataConsidered = base[keys[i]];
                if (invalidDataConsidered == null)
                {
                    continue;
                }

                var cleanupDate = invalidDataConsidered.CleanupDate;
                // A CleanupDate of DateTime.MinValue means the interval has never been cleaned;
                // such intervals are considered whenever their partition matches.
                if (cleanupDate == DateTime.MinValue)
                {
                    if (!DoesInvalidDataMatchPartition(invalidDataConsidered, partitionId))
                    {
                        continue;
                    }
                }
                else
                {
                    // Cleaned intervals are reconsidered only if cleaned less than 23 hours ago
                    // and not tied to a specific object. Example: a NotSpecified interval cleaned
                    // 10 hours ago is kept, one cleaned 30 hours ago is skipped, and a Client
                    // interval is skipped however recent.
                    var hoursSinceLastCleaned = (utcNow - cleanupDate).TotalHours;
                    if (hoursSinceLastCleaned >= 23 || (invalidDataConsidered.ObjectType != AvailableObjectType.NotUsed && invalidDataConsidered.ObjectType != AvailableObjectType.NotSpecified))
                    {
                        continue;
                    }

                    if (!DoesInvalidDataMatchPartition(invalidDataConsidered, partitionId))
                    {
                        continue;
                    }
                }

                listUncleanedInvalidData.Add(invalidDataConsidered);
                // MinValue doubles as "not yet set" for the minimum; the maximum needs no such
                // check since any real end exceeds MinValue.
                if (minInvalidDateConsidered.Equals(DateTime.MinValue) || invalidDataConsidered.IntervalStart < minInvalidDateConsidered)
                {
                    minInvalidDateConsidered = invalidDataConsidered.IntervalStart;
                }

                if (invalidDataConsidered.IntervalEnd > maxInvalidDateConsidered)
                {
                    maxInvalidDateConsidered = invalidDataConsidered.IntervalEnd;
                }
            }

            // new count
            int countNewInvalidData = listUncleanedInvalidData.Count;
            if (countNewInvalidData == 0)
            {
                return null;
            }

            // Widen the range to whole days. Example: intervals from 14:30 on one day to 09:10
            // three days later give midnight of the first day through 23:59:59 of the last.
            minInvalidDateConsidered = minInvalidDateConsidered.Date;
            maxInvalidDateConsidered = maxInvalidDateConsidered.Date.AddDays(1).AddSeconds(-1);

            bool didIncludeNewIntervals;
            bool isIncluded;

            // examine the "clean" invalid data and find invalid data that overlaps the new range
            // collect all return already processed ranges until max range includes no new ranges
            DateTime minInvalidNew;
            DateTime maxInvalidNew;
            // Used as a set of ids already in listUncleanedInvalidData; the bool values are never
            // read. It is seeded with the first-pass picks so they are not added again.
            Dictionary<int, bool> dictIdsInInterval = new Dictionary<int, bool>(1 + 4 * countNewInvalidData);
            for (j = 0; j < countNewInvalidData; ++j)
            {
                dictIdsInInterval[listUncleanedInvalidData[j].Id] = true;
            }

            // Each pass adds every cleaned, non-revoked interval that overlaps the current range.
            // If any addition reaches beyond the range, the range is widened to whole days and the
            // scan repeats so intervals overlapping the extension are caught. The loop ends when a
            // pass widens nothing or every key is included.
            while (true)
            {
                // examine all invalid data that is not included in list of new intervals & min-max interval range to be rerun
                didIncludeNewIntervals = false;
                minInvalidNew = minInvalidDateConsidered;
                maxInvalidNew = maxInvalidDateConsidered;
                for (j = 0; j < countAllFeeders; ++j)
                {
                    var id = keys[j];
                    if (dictIdsInInterval.TryGetValue(id, out isIncluded))
                    {
                        continue;
                    }

                    invalidDataConsidered = base[id];
                    if (invalidDataConsidered == null)
                    {
                        continue;
                    }

                    var cleanupDate = invalidDataConsidered.CleanupDate;
                    // Uncleaned intervals left out of the first pass (partition mismatch) stay
                    // excluded, and RevokeCleanup keeps a cleaned interval from being reprocessed.
                    if (cleanupDate.Equals(DateTime.MinValue) || invalidDataConsidered.RevokeCleanup)
                    {
                        continue;
                    }

                    // Overlap holds if the start or end falls inside the range, or the interval
                    // spans it. Example: for a range covering days 5 to 7, an interval from day 4
                    // to day 8 passes by the third clause.
                    if ((invalidDataConsidered.IntervalStart >= minInvalidDateConsidered && invalidDataConsidered.IntervalStart <= maxInvalidDateConsidered)
                        || (invalidDataConsidered.IntervalEnd >= minInvalidDateConsidered && invalidDataConsidered.IntervalEnd <= maxInvalidDateConsidered)
                        || (invalidDataConsidered.IntervalStart < minInvalidDateConsidered && invalidDataConsidered.IntervalEnd > maxInvalidDateConsidered))
                    {
                        // Add rather than the indexer is sound here because the TryGetValue check
                        // above already skipped ids present in the set.
                        dictIdsInInterval.Add(id, true);
                        listUncleanedInvalidData.Add(invalidDataConsidered);
                        if (invalidDataConsidered.IntervalStart < minInvalidNew)
                        {
                            // Only intervals that push a bound outward set this flag; overlapping
                            // intervals inside the range are added without forcing another pass.
                            didIncludeNewIntervals = true;
                            minInvalidNew = invalidDataConsidered.IntervalStart;
                        }

                        if (invalidDataConsidered.IntervalEnd > maxInvalidNew)
                        {
                            didIncludeNewIntervals = true;
                            maxInvalidNew = invalidDataConsidered.IntervalEnd;
                        }
                    }
                }

                if (!didIncludeNewIntervals || countAllFeeders == dictIdsInInterval.Count)
                {
                    break;
                }

                // adjust min & max dates, then rerun
                didIncludeNewIntervals = false;
                // Bounds only ever widen: the rounded new values replace the current ones only
                // when they extend past them.
                minInvalidNew = minInvalidNew.Date;
                if (minInvalidNew < minInvalidDateConsidered)
                {
                    minInvalidDateConsidered = minInvalidNew;
                }

                maxInvalidNew = maxInvalidNew.AddDays(1).Date.AddSeconds(-1);
                if (maxInvalidNew > maxInvalidDateConsidered)
                {
                    maxInvalidDateConsidered = maxInvalidNew;
                }
            }

            int countAllInvalidData = listUncleanedInvalidData.Count;
            // Intervals added during widening are the earlier cleaned ones being reprocessed,
            // reported as "reprocess" in the log.
            int countOldInvalidData = countAllInvalidData - countNewInvalidData;

            // now we can actually create the containers
            var dictBuild = new SortedDictionary<ReportFeederTestFlyweight, InvalidTestReportDataIntervalDateContainerBase<ReportFeederInvalidTestReportDataInterval>>();
            var idsTests = _feederTestFlyweightJob.GetDictionaryKeys();
            int countFeederTests = (idsTests != null ? idsTests.Length : 0);
            var today = DateTime.UtcNow.Date;
            for (i = 0; i < countFeederTests; ++i)
            {
                var idTest = idsTests[i];
                var ft = _feederTestFlyweightJob[idTest];
                if (ft == null)
                {
                    continue;
                }

                // A missing division is looked up and cached on the flyweight, so later calls find
                // it directly.
                var division = ft.Division;
                if (division == null)
                {
                    division = _feederDivisionJob[ft.DivisionId];
                    if (division == null)
                    {
                        continue;
                    }

                    ft.Division = division;
                }

                // The client is consulted only for divisions owned by a client and only when the
                // client job exists. Capture days come from the client's WaterfallStorageDays,
                // falling back to the division's MaxTestReportDays5Min when the client or its
                // Storage is null.
                var client = division.IsParentClient ? (_feederClientJob != null ? _feederClientJob[(int) division.ObjectId] : null) : null;
                var captureDays = client?.Storage?.WaterfallStorageDays ?? division.MaxTestReportDays5Min;
                if (captureDays <= 0)
                {
                    // this test/division/client is not captured
                    continue;
                }

                // A division-level partition check, separate from the interval-level check used
                // when selecting intervals.
                if (partitionId > 0 && division.PartitionId != partitionId)
                {
                    continue;
                }

                List<ReportFeederInvalidTestReportDataInterval> listInvalidTestData = null;
                for (j = 0; j < countAllInvalidData; ++j)
                {
                    invalidDataConsidered = listUncleanedInvalidData[j];
                    // IsMatch receives the division's owner type and id together with this test's
                    // division, product and test ids, so one interval can apply to many tests.
                    if (!invalidDataConsidered.IsMatch((AvailableObjectType) division.ObjectTypeId, division.ObjectId, ft.DivisionId, ft.ProductId, null, idTest))
                    {
                        continue;
                    }

                    if (listInvalidTestData == null)
                    {
                        listInvalidTestData = new List<ReportFeederInvalidTestReportDataInterval>();
                    }

                    listInvalidTestData.Add(invalidDataConsidered);
                }

                if (listInvalidTestData == null)
                {
                    continue;
                }

                // The container is anchored on the current UTC date, read separately from the
                // logger's start time, and spans captureDays.
                var dateContainer = new InvalidTestReportDataIntervalDateContainerBase<ReportFeederInvalidTestReportDataInterval>(today, captureDays);
                dateContainer.Populate(null, listInvalidTestData);
                // A test enters the result only if its interval list is non-empty, checked after
                // Populate has run.
                if (0 < listInvalidTestData.Count)
                {
                    dictBuild[ft] = dateContainer;
                }
            }

            logger.Counter = dictBuild.Count;
            // The counter is the number of tests returned; the suffix separates first-pass
            // intervals from reprocessed ones.
            logger.Suffix = string.Format(CultureInfo.InvariantCulture, "new={0}, reprocess={1}", countNewInvalidData, countOldInvalidData);
            logger.Stop();
            // Null rather than an empty dictionary, matching the earlier returns for no keys and
            // no candidates, so callers test for null alone.
            return ((0 < dictBuild.Count) ? dictBuild : null);
        }
    }
}
