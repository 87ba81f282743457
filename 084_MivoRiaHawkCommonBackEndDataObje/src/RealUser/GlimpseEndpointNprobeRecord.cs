/*
 * Holds one flow record from an nProbe probe: traffic direction, byte and packet totals, duration
 * and a list of flow segments, plus a link to a shared GlimpseDetailsRecord that supplies the key,
 * timestamp and dimension values. Report code asks for RegisteredMetrics and then calls
 * GetMetricValue or AggregateMeasurement for each metric, and both switches cover the same nine
 * metrics. Throughput and call quality are derived on demand from the byte totals and the duration
 * instead of being stored. The record can be written to and read from a nested JSON object or a
 * binary stream, and each pair must keep the same field order and keys.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Runtime.Serialization;
using System.Linq;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;

using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Common.Core;
using System.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// Defines a glimpse record with generic data on a prove
    /// </summary>
	[Serializable]
	[DataContract]
    public class GlimpseEndpointNprobeRecord
        : BaseVersionedDataAutoMember
        ,IGlimpseEndpointRecord
        ,IComparable<GlimpseEndpointNprobeRecord>
        ,IEquatable<GlimpseEndpointNprobeRecord>
    {
        #region Constants

        /// <summary>
        /// Defines the current version value.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// Defines the class name.
        /// </summary>
        public const string ClassName = "GlimpseEndpointNprobeRecord";

        /// <summary>
        /// Holds the initial size value for the json dictionary.
        /// </summary>
        private const int JsonDictionaryInitialSize = 14;

        /// <summary>
        /// holds the object key for json for this object
        /// </summary>
        public const string JsonKeyNprobeObject = "nprobe";


        /// <summary>
        /// holds the json sub-key for flowType class member
        /// </summary>
        public const string JsonSubKeyFlowType = "ft";


        /// <summary>
        /// holds the json sub-key for totalInBytes class member
        /// </summary>
        public const string JsonSubKeyTotalInBytes = "tib";


        /// <summary>
        /// holds the json sub-key for totalOutBytes class member
        /// </summary>
        public const string JsonSubKeyTotalOutBytes = "tob";


        /// <summary>
        /// holds the json sub-key for totalInPackets class member
        /// </summary>
        public const string JsonSubKeyTotalInPackets = "tipkt";


        /// <summary>
        /// holds the json sub-key for totalOutPackets class member
        /// </summary>
        public const string JsonSubKeyTotalOutPackets = "topkt";


        /// <summary>
        /// holds the json sub-key for throughput class member
        /// </summary>
        public const string JsonSubKeyThroughput = "thrpt";


        /// <summary>
        /// holds the json sub-key for duration class member
        /// </summary>
        public const string JsonSubKeyDuration = "dur";


        /// <summary>
        /// holds the json sub-key for callQuality class member
        /// </summary>
        public const string JsonSubKeyCallQuality = "cq";


        /// <summary>
        /// holds the json sub-key for segments class member
        /// </summary>
        public const string JsonSubKeySegments = "seg";


        /// <summary>
        /// holds the json sub-key for ErrorCodeValue class member
        /// </summary>
        public const string JsonSubKeyErrorCodeValue = "errcd";


        /// <summary>
		/// Defines the randomize version key.
		/// </summary>
		internal const string RandomizeVersionKey = ClassName + ".Version";
        #endregion

        #region Class Members

        /// <summary>
		/// Defines the version.
        /// </summary>
        internal static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (long)CurrentVersionValue);


        /// <summary>
        /// Stored as an int in both the JSON and the binary formats, so the numeric values of the
        /// enum must stay stable.
        /// </summary>
        private GlimpseEndpointNprobeFlowType _flowType;

        private long _totalInBytes;

        private long _totalOutBytes;

        private int _totalInPackets;

        private int _totalOutPackets;

        /// <summary>
        /// Only whole milliseconds of this value feed the throughput and quality calculations,
        /// because it is cast to long there.
        /// </summary>
        private TimeSpan _duration;

        /// <summary>
        /// Set to an empty list by the parameterless constructor, cloned by the copy constructor,
        /// and replaced by the list that each Read produces.
        /// </summary>
        private List<GlimpseEndpointNprobeFlowSegment> _segments;

        /// <summary>
        /// Shared context record; Key, InstantaneousId, TimestampUtc and GetDimensionKey all read
        /// through it and use fallback values when it is null.
        /// </summary>
        private GlimpseDetailsRecord _detailsRecord;

        #endregion

        #region Class Accessors

        [AutoMember]
        public GlimpseEndpointNprobeFlowType FlowType
        {
            get
            {
                return _flowType;
            }
            set
            {
                _flowType = value;
            }
        }

        /// <summary>
        /// The Rnd values bound the random values produced for this property by the AutoMember
        /// randomizer; the same bounds are used for outgoing bytes.
        /// </summary>
        [AutoMember(
            RndMinValue = 1000000,
            RndMaxValue = 5000000)]
        public long TotalInBytes
        {
            get
            {
                return _totalInBytes;
            }
            set
            {
                _totalInBytes = value;
            }
        }

        [AutoMember(
            RndMinValue = 1000000,
            RndMaxValue = 5000000)]
        public long TotalOutBytes
        {
            get
            {
                return _totalOutBytes;
            }
            set
            {
                _totalOutBytes = value;
            }
        }

        /// <summary>
        /// Packet counts are randomized in a much smaller range than the byte totals, from 10 to
        /// 500.
        /// </summary>
        [AutoMember(
            RndMinValue = 10,
            RndMaxValue = 500)]
        public int TotalInPackets
        {
            get
            {
                return _totalInPackets;
            }
            set
            {
                _totalInPackets = value;
            }
        }

        [AutoMember(
            RndMinValue = 10,
            RndMaxValue = 500)]
        public int TotalOutPackets
        {
            get
            {
                return _totalOutPackets;
            }
            set
            {
                _totalOutPackets = value;
            }
        }

        [AutoMember(
            RndMinValue = 1,
            RndMaxValue = 2)]
        public TimeSpan Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
            }
        }

        /// <summary>
        /// Two AutoMember attributes are stacked: the first randomizes the list itself, and the
        /// second, named "$Value", sets the options for each element, both with a value always
        /// present.
        /// </summary>
        [AutoMember(DoRandomize = true, RndHasValuePercentage = 100)]
        [AutoMember(RndName = "$Value", RndHasValuePercentage = 100)]
        public List<GlimpseEndpointNprobeFlowSegment> Segments
        {
            get
            {
                return _segments;
            }
            set
            {
                _segments = value;
            }
        }

        /// <summary>
        /// The flow carries no endpoint address, so this interface member always returns null, as
        /// FinalAddress, Host, Url and WebUrl do.
        /// </summary>
        public IPAddressStruct? Address
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Null when no details record is attached, so callers that group by Key must handle a null
        /// key.
        /// </summary>
        public object Key
        {
            get
            {
                return _detailsRecord?.Key;
            }
        }

        public GlimpseDetailsRecord DetailsRecord
        {
            get
            {
                return _detailsRecord;
            }
            set
            {
                _detailsRecord = value;
            }
        }

        /// <summary>
        /// Return the current version of the backwards compat assured properties. (must always be the same)
        /// </summary>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public AvailableMonitorType MonitorType
        {
            get
            {
                // we do not have the probe here, so we'll return the upper TestRule that encapsulated the many
                // supported RealUser sub-types.
                return AvailableMonitorType.ServerRealUser;
            }
        }

        public AvailableSyntheticErrorType ErrorType
        {
            get
            {
                // no error codes yet for nProbe
                return AvailableSyntheticErrorType.None;
            }
        }

        public IPAddressStruct? FinalAddress
        {
            get
            {
                return null;
            }
        }

        public string Host
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Falls back to 0 when the details record is missing.
        /// </summary>
        public long InstantaneousId
        {
            get
            {
                return DetailsRecord?.InstantaenousId ?? 0;
            }
        }

        /// <summary>
        /// No URL exists for a flow record, so the hash is a fixed 0.
        /// </summary>
        public ulong UrlHashDJB2
        {
            get
            {
                return 0;
            }
        }

        public string Url
        {
            get
            {
                return null;
            }
        }

        public string WebUrl
        {
            get
            {
                return null;
            }
        }

        public bool HasInvalidInput { get; set; }

        public string InvalidDataLabel { get; set; }

        /// <summary>
        /// Uses the same "nprobe" string as the JSON object key, so labels and the serialized key
        /// share one prefix.
        /// </summary>
        public string LabelPrefix { get { return JsonKeyNprobeObject; } }

        /// <summary>
        /// Copies the static dimension list of the details record into a new list on each call, so
        /// callers can change the result without touching the shared static list.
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
        /// Builds a new list of nine metrics on each call. Any metric added here also needs a case
        /// in both AggregateMeasurement and GetMetricValue, or it aggregates to false and reads as
        /// null.
        /// </summary>
        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                List<AvailablePartitionTestReportMetricType> result = new List<AvailablePartitionTestReportMetricType>();
                result.Add(AvailablePartitionTestReportMetricType.BytesInSecond);
                result.Add(AvailablePartitionTestReportMetricType.BytesOutSecond);
                result.Add(AvailablePartitionTestReportMetricType.TotalInPackets);
                result.Add(AvailablePartitionTestReportMetricType.TotalOutPackets);
                result.Add(AvailablePartitionTestReportMetricType.Duration);
                result.Add(AvailablePartitionTestReportMetricType.KbitsInSecond);
                result.Add(AvailablePartitionTestReportMetricType.CallQualityScore);
                result.Add(AvailablePartitionTestReportMetricType.Throughput);
                result.Add(AvailablePartitionTestReportMetricType.TotalTests);
                return result;
            }
        }

        public DateTime TimestampUtc
        {
            get
            {
                // DateTime.MinValue stands for no details record, so time-bucketed code receives a
                // value instead of a null.
                return _detailsRecord?.TimestampUtc ?? DateTime.MinValue;
            }
        }

        /// <summary>
        /// Written to and read from JSON only; the binary Write and Read methods do not include it.
        /// </summary>
        public int ErrorCodeValue { get; set; } = 0;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public GlimpseEndpointNprobeRecord()
        {
            // Gives a new record its own details record with a back link to itself, so Key,
            // InstantaneousId, TimestampUtc and GetDimensionKey have data to read from the start.
            if (_detailsRecord == null)
            {
                _detailsRecord = new GlimpseDetailsRecord();
                _detailsRecord.EndpointRecord = this;
            }

            _segments = new List<GlimpseEndpointNprobeFlowSegment>();
        }

        /// <summary>
        /// Stores the given details record as it is, without setting its EndpointRecord back link.
        /// </summary>
        public GlimpseEndpointNprobeRecord(GlimpseDetailsRecord detailsRecord)
        {
            _detailsRecord = detailsRecord;
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="copyFrom">The copy from.</param>
        public GlimpseEndpointNprobeRecord(GlimpseDetailsRecord detailsRecord, GlimpseEndpointNprobeRecord copyFrom)
            : base(copyFrom)
        {
            // A null details record is replaced by a new one that links back to this copy,
            // matching the parameterless constructor.
            _detailsRecord = detailsRecord;
            if (_detailsRecord == null)
            {
                _detailsRecord = new GlimpseDetailsRecord();
                _detailsRecord.EndpointRecord = this;
            }

            // The base copy constructor copies the base data; the fields below copy the flow
            // values one by one from the source.
            _flowType = copyFrom._flowType;
            _totalInBytes = copyFrom._totalInBytes;
            _totalOutBytes = copyFrom._totalOutBytes;
            _totalInPackets = copyFrom._totalInPackets;
            _totalOutPackets = copyFrom._totalOutPackets;
            _duration = copyFrom._duration;
            _segments = new List<GlimpseEndpointNprobeFlowSegment>();
            // The out parameter replaces the list created just above with the output of
            // ObjectUtility.Clone, so the copy does not hold the source list reference.
            ObjectUtility.Clone(copyFrom._segments, out _segments);
        }
        #endregion

        #region Class Methods
        /// <summary>
        /// get the parameters from this class that doesn't have explicit QA information defined, with ability to extend or replace the required version
        /// </summary>
        /// <param name="version">the version to replace with, or if equal to zero, will ignore existing mapping and add all the parameters that are missing for this version.</param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Delegates to RandomizeUtility with this class's current version and version key; a
            // version of zero adds all parameters missing for this version, as the summary states.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Feeds one metric of this record into a running measurement and returns the helper's
        /// result; a metric type that is not handled leaves the result false.
        /// </summary>
        public bool AggregateMeasurement(
            IMeasurement measurement,
            AvailablePartitionTestReportMetricType metricType,
            ReportAggregationHelperData helperData)
        {
            bool result = false;

            switch (metricType)
            {
                // The byte cases pass the raw byte totals, not a per-second rate, in the same way
                // as GetMetricValue.
                case AvailablePartitionTestReportMetricType.BytesInSecond:
                    {
                        result = GlimpseDetailsRecord.AggregateMeasurement(measurement, _totalInBytes, helperData);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BytesOutSecond:
                    {
                        result = GlimpseDetailsRecord.AggregateMeasurement(measurement, _totalOutBytes, helperData);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.TotalInPackets:
                    {
                        result = GlimpseDetailsRecord.AggregateMeasurement(measurement, _totalInPackets, helperData);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.TotalOutPackets:
                    {
                        result = GlimpseDetailsRecord.AggregateMeasurement(measurement, _totalOutPackets, helperData);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.Duration:
                    {
                        // Duration is aggregated as fractional milliseconds, while the ratio-based
                        // cases below truncate it to whole milliseconds.
                        result = GlimpseDetailsRecord.AggregateMeasurement(measurement, _duration.TotalMilliseconds, helperData);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.Throughput:
                    {
                        // Passes the integer result of CalculateCallThroughput, for example 16,000
                        // for 3,000,000 bytes over 1,500 ms.
                        result = GlimpseDetailsRecord.AggregateMeasurement(measurement, CalculateCallThroughput(), helperData);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.KbitsInSecond:
                    {
                        // Passes total bits and whole milliseconds as two separate values instead
                        // of the ratio: 3,000,000 bytes over 1,500 ms passes 24,000,000 and 1,500.
                        result = GlimpseDetailsRecord.AggregateLongAverageMeasurement(
                            measurement,
                            (_totalInBytes + _totalOutBytes) * (long)8,
                            (long)_duration.TotalMilliseconds,
                            helperData);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.CallQualityScore:
                    {
                        // The score is multiplied by the duration and passed together with the
                        // duration, so the pair carries a duration-weighted score: 2,000 ms at
                        // score 80 passes 160,000 and 2,000.
                        result = GlimpseDetailsRecord.AggregateLongAverageMeasurement(
                            measurement,
                            ((long)(_duration.TotalMilliseconds)) * ((long)CalculateCallQualityScore()),
                            (long)_duration.TotalMilliseconds,
                            helperData);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.TotalTests:
                    {
                        // Each record counts once toward the test total, whatever its values are.
                        result = GlimpseDetailsRecord.IncrementCounterMeasurement(
                            measurement,
                            true,
                            helperData);
                    }
                    break;
            }
            return result;
        }

        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            // Forwards to the details record with false as the last argument and returns null when
            // no details record is attached.
            return DetailsRecord?.GetDimensionKey(filter, delGenerateObject, false);
        }

        /// <summary>
        /// Returns the value of one metric for this single record; metric types not covered by the
        /// switch give null.
        /// </summary>
        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? result = null;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.BytesInSecond:
                    {
                        result = _totalInBytes;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.BytesOutSecond:
                    {
                        result = _totalOutBytes;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.TotalInPackets:
                    {
                        result = _totalInPackets;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.TotalOutPackets:
                    {
                        result = _totalOutPackets;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.Duration:
                    {
                        result = _duration.TotalMilliseconds;
                    }
                    break;
                // Both throughput metrics give the same bits-per-millisecond figure for a single
                // record; the two differ only in how AggregateMeasurement combines them.
                case AvailablePartitionTestReportMetricType.Throughput:
                case AvailablePartitionTestReportMetricType.KbitsInSecond:
                    {
                        result = CalculateCallThroughput();
                    }
                    break;
                case AvailablePartitionTestReportMetricType.CallQualityScore:
                    {
                        result = CalculateCallQualityScore();
                    }
                    break;
                case AvailablePartitionTestReportMetricType.TotalTests:
                    {
                        // A single record counts as one test, matching the counter increment in
                        // AggregateMeasurement.
                        result = 1;
                    }
                    break;
            }
            return result;
        }

        public void PrepareForCache()
        {
        }

        /// <summary>
        /// Reads the nested object stored under "nprobe". If the key is missing or its value is not
        /// a dictionary, nothing is read, and the fields keep their current values or the cleared
        /// values when doClear is true.
        /// </summary>
        public void Read(IDictionary<string, JsonObject> reader, bool doClear)
        {
            if (doClear)
                Clear();

            if (reader.TryGetValue(JsonKeyNprobeObject, out JsonObject jsonObject) && jsonObject.IsDictionary)
            {
                JsonDeserializer jsonDeserializer = new JsonDeserializer(jsonObject.DictionaryObject);

                // Each key read here must match a key that the JSON Write adds, or the value is
                // lost on a round trip.
                _flowType = (GlimpseEndpointNprobeFlowType)jsonDeserializer.GetInt(JsonSubKeyFlowType);
                _totalInBytes = jsonDeserializer.GetLong(JsonSubKeyTotalInBytes);
                _totalOutBytes = jsonDeserializer.GetLong(JsonSubKeyTotalOutBytes);
                _totalInPackets = jsonDeserializer.GetInt(JsonSubKeyTotalInPackets);
                _totalOutPackets = jsonDeserializer.GetInt(JsonSubKeyTotalOutPackets);
                _duration = jsonDeserializer.GetTimeSpan(JsonSubKeyDuration);
                ErrorCodeValue = jsonDeserializer.GetInt(JsonSubKeyErrorCodeValue);
                jsonDeserializer.GetListWithObjects(JsonSubKeySegments, out _segments);
            }
        }

        /// <summary>
        /// Checks that the object is a dictionary and then always clears the record before reading,
        /// so no values remain from an earlier state.
        /// </summary>
        public void Read(JsonObject reader)
        {
            reader.ValidateDictionary();
            Read(reader.DictionaryObject, true);
        }

        /// <summary>
        /// Wraps the output of the dictionary-based Write in a single JsonObject; the initial
        /// capacity of 14 is only a sizing hint.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            Dictionary<string, JsonObject> jsonDictionary = new Dictionary<string, JsonObject>(JsonDictionaryInitialSize);
            Write(jsonDictionary);
            writer = new JsonObject(jsonDictionary);
        }

        /// <summary>
        /// Nests all fields under the "nprobe" key of the caller's dictionary rather than at the
        /// top level, which is where the dictionary-based Read looks for them.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            Dictionary<string, JsonObject> jsonDictionary = new Dictionary<string, JsonObject>();
            writer[JsonKeyNprobeObject] = new JsonObject(jsonDictionary);

            JsonSerializationBuilder jsonBuilder = new JsonSerializationBuilder(jsonDictionary);
            jsonBuilder
                .AddEntry(JsonSubKeyFlowType, (int)_flowType)
                .AddEntry(JsonSubKeyTotalInBytes, _totalInBytes)
                .AddEntry(JsonSubKeyTotalOutBytes, _totalOutBytes)
                .AddEntry(JsonSubKeyTotalInPackets, _totalInPackets)
                .AddEntry(JsonSubKeyTotalOutPackets, _totalOutPackets)
                .AddEntry(JsonSubKeyDuration, _duration)
                .AddEntry(JsonSubKeySegments, _segments)
                .AddEntry(JsonSubKeyErrorCodeValue, ErrorCodeValue)
                ;
        }

        /// <summary>
        /// The base data is written first and the end-of-record marker last. Read must consume the
        /// fields in exactly this order and with these sizes: int32, two int64, two int32, the
        /// TimeSpan, the list and then the marker.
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
            BinaryFileUtility.WriteList1(writer, _segments);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Mirrors the binary Write step by step; any change to the order or the size of a field
        /// must be made in both methods.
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

        /// <summary>
        /// Compares to actual object as a generic object, assumes that it can be cast to glimpse record
        /// and calls the actual CompareTo method.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns></returns>
        public Int32 CompareTo(object obj)
        {
            // An argument that is null or of another type sorts before this record with a result
            // of -1.
            GlimpseEndpointNprobeRecord val = obj as GlimpseEndpointNprobeRecord;
            if (val != null)
                return CompareTo(val);
            return -1;
        }

        /// <summary>
        /// Compares to actual glimpse record.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        public Int32 CompareTo(GlimpseEndpointNprobeRecord other)
        {
            // Records are ordered by duration only, so two records with equal durations compare as
            // 0 even when their traffic differs; a null other record also gives 0.
            if ((this == null) && (other == null)) return 1;

            int result = 0;

            if ((this != null) && (other != null))
            {
                result = _duration.CompareTo(other._duration);

            }
            return result;
        }

        public bool Equals(IGlimpseEndpointRecord other)
        {
            // Returns false for a null argument or another record type before it delegates to the
            // typed Equals.
            GlimpseEndpointNprobeRecord glimpseRecord = other as GlimpseEndpointNprobeRecord;
            return ((glimpseRecord != null) && Equals(glimpseRecord));
        }

        /// <summary>
        /// Compares current object with another GlimpseEndpointNprobeRecord
        /// </summary>
        /// <param name="other">Object to compare with</param>
        /// <returns>True if objects are equal or False if not</returns>
        public bool Equals(GlimpseEndpointNprobeRecord other)
        {
            // Equality is decided by the base class, and none of the flow fields of this class are
            // compared here.
            return base.Equals(other);
        }
        #endregion

        #region Internal Class Methods

        /// <summary>
        /// Returns bits per millisecond, which is also kilobits per second, using integer division:
        /// 1,000,000 in plus 2,000,000 out over 1,500 ms gives 24,000,000 / 1,500 = 16,000.
        /// Negative byte totals or a duration under 1 ms give 0, which also avoids a division by
        /// zero.
        /// </summary>
        internal long CalculateCallThroughput()
        {
            if (_totalInBytes >= 0 && _totalOutBytes >= 0 && ((long)_duration.TotalMilliseconds) > 0)
            {
                return ((long)(_totalInBytes + _totalOutBytes)) * (long)8 / ((long)_duration.TotalMilliseconds);
            }
            return 0;
        }

        internal byte CalculateCallQualityScore()
        {
            // Maps the throughput to a quality score through EndpointScoreUtilities, and the cast
            // truncates that score to a byte.
            return (byte)EndpointScoreUtilities.GenerateCallQualityScore(CalculateCallThroughput()).Value;
        }

        #endregion
    }
}
