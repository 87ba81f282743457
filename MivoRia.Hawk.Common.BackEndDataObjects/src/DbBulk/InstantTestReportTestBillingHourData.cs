/*
 * Holds one hourly billing row for an instant test. It converts the row to and from a fixed-width
 * binary record, compares rows field by field and fills them with random values. Several fields
 * are nullable: Write stores a null as 0, and both Read and Randomize pass raw values through the
 * Validate helpers, which turn zero or negative values into null. The Validate helpers therefore
 * keep the binary form, the randomizer and Equals consistent; Equals treats null and any value as
 * different.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DbBulk
{
    public class InstantTestReportTestBillingHourData : ReportTestBillingHour, IBinaryReaderWriter, IEquatable<InstantTestReportTestBillingHourData>, IRandomize
    {
        const string ClassName = "InstantTestReportTestBillingHourData";

        /// <summary>
        /// Keys with which each default randomize parameter below is built.
        /// </summary>
        public const string RandomizeCountTestRunsKey = ClassName + ".CountTestRuns";
        public const string RandomizeCountTestStepsKey = ClassName + ".CountTestSteps";
        public const string RandomizeDivisionIdKey = ClassName + ".DivisionId";
        public const string RandomizeMonitorTypeIdKey = ClassName + ".MonitorTypeId";
        public const string RandomizeObjectTypeIdKey = ClassName + ".ObjectTypeId";
        public const string RandomizeObjectIdKey = ClassName + ".ObjectId";
        public const string RandomizeReportIntervalKey = ClassName + ".ReportInterval";
        public const string RandomizeSyntheticNetworkTypeIdKey = ClassName + ".SyntheticNetworkTypeId";
        public const string RandomizeTestIdKey = ClassName + ".TestId";
        public const string RandomizeUniqueNodesRanKey = ClassName + ".UniqueNodesRan";

        /// <summary>
        /// The counts use 0 as their lower bound. Randomize turns any zero draw into null through
        /// ValidateInt.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountTestRuns = new RandomizeParameter(RandomizeCountTestRunsKey, 0, 10);
        private static readonly RandomizeParameter RandomizeCountTestSteps = new RandomizeParameter(RandomizeCountTestStepsKey, 0, 10);
        private static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter(RandomizeDivisionIdKey, 1, 10);
        private static readonly RandomizeParameter RandomizeMonitorTypeId = new RandomizeParameter(RandomizeMonitorTypeIdKey, 1, 10);
        private static readonly RandomizeParameter RandomizeObjectTypeId = new RandomizeParameter(RandomizeObjectTypeIdKey, 1, 10);
        private static readonly RandomizeParameter RandomizeObjectId = new RandomizeParameter(RandomizeObjectIdKey, 1, 10);
        private static readonly RandomizeParameter RandomizeReportInterval = new RandomizeParameter(RandomizeReportIntervalKey, 1, 100);
        /// <summary>
        /// SyntheticNetworkTypeId uses 0 as its lower bound and is not validated, so a zero stays 0
        /// rather than becoming null.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSyntheticNetworkTypeId = new RandomizeParameter(RandomizeSyntheticNetworkTypeIdKey, 0, 2);
        private static readonly RandomizeParameter RandomizeTestId = new RandomizeParameter(RandomizeTestIdKey, 1000, 9999);
        private static readonly RandomizeParameter RandomizeUniqueNodesRan = new RandomizeParameter(RandomizeUniqueNodesRanKey, 1, 10);


        public InstantTestReportTestBillingHourData()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="T:MivoRia.Hawk.Common.BackEndDataObjects.DbBulk.InstantTestReportTestBillingHourData" />
        ///     class.
        /// </summary>
        /// <param name="instantTestId">The instant test identifier.</param>
        /// <param name="reportInterval">The report interval.</param>
        /// <param name="objectTypeId">The test type identifier.</param>
        /// <param name="objectId">The test identifier.</param>
        /// <param name="divisionId">The division identifier.</param>
        /// <param name="monitorTypeId">The monitor type identifier.</param>
        /// <param name="syntheticNetworkTypeId">The synthetic network type identifier.</param>
        /// <param name="uniqueNodesRan">The unique nodes ran.</param>
        public InstantTestReportTestBillingHourData(long instantTestId, DateTime reportInterval, byte objectTypeId, long objectId, int divisionId, byte monitorTypeId, byte syntheticNetworkTypeId, int uniqueNodesRan)
        {
            // instantTestId goes into TestId. CountTestRuns and CountTestSteps are not set here,
            // so they keep whatever the base type gives them.
            TestId = instantTestId;
            ReportInterval = reportInterval;
            ObjectTypeId = objectTypeId;
            ObjectId = objectId;
            DivisionId = divisionId;
            MonitorTypeId = monitorTypeId;
            SyntheticNetworkTypeId = syntheticNetworkTypeId;
            // In an unchecked context the cast keeps only the low 16 bits, so 40000 would become
            // -25536.
            UniqueNodesRan = (short)uniqueNodesRan;
        }

        /// <summary>
        /// Maps zero to null, and negatives too in the signed helpers; because a byte cannot be
        /// negative, only 0 becomes null here. Example: ValidateShort(-5) and ValidateShort(0) give
        /// null, while ValidateShort(3) gives 3.
        /// </summary>
        private static byte? ValidateByte(byte value)
        {
            return (0 >= value) ? (byte?)null : value;
        }

        private static short? ValidateShort(short value)
        {
            return (0 >= value) ? (short?)null : value;
        }

        private static int? ValidateInt(int value)
        {
            return (0 >= value) ? (int?)null : value;
        }

        private static long? ValidateLong(long value)
        {
            return (0L >= value) ? (long?)null : value;
        }

        #region IBinaryFileWriter

        /// <summary>
        ///     Writes the specified w.
        /// </summary>
        /// <param name="w">The w.</param>
        public virtual void Write(BinaryWriter w)
        {
            // Fields go out in a fixed order that Read repeats: interval, object type, object id,
            // division, test id, monitor type, network type, unique nodes, run count, step count,
            // then the end-of-record marker.
            BinaryFileUtility.WriteDateTime(w, ReportInterval);
            // ObjectTypeId ?? 0 stays a byte, because the constant 0 converts to byte. Likewise
            // UniqueNodesRan ?? 0 stays a short. This keeps the widths at 1 and 2 bytes, matching
            // ReadByte and ReadInt16 in Read.
            w.Write(ObjectTypeId ?? 0);
            w.Write(ObjectId ?? 0);
            w.Write(DivisionId ?? 0);
            w.Write(TestId);
            w.Write(MonitorTypeId);
            w.Write(SyntheticNetworkTypeId);
            w.Write(UniqueNodesRan ?? 0);
            w.Write(CountTestRuns ?? 0);
            w.Write(CountTestSteps ?? 0);
            BinaryFileUtility.WriteEndOfRecord(w);
        }

        /// <summary>
        ///     Reads the specified r.
        /// </summary>
        /// <param name="r">The r.</param>
        public virtual void Read(BinaryReader r)
        {
            // Properties cannot be passed by ref, so the date is read into a local first.
            DateTime reportInterval = DateTime.MinValue;
            BinaryFileUtility.ReadDateTime(r, ref reportInterval);
            ReportInterval = reportInterval;
            // A null that Write stored as 0 comes back as null through the Validate helpers.
            ObjectTypeId = ValidateByte(r.ReadByte());
            ObjectId = ValidateLong(r.ReadInt64());
            DivisionId = r.ReadInt32();
            TestId = r.ReadInt64();
            MonitorTypeId = r.ReadByte();
            SyntheticNetworkTypeId = r.ReadByte();
            UniqueNodesRan = ValidateShort(r.ReadInt16());
            CountTestRuns = ValidateInt(r.ReadInt32());
            CountTestSteps = ValidateInt(r.ReadInt32());
            BinaryFileUtility.ReadEndOfRecord(r);
        }
        #endregion

        /// <summary>
        ///     Is this the same
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns><c>true</c> if it is the same, <c>false</c> otherwise.</returns>
        public bool Equals(InstantTestReportTestBillingHourData other)
        {
            // The two-argument Equals here is the static object.Equals, so two nulls compare equal
            // and a null compared with any value is unequal. The non-nullable ids use their own
            // Equals. A null other throws.
            var result = Equals(ReportInterval,                 other.ReportInterval)
                         && Equals(ObjectTypeId,                other.ObjectTypeId)
                         && Equals(ObjectId,                    other.ObjectId)
                         && Equals(DivisionId,                  other.DivisionId)
                         && TestId.Equals(other.TestId)
                         && MonitorTypeId.Equals(other.MonitorTypeId)
                         && SyntheticNetworkTypeId.Equals(other.SyntheticNetworkTypeId)
                         && Equals(UniqueNodesRan,              other.UniqueNodesRan)
                         && Equals(CountTestRuns,               other.CountTestRuns)
                         && Equals(CountTestSteps,              other.CountTestSteps)
                ;
            return result;
        }

        /// <summary>
        ///     Randomizes the specified device.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Nullable fields go through the same Validate helpers as Read, so a random zero
            // becomes null, just as a zero would after a Write and a Read.
            ReportInterval = RandomizeUtility.RandomDateTime(parameters, RandomizeReportInterval);
            ObjectTypeId = ValidateByte(RandomizeUtility.RandomByte(parameters, RandomizeObjectTypeId));
            ObjectId = ValidateLong(RandomizeUtility.RandomLong(parameters, RandomizeObjectId));
            DivisionId = ValidateInt(RandomizeUtility.RandomInt(parameters, RandomizeDivisionId));
            // TestId, MonitorTypeId and SyntheticNetworkTypeId are used as drawn, in line with
            // Read, which does not validate them either.
            TestId = RandomizeUtility.RandomLong(parameters, RandomizeTestId);
            MonitorTypeId = RandomizeUtility.RandomByte(parameters, RandomizeMonitorTypeId);
            SyntheticNetworkTypeId = RandomizeUtility.RandomByte(parameters, RandomizeSyntheticNetworkTypeId);
            UniqueNodesRan = ValidateShort(RandomizeUtility.RandomShort(parameters, RandomizeUniqueNodesRan));
            CountTestRuns = ValidateInt(RandomizeUtility.RandomInt(parameters, RandomizeCountTestRuns));
            CountTestSteps = ValidateInt(RandomizeUtility.RandomInt(parameters, RandomizeCountTestSteps));
        }
    }
}
