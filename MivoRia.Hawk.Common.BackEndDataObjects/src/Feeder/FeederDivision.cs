using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using EF = MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// A division of the division table: owned by a client (or the system), placed in a partition,
    /// with its time zone, feature bits, division flags (bit n = AvailableDivisionFlag n) and the
    /// Insight indicators and tracepoints of its custom test data. An entry made from an id alone
    /// marks a deleted division in a delta feed.
    /// </summary>
    public class FeederDivision : BaseVersionedData, IBinaryReaderWriterNoEndOfRecord, ICloneable, IEquatable<FeederDivision>, IKey, IName, IRandomize
    {
        public const byte CurrentVersionValue = 26;
        public const string ClassName = "FeederDivision";
        public const string RandomizeVersionKey = ClassName + ".Version";

        public static readonly ConfigParameterIntegerLimits ApiPostUrlRealTimeNumOfAttemptsBeforeAlertLimits = new ConfigParameterIntegerLimits(3, 1, 10);

        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(ClassName + ".Id", 1, int.MaxValue);
        private static readonly RandomizeParameter RandomizeSmall = new RandomizeParameter(ClassName + ".Small", 0, 255);
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(ClassName + ".Name", 1, 64);

        private byte _version = CurrentVersionValue;

        public int Id { get; set; }
        public byte ObjectTypeId { get; set; }
        public long ObjectId { get; set; }
        public int PartitionId { get; set; }
        public int? RealUserPartitionId { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public byte TimeZoneId { get; set; }
        public bool IsDefaultDivision { get; set; }
        public int DivisionBitFlags { get; set; }
        public long SettingsBitFlags { get; set; }
        public long SettingsBitFlags2 { get; set; }
        public long SettingsBitFlags3 { get; set; }
        public DateTime ChangeDate { get; set; }
        public Dictionary<string, int> DictionaryInsightIndicators { get; private set; }
        public Dictionary<string, int> DictionaryInsightTracepoints { get; private set; }

        public override byte CurrentVersion => CurrentVersionValue;
        public override byte Version { get => _version; set => _version = value; }
        public object Key => Id;
        public bool IsParentClient => ObjectTypeId == (byte)AvailableObjectType.Client;
        public bool IsParentSystem => ObjectTypeId == (byte)AvailableObjectType.System;
        public bool DoSuppressRealTimeApi => HasFlag(AvailableDivisionFlag.SuppressRealTimeApi);
        public bool DoUseCloudStorage => HasFlag(AvailableDivisionFlag.UseCloudStorage);
        public bool DoEnableOrc2ConversionJob => HasFlag(AvailableDivisionFlag.EnableOrc2ConversionJob);
        public bool DoEnableOrc2Queries => HasFlag(AvailableDivisionFlag.EnableOrc2Queries);

        public FeederDivision() { }

        public FeederDivision(int id) { Id = id; }

        /// <summary>
        /// Null ObjectId and DivisionBitFlags become 0, and only the Live status counts as active.
        /// The Insight dictionaries stay null until AddInsight fills them.
        /// </summary>
        public FeederDivision(EF.Division row)
        {
            Id = row.Id;
            ObjectTypeId = row.ObjectTypeId;
            ObjectId = row.ObjectId ?? 0;
            PartitionId = row.PartitionId;
            RealUserPartitionId = row.RealUserPartitionId;
            Name = row.Name;
            IsActive = row.StatusTypeId == (byte)AvailableStatusType.Live;
            TimeZoneId = row.TimeZoneId;
            IsDefaultDivision = row.IsDefaultForObject;
            DivisionBitFlags = row.DivisionBitFlags ?? 0;
            SettingsBitFlags = row.SettingsBitFlags;
            SettingsBitFlags2 = row.SettingsBitFlags2;
            SettingsBitFlags3 = row.SettingsBitFlags3;
            ChangeDate = row.ChangeDate;
        }

        /// <summary>
        /// Deep copy by a binary round trip, so the Insight dictionaries are new instances; an
        /// empty dictionary comes back null.
        /// </summary>
        public FeederDivision(FeederDivision copyFrom)
        {
            using var stream = new MemoryStream();
            copyFrom.Write(new BinaryWriter(stream));
            stream.Position = 0;
            Read(new BinaryReader(stream));
        }

        /// <summary>
        /// Features are masks, not bit indexes: a mask of several bits is true when any one of them
        /// is set.
        /// </summary>
        public bool HasFeature(AvailableFeatures feature) => 0 != (SettingsBitFlags & (long)feature);

        public bool HasFeature(AvailableFeatures2 feature) => 0 != (SettingsBitFlags2 & (long)feature);

        public bool HasFeature(AvailableFeatures3 feature) => 0 != (SettingsBitFlags3 & (long)feature);

        /// <summary>
        /// Division flags are bit indexes, unlike features. C# masks an int shift count to 5 bits,
        /// so an index of 32 would test bit 0; flags must stay within 0 to 31.
        /// </summary>
        public bool HasFlag(AvailableDivisionFlag flag) => 0 != (DivisionBitFlags & (1 << (int)flag));

        /// <summary>Adds an active Insight element of the division: dimensions are tracepoints, metrics indicators.</summary>
        public bool AddInsight(EF.CustomTestDataElement row)
        {
            // False for a null row, a row of another division, a row that is not Live or one
            // without a name; nothing changes then.
            if (row == null || row.DivisionId != Id || row.StatusTypeId != (byte)AvailableStatusType.Live || string.IsNullOrEmpty(row.Name))
                return false;
            // Names are keyed case-insensitively, so a later row whose name differs only in case
            // replaces the earlier id. A dictionary is created on first use, so once set it is
            // never empty.
            switch ((AvailableCustomTestDataType)row.CustomTestDataTypeId)
            {
                case AvailableCustomTestDataType.Dimension:
                    (DictionaryInsightTracepoints ??= new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase))[row.Name] = row.Id;
                    return true;
                case AvailableCustomTestDataType.Metric:
                    (DictionaryInsightIndicators ??= new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase))[row.Name] = row.Id;
                    return true;
                default:
                    return false;
            }
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public virtual object Clone() => new FeederDivision(this);

        /// <summary>
        /// IsActive and IsDefaultDivision follow the parity of Id and PartitionId, e.g. Id 7 gives
        /// inactive. ChangeDate is a fixed UTC base plus PartitionId % 100000000 seconds, e.g. 123
        /// gives base plus 123 s. RealUserPartitionId, SettingsBitFlags2 and 3 and the dictionaries
        /// keep their values.
        /// </summary>
        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Id = parameters.RandomInt(RandomizeId);
            ObjectTypeId = parameters.RandomByte(RandomizeSmall);
            ObjectId = parameters.RandomInt(RandomizeId);
            PartitionId = parameters.RandomInt(RandomizeId);
            Name = parameters.RandomString(RandomizeName);
            TimeZoneId = parameters.RandomByte(RandomizeSmall);
            IsActive = 0 == (Id & 1);
            IsDefaultDivision = 0 == (PartitionId & 1);
            DivisionBitFlags = parameters.RandomInt(RandomizeId);
            SettingsBitFlags = parameters.RandomInt(RandomizeId);
            ChangeDate = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(PartitionId % 100000000);
        }

        /// <summary>
        /// No end-of-record marker is written, so a reader can find the end of the record only from
        /// this layout.
        /// </summary>
        public override void Write(BinaryWriter writer) => WriteNoEndOfRecord(writer);

        public override void Read(BinaryReader reader) => ReadNoEndOfRecord(reader);

        /// <summary>
        /// The field order here is the stored format; ReadNoEndOfRecord must read the same fields
        /// in the same order.
        /// </summary>
        public virtual void WriteNoEndOfRecord(BinaryWriter writer)
        {
            writer.Write(ValidateVersionForWriting(ref _version, CurrentVersionValue));
            writer.Write(Id);
            writer.Write(ObjectTypeId);
            writer.Write(ObjectId);
            writer.Write(PartitionId);
            // Null is stored as -1, and the reader maps any negative value back to null, e.g. -5
            // also returns as null.
            writer.Write(RealUserPartitionId ?? -1);
            BinaryFileUtility.WriteVarString1(writer, Name);
            writer.Write(IsActive);
            writer.Write(TimeZoneId);
            writer.Write(IsDefaultDivision);
            writer.Write(DivisionBitFlags);
            writer.Write(SettingsBitFlags);
            writer.Write(SettingsBitFlags2);
            writer.Write(SettingsBitFlags3);
            // Only ticks are stored; the reader marks the value UTC whatever Kind it had.
            writer.Write(ChangeDate.Ticks);
            WriteDictionary(writer, DictionaryInsightIndicators);
            WriteDictionary(writer, DictionaryInsightTracepoints);
        }

        public virtual void ReadNoEndOfRecord(BinaryReader reader)
        {
            string name = null;
            // The stored version is kept, but every field below is read whatever its value.
            _version = reader.ReadByte();
            Id = reader.ReadInt32();
            ObjectTypeId = reader.ReadByte();
            ObjectId = reader.ReadInt64();
            PartitionId = reader.ReadInt32();
            var realUserPartitionId = reader.ReadInt32();
            RealUserPartitionId = realUserPartitionId < 0 ? null : realUserPartitionId;
            BinaryFileUtility.ReadVarString1(reader, ref name);
            Name = name;
            IsActive = reader.ReadBoolean();
            TimeZoneId = reader.ReadByte();
            IsDefaultDivision = reader.ReadBoolean();
            DivisionBitFlags = reader.ReadInt32();
            SettingsBitFlags = reader.ReadInt64();
            SettingsBitFlags2 = reader.ReadInt64();
            SettingsBitFlags3 = reader.ReadInt64();
            ChangeDate = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            DictionaryInsightIndicators = ReadDictionary(reader);
            DictionaryInsightTracepoints = ReadDictionary(reader);
        }

        /// <summary>
        /// A null dictionary is written as count 0, the same as an empty one.
        /// </summary>
        private static void WriteDictionary(BinaryWriter writer, Dictionary<string, int> dictionary)
        {
            writer.Write(dictionary?.Count ?? 0);
            if (dictionary == null) return;
            foreach (var pair in dictionary)
            {
                BinaryFileUtility.WriteVarString1(writer, pair.Key);
                writer.Write(pair.Value);
            }
        }

        private static Dictionary<string, int> ReadDictionary(BinaryReader reader)
        {
            var count = reader.ReadInt32();
            // A count of 0 gives null, not an empty dictionary; a negative count makes the
            // Dictionary constructor throw ArgumentOutOfRangeException.
            if (count == 0) return null;
            var dictionary = new Dictionary<string, int>(count, StringComparer.OrdinalIgnoreCase);
            string key = null;
            for (; 0 < count; count--)
            {
                BinaryFileUtility.ReadVarString1(reader, ref key);
                dictionary[key] = reader.ReadInt32();
            }
            return dictionary;
        }

        /// <summary>
        /// Only the scalar fields are compared; RealUserPartitionId and the Insight dictionaries
        /// take no part.
        /// </summary>
        public bool Equals(FeederDivision other)
        {
            return other != null && Id == other.Id && ObjectTypeId == other.ObjectTypeId && ObjectId == other.ObjectId &&
                   PartitionId == other.PartitionId && Name == other.Name && IsActive == other.IsActive && TimeZoneId == other.TimeZoneId &&
                   IsDefaultDivision == other.IsDefaultDivision && DivisionBitFlags == other.DivisionBitFlags &&
                   SettingsBitFlags == other.SettingsBitFlags && SettingsBitFlags2 == other.SettingsBitFlags2 && SettingsBitFlags3 == other.SettingsBitFlags3 && ChangeDate == other.ChangeDate;
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var output = new HtmlWriter();
            output.TableKeyValueRecord("Division-ID", Id);
            output.TableKeyValueRecord("Object-Type-ID", ObjectTypeId);
            output.TableKeyValueRecord("Object-ID", ObjectId);
            output.TableKeyValueRecord("Partition-ID", PartitionId);
            output.TableKeyValueRecord(nameof(Name), Name);
            output.TableKeyValueRecord("Is-Active", IsActive);
            output.TableKeyValueRecord("Time-Zone-ID", TimeZoneId);
            output.TableKeyValueRecord("Count-Insight-Indicators", DictionaryInsightIndicators?.Count ?? 0);
            output.TableKeyValueRecord("Count-Insight-Tracepoints", DictionaryInsightTracepoints?.Count ?? 0);
            return output.ToString();
        }
    }
}
