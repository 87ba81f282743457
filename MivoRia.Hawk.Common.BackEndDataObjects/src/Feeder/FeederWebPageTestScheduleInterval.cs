/*
 * Represents one time slot in a folder's daily test schedule, keyed by its index and owning
 * folder, and serializes either as binary (base fields, then BSON) or as a JSON dictionary. The
 * slot length comes from the folder's day granularity, which is looked up through the folder job
 * singleton on first read and then cached. GetScheduleIntervalDesc turns the index and granularity
 * into a start-end clock label. Equality compares base state plus all four members, while ordering
 * and validity look only at IntervalIndex.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Interfaces.Core;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;

	using RandomizeDictionary = System.Collections.Generic.IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter>;

    [DataContract]
    [CPDataContract(AllowByteKeySerialization = false)]
    public class FeederWebPageTestScheduleInterval : BaseVersionedDataAutoMember, IComparable<FeederWebPageTestScheduleInterval>, IDataValidator, IEquatable<FeederWebPageTestScheduleInterval>, IRandomize
    {
        private const string ClassName = "FeederWebPageTestScheduleInterval";

        public const byte CurrentVersionValue = 1;

        public const string RandomizeVersionKey = ClassName + ".Version";
        /// <summary>
        /// Cached slots-per-day count; zero means not yet resolved.
        /// </summary>
        private short _scheduleDayIntervalGranularity;

        [DataMember]
        [CPMember]
        public int Id { get; set; }

        [DataMember]
        [CPMember]
        public int FolderId { get; set; }

        [DataMember]
        [CPMember]
        public int IntervalIndex { get; set; }

        [DataMember]
        [CPMember]
        public DateTime ChangeDate { get; set; }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public override int DictionaryCapacity
        {
            get { return 19; }
        }

        internal short ScheduleDayIntervalGranularity
        {
            get
            {
                // If the job instance or folder is missing the value stays 0, so the lookup is
                // retried on every read until it succeeds; an explicit set skips the lookup.
                if (_scheduleDayIntervalGranularity == 0)
                    _scheduleDayIntervalGranularity = FeederWebPageTestFolderJob.Instance?[FolderId]?.ScheduleDayIntervalGranularity ?? 0;
                return _scheduleDayIntervalGranularity;
            }

            set => 
                _scheduleDayIntervalGranularity = value;
        }

        public FeederWebPageTestScheduleInterval()
        {
        }

		public FeederWebPageTestScheduleInterval(DataObjectsEF.WptScheduleInterval data)
        {
            Id = data.Id;
            FolderId = data.FolderId;
            // ChangeDate is taken from the row's CreateDate.
            ChangeDate = data.CreateDate;
            IntervalIndex = data.IntervalIndex;
        }

        public static RandomizeDictionary GetVersionParameters(byte version, RandomizeDictionary parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public static string GetScheduleIntervalDesc(FeederWebPageTestScheduleInterval interval)
        {
            if (interval.ScheduleDayIntervalGranularity == 0)
                return "n/a";

            // Each slot spans an equal share of the day; if MsecsInADay is 86,400,000 and
            // granularity is 96, a slot is 900,000 ms (15 minutes), so index 4 gives 01:00-01:15.
            var intervalMilli = FeederWebPageTestFolder.MsecsInADay / interval.ScheduleDayIntervalGranularity;

            var startStr = TimeSpan.FromMilliseconds(interval.IntervalIndex * intervalMilli);
            var endStr = TimeSpan.FromMilliseconds((interval.IntervalIndex + 1) * intervalMilli);

            // The hh specifier shows only the hours component, so an end exactly one day in prints
            // as 00:00.
            return $"{startStr:hh\\:mm}-{endStr:hh\\:mm}";
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // Base fields go first, and Read consumes them in the same order.
            JsonObject.WriteBson(this, writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            JsonObject.ReadBson(this, reader);
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            SerializationLinker<FeederWebPageTestScheduleInterval>.SerializeJson(this, writer);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // A local copy is needed because this cannot be passed by ref in a class.
            var self = this;
            SerializationLinker<FeederWebPageTestScheduleInterval>.DeserializeJson(reader, ref self);
        }

        public bool Equals(FeederWebPageTestScheduleInterval other)
        {
            return
                base.Equals(other) &&
                Id == other.Id &&
                FolderId == other.FolderId &&
                IntervalIndex == other.IntervalIndex &&
                ChangeDate == other.ChangeDate;
        }

        public bool IsDataValid()
        {
            // Accepts 0 to 1439, one slot per minute of the day at most; the index is not checked
            // against the folder's granularity.
            return IntervalIndex >= 0 && IntervalIndex < 24 * 60;
        }

        public int CompareTo(FeederWebPageTestScheduleInterval other)
        {
            // Intervals from different folders with the same index compare as equal.
            return IntervalIndex.CompareTo(other.IntervalIndex);
        }
    }
}
