/*
 * Holds one zone's request count and its summed DNS, connect, SSL, wait and load times in
 * milliseconds, and lets report code aggregate, persist and query them. Records arrive from JSON,
 * where the request count is read before the timings because each timing validator is given that
 * count, or from a binary stream that Read walks in the same field order Write used. Aggregate
 * adds another record's counter and timings into this one, so timings stay totals. Metric queries
 * divide those totals by a counter that never falls below one to get averages. The optional parent
 * record supplies every report dimension other than the zone id.
 */
using System;
using System.Collections.Generic;
using System.IO;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using MivoRia.Common.Core.Web;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser {
    /// <summary>
    /// Equality and ordering look at different fields: Equals compares the zone id and the five
    /// timings but not the request counter, while CompareTo uses only the request counter, so a
    /// zero from CompareTo does not imply Equals.
    /// </summary>
    public class GlimpseWebZoneRecord : BaseVersionedData, ICloneable, IComparable<GlimpseWebZoneRecord>, IEquatable<GlimpseWebZoneRecord>, IInvalidInput, IJsonReaderWriter, IKey, IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered {
        public GlimpseWebZoneRecord() {}
        /// <summary>
        /// Only the zone id, counter and five timings are copied here, so Parent, Url,
        /// HasInvalidInput and InvalidDataLabel keep their defaults in the copy.
        /// </summary>
        public GlimpseWebZoneRecord(GlimpseWebZoneRecord copyFrom) : base(copyFrom) {
            _zoneId = copyFrom._zoneId;
            _requestCounter = copyFrom._requestCounter;
            _dnsTimeMSec = copyFrom._dnsTimeMSec;
            _connectTimeMSec = copyFrom._connectTimeMSec;
            _sslTimeMSec = copyFrom._sslTimeMSec;
            _waitTimeMSec = copyFrom._waitTimeMSec;
            _loadTimeMSec = copyFrom._loadTimeMSec;
        }
        /// <summary>
        /// The zone id comes from the argument, not from the dictionary, because ReadDictionary
        /// never reads the "z" key.
        /// </summary>
        public GlimpseWebZoneRecord(IDictionary<string, JsonObject> dictionary, int zoneId) {
            _zoneId = zoneId;
            ReadDictionary(dictionary);
        }
        public GlimpseWebZoneRecord(int zoneId) {
            _zoneId = zoneId;
        }

        /// <summary>
        /// Forwards to the shared helper along with this class's CurrentVersionValue and
        /// RandomizeVersionKey.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Returned by the CurrentVersion override and used as the current version when
        /// randomizing.
        /// </summary>
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "GlimpseWebZoneRecord";

        /// <summary>
        /// Each key names one RandomizeParameter below, and Randomize passes the caller's
        /// dictionary together with the matching default parameter.
        /// </summary>
        public const string RandomizeVersionKey = "GlimpseWebZoneRecord.Version";
        public const string RandomizeDnsTimeMSecKey = "GlimpseWebZoneRecord.DnsTimeMSec";
        public const string RandomizeConnectTimeMSecKey = "GlimpseWebZoneRecord.ConnectTimeMSec";
        public const string RandomizeHasSslTimeMSecKey = "GlimpseWebZoneRecord.HasSslTimeMSec";
        public const string RandomizeLoadTimeMSecKey = "GlimpseWebZoneRecord.LoadTimeMec";
        public const string RandomizeProductIdKey = "GlimpseWebZoneRecord.ProductId";
        public const string RandomizeProductTypeKey = "GlimpseWebZoneRecord.ProductType";
        public const string RandomizeProviderIdKey = "GlimpseWebZoneRecord.ProviderId";
        public const string RandomizeRequestCounterKey = "GlimpseWebZoneRecord.RequestCounter";
        public const string RandomizeSslTimeMSecKey = "GlimpseWebZoneRecord.SslTimeMSec";
        public const string RandomizeWaitTimeMSecKey = "GlimpseWebZoneRecord.WaitTimeMSec";

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 1);
        private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(RandomizeDnsTimeMSecKey, 1, 2000);
        /// <summary>
        /// Any connect, DNS, SSL or load value at or below zero that Randomize draws is turned into
        /// null.
        /// </summary>
        private static readonly RandomizeParameter RandomizeConnectTimeMSec = new RandomizeParameter(RandomizeConnectTimeMSecKey, 0, 2000);
        private static readonly RandomizeParameter RandomizeHasSslTimeMSec = new RandomizeParameter(RandomizeHasSslTimeMSecKey, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeLoadTimeMSec = new RandomizeParameter(RandomizeLoadTimeMSecKey, 1, 2000);
        private static readonly RandomizeParameter RandomizeProductId = new RandomizeParameter(RandomizeProductIdKey, 1, 300);
        private static readonly RandomizeParameter RandomizeProductType = new RandomizeParameter(RandomizeProductTypeKey, 1, 10);
        private static readonly RandomizeParameter RandomizeProviderId = new RandomizeParameter(RandomizeProviderIdKey, 1, 200);
        private static readonly RandomizeParameter RandomizeRequestCounter = new RandomizeParameter(RandomizeRequestCounterKey, 1, 10);
        private static readonly RandomizeParameter RandomizeSslTimeMSec = new RandomizeParameter(RandomizeSslTimeMSecKey, 1, 2000);
        private static readonly RandomizeParameter RandomizeWaitTimeMSec = new RandomizeParameter(RandomizeWaitTimeMSecKey, 1, 2000);

        /// <summary>
        /// A null timing means no value was reported; Aggregate and ResponseTimeMSec skip nulls
        /// rather than treating them as an explicit zero.
        /// </summary>
        private int? _dnsTimeMSec;
        private int? _connectTimeMSec;
        /// <summary>
        /// The raw counter can be zero, which is what IsEmpty tests; the RequestCounter property
        /// raises it to one for averaging.
        /// </summary>
        private ushort _requestCounter;
        private int? _loadTimeMSec;
        private int? _sslTimeMSec;
        private int? _waitTimeMSec;
        private int _zoneId;
        /// <summary>
        /// Not serialized, compared or copied; it only feeds RegisteredDimensions and
        /// GetDimensionKey.
        /// </summary>
        private GlimpseDetailsRecord _parent;
        /// <summary>
        /// Not part of the binary or JSON forms and not reset by Clear.
        /// </summary>
        private string _url;

        public int? ConnectTimeMSec {
            get { return _connectTimeMSec; }
            set {
                _connectTimeMSec = value;
            }
        }
        public int? DnsTimeMSec {
            get { return _dnsTimeMSec; }
            set {
                _dnsTimeMSec = value;
            }
        }
        /// <summary>
        /// Connect time plus SSL time, with a missing part counted as zero, and null only when both
        /// are missing. Example: connect 120 and SSL 30 give 150; connect null and SSL 30 give 30.
        /// </summary>
        public int? FullConnectTimeMSec {
            get {
                int? value = null;
                if (_connectTimeMSec.HasValue)
                    value = _connectTimeMSec;
                if (_sslTimeMSec.HasValue)
                    value = value.GetValueOrDefault() + _sslTimeMSec.Value;
                return value;
            }
        }
        public int? LoadTimeMSec {
            get { return _loadTimeMSec; }
            set {
                _loadTimeMSec = value;
            }
        }
        /// <summary>
        /// Returns at least 1 so the average metrics never divide by zero. Example: a raw counter
        /// of 0 reads as 1, while IsEmpty still reports true.
        /// </summary>
        public ushort RequestCounter {
            get { return Math.Max((ushort)1, _requestCounter); }
            set {
                _requestCounter = value;
            }
        }
        /// <summary>
        /// Sums all five timings, counting each missing one as zero, so the result is never null.
        /// Connect and SSL are added separately here, not through FullConnectTimeMSec. Example: DNS
        /// 10, connect 100, wait 50, load 200 and no SSL give 360.
        /// </summary>
        public int ResponseTimeMSec {
            get {
                int value = 0;
                if (_dnsTimeMSec.HasValue)
                    value += _dnsTimeMSec.Value;
                if (_connectTimeMSec.HasValue)
                    value += _connectTimeMSec.Value;
                if (_waitTimeMSec.HasValue)
                    value += _waitTimeMSec.Value;
                if (_loadTimeMSec.HasValue)
                    value += _loadTimeMSec.Value;
                if (_sslTimeMSec.HasValue)
                    value += _sslTimeMSec.Value;
                return value;
            }
        }
        public int? SslTimeMSec {
            get { return _sslTimeMSec; }
            set {
                _sslTimeMSec = value;
            }
        }
        public int? WaitTimeMSec {
            get { return _waitTimeMSec; }
            set {
                _waitTimeMSec = value;
            }
        }

        public int ZoneId {
            get { return _zoneId; }
            set {
                _zoneId = value;
            }
        }

        public string Url {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        /// These keys are shared by the JSON Write and Read paths, so changing one changes what
        /// both produce and accept.
        /// </summary>
        public const string JsonKeyDnsTime = "dn";
        public const string JsonKeyConnectTime = "fc";
        public const string JsonKeyRequestCounter = "n";
        public const string JsonKeyLoadTime = "ld";
        public const string JsonKeySslTime = "ssl";
        public const string JsonKeyWaitTime = "wt";
        public const string JsonKeyZoneId = "z";

        public override byte CurrentVersion {
            get {
                return CurrentVersionValue;
            }
        }

        /// <summary>
        /// Reset by Clear; the validators in ReadDictionary are handed this record while they parse
        /// its values.
        /// </summary>
        public bool HasInvalidInput { get; set; }

        public string InvalidDataLabel { get; set; }

        public string LabelPrefix {
            get { return "web-zone"; }
        }

        /// <summary>
        /// The zone id, boxed, serves as this record's key.
        /// </summary>
        public object Key {
            get { return _zoneId; }
        }

        /// <summary>
        /// The zone id dimension comes first, followed by the parent's dimensions. With no parent,
        /// a default-constructed GlimpseDetailsRecord stands in, so its dimensions are still
        /// listed.
        /// </summary>
        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions {
            get {
                List<AvailableLightCustomReportNonDateKey> valueList = new List<AvailableLightCustomReportNonDateKey>();
                valueList.Add(AvailableLightCustomReportNonDateKey.WebZoneId);
                valueList.AddRange((_parent ?? new GlimpseDetailsRecord()).RegisteredDimensions);
                return valueList;
            }
        }

        /// <summary>
        /// Lists the same sixteen metric types that AggregateMeasurement and GetMetricValue handle;
        /// a metric added here also needs a case in both switches.
        /// </summary>
        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics {
            get {
                List<AvailablePartitionTestReportMetricType> valueList = new List<AvailablePartitionTestReportMetricType>();
                valueList.Add(AvailablePartitionTestReportMetricType.AverageTotalConnectTime);
                valueList.Add(AvailablePartitionTestReportMetricType.TotalConnectTime);
                valueList.Add(AvailablePartitionTestReportMetricType.AverageTotalDnsTime);
                valueList.Add(AvailablePartitionTestReportMetricType.TotalDnsTime);
                valueList.Add(AvailablePartitionTestReportMetricType.AverageTotalFullConnectTime);
                valueList.Add(AvailablePartitionTestReportMetricType.TotalFullConnectTime);
                valueList.Add(AvailablePartitionTestReportMetricType.RequestCount);
                valueList.Add(AvailablePartitionTestReportMetricType.RequestCounter);
                valueList.Add(AvailablePartitionTestReportMetricType.AverageTotalLoadTime);
                valueList.Add(AvailablePartitionTestReportMetricType.TotalLoadTime);
                valueList.Add(AvailablePartitionTestReportMetricType.AverageTotalSslTime);
                valueList.Add(AvailablePartitionTestReportMetricType.TotalSslTime);
                valueList.Add(AvailablePartitionTestReportMetricType.AverageTotalResponseTime);
                valueList.Add(AvailablePartitionTestReportMetricType.TotalResponseTime);
                valueList.Add(AvailablePartitionTestReportMetricType.AverageTotalWaitTime);
                valueList.Add(AvailablePartitionTestReportMetricType.TotalWaitTime);
                return valueList;
            }
        }

        /// <summary>
        /// Tests the raw field, because the RequestCounter property never returns zero.
        /// </summary>
        public bool IsEmpty {
            get {
                return _requestCounter == 0;
            }
        }

        public GlimpseDetailsRecord Parent { get => _parent; set => _parent = value; }

        /// <summary>
        /// Adds the counters, then folds each timing in only when the other record has it. A
        /// missing value here starts from zero, and a missing value there leaves this side
        /// unchanged. Example: this DNS null and other 40 give 40; this 10 and other null stay 10.
        /// Zone id and parent are left untouched and are not compared.
        /// </summary>
        public void Aggregate(GlimpseWebZoneRecord other) {
            _requestCounter += other._requestCounter;
            if (other._dnsTimeMSec.HasValue) _dnsTimeMSec = _dnsTimeMSec.GetValueOrDefault() + other._dnsTimeMSec.Value;
            if (other._connectTimeMSec.HasValue) _connectTimeMSec = _connectTimeMSec.GetValueOrDefault() + other._connectTimeMSec.Value;
            if (other._sslTimeMSec.HasValue) _sslTimeMSec = _sslTimeMSec.GetValueOrDefault() + other._sslTimeMSec.Value;
            if (other._waitTimeMSec.HasValue) _waitTimeMSec = _waitTimeMSec.GetValueOrDefault() + other._waitTimeMSec.Value;
            if (other._loadTimeMSec.HasValue) _loadTimeMSec = _loadTimeMSec.GetValueOrDefault() + other._loadTimeMSec.Value;
        }

        /// <summary>
        /// Orders by the raw request counter alone.
        /// </summary>
        public int CompareTo(GlimpseWebZoneRecord other) {
            return _requestCounter.CompareTo(other._requestCounter);
        }

        /// <summary>
        /// Writes the base fields first, then the zone id as a 32-bit int, the counter as 16 bits,
        /// the five nullable timings in DNS, connect, SSL, wait, load order, and an end-of-record
        /// marker. The binary Read must consume exactly this sequence.
        /// </summary>
        public override void Write(BinaryWriter writer) {
            base.Write(writer);
            writer.Write(_zoneId);
            writer.Write(_requestCounter);
            BinaryFileUtility.WriteNullable(writer, _dnsTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _connectTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _sslTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _waitTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _loadTimeMSec);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }
        /// <summary>
        /// Always writes the zone id. The counter is written only when above zero and each timing
        /// only when present, so an absent key on read means zero or null.
        /// </summary>
        public void Write(out JsonObject writer) {
            IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
            dictionary[JsonKeyZoneId] = new JsonObject(_zoneId);
            if (_requestCounter > 0) dictionary[JsonKeyRequestCounter] = new JsonObject(_requestCounter);
            if (_dnsTimeMSec.HasValue) dictionary[JsonKeyDnsTime] = new JsonObject(_dnsTimeMSec.Value);
            if (_connectTimeMSec.HasValue) dictionary[JsonKeyConnectTime] = new JsonObject(_connectTimeMSec.Value);
            if (_sslTimeMSec.HasValue) dictionary[JsonKeySslTime] = new JsonObject(_sslTimeMSec.Value);
            if (_waitTimeMSec.HasValue) dictionary[JsonKeyWaitTime] = new JsonObject(_waitTimeMSec.Value);
            if (_loadTimeMSec.HasValue) dictionary[JsonKeyLoadTime] = new JsonObject(_loadTimeMSec.Value);
            writer = new JsonObject(dictionary);
        }

        /// <summary>
        /// Mirrors the binary Write field for field. Reordering either side without the other
        /// misaligns every field that follows.
        /// </summary>
        public override void Read(BinaryReader reader) {
            base.Read(reader);
            _zoneId = reader.ReadInt32();
            _requestCounter = reader.ReadUInt16();
            BinaryFileUtility.ReadNullable(reader, out _dnsTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _connectTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _sslTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _waitTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _loadTimeMSec);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }
        /// <summary>
        /// Overwrites the zone id only when "z" is present, then reads the remaining keys. Nothing
        /// is cleared first, so any key missing from the input keeps this record's previous value.
        /// </summary>
        public void Read(JsonObject reader) {
            IDictionary<string, JsonObject> dictionary = reader.DictionaryObject;
            if (dictionary.TryGetValue(JsonKeyZoneId, out JsonObject value))
                _zoneId = (int)value.IntegerObject;
            ReadDictionary(dictionary);
        }

        /// <summary>
        /// The counter must be read first because the validated count, taken through RequestCounter
        /// and therefore at least 1, is passed to every timing validator. Example: with no "n" key
        /// on a fresh record the count is 1.
        /// </summary>
        private void ReadDictionary(IDictionary<string, JsonObject> dictionary) {
            if (dictionary.TryGetValue(JsonKeyRequestCounter, out JsonObject value))
                _requestCounter = GlimpseDetailsRecord.ValidateUShort(value, "request-counter", this);
            int count = RequestCounter;
            if (dictionary.TryGetValue(JsonKeyDnsTime, out value))
                _dnsTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(value, "dns", this, count);
            if (dictionary.TryGetValue(JsonKeyConnectTime, out value))
                _connectTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(value, "connect", this, count);
            if (dictionary.TryGetValue(JsonKeySslTime, out value))
                _sslTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(value, JsonKeySslTime, this, count);
            if (dictionary.TryGetValue(JsonKeyWaitTime, out value))
                _waitTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(value, "wait", this, count);
            if (dictionary.TryGetValue(JsonKeyLoadTime, out value))
                _loadTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(value, "load", this, count);
        }

        /// <summary>
        /// Clears the record before drawing new values. The zone id is drawn with the ProductId
        /// parameter, and SSL time is drawn only when the boolean draw succeeds, so it otherwise
        /// stays null from Clear. Version is set after Clear.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            Clear();
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _zoneId = RandomizeUtility.RandomInt(parameters, RandomizeProductId);
            _requestCounter = RandomizeUtility.RandomUShort(parameters, RandomizeRequestCounter);
            _connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
            if (_connectTimeMSec.Value <= 0) _connectTimeMSec = null;
            _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
            if (_dnsTimeMSec.Value <= 0) _dnsTimeMSec = null;
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasSslTimeMSec)) {
                _sslTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSslTimeMSec);
                if (_sslTimeMSec.Value <= 0) _sslTimeMSec = null;
            }
            _loadTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeLoadTimeMSec);
            if (_loadTimeMSec.Value <= 0) _loadTimeMSec = null;
            _waitTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeWaitTimeMSec);
        }

        /// <summary>
        /// Resets the invalid-input flag and every serialized field. InvalidDataLabel, Parent and
        /// Url are left as they were.
        /// </summary>
        private void Clear() {
            HasInvalidInput = false;
            _zoneId = 0;
            _requestCounter = 0;
            _dnsTimeMSec = null;
            _connectTimeMSec = null;
            _sslTimeMSec = null;
            _waitTimeMSec = null;
            _loadTimeMSec = null;
        }

        /// <summary>
        /// Combines the base comparison with the zone id and the five nullable timings through
        /// ObjectUtility.Equals. The request counter is not part of equality.
        /// </summary>
        public bool Equals(GlimpseWebZoneRecord other) {
            return base.Equals(other)
            && _zoneId.Equals(other._zoneId)
            && ObjectUtility.Equals(_dnsTimeMSec, other._dnsTimeMSec)
            && ObjectUtility.Equals(_connectTimeMSec, other._connectTimeMSec)
            && ObjectUtility.Equals(_sslTimeMSec, other._sslTimeMSec)
            && ObjectUtility.Equals(_waitTimeMSec, other._waitTimeMSec)
            && ObjectUtility.Equals(_loadTimeMSec, other._loadTimeMSec);
        }
        /// <summary>
        /// Opens the table and emits a header row whose column order must match the cells written
        /// by GetMonitorContent, which adds one row per call.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format) {
            HtmlWriter writer = new HtmlWriter();
            writer.Table().Tr()
                .Th("Zone-Id")
                .Th("Request-Counter")
                .Th("Dns<br/>Time (msec)")
                .Th("Connect<br/>Time (msec)")
                .Th("SSL<br/>Time (msec)")
                .Th("Wait<br/>Time (msec)")
                .Th("Load<br/>Time (msec)")
                .TrEnd();
            return writer.ToString();
        }

        /// <summary>
        /// Shows the raw counter, so an empty record displays 0 here even though RequestCounter
        /// would report 1.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format) {
            HtmlWriter writer = new HtmlWriter();
            writer.Tr()
                .Td(_zoneId)
                .Td(_requestCounter)
                .Td(_dnsTimeMSec)
                .Td(_connectTimeMSec)
                .Td(_sslTimeMSec)
                .Td(_waitTimeMSec)
                .Td(_loadTimeMSec)
                .TrEnd();
            return writer.ToString();
        }

        /// <summary>
        /// Built through the copy constructor, so Parent, Url and the invalid-input properties are
        /// not carried over.
        /// </summary>
        public object Clone() {
            GlimpseWebZoneRecord copy = new GlimpseWebZoneRecord(this);
            return copy;
        }

        /// <summary>
        /// Average metrics divide a total by RequestCounter, and a nullable timing that is missing
        /// gives a null average that is still handed to the helper. Example: connect 300 over a
        /// counter of 3 gives 100. RequestCount adds one per record regardless of the counter,
        /// while RequestCounter adds the raw counter. Unlisted metric types return false.
        /// </summary>
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData) {
            bool added = false;
            switch (metricType) {
                case AvailablePartitionTestReportMetricType.AverageTotalConnectTime:
                    added = GlimpseDetailsRecord.AggregateMeasurement(measurement, ((double?)_connectTimeMSec) / RequestCounter, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TotalConnectTime:
                    added = GlimpseDetailsRecord.AggregateMeasurement(measurement, _connectTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.AverageTotalDnsTime:
                    added = GlimpseDetailsRecord.AggregateMeasurement(measurement, ((double?)_dnsTimeMSec) / RequestCounter, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TotalDnsTime:
                    added = GlimpseDetailsRecord.AggregateMeasurement(measurement, _dnsTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.AverageTotalFullConnectTime:
                    added = GlimpseDetailsRecord.AggregateMeasurement(measurement, ((double?)FullConnectTimeMSec) / RequestCounter, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TotalFullConnectTime:
                    added = GlimpseDetailsRecord.AggregateMeasurement(measurement, FullConnectTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RequestCount:
                    added = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, true, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RequestCounter:
                    added = GlimpseDetailsRecord.AggregateMeasurement(measurement, _requestCounter, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.AverageTotalLoadTime:
                    added = GlimpseDetailsRecord.AggregateMeasurement(measurement, ((double?)_loadTimeMSec) / RequestCounter, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TotalLoadTime:
                    added = GlimpseDetailsRecord.AggregateMeasurement(measurement, _loadTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.AverageTotalSslTime:
                    added = GlimpseDetailsRecord.AggregateMeasurement(measurement, ((double?)_sslTimeMSec) / RequestCounter, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TotalSslTime:
                    added = GlimpseDetailsRecord.AggregateMeasurement(measurement, _sslTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.AverageTotalResponseTime:
                    added = GlimpseDetailsRecord.AggregateMeasurement(measurement, ((double)ResponseTimeMSec) / RequestCounter, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TotalResponseTime:
                    added = GlimpseDetailsRecord.AggregateMeasurement(measurement, ResponseTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.AverageTotalWaitTime:
                    added = GlimpseDetailsRecord.AggregateMeasurement(measurement, ((double?)_waitTimeMSec) / RequestCounter, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.TotalWaitTime:
                    added = GlimpseDetailsRecord.AggregateMeasurement(measurement, _waitTimeMSec, helperData);
                    break;
            }
            return added;
        }
        /// <summary>
        /// Produces the same values that AggregateMeasurement feeds to the helper, but returns them
        /// directly. RequestCount yields 1 per record, response time is never null, and unlisted
        /// metric types yield null.
        /// </summary>
        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData) {
            double? value = null;
            switch (metricType) {
                case AvailablePartitionTestReportMetricType.AverageTotalConnectTime:
                    value = ((double?)_connectTimeMSec) / RequestCounter;
                    break;
                case AvailablePartitionTestReportMetricType.TotalConnectTime:
                    value = _connectTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.AverageTotalDnsTime:
                    value = ((double?)_dnsTimeMSec) / RequestCounter;
                    break;
                case AvailablePartitionTestReportMetricType.TotalDnsTime:
                    value = _dnsTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.AverageTotalFullConnectTime:
                    value = ((double?)FullConnectTimeMSec) / RequestCounter;
                    break;
                case AvailablePartitionTestReportMetricType.TotalFullConnectTime:
                    value = FullConnectTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.RequestCount:
                    value = 1;
                    break;
                case AvailablePartitionTestReportMetricType.RequestCounter:
                    value = _requestCounter;
                    break;
                case AvailablePartitionTestReportMetricType.AverageTotalLoadTime:
                    value = ((double?)_loadTimeMSec) / RequestCounter;
                    break;
                case AvailablePartitionTestReportMetricType.TotalLoadTime:
                    value = _loadTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.AverageTotalSslTime:
                    value = ((double?)_sslTimeMSec) / RequestCounter;
                    break;
                case AvailablePartitionTestReportMetricType.TotalSslTime:
                    value = _sslTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.AverageTotalResponseTime:
                    value = ((double)ResponseTimeMSec) / RequestCounter;
                    break;
                case AvailablePartitionTestReportMetricType.TotalResponseTime:
                    value = ResponseTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.AverageTotalWaitTime:
                    value = ((double?)_waitTimeMSec) / RequestCounter;
                    break;
                case AvailablePartitionTestReportMetricType.TotalWaitTime:
                    value = _waitTimeMSec;
                    break;
            }
            return value;
        }

        /// <summary>
        /// Answers the zone-id dimension itself and hands every other filter type to the parent's
        /// web record. The result is null when there is no parent or the parent has no web record.
        /// </summary>
        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject) {
            object value = null;
            switch (filter.FilterType) {
                case AvailableLightCustomReportNonDateKey.WebZoneId:
                    value = _zoneId;
                    break;
                default:
                    value = _parent?.WebRecord?.GetDimensionKey(filter, delGenerateObject);
                    break;
            }
            return value;
        }
    }
}
