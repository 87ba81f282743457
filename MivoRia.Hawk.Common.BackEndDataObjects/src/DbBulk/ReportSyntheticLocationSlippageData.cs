/*
 * Holds one slippage report row per report interval, synthetic location and monitor group, with
 * three optional counts. It reads and writes the row as a binary record, compares rows and can
 * fill a row randomly. A row is built from a slippage job stats item, by Read, or by Randomize.
 * Throughout, a count of zero and a missing count are treated alike: the constructor skips
 * non-positive counts, Write emits null as 0, and Read and Randomize turn 0 back into null, so
 * rows survive a write and read unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DbBulk
{
    public class ReportSyntheticLocationSlippageData : ReportSyntheticLocationSlippage, IBinaryReaderWriter, IEquatable<ReportSyntheticLocationSlippageData>, IRandomize
    {
        #region private

        private const string ClassName = "ReportSyntheticLocationSlippageData";

        #endregion

        #region data

        public ReportSyntheticLocationSlippageData()
        { }

        /// <summary>
        /// Copies the key fields from the stats item and assigns each count only when it is
        /// positive. For example, an item with 5 OK plus recovered, 0 requests and 2 responses
        /// gives CountOK 5 and CountSlippageResponse 2, and leaves CountSlippageRequest unassigned.
        /// CountOK takes the combined OK and slippage-recovered total, not the OK count alone.
        /// </summary>
        public ReportSyntheticLocationSlippageData(DateTime reportInterval, TestQueueSlippageNotificationJobStatsItem statsItem, bool byHour = true) : base(byHour)
        {
            ReportInterval = reportInterval;
            SyntheticLocationId = statsItem.SyntheticLocationId;
            MonitorGroupNumber = statsItem.GroupNumber;

            int countOK = statsItem.CountOKPlusSlippageRecovered;
            int countSlippageRequest = statsItem.CountSlippageRequest;
            int countSlippageResponse = statsItem.CountSlippageResponse;

            if (0 < countOK)
            {
                CountOK = countOK;
            }

            if (0 < countSlippageRequest)
            {
                CountSlippageRequest = countSlippageRequest;
            }

            if (0 < countSlippageResponse)
            {
                CountSlippageResponse = countSlippageResponse;
            }
        }

        #region Writer

        /// <summary>
        /// Field order and widths must match Read. The location id is read back as a 16-bit value
        /// and the group number as one byte, so the types of these properties decide how many bytes
        /// Write emits here.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            BinaryFileUtility.WriteDateTime(writer, ReportInterval);
            writer.Write(SyntheticLocationId);
            writer.Write(MonitorGroupNumber);
            writer.Write(CountOK.GetValueOrDefault());
            writer.Write(CountSlippageRequest.GetValueOrDefault());
            writer.Write(CountSlippageResponse.GetValueOrDefault());

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        #endregion

        #region Reader

        public void Read(BinaryReader reader)
        {
            DateTime dt = DateTime.MinValue;
            BinaryFileUtility.ReadDateTime(reader, ref dt);
            ReportInterval = dt;
            SyntheticLocationId = reader.ReadInt16();
            MonitorGroupNumber = reader.ReadByte();
            // A stored count of 0 cannot be told apart from a missing one, so both read back as
            // null.
            CountOK = reader.ReadInt32();
            if (0 == CountOK)
            {
                CountOK = null;
            }

            CountSlippageRequest = reader.ReadInt32();
            if (0 == CountSlippageRequest)
            {
                CountSlippageRequest = null;
            }

            CountSlippageResponse = reader.ReadInt32();
            if (0 == CountSlippageResponse)
            {
                CountSlippageResponse = null;
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion

        #endregion

        #region Equatable

        /// <summary>
        /// Compares both the key fields and the counts; because Read and Randomize never leave a
        /// count at zero, a row that has been written and read back compares equal to the original.
        /// </summary>
        public bool Equals(ReportSyntheticLocationSlippageData other)
        {
            bool result = ReportInterval.Equals(other.ReportInterval) &&
                          SyntheticLocationId.Equals(other.SyntheticLocationId) &&
                          Equals(MonitorGroupNumber, other.MonitorGroupNumber) &&
                          ObjectUtility.Equals(CountOK, other.CountOK) &&
                          ObjectUtility.Equals(CountSlippageRequest, other.CountSlippageRequest) &&
                          ObjectUtility.Equals(CountSlippageResponse, other.CountSlippageResponse);

            return (result);
        }

        #endregion

        #region Randomize

        /// <summary>
        /// These public keys name each randomizable field, so a caller can supply its own entries
        /// in the dictionary passed to Randomize.
        /// </summary>
        public const string RandomizeReportIntervalKey = "ReportSyntheticLocationSlippageData.ReportInterval";
        public const string RandomizeSyntheticLocationIdKey = "ReportSyntheticLocationSlippageData.SyntheticLocationId";
        public const string RandomizeMonitorGroupNumberKey = "ReportSyntheticLocationSlippageData.MonitorGroupNumber";
        public const string RandomizeCountOkKey = "ReportSyntheticLocationSlippageData.CountOk";
        public const string RandomizeCountSlippageRequestKey = "ReportSyntheticLocationSlippageData.CountSlippageRequest";
        public const string RandomizeCountSlippageResponseKey = "ReportSyntheticLocationSlippageData.CountSlippageResponse";

        static readonly RandomizeParameter RandomizeReportInterval = new RandomizeParameter(RandomizeReportIntervalKey, 1L, 100L);
        static readonly RandomizeParameter RandomizeSyntheticLocationId = new RandomizeParameter(RandomizeSyntheticLocationIdKey, 1L, 100L);
        static readonly RandomizeParameter RandomizeMonitorGroupNumber = new EnglishStringRandomizeParameter(RandomizeMonitorGroupNumberKey, RandomizeStringCase.Mixed, 8, 16);
        /// <summary>
        /// The count ranges start at 0 so that the null case is produced once zero is mapped to
        /// null; CountOk spans 0 to 200 and the two slippage counts span 0 to 20.
        /// </summary>
        static readonly RandomizeParameter RandomizeCountOk = new RandomizeParameter(RandomizeCountOkKey, 0L, 200L);
        static readonly RandomizeParameter RandomizeCountSlippageRequest = new RandomizeParameter(RandomizeCountSlippageRequestKey, 0L, 20L);
        static readonly RandomizeParameter RandomizeCountSlippageResponse = new RandomizeParameter(RandomizeCountSlippageResponseKey, 0L, 20L);

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            ReportInterval = RandomizeUtility.RandomDateTime(parameters, RandomizeReportInterval);
            SyntheticLocationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationId);
            MonitorGroupNumber = RandomizeUtility.RandomByte(parameters, RandomizeMonitorGroupNumber);
            // CountOK is drawn as a byte, which holds the whole 0 to 200 range of its parameter.
            CountOK = RandomizeUtility.RandomByte(parameters, RandomizeCountOk);
            if (0 == CountOK)
            {
                CountOK = null;
            }

            CountSlippageRequest = RandomizeUtility.RandomInt(parameters, RandomizeCountSlippageRequest);
            if (0 == CountSlippageRequest)
            {
                CountSlippageRequest = null;
            }

            CountSlippageResponse = RandomizeUtility.RandomInt(parameters, RandomizeCountSlippageResponse);
            if (0 == CountSlippageResponse)
            {
                CountSlippageResponse = null;
            }
        }

        #endregion
    }
}
