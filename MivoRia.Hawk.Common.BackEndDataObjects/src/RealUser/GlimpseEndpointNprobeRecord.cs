/*
 * Models one endpoint network-flow measurement as a record of totals (flow type, in/out bytes and
 * packets, duration, error code) plus a list of time-sliced flow segments, each with switch times,
 * a flow type and byte counts. Both types serialize to a JSON dictionary with short keys and to a
 * binary stream. The record's fields are nested under a single "nprobe" JSON object, and each
 * segment stores its times as whole Unix seconds. The record is tied to a GlimpseDetailsRecord,
 * which supplies its key, id, timestamp and dimension key. Report code reads its numbers through
 * the metric switches, where throughput is bits per millisecond and the quality score is derived
 * from that throughput.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// One slice of a flow: when it was first and last switched, its flow type and the bytes moved
    /// in each direction, serialized as a flat JSON dictionary with the short keys below.
    /// </summary>
    public class GlimpseEndpointNprobeFlowSegment : BaseVersionedDataAutoMember, IEquatable<GlimpseEndpointNprobeFlowSegment>, IJsonReaderWriter
    {
        #region Constants

        /// <summary>
        /// Returned by CurrentVersion and passed as the current version to
        /// RandomizeUtility.GetVersionParameters.
        /// </summary>
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "GlimpseEndpointNprobeFlowSegment";
        public const string RandomizeVersionKey = ClassName + ".Version";

        /// <summary>
        /// Read looks values up by these exact strings, so renaming one stops stored JSON written
        /// with the old key from being read back.
        /// </summary>
        public const string JsonKeyFirstSwitchedTime = "fst";
        public const string JsonKeyLastSwitchedTime = "lst";
        public const string JsonKeyFlowType = "ft";
        public const string JsonKeyInBytes = "ib";
        public const string JsonKeyOutBytes = "ob";

        #endregion

        #region Fields

        DateTime _firstSwitchedTime;
        DateTime _lastSwitchedTime;
        GlimpseEndpointNprobeFlowType _flowType;
        long _inBytes;
        long _outBytes;

        #endregion

        #region Properties
        [AutoMember]
        public DateTime FirstSwitchedTime
        {
            get { return _firstSwitchedTime; }
            // Dropping sub-second ticks matches the whole-second precision of the JSON form, so
            // for UTC values a write followed by a read gives back the same value.
            set { _firstSwitchedTime = value.TruncateToSecond(); }
        }
        [AutoMember]
        public DateTime LastSwitchedTime
        {
            get { return _lastSwitchedTime; }
            set { _lastSwitchedTime = value.TruncateToSecond(); }
        }
        [AutoMember]
        public GlimpseEndpointNprobeFlowType FlowType
        {
            get { return _flowType; }
            set { _flowType = value; }
        }
        [AutoMember]
        public long InBytes
        {
            get { return _inBytes; }
            set
            {
                _inBytes = value;
            }
        }
        [AutoMember]
        public long OutBytes
        {
            get { return _outBytes; }
            set
            {
                _outBytes = value;
            }
        }

        #endregion

        #region BaseVersionedData Members

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        #endregion

        #region Construction

        public GlimpseEndpointNprobeFlowSegment() : base()
        {
        }

        /// <summary>
        /// Assigns no fields itself; whatever copying happens is done by the base constructor.
        /// </summary>
        public GlimpseEndpointNprobeFlowSegment(GlimpseEndpointNprobeFlowSegment copyFrom)
            : base(copyFrom)
        {
        }

        #endregion

        #region Public Members
        /// <summary>
        /// Delegates to the shared utility, passing this class's current version and its version
        /// key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public bool Equals(GlimpseEndpointNprobeFlowSegment other)
        {
            return this.AutoMemberEquals(other);
        }

        #endregion

        #region Protected Members

        /// <summary>
        /// Writes a flat dictionary: the two times as Unix seconds, the flow type as its integer
        /// value and both byte counts as longs.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var jb = new JsonSerializationBuilder(writer);

            // The DateTimeOffset constructor takes its offset from the DateTime's Kind: a Utc
            // value converts directly, while a Local or Unspecified value is shifted by the local
            // offset first.
            long firstSwitchedTimeInSeconds = (new DateTimeOffset(_firstSwitchedTime)).ToUnixTimeSeconds();
            long lastSwitchedTimeInSeconds = (new DateTimeOffset(_lastSwitchedTime)).ToUnixTimeSeconds();

            jb.AddEntry(JsonKeyFirstSwitchedTime, firstSwitchedTimeInSeconds)
              .AddEntry(JsonKeyLastSwitchedTime, lastSwitchedTimeInSeconds)
              .AddEntry(JsonKeyFlowType, (int)_flowType)
              .AddEntry(JsonKeyInBytes, _inBytes)
              .AddEntry(JsonKeyOutBytes, _outBytes);
        }

        /// <summary>
        /// Mirrors Write(IDictionary); the times come back with Kind Utc because they are taken
        /// from UtcDateTime.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var js = new JsonDeserializer(reader);
            long firstSwitchedTimeInSeconds = js.GetLong(JsonKeyFirstSwitchedTime);

            // Assigned through the property, so the truncation rule still runs, though whole Unix
            // seconds leave nothing to drop.
            FirstSwitchedTime = (DateTimeOffset.FromUnixTimeSeconds(firstSwitchedTimeInSeconds)).UtcDateTime;

            long lastSwitchedTimeInSeconds = js.GetLong(JsonKeyLastSwitchedTime);

            LastSwitchedTime = (DateTimeOffset.FromUnixTimeSeconds(lastSwitchedTimeInSeconds)).UtcDateTime;

            // The cast does not check the integer, so a value with no matching enum member is
            // stored as is.
            _flowType = (GlimpseEndpointNprobeFlowType)js.GetInt(JsonKeyFlowType);
            // Byte counts are read as long, matching how they are written.
            _inBytes = js.GetLong(JsonKeyInBytes);
            _outBytes = js.GetLong(JsonKeyOutBytes);
        }

        /// <summary>
        /// Base data comes first, then a BSON encoding of this object, and Read(BinaryReader) must
        /// consume them in the same order.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            JsonObject.WriteBson(this, writer, true);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            JsonObject.ReadBson(this, reader, true);
        }

        #endregion

        #region IJsonReaderWriter Members

        /// <summary>
        /// ValidateDictionary runs first so that only a dictionary-shaped JsonObject reaches
        /// Read(IDictionary).
        /// </summary>
        public void Read(JsonObject reader)
        {
            reader.ValidateDictionary();
            Read(reader.DictionaryObject);
        }

        /// <summary>
        /// The JsonObject is built around the new dictionary, which Write(IDictionary) then fills.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            Dictionary<string, JsonObject> dictionaryWriter = new Dictionary<string, JsonObject>();
            writer = new JsonObject(dictionaryWriter);
            Write(dictionaryWriter);
        }

        #endregion
    }

    /// <summary>
    /// One endpoint flow measurement with totals and segments, linked to a GlimpseDetailsRecord,
    /// and a source of values for report metrics through the IGlimpseEndpointRecord members.
    /// </summary>
    [Serializable, DataContract]
    public class GlimpseEndpointNprobeRecord : BaseVersionedDataAutoMember, IGlimpseEndpointRecord, IComparable<GlimpseEndpointNprobeRecord>, IEquatable<GlimpseEndpointNprobeRecord>
    {
        #region Constants

        public const byte CurrentVersionValue = 1;
        public const string ClassName = "GlimpseEndpointNprobeRecord";

        /// <summary>
        /// Used only as the starting capacity of the dictionary created in Write(out JsonObject).
        /// </summary>
        const int JsonDictionaryInitialSize = 14;

        /// <summary>
        /// Every field is written under this one top-level key; LabelPrefix returns the same
        /// string.
        /// </summary>
        public const string JsonKeyNprobeObject = "nprobe";
        public const string JsonSubKeyFlowType = "ft";
        public const string JsonSubKeyTotalInBytes = "tib";
        public const string JsonSubKeyTotalOutBytes = "tob";
        public const string JsonSubKeyTotalInPackets = "tipkt";
        public const string JsonSubKeyTotalOutPackets = "topkt";
        public const string JsonSubKeyThroughput = "thrpt";
        public const string JsonSubKeyDuration = "dur";
        public const string JsonSubKeyCallQuality = "cq";
        public const string JsonSubKeySegments = "seg";
        public const string JsonSubKeyErrorCodeValue = "errcd";

        internal const string RandomizeVersionKey = ClassName + ".Version";

        #endregion

        #region Fields

        GlimpseEndpointNprobeFlowType _flowType;
        long _totalInBytes;
        long _totalOutBytes;
        int _totalInPackets;
        int _totalOutPackets;
        TimeSpan _duration;
        List<GlimpseEndpointNprobeFlowSegment> _segments;

        /// <summary>
        /// Supplies Key, InstantaneousId, TimestampUtc and GetDimensionKey; when a constructor
        /// creates it, it sets the record's EndpointRecord back to this instance.
        /// </summary>
        GlimpseDetailsRecord _detailsRecord;

        #endregion

        #region Properties

        [AutoMember]
        public GlimpseEndpointNprobeFlowType FlowType
        {
            get { return _flowType; }
            set { _flowType = value; }
        }

        [AutoMember(RndMinValue = 1000000, RndMaxValue = 5000000)]
        public long TotalInBytes
        {
            get { return _totalInBytes; }
            set { _totalInBytes = value; }
        }

        [AutoMember(RndMinValue = 1000000, RndMaxValue = 5000000)]
        public long TotalOutBytes
        {
            get { return _totalOutBytes; }
            set { _totalOutBytes = value; }
        }
        [AutoMember(RndMinValue = 10, RndMaxValue = 500)]
        public int TotalInPackets
        {
            get { return _totalInPackets; }
            set { _totalInPackets = value; }
        }

        [AutoMember(RndMinValue = 10, RndMaxValue = 500)]
        public int TotalOutPackets
        {
            get { return _totalOutPackets; }
            set { _totalOutPackets = value; }
        }

        [AutoMember(RndMinValue = 1, RndMaxValue = 2)]
        public TimeSpan Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        [AutoMember(DoRandomize = true, RndHasValuePercentage = 100)]
        [AutoMember(RndName = "$Value", RndHasValuePercentage = 100)]
        public List<GlimpseEndpointNprobeFlowSegment> Segments
        {
            get { return _segments; }
            set { _segments = value; }
        }
        #endregion

        #region IGlimpseEndpointRecord Members
        /// <summary>
        /// Address, FinalAddress, Host, Url and WebUrl return null, UrlHashDJB2 returns 0 and
        /// ErrorType returns None, because the record has no such data.
        /// </summary>
        public IPAddressStruct? Address => null;

        /// <summary>
        /// Key is null when there is no details record.
        /// </summary>
        public object Key => _detailsRecord?.Key;
        public GlimpseDetailsRecord DetailsRecord
        {
            get { return _detailsRecord; }
            set { _detailsRecord = value; }
        }
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }
        public AvailableMonitorType MonitorType { get { return AvailableMonitorType.GlimpseEndpointNprobe; } }

        public int ErrorCodeValue { get; set; }

        public AvailableSyntheticErrorType ErrorType { get { return AvailableSyntheticErrorType.None; } }

        public IPAddressStruct? FinalAddress => null;

        public string Host => null;

        /// <summary>
        /// Falls back to 0 when there is no details record.
        /// </summary>
        public long InstantaneousId => DetailsRecord?.InstantaenousId ?? 0;

        public ulong UrlHashDJB2 => 0;

        public string Url => null;

        public string WebUrl => null;

        public bool HasInvalidInput { get; set; }
        public string InvalidDataLabel { get; set; }

        public string LabelPrefix { get { return JsonKeyNprobeObject; } }

        /// <summary>
        /// Builds a new list on each call and copies the static dimensions into it, so a caller
        /// that changes the result does not change the shared static list.
        /// </summary>
        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                List<AvailableLightCustomReportNonDateKey> result = new List<AvailableLightCustomReportNonDateKey>();
                result.AddRange(GlimpseDetailsRecord.RegisteredDimensionsStatic);
                return result;
            }
        }

        /// <summary>
        /// Nine metrics, and each one has a case in both AggregateMeasurement and GetMetricValue; a
        /// metric added here needs a case in both switches, or it aggregates as false and reads as
        /// null.
        /// </summary>
        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                return new List<AvailablePartitionTestReportMetricType>()
                {
                    AvailablePartitionTestReportMetricType.EndpointInBytes,
                    AvailablePartitionTestReportMetricType.EndpointOutBytes,
                    AvailablePartitionTestReportMetricType.EndpointInPackets,
                    AvailablePartitionTestReportMetricType.EndpointOutPackets,
                    AvailablePartitionTestReportMetricType.EndpointCallDuration,
                    AvailablePartitionTestReportMetricType.EndpointCallAverageThroughput,
                    AvailablePartitionTestReportMetricType.EndpointCallAverageQuality,
                    AvailablePartitionTestReportMetricType.EndpointThroughput,
                    AvailablePartitionTestReportMetricType.EndpointThroughputCount,
                };
            }
        }
        /// <summary>
        /// DateTime.MinValue stands for "no timestamp" when there is no details record.
        /// </summary>
        public DateTime TimestampUtc => _detailsRecord?.TimestampUtc ?? DateTime.MinValue;
        #endregion

        #region Construction

        /// <summary>
        /// Creates an empty details record linked back to this instance and an empty segment list,
        /// so a new record can be filled and written straight away.
        /// </summary>
        public GlimpseEndpointNprobeRecord() : base()
        {
            if (_detailsRecord == null)
            {
                _detailsRecord = new GlimpseDetailsRecord();
                _detailsRecord.EndpointRecord = this;
            }

            _segments = new List<GlimpseEndpointNprobeFlowSegment>();
        }

        /// <summary>
        /// Stores the given details record as is, including null, and does not set its
        /// EndpointRecord.
        /// </summary>
        public GlimpseEndpointNprobeRecord(GlimpseDetailsRecord detailsRecord)
        {
            this._detailsRecord = detailsRecord;
        }

        /// <summary>
        /// Uses the given details record, or creates and back-links a new one when it is null, then
        /// copies the scalar totals from copyFrom and clones its segment list.
        /// </summary>
        public GlimpseEndpointNprobeRecord(GlimpseDetailsRecord detailsRecord, GlimpseEndpointNprobeRecord copyFrom)
            : base(copyFrom)
        {
            _detailsRecord = detailsRecord;

            if (_detailsRecord == null)
            {
                _detailsRecord = new GlimpseDetailsRecord();
                _detailsRecord.EndpointRecord = this;
            }

            _flowType = copyFrom._flowType;
            _totalInBytes = copyFrom._totalInBytes;
            _totalOutBytes = copyFrom._totalOutBytes;
            _totalInPackets = copyFrom._totalInPackets;
            _totalOutPackets = copyFrom._totalOutPackets;
            _duration = copyFrom._duration;

            _segments = new List<GlimpseEndpointNprobeFlowSegment>();
            ObjectUtility.Clone(copyFrom._segments, out _segments);
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Pairs the version key with the current version, in the same form GetVersionParameters
        /// works with.
        /// </summary>
        internal static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Passes the one value this record contributes for the chosen metric into the measurement;
        /// a metric not listed leaves the measurement alone and returns false.
        /// </summary>
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool result = false;

            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.EndpointInBytes:
                    result = GlimpseDetailsRecord.AggregateMeasurement(measurement, _totalInBytes, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.EndpointOutBytes:
                    result = GlimpseDetailsRecord.AggregateMeasurement(measurement, _totalOutBytes, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.EndpointInPackets:
                    result = GlimpseDetailsRecord.AggregateMeasurement(measurement, _totalInPackets, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.EndpointOutPackets:
                    result = GlimpseDetailsRecord.AggregateMeasurement(measurement, _totalOutPackets, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.EndpointCallDuration:
                    // Duration is passed in milliseconds as a double, so fractions of a
                    // millisecond are kept here.
                    result = GlimpseDetailsRecord.AggregateMeasurement(measurement, _duration.TotalMilliseconds, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.EndpointThroughput:
                    result = GlimpseDetailsRecord.AggregateMeasurement(measurement, CalculateCallThroughput(), helperData);
                    break;
                case AvailablePartitionTestReportMetricType.EndpointCallAverageThroughput:
                    // Passes total bits and whole milliseconds as a pair, e.g. 1,500,000 in and
                    // 500,000 out bytes over 2.5 s gives 16,000,000 and 2500.
                    result = GlimpseDetailsRecord.AggregateLongAverageMeasurement(measurement, (_totalInBytes + _totalOutBytes) * 8, (long)_duration.TotalMilliseconds, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.EndpointCallAverageQuality:
                    // The pair weights quality by duration: a 2000 ms call with score 80 gives
                    // 160,000 over 2000, so a longer call counts for more than a short one.
                    result = GlimpseDetailsRecord.AggregateLongAverageMeasurement(measurement, (long)_duration.TotalMilliseconds * CalculateCallQualityScore(), (long)_duration.TotalMilliseconds, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.EndpointThroughputCount:
                    // Each record adds one to the counter, whatever its values.
                    result = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, flag: true, helperData: helperData);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Delegates to the details record and returns null when there is none.
        /// </summary>
        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            return DetailsRecord?.GetDimensionKey(filter, delGenerateObject, false);
        }

        /// <summary>
        /// Returns the single per-record value for a metric, or null for a metric not listed.
        /// </summary>
        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? result = null;

            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.EndpointInBytes:
                    result = _totalInBytes;
                    break;
                case AvailablePartitionTestReportMetricType.EndpointOutBytes:
                    result = _totalOutBytes;
                    break;
                case AvailablePartitionTestReportMetricType.EndpointInPackets:
                    result = _totalInPackets;
                    break;
                case AvailablePartitionTestReportMetricType.EndpointOutPackets:
                    result = _totalOutPackets;
                    break;
                case AvailablePartitionTestReportMetricType.EndpointCallDuration:
                    result = _duration.TotalMilliseconds;
                    break;
                case AvailablePartitionTestReportMetricType.EndpointThroughput:
                // Both throughput metrics return the same per-record figure, e.g. 6400 for the 2.5
                // s example above.
                case AvailablePartitionTestReportMetricType.EndpointCallAverageThroughput:
                    result = CalculateCallThroughput();
                    break;
                case AvailablePartitionTestReportMetricType.EndpointCallAverageQuality:
                    result = CalculateCallQualityScore();
                    break;
                case AvailablePartitionTestReportMetricType.EndpointThroughputCount:
                    // A single record counts as one.
                    result = 1;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Nothing needs preparing before this record is cached, so the body is empty.
        /// </summary>
        public void PrepareForCache()
        {
        }

        /// <summary>
        /// Optionally clears the record first, then reads every field from the nested "nprobe"
        /// dictionary.
        /// </summary>
        public void Read(IDictionary<string, JsonObject> reader, bool doClear)
        {
            if (doClear)
            {
                Clear();
            }

            JsonObject jo;

            // If the key is missing or is not a dictionary, no field is read, so the record keeps
            // its previous values, or its cleared ones when doClear is true.
            if (reader.TryGetValue(JsonKeyNprobeObject, out jo) && jo.IsDictionary)
            {
                var jsonDic = new JsonDeserializer(jo.DictionaryObject);

                this._flowType = (GlimpseEndpointNprobeFlowType)jsonDic.GetInt(JsonSubKeyFlowType);
                this._totalInBytes = jsonDic.GetLong(JsonSubKeyTotalInBytes);
                this._totalOutBytes = jsonDic.GetLong(JsonSubKeyTotalOutBytes);
                this._totalInPackets = jsonDic.GetInt(JsonSubKeyTotalInPackets);
                this._totalOutPackets = jsonDic.GetInt(JsonSubKeyTotalOutPackets);
                this._duration = jsonDic.GetTimeSpan(JsonSubKeyDuration);
                // ErrorCodeValue is set through its property, unlike the fields above.
                ErrorCodeValue = jsonDic.GetInt(JsonSubKeyErrorCodeValue);
                jsonDic.GetListWithObjects(JsonSubKeySegments, out this._segments);
            }
        }

        /// <summary>
        /// Always clears first, so fields absent from the input do not keep values from earlier
        /// use.
        /// </summary>
        public void Read(JsonObject reader)
        {
            reader.ValidateDictionary();
            Read(reader.DictionaryObject, true);
        }

        /// <summary>
        /// Fills a presized dictionary, then wraps it in the returned JsonObject.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            Dictionary<string, JsonObject> dictionaryWriter = new Dictionary<string, JsonObject>(JsonDictionaryInitialSize);
            Write(dictionaryWriter);
            writer = new JsonObject(dictionaryWriter);
        }

        /// <summary>
        /// Replaces any existing "nprobe" entry in writer with a new sub-dictionary that holds
        /// every field, and adds nothing else at the top level.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var bodyDict = new Dictionary<string, JsonObject>();
            writer[JsonKeyNprobeObject] = new JsonObject(bodyDict);

            var jb = new JsonSerializationBuilder(bodyDict);

            jb.AddEntry(JsonSubKeyFlowType, (int)this._flowType)
                .AddEntry(JsonSubKeyTotalInBytes, this._totalInBytes)
                .AddEntry(JsonSubKeyTotalOutBytes, this._totalOutBytes)
                .AddEntry(JsonSubKeyTotalInPackets, this._totalInPackets)
                .AddEntry(JsonSubKeyTotalOutPackets, this._totalOutPackets)
                .AddEntry(JsonSubKeyDuration, this._duration)
                .AddEntry(JsonSubKeySegments, this._segments)
                .AddEntry(JsonSubKeyErrorCodeValue, ErrorCodeValue);
        }

        /// <summary>
        /// After the base data the layout is fixed: flow type as Int32, byte totals as two Int64,
        /// packet totals as two Int32, then duration, segments and an end-of-record marker;
        /// Read(BinaryReader) must match it field for field.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write((int)_flowType);
            writer.Write(_totalInBytes);
            writer.Write(_totalOutBytes);
            writer.Write(_totalInPackets);
            writer.Write(_totalOutPackets);
            BinaryFileUtility.WriteTimeSpan(writer, _duration);
            BinaryFileUtility.WriteList1(writer, this._segments);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Reads in exactly the order Write(BinaryWriter) wrote; swapping two of these lines would
        /// misread every value after them.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            _flowType = (GlimpseEndpointNprobeFlowType)reader.ReadInt32();
            _totalInBytes = reader.ReadInt64();
            _totalOutBytes = reader.ReadInt64();
            _totalInPackets = reader.ReadInt32();
            _totalOutPackets = reader.ReadInt32();
            BinaryFileUtility.ReadTimeSpan(reader, ref _duration);
            BinaryFileUtility.ReadList1(reader, ref _segments);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// A null or an object of another type sorts as -1; otherwise the typed overload decides.
        /// </summary>
        public int CompareTo(object obj)
        {
            GlimpseEndpointNprobeRecord other = obj as GlimpseEndpointNprobeRecord;

            if (other == null)
            {
                return -1;
            }

            return CompareTo(other);
        }

        /// <summary>
        /// Orders records by Duration alone, e.g. a 1 s record against a 2 s one gives a negative
        /// result; a null other gives 0.
        /// </summary>
        public int CompareTo(GlimpseEndpointNprobeRecord other)
        {
            if (this == null && other == null)
            {
                return 1;
            }

            int result = 0;

            if (this != null && other != null)
            {
                result = _duration.CompareTo(other._duration);
            }

            return result;
        }

        #endregion

        #region IEquatable Members

        /// <summary>
        /// Only another GlimpseEndpointNprobeRecord can be equal; null or any other endpoint record
        /// type gives false.
        /// </summary>
        public bool Equals(IGlimpseEndpointRecord other)
        {
            var otherAsGlimpseEndpointNprobeRecord = other as GlimpseEndpointNprobeRecord;
            return otherAsGlimpseEndpointNprobeRecord != null && Equals((otherAsGlimpseEndpointNprobeRecord));
        }

        /// <summary>
        /// Delegates entirely to the base class comparison.
        /// </summary>
        public bool Equals(GlimpseEndpointNprobeRecord other)
        {
            return base.Equals(other);
        }
        #endregion

        /// <summary>
        /// Gives bits per millisecond, which equals kilobits per second: (1,500,000 + 500,000) × 8
        /// / 2500 ms = 6400; it returns 0 when either total is negative or the duration is under 1
        /// ms, since the cast drops the fraction.
        /// </summary>
        internal long CalculateCallThroughput()
        {
            if (_totalInBytes >= 0 && _totalOutBytes >= 0 && (long)_duration.TotalMilliseconds > 0)
            {
                return (_totalInBytes + _totalOutBytes) * 8 / (long)_duration.TotalMilliseconds;
            }

            return 0;
        }

        /// <summary>
        /// Derives the score only from CalculateCallThroughput and narrows the returned value to a
        /// byte.
        /// </summary>
        internal byte CalculateCallQualityScore()
        {
            return (byte)EndpointScoreUtilities.GenerateCallQualityScore(CalculateCallThroughput()).Value;
        }
    }
}
