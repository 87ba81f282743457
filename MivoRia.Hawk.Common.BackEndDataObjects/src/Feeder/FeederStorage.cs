/*
 * Holds one feeder's storage settings: an id, a name and how many days capture, raw-data and
 * waterfall data are kept. An instance can be filled from a Storage entity, from a short-keyed
 * JSON dictionary, or with random values taken from a parameter dictionary. Binary serialization
 * writes the base versioned header and then a BSON copy of the dictionary form, and Read consumes
 * them in that same order. For monitoring, the settings render either as HTML key/value records or
 * as one pivoted table row placed under a separate header row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder {
    /// <summary>
    /// Only Id and Name are data-contract members; the three day counts are skipped by that
    /// serializer but still travel through the dictionary Write and Read below.
    /// </summary>
    [DataContract]
    [Serializable]
    public class FeederStorage : BaseVersionedData, IDataValidator, IEquatable<FeederStorage>, IJsonReaderWriterDictionary, IMonitorHeaderContentFooterPivoted {
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "FeederStorage";
        /// <summary>
        /// Each randomize key is ClassName plus a field name, such as "FeederStorage.Name", so
        /// callers can override a default by putting that key in the parameters dictionary passed
        /// to Randomize.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeCaptureStorageDaysKey = ClassName + ".CaptureStorageDays";
        public const string RandomizeNameKey = ClassName + ".Name";
        public const string RandomizeRawDataStorageDaysKey = ClassName + ".RawDataStorageDays";
        public const string RandomizeWaterfallStorageDaysKey = ClassName + ".WaterfallStorageDays";
        public const string RandomizeIdKey = ClassName + ".Id";
        /// <summary>
        /// These one-letter keys are what is stored, so renaming any of them stops Read from
        /// finding values written earlier.
        /// </summary>
        private const string JsonKeyId = "I";
        private const string JsonKeyCaptureStorageDays = "C";
        private const string JsonKeyName = "N";
        private const string JsonKeyRawDataStorageDays = "R";
        private const string JsonKeyWaterfallStorageDays = "W";

        private static readonly ConfigParameterFloatLimits
            UtcHourOffsetLimits = new ConfigParameterFloatLimits(0, -12, 12);

        /// <summary>
        /// The version default is fixed at CurrentVersionValue, so Randomize yields the current
        /// version unless the dictionary overrides it.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeCaptureStorageDays =
            new RandomizeParameter(RandomizeCaptureStorageDaysKey, 10, 100);

        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 100);

        private static readonly RandomizeParameter RandomizeRawDataStorageDays =
            new EnglishStringRandomizeParameter(RandomizeRawDataStorageDaysKey, 100, 1000);

        private static readonly RandomizeParameter RandomizeName =
            new EnglishStringRandomizeParameter(RandomizeNameKey, 4, 16);

        private static readonly RandomizeParameter RandomizeWaterfallStorageDays =
            new EnglishStringRandomizeParameter(RandomizeWaterfallStorageDaysKey, 8, 16);

        private short _id;

        private short _captureStorageDays;
        private short _rawDataStorageDays;
        private short _waterfallStorageDays;

        private string _name;

        [IgnoreDataMember]
        public short CaptureStorageDays {
            get => _captureStorageDays;
            set => _captureStorageDays = value;
        }

        [DataMember]
        public short Id {
            get => _id;
            set => _id = value;
        }

        [DataMember]
        public string Name {
            get => _name;
            // Assignment goes through ConfigParameter.SetMember with the 255 value and the name
            // key rather than storing directly, which is why the constructors, Read and Randomize
            // all assign Name and not _name.
            set => ConfigParameter.SetMember(ref _name, value, 255, RandomizeNameKey);
        }

        [IgnoreDataMember]
        public short RawDataStorageDays {
            get => _rawDataStorageDays;
            set => _rawDataStorageDays = value;
        }

        [IgnoreDataMember]
        public short WaterfallStorageDays {
            get => _waterfallStorageDays;
            set => _waterfallStorageDays = value;
        }

        public FeederStorage() { }

        public FeederStorage(short id) => _id = id;

        /// <summary>
        /// The entity's CaptureStorage, RawDataStorage and WaterfallStorage values map onto the
        /// three day counts; Name again passes through its setter.
        /// </summary>
        public FeederStorage(Storage data) {
            _id = data.Id;
            Name = data.Name;
            _captureStorageDays = data.CaptureStorage;
            _rawDataStorageDays = data.RawDataStorage;
            _waterfallStorageDays = data.WaterfallStorage;
        }

        public override byte CurrentVersion => CurrentVersionValue;

        public override int DictionaryCapacity => 11;

        /// <summary>
        /// The id is returned boxed as an object, so callers comparing keys should use Equals
        /// rather than reference equality.
        /// </summary>
        public object Key => _id;

        /// <summary>
        /// Passes the current version and the version key through to RandomizeUtility, which picks
        /// the parameters that apply to the given version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters) =>
            RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);

        /// <summary>
        /// Capture and waterfall days may be zero or negative here; only raw-data days must be
        /// positive. For example, id 3, name "A" and raw days 0 gives false.
        /// </summary>
        public bool IsDataValid() => 0 < _id && !string.IsNullOrEmpty(_name) && 0 < _rawDataStorageDays;

        /// <summary>
        /// The base data must come first because Read calls base.Read before ReadBson and expects
        /// the same layout.
        /// </summary>
        public override void Write(BinaryWriter writer) {
            base.Write(writer);
            JsonObject.WriteBson(this, writer, true);
        }

        /// <summary>
        /// Entries are written under the short keys declared above, and Read looks each value up by
        /// that same key.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer) {
            new JsonSerializationBuilder(writer)
                .AddEntry(JsonKeyId, _id)
                .AddEntry(JsonKeyName, _name, null)
                .AddEntry(JsonKeyCaptureStorageDays, _captureStorageDays)
                .AddEntry(JsonKeyRawDataStorageDays, _rawDataStorageDays)
                .AddEntry(JsonKeyWaterfallStorageDays, _waterfallStorageDays);
        }

        public override void Read(BinaryReader reader) {
            base.Read(reader);
            JsonObject.ReadBson(this, reader);
        }

        /// <summary>
        /// Missing entries come back however JsonDeserializer handles them; Name still passes
        /// through its setter.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader) {
            JsonDeserializer jd = new JsonDeserializer(reader);
            _id = jd.GetShort(JsonKeyId);
            Name = jd.GetString(JsonKeyName);
            _captureStorageDays = jd.GetShort(JsonKeyCaptureStorageDays);
            _rawDataStorageDays = jd.GetShort(JsonKeyRawDataStorageDays);
            _waterfallStorageDays = jd.GetShort(JsonKeyWaterfallStorageDays);
        }

        /// <summary>
        /// This opens the table and writes the header row; GetMonitorContentPivoted then adds rows
        /// without table tags, so both methods must keep the same column order: id, name, capture,
        /// raw data, waterfall.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format) {
            HtmlWriter ret = new HtmlWriter();
            ret.Table().Tr()
                .Th("ID")
                .Th("Name")
                .Th("Capture<br/>Storage<br/>Days")
                .Th("Raw-Data<br/>Storage<br/>Days")
                .Th("Waterfall<br/>Storage<br/>Days")
                .TrEnd();
            return ret.ToString();
        }

        /// <summary>
        /// Unlike the pivoted row, this key/value view also shows Version from the base class.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format) {
            HtmlWriter ret = new HtmlWriter();
            ret.TableKeyValueRecord("Version", Version);
            ret.TableKeyValueRecord("ID", _id);
            ret.TableKeyValueRecord("Name", _name);
            ret.TableKeyValueRecord("Capture-Storage-Days", _captureStorageDays);
            ret.TableKeyValueRecord("Raw-Data-Storage-Days", _rawDataStorageDays);
            ret.TableKeyValueRecord("Waterfall-Storage-Days", _waterfallStorageDays);
            return ret.ToString();
        }

        public string GetMonitorContentPivoted(MonitorFormat format) {
            HtmlWriter ret = new HtmlWriter();
            ret.Tr()
                .Td(_id)
                .Td(_name)
                .Td(_captureStorageDays)
                .Td(_rawDataStorageDays)
                .Td(_waterfallStorageDays)
                .TrEnd();
            return ret.ToString();
        }

        /// <summary>
        /// The base comparison is combined with all five fields; names are compared ordinally, and
        /// two null names count as equal.
        /// </summary>
        public bool Equals(FeederStorage other) {
            bool ret = base.Equals(other) &&
                       _id.Equals(other._id) &&
                       _captureStorageDays.Equals(other._captureStorageDays) &&
                       string.Equals(_name, other._name) &&
                       _rawDataStorageDays.Equals(other._rawDataStorageDays) &&
                       _waterfallStorageDays.Equals(other._waterfallStorageDays);
            return ret;
        }

        /// <summary>
        /// Each field draws from its own default parameter unless the dictionary supplies a
        /// matching key; Name goes through the setter so its limit applies to the random string as
        /// well.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _id = RandomizeUtility.RandomShort(parameters, RandomizeId);
            Name = RandomizeUtility.RandomString(parameters, RandomizeName);
            _captureStorageDays = RandomizeUtility.RandomShort(parameters, RandomizeCaptureStorageDays);
            _rawDataStorageDays = RandomizeUtility.RandomShort(parameters, RandomizeRawDataStorageDays);
            _waterfallStorageDays = RandomizeUtility.RandomShort(parameters, RandomizeWaterfallStorageDays);
        }
    }
}
