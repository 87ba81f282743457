/*
 * Holds one machine online status row for a synthetic location. It reads and writes that row as a
 * binary record, compares rows field by field and can fill a row with random values. Write and
 * Read must handle the same fields in the same order: report interval, location id, machine name,
 * the two flags, then last contact time, followed by an end-of-record marker. A null last contact
 * time travels as DateTime.MinValue, and Read turns that value back into null, so a written row
 * reads back equal to the original.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DbBulk
{
    public class ReportSyntheticLocationMachineOnlineStatusData : ReportSyntheticLocationMachineOnlineStatus, IBinaryReaderWriter, IEquatable<ReportSyntheticLocationMachineOnlineStatusData>, IRandomize
    {
        #region private

        private const string ClassName = "ReportSyntheticLocationMachineOnlineStatusData";

        #endregion

        #region data

        #region Writer

        /// <summary>
        /// Emits the fields in exactly the order Read consumes them; reordering either method on
        /// its own misaligns every later field of the record.
        /// </summary>
        public void Write(BinaryWriter w)
        {
            BinaryFileUtility.WriteDateTime(w, ReportInterval);
            w.Write(SyntheticLocationId);
            BinaryFileUtility.WriteVarString1(w, SyntheticMachineName);
            w.Write(IsIndeterminant);
            w.Write(IsOffline);
            // GetValueOrDefault on a null DateTime? yields DateTime.MinValue, which is the value
            // Read maps back to null.
            BinaryFileUtility.WriteDateTime(w, LastContactTime.GetValueOrDefault());

            BinaryFileUtility.WriteEndOfRecord(w);
        }

        #endregion

        #region Reader

        public void Read(BinaryReader r)
        {
            DateTime dt = DateTime.MinValue;
            BinaryFileUtility.ReadDateTime(r, ref dt);
            ReportInterval = dt;
            SyntheticLocationId = r.ReadInt32();
            string syntheticMachineName = null;
            BinaryFileUtility.ReadVarString1(r, ref syntheticMachineName);
            SyntheticMachineName = syntheticMachineName;
            IsIndeterminant = r.ReadBoolean();
            IsOffline = r.ReadBoolean();
            // The dt local is reused here, which is harmless because the report interval was
            // already copied out of it before this second read.
            BinaryFileUtility.ReadDateTime(r, ref dt);
            LastContactTime = dt;

            // Undoes what Write does for a missing value: a row written with no last contact time
            // comes back as null rather than as DateTime.MinValue, which keeps Equals true after a
            // round trip.
            if (LastContactTime == DateTime.MinValue)
            {
                LastContactTime = null;
            }

            // Consumes the end-of-record marker written by Write, so the next Read starts on the
            // following record.
            BinaryFileUtility.ReadEndOfRecord(r);
        }

        #endregion

        #endregion

        #region Equatable

        /// <summary>
        /// Compares every field that Write persists; LastContactTime uses Nullable equality, so two
        /// nulls match while a null and a set time do not.
        /// </summary>
        public bool Equals(ReportSyntheticLocationMachineOnlineStatusData other)
        {
            bool result = ReportInterval.Equals(other.ReportInterval)
                          && SyntheticLocationId.Equals(other.SyntheticLocationId)
                          && string.Equals(SyntheticMachineName, other.SyntheticMachineName)
                          && IsIndeterminant.Equals(other.IsIndeterminant)
                          && IsOffline.Equals(other.IsOffline)
                          && LastContactTime.Equals(other.LastContactTime);

            return (result);
        }

        #endregion

        #region Randomize

        /// <summary>
        /// These public keys name each randomizable field, so a caller can place its own entries in
        /// the dictionary passed to Randomize.
        /// </summary>
        public const string RandomizeHasLastContactTimeKey = "ReportSyntheticLocationMachineOnlineStatusData.HasLastContactTime";
        public const string RandomizeIsIndeterminateKey = "ReportSyntheticLocationMachineOnlineStatusData.IsIndeterminate";
        public const string RandomizeIsOfflineKey = "ReportSyntheticLocationMachineOnlineStatusData.IsOffline";
        public const string RandomizeLastContactTimeKey = "ReportSyntheticLocationMachineOnlineStatusData.LastContactTime";
        public const string RandomizeReportIntervalKey = "ReportSyntheticLocationMachineOnlineStatusData.ReportInterval";
        public const string RandomizeSyntheticLocationIdKey = "ReportSyntheticLocationMachineOnlineStatusData.SyntheticLocationId";
        public const string RandomizeSyntheticMachineNameKey = "ReportSyntheticLocationMachineOnlineStatusData.SyntheticMachineName";

        /// <summary>
        /// Each static parameter pairs one of the keys above with default settings and is handed to
        /// RandomizeUtility together with the caller's dictionary.
        /// </summary>
        static readonly RandomizeParameter RandomizeHasLastContactTime = new BooleanRandomizeParameter(RandomizeHasLastContactTimeKey, 90);
        static readonly RandomizeParameter RandomizeIsIndeterminate = new BooleanRandomizeParameter(RandomizeIsIndeterminateKey, 50);
        static readonly RandomizeParameter RandomizeIsOffline = new BooleanRandomizeParameter(RandomizeIsOfflineKey, 50);
        static readonly RandomizeParameter RandomizeLastContactTime = new RandomizeParameter(RandomizeLastContactTimeKey, 1L, 100L);
        static readonly RandomizeParameter RandomizeReportInterval = new RandomizeParameter(RandomizeReportIntervalKey, 1L, 100L);
        static readonly RandomizeParameter RandomizeSyntheticLocationId = new RandomizeParameter(RandomizeSyntheticLocationIdKey, 1L, 100L);
        static readonly RandomizeParameter RandomizeSyntheticMachineName = new EnglishStringRandomizeParameter(RandomizeSyntheticMachineNameKey, RandomizeStringCase.Mixed, 8, 16);

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            ReportInterval = RandomizeUtility.RandomDateTime(parameters, RandomizeReportInterval);
            SyntheticLocationId = RandomizeUtility.RandomInt(parameters, RandomizeSyntheticLocationId);
            SyntheticMachineName = RandomizeUtility.RandomString(parameters, RandomizeSyntheticMachineName);
            IsIndeterminant = RandomizeUtility.RandomBoolean(parameters, RandomizeIsIndeterminate);
            IsOffline = RandomizeUtility.RandomBoolean(parameters, RandomizeIsOffline);

            // Presence is drawn first and the date only when it is present, so random rows contain
            // both null and set last contact times and exercise the MinValue-to-null handling of
            // Write and Read.
            DateTime? lastContactDateTime = RandomizeUtility.RandomBoolean(parameters, RandomizeHasLastContactTime) ? RandomizeUtility.RandomDateTime(parameters, RandomizeLastContactTime) : (DateTime?)null;
            LastContactTime = lastContactDateTime;
        }

        #endregion
    }
}
