/*
 * Holds one machine-health snapshot for a synthetic node: a UTC timestamp, four nullable usage
 * percentages, optional process thread and handle counts, and per-monitor-type stats kept in a
 * sorted dictionary. Binary Write and Read walk the fields in one fixed order after the versioned
 * base header, and add the two process counters only when Version is above 1. The JSON Write and
 * Read pair uses short keys, leaves out unset values, and Read clears the object first. Randomize
 * fills the same fields from a parameter dictionary, Equals and EqualsLight compare them, and the
 * GetMonitor methods render them as HTML table header and cell fragments.
 */
using System.IO;
using System;
using System.Collections.Generic;
using System.Text;

using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    /// <summary>
    /// This class contains Machine Health information for a Synthetic Node
    /// This information includes Percentage Used Total CPU, Percentage Used Drive C and D, Percentage Used Memory, and list of Monitor Stats Data
    /// </summary>
    public class SyntheticNodeMachineHealthData : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeMachineHealthData>, IJsonReaderWriter, IRandomize
    {
        /// <summary>
        /// Write, Read and Randomize each check the instance's Version against 1 to decide whether
        /// the process thread and handle counts are part of the binary record or get generated.
        /// </summary>
        public const byte CurrentVersionValue = 2; // Changes in Version 2: Add processThreadCount and processHandleCount

        // Data for Randomization 
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// Each parameter is paired with its public key constant, so an entry under the same key in
        /// the dictionary passed to Randomize is what RandomizeUtility looks up for that field.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountMonitorStats = new RandomizeParameter(RandomizeCountMonitorStatsKey, 0, 10);
        private static readonly RandomizeParameter RandomizeUsageCPU = new RandomizeParameter(RandomizeUsageCPUKey, 1, 20);
        private static readonly RandomizeParameter RandomizeUsageDriveC = new RandomizeParameter(RandomizeUsageDriveCKey, 25, 75);
        private static readonly RandomizeParameter RandomizeUsageDriveD = new RandomizeParameter(RandomizeUsageDriveDKey, 10, 50);
        private static readonly RandomizeParameter RandomizeUsageMemory = new RandomizeParameter(RandomizeUsageMemoryKey, 10, 90);
        private static readonly RandomizeParameter RandomizeTimestampUtc = new RandomizeParameter(RandomizeTimestampUtcKey, 1, 100);
        private static readonly RandomizeParameter RandomizeProcessThreadCount = new RandomizeParameter(RandomizeProcessThreadCountKey, 1, 1000);
        private static readonly RandomizeParameter RandomizeProcessHandleCount = new RandomizeParameter(RandomizeProcessHandleCountKey, 1, 20000);

        // Contains a Dictionary of SyntheticNodeMachineMonitorStatsData
        private SortedDictionary<AvailableMonitorType, SyntheticNodeMachineMonitorStatsData> _dictionaryMonitorStats = new SortedDictionary<AvailableMonitorType, SyntheticNodeMachineMonitorStatsData>();

        // Machine Health Statuses
        private float? _usageCPU; // Range [0.0, 100.0]
        private float? _usageDriveC; // Range [0.0, 100.0]
        private float? _usageDriveD; // Range [0.0, 100.0]
        private float? _usageMemory; // Range [0.0, 100.0]
        /// <summary>
        /// DateTime.MinValue serves as the unset value: Clear assigns it, IsExpired then treats the
        /// object as expired, and the HTML content methods render a blank cell for it.
        /// </summary>
        private DateTime _timestampUtc;
        private int? _processThreadCount;
        private int? _processHandleCount;

        /// <summary>
        /// Set to true by the binary Read and to false by the JSON Read, and false on new or
        /// randomized objects. Equals uses it to decide whether the base versioned data takes part
        /// in the comparison.
        /// </summary>
        private bool _isBinaryData;  // Used for Shallow Equality.
      
        // Getter Properties
        public int CountMonitorStats
        {
            get
            {
                // The property setter below can store null, so this guard is what keeps
                // CountMonitorStats and the copy constructor's check from throwing in that case.
                if (_dictionaryMonitorStats == null)
                    return 0; // This is an ERROR condition
                else
                    return _dictionaryMonitorStats.Count;
            }
        }

        // Getter/Setter Properties
        public DateTime TimestampUtc { get { return _timestampUtc; } set { _timestampUtc = value; } }
    
        /// <summary>
        /// The setter stores the caller's dictionary instance itself, so later changes made through
        /// either reference are seen by both.
        /// </summary>
        public SortedDictionary<AvailableMonitorType, SyntheticNodeMachineMonitorStatsData> DictionaryMonitorStatsData
        {
            get
            {
                return _dictionaryMonitorStats;
            }
            set
            {
                _dictionaryMonitorStats = value;
            }
        }

        public float? UsageCPU { get { return _usageCPU; } set { _usageCPU = value; } }
        public float? UsageDriveC { get { return _usageDriveC; } set { _usageDriveC = value; } }
        public float? UsageDriveD { get { return _usageDriveD; } set { _usageDriveD = value; } }
        public float? UsageMemory { get { return _usageMemory; } set { _usageMemory = value; } }
        public int? ProcessThreadCount { get { return _processThreadCount; } set { _processThreadCount = value; } }
        public int? ProcessHandleCount { get { return _processHandleCount; } set { _processHandleCount = value; } }

        #region RandomizeKeys
        public const string ClassName = "SyntheticNodeMachineHealthData";
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeCountMonitorStatsKey = ClassName + ".CountMonitorStats";
        public const string RandomizeTimestampUtcKey = ClassName + ".TimestampUtc";
        public const string RandomizeUsageCPUKey = ClassName + ".UsageCPU";
        public const string RandomizeUsageDriveCKey = ClassName + ".UsageDriveC";
        public const string RandomizeUsageDriveDKey = ClassName + ".UsageDriveD";
        public const string RandomizeUsageMemoryKey = ClassName + ".UsageMemory";
        public const string RandomizeProcessThreadCountKey = ClassName + ".ProcessThreadCount";
        public const string RandomizeProcessHandleCountKey = ClassName + ".ProcessHandleCount";
        #endregion

        #region JsonKeys
        /// <summary>
        /// These short keys are the property names in the JSON form. Renaming one breaks reading of
        /// JSON written with the old key.
        /// </summary>
        public const string JsonKeyMonitorStats = "ms";
        public const string JsonKeyTimestampUtc = "t";
        public const string JsonKeyUsageCPU = "p";
        public const string JsonKeyUsageDriveC = "c";
        public const string JsonKeyUsageDriveD = "d";
        public const string JsonKeyUsageMemory = "m";
        public const string JsonKeyProcessThreadCount = "ptc";
        public const string JsonKeyProcessHandleCount = "phc";
        #endregion

        /// <summary>
        /// The base class reports this as the version of newly built objects; reading a binary
        /// record or calling Randomize replaces Version with the stored or generated one.
        /// </summary>
        public override byte CurrentVersion { get { return CurrentVersionValue; } }

        public SyntheticNodeMachineHealthData()
            : base()
        {
        }

        /// <summary>
        /// Value fields are copied directly, and each monitor stats entry is rebuilt through its
        /// own copy constructor, so the new dictionary holds separate entry objects from the
        /// source.
        /// </summary>
        public SyntheticNodeMachineHealthData(SyntheticNodeMachineHealthData copyFrom)
            : base(copyFrom)
        {
            _timestampUtc = copyFrom._timestampUtc;
            _usageCPU = copyFrom._usageCPU;
            _usageDriveC = copyFrom._usageDriveC;
            _usageDriveD = copyFrom._usageDriveD;
            _usageMemory = copyFrom._usageMemory;
            // Going through CountMonitorStats means a source with a null or empty dictionary
            // simply leaves this object's new, empty dictionary as it is.
            if (0 < copyFrom.CountMonitorStats)
            {
                foreach (KeyValuePair<AvailableMonitorType, SyntheticNodeMachineMonitorStatsData> keyValueCounterResult in copyFrom._dictionaryMonitorStats)
                    _dictionaryMonitorStats.Add(keyValueCounterResult.Key, new SyntheticNodeMachineMonitorStatsData(keyValueCounterResult.Value));
            }

            _processThreadCount = copyFrom._processThreadCount;
            _processHandleCount = copyFrom._processHandleCount;
        }

        /// <summary>
        /// Passes this class's current version and version key to RandomizeUtility, so callers can
        /// get the parameter set that matches a chosen version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        internal static void WriteJsonKeyValue(IDictionary<string, JsonObject> dictionary, string key, float? value)
        {
            // Null values add no key at all. Values are rounded to two decimals, so for example
            // 12.3456 is stored as 12.35.
            if (value.HasValue)
                dictionary[key] = new JsonObject(Math.Round(value.Value, 2));
        }
        
        internal static void WriteJsonKeyValue(IDictionary<string, JsonObject> dictionary, string key, int? value)
        {
            // The int is widened to Int64 before the JsonObject is built, so JSON integers are
            // always created from a 64-bit value.
            if (value.HasValue)
                dictionary[key] = new JsonObject((Int64)value.Value);
        }

        internal static void WriteJsonKeyValue(IDictionary<string, JsonObject> dictionary, string key, Int64? value)
        {
            if (value.HasValue)
                dictionary[key] = new JsonObject(value.Value);
        }

        internal static void ReadJsonKeyValue(IDictionary<string, JsonObject> dictionary, string key, ref float? value)
        {
            JsonObject jsonValue;
            // A missing key leaves the ref argument unchanged. The JSON Read calls Clear first, so
            // in that path a missing key leaves the field null.
            if (dictionary.TryGetValue(key, out jsonValue))
                value = (float)jsonValue.FloatObject;
        }

        internal static void ReadJsonKeyValue(IDictionary<string, JsonObject> dictionary, string key, ref int? value)
        {
            JsonObject jsonValue;
            // Clamps to 0..Int32.MaxValue before the cast, so a JSON value of -5 reads as 0 and
            // 3000000000 reads as 2147483647 instead of wrapping.
            if (dictionary.TryGetValue(key, out jsonValue))
                value = (int)Math.Max(0, Math.Min(Int32.MaxValue, jsonValue.IntegerObject));
        }

        public object Clone()
        {
            return new SyntheticNodeMachineHealthData(this);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // Version is taken from the base state after base.Write, and it decides below whether
            // the version 2 counters are appended.
            byte version = this.Version;

            // Read must consume fields in exactly this order: timestamp, CPU, drive C, drive D,
            // memory, monitor stats, then the counters for version 2 and above.
            BinaryFileUtility.WriteDateTime(writer, _timestampUtc);
            BinaryFileUtility.WriteNullable(writer, _usageCPU);
            BinaryFileUtility.WriteNullable(writer, _usageDriveC);
            BinaryFileUtility.WriteNullable(writer, _usageDriveD);
            BinaryFileUtility.WriteNullable(writer, _usageMemory);
            
            // Write Monitor Stats
            BinaryFileUtility.WriteDictionary1(writer, _dictionaryMonitorStats);

            // added for version 2
            if (version > 1)
            {
                // Any change to these fields needs a new version value, with matching checks here,
                // in Read and in Randomize, so older records stay readable.
                BinaryFileUtility.WriteNullable(writer, _processThreadCount);
                BinaryFileUtility.WriteNullable(writer, _processHandleCount);
            }

            // Read expects this end-of-record marker after the last field it consumes.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// To be Deprecated
        /// </summary>
        /// <param name="writer"></param>
        public void Write(out JsonObject writer)
        {
            // The timestamp is always written as an SQL-format string. Each other key appears only
            // when its value is set, or when there are monitor stats.
            Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>(11);

            dictionary[JsonKeyTimestampUtc] = new JsonObject(DateTimeUtility.GetString(_timestampUtc, DateTimeUtility.Format.Sql));
            WriteJsonKeyValue(dictionary, JsonKeyUsageCPU, _usageCPU);
            WriteJsonKeyValue(dictionary, JsonKeyUsageDriveC, _usageDriveC);
            WriteJsonKeyValue(dictionary, JsonKeyUsageDriveD, _usageDriveD);
            WriteJsonKeyValue(dictionary, JsonKeyUsageMemory, _usageMemory);
         
            // An empty stats dictionary adds no key, and the JSON Read then leaves the dictionary
            // empty after its Clear.
            if (0 < CountMonitorStats)
                dictionary[JsonKeyMonitorStats] = JsonObject.ConvertDictionaryToJsonObject(_dictionaryMonitorStats);

            WriteJsonKeyValue(dictionary, JsonKeyProcessThreadCount, _processThreadCount);
            WriteJsonKeyValue(dictionary, JsonKeyProcessHandleCount, _processHandleCount);

            writer = new JsonObject(dictionary);
        }

        /// <summary>
        /// Unlike the JSON Read, this does not call Clear; each field is overwritten as it is read
        /// from the stream.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            // Marks the object as binary-sourced so that Equals also compares the base versioned
            // data.
            _isBinaryData = true;
            base.Read(reader);
            byte version = this.Version;

            // This order must mirror Write exactly; reading fields out of order misplaces every
            // value that follows.
            BinaryFileUtility.ReadDateTime(reader, ref _timestampUtc);
            BinaryFileUtility.ReadNullable(reader, out _usageCPU);
            BinaryFileUtility.ReadNullable(reader, out _usageDriveC);
            BinaryFileUtility.ReadNullable(reader, out _usageDriveD);
            BinaryFileUtility.ReadNullable(reader, out _usageMemory);
            
            // Read Monitor Stats
            BinaryFileUtility.ReadDictionary1( reader, _dictionaryMonitorStats );

            // added for version 2
            if (version > 1)
            {
                // Only records whose stored version is above 1 carry these two values.
                BinaryFileUtility.ReadNullable(reader, out _processThreadCount);
                BinaryFileUtility.ReadNullable(reader, out _processHandleCount);
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// This will convert the SyntheticNodeMachineHealthData Json into work data
        /// To be Deprecated
        /// </summary>
        /// <param name="reader"></param>
        public void Read(JsonObject reader)
        {
            // The JSON must be an object with keys; ValidateDictionary is called before the
            // dictionary is used.
            reader.ValidateDictionary();
            IDictionary<string, JsonObject> dictionary = reader.DictionaryObject;

            // Resetting first makes every key missing from the JSON come out as null, or MinValue
            // for the timestamp, rather than a leftover value.
            Clear();
            _isBinaryData = false;

            JsonObject readJsonObject;
            // The timestamp is written as an SQL-format string but read back through
            // DateTimeObject.
            if (dictionary.TryGetValue(JsonKeyTimestampUtc, out readJsonObject))
                _timestampUtc = readJsonObject.DateTimeObject;

            // Each key is optional; ReadJsonKeyValue leaves the field at its cleared value when
            // the key is missing.
            ReadJsonKeyValue(dictionary, JsonKeyUsageCPU, ref _usageCPU);
            ReadJsonKeyValue(dictionary, JsonKeyUsageDriveC, ref _usageDriveC);
            ReadJsonKeyValue(dictionary, JsonKeyUsageDriveD, ref _usageDriveD);
            ReadJsonKeyValue(dictionary, JsonKeyUsageMemory, ref _usageMemory);

            // Read Monitor Stats
            if (dictionary.TryGetValue(JsonKeyMonitorStats, out readJsonObject))
                if (readJsonObject.IsDictionary)
                    JsonObject.ConvertJsonObjectToDictionary(readJsonObject, _dictionaryMonitorStats);

            // Integer counts are clamped to non-negative int range by ReadJsonKeyValue.
            ReadJsonKeyValue(dictionary, JsonKeyProcessThreadCount, ref _processThreadCount);
            ReadJsonKeyValue(dictionary, JsonKeyProcessHandleCount, ref _processHandleCount);
        }

        /// <summary>
        /// This function will generate some data for this object, based upon in input dictionary.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            byte countEntries;

            // Version is drawn first because the counter step at the end depends on it.
            this.Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _timestampUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestampUtc);

            // Each usage value is rounded to two decimals, matching the precision the JSON Write
            // keeps.
            _usageCPU           = (float)Math.Round(RandomizeUtility.RandomFloat(parameters, RandomizeUsageCPU), 2);
            _usageDriveC        = (float)Math.Round(RandomizeUtility.RandomFloat(parameters, RandomizeUsageDriveC), 2);
            _usageDriveD        = (float)Math.Round(RandomizeUtility.RandomFloat(parameters, RandomizeUsageDriveD), 2);
            _usageMemory        = (float)Math.Round(RandomizeUtility.RandomFloat(parameters, RandomizeUsageMemory), 2);

            // Process Monitor Stats
            _dictionaryMonitorStats.Clear();
            // The entry count is drawn through RandomizeCountMonitorStats; zero leaves the
            // dictionary empty.
            countEntries = RandomizeUtility.RandomByte(parameters, RandomizeCountMonitorStats);
            if (0 < countEntries)
            {
                
                for (byte index = 0; index < countEntries; index++)
                {
                    SyntheticNodeMachineMonitorStatsData dataMonitorStats = RandomizeUtility.RandomizeObject<SyntheticNodeMachineMonitorStatsData>(parameters);
                    // Entries are keyed by MonitorType, so draws with the same type overwrite each
                    // other. Five draws that include two of one type leave four entries.
                    _dictionaryMonitorStats[dataMonitorStats.MonitorType] = dataMonitorStats;
                }
            }

            byte version = this.Version;
            // For version 1 the counters are not generated, which matches a version 1 binary
            // record not storing them.
            if (version > 1)
            {
                _processThreadCount = RandomizeUtility.RandomInt(parameters, RandomizeProcessThreadCount);
                _processHandleCount = RandomizeUtility.RandomInt(parameters, RandomizeProcessHandleCount);
            }
        }

        /// <summary>
        /// Does a full comparison to another object.
        /// 
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(SyntheticNodeMachineHealthData other)
        {
            // If either object came from binary, the base data is compared too. Two JSON-read
            // objects skip that comparison, since their JSON form carries no base data.
            bool isBinary = _isBinaryData || other._isBinaryData; // Shallow Equality for JSON
            bool equals = !isBinary || base.Equals(other);

            // other must be non-null, because its fields are read directly. The timestamp is
            // compared here; EqualsLight then compares everything except the timestamp and base
            // data.
            equals = equals && _timestampUtc.Equals(other._timestampUtc) && EqualsLight(other);

            return equals;
        }

        /// <summary>
        /// Does a partial check for equality.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool EqualsLight(SyntheticNodeMachineHealthData other)
        {
            // Compares the usages, counters and stats count through ObjectUtility.Equals; the
            // per-entry loop below runs only when all of these match.
            bool equals = ObjectUtility.Equals(_usageCPU, other._usageCPU) && ObjectUtility.Equals(_usageDriveC, other._usageDriveC) && ObjectUtility.Equals(_usageDriveD, other._usageDriveD) && ObjectUtility.Equals(_usageMemory, other._usageMemory) && ObjectUtility.Equals(_processThreadCount, other._processThreadCount) && ObjectUtility.Equals(_processHandleCount, other._processHandleCount) && CountMonitorStats.Equals(other.CountMonitorStats);

            int countCountMonitorStats = CountMonitorStats;
            if (equals && 0 < countCountMonitorStats)
            {
                SyntheticNodeMachineMonitorStatsData dataMonitorStatsOther;
                foreach (KeyValuePair<AvailableMonitorType, SyntheticNodeMachineMonitorStatsData> keyValueDataMonitorStats in _dictionaryMonitorStats)
                {
                    // Because the counts already match and keys are unique, finding every local
                    // key in other with an equal value means both dictionaries hold the same
                    // entries. The loop stops at the first mismatch.
                    equals = other._dictionaryMonitorStats.TryGetValue(keyValueDataMonitorStats.Key, out dataMonitorStatsOther) && keyValueDataMonitorStats.Value.Equals(dataMonitorStatsOther);
                    if (!equals)
                        break;
                }
            }

            return equals;
        }

        public override string GetMonitorHeader(MonitorFormat format)
        {
            // Just a lazy Wrapper function... to make sure client code doesn't break.
            return GetMonitorHeaderMachineHealth(format);
        }

        public string GetMonitorHeaderMachineHealth(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            // The column order is timestamp, CPU, memory, drive C, drive D, thread count, handle
            // count. GetMonitorContentMachineHealth emits its cells in this same order, so both
            // must change together.
            writer
                .Th("Timestamp (UTC)")
                .Th("CPU</br>Usage [%]")
                .Th("Memory</br>Usage [%]")
                .Th("Drive-C</br>Usage [%]")
                .Th("Drive-D</br>Usage [%]")
                .Th("Process Thread</br>Count")
                .Th("Process Handle</br>Count");
            return writer.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            // Just a lazy Wrapper function... to make sure client code doesn't break.
            return GetMonitorContentMachineHealth(format);
        }

        public string GetMonitorHeaderMonitorStats(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer
               .Th("Timestamp (UTC)")
               .Append(SyntheticNodeMachineMonitorStatsData.GetMonitorHeader());
            return writer.ToString();

        }

        public string GetMonitorContentMachineHealth(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            // Unset values render as &nbsp; so each row keeps one cell per header column. The
            // counts are formatted with the invariant culture and right-aligned.
            writer
                .Td(_timestampUtc.Equals(DateTime.MinValue) ? "&nbsp;" : HtmlUtility.Nobr(DateTimeUtility.GetString(_timestampUtc, DateTimeUtility.Format.UtcShort)))
                .Td(_usageCPU.HasValue ? _usageCPU.Value.ToString("f2") : "&nbsp;")
                .Td(_usageMemory.HasValue ? _usageMemory.Value.ToString("f2") : "&nbsp;")
                .Td(_usageDriveC.HasValue ? _usageDriveC.Value.ToString("f2") : "&nbsp;")
                .Td(_usageDriveD.HasValue ? _usageDriveD.Value.ToString("f2") : "&nbsp;")
                .Td(_processThreadCount.HasValue ? _processThreadCount.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;", "right")
                .Td(_processHandleCount.HasValue ? _processHandleCount.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;", "right");
            return writer.ToString();
        }        

        public string GetMonitorContentMonitorStats(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            // The first row opens with the timestamp cell. The caller is expected to wrap the
            // result in the outer row start and end, since only the breaks between rows are
            // emitted here.
            writer.Td(_timestampUtc.Equals(DateTime.MinValue) ? "&nbsp;" : HtmlUtility.Nobr(DateTimeUtility.GetString(_timestampUtc, DateTimeUtility.Format.UtcShort)));

            int countMonitorStats = CountMonitorStats;
            if (0 < countMonitorStats)
            {
                // There is at least one monitor.
                int countItems = 0;
                foreach (KeyValuePair<AvailableMonitorType, SyntheticNodeMachineMonitorStatsData> keyValueMonitorStats in _dictionaryMonitorStats)
                {
                    // From the second entry on, the current row is closed and a new one is opened
                    // with a blank spacer cell in front of the entry's cells.
                    if (countItems++ > 0)
                    {
                        // Fill the TimeStamp data, since its already done for the first row.
                        writer.TrEnd().Tr().Append("<td colspan='4'>&nbsp;</td>");
                    }

                    // Entries come out in the SortedDictionary key order of AvailableMonitorType.
                    writer.Append(keyValueMonitorStats.Value.GetMonitorContent(format));
                }
            }
            else
            {
                // With no stats, a single placeholder from the stats class follows the timestamp,
                // so the row still has content cells.
                writer.Append(SyntheticNodeMachineMonitorStatsData.GetMonitorContentEmpty());
            }

            return writer.ToString();
        }

        public bool IsExpired(DateTime minAgeToExpire)
        {
            // The argument is a cutoff instant, not an age. For example, with a cutoff of now
            // minus one hour, a snapshot taken two hours ago returns true, and a cleared snapshot
            // (MinValue) always returns true.
            return (_timestampUtc <= minAgeToExpire);
        }

        /// <summary>
        /// Reset this object.
        /// </summary>
        public void Clear()
        {
            // _isBinaryData and the base version data are left as they are; only the health values
            // and stats are reset.
            _timestampUtc = DateTime.MinValue;

            _usageCPU = null;
            _usageDriveC = null;
            _usageDriveD = null;
            _usageMemory = null;
      
            // Clear SyntheticNodeMachineMonitorStatsData
            _dictionaryMonitorStats.Clear();

            _processThreadCount = null;
            _processHandleCount = null;
        }

        public void Add(SyntheticNodeMachineMonitorStatsData data)
        {
            // An entry whose MonitorType is already present is replaced, not duplicated.
            _dictionaryMonitorStats[data.MonitorType] = data;
        }

        public void SetMonitorStatsViaJsonString(string monitorStats)
        {
            // Any exception from parsing or converting is caught and discarded, so callers get no
            // signal that the string was invalid.
            try
            {
                JsonObject jsonObject = new JsonObject();
                jsonObject.Parse(monitorStats);

                // A string that parses to a JSON value other than an object is ignored.
                if (jsonObject.IsDictionary)
                    JsonObject.ConvertJsonObjectToDictionary(jsonObject, _dictionaryMonitorStats);
            }
            catch (Exception) { }
        }
    }
     
}
