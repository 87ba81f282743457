/*
 * Holds the custom data attached to a completed test in one of two forms, picked by
 * StorageTypeValue: a raw JsonObject, or a parsed GlimpseFlexEndpointMachineData record.
 * ReadComplex sends a dictionary that has both the "cpu" and "mem" keys to the endpoint form. It
 * stores any other input as JSON through the JsonData setter, which keeps only dictionaries of 1
 * to 255 keys or non-empty strings. Binary Write and Read follow the base class data with a
 * storage-type byte and the matching payload when Version is above 1; for version 1 they carry the
 * JSON only. Reporting code gets dimension keys and metric values through the GetDimensionKey,
 * GetMetricValue and AggregateMeasurement overloads. Each of these hands off to the endpoint
 * object or looks up top-level keys or JSON paths in the stored dictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Drawing.Imaging;
using System.Runtime.Serialization;
using System.Linq;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser {
    /// <summary>Represents the custom JSON data in the metadata record (i.e. dimension) of a completed test. CPM 4502.</summary>
    [Serializable]
    [DataContract]
    public class GlimpseFlexData : BaseVersionedData, ICloneable, IEquatable<GlimpseFlexData>, IJsonReaderWriter, IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, IGlimpseFlexData {

        #region Randomization Parameters

        /// <summary />
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 2);

        /// <summary />
        private static readonly RandomizeParameter RandomizeCountKeys = new RandomizeParameter(RandomizeCountKeysKey, 1, 10);

        /// <summary />
        private static readonly RandomizeParameter RandomizeStorageType = new RandomizeParameter(RandomizeStorageTypeKey, (int)StorageType.Json, (int)StorageType.Json, (int)StorageType.EndpointMachine);

        /// <summary />
        private static readonly RandomizeParameter RandomizeKey = new EnglishStringRandomizeParameter(RandomizeKeyKey, RandomizeStringCase.CaptilizeEachWord, 3, 8);

        /// <summary />
        private static readonly RandomizeParameter RandomizeValue = new RandomizeParameter(RandomizeValueKey, 1, 10000);

        #endregion

        #region Constants and Fields

        /// <summary>
        /// Version # of the entire object.
        /// </summary>
        public const byte CurrentVersionValue = 2;

        /// <summary />
        public const string ClassName = "GlimpseFlexData";

        /// <summary />
        public const string RandomizeVersionKey = "GlimpseFlexData.Version";

        /// <summary />
        public const string RandomizeCountKeysKey = ClassName + ".CountKeys";

        /// <summary />
        public const string RandomizeKeyKey = ClassName + ".Key";

        /// <summary />
        public const string RandomizeStorageTypeKey = ClassName + ".StorageType";

        /// <summary />
        public const string RandomizeValueKey = ClassName + ".Value";

        /// <summary />
        public const string MetricKeyCpuUsage = "cpu";

        /// <summary />
        public const string MetricKeyMemoryUsage = "mem";

        /// <summary />
        public const string MetricKeyWirelessSignalQuality = "wsq";

        /// <summary />
        private const int JsonDictionaryInitialSize = 11;

        /// <summary>
        /// Max number of keys that the JSON dictionary can have. When set properties are sent in with more records than this
        /// constant, the set will fail.
        /// </summary>
        internal const int MaxDictionaryKeys = 255;

        /// <summary>The root object in the JSON data.</summary>
        private JsonObject _jsonData;

        /// <summary>
        /// If <see cref="JsonData"/> is set, this is its string representation.
        /// </summary>
        private string _jsonDataString;

        #endregion

        #region Nested Types

        /// <summary>Source of the stored data.</summary>
        public enum StorageType : int {
            /// <summary>
            /// Write stores these values as a single byte and Read casts that byte back, so
            /// existing numbers must stay as they are and new ones must fit in a byte.
            /// </summary>
            Json = 0,
            EndpointMachine = 1,
        }

        #endregion

        #region Properties

        /// <summary>Count of the keys in the JSON object. 0 means not valid JSON, or no keys in valid JSON.</summary>
        public int CountKeys {
            // Strings and any other non-dictionary JSON also give 0, the same as when no JSON is
            // stored.
            get { return _jsonData != null && _jsonData.IsDictionary ? _jsonData.DictionaryObject.Count : 0; }
        }

        /// <summary>Data mode denotes the source of the data (i.e. endpoint machine, JSON).</summary>
        public StorageType StorageTypeValue { get; private set; }

        /// <summary>Endpoint Machine capture data (CPU, memory, and count of boolean events), if any.</summary>
        [DataMember]
        public GlimpseFlexEndpointMachineData EndpointMachine { get; set; }

        /// <summary>Indicates if value valid Glimpse Flex data and thus needs to be kept/aggregated in pipeline.</summary>
        public bool IsValid {
            // An empty or oversized dictionary never counts as valid through the JsonData setter,
            // because the setter stores null for it.
            get { return _jsonData != null || EndpointMachine != null; }
        }

        /// <summary>A copy of the custom JSON data in a form that can be serialized even if root is a list or scalar value.</summary>
        [DataMember]
        public JsonObject JsonData {
            get { return _jsonData; }
            // Keeps only dictionaries with 1 to 255 keys and non-empty strings; lists, numbers,
            // booleans and null all end up as null. For example, a dictionary with 256 keys is
            // dropped entirely rather than cut down. The setter does not change StorageTypeValue
            // or EndpointMachine.
            set {
                var isSet = false;
                if(value != null) {
                    if(value.IsDictionary) {
                        // A dictionary whose DictionaryObject is null counts as zero keys, so it
                        // is rejected.
                        var count = value.DictionaryObject == null ? 0 : value.DictionaryObject.Count;
                        isSet = 0 < count && count <= MaxDictionaryKeys;
                    } else if(value.IsString) {
                        isSet = 0 < (value.StringObject == null ? 0 : value.StringObject.Length);
                    }
                }

                _jsonData = isSet ? value : null;
                // Drops the cached text so the next JsonDataString read rebuilds it from the new
                // value.
                _jsonDataString = null;
            }
        }

        /// <summary>The JSON data represented as a string.</summary>
        public string JsonDataString {
            get {
                // Builds the text lazily and caches it. The JsonData setter and Clear reset the
                // cache, so code that writes _jsonData directly must also reset _jsonDataString if
                // the cache might already be filled.
                if(_jsonDataString == null && _jsonData != null) {
                    // A JSON string is returned bare, without quotes; any other JSON is returned
                    // as its serialized text.
                    _jsonDataString = GlimpseFlexData.GetDimensionKey(_jsonData);
                }

                return _jsonDataString;
            }
        }

        /// <summary>Timestamp of the event taken from the flex record, if any.</summary>
        public DateTime? TimestampEvent {
            // Null when no FlexRecord is attached.
            get { return FlexRecord?.TimestampEventUtc; }
        }

        /// <inheritdoc />
        public override byte CurrentVersion => CurrentVersionValue;

        /// <inheritdoc />
        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions {
        get {
            // Builds a new list on each call: the two JSON dimensions, then those of the flex
            // record, then those of the endpoint data. A blank GlimpseFlexRecord and a blank
            // endpoint object stand in, so the list does not depend on which payload this instance
            // holds.
            var result = new List<AvailableLightCustomReportNonDateKey> {
                    AvailableLightCustomReportNonDateKey.JsonData,
                    AvailableLightCustomReportNonDateKey.JsonPath
                };
                result.AddRange((FlexRecord ?? new GlimpseFlexRecord()).RegisteredDimensions);
                result.AddRange(new GlimpseFlexEndpointMachineData().RegisteredDimensions);
                return result;
            }
        }

        /// <inheritdoc />
        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics {
            get {
                // Builds a new list on each call. It starts with the three metrics handled
                // directly in the JSON branch of GetMetricValue, then adds the list from a blank
                // endpoint object.
                var result = new List<AvailablePartitionTestReportMetricType> {
                    AvailablePartitionTestReportMetricType.CountBooleanTrue,
                    AvailablePartitionTestReportMetricType.CountRows, // CPM-4407
                    AvailablePartitionTestReportMetricType.EndpointDeviceScore
                };
                result.AddRange(new GlimpseFlexEndpointMachineData().RegisteredMetrics);
                return result;
            }
        }

        /// <inheritdoc />
        public GlimpseFlexRecord FlexRecord { get; set; }

        # endregion

        #region Constructors and Destructor

        /// <summary>
        /// StorageTypeValue starts at its enum default, Json.
        /// </summary>
        public GlimpseFlexData() : base() { }

        /// <summary>Copy from a <see cref="JsonObject"/> that is a dictionary (with special check for complexity).</summary>
        public GlimpseFlexData(JsonObject jsonData, bool? doComplexCheck = null) : this() {
            // With null, ReadComplex checks for the "cpu" and "mem" keys. With true, any
            // dictionary is parsed as endpoint data whatever its keys. With false, the value goes
            // straight to the JsonData setter with no endpoint check.
            if (doComplexCheck == null || doComplexCheck == true) {
                ReadComplex(jsonData, doComplexCheck);
            } else {
                JsonData = jsonData;
            }
        }

        /// <summary>Copy from a <see cref="GlimpseFlexEndpointMachineData"/> object.</summary>
        public GlimpseFlexData(GlimpseFlexEndpointMachineData endpointMachine) : this() {
            // Sets only the endpoint payload; JSON stays null.
            EndpointMachine = endpointMachine;
            StorageTypeValue = StorageType.EndpointMachine;
        }

        /// <summary>Copy from a <see cref="JsonObject"/> that is a dictionary (without complexity check).</summary>
        public GlimpseFlexData(IDictionary<string, JsonObject> jsonDictionary) : this() {
            // Applies the same 1 to 255 key limit as the JsonData setter, but stores
            // JsonObject.Null instead of null when the count is outside it. StorageTypeValue stays
            // Json.
            var count = jsonDictionary == null ? 0 : jsonDictionary.Count;
            _jsonData = 0 < count && count <= MaxDictionaryKeys ? new JsonObject(jsonDictionary) : JsonObject.Null;
        }

        /// <summary>Copy from another <see cref="GlimpseFlexData"/> object.</summary>
        public GlimpseFlexData(GlimpseFlexData copyFrom, bool copyLight = false)
            : base(copyFrom) {
            // Copies only the storage type and the payload that matches it. The other payload and
            // FlexRecord keep their defaults on the new object.
            StorageTypeValue = copyFrom.StorageTypeValue;
            // A light copy shares the source's payload objects. The JSON is passed through the
            // setter again, so the same size limits apply.
            if(copyLight) {
                switch(StorageTypeValue) {
                    case StorageType.EndpointMachine:
                        EndpointMachine = copyFrom.EndpointMachine;
                        break;
                    default:
                        JsonData = copyFrom._jsonData;
                        break;
                }
            } else {
                switch(StorageTypeValue) {
                    case StorageType.EndpointMachine:
                        // A full copy builds a new endpoint object with its copy constructor,
                        // passing true.
                        EndpointMachine = copyFrom.EndpointMachine == null ? null : new GlimpseFlexEndpointMachineData(copyFrom.EndpointMachine, true);
                        break;
                    default:
                        // Assigns the field directly, so the setter checks are skipped and the
                        // source JSON is copied as it is.
                        _jsonData = copyFrom._jsonData == null ? null : new JsonObject(copyFrom._jsonData);
                        break;
                }
            }
        }

        #endregion

        #region Indexers

        /// <summary />
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
            // Hands the version filtering of randomize parameters to RandomizeUtility, using this
            // class's current version and version key.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Returns the key string that will be used for the given segmentation value should be segmented by dimension key.
        /// </summary>
        internal static string GetDimensionKey(JsonObject json, bool useNullByDefault = false) {
            // Generate key from assigned object
            var key = useNullByDefault ? null : String.Empty;
            // json must not be null, since it is dereferenced directly. For example, the JSON
            // string abc gives the key abc, while the number 5 gives "5" and a dictionary gives
            // its JSON text.
            if(json.IsString) { // strings are used unquoted
                key = json.StringObject;
            } else { // Default behavior uses JSON conversion.
                key = json.ToString();
            }
            return key;
        }

        /// <summary>Converts the JSON value to a <see cref="double"/> if it is a number or a boolean.</summary>
        private static double? GetMetricValue(JsonObject json) {
            var value = (double?)null;
            // Integers and floats are widened to double, and booleans become 1 or 0. Strings,
            // lists, dictionaries and JSON null give null, so these are never treated as metric
            // values.
            if (json.IsInteger) {
                value = json.IntegerObject;
            } else if (json.IsFloat) {
                value = json.FloatObject;
            } else if (json.IsBoolean) {
                value = json.BooleanObject ? 1 : 0;
            }
            return value;
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        public object Clone() {
            // Clone makes a full copy, not a light one, so the new object does not share payload
            // objects with this one.
            return new GlimpseFlexData(this);
        }

        /// <inheritdoc />
        public override void Write(BinaryWriter w) {
            base.Write(w);

            // Version comes from the base class state. Read uses the same test, so both methods
            // must branch on it in the same way for the stream to round-trip.
            if(Version > 1) {
                // The storage type goes before the payload so that Read can choose how to decode
                // what follows.
                w.Write((byte)StorageTypeValue);

                switch(StorageTypeValue) {
                    case StorageType.EndpointMachine:
                        w.WriteObject(EndpointMachine);
                        break;
                    default:
                        // JsonData stored under EndpointMachine storage is not written, and
                        // EndpointMachine stored under Json storage is not written either.
                        w.WriteObject(_jsonData);
                        break;
                }
            } else {
                // Version 1 carries no storage-type byte, so only the JSON is written.
                w.WriteObject(_jsonData);
            }
        }

        /// <inheritdoc />
        public override void Read(BinaryReader r) {
            // Clear first, so that a payload of the other kind left over from earlier does not
            // survive the read. Clear leaves StorageTypeValue as it is, so in the version 1 branch
            // the existing value is kept.
            Clear();
            // base.Read must run before the branch, because it supplies the Version that decides
            // the layout.
            base.Read(r);

            if(Version > 1) {
                StorageTypeValue = (StorageType)r.ReadByte();

                switch(StorageTypeValue) {
                    case StorageType.EndpointMachine:
                        GlimpseFlexEndpointMachineData temp = null;
                        // A property cannot be passed by ref, so the endpoint object is read into
                        // a local variable and then assigned.
                        r.ReadObject(ref temp, false);
                        EndpointMachine = temp;
                        break;
                    default:
                        // Reads into the field directly, so the JsonData setter's size and type
                        // checks are not applied to binary input.
                        r.ReadObject(ref _jsonData, false);
                        break;
                }
            } else {
                r.ReadObject(ref _jsonData, false);
            }
        }

        /// <inheritdoc />
        public void Write(out JsonObject writer) {
            // Both branches always give a non-null writer. A missing payload becomes an empty
            // JsonObject, and endpoint data writes its own JSON shape.
            switch(StorageTypeValue) {
                case StorageType.EndpointMachine:
                    if(EndpointMachine != null) {
                        EndpointMachine.Write(out writer);
                    } else {
                        writer = new JsonObject();
                    }
                    break;
                default:
                    writer = _jsonData != null ? _jsonData : new JsonObject();
                    break;
            }
        }

        /// <inheritdoc />
        public void Read(JsonObject reader) {
            // Reading from JSON uses key detection: only a dictionary with both "cpu" and "mem"
            // becomes endpoint data.
            ReadComplex(reader);
        }

        /// <summary>Saves the JSON object fast with less checking of the keys.</summary>
        public void ReadSimple(JsonObject reader) {
            // Reset to default state
            EndpointMachine = null;
            // Always stores the input as JSON, even if it has endpoint keys.
            StorageTypeValue = StorageType.Json;

            // Assign JSON data, wiping out existing values if necessary.
            JsonData = reader;
        }

        /// <summary>Saves the JSON object with a complexity check to see if it is an endpoint machine type.</summary>
        public void ReadComplex(JsonObject reader, bool? doComplexCheck = null) {
            // Clears both payloads first, so that an input which fails the setter checks leaves no
            // old JSON behind.
            Clear();

            // reader must not be null. A non-dictionary reader gives null content here and is
            // therefore stored as JSON.
            var content = reader.DictionaryObject;
            // A GlimpseFlex column that is not a dictionary is treated as a JSON one
            if(content != null && (doComplexCheck ?? content.ContainsKey(GlimpseFlexData.MetricKeyCpuUsage) && content.ContainsKey(GlimpseFlexData.MetricKeyMemoryUsage))) {

                // Parse data as endpoint
                StorageTypeValue = StorageType.EndpointMachine;
                EndpointMachine = new GlimpseFlexEndpointMachineData();

                // The endpoint object parses the dictionary's entries itself, not the whole
                // JsonObject.
                EndpointMachine.Read(content);
            } else {
                // Parse data as JSON
                StorageTypeValue = StorageType.Json;

                // Assign JSON data, wiping out existing values if necessary.
                JsonData = reader;
            }
        }

        /// <summary>Clears everything in the object to a default state.</summary>
        public void Clear() {
            // StorageTypeValue is not reset here. Callers that clear must set it themselves, as
            // ReadComplex and Randomize do.
            EndpointMachine = null;
            _jsonData = null;
            _jsonDataString = null;
        }

        /// <summary>Gets the content displayed as monitor content (e.g. in the Scatterchart Query Manager).</summary>
        public override string GetMonitorContent(MonitorFormat format) {
            // Renders a single key-value table row, and only the payload matching StorageTypeValue
            // appears in it.
            var html = new HtmlWriter();

            switch(StorageTypeValue) {
                case StorageType.EndpointMachine:
                    html.TableKeyValueRecord("Endpoint-Machine", EndpointMachine == null ? null : ((EndpointMachine == null) ? null : MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, EndpointMachine)));
                    break;
                default:
                    html.TableKeyValueRecord("JSON-Data", _jsonData);
                    break;
            }

            return html.ToString();
        }

        /// <inheritdoc />
        public bool Equals(GlimpseFlexData other) {
            // other must not be null. Only the storage type and the two payloads are compared;
            // FlexRecord and base class state are not part of equality.
            var result = StorageTypeValue.Equals(other.StorageTypeValue) && ObjectUtility.Equals(_jsonData, other._jsonData) && ObjectUtility.Equals(EndpointMachine, other.EndpointMachine);
            return result;
        }

        /// <inheritdoc />
        public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            // The version is drawn first because the storage type is only drawn when the version
            // is above 1. Version 1 binary data has no byte to store the storage type.
            Clear();

            // Generate Version
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            // Generate Storage type
            StorageTypeValue = StorageType.Json;
            if(Version > 1) {
                StorageTypeValue = (StorageType)RandomizeUtility.RandomByte(parameters, RandomizeStorageType);
            }

            if(StorageTypeValue == StorageType.EndpointMachine) {
                EndpointMachine = RandomizeUtility.RandomizeObject<GlimpseFlexEndpointMachineData>(parameters);
            } else {
                // Random keys can repeat. A repeated key overwrites the earlier entry, so the
                // dictionary may end up with fewer entries than count.
                var count = RandomizeUtility.RandomByte(parameters, RandomizeCountKeys);
                if(0 < count) {
                    // The initial capacity is 1 + 2 * count; for example, 5 keys reserve room for
                    // 11.
                    var data = new Dictionary<string, JsonObject>(1 + 2 * count);

                    for(var i = (byte)0; i < count; i++) {
                        data[RandomizeUtility.RandomString(parameters, RandomizeKey)] = new JsonObject((long)RandomizeUtility.RandomInt(parameters, RandomizeValue));
                    }

                    // Assigned directly, bypassing the setter.
                    _jsonData = new JsonObject(data);
                }
            }
        }

        /// <inheritdoc />
        public string GetDimensionKey(JsonPath jsonPath) {
            // Uses an empty string, not null, when nothing is found.
            return GetDimensionKey(jsonPath, false);
        }

        /// <inheritdoc />
        public string GetDimensionKey(JsonPath jsonPath, bool useNullByDefault) {
            // The fallback is null or an empty string, depending on the flag. It is returned when
            // no JSON is stored or when the path matches nothing.
            var key = useNullByDefault ? null : String.Empty;
            if(_jsonData != null) {
                // The path is resolved against the root JSON, so it can reach nested values that
                // the string-key overload cannot.
                var data = jsonPath.ReadSingle(_jsonData);
                if(data != null) {
                    key = GlimpseFlexData.GetDimensionKey(data, useNullByDefault);
                }
            }
            return key;
        }

        /// <inheritdoc />
        public string GetDimensionKey(string dimensionKey) {
            return GetDimensionKey(dimensionKey, false);
        }

        /// <inheritdoc />
        public string GetDimensionKey(string dimensionKey, bool useNullByDefault) {
            // Try to find exact key
            var key = useNullByDefault ? null : String.Empty;
            var json = (JsonObject)null;
            // Looks up only top-level keys in a dictionary and treats a null key as the empty
            // string. For example, with {"os":"win","n":3}, key "os" gives win and key "n" gives
            // "3".
            if(_jsonData?.DictionaryObject?.TryGetValue(dimensionKey ?? String.Empty, out json) == true) {
                key = GlimpseFlexData.GetDimensionKey(json, false);
            }

            return key;
        }

        /// <summary>
        /// Gives the dimension value for an alert filter as an object. Depending on the storage
        /// type and the filter type, the work goes to the endpoint data, the JSON lookups or the
        /// flex record.
        /// </summary>
        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject) {

            object key = null;
            switch(StorageTypeValue) {
                case StorageType.EndpointMachine:
                    if(EndpointMachine != null) {
                        // The endpoint object is given this object's FlexRecord before the call,
                        // so its own lookups can reach the record. This changes the stored
                        // endpoint object.
                        EndpointMachine.FlexRecord = this.FlexRecord;
                        key = EndpointMachine.GetDimensionKey(filter, delGenerateObject);
                    }
                    break;
                default:
                    switch(filter.FilterType) {
                        case AvailableLightCustomReportNonDateKey.JsonPath:
                            var jsonPath = filter.JsonPathObject;
                            // A parsed JSON path is used when the filter has one. Otherwise
                            // FilterAssociatedKey is treated as a top-level key, and a value that
                            // is not a string ends up as a lookup of the empty key.
                            if(jsonPath != null) {
                                key = GetDimensionKey(jsonPath);
                            } else {
                                key = GetDimensionKey(filter.FilterAssociatedKey as string);
                            }
                            break;
                        case AvailableLightCustomReportNonDateKey.JsonData:
                            // The whole JSON becomes the key, bare for a string and serialized
                            // text otherwise.
                            key = _jsonData != null ? GlimpseFlexData.GetDimensionKey(_jsonData) : String.Empty;
                            break;
                        default:
                            // Every other filter type is answered by the flex record, and gives
                            // null when there is none.
                            key = FlexRecord?.GetDimensionKey(filter, delGenerateObject);
                            break;
                    }
                    break;
            }

            return key;
        }

        /// <summary>Returned value can be cached. Clients MUST NOT modify the value that is returned.</summary>
        public double? GetMetricValue(string metricKey, bool forceJsonUsage = false) {
            var value = (double?)null;
            // forceJsonUsage makes the call look up _jsonData even when the storage type is
            // EndpointMachine.
            switch(forceJsonUsage ? StorageType.Json : StorageTypeValue) {
                case StorageType.EndpointMachine:
                    // Special case, the key can point to the individual JSON pieces (i.e. CPU usage, memory usage, count of booleans).
                    value = EndpointMachine?.GetMetricValueFromInsight(metricKey);
                    break;
                default:
                    // Generic metric reporting from the Glimpse Flex-produced JSON values
                    var json = (JsonObject)null;
                    // A missing key, non-dictionary JSON or a non-numeric value each give null.
                    if(_jsonData?.DictionaryObject?.TryGetValue(metricKey ?? String.Empty, out json) == true) {
                        value = GetMetricValue(json);
                    }
                    break;
            }
            return value;
        }

        /// <summary>Returned value can be cached and reused. Clients MUST NOT modify value before returning.</summary>
        /// <remarks>CPM-4407</remarks>
        public double? GetEndpointDeviceScore() {
            // JSON that is present but not a dictionary gives null. When no JSON is stored, the
            // comparison is false, so the method goes on and the lookups follow the current
            // storage type.
            if(_jsonData?.IsDictionary == false) { return null; }
            var cpu = GetMetricValue(GlimpseFlexData.MetricKeyCpuUsage);
            var mem = GetMetricValue(GlimpseFlexData.MetricKeyMemoryUsage);
            // The cast truncates: a signal quality of 72.9 becomes 72, while cpu and mem keep
            // their fractions.
            var signal = (int?)GetMetricValue(GlimpseFlexData.MetricKeyWirelessSignalQuality);

            var result = EndpointScoreUtilities.GenerateDeviceScore(cpu, mem, signal);
            return result;
        }

        /// <summary>
        /// Returned value can be cached and reused. Clients MUST NOT modify the value that is returned.
        /// </summary>
        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData) {
            // Endpoint storage hands every metric type to the endpoint object. JSON storage maps
            // each type to a fixed key or rule, and unknown types give null.
            var value = (double?)null;
            switch(StorageTypeValue) {
                case StorageType.EndpointMachine:
                    value = EndpointMachine?.GetMetricValue(metricType, helperData);
                    break;
                default:
                    switch(metricType) {
                        case AvailablePartitionTestReportMetricType.CountBooleanTrue:

                            // A configured JSON path wins over InsightIndicatorKey. The key lookup
                            // forces JSON use so that it reads the stored dictionary directly.
                            var jsonPath = helperData.JsonPathObject;
                            var json = (double?)null;
                            if(jsonPath != null) {
                                var jsonDestination = jsonPath.ReadSingle(_jsonData);
                                if(jsonDestination != null) {
                                    json = GetMetricValue(jsonDestination);
                                }
                            } else {
                                json = GetMetricValue(helperData.InsightIndicatorKey, true);
                            }

                            if(json.HasValue) {
                                // The value is truncated toward zero: 2.7 counts as 2, true as 1
                                // and false as 0.
                                value = (int)json.Value;
                            }

                            break;
                        case AvailablePartitionTestReportMetricType.EndpointDeviceScore:
                            value = GetEndpointDeviceScore();
                            break;
                        case AvailablePartitionTestReportMetricType.CountRows:
                            // Each record counts as one row, whatever its content.
                            value = 1;
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointCpuCores:
                            // The endpoint metrics below read fixed top-level keys and force JSON
                            // lookup. A record without a given key yields null for that metric.
                            value = GetMetricValue("cores", true);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointCpuUsage:
                            value = GetMetricValue(GlimpseFlexData.MetricKeyCpuUsage, true);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointDiskBytesRead:
                            value = GetMetricValue("dr", true);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointDiskBytesWritten:
                            value = GetMetricValue("dw", true);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMemoryRamLimit:
                            value = GetMetricValue("ram", true);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMemoryUsage:
                            value = GetMetricValue(GlimpseFlexData.MetricKeyMemoryUsage, true);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointNetworkBytesReceived:
                            value = GetMetricValue("nr", true);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointNetworkBytesSent:
                            value = GetMetricValue("nw", true);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointWirelessSignalQuality:
                            value = GetMetricValue(GlimpseFlexData.MetricKeyWirelessSignalQuality, true);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointWirelessSignalStrength:
                            value = GetMetricValue("wss", true);
                            break;
                        default:
                            // Types with no mapping yield null, not 0.
                            value = null;
                            break;
                    }
                    break;
            }
            return value;
        }

        /// <inheritdoc />
        public bool AggregateMeasurement(MivoRia.Hawk.Common.BackEndDataObjects.Measurements.IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData) {
            // Works the same way as the metric-type GetMetricValue overload, but passes values to
            // GlimpseDetailsRecord. The result is false when the metric type is not handled or
            // nothing was aggregated.
            var result = false;

            switch(StorageTypeValue) {
                case StorageType.EndpointMachine:
                    // A missing endpoint object counts as false.
                    result = EndpointMachine?.AggregateMeasurement(measurement, metricType, helperData) == true;
                    break;
                default:
                    switch(metricType) {
                        case AvailablePartitionTestReportMetricType.CountBooleanTrue:

                            // Only a stored dictionary is searched. Unlike GetMetricValue, float
                            // values are passed on without being truncated to int.
                            if(_jsonData?.IsDictionary == true) {
                                var jsonDestination = (JsonObject)null;
                                var jsonPath = helperData.JsonPathObject;
                                if(jsonPath != null) {
                                    jsonDestination = jsonPath.ReadSingle(_jsonData);
                                } else {
                                    // TryGetValue leaves jsonDestination null when the key is
                                    // missing, which skips the aggregation below.
                                    _jsonData.DictionaryObject.TryGetValue(helperData.InsightIndicatorKey ?? String.Empty, out jsonDestination);
                                }

                                if(jsonDestination != null) {
                                     if(jsonDestination.IsInteger) {
                                        result = GlimpseDetailsRecord.AggregateMeasurement(measurement, jsonDestination.IntegerObject, helperData);
                                    } else if(jsonDestination.IsFloat) {
                                        result = GlimpseDetailsRecord.AggregateMeasurement(measurement, jsonDestination.FloatObject, helperData);
                                    } else if(jsonDestination.IsBoolean) {
                                        // Booleans are aggregated as 1 or 0, so summing them
                                        // counts the true values.
                                        result = GlimpseDetailsRecord.AggregateMeasurement(measurement, jsonDestination.BooleanObject ? 1 : 0, helperData);
                                    }
                                }
                            }
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointDeviceScore:
                            // The score may be null, for example for non-dictionary JSON, and is
                            // passed on unchanged.
                            result = GlimpseDetailsRecord.AggregateMeasurement(measurement, GetEndpointDeviceScore(), helperData);
                            break;
                        case AvailablePartitionTestReportMetricType.CountRows:
                            // Each record adds one to the row counter, whatever its content.
                            result = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, true, helperData);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointCpuCores:
                            // These cases read the same fixed keys as GetMetricValue. Metric types
                            // not listed leave the result false.
                            result = GlimpseDetailsRecord.AggregateMeasurement(measurement, GetMetricValue("cores", true), helperData);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointCpuUsage:
                            result = GlimpseDetailsRecord.AggregateMeasurement(measurement, GetMetricValue(GlimpseFlexData.MetricKeyCpuUsage, true), helperData);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointDiskBytesRead:
                            result = GlimpseDetailsRecord.AggregateMeasurement(measurement, GetMetricValue("dr", true), helperData);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointDiskBytesWritten:
                            result = GlimpseDetailsRecord.AggregateMeasurement(measurement, GetMetricValue("dw", true), helperData);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMemoryRamLimit:
                            result = GlimpseDetailsRecord.AggregateMeasurement(measurement, GetMetricValue("ram", true), helperData);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointMemoryUsage:
                            result = GlimpseDetailsRecord.AggregateMeasurement(measurement, GetMetricValue(GlimpseFlexData.MetricKeyMemoryUsage, true), helperData);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointNetworkBytesReceived:
                            result = GlimpseDetailsRecord.AggregateMeasurement(measurement, GetMetricValue("nr", true), helperData);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointNetworkBytesSent:
                            result = GlimpseDetailsRecord.AggregateMeasurement(measurement, GetMetricValue("nw", true), helperData);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointWirelessSignalQuality:
                            result = GlimpseDetailsRecord.AggregateMeasurement(measurement, GetMetricValue(GlimpseFlexData.MetricKeyWirelessSignalQuality, true), helperData);
                            break;
                        case AvailablePartitionTestReportMetricType.EndpointWirelessSignalStrength:
                            result = GlimpseDetailsRecord.AggregateMeasurement(measurement, GetMetricValue("wss", true), helperData);
                            break;
                    }
                    break;
            }

            return result;
        }

        /// <inheritdoc />
        public void PrepareForCache() {
            // Only endpoint data has preparation to do; JSON storage needs nothing here.
            EndpointMachine?.PrepareForCache();
        }

        #endregion
    }
}
