/*
 * One quarter-hour report record for a synthetic location and monitor set, holding test counts,
 * failures, total time and an optional unique-test count. GetReportInterval and GetKey derive the
 * quarter-hour bucket and the string key that ReportTestMonitorSetFile uses to cache records, and
 * Aggregate folds node statistics into an existing record. Write and Read serialize the fields in
 * one fixed order, storing a null unique count as 0 and turning a 0 read back into null. Randomize
 * keeps the same null rule, so randomized records survive a write/read round trip and still
 * compare equal through Equals.
 */
using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.DataObjectsEF;
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DbBulk
{
    public class ReportTestMonitorSetData : ReportTestMonitorSet, IBinaryReaderWriter, IEquatable<ReportTestMonitorSetData>, IRandomize
    {
        #region RandomizeParameter

        private static readonly RandomizeParameter RandomizeCountTests = new RandomizeParameter(RandomizeCountTestsKey, 0, 5000);
        private static readonly RandomizeParameter RandomizeCountTestsFailed = new RandomizeParameter(RandomizeCountTestsFailedKey, 0, 2500);
        private static readonly RandomizeParameter RandomizeCountTestsUnique = new RandomizeParameter(RandomizeCountTestsUniqueKey, 0L, 50);
        private static readonly RandomizeParameter RandomizeReportInterval = new RandomizeParameter(RandomizeReportIntervalKey, 1L, 100L);
        private static readonly RandomizeParameter RandomizeSyntheticLocationId = new RandomizeParameter(RandomizeSyntheticLocationIdKey, 1L, 100L);
        private static readonly RandomizeParameter RandomizeSyntheticMonitorSetId = new RandomizeParameter(RandomizeSyntheticMonitorSetIdKey, 1L, 5);
        private static readonly RandomizeParameter RandomizeTotalTimeMSec = new RandomizeParameter(RandomizeTotalTimeMSecKey, 0L, 30000);

        public const string ClassName = "ReportTestMonitorSetData";

        /// <summary>
        /// Each key is the class name plus the field name, e.g.
        /// "ReportTestMonitorSetDataCountTests", which keeps these randomize keys apart from those
        /// of other classes that share one parameter dictionary.
        /// </summary>
        public const string RandomizeCountTestsKey = ClassName + "CountTests";
        public const string RandomizeCountTestsFailedKey = ClassName + "CountTestsFailed";
        public const string RandomizeCountTestsUniqueKey = ClassName + "CountTestsUnique";
        public const string RandomizeReportIntervalKey = ClassName + "ReportInterval";
        public const string RandomizeSyntheticLocationIdKey = ClassName + "SyntheticLocationId";
        public const string RandomizeSyntheticMonitorSetIdKey = ClassName + "SyntheticMonitorSetId";
        public const string RandomizeTotalTimeMSecKey = ClassName + "TotalTimeMSec";

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportTestMonitorSetData" /> class.
        /// </summary>
        public ReportTestMonitorSetData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportTestMonitorSetData" /> class.
        /// </summary>
        /// <param name="reportTimestamp">The report timestamp.</param>
        /// <param name="monitorSetId">The monitor set identifier.</param>
        /// <param name="syntheticLocationId">The synthetic location identifier.</param>
        public ReportTestMonitorSetData(DateTime reportTimestamp, int monitorSetId, short syntheticLocationId)
        {
            // Stores the timestamp as given; unlike GetKey, this constructor applies no
            // quarter-hour rounding.
            ReportInterval = reportTimestamp;
            SyntheticMonitorSetId = monitorSetId;
            SyntheticLocationId = syntheticLocationId;
        }

        #endregion

        #region Static Utilities

        /// <summary>
        /// Gets the report interval of the timestamp argument, rounded down at 15-minute intervals.
        /// </summary>
        /// <param name="utcTimestamp">UTC timestamp of some data collection.</param>
        /// <returns>Report timestamp, rounded down at 15-minute intervals.</returns>
        public static DateTime GetReportInterval(DateTime utcTimestamp)
        {
            // Rebuilds the time from the date, the hour, and the minute minus its remainder modulo
            // 15, dropping seconds and smaller units; e.g. 10:37:45.5 gives 10:00 plus (37 - 7)
            // minutes, which is 10:30:00, while 10:45:00 stays 10:45:00.
            DateTime value = utcTimestamp.Date;
            value = value.AddHours(utcTimestamp.Hour);

            return value.AddMinutes(utcTimestamp.Minute - (utcTimestamp.Minute%15));
        }

        /// <summary>
        /// Gets the hashmap key for this data.
        /// </summary>
        /// <param name="timestamp">The timestamp.</param>
        /// <param name="monitorSetId">The monitor set identifier.</param>
        /// <param name="syntheticLocationId">The synthetic location identifier.</param>
        /// <returns>Hashmap key.</returns>
        public static string GetKey(DateTime timestamp, int monitorSetId, int syntheticLocationId)
        {
            // Rounds to the quarter hour and then formats with DateTimeUtility's UniqueHour
            // format, so timestamps that fall in one bucket with the same ids give one key; the
            // location id comes before the monitor set id in the key even though the parameters
            // are in the other order.
            string timestampString = DateTimeUtility.GetString(GetReportInterval(timestamp), DateTimeUtility.Format.UniqueHour);
            return $"{timestampString}-{syntheticLocationId}-{monitorSetId}";
        }

        #endregion

        #region IBinaryReaderWriter Members

        /// <summary>
        /// Field order here must match Read exactly: timestamp, monitor set id, location id, count,
        /// failed count, total time as a 64-bit value, unique count, then an end-of-record marker.
        /// A null CountTestsUnique is written as 0, because the layout has no null marker.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.WriteDateTime(ReportInterval);
            writer.Write(SyntheticMonitorSetId);
            writer.Write(SyntheticLocationId);
            writer.Write(CountTests);
            writer.Write(CountTestsFailed);
            writer.Write(TotalTimeMSec);
            writer.Write(CountTestsUnique ?? 0);
            writer.WriteEndOfRecord();
        }

        /// <summary>
        /// Starts from DateTime.MinValue because ReadDateTime fills a ref argument. A stored unique
        /// count of 0 comes back as null, so 0 and null cannot be told apart after a round trip;
        /// ReadEndOfRecord consumes the marker that Write appends.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            var timestamp = DateTime.MinValue;
            reader.ReadDateTime(ref timestamp);
            ReportInterval = timestamp;
            SyntheticMonitorSetId = reader.ReadInt32();
            SyntheticLocationId = reader.ReadInt32();
            CountTests = reader.ReadInt32();
            CountTestsFailed = reader.ReadInt32();
            TotalTimeMSec = reader.ReadInt64();
            CountTestsUnique = reader.ReadInt32();
            if (CountTestsUnique == 0)
            {
                CountTestsUnique = null;
            }
            reader.ReadEndOfRecord();
        }

        #endregion

        #region IEquatable<ReportTestMonitorSetData> Members

        /// <summary>
        /// Compares every serialized field, with a null CountTestsUnique equal only to another
        /// null; ReportInterval is compared with DateTime.Equals, which compares ticks.
        /// </summary>
        public bool Equals(ReportTestMonitorSetData other)
        {
            return CountTests == other.CountTests
                   && CountTestsFailed == other.CountTestsFailed
                   && CountTestsUnique == other.CountTestsUnique
                   && SyntheticMonitorSetId == other.SyntheticMonitorSetId
                   && SyntheticLocationId == other.SyntheticLocationId
                   && ReportInterval.Equals(other.ReportInterval)
                   && TotalTimeMSec == other.TotalTimeMSec;
        }

        #endregion

        #region IRandomize Members

        /// <summary>
        /// Each value comes from RandomizeUtility, using the caller's dictionary and the matching
        /// static parameter above. A unique count of 0 becomes null to mirror Read, and the
        /// interval passes through GetReportInterval so it lands on a quarter hour, as a key-built
        /// record would.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            CountTests = RandomizeUtility.RandomInt(parameters, RandomizeCountTests);
            CountTestsFailed = RandomizeUtility.RandomInt(parameters, RandomizeCountTestsFailed);
            CountTestsUnique = RandomizeUtility.RandomInt(parameters, RandomizeCountTestsUnique);
            if (CountTestsUnique == 0)
            {
                CountTestsUnique = null;
            }
            SyntheticMonitorSetId = RandomizeUtility.RandomInt(parameters, RandomizeSyntheticMonitorSetId);
            SyntheticLocationId = RandomizeUtility.RandomInt(parameters, RandomizeSyntheticLocationId);
            ReportInterval = GetReportInterval(RandomizeUtility.RandomDateTime(parameters, RandomizeReportInterval));
            TotalTimeMSec = RandomizeUtility.RandomLong(parameters, RandomizeTotalTimeMSec);
        }

        #endregion

        /// <summary>
        /// Sums are formed as long and clamped to int.MaxValue before narrowing, so counts saturate
        /// instead of wrapping; e.g. CountTests 2,147,483,000 plus 1,000 runs stores 2,147,483,647.
        /// TotalTestTimeMSec is multiplied by TestRuns before it is added, and CountTestsUnique is
        /// left for ReportTestMonitorSetFile to set.
        /// </summary>
        public void Aggregate(SyntheticNodeMachineMonitorStatsData statsData)
        {
            long testRuns = statsData.TestRuns;
            long failedTests = CountTestsFailed + statsData.TestRunsWithPageFailures;
            long totalTests = CountTests + testRuns;
            long totalTimeMSec = TotalTimeMSec + statsData.TotalTestTimeMSec*testRuns;

            CountTestsFailed = (int)Math.Min(failedTests, int.MaxValue);
            CountTests = (int)Math.Min(totalTests, int.MaxValue);
            TotalTimeMSec = Math.Min(totalTimeMSec, long.MaxValue);
        }
    }
}
