/*
 * Holds the request count and the DNS, connect, SSL, wait and load times of one web zone, and
 * turns them into report metrics and dimension keys. Values come in from a JSON dictionary through
 * ReadDictionary, are stored and restored by the binary Write and Read pair, and are summed across
 * records by Aggregate. AggregateMeasurement and GetMetricValue then read the summed times in two
 * ways: each "Web" metric divides a total by RequestCounter to get a per-request average, and each
 * "Dev" metric uses the raw total. Dimensions and keys that are not the zone's own are taken from
 * the optional parent GlimpseDetailsRecord.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// Glimpse web zone DTO
    /// </summary>
    public class GlimpseWebZoneRecord : BaseVersionedData, ICloneable, IComparable<GlimpseWebZoneRecord>, IEquatable<GlimpseWebZoneRecord>,
        IInvalidInput, IJsonReaderWriter, IJsonReader, IJsonWriter, IKey, IRandomize,
        IReportAggregationData, IReportDimensionData, IReportDimensionRegistered
    {
        #region constants

        /// <summary>
        /// Randomize uses this as the fixed value of RandomizeVersion. GetVersionParameters also
        /// passes it to the shared version helper, and CurrentVersion returns it.
        /// </summary>
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "GlimpseWebZoneRecord";

        /// <summary>
        /// glimpse web version
        /// </summary>
        public const string RandomizeVersionKey = "GlimpseWebZoneRecord.Version";

        /// <summary>
        /// glimpse web dns-time keys
        /// </summary>
        public const string RandomizeDnsTimeMSecKey = "GlimpseWebZoneRecord.DnsTimeMSec";

        /// <summary>
        /// glimpse web connect-time keys
        /// </summary>
        public const string RandomizeConnectTimeMSecKey = "GlimpseWebZoneRecord.ConnectTimeMSec";

        /// <summary>
        /// glimpse web has-ssl-time keys
        /// </summary>
        public const string RandomizeHasSslTimeMSecKey = "GlimpseWebZoneRecord.HasSslTimeMSec";

        /// <summary>
        /// glimpse web load-time keys
        /// </summary>
        public const string RandomizeLoadTimeMSecKey = "GlimpseWebZoneRecord.LoadTimeMec";

        /// <summary>
        /// glimpse web product-id keys
        /// </summary>
        public const string RandomizeProductIdKey = "GlimpseWebZoneRecord.ProductId";

        /// <summary>
        /// glimpse web product-type keys
        /// </summary>
        public const string RandomizeProductTypeKey = "GlimpseWebZoneRecord.ProductType";

        /// <summary>
        /// glimpse web provider-id keys
        /// </summary>
        public const string RandomizeProviderIdKey = "GlimpseWebZoneRecord.ProviderId";

        /// <summary>
        /// glimpse web request-counter keys
        /// </summary>
        public const string RandomizeRequestCounterKey = "GlimpseWebZoneRecord.RequestCounter";

        /// <summary>
        /// glimpse web ssl-time keys
        /// </summary>
        public const string RandomizeSslTimeMSecKey = "GlimpseWebZoneRecord.SslTimeMSec";

        /// <summary>
        /// glimpse web wait-time keys
        /// </summary>
        public const string RandomizeWaitTimeMSecKey = "GlimpseWebZoneRecord.WaitTimeMSec";

        /// <summary>
        /// The JSON keys are shared by Write(out JsonObject) and ReadDictionary. Renaming one
        /// changes the stored format and stops existing JSON from reading back into that field.
        /// </summary>
        public const string JsonKeyDnsTime = "dn";

        public const string JsonKeyConnectTime = "fc";

        public const string JsonKeyRequestCounter = "n";

        public const string JsonKeyLoadTime = "ld";

        public const string JsonKeySslTime = "ssl";

        public const string JsonKeyWaitTime = "wt";

        /// <summary>
        /// Only Read(JsonObject) reads the zone key. ReadDictionary skips it, so the dictionary
        /// constructor takes the zone id as a separate argument.
        /// </summary>
        public const string JsonKeyZoneId = "z";

        #endregion

        #region fields

        /// <summary>
        /// The version parameter is built from CurrentVersionValue alone, unlike the timing
        /// parameters, which take two numbers.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (long) CurrentVersionValue);
        /// <summary>
        /// Randomize replaces any drawn DNS, connect, SSL or load time of zero or less with null.
        /// It applies no such check to the wait time.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(RandomizeDnsTimeMSecKey, 1L, 2000L);
        private static readonly RandomizeParameter RandomizeConnectTimeMSec = new RandomizeParameter(RandomizeConnectTimeMSecKey, 0L, 2000L);
        /// <summary>
        /// Randomize passes this to RandomBoolean to decide whether an SSL time is drawn at all.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasSslTimeMSec = new RandomizeParameter(RandomizeHasSslTimeMSecKey, 0L, 0L, 0L, 1L);
        private static readonly RandomizeParameter RandomizeLoadTimeMSec = new RandomizeParameter(RandomizeLoadTimeMSecKey, 1L, 2000L);
        /// <summary>
        /// Randomize draws _zoneId from this product-id parameter. The class defines no zone-id
        /// parameter of its own.
        /// </summary>
        private static readonly RandomizeParameter RandomizeProductId = new RandomizeParameter(RandomizeProductIdKey, 1L, 300L);
        private static readonly RandomizeParameter RandomizeProductType = new RandomizeParameter(RandomizeProductTypeKey, 1L, 10L);
        private static readonly RandomizeParameter RandomizeProviderId = new RandomizeParameter(RandomizeProviderIdKey, 1L, 200L);
        /// <summary>
        /// Randomize draws _requestCounter from this parameter.
        /// </summary>
        private static readonly RandomizeParameter RandomizeRequestCounter = new RandomizeParameter(RandomizeRequestCounterKey, 1L, 10L);
        private static readonly RandomizeParameter RandomizeSslTimeMSec = new RandomizeParameter(RandomizeSslTimeMSecKey, 1L, 2000L);
        private static readonly RandomizeParameter RandomizeWaitTimeMSec = new RandomizeParameter(RandomizeWaitTimeMSecKey, 1L, 2000L);

        /// <summary>
        /// Each timing is a nullable millisecond total, where null means the value was not
        /// reported. Aggregate, ResponseTimeMSec and FullConnectTimeMSec all treat a null as adding
        /// nothing.
        /// </summary>
        private int? _dnsTimeMSec;

        private int? _connectTimeMSec;

        /// <summary>
        /// The raw request count. A value of 0 marks the record as empty (IsEmpty), omits "n" from
        /// the JSON output, and still shows as 0 in the DevGets metric. The RequestCounter property
        /// clamps it to at least 1.
        /// </summary>
        private ushort _requestCounter;

        private int? _loadTimeMSec;

        private int? _sslTimeMSec;

        private int? _waitTimeMSec;

        /// <summary>
        /// The zone id is the dimension value returned by Key and by the WebZone branch of
        /// GetDimensionKey.
        /// </summary>
        private int _zoneId;

        /// <summary>
        /// The copy constructor does not copy the parent, and neither binary nor JSON serialization
        /// writes it. A caller must set it through Parent before RegisteredDimensions or
        /// GetDimensionKey can draw on the parent's data.
        /// </summary>
        private GlimpseDetailsRecord _parent;

        /// <summary>
        /// The URL exists only in memory. Write, Read, the copy constructor and Equals all leave it
        /// out.
        /// </summary>
        private string _url;

        #endregion

        #region properties

        public int? ConnectTimeMSec
        {
            get { return _connectTimeMSec; }
            set { _connectTimeMSec = value; }
        }

        public int? DnsTimeMSec
        {
            get { return _dnsTimeMSec; }
            set { _dnsTimeMSec = value; }
        }

        /// <summary>
        /// Adds the SSL time to the connect time, treating a missing part as 0, and returns null
        /// only when both parts are null. For example, connect null with SSL 40 gives 40, and
        /// connect 100 with SSL 40 gives 140.
        /// </summary>
        public int? FullConnectTimeMSec
        {
            get
            {
                int? value = null;
                if (_connectTimeMSec.HasValue)
                    value = _connectTimeMSec.Value;
                if (_sslTimeMSec.HasValue)
                    value = (value ?? 0) + _sslTimeMSec.Value;
                return value;
            }
        }

        public int? LoadTimeMSec
        {
            get { return _loadTimeMSec; }
            set { _loadTimeMSec = value; }
        }

        /// <summary>
        /// Clamping to 1 lets every "Web" average divide by this value without a zero check. For
        /// example, a raw count of 0 with a connect total of 300 gives an average of 300 instead of
        /// a division by zero.
        /// </summary>
        public ushort RequestCounter
        {
            get { return Math.Max((ushort) 1, _requestCounter); }
            set { _requestCounter = value; }
        }

        /// <summary>
        /// Sums all five timings, counting each null as 0, so the result is never null. SSL is
        /// added on its own and is not taken through FullConnectTimeMSec. For example, DNS 10,
        /// connect 20, SSL null, wait 30 and load 40 give 100.
        /// </summary>
        public int ResponseTimeMSec
        {
            get
            {
                var value = 0;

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

        public int? SslTimeMSec
        {
            get { return _sslTimeMSec; }
            set { _sslTimeMSec = value; }
        }

        public int? WaitTimeMSec
        {
            get { return _waitTimeMSec; }
            set { _waitTimeMSec = value; }
        }

        public int ZoneId
        {
            get { return _zoneId; }
            set { _zoneId = value; }
        }

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        #endregion

        #region IMeasurementData properties

        public override byte CurrentVersion { get { return CurrentVersionValue; } }

        #endregion

        #region IInvalidInput properties

        /// <summary>
        /// Clear resets this to false when Randomize starts.
        /// </summary>
        public bool HasInvalidInput { get; set; }
        public string InvalidDataLabel { get; set; }

        #endregion

        #region IReportDimensionData properties

        public string LabelPrefix { get { return "web-zone"; } }

        /// <summary>
        /// Boxes _zoneId, the same value that GetDimensionKey returns for the WebZone filter.
        /// </summary>
        public object Key { get { return _zoneId; } }

        #endregion

        #region IReportDimensionRegistered

        /// <summary>
        /// Builds a new list on each call, with WebZone first and the parent's dimensions after it.
        /// When no parent is set, a freshly constructed GlimpseDetailsRecord supplies the
        /// dimensions, so the getter does not dereference null.
        /// </summary>
        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                var dimensions = new List<AvailableLightCustomReportNonDateKey>();
                dimensions.Add(AvailableLightCustomReportNonDateKey.WebZone);
                dimensions.AddRange((_parent ?? new GlimpseDetailsRecord()).RegisteredDimensions);
                return dimensions;
            }
        }

        /// <summary>
        /// Lists eight quantities, each as a Web and a Dev pair, for sixteen metrics. Each one has
        /// a case in both AggregateMeasurement and GetMetricValue, so a metric added here needs a
        /// case in both switches.
        /// </summary>
        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                var metrics = new List<AvailablePartitionTestReportMetricType>();
                metrics.Add(AvailablePartitionTestReportMetricType.RealUserGlimpseWebConnectTime);
                metrics.Add(AvailablePartitionTestReportMetricType.RealUserGlimpseDevConnectTime);
                metrics.Add(AvailablePartitionTestReportMetricType.RealUserGlimpseWebDnsTime);
                metrics.Add(AvailablePartitionTestReportMetricType.RealUserGlimpseDevDnsTime);
                metrics.Add(AvailablePartitionTestReportMetricType.RealUserGlimpseWebFullConnectTime);
                metrics.Add(AvailablePartitionTestReportMetricType.RealUserGlimpseDevFullConnectTime);
                metrics.Add(AvailablePartitionTestReportMetricType.RealUserGlimpseWebGets);
                metrics.Add(AvailablePartitionTestReportMetricType.RealUserGlimpseDevGets);
                metrics.Add(AvailablePartitionTestReportMetricType.RealUserGlimpseWebLoadTime);
                metrics.Add(AvailablePartitionTestReportMetricType.RealUserGlimpseDevLoadTime);
                metrics.Add(AvailablePartitionTestReportMetricType.RealUserGlimpseWebSslTime);
                metrics.Add(AvailablePartitionTestReportMetricType.RealUserGlimpseDevSslTime);
                metrics.Add(AvailablePartitionTestReportMetricType.RealUserGlimpseWebTime);
                metrics.Add(AvailablePartitionTestReportMetricType.RealUserGlimpseDevTime);
                metrics.Add(AvailablePartitionTestReportMetricType.RealUserGlimpseWebWaitTime);
                metrics.Add(AvailablePartitionTestReportMetricType.RealUserGlimpseDevWaitTime);
                return metrics;
            }
        }

        /// <summary>
        /// Tests the raw field rather than the clamped RequestCounter property, which never returns
        /// 0.
        /// </summary>
        public bool IsEmpty { get { return (_requestCounter == 0); } }

        #endregion

        public GlimpseDetailsRecord Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        #region construction

        public GlimpseWebZoneRecord()
        {
            // Do nothing
        }

        /// <summary>
        /// Copies the base state, the zone id, the request count and the five timings. The copy
        /// gets no parent, no URL and no invalid-input flag or label. Clone relies on this
        /// constructor.
        /// </summary>
        public GlimpseWebZoneRecord(GlimpseWebZoneRecord copyFrom)
            : base(copyFrom)
        {
            _zoneId = copyFrom._zoneId;
            _requestCounter = copyFrom._requestCounter;
            _dnsTimeMSec = copyFrom._dnsTimeMSec;
            _connectTimeMSec = copyFrom._connectTimeMSec;
            _sslTimeMSec = copyFrom._sslTimeMSec;
            _waitTimeMSec = copyFrom._waitTimeMSec;
            _loadTimeMSec = copyFrom._loadTimeMSec;
        }

        /// <summary>
        /// Sets the zone id first because ReadDictionary never reads "z". It then fills the count
        /// and the timings from the dictionary.
        /// </summary>
        public GlimpseWebZoneRecord(IDictionary<string, JsonObject> dictionary, int zoneId)
        {
            _zoneId = zoneId;
            ReadDictionary(dictionary);
        }

        public GlimpseWebZoneRecord(int zoneId)
        {
            _zoneId = zoneId;
        }

        #endregion

        #region static service

        /// <summary>
        /// Delegates to RandomizeUtility, passing this type's CurrentVersionValue and
        /// RandomizeVersionKey along with the requested version and parameters.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion 

        #region IAggregatableData service

        /// <summary>
        /// Adds the other record's count and timings into this one. A null timing in the other
        /// record leaves this record's value unchanged. A null here becomes the other record's
        /// value, so this DNS null plus other DNS 30 gives 30, while 20 plus null stays 20. The
        /// ushort count wraps if the sum passes 65535. _zoneId, _parent and _url are left as they
        /// are.
        /// </summary>
        public void Aggregate(GlimpseWebZoneRecord other)
        {
            _requestCounter += other._requestCounter;
            if (other._dnsTimeMSec != null)
                _dnsTimeMSec = (_dnsTimeMSec ?? 0) + other._dnsTimeMSec.Value;
            if (other._connectTimeMSec != null)
                _connectTimeMSec = (_connectTimeMSec ?? 0) + other._connectTimeMSec.Value;
            if (other._sslTimeMSec != null)
                _sslTimeMSec = (_sslTimeMSec ?? 0) + other._sslTimeMSec.Value;
            if (other._waitTimeMSec != null)
                _waitTimeMSec = (_waitTimeMSec ?? 0) + other._waitTimeMSec.Value;
            if (other._loadTimeMSec != null)
                _loadTimeMSec = (_loadTimeMSec ?? 0) + other._loadTimeMSec.Value;
        }

        #endregion

        #region IComparable

        /// <summary>
        /// Orders records by the raw request count alone. Equals, by contrast, does not look at the
        /// count.
        /// </summary>
        public int CompareTo(GlimpseWebZoneRecord other)
        {
            return _requestCounter.CompareTo(other._requestCounter);
        }

        #endregion

        #region IBinaryReaderWriter service

        /// <summary>
        /// The binary layout is the base data, then the zone id as Int32, the count as UInt16, and
        /// the nullable timings in the order DNS, connect, SSL, wait, load, followed by an
        /// end-of-record marker. Read must consume the fields in exactly this order.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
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
        /// Always writes the zone id. It writes the count only when it is above 0 and each timing
        /// only when it has a value, so null timings stay absent rather than becoming 0. Every
        /// value is widened to long.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            var dictionary = new Dictionary<string, JsonObject>();
            dictionary[JsonKeyZoneId] = new JsonObject((long) _zoneId);
            if (_requestCounter > 0)
                dictionary[JsonKeyRequestCounter] = new JsonObject((long) _requestCounter);
            if (_dnsTimeMSec.HasValue)
                dictionary[JsonKeyDnsTime] = new JsonObject((long) _dnsTimeMSec.Value);
            if (_connectTimeMSec.HasValue)
                dictionary[JsonKeyConnectTime] = new JsonObject((long) _connectTimeMSec.Value);
            if (_sslTimeMSec.HasValue)
                dictionary[JsonKeySslTime] = new JsonObject((long) _sslTimeMSec.Value);
            if (_waitTimeMSec.HasValue)
                dictionary[JsonKeyWaitTime] = new JsonObject((long) _waitTimeMSec.Value);
            if (_loadTimeMSec.HasValue)
                dictionary[JsonKeyLoadTime] = new JsonObject((long) _loadTimeMSec.Value);
            writer = new JsonObject(dictionary);
        }

        /// <summary>
        /// Mirrors Write field for field. Changing the order or a type on either side misaligns
        /// every field that follows.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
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
        /// Overwrites the zone id only when "z" is present; otherwise the current id is kept. It
        /// then reads the rest through ReadDictionary.
        /// </summary>
        public void Read(JsonObject reader)
        {
            var dictionary = reader.DictionaryObject;

            // key
            JsonObject subObject;
            if (dictionary.TryGetValue(JsonKeyZoneId, out subObject))
                _zoneId = (int) subObject.IntegerObject;
            ReadDictionary(dictionary);
        }

        /// <summary>
        /// Absent keys leave the matching fields untouched rather than clearing them. Each present
        /// value goes through a GlimpseDetailsRecord validator that receives this record and a
        /// label.
        /// </summary>
        private void ReadDictionary(IDictionary<string, JsonObject> dictionary)
        {
            // data
            JsonObject subObject;
            if (dictionary.TryGetValue(JsonKeyRequestCounter, out subObject))
                _requestCounter = GlimpseDetailsRecord.ValidateUShort(subObject, "request-counter", this);
            // Reads the count before any timing because each timing validator receives it. The
            // clamped property is used, so the validators get 1 when "n" is missing or 0.
            int counter = RequestCounter;
            if (dictionary.TryGetValue(JsonKeyDnsTime, out subObject))
                _dnsTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(subObject, "dns", this, counter);
            if (dictionary.TryGetValue(JsonKeyConnectTime, out subObject))
                _connectTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(subObject, "connect", this, counter);
            if (dictionary.TryGetValue(JsonKeySslTime, out subObject))
                _sslTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(subObject, JsonKeySslTime, this, counter);
            if (dictionary.TryGetValue(JsonKeyWaitTime, out subObject))
                _waitTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(subObject, "wait", this, counter);
            if (dictionary.TryGetValue(JsonKeyLoadTime, out subObject))
                _loadTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullableByAverage(subObject, "load", this, counter);
        }

        #endregion

        #region IRandomize members

        /// <summary>
        /// Clears the record first, so any field that is not drawn, such as the SSL time when the
        /// coin flip fails, ends up null and HasInvalidInput ends up false. The version, zone id
        /// and count are then drawn, followed by the timings.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _zoneId = RandomizeUtility.RandomInt(parameters, RandomizeProductId);
            _requestCounter = RandomizeUtility.RandomUShort(parameters, RandomizeRequestCounter);
            _connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
            if (0 >= _connectTimeMSec.Value)
                _connectTimeMSec = null;
            _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
            if (0 >= _dnsTimeMSec.Value)
                _dnsTimeMSec = null;
            // The SSL time is drawn only when the boolean is true. Otherwise it stays null from
            // Clear.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasSslTimeMSec))
            {
                _sslTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSslTimeMSec);
                if (0 >= _sslTimeMSec.Value)
                    _sslTimeMSec = null;
            }
            _loadTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeLoadTimeMSec);
            if (0 >= _loadTimeMSec.Value)
                _loadTimeMSec = null;
            // Unlike the other timings, the wait time keeps its drawn value even when that value
            // is zero or less.
            _waitTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeWaitTimeMSec);
        }

        /// <summary>
        /// Resets the flag, the zone id, the count and all timings. Version, Parent, Url and
        /// InvalidDataLabel are not touched.
        /// </summary>
        private void Clear()
        {
            HasInvalidInput = false;
            _zoneId = 0;
            _requestCounter = 0;
            _dnsTimeMSec = null;
            _connectTimeMSec = null;
            _sslTimeMSec = null;
            _waitTimeMSec = null;
            _loadTimeMSec = null;
        }

        #endregion

        #region IEquatable

        /// <summary>
        /// Compares the base data, the zone id and the five timings. The request count, parent, URL
        /// and invalid-input state play no part in equality.
        /// </summary>
        public bool Equals(GlimpseWebZoneRecord other)
        {
            return base.Equals(other) && _zoneId.Equals(other._zoneId) && _dnsTimeMSec.Equals(other._dnsTimeMSec) && _connectTimeMSec.Equals(other._connectTimeMSec) &&
                   _sslTimeMSec.Equals(other._sslTimeMSec) && _waitTimeMSec.Equals(other._waitTimeMSec) && _loadTimeMSec.Equals(other._loadTimeMSec);
        }

        #endregion

        #region IMonitored service
        
        /// <summary>
        /// Writes seven column headings. Their order must match the cells that GetMonitorContent
        /// writes.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var htmlWriter = new HtmlWriter();
            htmlWriter.Table().Tr().Th("Zone-Id").Th("Request-Counter")
                .Th("Dns<br/>Time (msec)").Th("Connect<br/>Time (msec)")
                .Th("SSL<br/>Time (msec)").Th("Wait<br/>Time (msec)")
                .Th("Load<br/>Time (msec)")
                .TrEnd();
            return htmlWriter.ToString();
        }

        /// <summary>
        /// Writes one row using the raw fields, in the header's column order. A change to one
        /// method needs the same change in the other.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var htmlWriter = new HtmlWriter();
            htmlWriter.Tr().Td(_zoneId).Td(_requestCounter)
                .Td(_dnsTimeMSec).Td(_connectTimeMSec)
                .Td(_sslTimeMSec).Td(_waitTimeMSec).Td(_loadTimeMSec)
                .TrEnd();
            return htmlWriter.ToString();
        }

        #endregion

        #region IReportAggregationData service

        public object Clone()
        {
            return new GlimpseWebZoneRecord(this);
        }

        /// <summary>
        /// "Web" cases divide a total by the clamped RequestCounter. For example, connect 300 over
        /// a count of 3 gives 100.0. "Dev" cases pass the total unchanged. A null timing stays null
        /// through the lifted double? division. A metric type that is not listed leaves the result
        /// false.
        /// </summary>
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            var success = false;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.RealUserGlimpseWebConnectTime:
                {
                    // Lifted division: when _connectTimeMSec is null, averageValue stays null
                    // after the division below.
                    double? averageValue = _connectTimeMSec;
                    double divisor = RequestCounter;
                    averageValue /= divisor;
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, averageValue, helperData);
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseDevConnectTime:
                {
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, _connectTimeMSec, helperData);
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseWebDnsTime:
                {
                    double? averageValue = _dnsTimeMSec;
                    double divisor = RequestCounter;
                    averageValue /= divisor;
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, averageValue, helperData);
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseDevDnsTime:
                {
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, _dnsTimeMSec, helperData);
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseWebFullConnectTime:
                {
                    double? averageValue = FullConnectTimeMSec;
                    double divisor = RequestCounter;
                    averageValue /= divisor;
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, averageValue, helperData);
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseDevFullConnectTime:
                {
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, FullConnectTimeMSec, helperData);
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseWebGets:
                {
                    // Counts this record as one get, whatever its request count.
                    success = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, true, helperData);
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseDevGets:
                {
                    // Uses the raw field, so an empty record contributes 0 rather than the clamped
                    // 1.
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, (int) _requestCounter, helperData);
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseWebLoadTime:
                {
                    double? averageValue = _loadTimeMSec;
                    double divisor = RequestCounter;
                    averageValue /= divisor;
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, averageValue, helperData);
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseDevLoadTime:
                {
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, _loadTimeMSec, helperData);
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseWebSslTime:
                {
                    double? averageValue = _sslTimeMSec;
                    double divisor = RequestCounter;
                    averageValue /= divisor;
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, averageValue, helperData);
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseDevSslTime:
                {
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, _sslTimeMSec, helperData);
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseWebTime:
                {
                    // ResponseTimeMSec is never null, so this average always has a value. For
                    // example, 100 over a count of 4 gives 25.0.
                    double? averageValue = ((double) ResponseTimeMSec)/RequestCounter;
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, averageValue, helperData);
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseDevTime:
                {
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, ResponseTimeMSec, helperData);
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseWebWaitTime:
                {
                    double? averageValue = _waitTimeMSec;
                    double divisor = RequestCounter;
                    averageValue /= divisor;
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, averageValue, helperData);
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseDevWaitTime:
                {
                    success = GlimpseDetailsRecord.AggregateMeasurement(measurement, _waitTimeMSec, helperData);
                    break;
                }
            }
            return success;
        }

        /// <summary>
        /// Computes the same value for each metric as AggregateMeasurement, but returns it instead
        /// of feeding it into a measurement. Any metric type that is not listed returns null.
        /// </summary>
        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? helperValue = null;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.RealUserGlimpseWebConnectTime:
                {
                    double? helperDividend = _connectTimeMSec;
                    double divisor = RequestCounter;
                    helperDividend /= divisor;
                    helperValue = helperDividend;
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseDevConnectTime:
                {
                    var tempValue = _connectTimeMSec;
                    helperValue = tempValue;
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseWebDnsTime:
                {
                    double? helperDividend = _dnsTimeMSec;
                    double divisor = RequestCounter;
                    helperDividend /= divisor;
                    helperValue = helperDividend;
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseDevDnsTime:
                {
                    var tempValue = _dnsTimeMSec;
                    helperValue = tempValue;
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseWebFullConnectTime:
                {
                    double? helperDividend = FullConnectTimeMSec;
                    double divisor = RequestCounter;
                    helperDividend /= divisor;
                    helperValue = helperDividend;
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseDevFullConnectTime:
                {
                    var tempValue = FullConnectTimeMSec;
                    helperValue = tempValue;
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseWebGets:
                {
                    // Matches the single increment that AggregateMeasurement makes for WebGets.
                    helperValue = 1;
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseDevGets:
                {
                    // Uses the raw count, so an empty record gives 0.
                    helperValue = _requestCounter;
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseWebLoadTime:
                {
                    double? helperDividend = _loadTimeMSec;
                    double divisor = RequestCounter;
                    helperDividend /= divisor;
                    helperValue = helperDividend;
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseDevLoadTime:
                {
                    var tempValue = _loadTimeMSec;
                    helperValue = tempValue;
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseWebSslTime:
                {
                    double? helperDividend = _sslTimeMSec;
                    double divisor = RequestCounter;
                    helperDividend /= divisor;
                    helperValue = helperDividend;
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseDevSslTime:
                {
                    var tempValue = _sslTimeMSec;
                    helperValue = tempValue;
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseWebTime:
                {
                    // Uses the same formula as the WebTime case of AggregateMeasurement, and is
                    // likewise never null.
                    helperValue = ((double)this.ResponseTimeMSec) / this.RequestCounter;
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseDevTime:
                {
                    helperValue = this.ResponseTimeMSec;
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseWebWaitTime:
                {
                    double? helperDividend = _waitTimeMSec;
                    double divisor = RequestCounter;
                    helperDividend /= divisor;
                    helperValue = helperDividend;
                    break;
                }

                case AvailablePartitionTestReportMetricType.RealUserGlimpseDevWaitTime:
                {
                    double? tempValue = _waitTimeMSec;
                    helperValue = tempValue;
                    break;
                }
            }
            return helperValue;
        }

        /// <summary>
        /// Answers a WebZone filter with this record's zone id. Every other filter type is
        /// delegated to the parent's WebRecord and yields null when either the parent or its
        /// WebRecord is missing. delGenerateObject is only passed along.
        /// </summary>
        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            object key = null;
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.WebZone:
                {
                    key = _zoneId;
                    break;
                }

                default:
                {
                    key = _parent?.WebRecord?.GetDimensionKey(filter, delGenerateObject);
                    break;
                }
            }
            return key;
        }
        #endregion
    }
}
