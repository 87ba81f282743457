/*
 * Holds one flexible real-user payload in one of two forms, a free JSON value or an
 * endpoint-machine object, and StorageTypeValue decides which form every other member reads.
 * ReadComplex routes JSON input: a dictionary holding both the "cpu" and "mem" keys becomes
 * endpoint-machine data, and anything else stays JSON after the JsonData setter checks its shape.
 * Binary Write and Read share a versioned layout in which versions above 1 put a storage-type byte
 * before the payload. Reporting members answer dimension keys, metric values and aggregation by
 * delegating to the endpoint object or by reading top-level JSON keys and JSON paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Data;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Properties;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Resource;
using MivoRia.Common.Core.SSO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
    {
    /// <summary>
    /// Glimpse Flex Data
    /// </summary>
    [Serializable]
    [DataContract]
    public class GlimpseFlexData
        : BaseVersionedData
        , ICloneable
        , IEquatable<GlimpseFlexData>
        , IJsonReaderWriter
        , IRandomize
        , IReportAggregationData
        , IReportDimensionData
        , IReportDimensionRegistered
        , IGlimpseFlexData
        {
        /// <summary>
        /// Storage Types
        /// </summary>
        public enum StorageType
            {
            /// <summary>
            /// JSON
            /// </summary>
            Json = 0,
            /// <summary>
            /// Endpoint Machine
            /// </summary>
            EndpointMachine = 1,
            }

        /// <summary>
        /// The current version value.
        /// </summary>
        public const byte CurrentVersionValue = 2;

        /// <summary>
        /// Class Name
        /// </summary>
        public const string ClassName = "GlimpseFlexData";

        /// <summary>
        /// Randomize Version Key
        /// </summary>
        public const string RandomizeVersionKey = "GlimpseFlexData.Version";

        /// <summary>
        /// Randomize Count Keys Key
        /// </summary>
        public const string RandomizeCountKeysKey = "GlimpseFlexData.CountKeys";

        /// <summary>
        /// Randomize Key Key
        /// </summary>
        public const string RandomizeKeyKey = "GlimpseFlexData.Key";

        /// <summary>
        /// Built around CurrentVersionValue; Randomize draws the version from it before anything
        /// else, and only a drawn version above 1 lets the storage type vary.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (byte)CurrentVersionValue);

        /// <summary>
        /// Built with 1 and 10; Randomize draws the number of generated JSON keys from it, and a
        /// draw of 0 leaves the JSON payload null.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountKeys = new RandomizeParameter(RandomizeCountKeysKey, 1, 10);

        /// <summary>
        /// Randomize Storage Type Key
        /// </summary>
        public const string RandomizeStorageTypeKey = "GlimpseFlexData.StorageType";

        /// <summary>
        /// Spans Json to EndpointMachine so a random byte can land on either enum member; Randomize
        /// consults it only when the version is above 1.
        /// </summary>
        private static readonly RandomizeParameter RandomizeStorageType = new RandomizeParameter(RandomizeStorageTypeKey, (long)StorageType.Json, (long)StorageType.Json, (long)StorageType.EndpointMachine);

        /// <summary>
        /// Produces the lowercase key names for generated JSON dictionaries; equal names overwrite
        /// each other, so a generated dictionary can hold fewer keys than the drawn count.
        /// </summary>
        private static readonly RandomizeParameter RandomizeKey = new EnglishStringRandomizeParameter(RandomizeKeyKey, RandomizeStringCase.Lowercase, 3, 8);

        /// <summary>
        /// Randomize Value Key
        /// </summary>
        public const string RandomizeValueKey = "GlimpseFlexData.Value";

        /// <summary>
        /// Built with 1 and 10000; each generated JSON key gets an integer value drawn from it.
        /// </summary>
        private static readonly RandomizeParameter RandomizeValue = new RandomizeParameter(RandomizeValueKey, 1, 10000);

        /// <summary>
        /// Metric Key - CPU Usage
        /// </summary>
        public const string MetricKeyCpuUsage = "cpu";

        /// <summary>
        /// Metric Key - Memory Usage
        /// </summary>
        public const string MetricKeyMemoryUsage = "mem";

        /// <summary>
        /// Metric Key - WiFi Signal Quality
        /// </summary>
        public const string MetricKeyWirelessSignalQuality = "wsq";

        private const int JsonDictionaryInitialSize = 11;

        /// <summary>
        /// Upper limit on top-level dictionary keys, applied by the JsonData setter and the
        /// dictionary constructor; a dictionary with 256 keys is rejected by both.
        /// </summary>
        internal const int MaxDictionaryKeys = 255;

        /// <summary>
        /// The JSON payload, read whenever StorageTypeValue is Json; the setter checks its shape,
        /// but the dictionary constructor, the full copy, binary Read and Randomize assign it
        /// directly.
        /// </summary>
        private JsonObject _jsonData;

        /// <summary>
        /// Cached text form of _jsonData; the JsonData setter and Clear reset it to null so the
        /// getter rebuilds it from the current payload.
        /// </summary>
        private string _jsonDataString;

        /// <summary>
        /// JSON DataString
        /// </summary>
        public string JsonDataString
            {
            get
                {
                // Built lazily on first read: a string payload gives its raw text and any other
                // payload its ToString form; it stays null while there is no payload.
                if (_jsonDataString == null && _jsonData != null) _jsonDataString = GetDimensionKey(_jsonData, false);
                return _jsonDataString;
                }
            }

        /// <summary>
        /// JSON Data
        /// </summary>
        [DataMember]
        public JsonObject JsonData
            {
            get { return _jsonData; }
            set
                {
                // Only two shapes pass: a dictionary with 1 to 255 keys, or a string with at least
                // one character. An empty dictionary, a number, a boolean or null all leave the
                // payload null, so IsValid turns false unless EndpointMachine is set.
                var isValid = false;
                if (value != null)
                    {
                    if (value.IsDictionary)
                        {
                        var dicValue = value.DictionaryObject;
                        // A null DictionaryObject counts as zero keys and therefore fails the
                        // range check.
                        var count = dicValue?.Count ?? 0;
                        isValid = 0 < count && count <= MaxDictionaryKeys;
                        }
                    else if (value.IsString)
                        {
                        isValid = 0 < (value.StringObject?.Length ?? 0);
                        }
                    }

                _jsonData = isValid ? value : null;
                // Drops the cached string even when the value was rejected, so JsonDataString
                // never reports a stale payload.
                _jsonDataString = null;
                }
            }

        /// <summary>
        /// Count Keys
        /// </summary>
        public int CountKeys
            {
            get
                {
                // Counts top-level keys only; a string payload or no payload gives 0.
                var count = _jsonData != null && _jsonData.IsDictionary
                    ? _jsonData.DictionaryObject.Count
                    : 0
                    ;
                return count;
                }
            }

        /// <summary>
        /// Endpoint-Machine
        /// </summary>
        [DataMember]
        public GlimpseFlexEndpointMachineData EndpointMachine { get; set; }

        /// <summary>
        /// Storage Type Value
        /// </summary>
        public StorageType StorageTypeValue { get; private set; } = StorageType.Json;

        /// <summary>
        /// Is Valid
        /// </summary>
        public bool IsValid => _jsonData != null || EndpointMachine != null;

        /// <summary>
        /// FlexRecord as contextual initialization
        /// </summary>
        public GlimpseFlexRecord FlexRecord { get; set; }

        /// <summary>
        /// Timestamp Event
        /// </summary>
        public DateTime? TimestampEvent => FlexRecord?.TimestampEventUtc;

        /// <summary>
        /// Current Version
        /// </summary>
        public override byte CurrentVersion => CurrentVersionValue;

        #region Constructors

        /// <summary>
        /// The default constructor
        /// </summary>
        public GlimpseFlexData()
        {

        }

        /// <summary>
        /// Construct
        /// </summary>
        /// <param name="jsonData">JSON Data</param>
        /// <param name="doComplexCheck">Do complex check?</param>
        public GlimpseFlexData(JsonObject jsonData, bool? doComplexCheck = null)
            {
            // A null or true doComplexCheck runs ReadComplex and passes the flag on: null lets the
            // presence of both the cpu and mem keys decide the storage type, while true sends any
            // dictionary to endpoint-machine storage. False skips detection entirely.
            if (!doComplexCheck.HasValue || doComplexCheck.Value)
                {
                ReadComplex(jsonData, doComplexCheck);
                }
            else
                {
                // The setter still applies its shape checks, and StorageTypeValue keeps its Json
                // default.
                JsonData = jsonData;
                }
            }

        /// <summary>
        /// Construct
        /// </summary>
        /// <param name="endpointMachine">Endpoint Machine</param>
        public GlimpseFlexData(GlimpseFlexEndpointMachineData endpointMachine)
            {
            EndpointMachine = endpointMachine;
            // Setting both fields is what makes the other members read the endpoint object;
            // assigning EndpointMachine alone does not change StorageTypeValue.
            StorageTypeValue = StorageType.EndpointMachine;
            }

        /// <summary>
        /// Construct
        /// </summary>
        /// <param name="jsonDictionary">JSON Dictionary Data</param>
        public GlimpseFlexData(IDictionary<string, JsonObject> jsonDictionary)
            {
            // Unlike the JsonData setter, this path writes the field directly and stores
            // JsonObject.Null instead of null when the dictionary is null, empty or over 255 keys;
            // the storage type stays at its Json default.
            var count = jsonDictionary?.Count ?? 0;
            _jsonData = 0 < count && count <= MaxDictionaryKeys
                ? new JsonObject(jsonDictionary)
                : JsonObject.Null
                ;
            }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="copyFrom">Copy From</param>
        /// <param name="copyLight">Copy Light?</param>
        public GlimpseFlexData(GlimpseFlexData copyFrom, bool copyLight = false) : base(copyFrom)
            {
            // The storage type is copied first because it decides which payload is carried over;
            // only that payload is copied and the other stays null. FlexRecord is not copied, so
            // the new object has no context until one is assigned.
            StorageTypeValue = copyFrom.StorageTypeValue;
            // A light copy shares the source's payload instances, while a full copy builds new
            // JSON and endpoint objects through their copy constructors.
            if (copyLight)
                {
                switch (StorageTypeValue)
                    {
                    case StorageType.EndpointMachine:
                        EndpointMachine = copyFrom.EndpointMachine;
                        break;
                    case StorageType.Json:
                    default:
                        // Goes through the setter, so the shared payload is checked again and the
                        // cached string starts empty.
                        JsonData = copyFrom._jsonData;
                        break;
                    }
                }
            else
                {
                switch (StorageTypeValue)
                    {
                    case StorageType.EndpointMachine:
                        EndpointMachine = copyFrom.EndpointMachine != null ? new GlimpseFlexEndpointMachineData(copyFrom.EndpointMachine, true) : null;
                        break;
                    case StorageType.Json:
                    default:
                        // Assigned directly without the setter's checks; the cached string stays
                        // null and is rebuilt on demand.
                        _jsonData = copyFrom._jsonData != null ? new JsonObject(copyFrom._jsonData) : null;
                        break;
                    }
                }
            }
        #endregion Constructors

        #region Randomize
        /// <summary>
        /// Gets the version parameters.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>IDictionary&lt;System.String, RandomizeParameter&gt;.</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
            {
            // Delegates to the shared randomize helper with this class's current version and its
            // version key.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
            }

        /// <summary>
        /// Gets the dimension key.
        /// </summary>
        /// <param name="json">The json.</param>
        /// <param name="useNullByDefault">if set to <c>true</c> [use null by default].</param>
        /// <returns>The dimension key</returns>
        internal static string GetDimensionKey(JsonObject json, bool useNullByDefault = false)
            {
            var ret = useNullByDefault ? null : string.Empty;
            // A JSON string yields its StringObject directly; dictionaries, numbers and other
            // values yield their ToString text, so a dictionary's dimension key is its serialized
            // form.
            if (json.IsString)
                {
                ret = json.StringObject;
                }
            else
                {
                ret = json.ToString();
                }
            return ret;
            }

        /// <summary>
        /// Gets the metric value.
        /// </summary>
        /// <param name="json">The metric json.</param>
        /// <returns>The metric value.</returns>
        private static double? GetMetricValue(JsonObject json)
            {
            // Converts a JSON scalar to a number: integers and floats pass through, a boolean
            // becomes 1.0 or 0.0, and strings, dictionaries and other kinds give null; for example
            // true gives 1.0 and the string "12" gives null.
            double? ret = null;
            if (json.IsInteger)
                {
                ret = json.IntegerObject;
                }
            else if (json.IsFloat)
                {
                ret = json.FloatObject;
                }
            else if (json.IsBoolean)
                {
                ret = json.BooleanObject ? 1.0 : 0.0;
                }
            return ret;
            }
        #endregion Randomize

        #region ICloneable
        /// <summary>
        /// A Glimpse Flex Data object.
        /// </summary>
        public object Clone()
            {
            // Uses the full copy path, so the clone gets its own payload objects rather than
            // shared ones.
            return new GlimpseFlexData(this);
            }
        #endregion ICloneable

        #region Method: Write
        /// <summary>
        /// Writes the data to the specified BinaryWriter.
        /// </summary>
        /// <param name="w">
        /// The BinaryWriter to serialize the data to.
        /// </param>
        public override void Write(BinaryWriter w)
            {
            // writing the default version
            base.Write(w);
            // base.Write runs before anything here, and Read calls base.Read at the same point, so
            // both sides pick the same layout from Version.
            var checkVersion = Version;

            // Versions above 1 write a storage-type byte and then only the matching payload; with
            // EndpointMachine storage that is the byte 1 followed by the endpoint object.
            if (1 < checkVersion)
                {
                w.Write((byte)StorageTypeValue);
                switch (StorageTypeValue)
                    {
                    case StorageType.EndpointMachine:
                        BinaryFileUtility.WriteObject(w, EndpointMachine);
                        break;
                    case StorageType.Json:
                    default:
                        BinaryFileUtility.WriteObject(w, _jsonData);
                        break;
                    }
                }
            else
                {
                // Version 1 has no storage-type byte and carries only the JSON payload.
                BinaryFileUtility.WriteObject(w, _jsonData);
                }
            }
        #endregion Method: Write

        #region Method: Read
        /// <summary>
        /// Reads the data from the specified BinaryWriter.
        /// </summary>
        /// <param name="r">
        /// The BinaryWriter to deserialize the data from.
        /// </param>
        public override void Read(BinaryReader r)
            {
            // Clearing first drops any earlier payload and cached string, so nothing from previous
            // state survives into the newly read object.
            Clear();

            // Reading the default version
            base.Read(r);
            // The version just loaded by base.Read picks the layout, so data written at version 1
            // is still read as JSON only.
            var checkVersion = Version;

            if (1 < checkVersion)
                {
                // The byte written by Write selects which payload follows; a byte outside the two
                // enum values falls to the Json branch.
                StorageTypeValue = (StorageType)r.ReadByte();
                switch (StorageTypeValue)
                    {
                    case StorageType.EndpointMachine:
                        GlimpseFlexEndpointMachineData endpointMachine = null;
                        BinaryFileUtility.ReadObject(r, ref endpointMachine, false);
                        EndpointMachine = endpointMachine;
                        break;
                    case StorageType.Json:
                    default:
                        // Reads straight into the field, so the setter's shape checks are not
                        // applied to stored data.
                        BinaryFileUtility.ReadObject(r, ref _jsonData, false);
                        break;
                    }
                }
            else
                {
                BinaryFileUtility.ReadObject(r, ref _jsonData, false);
                }
            }
        #endregion Method: Read

        #region Method IJsonReaderWriter
        /// <summary>
        /// Writes the data to the specified JsonWriter.
        /// </summary>
        /// <param name="writer">The JsonWriter to serialize the data to.</param>
        public void Write(out JsonObject writer)
            {
            // Produces the JSON form of whichever payload is active; a missing payload becomes an
            // empty JsonObject so the out value is never null.
            switch (StorageTypeValue)
                {
                case StorageType.EndpointMachine:
                    if (EndpointMachine != null)
                        {
                        EndpointMachine.Write(out writer);
                        }
                    else
                        {
                        writer = new JsonObject();
                        }
                    break;
                case StorageType.Json:
                default:
                    // The stored instance itself is handed out, not a copy.
                    writer = _jsonData ?? new JsonObject();
                    break;
                }
            }

        /// <summary>
        /// Reads the data from the JsonReader.
        /// </summary>
        /// <param name="reader">The JsonReader to deserialize the data from.</param>
        public void Read(JsonObject reader) => ReadComplex(reader);
        #endregion Method IJsonReaderWriter

        #region Method: Read Simple
        /// <summary>
        /// Read Simple
        /// </summary>
        /// <param name="reader">JSON Reader</param>
        public void ReadSimple(JsonObject reader)
            {
            // Forces JSON storage with no cpu/mem detection; the setter still rejects empty
            // dictionaries, empty strings and other scalars.
            EndpointMachine = null;
            StorageTypeValue = StorageType.Json;
            JsonData = reader;
            }
        #endregion Method Read Simple

        #region Method: Read Complex
        /// <summary>
        /// Read Complex
        /// </summary>
        /// <param name="reader">JSON Reader</param>
        public void ReadComplex(JsonObject reader, bool? doComplexCheck = null)
            {
            // Clear runs first so neither payload lingers when the storage type switches.
            Clear();

            // Check for main fields
            var data = reader.DictionaryObject;
            // With doComplexCheck null, a dictionary becomes endpoint-machine data only when it
            // holds both "cpu" and "mem": {"cpu":12,"mem":40} goes to EndpointMachine while
            // {"cpu":12} stays JSON. A non-null flag replaces that test, true sending any
            // dictionary to EndpointMachine and false keeping it as JSON. A null DictionaryObject
            // always keeps the input as JSON.
            if (data != null && (doComplexCheck is null ? (data.ContainsKey(MetricKeyCpuUsage) && data.ContainsKey(MetricKeyMemoryUsage)) : doComplexCheck.Value))
                {
                StorageTypeValue = StorageType.EndpointMachine;
                // The cast on the next line binds the Read call to the overloads visible on
                // BaseVersionedData and hands it the dictionary rather than the JsonObject.
                EndpointMachine = new GlimpseFlexEndpointMachineData();
                ((BaseVersionedData)EndpointMachine).Read(data);
                }
            else
                {
                StorageTypeValue = StorageType.Json;
                // Goes through the validating setter, so an empty dictionary, one with more than
                // 255 keys, a number or a boolean leaves the JSON payload null.
                JsonData = reader;
                }

            }
        #endregion Method: Read Complex

        #region Method: Clear
        /// <summary>
        /// Clears the object
        /// </summary>
        public void Clear()
            {
            // Resets only the payloads and the cached string; StorageTypeValue, Version and
            // FlexRecord are left as they are, so callers set the storage type afterwards.
            EndpointMachine = null;
            _jsonData = null;
            _jsonDataString = null;
            }
        #endregion Method: Clear

        #region Method: GetMonitorContent
        /// <summary>
        /// GetMonitorContent
        /// </summary>
        /// <param name="format">format</param>
        /// <returns>Monitor content as a string</returns>
        public override string GetMonitorContent(MonitorFormat format)
            {
            // Renders one key/value table row for the active payload: the endpoint object is
            // wrapped in the monitor header, content and footer for the requested format, JSON is
            // written as it is, and a missing endpoint object passes null as the row value.
            var monitorContent = new HtmlWriter();
            switch (StorageTypeValue)
                {
                case StorageType.EndpointMachine:
                    monitorContent.TableKeyValueRecord("Endpoint-Machine", EndpointMachine != null ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, EndpointMachine) : null);
                    break;
                case StorageType.Json:
                default:
                    monitorContent.TableKeyValueRecord("JSON-Data", _jsonData);
                    break;
                }
            return monitorContent.ToString();
            }
        #endregion Method GetMonitorContent

        #region IEquatable
        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(GlimpseFlexData other)
            {
            // Equality covers the storage type and both payloads; Version and FlexRecord are not
            // compared, so two objects differing only in those count as equal.
            var equals = StorageTypeValue.Equals(other.StorageTypeValue)
                && ObjectUtility.Equals(_jsonData, other._jsonData)
                && ObjectUtility.Equals(EndpointMachine, other.EndpointMachine)
                ;
            return equals;
            }
        #endregion IEquatable

        #region IRandomize
        /// <summary>
        /// Randomizes the data.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
            {
            // Clear first so a previous payload never mixes with generated data.
            Clear();
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            var randomVersion = Version;
            // Version 1 has no storage-type byte in the binary layout, so it stays Json; only
            // higher versions draw a random storage type.
            StorageTypeValue = StorageType.Json;
            if (1 < randomVersion)
                {
                StorageTypeValue = (StorageType)RandomizeUtility.RandomByte(parameters, RandomizeStorageType);
                }

            switch (StorageTypeValue)
                {
                case StorageType.EndpointMachine:
                    EndpointMachine = RandomizeUtility.RandomizeObject<GlimpseFlexEndpointMachineData>(parameters);
                    break;
                case StorageType.Json:
                default:
                    // A draw of 0 leaves _jsonData null after Clear, giving an object with no
                    // payload.
                    var randomCount = RandomizeUtility.RandomByte(parameters, RandomizeCountKeys);
                    if (0 < randomCount)
                        {
                        // Capacity is 1 + 2 × count, for example 11 for a count of 5.
                        var dic = new Dictionary<string, JsonObject>(1 + (2 * randomCount));
                        for (var index = (byte)0; index < randomCount; index++)
                            {
                            // Each key gets a random integer value; a repeated key overwrites the
                            // earlier entry, so 5 draws can leave fewer than 5 keys.
                            dic[RandomizeUtility.RandomString(parameters, RandomizeKey)] = new JsonObject(RandomizeUtility.RandomInt(parameters, RandomizeValue));
                            }
                        // Assigned directly, without the setter's checks.
                        _jsonData = new JsonObject(dic);
                        }
                    break;
                }
            }
        #endregion IRandomize

        #region IReportDimensionData
        /// <summary>
        /// Get Dimension Key
        /// </summary>
        /// <param name="jsonPath">JSON-Path</param>
        /// <returns>Dimension key value</returns>
        public string GetDimensionKey(JsonPath jsonPath) => this.GetDimensionKey(jsonPath, false);

        /// <summary>
        /// Get Dimension Key
        /// </summary>
        /// <param name="jsonPath">JSON-Path</param>
        /// <param name="useNullByDefault">Use Null By Default when no value found?</param>
        /// <returns>Dimension key value</returns>
        public string GetDimensionKey(JsonPath jsonPath, bool useNullByDefault)
            {
            // Falls back to null or an empty string, as requested, when there is no JSON payload,
            // as under endpoint storage, or when the path matches nothing.
            var ret = useNullByDefault ? null : string.Empty;

            if (_jsonData != null)
                {
                // ReadSingle yields one matched node, and its text comes from the static
                // JsonObject overload above.
                var jsonObject = jsonPath.ReadSingle(_jsonData);
                if (jsonObject != null)
                    {
                    ret = GetDimensionKey(jsonObject, useNullByDefault);
                    }
                }

            return ret;
            }

        /// <summary>
        /// Get Dimension Key
        /// </summary>
        /// <param name="dimensionKey">Dimension Key</param>
        /// <returns>Dimension key value</returns>
        public string GetDimensionKey(string dimensionKey) => this.GetDimensionKey(dimensionKey, false);

        /// <summary>
        /// Get Dimension Key
        /// </summary>
        /// <param name="dimensionKey">Dimension Key</param>
        /// <param name="useNullByDefault">Use Null By Default when no value found?</param>
        /// <returns>Dimension key value</returns>
        public string GetDimensionKey(string dimensionKey, bool useNullByDefault)
            {
            // Looks up a top-level key only, with a null key searched as an empty string; for
            // {"os":"win"} and key "os" the result is "win", and a missing key gives the fallback.
            var ret = useNullByDefault ? null : string.Empty;

            JsonObject jsonObject = null;
            if (_jsonData?.DictionaryObject?.TryGetValue(dimensionKey ?? string.Empty, out jsonObject) ?? false)
                {
                ret = GetDimensionKey(jsonObject);
                }

            return ret;
            }

        /// <summary>
        /// Get Dimension Key
        /// </summary>
        /// <param name="filter">Filter to use</param>
        /// <param name="delGenerateObject">Generate object method to use</param>
        /// <returns><c>null</c> if nothing found</returns>
        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
            {
            // Stays null when nothing applies, for example endpoint storage with no endpoint
            // object attached.
            object ret = null;
            switch (StorageTypeValue)
                {
                case StorageType.EndpointMachine:
                    if (EndpointMachine != null)
                        {
                        // The endpoint object is given this record's FlexRecord before the lookup
                        // so its answers use the same context; this replaces whatever FlexRecord
                        // it held.
                        EndpointMachine.FlexRecord = FlexRecord;
                        ret = EndpointMachine.GetDimensionKey(filter, delGenerateObject);
                        }
                    break;
                case StorageType.Json:
                default:
                    // JSON storage answers its own two filter types and hands every other filter
                    // type to FlexRecord, which gives null when no record is attached.
                    switch (filter.FilterType)
                        {
                        case AvailableLightCustomReportNonDateKey.JSON:
                            // The whole payload text becomes the key, so records with identical
                            // JSON text group together; no payload gives an empty string.
                            ret = _jsonData != null ? GetDimensionKey(_jsonData) : string.Empty;
                            break;
                        case AvailableLightCustomReportNonDateKey.JSONPathValue:
                            var jsonPath = filter.JsonPathObject;
                            if (jsonPath != null)
                                {
                                ret = this.GetDimensionKey(jsonPath);
                                }
                            else
                                {
                                // Without a parsed path the filter's associated key is read as a
                                // top-level JSON key.
                                ret = this.GetDimensionKey(filter.FilterAssociatedKey);
                                }
                            break;
                        default:
                            ret = FlexRecord?.GetDimensionKey(filter, delGenerateObject);
                            break;
                        }
                    break;
                }
            return ret;
            }

        /// <summary>
        /// Get Metric Value
        /// </summary>
        /// <param name="metricKey">Metric key</param>
        /// <param name="forceJsonUsage">Force JSON usage?</param>
        /// <returns>Metric Value</returns>
        public double? GetMetricValue(string metricKey, bool forceJsonUsage = false)
            {
            double? ret = null;

            // forceJsonUsage makes the lookup read top-level JSON keys even under EndpointMachine
            // storage; the report methods below pass true from inside their JSON branch.
            var checkStorageType = forceJsonUsage ? StorageType.Json : StorageTypeValue;
            switch (checkStorageType)
                {
                case StorageType.EndpointMachine:
                    // Endpoint storage reads the value through the endpoint object's insight
                    // lookup, giving null when no endpoint object exists.
                    ret = EndpointMachine?.GetMetricValueFromInsight(metricKey);
                    break;
                case StorageType.Json:
                default:
                    JsonObject jsonObject = null;
                    // Missing keys, non-numeric values and a missing or non-dictionary payload all
                    // give null.
                    if (_jsonData?.DictionaryObject?.TryGetValue(metricKey ?? string.Empty, out jsonObject) ?? false)
                        {
                        ret = GetMetricValue(jsonObject);
                        }
                    break;
                }

            return ret;
            }

        /// <summary>
        /// Get Endpoint Device score
        /// </summary>
        /// <returns>Endpoint Device score</returns>
        public double? GetEndpointDeviceScore()
            {
            // Only a present but non-dictionary payload stops here; with _jsonData null the
            // comparison is false, so the score is built from whatever the metric lookups return,
            // which under endpoint storage come from the endpoint object.
            if (_jsonData?.IsDictionary == false) return null;

            var cpu = GetMetricValue(MetricKeyCpuUsage);
            var mem = GetMetricValue(MetricKeyMemoryUsage);
            var wifi = GetMetricValue(MetricKeyWirelessSignalQuality);
            // Wi-Fi quality is truncated to an int before scoring, so 72.9 becomes 72.
            int? checkedWifi = wifi.HasValue ? (int)wifi.Value : null;
            return EndpointScoreUtilities.GenerateDeviceScore(cpu, mem, checkedWifi);
            }

        /// <summary>
        /// Get Metric Value
        /// </summary>
        /// <param name="metricType">Metric Type</param>
        /// <param name="helperData">Helper Data</param>
        /// <returns>A double?</returns>
        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
            {
            double? ret = null;
            // Endpoint storage delegates the whole request; JSON storage maps each metric type to
            // a top-level key or rule, and metric types not listed give null.
            switch (StorageTypeValue)
                {
                case StorageType.EndpointMachine:
                    ret = EndpointMachine?.GetMetricValue(metricType, helperData);
                    break;
                case StorageType.Json:
                default:
                    switch (metricType)
                        {
                        case AvailablePartitionTestReportMetricType.CountHits:
                            var jsonPath = helperData.JsonPathObject;
                            double? jsonPathValue = null;
                            // A JSON path takes precedence over the insight indicator key, which
                            // is read as a top-level JSON key.
                            if (jsonPath != null)
                                {
                                var jsonPathObject = jsonPath.ReadSingle(_jsonData);
                                if (jsonPathObject != null)
                                    {
                                    jsonPathValue = GetMetricValue(jsonPathObject);
                                    }
                                }
                            else
                                {
                                jsonPathValue = this.GetMetricValue(helperData.InsightIndicatorKey, forceJsonUsage: true);
                                }
                            if (jsonPathValue.HasValue)
                                {
                                // The hit value is truncated toward zero, so 3.7 counts as 3 and
                                // true counts as 1.
                                ret = (int)jsonPathValue.Value;
                                }
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMachineScore:
                            ret = GetEndpointDeviceScore();
                            break;
                        case AvailablePartitionTestReportMetricType.CountSucceeded:
                            // Each JSON record counts as one success regardless of its content.
                            ret = 1.0;
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMachineCores:
                            // The fixed short keys in these cases name the top-level JSON fields
                            // read for each endpoint metric; the CPU, memory and Wi-Fi quality
                            // cases reuse the class constants.
                            ret = this.GetMetricValue("cores", true);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMachineCPU:
                            ret = this.GetMetricValue(GlimpseFlexData.MetricKeyCpuUsage, true);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMachineDiskRead:
                            ret = this.GetMetricValue("dr", true);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMachineDiskWrite:
                            ret = this.GetMetricValue("dw", true);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMachineRAM:
                            ret = this.GetMetricValue("ram", true);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMachineRAMUsage:
                            ret = this.GetMetricValue(GlimpseFlexData.MetricKeyMemoryUsage, true);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMachineNetworkRead:
                            ret = this.GetMetricValue("nr", true);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMachineNetworkWrite:
                            ret = this.GetMetricValue("nw", true);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMachineWiFiSignalQuality:
                            ret = this.GetMetricValue(GlimpseFlexData.MetricKeyWirelessSignalQuality, true);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMachineWiFiStrength:
                            ret = this.GetMetricValue("wss", true);
                            break;
                        }
                    break;
                }
            return ret;
            }

        /// <summary>
        /// Aggregate Measurement
        /// </summary>
        /// <param name="measurement">Measurement to aggregate</param>
        /// <param name="metricType">Metric Type</param>
        /// <param name="helperData">Helper Data</param>
        /// <returns><c>true</c> if valid and aggregated</returns>
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
            {
            var ret = false;
            // Follows the same dispatch as GetMetricValue but feeds the value into the
            // measurement; the result is false for a missing endpoint object, for metric types not
            // listed and for hit values that are absent or not numeric.
            switch (StorageTypeValue)
                {
                case StorageType.EndpointMachine:
                    ret = EndpointMachine?.AggregateMeasurement(measurement, metricType, helperData) ?? false;
                    break;
                case StorageType.Json:
                default:
                    switch (metricType)
                        {
                        case AvailablePartitionTestReportMetricType.CountHits:
                            // Hits are aggregated only from a dictionary payload; a string payload
                            // or none leaves the result false.
                            if (_jsonData?.IsDictionary ?? false)
                                {
                                JsonObject jsonObject = null;
                                var jsonPath = helperData.JsonPathObject;
                                if (jsonPath != null)
                                    {
                                    jsonObject = jsonPath.ReadSingle(_jsonData);
                                    }
                                else
                                    {
                                    // Without a path a null indicator key is looked up as an empty
                                    // string; a missing key leaves jsonObject null and nothing is
                                    // aggregated.
                                    _jsonData.DictionaryObject.TryGetValue(helperData.InsightIndicatorKey ?? string.Empty, out jsonObject);
                                    }
                                if (jsonObject != null)
                                    {
                                    // Unlike GetMetricValue, float hit values are passed on
                                    // without truncation here, and booleans become 1 or 0.
                                    if (jsonObject.IsInteger)
                                        {
                                        ret = GlimpseDetailsRecord.AggregateMeasurement(measurement, jsonObject.IntegerObject, helperData);
                                        }
                                    else if (jsonObject.IsFloat)
                                        {
                                        ret = GlimpseDetailsRecord.AggregateMeasurement(measurement, jsonObject.FloatObject, helperData);
                                        }
                                    else if (jsonObject.IsBoolean)
                                        {
                                        ret = GlimpseDetailsRecord.AggregateMeasurement(measurement, jsonObject.BooleanObject ? 1 : 0, helperData);
                                        }
                                    }
                                }
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMachineScore:
                            ret = GlimpseDetailsRecord.AggregateMeasurement(measurement, GetEndpointDeviceScore(), helperData);
                            break;
                        case AvailablePartitionTestReportMetricType.CountSucceeded:
                            // Each record adds one to the success counter, whatever its content.
                            ret = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, true, helperData);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMachineCores:
                            // Each endpoint metric reads the same fixed top-level JSON key used in
                            // GetMetricValue.
                            ret = GlimpseDetailsRecord.AggregateMeasurement(measurement, this.GetMetricValue("cores", true), helperData);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMachineCPU:
                            ret = GlimpseDetailsRecord.AggregateMeasurement(measurement, this.GetMetricValue(GlimpseFlexData.MetricKeyCpuUsage, true), helperData);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMachineDiskRead:
                            ret = GlimpseDetailsRecord.AggregateMeasurement(measurement, this.GetMetricValue("dr", true), helperData);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMachineDiskWrite:
                            ret = GlimpseDetailsRecord.AggregateMeasurement(measurement, this.GetMetricValue("dw", true), helperData);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMachineRAM:
                            ret = GlimpseDetailsRecord.AggregateMeasurement(measurement, this.GetMetricValue("ram", true), helperData);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMachineRAMUsage:
                            ret = GlimpseDetailsRecord.AggregateMeasurement(measurement, this.GetMetricValue(GlimpseFlexData.MetricKeyMemoryUsage, true), helperData);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMachineNetworkRead:
                            ret = GlimpseDetailsRecord.AggregateMeasurement(measurement, this.GetMetricValue("nr", true), helperData);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMachineNetworkWrite:
                            ret = GlimpseDetailsRecord.AggregateMeasurement(measurement, this.GetMetricValue("nw", true), helperData);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMachineWiFiSignalQuality:
                            ret = GlimpseDetailsRecord.AggregateMeasurement(measurement, this.GetMetricValue(GlimpseFlexData.MetricKeyWirelessSignalQuality, true), helperData);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMachineWiFiStrength:
                            ret = GlimpseDetailsRecord.AggregateMeasurement(measurement, this.GetMetricValue("wss", true), helperData);
                            break;
                        }
                    break;
                }
            return ret;
            }
        #endregion IReportDimensionData

        #region IReportDimensionRegistered
        /// <summary>
        /// Registered Dimensions
        /// </summary>
        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
            {
            get
                {
                // A new list is built on every read: the two JSON dimensions, then those of
                // FlexRecord or of a default record when none is attached, then those of a fresh
                // endpoint object, so both storage kinds advertise their dimensions. Entries are
                // not de-duplicated.
                var ret = new List<AvailableLightCustomReportNonDateKey>();
                ret.Add(AvailableLightCustomReportNonDateKey.JSON);
                ret.Add(AvailableLightCustomReportNonDateKey.JSONPathValue);
                ret.AddRange((FlexRecord ?? new GlimpseFlexRecord()).RegisteredDimensions);
                ret.AddRange(new GlimpseFlexEndpointMachineData().RegisteredDimensions);
                return ret;
                }
            }

        /// <summary>
        /// Registered Metrics
        /// </summary>
        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics
            {
            get
                {
                // Lists the three metrics answered directly from JSON followed by every metric of
                // a fresh endpoint object, so the result does not depend on this object's storage
                // type or payload.
                var ret = new List<AvailablePartitionTestReportMetricType>();
                ret.Add(AvailablePartitionTestReportMetricType.CountHits);
                ret.Add(AvailablePartitionTestReportMetricType.CountSucceeded);
                ret.Add(AvailablePartitionTestReportMetricType.EndpointMachineScore);
                ret.AddRange(new GlimpseFlexEndpointMachineData().RegisteredMetrics);
                return ret;
                }
            }

        #endregion IReportDimensionRegistered

        #region Prepare For Cache
        /// <summary>
        /// Prepare for cache usage.
        /// </summary>
        public void PrepareForCache()
            {
            // Only the endpoint payload has cache preparation; JSON storage or a missing endpoint
            // object makes this do nothing.
            EndpointMachine?.PrepareForCache();
            }
        #endregion Prepare For Cache
        }
    }
